-- Tables the database provider reads (PostgreSQL).
CREATE TABLE IF NOT EXISTS controllers (id uuid PRIMARY KEY, ip text NOT NULL);
CREATE TABLE IF NOT EXISTS users (id text PRIMARY KEY, name text);
CREATE TABLE IF NOT EXISTS cards (user_id text NOT NULL REFERENCES users (id), number text NOT NULL);
CREATE TABLE IF NOT EXISTS photos (user_id text PRIMARY KEY REFERENCES users (id), photo bytea);
CREATE TABLE IF NOT EXISTS changes (user_id text NOT NULL, change_date timestamp NOT NULL);
