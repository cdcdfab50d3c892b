// Stand-in for the reports and the user data deletion of the larger program: reports are kept in a
// table of the SQLite file; deleting a user's data removes its annual leave dates and runs the user
// service's clean-up of the user's references.
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Storage;

public record Report(int Id, int UserId, string Name);

public class ReportDatabase(DbContext dbContext)
{
    private readonly JsonRecordStore<Report> _store = new(dbContext, "Reports", r => r.Id, (r, id) => r with { Id = id });

    public Report[] GetAllReports() => _store.GetAllAsync().GetAwaiter().GetResult();

    public void DeleteReport(Func<Report, bool> predicate) => _store.DeleteWhereAsync(predicate).GetAwaiter().GetResult();
}

public record DispositionPeriodForSelection(DateOnly From, DateOnly To);

public record UserInformationForDeletion(ServerUser? User, Report[] Reports, DateOnly[] AnnualLeaveDates, List<DispositionPeriodForSelection> DispositionPeriods);

public class UserDataDeletionProcess(AnnualLeaveDatabase annualLeaveDatabase, Lazy<UserService> userService)
{
    public void Delete(UserInformationForDeletion toDelete, CancellationToken cancellationToken)
    {
        if (toDelete.User == null)
        {
            return;
        }

        foreach (var annualLeave in annualLeaveDatabase.GetAllAsync(cancellationToken).GetAwaiter().GetResult()
                     .Where(a => a.EmployeeId == toDelete.User.EmployeeId && toDelete.AnnualLeaveDates.Contains(a.Date)))
        {
            annualLeaveDatabase.DeleteAsync(annualLeave.Id, cancellationToken).GetAwaiter().GetResult();
        }

        userService.Value.RemoveAllUserReferences(toDelete.User, cancellationToken).GetAwaiter().GetResult();
    }
}

public interface ISoleUserRowVersionAccess
{
    Task ReloadSoleUserDetailsAsync(CancellationToken cancellationToken);
}

/// <summary>
/// This server keeps no cached details of a sole user, so reloading only logs.
/// </summary>
public class SoleUserRowVersionAccess : ISoleUserRowVersionAccess
{
    public Task ReloadSoleUserDetailsAsync(CancellationToken cancellationToken)
    {
        ApplicationLog.WriteInfo("Sole user details reloaded.");
        return Task.CompletedTask;
    }
}
