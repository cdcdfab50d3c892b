/*
 * Streams an async sequence as newline-delimited JSON. Each item is serialized with the compact UI
 * request options and followed by a newline, and then the stream is flushed.
 */
using System.Text.Json;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.Ui;

public static class AsyncEnumerableUiRequestExtensions
{
    // https://github.com/ndjson/ndjson-spec
    // https://stackoverflow.com/a/59454362
    private static readonly byte[] NewLine = "\n"u8.ToArray();

    public static async Task WriteToNdJsonStreamAsync<T>(this IAsyncEnumerable<T> items, Stream stream, CancellationToken cancellationToken = default)
    {
        await using var enumerator = items.WithCancellation(cancellationToken).GetAsyncEnumerator();
        while (await enumerator.MoveNextAsync())
        {
            var item = enumerator.Current;
            await JsonSerializer.SerializeAsync(stream, item, typeof(T), UiRequestJsonOptions.DefaultNotIndented);
            await stream.WriteAsync(NewLine, cancellationToken);
            // Flushing after every item lets a reader handle each line before the whole sequence
            // has finished.
            await stream.FlushAsync(cancellationToken);
        }
    }
}
