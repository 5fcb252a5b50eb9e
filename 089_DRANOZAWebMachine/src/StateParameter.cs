/*
 * Holds a named untyped value, read back typed, or default when mismatched.
 */
namespace DRANOZA.Web.Machine;

public record StateParameter(string Name, object Value) {
    public T GetValue<T>() {
        if (Value == null || !(Value is T)) {
            return default;
        }
        return (T)Value;
    }
}
