/*
 * Tests timeline merging through the real program container, plus several pure helpers. The
 * helpers are the overnight-activity filter with a shifted day start, the legacy XML text-data
 * reader and writer, the conversion of legacy resources into change-log values, and small
 * view-model builders. Each service test calls TestServer.ProgramServices, so it has its own data
 * folder and runs signed in as user 1.
 */
using System.Dynamic;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;
using Oblatix.CyveTor.Server.LegacyTimelines;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Backend.Tests;

public class TimelineTests
{
    [Fact]
    public async Task TimelineIsMergedIntoTheServerTagTimeline()
    {
        var services = TestServer.ProgramServices();
        var timelines = services.GetRequiredService<TimelineService>();
        // Creates user 1's single-user timeline; with the source saved next, exactly two timelines
        // exist.
        await timelines.CreateSingleUserTimelineIfNotExistsAsync(new CreateSingleUserTimelineRequest(1), default);
        var serverTagTimeline = (await services.GetRequiredService<ServerTagTimelineService>().GetServerTagTimelineAsync(1, default))!;
        // The source carries tags that only the merge can move onto the server-tag timeline.
        var source = await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "laptop", OwnerId = 1, UserId = 1, SchemaName = "ComputerUsage", Tags = ["a", "b"] }, default);
        Assert.Equal(2, (await timelines.GetTimelinesAsync(default)).Length);

        // The merge copies the source's tags onto the server-tag timeline and deletes the source.
        await services.GetRequiredService<MyTimelinesControllerService>().MergeTimelineIntoServerTagTimelineAsync("laptop", default);

        Assert.Equal(new[] { "a", "b" }, (await timelines.GetTimelineAsync(serverTagTimeline.TimelineKey, default))!.Tags);
        Assert.Null(await timelines.GetTimelineAsync(source.TimelineKey, default));
    }

    [Fact]
    public async Task FailedMergesChangeNothing()
    {
        var services = TestServer.ProgramServices();
        var timelines = services.GetRequiredService<TimelineService>();
        await timelines.CreateSingleUserTimelineIfNotExistsAsync(new CreateSingleUserTimelineRequest(1), default);
        await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "laptop", OwnerId = 1, SchemaName = "ComputerUsage", Tags = ["a"] }, default);
        // Snapshot taken before the failing calls, so it can be compared with the state
        // afterwards.
        var before = await timelines.GetTimelinesAsync(default);
        var merge = services.GetRequiredService<MyTimelinesControllerService>();

        // Four failures follow. The first listed timeline is rejected by validation, an unknown
        // key is not found, a timeline owned by user 2 with no user is rejected by validation, and
        // user 2 may not merge user 1's timeline.
        await Assert.ThrowsAsync<OperationValidationException>(() => merge.MergeTimelineIntoServerTagTimelineAsync(before[0].TimelineKey, default));
        await Assert.ThrowsAsync<NotFoundException>(() => merge.MergeTimelineIntoServerTagTimelineAsync("unknown", default));
        await timelines.SaveTimelineAsync(new Timeline { TimelineKey = "orphan", OwnerId = 2, SchemaName = "ComputerUsage" }, default);
        await Assert.ThrowsAsync<OperationValidationException>(() => merge.MergeTimelineIntoServerTagTimelineAsync("orphan", default));
        TestServer.SignIn(services, 2);
        await Assert.ThrowsAsync<NotAuthorizedException>(() => merge.MergeTimelineIntoServerTagTimelineAsync("laptop", default));

        // Keys and tags must match the snapshot once the separately saved orphan is left out, so
        // no failed merge wrote anything.
        Assert.Equal(before.Select(t => (t.TimelineKey, string.Join(",", t.Tags))),
            (await timelines.GetTimelinesAsync(default)).Where(t => t.TimelineKey != "orphan").Select(t => (t.TimelineKey, string.Join(",", t.Tags))));
    }

    [Fact]
    public void OvernightActivitiesAreDropped()
    {
        // The day starts at 04:00, so the hours until 04:00 count as the previous night.
        var shift = new DayStartShift(TimeSpan.FromHours(4));
        ActivityReportActivity Activity(string start, string end) => new(DateTimeOffset.Parse(start), DateTimeOffset.Parse(end), null);
        var evening = Activity("2026-01-01T20:00Z", "2026-01-01T23:00Z");
        var afterMidnight = Activity("2026-01-01T23:00Z", "2026-01-02T03:00Z");
        var untilDayStart = Activity("2026-01-02T03:00Z", "2026-01-02T04:00Z");
        var overDayStart = Activity("2026-01-02T03:30Z", "2026-01-02T05:00Z");
        var nextDay = Activity("2026-01-02T09:00Z", "2026-01-02T10:00Z");
        var overTwoDays = Activity("2026-01-01T10:00Z", "2026-01-03T10:00Z");

        // Input is given in reverse order and comes back ordered by start; the 23:00 to 03:00
        // activity stays with the evening before.
        Assert.Equal(new[] { evening, afterMidnight }, OvernightActivityFilter.Get(new[] { afterMidnight, evening }, shift));
        // The activity from 03:00 to 04:00 ends exactly at the day start and is kept. The one from
        // 03:30 to 05:00 crosses 04:00 and is dropped, as is the one spanning more than a whole
        // day.
        Assert.Equal(new[] { evening, afterMidnight, untilDayStart, nextDay },
            OvernightActivityFilter.Get(new[] { nextDay, overTwoDays, overDayStart, untilDayStart, afterMidnight, evening }, shift));
    }

    [Fact]
    public void LegacyTextDataIsReadAndWritten()
    {
        // The leading byte-order mark is skipped. Element names become camelCase, and
        // RelatedActivityId is read as an int. The empty element and IsOvernightActivity are not
        // returned.
        var values = LegacyEntityTextDataHelper.GetValuesFromTextData(
            "\uFEFF<ApplicationActivityTextData><RelatedActivityId>7</RelatedActivityId><Empty /><IsOvernightActivity>true</IsOvernightActivity><WindowTitle>Mail</WindowTitle><Notes>x</Notes></ApplicationActivityTextData>").ToArray();
        Assert.Equal(new KeyValuePair<string, object>[] { new("relatedActivityId", 7), new("windowTitle", "Mail"), new("notes", "x") }, values);
        // Empty text yields an empty sequence rather than an exception.
        Assert.Empty(LegacyEntityTextDataHelper.GetValuesFromTextData(""));

        dynamic other = new ExpandoObject();
        other.windowTitle = "Mail";
        // The root name joins the two kind arguments with "TextData". Dynamic properties are
        // written first in PascalCase, then RelatedActivityId and Notes, with no byte-order mark.
        Assert.Equal("<ApplicationActivityTextData><WindowTitle>Mail</WindowTitle><RelatedActivityId>7</RelatedActivityId><Notes>x</Notes></ApplicationActivityTextData>",
            LegacyEntityTextDataHelper.GetTextDataFromActivity("Application", "Activity", 7, "x", other));
        // An unknown kind gives null, and a known kind with no properties also gives null.
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup("Unknown", "Group", other));
        Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup("Tag", "Group", new ExpandoObject()));
    }

    [Fact]
    public void LegacyEntitiesBecomeChangeLogValues()
    {
        // The null argument adds no entry to the values.
        Assert.Equal(new EntityValues { ["name"] = "Work", ["key"] = "W" }, LegacyEntityValueFactory.CreateFolder(new FolderResource("Work", null, "W")));

        var folders = new Dictionary<string, Change> { ["f"] = new("10") };
        // The group name is read from the text data ("Inner") rather than the displayed name. The
        // folder key "f" is translated through the folders map to its id "10".
        var group = LegacyEntityValueFactory.CreateGroup(new GroupResource("Shown", "<TagGroupTextData><Name>Inner</Name></TagGroupTextData>", "red", null, null, null, "f", null), folders);
        Assert.Equal(new EntityValues { ["name"] = "Inner", ["color"] = "red", ["folderId"] = "10" }, group);

        var groups = new Dictionary<string, Change> { ["g"] = new("20") };
        // Group keys are mapped through the groups map to their ids.
        Assert.Equal(new[] { "20" }, LegacyEntityValueFactory.CreateGroupList(new GroupListResource(null, ["g"]), groups)["groupIds"]);

        var start = DateTimeOffset.Parse("2026-01-01T10:00Z");
        var activity = LegacyEntityValueFactory.CreateActivity(new ActivityResource("Mail", null, start, start.AddHours(1), "g", null, true), true, groups, new());
        // Only these keys appear, in this order; the null arguments add nothing.
        Assert.Equal(new[] { "name", "groupId", "isActive", "timeInterval" }, activity.Keys);
        // An end before the start yields null rather than an interval.
        Assert.Null(LegacyEntityValueFactory.CreateActivity(new ActivityResource("Mail", null, start, start.AddHours(-1), null, null, null), true, groups, new()));
    }

    [Fact]
    public void EnvironmentAndScreenshotModelsAreBuilt()
    {
        // With no editor properties the model uses the environment name and true; given properties
        // replace both.
        Assert.Equal(new EnvironmentEditorPropertiesModel("env", true), EnvironmentEditorPropertiesModel.Create("env", null));
        Assert.Equal(new EnvironmentEditorPropertiesModel("editor", false), EnvironmentEditorPropertiesModel.Create("env", new EnvironmentEditorProperties("editor", false)));
        // A null environment name throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => EnvironmentEditorPropertiesModel.Create(null!, null));

        var screenshots = new[] { new ScreenshotModel("1.jpg") };
        Assert.Equal(new ScreenshotListModel("env", screenshots, "t"), ScreenshotListModel.CreateListScreenshots(new ScreenshotDocument("env"), screenshots, "t"));
    }
}
