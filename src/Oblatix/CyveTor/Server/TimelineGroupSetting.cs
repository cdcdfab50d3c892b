/*
 * Table and column names of TimelineGroupSetting; its TimelineId holds a timeline's ExternalId.
 */
namespace Oblatix.CyveTor.Server;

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
