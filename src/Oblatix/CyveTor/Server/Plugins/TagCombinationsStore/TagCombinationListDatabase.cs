using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;

/// <summary>
/// Each user's tag combinations, in the TagCombinationLists table of the SQLite file.
/// </summary>
public class TagCombinationListDatabase(DbContext dbContext)
{
    private readonly JsonRecordStore<TagCombinationList> _store = new(dbContext, "TagCombinationLists", l => l.Id, (l, id) => l with { Id = id });

    /// <summary>
    /// The user's list; an empty one when none is stored.
    /// </summary>
    public TagCombinationList Get(int userId) =>
        _store.GetAllAsync().GetAwaiter().GetResult().SingleOrDefault(l => l.UserId == userId) ?? new TagCombinationList(0, userId, []);

    public void InsertOrUpdate(int userId, TagCombinationList list) =>
        _store.SaveAsync(list with { Id = Get(userId).Id, UserId = userId }).GetAwaiter().GetResult();

    public Task DeleteAllForTenantAsync(CancellationToken cancellationToken) => _store.DeleteWhereAsync(_ => true, cancellationToken);
}
