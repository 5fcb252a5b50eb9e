using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Searches of the element tree: up to the first ancestor, or down to the first or every child,
    /// of a type, optionally with a name or implementing a further type.
    /// </summary>
    public static class VisualTreeHelpers
    {
        public static T FindAncestor<T>(this DependencyObject child) where T : DependencyObject
        {
            return FindAncestor<T>(child, x => true);
        }

        public static T FindAncestor<T>(this DependencyObject child, string name) where T : DependencyObject
        {
            return FindAncestor<T>(child, x => (x as FrameworkElement)?.Name == name);
        }

        public static T FindAncestor<T>(this DependencyObject child, Type type) where T : DependencyObject
        {
            return FindAncestor<T>(child, type.IsInstanceOfType);
        }

        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (var child in FindChildren<T>(parent))
            {
                return child;
            }

            return null;
        }

        public static T FindChild<T>(this DependencyObject parent, string name) where T : DependencyObject
        {
            foreach (var child in FindChildren<T>(parent))
            {
                if ((child as FrameworkElement)?.Name == name)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Every descendant of type T, depth first, in visual order.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null || !(parent is Visual || parent is Visual3D))
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }

                foreach (var descendant in FindChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        private static T FindAncestor<T>(DependencyObject child, Func<T, bool> match) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found && match(found))
                {
                    return found;
                }

                parent = GetParent(parent);
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }

            var parent = (child is Visual || child is Visual3D) ? VisualTreeHelper.GetParent(child) : null;
            return parent ?? LogicalTreeHelper.GetParent(child);
        }
    }
}
