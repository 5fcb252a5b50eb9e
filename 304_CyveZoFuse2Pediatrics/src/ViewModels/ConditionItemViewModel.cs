/*
 * Pairs one acoustic transform procedure value with its display name, for use as an entry in a
 * combo-box list of measurement conditions.
 */
using CyveZo.Fuse2.Controls.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class ConditionItemViewModel : ComboBoxItemViewModel<ObjectName, Acoustic_Transform_Procedures>
    {
        #region Constructors

        public ConditionItemViewModel(Acoustic_Transform_Procedures value, ObjectName displayMember)
        {
            Value = value;
            DisplayMember = displayMember;
        }

        #endregion Constructors
    }
}
