/*
 * Names a change-log schema type; these records compare by name.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

public record ChangeLogSchemaType(string Name);
