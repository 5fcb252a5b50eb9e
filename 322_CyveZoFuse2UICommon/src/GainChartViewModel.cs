/*
 * Gain chart built on the fitting chart. It adds visibility flags and tooltips for MPO, MSG, MSG
 * clamping and frequency lowering. InitializeAsync passes the RunTimeStringIDs type to AddStrings,
 * then resolves three tooltips with GetString. The frequency-lowering tooltip is resolved later by
 * UpdateFrequencyLoweringToolTip, which also sets that tooltip's visibility from the result.
 * UpdateStepSizeToDFS sets the inherited dB axis step to 20.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System;
    using System.Threading.Tasks;

    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.XPlatform.Curves;

    public class GainChartViewModel : FittingChartViewModel, IGainChartViewModel
    {
        #region Private Fields        
        /// <summary>
        /// Applied only by UpdateStepSizeToDFS. It does not change on its own.
        /// </summary>
        private const int DFS_DECIBLE_AXIS_STEP_SIZE = 20;
        private bool _IsFrequencyLoweringVisible;
        private bool _IsAppGainVisible;
        private bool _IsMSGVisible;
        private bool _IsMSGClampingVisible;
        private string _MPOToolTip;
        private string _MSGToolTip;
        private string _MSGClampingToolTip;
        private string _FrequencyLoweringToolTip;     
        #endregion Private Fields

        #region Public Properties

        public bool IsFrequencyLoweringVisible
        {
            get { return _IsFrequencyLoweringVisible; }
            set { SetProperty(ref _IsFrequencyLoweringVisible, value); }
        }

        public bool IsAppGainVisible
        {
            get { return _IsAppGainVisible; }
            set { SetProperty(ref _IsAppGainVisible, value); }
        }

        public bool IsMSGVisible
        {
            get { return _IsMSGVisible; }
            set { SetProperty(ref _IsMSGVisible, value); }
        }

        public bool IsMSGClampingVisible
        {
            get { return _IsMSGClampingVisible; }
            set { SetProperty(ref _IsMSGClampingVisible, value); }
        }

        public string MPOToolTip
        {
            get { return _MPOToolTip; }
            set { SetProperty(ref _MPOToolTip, value); }
        }

        public string MSGToolTip
        {
            get { return _MSGToolTip; }
            set { SetProperty(ref _MSGToolTip, value); }
        }

        public string MSGClampingToolTip
        {
            get { return _MSGClampingToolTip; }
            set { SetProperty(ref _MSGClampingToolTip, value); }
        }

        public string FrequencyLoweringToolTip
        {
            get { return _FrequencyLoweringToolTip; }
            set { SetProperty(ref _FrequencyLoweringToolTip, value); }
        }
        #endregion Public Properties

        #region Constructors
        public GainChartViewModel()
            : this(null)
        {
        }

        public GainChartViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager)
        {
        }
        #endregion Constructors

        /// <summary>
        /// Keys for GetString. The whole type is handed to AddStrings in InitializeAsync, ahead of
        /// the lookups that use these keys.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string MPOToolTip = "5343";

            public const string MSGToolTip = "9654";
            public const string MSGClampingToolTip = "5342";
            public const string FrequencyLoweringToolTipVeryMild = "9956";
            public const string FrequencyLoweringToolTipMild = "9869";
            public const string FrequencyLoweringToolTipModerate = "9870";
            public const string FrequencyLoweringToolTipStrong = "9871";
        }
        #region Overrides Methods
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                AddStrings(typeof(RunTimeStringIDs));

                // Each tooltip is reset to empty and then overwritten. A lookup that returns null
                // leaves that tooltip null, not empty.
                MPOToolTip = string.Empty;
                MSGToolTip = string.Empty;
                MSGClampingToolTip = string.Empty;
                FrequencyLoweringToolTip = string.Empty;
                // These three use ToString on the lookup result, while
                // UpdateFrequencyLoweringToolTip reads StringValue.
                MPOToolTip = GetString(RunTimeStringIDs.MPOToolTip)?.ToString();
                MSGToolTip = GetString(RunTimeStringIDs.MSGToolTip)?.ToString();
                MSGClampingToolTip = GetString(RunTimeStringIDs.MSGClampingToolTip)?.ToString();
            }
        }

        public override void Dispose()
        {
            if (IsInitialized || IsInitializedAsync)
            {
                base.Dispose();
 
            }
        }
        #endregion Overrides Methods

        /// <summary>
        /// Maps a level name to a string ID. Only Level1, Level2, Level4 and Level6 are recognised.
        /// For example, "Level4" selects the moderate ID, and any other value passes an empty ID to
        /// GetString.
        /// </summary>
        public void UpdateFrequencyLoweringToolTip(string level)
        {
            string FrequencyLoweringToolTipString = string.Empty;

            // A null level matches no case and falls to default without throwing.
            switch (level)
            {
                case "Level1":
                    FrequencyLoweringToolTipString = RunTimeStringIDs.FrequencyLoweringToolTipVeryMild;
                    break;
                case "Level2":
                    FrequencyLoweringToolTipString = RunTimeStringIDs.FrequencyLoweringToolTipMild;
                    break;
                case "Level4":
                    FrequencyLoweringToolTipString = RunTimeStringIDs.FrequencyLoweringToolTipModerate;
                    break;
                case "Level6":
                    FrequencyLoweringToolTipString = RunTimeStringIDs.FrequencyLoweringToolTipStrong;
                    break;
                default:
                    break;
            }

            FrequencyLoweringToolTip = GetString(FrequencyLoweringToolTipString)?.StringValue;

            // Visibility follows the lookup result, not the level. A recognised level whose lookup
            // returns null still hides the tooltip.
            IsFrequencyLoweringVisible = (FrequencyLoweringToolTip != null);

        }

        /// <summary>
        /// Sets the inherited DecibleAxisStepSize to the constant 20.
        /// </summary>
        public void UpdateStepSizeToDFS()
        {
            DecibleAxisStepSize = DFS_DECIBLE_AXIS_STEP_SIZE;
        }
    }
}
