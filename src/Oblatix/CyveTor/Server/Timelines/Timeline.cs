using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server
{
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

    /// <summary>
    /// The filter that a user's timelines belong to; its owner owns them.
    /// </summary>
    public class TimelineFilter
    {
        public static class Metadata
        {
            public const string TableName = "TimelineFilter";

            public static class Columns
            {
                public const string FilterId = "FilterId";
                public const string OwnerId = "OwnerId";
            }
        }
    }

    public class TimelineGroupSetting
    {
        public static class Metadata
        {
            public const string TableName = "TimelineGroupSetting";

            public static class Columns
            {
                public const string TimelineId = "TimelineId";
            }
        }
    }
}

namespace Oblatix.CyveTor.Shared.Timelines
{
    using Oblatix.CyveTor.Server;

    public record CreateSingleUserTimelineRequest(int UserId);

    public interface ITimelineService
    {
        Task<Timeline?> GetTimelineAsync(string timelineKey, CancellationToken cancellationToken);

        Task<Timeline[]> GetTimelinesAsync(CancellationToken cancellationToken);

        Task DeleteTimelineAsync(string timelineKey, string reason, int? deletedByUserId = null, CancellationToken cancellationToken = default);

        Task CreateSingleUserTimelineIfNotExistsAsync(CreateSingleUserTimelineRequest request, CancellationToken cancellationToken);
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs
{
    public record Activity(string? Notes);

    /// <summary>
    /// The values of a change-log entity, without null values.
    /// </summary>
    public class EntityValues : Dictionary<string, object>
    {
        public static EntityValues CreateNonNullValues(params KeyValuePair<string, object>[] values)
        {
            var entityValues = new EntityValues();
            foreach (var value in values.Where(v => v.Value != null))
            {
                entityValues[value.Key] = value.Value;
            }

            return entityValues;
        }
    }

    /// <summary>
    /// A change that created an entity of a change log.
    /// </summary>
    public record Change(string EntityId);

    /// <summary>
    /// An activity's start and end, where the end is not before the start.
    /// </summary>
    public record ActivityTimeInterval(DateTimeOffset StartTime, DateTimeOffset EndTime)
    {
        public static ActivityTimeInterval? CreateValidOrNull(DateTimeOffset startTime, DateTimeOffset endTime) =>
            endTime < startTime ? null : new ActivityTimeInterval(startTime, endTime);

        public KeyValuePair<string, object> CreateFieldValue() => new("timeInterval", new[] { StartTime, EndTime });
    }
}

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema
{
    public record ChangeLogSchemaType(string Name);

    public record ChangeLogSchema(ChangeLogSchemaType Type);

    public static class ChangeLogSchemas
    {
        public static readonly ChangeLogSchema Application = new(new("Application"));
        public static readonly ChangeLogSchema Document = new(new("Document"));
        public static readonly ChangeLogSchema ComputerUsage = new(new("ComputerUsage"));
        public static readonly ChangeLogSchema Tag = new(new("Tag"));
    }
}
