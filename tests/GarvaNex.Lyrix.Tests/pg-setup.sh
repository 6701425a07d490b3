#!/usr/bin/env bash
# Installs and starts PostgreSQL on loopback, then creates the test user/database (lyrix/lyrix) with
# the provider's schema (004_TalvaTix/src/TalvaTix/Database/Schema.sql). Run as root.
set -e
cd "$(dirname "$0")/../.."
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
service postgresql start
for i in $(seq 1 30); do su postgres -c "psql -qtAc 'SELECT 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='lyrix'\"" | grep -q 1 \
    || su postgres -c "psql -qc \"CREATE USER lyrix WITH PASSWORD 'lyrix'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='lyrix'\"" | grep -q 1 \
    || su postgres -c "createdb -O lyrix lyrix"
PGPASSWORD=lyrix PGOPTIONS="--client-min-messages=warning" psql -q -h 127.0.0.1 -U lyrix -d lyrix -f 004_TalvaTix/src/TalvaTix/Database/Schema.sql
