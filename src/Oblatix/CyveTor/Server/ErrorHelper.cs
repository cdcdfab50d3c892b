/*
 * Builds an error message for a timeline key and adds the owner's display name, the device name
 * and the schema type when the timeline can be loaded. CreateTimelineErrorMessageAsync calls the
 * private lookup, which fetches the timeline and then its owner. Any failure in the lookup is
 * logged and becomes null, so the message falls back to just the key and the exception.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server
{
    public class ErrorHelper
    {
        private readonly ITimelineService _timelineService;
        private readonly IUserDatabase _userDatabase;

        public ErrorHelper(ITimelineService timelineService, IUserDatabase userDatabase)
        {
            _timelineService = timelineService;
            _userDatabase = userDatabase;
        }

        public async Task<string> CreateTimelineErrorMessageAsync(Exception ex, string timelineKey,
            CancellationToken cancellationToken)
        {
            // A null result comes from a missing timeline or a caught error, and either one
            // selects the key-only message.
            var timeline = await CreateTimelineAsync(timelineKey, cancellationToken).ConfigureAwait(false);
            return timeline == null
                ? $"Error on timeline {timelineKey}. {ex}"
                : $"Error on timeline {timeline.Item1}, {timeline.Item2}, {timeline.Item3}, {timeline.Item4}. {ex}";
        }

        private async Task<Tuple<string, string, string, string>?> CreateTimelineAsync(string timelineKey,
            CancellationToken cancellationToken)
        {
            try
            {
                var timeline = await _timelineService.GetTimelineAsync(timelineKey, cancellationToken)
                    .ConfigureAwait(false);
                if (timeline == null)
                {
                    return null;
                }

                var users = await _userDatabase.GetUsersAsync(cancellationToken, timeline.OwnerId)
                    .ConfigureAwait(false);
                // SingleOrDefault gives null when no user matches, which leaves an empty name;
                // more than one match throws, and the catch turns that into the key-only message.
                var user = users.SingleOrDefault();

                return Tuple.Create(timelineKey, user == null ? "" : user.DisplayName, timeline.GetDeviceDisplayName(null),
                    timeline.Schema.Type.Name);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return null;
            }
        }
    }
}
