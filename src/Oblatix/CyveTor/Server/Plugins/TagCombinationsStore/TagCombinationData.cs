/*
 * One tag combination reference, by optional id, with an active flag.
 */
namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

public record TagCombinationData(int? TagCombinationId, bool IsActive);
