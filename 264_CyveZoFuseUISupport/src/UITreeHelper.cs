/*
 * Static helpers that search the WPF visual tree down for an element of a given type and up for an
 * ancestor. FindVisualDescendant matches the exact type and applies templates as it goes;
 * FindVisualChild matches T or any subtype without applying templates. FindVisualParent climbs
 * through GetParentObject, which prefers the content or logical parent and falls back to the
 * visual parent.
 */
namespace CyveZo.Fuse.UI.Support
{
	using System.Windows;
	using System.Windows.Media;

    ///<summary>Helper class for finding items in the UI tree (i.e. visual tree)</summary>
    public static class UITreeHelper
    {
        public static T FindVisualDescendant<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent != null)
            {
                // Only the exact runtime type matches, so a subclass of T is passed over here,
                // unlike in FindVisualChild.
                if (parent.GetType() == typeof(T))
                {
                    return parent as T;                    
                }
                T found = null;
                // NOTE: applying the template first makes sure elements that only build their visual children from their template have them available.
                FrameworkElement element = parent as FrameworkElement;
                if (element != null)
                {
                    element.ApplyTemplate();
                }

                // Depth-first in child index order: a match anywhere under child 0 is returned
                // before child 1 is looked at.
                for (int x = 0; x < VisualTreeHelper.GetChildrenCount(parent); x++)
                {
                    // A child that is not a Visual becomes null and yields null, so its subtree is
                    // skipped.
                    found = FindVisualDescendant<T>(VisualTreeHelper.GetChild(parent, x) as Visual);
                    if (found != null)
                    {
                        break;
                    }
                }
                return found;
            }
            return null;      
        }

        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    // The child is tested before its own subtree, but a deep match under an
                    // earlier sibling still beats a direct child at a later index.
                    if (child != null && child is T)
                    {
                        return child as T;
                    }
                    else
                    {
                        T childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                        {
                            return childOfChild;
                        }
                    }
                }
            }

            return null;
        }

        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = GetParentObject(child);

            if (parentObject == null)
            {
                return null;
            }
            // The starting element is never returned; the first ancestor that is T or a subtype
            // is.
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            return FindVisualParent<T>(parentObject);

        }

		///<summary> This method is an alternative to WPF's VisualTreeHelper.GetParent().
		/// Return the parent of a dependency object. Will check both visual tree and logical tree</summary>
		///<definition>https://msdn.microsoft.com/en-us/library/cc748214(v=vs.100).aspx</definition>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null) return null;
            ContentElement contentElement = child as ContentElement;

            // For content elements the visual parent is never tried: the content parent, then the
            // logical parent, or null.
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                {
                    return parent;
                }

                FrameworkContentElement contentElementContainer = contentElement as FrameworkContentElement;
                return contentElementContainer == null ? null : contentElementContainer.Parent;
            }
            else
            {
                FrameworkElement element = child as FrameworkElement;
                if (element != null)
                {
                    // if parent is null, control is not part of logical tree,
                    DependencyObject parent = element.Parent;
                    if (parent != null)
                    {
                        return parent;
                    }
                }
            }
            // Reached for FrameworkElements outside a logical tree and for visuals that are not
            // FrameworkElements.
            return VisualTreeHelper.GetParent(child);
        }
    }
}
