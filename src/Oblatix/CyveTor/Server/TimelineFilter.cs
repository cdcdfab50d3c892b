namespace Oblatix.CyveTor.Server;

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
