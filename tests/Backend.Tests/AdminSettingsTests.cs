/*
 * Integration tests start a TestServer and call its /ui-api endpoints through an administrator
 * client and signed-in user clients. They cover the license, the setup download and user check,
 * and the screenshots settings. One test checks the license saver and resolver directly, without a
 * server. The screenshots test reuses one data folder across three servers to see what is kept.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Backend.Tests;

public class AdminSettingsTests
{
    [Fact]
    public async Task LicenseTrialIsSavedAndKeysAreRefused()
    {
        using var server = new TestServer();
        var admin = server.Client();
        // A trial stores no name or key, so both read back as JSON null.
        await Post(admin, new { licenseType = "trial" });
        var trial = JObject.Parse(await admin.GetStringAsync("/ui-api/license"));
        Assert.Equal("trial", trial["licenseType"]);
        Assert.Equal(JTokenType.Null, trial["licenseName"]!.Type);
        Assert.Equal(JTokenType.Null, trial["licenseKey"]!.Type);

        // An unknown type is accepted but ignored, so the stored type stays trial.
        await Post(admin, new { licenseType = "other", licenseName = "A", licenseKey = "B" });
        Assert.Equal("trial", JObject.Parse(await admin.GetStringAsync("/ui-api/license"))["licenseType"]);

        await Post(admin, new { licenseType = "license", licenseName = "A", licenseKey = "B" });
        // With a key saved, the GET answers 204 and the setting holds the name and key joined as
        // "A-B".
        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("/ui-api/license")).StatusCode);
        Assert.Equal("A-B", server.AppSettings.GetSnapshot().GetClientSettings().DeserializeGlobal()!.Licensing!.License);

        Assert.Equal("Invalid", JObject.Parse(await admin.GetStringAsync("/ui-api/license/check?licenseName=A&licenseKey=B"))["errorMessage"]);
    }

    [Fact]
    public async Task LicenseNeedsEditSettings()
    {
        using var server = new TestServer();
        // bob is a plain user, so reads come back empty (204, or all-null fields) and the other
        // endpoints answer 403.
        var user = await server.UserClientAsync("bob");
        Assert.Equal(HttpStatusCode.NoContent, (await user.GetAsync("/ui-api/license")).StatusCode);
        var check = JObject.Parse(await user.GetStringAsync("/ui-api/license/check?licenseName=A&licenseKey=B"));
        Assert.All(check.Properties(), p => Assert.Equal(JTokenType.Null, p.Value.Type));
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsJsonAsync("/ui-api/license", new { licenseType = "trial" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/ui-api/screenshotsSettings")).StatusCode);

        var bob = (await server.Users.GetAsync(Oblatix.CyveTor.Shared.Users.UserDatabaseQuery.All, default)).Single(u => u.Username == "bob");
        // Archiving bob makes his next request fail authentication with 401, because archived
        // users are refused at sign-in.
        await server.Users.SaveAsync(bob.Archive(), default);
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.GetAsync("/ui-api/license")).StatusCode);
    }

    [Fact]
    public async Task SetupServesDownloadsAndChecksUsers()
    {
        using var server = new TestServer();
        var admin = server.Client();
        // Before any deployment content is saved, GET setup answers 404, while POST still builds a
        // download from the server's own URL with _override set to forbid.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/ui-api/setup")).StatusCode);

        var download = await admin.PostAsync("/ui-api/setup", null);
        Assert.Equal("attachment; filename=CyveTorTrackerSettings.json", download.Content.Headers.ContentDisposition!.ToString());
        Assert.Equal(new JObject { ["server"] = new JObject { ["url"] = server.Url }, ["_override"] = "forbid" }.ToString(),
            JObject.Parse(await download.Content.ReadAsStringAsync()).ToString());

        // The updater is committed and disposed inside the block before the GET, which then
        // returns the saved content.
        using (var updater = await server.AppSettings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Set("DeploymentContent", new DeploymentFileDto { Server = new ClientSettingsServerDto { Url = "http://tracker.example" } });
            await updater.CommitAsync();
        }

        Assert.Equal("http://tracker.example", JObject.Parse(await admin.GetStringAsync("/ui-api/setup"))["server"]!["url"]);

        await server.UserClientAsync("locked");
        var locked = (await server.Users.GetAsync(Oblatix.CyveTor.Shared.Users.UserDatabaseQuery.All, default)).Single(u => u.Username == "locked");
        await server.Users.SaveAsync(locked with { LockSecret = "x" }, default);
        // ADMIN counts as Valid despite its upper case, while unknown, empty and locked names are
        // Invalid.
        foreach (var (name, status) in new[] { ("ADMIN", "Valid"), ("nobody", "Invalid"), ("", "Invalid"), ("locked", "Invalid") })
        {
            Assert.Equal($"\"{status}\"", await admin.GetStringAsync($"/ui-api/setup/checkUser?clientUsername={name}"));
        }
    }

    [Fact]
    public async Task ScreenshotsSettingsAreSavedAndKept()
    {
        string folder;
        // The first server is disposed before the second opens on the same folder, so the second
        // reads only what was persisted.
        using (var server = new TestServer())
        {
            folder = server.Folder;
            var admin = server.Client();
            await admin.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=7", null);
            Assert.Equal(JObject.Parse("{\"enabled\":true,\"dir\":\"/shots\",\"keepDays\":7}").ToString(), await admin.GetStringAsync("/ui-api/screenshotsSettings"));
            // Disabling sends no path or days, yet the next server still reports /shots and 7
            // days, so disabling keeps them.
            await admin.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=false", null);
        }

        using (var server = new TestServer(folder: folder))
        {
            Assert.Equal(JObject.Parse("{\"enabled\":false,\"dir\":\"/shots\",\"keepDays\":7}").ToString(), await server.Client().GetStringAsync("/ui-api/screenshotsSettings"));
        }

        // With OpenIdConnect authentication the settings read as disabled with null dir and days,
        // and the post with /other leaves no trace.
        using (var server = new TestServer(new() { ["Server:AuthenticationType"] = "OpenIdConnect" }, folder))
        {
            var admin = server.Client();
            await admin.PostAsync("/ui-api/screenshotsSettings?screenshotsEnabled=true&path=/other&daysLimitValue=1", null);
            Assert.Equal(JObject.Parse("{\"enabled\":false,\"dir\":null,\"keepDays\":null}").ToString(), await admin.GetStringAsync("/ui-api/screenshotsSettings"));
        }
    }

    [Fact]
    public async Task ScheduledLicenseWithoutAScheduleRuleIsNotSaved()
    {
        var appSettings = new GlobalAppSettings(new ConfigurationBuilder().Build());
        var saver = new LicenseSettingsSaver(appSettings, new LicenseDataProvider());
        // LicenseDataProvider answers null for every lookup, so the scheduled save throws and the
        // resolver has nothing to find.
        await Assert.ThrowsAsync<InvalidOperationException>(() => saver.SaveLicenseAsync(new LicenseDescriptor(LicenseKind.Scheduled, "A", "B")));
        Assert.Null(new LicenseResolver(appSettings, new LicenseDataProvider()).Resolve());
    }

    /// <summary>
    /// Fails the calling test on any non-success status, so every license post above must succeed,
    /// including the one with the ignored type.
    /// </summary>
    private static async Task Post(HttpClient client, object body) =>
        (await client.PostAsJsonAsync("/ui-api/license", body)).EnsureSuccessStatusCode();
}
