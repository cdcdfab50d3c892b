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
    public async Task<ServerUser>  ResetPasswordAsync( CyveTorUser cyveTorUser, CancellationToken cancellationToken )
    {
        // Expired resets are cleared first so a stale secret or expiry cannot satisfy the checks
        // below.
        await RemoveAllExpiredPasswordResetsAsync( cancellationToken );
        var email = await UpdateUserEmailAsync( cyveTorUser, cancellationToken );
        var user = await FindUserByEmailAsync( email, cancellationToken );
        if ( user == null )
            return null;

        if ( user.UserType != Constants.UserAccountTypes.Local )
            return null;

        if ( user.Deactivated )
            return null;

        if ( !user.Enabled )
            return null;

        // The submitted password is checked against the stored reset secret, not the account
        // password; a user with no pending reset has nothing to match.
        if ( !Hasher.VerifyHashedPasswordV3(hashedPassword: user.EmailSecret, providedPassword: cyveTorUser.Password ) )
            return null;

        var parsedExpirationTime = DateTime.UtcNow + TimeSpan.FromMinutes( ExpirationTimeMinutes );
        // A stored expiry later than now plus the window means a reset was issued with a longer
        // lifetime than this service grants, so the request is refused rather than shortening it.
        if ( user.ExpirationTime.HasValue && user.ExpirationTime.Value > parsedExpirationTime )
            return null;

        // Earlier reset rows for this user are removed before new secrets are written, so only one
        // reset is live per user.
        await DeleteWithUserIdAsync( user.UserId, cancellationToken );

        var passwordResetSecret = Hasher.HashPasswordV3(password: cyveTorUser.PasswordReset );
        var hasher = new Hasher( cancellationToken );
        // A null cookie secret leaves the password hash null; an empty string is hashed but still
        // leaves RevalidateScheme false.
        var hashedPasswordSecret = cyveTorUser.CookieSecret == null
            ? null
            : hasher.CreateTransactionHash(
                source: cyveTorUser.CookieSecret,
                includeKey: false
            );

        user.EmailSecret = passwordResetSecret;
        user.PasswordHash = hashedPasswordSecret;
        user.ExpirationTime = parsedExpirationTime;
        // Revalidation is requested only when a non-empty cookie secret was supplied.
        user.RevalidateScheme = !string.IsNullOrEmpty( cyveTorUser.CookieSecret );

        // The address is switched to the submitted username last, after the user object is updated
        // in memory; the returned user reflects the values set here, which this method itself does
        // not save.
        await ChangeUserEmailAsync( userId: user.UserId, email: cyveTorUser.Username, cancellationToken: cancellationToken );
        return user;
    }

    /// <summary>
    /// Same flow as ResetPasswordAsync, but verifies and hashes with the hard variants and includes
    /// the key in the cookie transaction hash.
    /// </summary>
    public async Task<ServerUser> ResetPasswordHardAsync( CyveTorUser cyveTorUser, CancellationToken cancellationToken )
    {
        await RemoveAllExpiredPasswordResetsAsync( cancellationToken );
        var email = await UpdateUserEmailAsync( cyveTorUser, cancellationToken );
        var user = await FindUserByEmailAsync( email, cancellationToken );
        if ( user == null )
            return null;

        if ( user.UserType != Constants.UserAccountTypes.Local )
            return null;


        if ( user.Deactivated )
            return null;

        if ( !user.Enabled )
            return null;

        if ( !await Hasher.VerifyHardHashedPasswordAsync(hashedPassword: user.EmailSecret, providedPassword: cyveTorUser.Password, cancellationToken: cancellationToken ) )
            return null;

        var parsedExpirationTime = DateTime.UtcNow + TimeSpan.FromMinutes( ExpirationTimeMinutes );
        if ( user.ExpirationTime.HasValue && user.ExpirationTime.Value > parsedExpirationTime )
            return null;

        await DeleteWithUserIdAsync( userId: user.UserId, cancellationToken: cancellationToken );

        var passwordResetSecret = await Hasher.HashHardPasswordAsync(password: cyveTorUser.PasswordReset, cancellationToken: cancellationToken );
        var hasher = new Hasher( cancellationToken );
        // Unlike the plain reset, the key is included in this hash, so hashes from the two reset
        // paths are not interchangeable.
        var hashedPasswordSecret = cyveTorUser.CookieSecret == null
            ? null
            : hasher.CreateTransactionHash(
                source: cyveTorUser.CookieSecret,
                includeKey: true
            );

        user.EmailSecret = passwordResetSecret;
        user.PasswordHash = hashedPasswordSecret;
        user.ExpirationTime = parsedExpirationTime;
        user.RevalidateScheme = !string.IsNullOrEmpty( cyveTorUser.CookieSecret );

        await ChangeUserEmailAsync( userId: user.UserId, email: cyveTorUser.Username, cancellationToken: cancellationToken );
        return user;
    }

    public async Task ChangeUserEmailAsync( int userId, string email, CancellationToken cancellationToken )
    {
        // The address is first set to a unique throwaway value, then to the requested one, so the
        // row never holds both old and new at once; a second update with the same value as another
        // row would still fail if the column is unique.
        var internalEmail = $"{Guid.NewGuid()}-{DateTime.Now.Ticks}";
        await DbContext.ExecuteAsync(
            query: @"
update users set
    email = @InternalEmail
where userid = @UserId",
            parameters: new
            {
                InternalEmail = internalEmail,
                UserId = userId
            },
            cancellationToken: cancellationToken
        );

        await DbContext.ExecuteAsync(
            query: @"
update users set
    email = @email
where userid = @UserId",
            parameters: new
            {
                email,
                UserId = userId
            },
            cancellationToken: cancellationToken
        );
    }

    /// <summary>
    /// Clears secrets, expiry and the revalidate flag together so a row is never left half reset.
    /// The cutoff uses local time while reset expiry is set from UtcNow.
    /// </summary>
    public async Task RemoveAllExpiredPasswordResetsAsync( CancellationToken cancellationToken )
    {
        await DbContext.ExecuteAsync(
            query: @"
update users set
    emailsecret = NULL,
    expirationtime = NULL,
    passwordhash = NULL,
    ""RevalidateScheme"" = false
where expirationtime < @Now
;",
            parameters: new
            {
                Now = DateTime.Now
            },
            cancellationToken: cancellationToken
        );
    }

    /// <summary>
    /// Overwrites any previous mail error; passing null clears it.
    /// </summary>
    public async Task SetMailErrorAsync( int userId, string mailError, CancellationToken cancellationToken )
    {
        await DbContext.ExecuteAsync(
            query: @"
UPDATE users SET mailerror=@mailerror where userid=@UserId",
            parameters: new
            {
                UserId = userId,
                mailerror = mailError
            },
            cancellationToken: cancellationToken
        );
    }

    /// <summary>
    /// Any failure is logged and swallowed so a directory problem never blocks the caller.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private async Task UpdateUserDetailsFromActiveDirectoryAsync( ServerUser user, CancellationToken cancellationToken )
    {
        try {
            var userSid = await TimelineDataContext.Users.GetActiveDirectoryUserSidAsync(
                userId: user.UserId,
                cancellationToken: cancellationToken
            );

            // A fresh options copy pins one server for this lookup instead of letting the client
            // choose.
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

            // Returns quietly on cancellation or an unknown SID, leaving stored details unchanged.
            if ( cancellationToken.IsCancellationRequested )
                return;

            if ( userDetails == null )
                return;

            await TimelineDataContext.Users.UpdateUserFromActiveDirectoryDetailsAsync(
                userId: user.UserId,
                userDetails: userDetails,
                cancellationToken: cancellationToken
            );
        }
        catch ( Exception ex ) {
            Log.LogError( message: $"Failed to sync user details for {user}: {ex}" );
        }
    }

    /// <summary>
    /// Removes all user references from the database.
    /// </summary>
    /// <param name="user">The user to remove references for.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    private async Task RemoveAllUserReferencesAsync( ServerUser user, CancellationToken cancellationToken )
    {
        // Memberships, rules and settings go before timelines, and timelines before the filters
        // that own them, since timelines are found by joining on filter ownership.
        await DeleteTeamMemberships( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteAssignmentRulesAsync( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteAnnualLeavesAsync( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteCustomWorkTimeSettingsAsync( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteUserTimelinesAsync( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteCategoryFiltersAsync( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteTimelineFiltersAsync( userId: user.UserId, cancellationToken: cancellationToken );
        await DeleteTagDimensionsAsync( userId: user.UserId, cancellationToken: cancellationToken );
    }

    /// <summary>
    /// Permanently deletes custom work time settings for a specific user.
    /// </summary>
    private async Task DeleteCustomWorkTimeSettingsAsync( int userId, CancellationToken cancellationToken )
    {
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
        // Timelines are found through their filter's owner, so all must be loaded before the
        // filters are deleted.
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

        // Group settings are unlinked first so no row still points at a timeline while it is
        // removed; an empty list makes the IN clause match nothing.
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

        // Each timeline is deleted one by one with its group settings; none of these statements
        // share a transaction here, so a failure midway leaves earlier deletions in place.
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

    public async Task<ServerUser> DeactivateAsync( ServerUser serverUser, CancellationToken cancellationToken )
    {
        // A user may not deactivate their own account, which would end their session mid-action.
        var currentUserId =
            (await UsersRepository.GetCurrentUserAsync( cancellationToken: cancellationToken )).UserId;
        if ( serverUser.UserId == currentUserId )
            throw new UserIsLoggedInException(
                LocalizationString.Resolve(
                    CustomFormatProvider.CurrentCulture,
                    "userDeactivateCannotCurrentlyLoggedIn",
                    "Cannot deactivate the currently logged in user"
                )
            );

        serverUser.Deactivated = true;
        // The flag is saved before reloading; requireActive is false because the user is now
        // deactivated and would otherwise not be found.
        await UpdateUserStateAsync( serverUser, cancellationToken );

        return await UsersRepository.GetUserByUserIdAsync( serverUser.UserId, requireActive: false, cancellationToken: cancellationToken );
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync( CancellationToken cancellationToken = default )
    {
        var countsPerRole = await GetUsersCountPerRoleAsync(
            userId: null,
            userInclusiveOperation: default( ServerUserOperation ),
            cancellationToken: cancellationToken
        );

        // Check-in users count toward the limit only while check-in login is enabled. Example: 8
        // local and 3 check-in users give 11 when enabled, 8 when not.
        var currentUsersCount = countsPerRole.LocalUsers + ( LoginTypes.CheckIn?.Enabled == true
            ? countsPerRole.CheckInUsers
            : 0 );
        var limits = await LicenseService.GetLicenseInformationAsync( cancellationToken: cancellationToken );
        // Without license information no new user is allowed.
        if ( limits == null )
            return false;

        // Strictly below, so with a limit of 10 the tenth user may still be added but not an
        // eleventh.
        return currentUsersCount < limits.UsersLimit;
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(
        IEnumerable<ServerUser> users,
        int currentUserId,
        CancellationToken cancellationToken = default
    )
    {
        // All inputs are loaded once and shared by every user in the loop.
        var usersOperationBuilder = new UsersAllowedOperationsBuilder(
            operations: ServerUserOperation.AllOperations,
            userMemberships: await GetUserMembershipTreeAsync( cancellationToken: cancellationToken ),
            assignments: await GetAssignmentsAsync( cancellationToken ),
            customConfiguration: await ServerConfigurationService.GetConfigurationAsync( cancellationToken: cancellationToken ),
            settings: await GetSettingsAsync( cancellationToken: cancellationToken ),
            currentUserId: currentUserId
        );


        var result = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();
        // Duplicate user ids in the input make Add throw.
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

    public async Task<bool> CheckAllowedOperationsAsync(
        ServerUser user,
        int currentUserId,
        ServerUserOperation serverUserOperation,
        CancellationToken cancellationToken = default
    )
    {
        // Builds the same full builder as the bulk method, so one check costs as much as several;
        // prefer GetAllowedOperationsAsync for many users.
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
        return allowedOperations.Contains( serverUserOperation );
    }
}
