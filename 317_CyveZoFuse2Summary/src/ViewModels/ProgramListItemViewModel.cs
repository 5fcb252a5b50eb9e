/*
 * A view model for one entry in a program list. It holds a program number and a main program name,
 * turns them into localized display strings through GetString, and owns an optional
 * left/right/center section. Initialize and InitializeAsync run the base setup first, then
 * initialize each side of that section that implements ILazyInitializable. Dispose releases the
 * section before the base.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ProgramListItemViewModel : BaseViewModel
    {
        public ProgramListItemViewModel(IStringServiceManager? stringServiceManager = null, ICyveZoDialogService? cyvezoDialogService = null) : base(stringServiceManager, cyvezoDialogService) { }

        #region RunTimeStringIds
        /// <summary>
        /// These values are keys passed to GetString at run time, not display text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string PROGRAM = "2908"; // Program
            public const string PROGRAM_1 = "6786"; // Program 1
            public const string PROGRAM_2 = "6787"; // Program 2
            public const string PROGRAM_3 = "6788"; // Program 3
            public const string PROGRAM_4 = "6789"; // Program 4
            public const string REMOTE_CONTROL_DISPLAY_NAME = "11277"; //Remote Control
        }
        #endregion

        #region ViewModel Properties, backing variables, SetProperty event triggers

        private int _ProgramNumber;
        public int ProgramNumber
        {
            get { return _ProgramNumber; }
            set { SetProperty(ref _ProgramNumber, value); }
        }

        /// <summary>
        /// Computed on every read with no backing field. Numbers 1 to 4 each get their own slot
        /// label; any other value, including the default 0 or a negative number, falls back to the
        /// generic label. For example, ProgramNumber 3 looks up id 6788.
        /// </summary>
        public ObjectName ProgramSlotName
        {
            get
            {
                switch (ProgramNumber)
                {
                    case 1:
                        return GetString(RunTimeStringIDs.PROGRAM_1);
                    case 2:
                        return GetString(RunTimeStringIDs.PROGRAM_2);
                    case 3:
                        return GetString(RunTimeStringIDs.PROGRAM_3);
                    case 4:
                        return GetString(RunTimeStringIDs.PROGRAM_4);
                    default:
                        return GetString(RunTimeStringIDs.PROGRAM);
                }
            }
        }

        public string RemoteControlDisplayName
        {
            get
            {
                // Joins the remote control label and MainProgramName with one space. If
                // MainProgramName is null, interpolation inserts nothing, so the result is the
                // label followed by a trailing space.
                return $"{GetString(RunTimeStringIDs.REMOTE_CONTROL_DISPLAY_NAME)} {MainProgramName}";
            }
        }

        private string _MainProgramName;
        public string MainProgramName
        {
            get { return _MainProgramName; }
            set { SetProperty(ref _MainProgramName, value); }
        }

        private LeftRightCenterSectionViewModel _LeftRightCenterSection;
        public LeftRightCenterSectionViewModel LeftRightCenterSection
        {
            get { return _LeftRightCenterSection; }
            set { SetProperty(ref _LeftRightCenterSection, value); }
        }

        #endregion

        #region Initializing and disposing

        public override void Initialize()
        {
            base.Initialize();
            // The null checks let a missing section or a missing side pass without error. A side
            // that is not ILazyInitializable makes the as-cast yield null and is skipped.
            if (LeftRightCenterSection?.ContentLeft != null) (LeftRightCenterSection.ContentLeft as ILazyInitializable)?.Initialize();
            if (LeftRightCenterSection?.ContentRight != null) (LeftRightCenterSection.ContentRight as ILazyInitializable)?.Initialize();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // The left side is awaited before the right side starts, so the two initialize one
            // after the other rather than in parallel.
            if (LeftRightCenterSection?.ContentLeft is ILazyInitializable contentLeft) await contentLeft.InitializeAsync();
            if (LeftRightCenterSection?.ContentRight is ILazyInitializable contentRight) await contentRight.InitializeAsync();
        }

        public override void Dispose()
        {
            // Releases the owned section first and then the base; a null section is skipped.
            LeftRightCenterSection?.Dispose();
            base.Dispose();
        }
        #endregion
    }
}
