using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Oblatix.CyveTor.Shared.Ui;

public enum UiRequestAccess
{
    Authenticated,
    NotAuthenticated
}

/// <summary>
/// Marks a UI request type; its name is the request name that the UI posts.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access = UiRequestAccess.Authenticated) : Attribute
{
    public UiRequestAccess Access { get; } = access;
}

public static class UiRequestJsonOptions
{
    public static readonly JsonSerializerOptions Default = new(JsonSerializerDefaults.Web) { WriteIndented = true, TypeInfoResolver = new DefaultJsonTypeInfoResolver() };

    public static readonly JsonSerializerOptions DefaultNotIndented = new(JsonSerializerDefaults.Web) { TypeInfoResolver = new DefaultJsonTypeInfoResolver() };
}

/// <summary>
/// The UI request types of the program, by name.
/// </summary>
public class RequestTypeCache
{
    private readonly Dictionary<string, Type> _types = MainAssembly.Current.GetTypes()
        .Where(t => t.IsDefined(typeof(UiRequestAttribute), false))
        .ToDictionary(t => t.Name);

    public Type? GetType(string requestName) => _types.GetValueOrDefault(requestName);
}
