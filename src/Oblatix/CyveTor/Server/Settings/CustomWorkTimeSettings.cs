namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// A work time that differs from the default one; without a user it applies to everyone. Rows of
/// the CustomWorkTimeSettings table belong to their owner.
/// </summary>
public record CustomWorkTimeSettings(int? UserId, TimeOnly Start, TimeOnly End)
{
    public static class Metadata
    {
        public const string TableName = "CustomWorkTimeSettings";

        public static class Columns
        {
            public const string OwnerId = "OwnerId";
        }
    }
}
