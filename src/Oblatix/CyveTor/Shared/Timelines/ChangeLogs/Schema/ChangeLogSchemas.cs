/*
 * The fixed change-log schemas; records compare by value, so any new schema with the same type
 * name equals one of these.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

public static class ChangeLogSchemas
{
    public static readonly ChangeLogSchema Application = new(new("Application"));
    public static readonly ChangeLogSchema Document = new(new("Document"));
    public static readonly ChangeLogSchema ComputerUsage = new(new("ComputerUsage"));
    public static readonly ChangeLogSchema Tag = new(new("Tag"));
}
