/*
 * Removes every stored reference to one user across services and databases, and deletes the user
 * record last. The first group of deletions runs inside a user context scope built for that user,
 * with no authorization token and a user-level settings scope. Team membership, custom work time,
 * screenshots, global settings and assignments are handled after that scope is disposed. Steps run
 * one after another, so if any step throws, none of the later steps run, including deletion of the
 * user record.
 */
using System.Linq;

using Oblatix.CyveTor.Shared.Observing;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.Users
{
  using System;
  using System.Threading.Tasks;

  using System.Threading;

  using Oblatix.CyveTor.Server.Databases;
  using Oblatix.CyveTor.Server.LeaveOfAbsence;
  using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
  using Oblatix.CyveTor.Server.Notifications.Web;
  using Oblatix.CyveTor.Server.Screenshots;
  using Oblatix.CyveTor.Server.Security;
  using Oblatix.CyveTor.Server.Settings;
  using Oblatix.CyveTor.Shared.AppSettings;
  using Oblatix.CyveTor.Shared.Exceptions;
  using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
  using Oblatix.CyveTor.Shared.Profiling;
  using Oblatix.CyveTor.Shared.Teams;
  using Oblatix.CyveTor.Shared.Users;

  using Microsoft.Extensions.Logging;

  public partial class UserService : IUserService
  {
    public async Task RemoveAllUserReferences(ServerUser user, CancellationToken cancellationToken)
    {
      using var profiling = Profiler.Task("UserService.RemoveAllUserReferences", null);

      // Everything in this block sees the given user as the current context until the scope is
      // disposed.
      using (_userContextScopeFactory.Create(new UserContext(user, AuthorizationToken.NotSet,
                                                             SettingsScopes.User(user.UserId))))
      {
        await DeleteUserTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);

        await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);

        await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);

        await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

        // Annual leave entries are matched by EmployeeId, not UserId, and are filtered in memory
        // after loading every entry.
        var items = (await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
          .Where(i => i.EmployeeId == user.EmployeeId)
          .ToArray();
        foreach (var item in items)
        {
          // Each delete gets CancellationToken.None, so cancelling the caller's token does not
          // stop the loop partway through the matched items.
          await _annualLeaveDatabase.DeleteAsync(item.Id, CancellationToken.None).ConfigureAwait(false);
        }

        // With multitenancy enabled, leave types, tag combination lists and all assignments are
        // removed for the whole current tenant. With it disabled, only this user's assignments are
        // removed further down.
        if (_multitenancySettings.Enabled)
        {
          await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);
          await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

          using (var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken)
                   .ConfigureAwait(false))
          {
            assignmentUpdater.DeleteAll();
            await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
          }
        }
      }

      var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

      foreach (var team in teams)
      {
        // Only teams that contain the user are rewritten, and each is saved as the copy returned
        // by RemoveMember.
        if (team.Members.Any(m => m.UserId == user.UserId))
        {
          await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
        }
      }

      await DeleteCustomWorkTimeSettingsAsync(user.UserId, cancellationToken).ConfigureAwait(false);
      await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

      // The updater is limited to the "User" scope keyed by this user's id, so deleting every root
      // key clears only that user's settings, and all changes are committed together.
      IGlobalAppSettingsUpdater settings = await _globalAppSettings
        .GetUpdaterAsync(new[] { new SettingsScope("User", user.UserId.ToString()) }, null, cancellationToken)
        .ConfigureAwait(false);
      using (settings)
      {
        foreach (string key in settings.GetAllRootKeys())
        {
          settings.Delete(key, DeleteOptions.User);
        }

        settings.CollectUserEmailReportGarbage(user.UserId, _logger, _timeProvider);

        await settings.CommitAsync(cancellationToken).ConfigureAwait(false);
      }

      if (_multitenancySettings.Enabled is false)
      {
        using (var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken)
                 .ConfigureAwait(false))
        {
          assignmentUpdater.DeleteRange((item) => item.ForUserId == user.UserId);
          await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
      }
      
      // This runs only after every earlier removal has completed.
      await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
    }
  }
}
