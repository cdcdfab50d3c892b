namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// The values of a change-log entity, without null values.
/// </summary>
public class EntityValues : Dictionary<string, object>
{
    public static EntityValues CreateNonNullValues(params KeyValuePair<string, object>[] values)
    {
        var entityValues = new EntityValues();
        foreach (var value in values.Where(v => v.Value != null))
        {
            entityValues[value.Key] = value.Value;
        }

        return entityValues;
    }
}
