/*
 * Wraps a single DatabaseContext that maps face recognition IDs to card numbers and data provider
 * IDs, and stores one last-update timestamp. Change tracking is off, so every write loads a row,
 * marks it explicitly with Update or AddAsync, then saves. The batch methods clear the lists
 * passed to them once their changes are staged. Dispose releases the context.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

using GarvaNex.Common.Models.Database;

namespace GarvaNex.Common.Services
{
    public class DatabaseService : IDisposable
    {
        private readonly DatabaseContext _db;
        /// <summary>
        /// Turning off automatic change detection and query tracking means entities returned by
        /// queries are not tracked. Edits are saved only after an explicit Update or Add.
        /// </summary>
        public DatabaseService()
        {
            _db = new DatabaseContext();
            _db.ChangeTracker.AutoDetectChangesEnabled = false;
            _db.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        public async Task MigrateAsync()
        {
            await _db.Database.MigrateAsync();
        }

        public void Migrate()
        {
            _db.Database.Migrate();
        }

        public bool HasRecords()
        {
            return _db.PersonRelations.Any();
        }

        public async Task SaveChangesAsync()
        {
            await _db.SaveChangesAsync();
        }

        public async Task<DateTime> GetLastUpdateTime()
        {
            var option = await _db.Options.FirstOrDefaultAsync();
            // With no option row, returns one day after the SQL Server datetime minimum, a value
            // that can still be stored in a datetime column.
            return option == null ? new SqlDateTime(SqlDateTime.MinValue.Value.AddDays(1)).Value : option.LastUpdate;
        }

        /// <summary>
        /// Keeps at most one option row: updates the first row if one exists, otherwise inserts a
        /// new one, and saves immediately.
        /// </summary>
        public async Task SetLastUpdateTime(DateTime lastUpdate)
        {
            var option = await _db.Options.FirstOrDefaultAsync();
            if (option != null)
            {
                option.LastUpdate = lastUpdate;
                _db.Options.Update(option);
            }
            else
            {
                option = new Option()
                {
                    LastUpdate = lastUpdate,
                };
                await _db.Options.AddAsync(option);
            }
            await SaveChangesAsync();
        }

        public async Task<string?> SelectFaceRecognitionIdByDataProviderId(string dataProviderId)
        {
            var personRelation = await _db.PersonRelations.FirstOrDefaultAsync(p => p.DataProviderId == dataProviderId);
            if (personRelation == null)
            {
                return null;
            }
            return personRelation.FaceRecognitionId;
        }

        public async Task<string?> SelectFaceRecognitionIdByCardNum(string cardNum)
        {
            var personRelation = await _db.PersonRelations.FirstOrDefaultAsync(p => p.CardNum == cardNum);
            if (personRelation == null)
            {
                return null;
            }
            return personRelation.FaceRecognitionId;
        }

        public async Task<List<string>> GetFaceRecognitionIds()
        {
            // Null and empty IDs are both dropped, and duplicates are removed in the query.
            return await _db.PersonRelations.Select(p => p.FaceRecognitionId ?? string.Empty).Where(p => p != string.Empty).Distinct()
                .ToListAsync();
        }

        public async Task<List<string>> GetDataProviderIds()
        {
            return await _db.PersonRelations.Select(p => p.DataProviderId ?? string.Empty).Where(p => p != string.Empty).Distinct()
                .ToListAsync();
        }

        public async Task<string?> SelectCard(string faceRecognitionId)
        {
            var personRelation = await _db.PersonRelations.FirstOrDefaultAsync(r => r.FaceRecognitionId == faceRecognitionId);
            return personRelation?.CardNum;
        }

        /// <summary>
        /// Deletes every relation whose DataProviderId is in the list, then empties the caller's
        /// list before saving.
        /// </summary>
        public async Task RemoveRelations(List<string> removeRelations)
        {
            var relationsToRemove = await _db.PersonRelations
                .Where(p => p.DataProviderId != null && removeRelations.Contains(p.DataProviderId))
                .ToListAsync();

            _db.PersonRelations.RemoveRange(relationsToRemove);

            removeRelations.Clear();

            await SaveChangesAsync();
        }

        /// <summary>
        /// Upserts by DataProviderId. Relations missing a face recognition ID, card number or
        /// provider ID are skipped without notice. When a match exists, the incoming values are
        /// copied onto the loaded row and marked as modified; otherwise the relation is added. The
        /// caller's list is cleared and all changes are saved together.
        /// </summary>
        public async Task UpdateRelations(List<PersonRelation> relations)
        {
            foreach (var relation in relations)
            {
                if (relation.FaceRecognitionId != null && relation.CardNum != null && relation.DataProviderId != null)
                {
                    var dbRelation = await _db.PersonRelations.AsNoTracking()
                    .FirstOrDefaultAsync(p => p.DataProviderId == relation.DataProviderId);

                    if (dbRelation != null)
                    {
                        _db.Entry(dbRelation).CurrentValues.SetValues(relation);
                        _db.PersonRelations.Update(dbRelation);
                    }
                    else
                    {
                        await _db.PersonRelations.AddAsync(relation);
                    }
                    
                }
            }

            relations.Clear();

            await SaveChangesAsync();

        }


        public void Dispose()
        {
            _db.Dispose();
            GC.SuppressFinalize(this);
        }



    }
}
