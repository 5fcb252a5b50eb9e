/*
 * Searches a WPF visual tree depth-first for a control of one exact type with a given name and an
 * ear-side tag.
 */
using System;
using System.Windows;
using System.Windows.Media;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AutoREM2.Common;

public static class VisualTreeHelperExtention
{
    /// <summary>
    /// The type test uses exact equality, so subclasses of targetType never match. The element the
    /// search starts from is returned on type and name alone, without its tag being checked.
    /// Matches found among children are kept only when their Tag is an EarSide whose text equals
    /// the requested side.
    /// </summary>
    public static T FindControl<T>(this UIElement parent, Type targetType, string controlName, EarSide tag)
        where T : FrameworkElement
    {
        if (parent == null)
        {
            return null;
        }

        if (parent.GetType() == targetType)
        {
            T item = (T)parent;

            if (item.Name == controlName)
            {
                return item;
            }
        }

        T result = null;

        int count = VisualTreeHelper.GetChildrenCount(parent);

        for (int cntr = 0; cntr < count; cntr++)
        {
            DependencyObject visual = (DependencyObject)VisualTreeHelper.GetChild(parent, cntr);

            if (visual is UIElement)
            {
                T childControl = (visual as UIElement).FindControl<T>(targetType, controlName, tag);

                if (childControl != null && childControl.Tag != null && childControl.Tag is EarSide && childControl.Tag.ToString() == tag.ToString())
                {
                    result = childControl;
                    break;
                }
            }

            // A ContainerVisual is not a UIElement, so the branch above skips it; its direct
            // children are searched here instead.
            if (visual is ContainerVisual)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(visual, i);

                    if (child is UIElement)
                    {
                        T childControl = (child as UIElement).FindControl<T>(targetType, controlName, tag);

                        if (childControl != null && childControl.Tag != null && childControl.Tag is EarSide && childControl.Tag.ToString() == tag.ToString())
                        {
                            result = childControl;
                            break;
                        }
                    }
                }
            }
        }
        return result;
    }
}
