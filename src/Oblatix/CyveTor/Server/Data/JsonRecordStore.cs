/*
 * Each record is one row with an Id column and a Json column. The table name is placed into the
 * SQL text in double quotes, while values are passed as parameters. getId and withId let the store
 * read the id of a record and make a copy with a new id, so immutable records work. GetAllAsync
 * returns every row in Id order, and the delete methods work either by id or by a predicate
 * evaluated in memory.
 */
using Dapper;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Data;

/// <summary>
/// A store of records kept as JSON in one table of the SQLite file, keyed by an integer id; a
/// record saved with id 0 is given a new id.
/// </summary>
public class JsonRecordStore<T>(DbContext dbContext, string table, Func<T, int> getId, Func<T, int, T> withId)
{
    public async Task<T[]> GetAllAsync(CancellationToken cancellationToken = default) =>
        (await dbContext.QueryAsync<string>($"SELECT Json FROM \"{table}\" ORDER BY Id", null, cancellationToken))
        .Select(json => JsonConvert.DeserializeObject<T>(json)!).ToArray();

    public async Task<T> SaveAsync(T record, CancellationToken cancellationToken = default)
    {
        // A record with id 0 first gets an empty placeholder row to obtain a rowid. For example,
        // saving with id 0 into an empty table creates row 1, withId gives the record id 1, and
        // the upsert below then overwrites the placeholder.
        if (getId(record) == 0)
        {
            await using var connection = dbContext.Open();
            var id = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
                $"INSERT INTO \"{table}\" (Json) VALUES ('{{}}'); SELECT last_insert_rowid();", cancellationToken: cancellationToken));
            record = withId(record, id);
        }

        // INSERT OR REPLACE keeps exactly one row per Id, so saving an existing id replaces its
        // JSON.
        await dbContext.ExecuteAsync($"INSERT OR REPLACE INTO \"{table}\" (Id, Json) VALUES (@Id, @Json)",
            new { Id = getId(record), Json = JsonConvert.SerializeObject(record) }, cancellationToken);
        return record;
    }

    public Task DeleteAsync(int id, CancellationToken cancellationToken = default) =>
        dbContext.ExecuteAsync($"DELETE FROM \"{table}\" WHERE Id = @Id", new { Id = id }, cancellationToken);

    public async Task DeleteWhereAsync(Func<T, bool> predicate, CancellationToken cancellationToken = default)
    {
        // Loads and deserializes every row first, then issues one DELETE per matching record.
        foreach (var record in (await GetAllAsync(cancellationToken)).Where(predicate))
        {
            await DeleteAsync(getId(record), cancellationToken);
        }
    }
}
