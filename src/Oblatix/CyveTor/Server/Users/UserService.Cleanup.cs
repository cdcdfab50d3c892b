/*
 * Runs two cleanup passes over the user store, each timed by a profiler scope that ends when the
 * method returns. Each pass loads users, filters them in memory and awaits one store call per
 * match in turn.
 */
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        public async Task RemoveAllDeletedUserReferences(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(RemoveAllDeletedUserReferences));
            
            // The with-expression copies the All query with IncludeMarkedAsDeleted set, so
            // marked-deleted users can reach the Deleted filter.
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with{ IncludeMarkedAsDeleted = true}, cancellationToken).ConfigureAwait(false);
            foreach (var user in users.Where(a => a.Deleted))
            {
                // Users are handled one after another, and an exception stops the remaining ones.
                await RemoveAllUserReferences(user, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task(nameof(UserService) + "." + nameof(RemoveAllExpiredPasswordResetsAsync));
            
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
            foreach (var user in users.Where(a => 
                {
                    if (a.PasswordResetSecret is not null)
                    {
                        // A secret with no date counts as expired.
                        if (a.PasswordResetDate.HasValue) 
                        {
                            var passwordResetExpiredSpan = Clock.System.DateTimeNow().Subtract(a.PasswordResetDate.Value);
                            // Example: a reset at 08:00 checked at 09:00 the next day gives about
                            // 1.04 days and is removed, while exactly 24 hours is kept.
                            return 
                                passwordResetExpiredSpan.TotalDays > 1;
                        }
                        return true;
                    }
                    return false;
                }
                ))
            {
                // The user returned by RemoveResetPassword is saved, one store call per user.
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
