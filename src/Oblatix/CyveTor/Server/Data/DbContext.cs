/*
 * Open gives the caller an open connection, which the caller must dispose. ExecuteAsync and
 * QueryAsync open their own connection around a single Dapper command that carries the
 * cancellation token, and dispose it when the command finishes.
 */
using Dapper;
using Microsoft.Data.Sqlite;

namespace Oblatix.CyveTor.Server.Data;

/// <summary>
/// Runs SQL through Dapper on the program's one SQLite file, with a connection per call.
/// </summary>
public class DbContext(string path)
{
    /// <summary>
    /// Runs once per process, before first use of this type, so string[] columns are read and
    /// written as JSON by every Dapper call.
    /// </summary>
    static DbContext()
    {
        SqlMapper.AddTypeHandler(new JsonTypeHandler<string[]>());
    }

    public string Path { get; } = path;

    public SqliteConnection Open()
    {
        // Pooling is off, so disposing a connection really closes the SQLite file instead of
        // returning it to a pool.
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path, Pooling = false }.ToString());
        connection.Open();
        return connection;
    }

    public async Task<int> ExecuteAsync(string query, object? parameters = null, CancellationToken cancellationToken = default)
    {
        await using var connection = Open();
        return await connection.ExecuteAsync(new CommandDefinition(query, parameters, cancellationToken: cancellationToken));
    }

    public async Task<T[]> QueryAsync<T>(string query, object? parameters = null, CancellationToken cancellationToken = default)
    {
        await using var connection = Open();
        // The results are copied into an array before the connection is disposed.
        return (await connection.QueryAsync<T>(new CommandDefinition(query, parameters, cancellationToken: cancellationToken))).ToArray();
    }
}
