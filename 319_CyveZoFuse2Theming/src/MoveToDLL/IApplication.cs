/*
 * Hides application-level resource and window work behind an interface. Callers read and write
 * resources by key, set colors, brushes, corner radii, images and fonts from string values, and
 * query system fonts and screen size. They use only objects, strings and tuples, never framework
 * types.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Theming.MoveToDLL
{
    public interface IApplication
    {
        object FindResource(object resourceKey);

        object TryFindResource(object resourceKey);

        void SetResource(string resourceKey, object value);

        void SetResourceCornerRadius(string resourceKey, string value);

        void SetResourceColor(string resourceKey, string value);

        void SetResourceSolidColorBrush(string resourceKey, string value);

        void SetResourceBitmapImage(string resourceKey, string value);

        void SetResourceFontFamily(string resourceKey, string value);

        string GetFontFamilyNameFromFile(string path);

        void SetWindowIcon(string value);

        IList<string> GetSystemFontFamilies();

        IList<Tuple<string, object>> GetResourceKeyValues(string source);

        Tuple<double, double> GetScreenSize();
    }
}
