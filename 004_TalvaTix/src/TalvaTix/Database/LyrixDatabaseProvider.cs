/*
 * Reads users, cards, photos, controllers and change records from PostgreSQL. Each public method
 * passes its SQL and a row mapper to QueryAsync. QueryAsync opens a fresh connection for every
 * call, binds the named parameters and maps every row into a list. Lookups that expect one row
 * take the first one: a missing user throws, while a missing photo gives an empty PhotoData.
 */
using Npgsql;
using TalvaTix.Database.Models;

namespace TalvaTix.Database;

/// <summary>
/// Reads the access-control database (PostgreSQL) with the tables of Schema.sql.
/// </summary>
public class LyrixDatabaseProvider : ILyrixDatabaseProvider
{
    private readonly LyrixDatabaseOptions _options;

    public LyrixDatabaseProvider(LyrixDatabaseOptions options)
    {
        _options = options;
    }

    public Task<List<ChangeData>> GetChangesAsync(DateTime dateFrom, DateTime dateTo, CancellationToken cancellationToken = default)
    {
        // BETWEEN includes both ends, so a change stamped exactly at dateTo is returned. Rows come
        // oldest first.
        return QueryAsync("SELECT user_id, change_date FROM changes WHERE change_date BETWEEN @dateFrom AND @dateTo ORDER BY change_date",
            r => new ChangeData { UserId = r.GetString(0), ChangeDate = r.GetDateTime(1) },
            cancellationToken, ("dateFrom", dateFrom), ("dateTo", dateTo));
    }

    public async Task<UserData> GetUserAsync(string userId, CancellationToken cancellationToken = default)
    {
        // A NULL name maps to null instead of failing in GetString.
        var users = await QueryAsync("SELECT id, name FROM users WHERE id = @userId",
            r => new UserData { Id = r.GetString(0), Name = r.IsDBNull(1) ? null : r.GetString(1) },
            cancellationToken, ("userId", userId));
        // If several rows share the id, only the first one returned is used.
        return users.FirstOrDefault() ?? throw new KeyNotFoundException($"User {userId} not found");
    }

    public Task<List<string>> GetUserIdsAsync(CancellationToken cancellationToken = default)
    {
        return QueryAsync("SELECT id FROM users ORDER BY id", r => r.GetString(0), cancellationToken);
    }

    public Task<List<CardData>> GetCardsAsync(string userId, CancellationToken cancellationToken = default)
    {
        // Gives an empty list when the user has no cards or does not exist; the two cases are not
        // told apart.
        return QueryAsync("SELECT number FROM cards WHERE user_id = @userId",
            r => new CardData { Number = r.GetString(0) },
            cancellationToken, ("userId", userId));
    }

    public async Task<PhotoData> GetPhotoAsync(string userId, CancellationToken cancellationToken = default)
    {
        // A NULL photo column gives a PhotoData with a null Photo, the same as when there is no
        // row at all.
        var photos = await QueryAsync("SELECT photo FROM photos WHERE user_id = @userId",
            r => new PhotoData { Photo = r.IsDBNull(0) ? null : (byte[])r[0] },
            cancellationToken, ("userId", userId));
        return photos.FirstOrDefault() ?? new PhotoData();
    }

    public Task<List<ControllerData>> GetControllersAsync(CancellationToken cancellationToken = default)
    {
        return QueryAsync("SELECT id, ip FROM controllers",
            r => new ControllerData { Id = r.GetGuid(0), Ip = r.GetString(1) },
            cancellationToken);
    }

    private async Task<List<T>> QueryAsync<T>(string sql, Func<NpgsqlDataReader, T> read, CancellationToken cancellationToken, params (string Name, object Value)[] parameters)
    {
        await using var connection = new NpgsqlConnection(_options.ConnectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value);
        }

        var result = new List<T>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        // The mapper runs while the reader sits on the current row, so it must copy values out
        // rather than keep the reader.
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(read(reader));
        }
        return result;
    }
}
