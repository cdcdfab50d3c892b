// Stand-in for the leave management of the larger program (leaves, leave types, annual leaves): it
// keeps the records in tables of the SQLite file and does the deletions the user service needs.
using Oblatix.CyveTor.Server.Data;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence
{
    public record Leave(int Id, int UserId, DateOnly From, DateOnly To);

    public record LeaveType(int Id, string Name);

    public class LeaveService(DbContext dbContext)
    {
        public JsonRecordStore<Leave> Store { get; } = new(dbContext, "Leaves", l => l.Id, (l, id) => l with { Id = id });

        public Task DeleteAllForUserAsync(int userId, CancellationToken cancellationToken) => Store.DeleteWhereAsync(l => l.UserId == userId, cancellationToken);
    }

    public class LeaveTypeDatabase(DbContext dbContext)
    {
        private readonly JsonRecordStore<LeaveType> _store = new(dbContext, "LeaveTypes", t => t.Id, (t, id) => t with { Id = id });

        public Task DeleteAllForTenantAsync(CancellationToken cancellationToken) => _store.DeleteWhereAsync(_ => true, cancellationToken);
    }
}

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves
{
    /// <summary>
    /// A day of annual leave of an employee (a user id); null once the employee is gone.
    /// </summary>
    public record AnnualLeave(int Id, int? EmployeeId, DateOnly Date);

    public class AnnualLeaveDatabase(DbContext dbContext)
    {
        private readonly JsonRecordStore<AnnualLeave> _store = new(dbContext, "AnnualLeaves", a => a.Id, (a, id) => a with { Id = id });

        public Task<AnnualLeave[]> GetAllAsync(CancellationToken cancellationToken) => _store.GetAllAsync(cancellationToken);

        public Task DeleteAsync(int id, CancellationToken cancellationToken) => _store.DeleteAsync(id, cancellationToken);

        public DateOnly[] GetJustDatesForUser(int userId) =>
            GetAllAsync(CancellationToken.None).GetAwaiter().GetResult().Where(a => a.EmployeeId == userId).Select(a => a.Date).ToArray();

        public async Task RemoveAllUserReferencesWhichDontExistAsync(ISet<int> existingUserIds, CancellationToken cancellationToken)
        {
            foreach (var annualLeave in (await GetAllAsync(cancellationToken)).Where(a => a.EmployeeId is { } id && !existingUserIds.Contains(id)))
            {
                await _store.SaveAsync(annualLeave with { EmployeeId = null }, cancellationToken);
            }
        }
    }
}
