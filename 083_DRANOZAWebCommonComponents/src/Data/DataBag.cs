/*
 * Keyed store of arbitrary objects. AddData overwrites any value already under that key, and both
 * GetData overloads return default(T) instead of throwing on a miss.
 */
namespace DRANOZA.Web.CommonComponents.Data;

public class DataBag
{
    private Dictionary<string, object> _Data = null!;

    public DataBag()
    {
        this._Data = new();
    }

    public void AddData(string key, object data)
    {
        _Data[key] = data;
    }

    public T? GetData<T>(string key)
    {
        T? result = default;
        if ( _Data.ContainsKey(key) )
        {
            var data = _Data[key];
            // A value of a derived type counts as a match here.
            if (typeof(T).IsAssignableFrom(data.GetType()))
                result = (T)data;
        }
            
        return result;
    }

    public T? GetData<T>()
    {
        // Needs the exact runtime type. If several values match, the first in dictionary order
        // wins.
        var element = _Data.Values.FirstOrDefault(v => typeof(T).Equals(v.GetType()));
        return element is T t ? t : default(T);
    }
}
