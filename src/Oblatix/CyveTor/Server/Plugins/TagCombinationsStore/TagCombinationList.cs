/*
 * A user's stored list of tag combinations, identified by record id.
 */
namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

public record TagCombinationList(int Id, int UserId, TagCombinationData[] Combinations);
