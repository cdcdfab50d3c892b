// Stand-in for the notifications of the larger program: it keeps them in a table of the SQLite
// file and deletes a user's.
using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Server.Notifications;

public record Notification(int Id, int UserId, string Text);

public class NotificationService(DbContext dbContext)
{
    public JsonRecordStore<Notification> Store { get; } = new(dbContext, "Notifications", n => n.Id, (n, id) => n with { Id = id });

    public Task DeleteAllForUser(int userId, CancellationToken cancellationToken) => Store.DeleteWhereAsync(n => n.UserId == userId, cancellationToken);
}
