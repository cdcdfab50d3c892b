/*
 * Whether a console entry ends its line or lets the next entry continue it.
 */
namespace Oblatix.CyveTor.Shared.ConsoleWriting;

public enum ConsoleLineEnding
{
    NewLine,
    Continue
}
