/*
 * Writes only warnings and errors to the console, as one JSON object per line with Type and
 * Message fields. Text written with a Continue ending builds up in a shared buffer until a NewLine
 * ending flushes it as one message. The lock stops concurrent writers from interleaving fragments
 * in that buffer.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.ConsoleWriting
{
    public class JsonSerializedConsoleWriterOutput : IConsoleWriterOutput
    {
        private readonly object _syncRoot = new object();
        private readonly StringBuilder _continueOutputBuffer = new StringBuilder();

        public void Write(ConsoleWriterEntryType entryType, string entry, ConsoleLineEnding lineEnding)
        {
            lock (_syncRoot)
            {
                if (entryType != ConsoleWriterEntryType.Warning && entryType != ConsoleWriterEntryType.Error)
                {
                    return;
                }
                
                _continueOutputBuffer.Append(entry);

                switch (lineEnding)
                {
                    case ConsoleLineEnding.NewLine:
                        Console.WriteLine(
                            JsonConvert.SerializeObject(new { Type = entryType.ToString(), Message = _continueOutputBuffer.ToString() }));
                        _continueOutputBuffer.Clear();
                        break;
                    case ConsoleLineEnding.Continue:
                        break;
                    default:
                        // The entry was already appended before this throw, so it stays in the
                        // buffer and goes out with the next flush.
                        throw new ArgumentOutOfRangeException(nameof(lineEnding), lineEnding, null);
                }
            }
        }
    }
}
