/*
 * A change-log schema, identified by its schema type.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

public record ChangeLogSchema(ChangeLogSchemaType Type);
