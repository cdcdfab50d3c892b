namespace Oblatix.CyveTor.Shared.Ui;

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
