/*
 * Exposes one SAS streamer's display name, taken from a semicolon-joined string that holds the
 * names of all streamers. Convert picks the entry at the accessory's index among the session's
 * valid SAS accessories. ConvertBack writes an edited name into that index, then returns the
 * accessory and the rejoined string. The joined string is kept in a static field, so every
 * instance shares it, while each instance keeps its own related accessory.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class StreamerNameConverter : IMultiValueConverter
    {
        private static string _CurrentDisplayName; // Kept because the current name is not received in ConvertBack.
        private FuseAccessory RelatedAccessory { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The accessory is stored on the instance so that ConvertBack, which receives only the
            // edited value, knows which position to update.
            RelatedAccessory = values[0] as FuseAccessory;
            object val = values[1];
            // An unset second value returns an empty string and leaves the stored joined string
            // unchanged.
            if (val != DependencyProperty.UnsetValue)
            {
                List<FuseAccessory> localStreamers = Session.Instance.Accessories.Where((a) => { return a.Type == FuseAccessoryType.SAS && a.IsValid; }).ToList();
                _CurrentDisplayName = val != null ? val.ToString() : string.Empty;
                List<string> names = _CurrentDisplayName.Split(';').ToList();
                // The position comes from the accessory's index in the session list. For example,
                // with a stored value "Alpha;Beta" and the accessory as the second valid streamer,
                // position is 1 and "Beta" is shown. An accessory that is not found gives -1,
                // which returns an empty string.
                int position = localStreamers.IndexOf(RelatedAccessory);
                if (names.Count() > position && position >= 0)
                {
                    return names[position];
                }
            }
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            List<object> response = new List<object>();
            if (_CurrentDisplayName == null)
            {
                _CurrentDisplayName = string.Empty;
            }

            // Get current Streamer
            List<FuseAccessory> localStreamers = Session.Instance.Accessories.Where((a) => { return a.Type == FuseAccessoryType.SAS; }).ToList();
            int position = localStreamers.IndexOf(RelatedAccessory);
            List<string> names = _CurrentDisplayName.Split(';').ToList();
            // The list is padded with empty entries until the position exists. For example, "A;B"
            // with position 3 becomes A, B, "", "", and setting index 3 to "New" joins to
            // "A;B;;New".
            while (names.Count() <= position)
            {
                names.Add(string.Empty);
            }
            if (value != null)
            {
                names[position] = value.ToString();
            }

            // Send to the object in the model
            _CurrentDisplayName = string.Join(";", names.ToArray());
            // The binding sources receive the values in order: the accessory first and the updated
            // joined string second.
            response.Add(RelatedAccessory);
            response.Add(_CurrentDisplayName);

            return response.ToArray();
        }
    }
}
