/*
 * JSON options for UI requests with web defaults (camelCase names, case-insensitive reading) and
 * reflection-based type info, one indented and one compact.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Oblatix.CyveTor.Shared.Ui;

public static class UiRequestJsonOptions
{
    public static readonly JsonSerializerOptions Default = new(JsonSerializerDefaults.Web) { WriteIndented = true, TypeInfoResolver = new DefaultJsonTypeInfoResolver() };

    public static readonly JsonSerializerOptions DefaultNotIndented = new(JsonSerializerDefaults.Web) { TypeInfoResolver = new DefaultJsonTypeInfoResolver() };
}
