/*
 * Builds EntityValues for legacy folders, groups, group lists and activities from their resources.
 * Group and activity values start from the pairs parsed out of their text data, then add resource
 * fields. Referenced folder, group and group-list ids are translated to entity ids through the
 * supplied dictionaries of Change records, keyed by resource id.
 */
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

public static class LegacyEntityValueFactory
{
    public static EntityValues CreateFolder(FolderResource folder)
    {
        return EntityValues.CreateNonNullValues(
            new KeyValuePair<string, object>("name", folder.DisplayName),
            new KeyValuePair<string, object>("color", folder.Color),
            new KeyValuePair<string, object>("key", folder.DisplayKey));
    }

    /// <summary>
    /// The folders dictionary must contain every FolderId the group references; otherwise the
    /// indexer throws KeyNotFoundException.
    /// </summary>
    public static EntityValues CreateGroup(GroupResource group, Dictionary<string, Change> folders)
    {
        var textDataValues = LegacyEntityTextDataHelper.GetValuesFromTextData(group.TextData).ToArray();
        // A name taken from the text data wins. DisplayName is added only when the text data has
        // no "name" key, or only null ones.
        if (textDataValues.All(r => r.Key != "name" || r.Value is null))
        {
            textDataValues = textDataValues.Append(new KeyValuePair<string, object>("name", group.DisplayName)).ToArray();
        }

        return EntityValues.CreateNonNullValues(textDataValues
            .Append(new KeyValuePair<string, object>("color", group.Color))
            .Append(new KeyValuePair<string, object>("skipColor", group.SkipColor))
            .Append(new KeyValuePair<string, object>("icon16", group.Icon16))
            .Append(new KeyValuePair<string, object>("icon32", group.Icon32))
            .Append(new KeyValuePair<string, object>("folderId", group.FolderId is null ? null : folders[group.FolderId].EntityId))
            .Append(new KeyValuePair<string, object>("key", group.DisplayKey))
            .ToArray());
    }

    public static EntityValues CreateGroupList(GroupListResource groupList, Dictionary<string, Change> groups)
    {
        // Every id in GroupIds must be a key of the groups dictionary; each one is mapped to that
        // Change's EntityId, keeping the order.
        return EntityValues.CreateNonNullValues(
            new KeyValuePair<string, object>("color", groupList.Color),
            new KeyValuePair<string, object>("groupIds", groupList.GroupIds.Select(r => groups[r].EntityId).ToArray()));
    }

    /// <summary>
    /// Returns null when the start and end times do not form a valid interval, so callers must
    /// handle a missing result.
    /// </summary>
    public static EntityValues CreateActivity(ActivityResource activity, bool setName, Dictionary<string, Change> groups, Dictionary<string, Change> groupLists)
    {
        var activityTimeInterval = ActivityTimeInterval.CreateValidOrNull(activity.StartTime, activity.EndTime);
        if (activityTimeInterval is null)
        {
            return null;
        }

        return EntityValues.CreateNonNullValues(
            LegacyEntityTextDataHelper.GetValuesFromTextData(activity.TextData)
                .Append(new KeyValuePair<string, object>("name", setName ? activity.DisplayName : null))
                .Append(new KeyValuePair<string, object>("groupId", activity.GroupId is null ? null : groups[activity.GroupId].EntityId))
                .Append(new KeyValuePair<string, object>("groupListId", activity.GroupListId is null ? null : groupLists[activity.GroupListId].EntityId))
                .Append(new KeyValuePair<string, object>("isActive", activity.IsActive))
                .Append(activityTimeInterval.CreateFieldValue())
                .ToArray());
    }
}
