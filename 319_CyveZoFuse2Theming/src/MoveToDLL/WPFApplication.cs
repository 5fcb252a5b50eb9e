/*
 * Implements IApplication on top of the running WPF Application.Current. It reads resources,
 * replaces existing ones with values parsed from strings, sets window icons, lists
 * resource-dictionary entries and system fonts, and reports the main window's size. Every
 * SetResource* method funnels into SetResource, which only overwrites keys the application
 * resources already contain. Unknown keys are dropped silently. A live WPF application must exist
 * for any member to work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Drawing.Text;
using System.Drawing;
using CyveZo.Fuse2.Controls.Extended.WPF.Helper;

namespace CyveZo.Fuse2.Theming.MoveToDLL
{
    public class WPFApplication : IApplication
    {
        public object FindResource(object resourceKey)
        {
            // FindResource throws when the key is not found, whereas TryFindResource returns null.
            return System.Windows.Application.Current.FindResource(resourceKey);
        }

        public object TryFindResource(object resourceKey)
        {
            return System.Windows.Application.Current.TryFindResource(resourceKey);
        }

        public void SetResource(string resourceKey, object value)
        {
            // New keys are never added; a key the resources do not contain is ignored without
            // error.
            if (System.Windows.Application.Current.Resources.Contains(resourceKey))
            {
                System.Windows.Application.Current.Resources[resourceKey] = value;
            }
        }

        public void SetResourceCornerRadius(string resourceKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // "4" gives a uniform radius of 4. "1,2,3,4" gives TopLeft 1, TopRight 2,
                // BottomRight 3 and BottomLeft 4. Two or three parts match neither branch, so
                // nothing is set.
                var parameters = value.Split(new[] { ',' });
                if (parameters != null)
                {
                    System.Windows.CornerRadius? resource = null;
                    if (parameters.Length == 1)
                    {
                        double val;
                        // If the single part does not parse, the resource stays null and nothing
                        // is set.
                        if (double.TryParse(parameters[0], out val))
                        {
                            resource = new System.Windows.CornerRadius(val);
                        }
                    }
                    else if (parameters.Length == 4)
                    {
                        var vals = new double[4];
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            double val;
                            // In the four-part form a part that fails to parse stays 0 rather than
                            // cancelling the update, so "1,x,3,4" becomes 1,0,3,4.
                            if (double.TryParse(parameters[i], out val))
                            {
                                vals[i] = val;
                            }
                        }
                        resource = new System.Windows.CornerRadius(vals[0], vals[1], vals[2], vals[3]);
                    }

                    if (resource.HasValue)
                    {
                        SetResource(resourceKey, resource.Value);
                    }
                }
            }
        }

        public void SetResourceColor(string resourceKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // ColorConverter accepts forms such as "#RRGGBB", "#AARRGGBB" and named colours.
                // Only blank strings are filtered out before the call.
                var color = System.Windows.Media.ColorConverter.ConvertFromString(value);
                if (color != null && color is System.Windows.Media.Color)
                {
                    SetResource(resourceKey, (System.Windows.Media.Color)color);
                }
            }
        }

        public void SetResourceSolidColorBrush(string resourceKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                var color = System.Windows.Media.ColorConverter.ConvertFromString(value);
                if (color != null && color is System.Windows.Media.Color)
                {
                    // Each call creates a new brush for the stored resource.
                    SetResource(resourceKey, new SolidColorBrush((System.Windows.Media.Color)color));
                }
            }
        }

        public void SetResourceBitmapImage(string resourceKey, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                var image = CreateBitmapImage(value);
                if (image != null)
                {
                    SetResource(resourceKey, image);
                }
            }
        }

        public void SetResourceFontFamily(string resourceKey, string value)
        {
            // A font file path becomes WPF's "location#family" form; for example, "file.ttf" whose
            // family is "Sample" becomes "file.ttf#Sample". Any other value, such as a system
            // family name, is used unchanged.
            string name = GetFontFamilyNameFromFile(value);
            if (!string.IsNullOrWhiteSpace(name))
            {
                value += name;
            }

            System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(value);
            if (fontFamily != null)
            {
                SetResource(resourceKey, fontFamily);
            }
        }

        public string GetFontFamilyNameFromFile(string path)
        {
            string result = null;
            if (File.Exists(path))
            {
                // The GDI+ font collection is used only to read the family name from the file and
                // is disposed straight after.
                using (PrivateFontCollection pfc = new PrivateFontCollection())
                {
                    pfc.AddFontFile(path);
                    if (pfc.Families != null && pfc.Families.Length > 0)
                    {
                        // Only the first family in the file is used. The leading "#" is the
                        // separator for the combined path.
                        result = "#" + pfc.Families[0].Name;
                    }
                }
            }
            return result;
        }

        public void SetWindowIcon(string value)
        {
            var image = CreateBitmapImage(value);
            if (image != null)
            {
                // Only windows open at this moment get the icon, and they all share the same
                // frozen bitmap.
                foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                {
                    if (window != null)
                    {
                        window.Icon = image;
                    }
                }
            }
        }

        public IList<Tuple<string, object>> GetResourceKeyValues(string source)
        {
            List<Tuple<string, object>> items = new List<Tuple<string, object>>();

            if (!string.IsNullOrWhiteSpace(source))
            {
                System.Windows.ResourceDictionary wrapper = new System.Windows.ResourceDictionary();

                try
                {
                    // The source must be an absolute URI, such as a pack URI. Any failure to build
                    // or load the dictionary makes the method return an empty list instead of
                    // throwing.
                    wrapper.Source = new Uri(source);
                }
                catch
                {
                    wrapper = null;
                }

                if (wrapper != null)
                {
                    IDictionaryEnumerator enumerator = wrapper.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var item = (DictionaryEntry)enumerator.Current;
                        // Keys are turned into text with ToString, so non-string keys such as
                        // types appear as their ToString form.
                        items.Add(new Tuple<string, object>(item.Key.ToString(), item.Value));
                    }

                    if (items.Count > 1)
                    {
                        items.Sort(delegate (Tuple<string, object> x, Tuple<string, object> y)
                        {
                            // string.CompareTo orders the keys with a culture-sensitive
                            // comparison.
                            return x.Item1.CompareTo(y.Item1);
                        });
                    }
                }
            }

            return items;
        }

        public IList<string> GetSystemFontFamilies()
        {
            IList<string> items = new List<string>();
            foreach (System.Windows.Media.FontFamily fontFamily in Fonts.SystemFontFamilies)
            {
                // FontFamily.ToString yields the family's source name, and the list is sorted
                // alphabetically below.
                items.Add(fontFamily.ToString());
            }

            if (items != null)
            {
                items = items.OrderBy(p => p).ToList();
            }

            return items;
        }

        public Tuple<double, double> GetScreenSize()
        {
            var window = System.Windows.Application.Current.MainWindow;

            // This is the main window's rendered width and height in device-independent units, not
            // the monitor's size. Both are 0 until the window has been laid out.
            return new Tuple<double, double>(window.ActualWidth, window.ActualHeight);
        }

        private System.Windows.Media.Imaging.BitmapImage CreateBitmapImage(string value)
        {
            BitmapImage bitmap = new BitmapImage();
            // UriSource must be set between BeginInit and EndInit. Freeze makes the bitmap
            // read-only so one instance can be shared, for example by several windows in
            // SetWindowIcon. A relative path makes the Uri constructor throw.
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(value);
            bitmap.EndInit();
            bitmap.Freeze();

            return bitmap;
        }
    }
}
