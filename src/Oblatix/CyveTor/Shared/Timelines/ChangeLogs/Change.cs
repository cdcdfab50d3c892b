namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// A change that created an entity of a change log.
/// </summary>
public record Change(string EntityId);
