/*
 * Marks a user as deleted by id and then clears that user's references. It also removes the user's
 * custom work-time entries from the global app settings and deletes the user's timelines. Both
 * removals read the full current set first, filter it by user id, and then write back or delete
 * only the matches.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Server.Plugins.TimelineDataProviders.Apps;
using Oblatix.CyveTor.Server.Plugins.TimelineDataProviders.OfficeDocuments;
using Oblatix.CyveTor.Server.Plugins.TimelineDataProviders.Sites;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Settings.VersionSettings;
using Oblatix.CyveTor.Server.Session;
using Oblatix.CyveTor.Server.StyleReports;
using Oblatix.CyveTor.Server.Tags;
using Oblatix.CyveTor.Server.Tags.Items.Editing;
using Oblatix.CyveTor.Server.Tags.Tokens;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AccessTokens;
using Oblatix.CyveTor.Shared.Account;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Authorization;
using Oblatix.CyveTor.Shared.Items;
using Oblatix.CyveTor.Shared.Items.Appends;
using Oblatix.CyveTor.Shared.Items.Appends.Transactions;
using Oblatix.CyveTor.Shared.Items.Editing;
using Oblatix.CyveTor.Shared.Items.Editing.Rules;
using Oblatix.CyveTor.Shared.Items.Timestamps;
using Oblatix.CyveTor.Shared.Model;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Storage.Compression;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Updates;
using Oblatix.CyveTor.Shared.UserSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users
{
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Returns without doing anything when no user has this id or the user is already marked
        /// deleted, so repeated calls are harmless; otherwise the deleted state is saved before any
        /// references are removed.
        /// </summary>
        public async Task Delete(int userId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("UserService.Delete", null))
            {
                ServerUser[] users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false);
                // An empty result gives null, but more than one user with the same id makes
                // SingleOrDefault throw.
                ServerUser user = users.SingleOrDefault();
                if (user == null || user.Deleted)
                {
                    return;
                }

                // The record returned by SaveAsync replaces the local copy, so reference removal
                // works from the stored deleted state.
                user = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);

                await RemoveAllUserReferences(user, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task RemoveCustomWorkTimeForUserAsync(int userId, CancellationToken cancellationToken)
        {
            IGlobalAppSettingsSnapshot snapshot = _globalAppSettings.GetSnapshot();
            // With "OpenIdConnect" authentication and multitenancy both enabled the default
            // updater is used; in every other case the global-scope updater is used; the updater
            // is disposed when the using block ends.
            using (IGlobalAppSettingsUpdater globalSettings = GlobalAppSettingsExtensions.AuthenticationType(snapshot) == "OpenIdConnect" && snapshot.MultitenancyEnabled()
                ? await _globalAppSettings.GetUpdaterAsync()
                : await _globalAppSettings.GetUpdaterForGlobalScopeAsync())
            {
                List<CustomWorkTimeSettings> workTimeSettings = globalSettings.GetWorkTimeCustomWorkTime();
                // Entries without a user id are never matched, so shared work-time settings stay.
                CustomWorkTimeSettings[] workTime = workTimeSettings.Where(x => x.UserId is not null && userId == x.UserId).ToArray();

                // Settings are only changed and committed when at least one entry belongs to the
                // user, which avoids a write for users without custom work time.
                if (workTime.Any())
                {
                    workTimeSettings.RemoveRange(workTime);
                    globalSettings.SetWorkTimeCustomWorkTime(workTimeSettings);

                    await globalSettings.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        private async Task RemoveTimelinesForUserAsync(int userId, CancellationToken cancellationToken)
        {
            Timeline[] allTimelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
            IEnumerable<Timeline> userTimelines = allTimelines.Where(t => userId == t.UserId);
            // Timelines are deleted one at a time, each awaited before the next; an exception
            // stops the loop and leaves the remaining timelines in place.
            foreach (Timeline timeline in userTimelines)
            {
                await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
