/*
 * Multi-binding converter that expects a ProgramCoupler in the first value and an
 * ObjectNameBuilder in the second. It returns null when fewer than two values arrive. It returns
 * an empty string when either value has the wrong type or no session instance exists. Otherwise it
 * hands back the ObjectNameBuilder it was given. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class BTPNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // This guard keeps the indexing below safe: with one value, values[1] would throw.
            if (values == null || values.Length < 2)
            {
                return null;
            }
            ProgramCoupler coupler = values[0] as ProgramCoupler;
            ObjectNameBuilder nameBuilder = values[1] as ObjectNameBuilder;
            Session session = Session.Instance;
            if (coupler == null || nameBuilder == null || session == null)
            {
                return string.Empty;
            }

            // For accessory couplers the left slot is chosen first, provided it has a non-empty
            // AutoProgramType and a left active product exists. The right slot is only considered
            // when the left one fails that test.
            if (coupler.ProgramType == ProgramType.Accessory)
            {
                ProgramSlot slot = null;
                ActiveProduct activeProduct = null;
                if (coupler.LeftSlot != null && !string.IsNullOrEmpty(coupler.LeftSlot.AutoProgramType) && session.ActiveProductLeft != null)
                {
                    slot = coupler.LeftSlot;
                    activeProduct = session.ActiveProductLeft;
                }
                else if (coupler.RightSlot != null && !string.IsNullOrEmpty(coupler.RightSlot.AutoProgramType) && session.ActiveProductRight != null)
                {
                    slot = coupler.RightSlot;
                    activeProduct = session.ActiveProductRight;
                }
            }
            // The builder object itself is returned, not a string, so the binding target receives
            // the ObjectNameBuilder instance.
            return nameBuilder;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
