/*
 * Converts between legacy entity "text data" XML and key/value pairs. On reading, it removes a
 * leading byte order mark, then yields each non-empty child of the root with a camel-cased name.
 * On writing, it gathers extra properties, an optional related activity id and optional notes into
 * Pascal-cased child elements under a root named from the schema and entity type. Null is returned
 * when there is nothing to write or the schema is not mapped.
 */
using System.Xml.Linq;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.LegacyTimelines;

public static class LegacyEntityTextDataHelper
{
    public static IEnumerable<KeyValuePair<string, object>> GetValuesFromTextData(string textData)
    {
        // A leading U+FEFF byte order mark would make XDocument.Parse reject the text, so it is
        // stripped first.
        if (!string.IsNullOrEmpty(textData) && textData[0] == '\uFEFF')
        {
            textData = textData.Substring(1);
        }

        var root = string.IsNullOrEmpty(textData) ? null : XDocument.Parse(textData).Root;
        if (root is null)
        {
            // Null or empty text data yields an empty sequence instead of throwing.
            yield break;
        }

        foreach (var element in root.Elements())
        {
            // Empty elements are skipped, and that includes elements written for null values.
            // IsOvernightActivity is never returned.
            if (element.IsEmpty || element.Name.LocalName is "IsOvernightActivity")
            {
                continue;
            }

            // Only RelatedActivityId is converted to an int, and only when it parses. For example,
            // "12" becomes 12, while "x" stays the string "x".
            object value = element.Name.LocalName == "RelatedActivityId" && int.TryParse(element.Value, out var intValue)
                ? intValue
                : element.Value;

            yield return new KeyValuePair<string, object>(element.Name.LocalName.ToCamelCase(), value);
        }
    }

    public static string GetTextDataFromActivity(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, System.Dynamic.ExpandoObject other)
    {
        return GetTextData(schemaName, entityTypeName, relatedActivityId, activityNotes, other);
    }

    public static string GetTextDataFromGroup(string schemaName, string entityTypeName, System.Dynamic.ExpandoObject other)
    {
        return GetTextData(schemaName, entityTypeName, null, null, other);
    }

    /// <summary>
    /// This table also acts as the list of supported schemas: GetTextData returns null for any
    /// schema name that is not here.
    /// </summary>
    private static readonly Dictionary<string, string> TextDataRootPrefixBySchemaName = new()
    {
        { ChangeLogSchemas.Application.Type.Name, "Application" },
        { ChangeLogSchemas.Document.Type.Name, "Document" },
        { ChangeLogSchemas.ComputerUsage.Type.Name, "ComputerUsage" },
        { ChangeLogSchemas.Tag.Type.Name, "Tag" }
    };

    private static string GetTextData(string schemaName, string entityTypeName, int? relatedActivityId, string activityNotes, System.Dynamic.ExpandoObject other)
    {
        // If there are no extra properties, no related id and no notes, there is nothing to
        // serialize.
        if ((other == null || !other.Any()) && relatedActivityId == null && activityNotes == null)
        {
            return null;
        }

        // This check means that GetTextDataRootName, which throws for unknown schemas, is only
        // reached with a mapped schema name.
        if (!TextDataRootPrefixBySchemaName.ContainsKey(schemaName))
        {
            return null;
        }

        var properties = other ?? Enumerable.Empty<KeyValuePair<string, object>>();
        if (relatedActivityId != null)
        {
            // The related id is appended after the extra properties, so it becomes a later element
            // in the XML.
            properties = properties.Append(new KeyValuePair<string, object>("RelatedActivityId", relatedActivityId.Value));
        }

        if (activityNotes != null)
        {
            properties = properties.Append(new KeyValuePair<string, object>(nameof(Shared.Timelines.ChangeLogs.Activity.Notes), activityNotes));
        }

        var elements = properties
            .Select(r => new XElement(r.Key.ToPascalCase(), r.Value))
            .ToArray();

        if (!elements.Any())
        {
            return null;
        }

        // For example, schema prefix "Tag" with entity type "Group" gives the root name
        // "TagGroupTextData".
        var root = GetTextDataRootName(schemaName, entityTypeName);
        // DisableFormatting produces single-line XML with no indentation.
        return new XElement(root, elements).ToString(SaveOptions.DisableFormatting);
    }

    private static XName GetTextDataRootName(string schemaName, string entityTypeName)
    {
        var prefix = TextDataRootPrefixBySchemaName.GetValueOrDefault(schemaName);
        if (prefix is null)
        {
            throw new InvalidOperationException($"Unknown text data schema name: {schemaName}");
        }

        return prefix + entityTypeName + "TextData";
    }
}
