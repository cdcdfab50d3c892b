using Dapper;

namespace Oblatix.CyveTor.Server.Data;

/// <summary>
/// Reads and writes a column that holds the value as JSON.
/// </summary>
public class JsonTypeHandler<T> : SqlMapper.TypeHandler<T>
{
    public override T? Parse(object value) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>((string)value);

    public override void SetValue(System.Data.IDbDataParameter parameter, T? value) => parameter.Value = Newtonsoft.Json.JsonConvert.SerializeObject(value);
}
