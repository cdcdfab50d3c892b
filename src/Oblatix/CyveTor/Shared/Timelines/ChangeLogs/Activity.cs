/*
 * A change-log activity carrying optional notes.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

public record Activity(string? Notes);
