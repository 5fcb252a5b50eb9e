using Prism.Mvvm;
using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ProgramStrip.Model
{
    /// <summary>
    /// Representor object for programs's view logic 
    /// </summary>
    public class SlotInfo : BindableBase
    {
        #region Private fields

        private string _ProgramName;
        private bool _IsActive;
        private string _DeleteToolTip;
        private string _MoveToolTip;

        #endregion

        #region Constructors

        /// <summary>
        /// IsActive is computed once here from the two slots. Later changes to a slot's IsActive,
        /// or reassigned slots, do not update it. A null slot counts as inactive.
        /// </summary>
        public SlotInfo(ProgramSlot leftProgramSlot, ProgramSlot rightProgramSlot)
        {
            LeftProgramSlot = leftProgramSlot;
            RightProgramSlot = rightProgramSlot;

            // If either of the sides is active, that is the activity of the pair too.
            IsActive = (LeftProgramSlot?.IsActive ?? false) || (RightProgramSlot?.IsActive ?? false);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The text to be shown in the program name box
        /// </summary>
        public string ProgramName
        {
            get => _ProgramName;
            set => SetProperty(ref _ProgramName, value);
        }
        /// <summary>
        /// The program information of left side
        /// </summary>
        public ProgramSlot LeftProgramSlot { get; private set; }
        /// <summary>
        /// The program information of right side
        /// </summary>
        public ProgramSlot RightProgramSlot { get; private set; }
        /// <summary>
        /// Determines whether this instance program is active.
        /// </summary>
        public bool IsActive { get => _IsActive; set => SetProperty(ref _IsActive, value); }
        /// <summary>
        /// The tool tip to be shown when the mouse hovering the delete program button
        /// </summary>
        public string DeleteToolTip { get => _DeleteToolTip; set => SetProperty(ref _DeleteToolTip, value); }
        /// <summary>
        /// The tool tip to be shown when the mouse hovering the move program button
        /// </summary>
        public string MoveToolTip { get => _MoveToolTip; set => SetProperty(ref _MoveToolTip, value); }
        /// <summary>
        /// Read fresh on each access and raises no change notification, so bindings only refresh
        /// when something else triggers them. True when either side has TSG enabled, and false when
        /// both slots are null.
        /// </summary>
        public bool IsTsgEnabled => (LeftProgramSlot?.IsTsgEnabled ?? false) || (RightProgramSlot?.IsTsgEnabled ?? false);

        /// <summary>
        /// Returns whether this program has DAI.
        /// </summary>
        public bool HasDAI(EarSide side)
        {
            // Return True if any of the sides this program is configured applied to has DAI.
            if ((side.ContainsSide(EarSide.Left) && (LeftProgramSlot?.IsDAI ?? false))
                || (side.ContainsSide(EarSide.Right) && (RightProgramSlot?.IsDAI ?? false)))
                return true;

            // Default behavior return False.
            return false;
        }

        /// <summary>
        /// Count of active sides by using non-zero EnvironmentID as the criterion of being active
        /// </summary>
        public int ActiveSidesCount
        {
            get
            {
                // Counts by EnvironmentId rather than IsActive, so this can differ from the pair's
                // IsActive flag. With a null slot the lifted comparison is false, giving 0.
                // Example: left id 3 and right id 0 give 1.
                int leftActiveSide = LeftProgramSlot?.EnvironmentId > 0 ? 1 : 0;
                int rightActiveSide = RightProgramSlot?.EnvironmentId > 0 ? 1 : 0;

                return leftActiveSide + rightActiveSide;
            }
        }

        #endregion

        #region Public method

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        public void Delete()
        {
            //Set the is active of program slot to false
            if (LeftProgramSlot != null)
                LeftProgramSlot.IsActive = false;

            // Each null side is skipped on its own, so a one-sided pair can still be deleted.
            if (RightProgramSlot != null)
                RightProgramSlot.IsActive = false;
            // The pair flag goes through SetProperty, so bound views are notified.
            IsActive = false;
        }

        /// <summary>
        /// A null source leaves both slots unchanged. Only the sides contained in the side argument
        /// are taken, and IsActive is not recalculated.
        /// </summary>
        public void AssignProgramSlots(EarSide side, SlotInfo source)
        {
            if (source != null)
            {
                if (side.ContainsSide(EarSide.Left))
                    LeftProgramSlot = source.LeftProgramSlot;
                if (side.ContainsSide(EarSide.Right))
                    RightProgramSlot = source.RightProgramSlot;
            }
        }

        /// <summary>
        /// Any false value means the right side. The assignment sends no property-change
        /// notification.
        /// </summary>
        public void AssignProgramSlot(bool isLeftSide, ProgramSlot programSlot)
        {
            if (isLeftSide)
                LeftProgramSlot = programSlot;
            else
                RightProgramSlot = programSlot;
        }

        #endregion
    }
}
