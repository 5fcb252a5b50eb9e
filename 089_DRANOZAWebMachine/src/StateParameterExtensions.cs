/*
 * Returns the value, as T, of the first parameter with the given name, or default(T) when no name
 * matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace DRANOZA.Web.Machine;

public static class StateParameterExtensions
{
    public static T? Get<T>(this IEnumerable<StateParameter> parameters, string name)
    {
        var result = parameters
            .FirstOrDefault(p => p.Name == name);

        return result != null
            ? result.GetValue<T>()
            : default;
    }
}
