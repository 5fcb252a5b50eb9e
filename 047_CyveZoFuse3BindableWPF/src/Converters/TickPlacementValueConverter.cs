/*
 * Converts between the library's TickPlacement enum and WPF's primitive TickPlacement for
 * bindings. Each direction stringifies the incoming value, parses it as the source enum, and
 * switches over None, TopLeft, Both and BottomRight to choose the same-named target member. Unlike
 * the text converters, failure does not skip the update: null, unparsable text and unnamed parsed
 * values all produce None, so the binding always gets a concrete placement in either direction.
 */
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse3.Bindable.WPF.Converters
{
    /// <summary>
    /// TickPlacementValueConverter class converts values between:
    /// <see cref="Interfaces.TickPlacement"/> and <see cref="System.Windows.Controls.Primitives.TickPlacement"/>
    /// </summary>
    [ValueConversion(typeof(Interfaces.TickPlacement), typeof(System.Windows.Controls.Primitives.TickPlacement))]
    public class TickPlacementValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Preset to None so that input which fails TryParse, such as null or "Sideways", still
            // returns a valid placement.
            System.Windows.Controls.Primitives.TickPlacement result = System.Windows.Controls.Primitives.TickPlacement.None;

            if (Enum.TryParse(value?.ToString(), out Interfaces.TickPlacement convertValue))
            {
                switch (convertValue)
                {
                    case Interfaces.TickPlacement.None:
                        result = System.Windows.Controls.Primitives.TickPlacement.None;
                        break;
                    case Interfaces.TickPlacement.TopLeft:
                        result = System.Windows.Controls.Primitives.TickPlacement.TopLeft;
                        break;
                    case Interfaces.TickPlacement.Both:
                        result = System.Windows.Controls.Primitives.TickPlacement.Both;
                        break;
                    case Interfaces.TickPlacement.BottomRight:
                        result = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
                        break;
                    // Handles numeric text like "8" that parses to an unnamed member; it is
                    // coerced to None.
                    default:
                        result = System.Windows.Controls.Primitives.TickPlacement.None;
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same None default in reverse, covering null and unparsable WPF values.
            Interfaces.TickPlacement result = Interfaces.TickPlacement.None;

            if (Enum.TryParse(value?.ToString(), out System.Windows.Controls.Primitives.TickPlacement convertValue))
            {
                switch (convertValue)
                {
                    case System.Windows.Controls.Primitives.TickPlacement.None:
                        result = Interfaces.TickPlacement.None;
                        break;
                    case System.Windows.Controls.Primitives.TickPlacement.TopLeft:
                        result = Interfaces.TickPlacement.TopLeft;
                        break;
                    case System.Windows.Controls.Primitives.TickPlacement.Both:
                        result = Interfaces.TickPlacement.Both;
                        break;
                    case System.Windows.Controls.Primitives.TickPlacement.BottomRight:
                        result = Interfaces.TickPlacement.BottomRight;
                        break;
                    // An unnamed WPF value parsed from numeric text also maps to None here.
                    default:
                        result = Interfaces.TickPlacement.None;
                        break;
                }
            }

            return result;
        }
    }
}
