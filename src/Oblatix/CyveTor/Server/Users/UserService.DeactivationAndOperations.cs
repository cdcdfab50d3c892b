/*
 * Covers several user-service tasks: refreshing a user's details from Active Directory, deleting a
 * user's custom work-time settings and timelines, creating user sources, deactivating users, and
 * working out which user operations are allowed. The deletion helpers send SQL through DbContext,
 * taking table and column names from each entity's Metadata and passing values as parameters. Both
 * operation-check methods load the membership tree, assignments, server configuration and settings
 * on each call. They pass these to a UsersAllowedOperationsBuilder and then ask it about each
 * user. Deactivation sets the flag, saves it through UpdateUserStateAsync and returns the user as
 * read back from the repository.
 */
using System.Collections.Immutable;
using System.DirectoryServices;
using System.Runtime.Versioning;
using Autofac.Features.Indexed;
using Oblatix.CyveTor.Server.ActiveDirectories;
using Oblatix.CyveTor.Server.Controllers.Auth;
using Oblatix.CyveTor.Server.Data;
using Oblatix.CyveTor.Server.Database.TimelineData.Categories;
using Oblatix.CyveTor.Server.Database.TimelineData.Categories.Assignments;
using Oblatix.CyveTor.Server.Database.TimelineData.Categories.Assignments.Assignees;
using Oblatix.CyveTor.Server.Database.TimelineData.Categories.Assignments.Activities;
using Oblatix.CyveTor.Server.Database.TimelineData.Productivity;
using Oblatix.CyveTor.Server.Database.TimelineData.Settings;
using Oblatix.CyveTor.Server.Database.TimelineData.Tags;
using Oblatix.CyveTor.Server.Database.TimelineData.Teams;
using Oblatix.CyveTor.Server.Database.TimelineData.Templates;
using Oblatix.CyveTor.Server.Database.TimelineData.Users;
using Oblatix.CyveTor.Server.FieldMask;
using Oblatix.CyveTor.Server.Infrastructure;
using Oblatix.CyveTor.Server.Infrastructure.Authentication;
using Oblatix.CyveTor.Server.License;
using Oblatix.CyveTor.Server.Localization;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.Users.Mailing;
using Oblatix.CyveTor.Shared.EnumerableExtensions;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.CurrentUserAuthentication;
using Microsoft.Extensions.Options;

namespace Oblatix.CyveTor.Server.Users;

using Assignment = Shared.ProductivityAndCategories.Assignment;

/// <summary>
/// Implements the logic for managing configured users.
/// </summary>
public partial class UserService : IUserService
{
    /// <summary>
    /// With this attribute, the platform analyzer flags calls to this method that are not guarded
    /// for Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private async Task UpdateUserDetailsFromActiveDirectoryAsync( ServerUser user, CancellationToken cancellationToken )
    {
        // Any failure in the SID lookup, the directory query or the update is logged and
        // swallowed, so the caller carries on. This includes a cancellation that surfaces as an
        // exception.
        try {
            var userSid = await TimelineDataContext.Users.GetActiveDirectoryUserSidAsync(
                userId: user.UserId,
                cancellationToken: cancellationToken
            );

            // The options are built as a new object from the configured value, and UsedServer is
            // set on that new object instead of on LdapOptions.Value.
            var userDetails = await UserDetailsQueryService.GetUserDetailsBySidAsync(
                options:
                new( options: LdapOptions.Value )
                {
                    // Force the usage of specific server
                    UsedServer = new LdapOptions( options: LdapOptions.Value ).UsedServer
                },
                sid: userSid,
                cancellationToken: cancellationToken
            );

            // If cancellation was requested during the lookup, nothing is written to the database.
            if ( cancellationToken.IsCancellationRequested )
                return;

            // A null result means no details came back for the SID, and the stored user is left
            // unchanged.
            if ( userDetails == null )
                return;

            await TimelineDataContext.Users.UpdateUserFromActiveDirectoryDetailsAsync(
                userId: user.UserId,
                userDetails: userDetails,
                cancellationToken: cancellationToken
            );
        }
        catch ( Exception ex ) {
            // The message contains the whole exception text, stack trace included, because it
            // interpolates ex rather than ex.Message.
            Log.LogError( message: $"Failed to sync user details for {user}: {ex}" );
        }
    }

    /// <summary>
    /// Permanently deletes custom work time settings for a specific user.
    /// </summary>
    private async Task DeleteCustomWorkTimeSettingsAsync( int userId, CancellationToken cancellationToken )
    {
        // Removes every custom work-time row owned by the user. If the user has none, no rows are
        // affected.
        await DbContext.ExecuteAsync(
            query: $@"
DELETE FROM ""{CustomWorkTimeSettings.Metadata.TableName}"" 
WHERE ""{CustomWorkTimeSettings.Metadata.Columns.OwnerId}""=@UserId",
            parameters: new
            {
                UserId = userId
            },
            cancellationToken: cancellationToken
        );
    }

    /// <summary>
    /// Permanently deletes the specified user timelines.
    /// </summary>
    private async Task DeleteUserTimelinesAsync( int userId, CancellationToken cancellationToken )
    {
        // The join selects timelines through their filter's owner. Every selected column is
        // qualified with the timeline table name, so column names shared with the filter table
        // stay unambiguous.
        var userTimelines = await DbContext.QueryAsync<Timeline>(
            query: $@"
SELECT {string.Join( separator: ", ", values: Timeline.Metadata.Columns.All.Select( x => $@"""{Timeline.Metadata.TableName}"".""{x}""" ) )}
FROM ""{Timeline.Metadata.TableName}""
INNER JOIN ""{TimelineFilter.Metadata.TableName}"" ON ""{Timeline.Metadata.TableName}"".""{Timeline.Metadata.Columns.FilterId}"" = ""{TimelineFilter.Metadata.TableName}"".""{TimelineFilter.Metadata.Columns.FilterId}""
WHERE ""{TimelineFilter.Metadata.TableName}"".""{TimelineFilter.Metadata.Columns.OwnerId}"" = @UserId",
            parameters: new
            {
                UserId = userId
            },
            cancellationToken: cancellationToken
        );

        // First clears TimelineId on any group setting that points at one of the user's timelines,
        // matching on ExternalId.
        await DbContext.ExecuteAsync(
            query: $@"
UPDATE ""{TimelineGroupSetting.Metadata.TableName}"" 
SET ""{TimelineGroupSetting.Metadata.Columns.TimelineId}"" = NULL
WHERE ""{TimelineGroupSetting.Metadata.Columns.TimelineId}"" IN @TimelineIdsEnumerable",
            parameters: new
            {
                TimelineIdsEnumerable = userTimelines.Select( timeline => timeline.ExternalId ).ToImmutableArray()
            },
            cancellationToken: cancellationToken
        );

        // Each timeline takes two statements, run in order: first its group-setting rows are
        // deleted, then the timeline row. Three timelines therefore mean six statements after the
        // bulk update.
        foreach ( var timeline in userTimelines ) {
            await DbContext.ExecuteAsync(
                query: $@"
DELETE FROM ""{TimelineGroupSetting.Metadata.TableName}"" WHERE ""{TimelineGroupSetting.Metadata.Columns.TimelineId}""=@TimelineId",
                parameters: new
                {
                    TimelineId = timeline.ExternalId
                },
                cancellationToken: cancellationToken
            );

            await DbContext.ExecuteAsync(
                query: $@"
DELETE FROM ""{Timeline.Metadata.TableName}"" WHERE ""{Timeline.Metadata.Columns.ExternalId}""=@TimelineId",
                parameters: new
                {
                    TimelineId = timeline.ExternalId
                },
                cancellationToken: cancellationToken
            );
        }
    }
    /// <summary>
    /// Only wraps the given values in a new CyveTorUser and stores nothing. Any optional value that
    /// is left out is passed on as null.
    /// </summary>
    public IUserSource CreateUserSource(
        string username,
        string displayName = null,
        string password = null,
        string token = null,
        string cookieSecret = null,
        string lockSecret = null,
        string passwordResetSecret = null
    )
    {
        return new CyveTorUser(
            username: username,
            displayName: displayName,
            password: password,
            token: token,
            cookieSecret: cookieSecret,
            lockSecret: lockSecret,
            passwordResetSecret: passwordResetSecret
        );
    }

    /// <summary>
    /// Marks a user as deactivated and returns the user as freshly loaded. Deactivating the account
    /// that is currently logged in is refused.
    /// </summary>
    public async Task<ServerUser> DeactivateAsync( ServerUser serverUser, CancellationToken cancellationToken )
    {
        // The current user's id is looked up on every call rather than passed in by the caller.
        var currentUserId =
            (await UsersRepository.GetCurrentUserAsync( cancellationToken: cancellationToken )).UserId;
        // The message is resolved for the current culture, with the English text used as the
        // fallback.
        if ( serverUser.UserId == currentUserId )
            throw new UserIsLoggedInException(
                LocalizationString.Resolve(
                    CustomFormatProvider.CurrentCulture,
                    "userDeactivateCannotCurrentlyLoggedIn",
                    "Cannot deactivate the currently logged in user"
                )
            );

        // This changes the caller's ServerUser object before it is saved, so the caller sees
        // Deactivated set to true even if the save fails.
        serverUser.Deactivated = true;
        await UpdateUserStateAsync( serverUser, cancellationToken );

        // Passes requireActive: false, because the user has just been marked as deactivated.
        return await UsersRepository.GetUserByUserIdAsync( serverUser.UserId, requireActive: false, cancellationToken: cancellationToken );
    }

    /// <summary>
    /// Returns, for each given user, the set of operations the current user may perform on that
    /// user, keyed by UserId.
    /// </summary>
    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IEnumerable<ServerUser> users,
        int currentUserId,
        CancellationToken cancellationToken = default
    )
    {
        // One builder serves every user in the call, so memberships, assignments, configuration
        // and settings are loaded once here, however many users there are. The awaits run one
        // after another.
        var usersOperationBuilder = new UsersAllowedOperationsBuilder(
            operations: ServerUserOperation.AllOperations,
            userMemberships: await GetUserMembershipTreeAsync( cancellationToken: cancellationToken ),
            assignments: await GetAssignmentsAsync( cancellationToken ),
            customConfiguration: await ServerConfigurationService.GetConfigurationAsync( cancellationToken: cancellationToken ),
            settings: await GetSettingsAsync( cancellationToken: cancellationToken ),
            currentUserId: currentUserId
        );


        // An empty users sequence gives an empty dictionary. If the same UserId appears twice,
        // Dictionary.Add throws an ArgumentException.
        var result = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();
        foreach ( var user in users )
            result.Add(
                key: user.UserId,
                value: usersOperationBuilder.GetUserInclusiveOperations(
                    user: user,
                    cancellationToken: cancellationToken
                )
            );

        return result;
    }

    /// <summary>
    /// Builds a full builder for a single check, so every call reloads all of the permission data.
    /// </summary>
    public async Task<bool> CheckAllowedOperationsAsync(
        ServerUser user,
        int currentUserId,
        ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken = default
    )
    {
        var usersOperationBuilder = new UsersAllowedOperationsBuilder(
            operations: ServerUserOperation.AllOperations,
            userMemberships: await GetUserMembershipTreeAsync( cancellationToken: cancellationToken ),
            assignments: await GetAssignmentsAsync( cancellationToken ),
            customConfiguration: await ServerConfigurationService.GetConfigurationAsync( cancellationToken: cancellationToken ),
            settings: await GetSettingsAsync( cancellationToken: cancellationToken ),
            currentUserId: currentUserId
        );


        var allowedOperations = usersOperationBuilder.GetUserInclusiveOperations(
            user: user,
            cancellationToken: cancellationToken
        );
        // Returns true only when the requested operation is in the user's allowed set.
        return allowedOperations.Contains( serverUserOperation );
    }
}
