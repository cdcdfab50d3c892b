// Stand-in for the plugin assignments of the larger program: assignments of a plugin to a user,
// kept in a table of the SQLite file, edited through an updater that writes on commit.
using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories
{
    public record Assignment(int Id, int? ForUserId, string PluginId);
}

namespace Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings
{
    public class AssignmentUpdaterFactory(DbContext dbContext)
    {
        private readonly JsonRecordStore<Assignment> _store = new(dbContext, "Assignments", a => a.Id, (a, id) => a with { Id = id });

        public async Task<AssignmentUpdater> CreateAsync(CancellationToken cancellationToken) =>
            new(_store, (await _store.GetAllAsync(cancellationToken)).ToList());
    }

    public sealed class AssignmentUpdater(JsonRecordStore<Assignment> store, List<Assignment> assignments) : IDisposable
    {
        private readonly List<Assignment> _deleted = new();

        public IReadOnlyList<Assignment> Assignments => assignments;

        public void DeleteAll() => DeleteRange(_ => true);

        public void DeleteRange(Func<Assignment, bool> predicate)
        {
            _deleted.AddRange(assignments.Where(predicate));
            assignments.RemoveAll(a => predicate(a));
        }

        public async Task CommitAsync(CancellationToken cancellationToken)
        {
            foreach (var assignment in _deleted)
            {
                await store.DeleteAsync(assignment.Id, cancellationToken);
            }

            _deleted.Clear();
        }

        public void Dispose()
        {
        }
    }
}
