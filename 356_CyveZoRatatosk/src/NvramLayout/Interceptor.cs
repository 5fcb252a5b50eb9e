/*
 * Marks LayoutItem methods that stand in for reading or writing a named property, and finds them
 * by reflection. Getters and setters come back as pairs of the intercepted property name and a
 * delegate bound to the given item. The queries are lazy, so reflection runs again on each
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Ratatosk.NvramLayout
{
    [AttributeUsage(AttributeTargets.Method)]
    public class InterceptingGetAttribute : Attribute
    {
        public string InterceptedProperty { get; private set; }

        public InterceptingGetAttribute(string propertyName)
        {
            // Null and empty names are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
            InterceptedProperty = propertyName;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class InterceptingSetAttribute : Attribute
    {
        public string InterceptedProperty { get; private set; }

        public InterceptingSetAttribute(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
            InterceptedProperty = propertyName;
        }
    }

    public static class Interceptors
    {
        public static IEnumerable<KeyValuePair<string, Func<object>>> GetInterceptingGetters(this LayoutItem item)
        {
            // Scans the public and non-public instance methods of the item's runtime type. Each
            // delegate invokes its method with no arguments, so a marked getter must take none.
            return item.GetType()
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Where(mi => Attribute.IsDefined(mi, typeof(InterceptingGetAttribute)))
                .Select(mi => new
                                  {
                                      mi,
                                      attr = Attribute.GetCustomAttribute(mi, typeof(InterceptingGetAttribute)) as InterceptingGetAttribute
                                  }).Select(a => new KeyValuePair<string, Func<object>>(a.attr.InterceptedProperty, () => a.mi.Invoke(item, null)));
        }

        public static IEnumerable<KeyValuePair<string, Action<object>>> GetInterceptingSetters(this LayoutItem item)
        {
            // Each setter delegate passes its single object argument through Invoke. A marked
            // method must therefore accept exactly one parameter that is compatible with the
            // value.
            return item.GetType()
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Where(mi => Attribute.IsDefined(mi, typeof(InterceptingSetAttribute)))
                .Select(mi => new
                {
                    mi,
                    attr = Attribute.GetCustomAttribute(mi, typeof(InterceptingSetAttribute)) as InterceptingSetAttribute
                }).Select(a => new KeyValuePair<string, Action<object>>(a.attr.InterceptedProperty, (o) => a.mi.Invoke(item, new[] { o })));
        }

        public static bool IsIntercepting(this LayoutItem item)
        {
            // True when at least one method carries either attribute.
            return item.GetInterceptingGetters().Any() || item.GetInterceptingSetters().Any();
        }

        public static bool IsInterceptable(this LayoutItem item)
        {
            // IsSubclassOf returns false for the type itself. An item whose type is exactly one of
            // the two base classes is therefore not counted; only types derived from them are.
            return item.GetType().IsSubclassOf(typeof(FixedSizeInterceptableLayoutItem)) || item.GetType().IsSubclassOf(typeof(VariableSizedInterceptableLayoutItem));
        }
    }
}
