using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server;

/// <summary>
/// A timeline of the Timeline table: its owner (through its filter), the user whose data it
/// holds, its schema, device and tags.
/// </summary>
public record Timeline
{
    public int ExternalId { get; set; }
    public string TimelineKey { get; set; } = "";
    public int FilterId { get; set; }
    public int OwnerId { get; set; }
    public int? UserId { get; set; }
    public string SchemaName { get; set; } = "";
    public string? DeviceName { get; set; }
    public string[] Tags { get; set; } = [];

    public ChangeLogSchema Schema => new(new ChangeLogSchemaType(SchemaName));

    public string? GetDeviceDisplayName(string? defaultName) => DeviceName ?? defaultName;

    public static class Metadata
    {
        public const string TableName = "Timeline";

        public static class Columns
        {
            public const string ExternalId = "ExternalId";
            public const string FilterId = "FilterId";
            public static readonly string[] All = [ExternalId, "TimelineKey", FilterId, "OwnerId", "UserId", "SchemaName", "DeviceName", "Tags"];
        }
    }
}
