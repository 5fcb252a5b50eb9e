using System;
using System.Reflection;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Windows;
using System.Windows.Media;


namespace CyveZo.Fuse3.TeleAudiology.MoveToDLL
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Copies every public property of parent into the property on self with the same name and
        /// the same type. It does nothing when either object is null.
        /// </summary>
        public static void CopyPropertiesFrom(this object self, object parent)
        {

            var fromProperties = parent?.GetType().GetProperties();
            var toProperties = self?.GetType().GetProperties();
            if (fromProperties == null || toProperties == null)
                return;

            for (var i = 0; i < fromProperties.Length; i++)
            {
                var fromProperty = fromProperties[i];
                if (fromProperty == null)
                    continue;

                for (var j = 0; j < toProperties.Length; j++)
                {
                    var toProperty = toProperties[j];
                    // The types must match exactly. A property whose type only converts or
                    // inherits is skipped.
                    if (fromProperty.Name != toProperty.Name || fromProperty.PropertyType != toProperty.PropertyType)
                        continue;
                    // This throws if the source property has no getter or the target has no
                    // setter.
                    toProperty.SetValue(self, fromProperty.GetValue(parent));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Compares version strings.
    /// If there is an invalid version string, it's considered older than a valid one.
    /// If both are invalid, they are just considered equal. 
    /// </summary>
    public static class VersionComparer
    {
        /// <summary>
        /// Returns
        /// -1 if v1 is an 'older' version than v2
        /// 0 if v1 equals v2
        /// 1 if v1 is a 'newer' version than v2
        /// </summary>
        /// <param name="v1">Version 1</param>
        /// <param name="v2">Version 2</param>
        /// <returns>-1, 0, or 1 if v1 is less than, equal to, or greater than v2</returns>
        public static int CompareVersions(string v1, string v2)
        {
            var ret = 0; // default : versions are the same
            // Equal strings, including two nulls, return 0 without being parsed.
            if (v1 != v2)
            {
                System.Version ver2 = null;
                System.Version ver1;
                var isValid1 = System.Version.TryParse(v1, out ver1);
                var isValid2 = System.Version.TryParse(v2, out ver2);
                if (isValid1 && isValid2)
                {
                    // System.Version compares part by part, so "1.10" is newer than "1.9", while
                    // plain string order would give the opposite.
                    ret = ver1.CompareTo(ver2);
                }
                else
                {
                    // If both strings aren't valid, let's just say they're the same.  If one of them isn't valid, the valid one should be considered newer.
                    ret = (ver1 == null) ? ((ver2 == null) ? 0 : -1) : ((ver2 == null) ? 1 : ver1.CompareTo(ver2));
                }
            }
            return ret;
        }
    }

    public static class VisualTreeHelperExtention
    {
        /// <summary>
        /// Searches the visual tree.
        /// </summary>
        /// <typeparam name="T">FrameworkElement</typeparam>
        /// <param name="parent">Parent object</param>
        /// <param name="targetType">Target type</param>
        /// <param name="controlName">Control name</param>
        public static T FindControl<T>(this UIElement parent, Type targetType, string controlName) where T : FrameworkElement
        {
            if (parent == null)
                return null;

            // Derived types do not match. T must be assignable from targetType, or the cast that
            // follows throws.
            if (parent.GetType() == targetType)
            {
                var element = (T)parent;
                if (element.Name == controlName)
                {
                    return element;
                }
            }
            
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                // A child that is not a UIElement becomes null here, and the null check at the
                // start of the recursion skips it.
                var child = VisualTreeHelper.GetChild(parent, i) as UIElement;

                var result = FindControl<T>(child, targetType, controlName);
                if (result != null)
                    return result;
            }


            return null;
        }
        
    }

}
