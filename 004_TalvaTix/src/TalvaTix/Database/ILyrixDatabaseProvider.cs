/*
 * Declares asynchronous, cancellable reads: change records between two dates, users, their cards
 * and photos, and controllers; per-user lookups take a string id that GetUserIdsAsync can supply.
 */
using TalvaTix.Database.Models;

namespace TalvaTix.Database;

public interface ILyrixDatabaseProvider
{
    Task<List<ChangeData>> GetChangesAsync(DateTime dateFrom, DateTime dateTo, CancellationToken cancellationToken = default);

    Task<UserData> GetUserAsync(string userId, CancellationToken cancellationToken = default);

    Task<List<string>> GetUserIdsAsync(CancellationToken cancellationToken = default);

    Task<List<CardData>> GetCardsAsync(string userId, CancellationToken cancellationToken = default);

    Task<PhotoData> GetPhotoAsync(string userId, CancellationToken cancellationToken = default);

    Task<List<ControllerData>> GetControllersAsync(CancellationToken cancellationToken = default);
}
