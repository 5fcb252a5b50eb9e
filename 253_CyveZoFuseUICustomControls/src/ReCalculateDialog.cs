/*
 * A dialog that asks whether to recalculate after measurement data in the session has changed. The
 * constructor registers the resource IDs, takes the string service from ConfigMan, and sets a
 * question image and RecalculateAll = false on the view model. It then builds the message from the
 * session's dirty flags and only after that loads the markup. The two button handlers set
 * ForceClose and close the dialog, passing true for recalculate and false for cancel.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Library.StringService;
        using CyveZo.Fuse.UI.Support;

    /// <summary>
    /// Interaction logic for ReCalculateDialog.xaml
    /// </summary>
    public partial class ReCalculateDialog : BaseMessageBox
    {
        #region Fields

        /// <summary>
        /// Image string resource ID
        /// </summary>
        private const string questionImageResourceId = "imgQuestion";
        #endregion


        /// <summary>
        /// Key under which the nested Strings type is registered with UIStringHelper.
        /// </summary>
        private const string RECALCULATE_DIALOG = "ReCalculateDialog";

        private class Strings
        {
            public const string Recalculate = "6142";
            public const string RecalcHeader = "6828";
            public const string RecalcChanges = "6829";
            public const string RecalcOptionString = "6830";
            public const string RecalcOptionResetAll = "6831";
            public const string RecalcOptionGainAndMPO = "6832";
            public const string Audiogram = "2148";
            public const string RECD = "6410";
            public const string REUG = "6411";
        }

        #region Fields
        #endregion

        #region Properties

        /// <summary>
        /// Assigned once in the constructor, and it must be set before GetMessageString runs, since
        /// every line of the message is looked up through it.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReCalculateDialog"/> class.
        /// </summary>
        public ReCalculateDialog()
        {
			UIStringHelper.Instance.AddStrings(RECALCULATE_DIALOG, typeof(Strings));
			this._StringServiceManager = ConfigMan.Instance.StrServiceManager;

            // The as cast leaves Image null if the resource is absent or is not a ControlTemplate.
            this.ViewModel.Image = Application.Current.Resources[questionImageResourceId] as ControlTemplate;

            // default to changes gain only, not gain and MPOs
			ViewModel.RecalculateAll = false;

			// The message is built once, at construction, so dirty-flag changes made while the
			// dialog is open are not shown.
			ViewModel.Message = this.GetMessageString();
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void OnReCalculate_Click(object sender, RoutedEventArgs e)
        {
            // ForceClose is set before Close, and the true argument carries the recalculate
            // choice.
            this.ForceClose = true;
            this.Close(true);
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.ForceClose = true;
            this.Close(false);
        }

        private string GetMessageString()
        {
            string messageString = string.Empty;

            StringBuilder builder = new StringBuilder();

                // When the flag is DF_NONE nothing is appended, so the message is an empty string.
                if (!(Session.Instance.MeasurementDataDirtyFlag == DirtyFlagMeasurementData.DF_NONE))
                {
                    builder.AppendLine(this._StringServiceManager.GetString(Strings.RecalcHeader).StringValue);
                    builder.AppendLine(string.Empty);

                    if (Session.Instance.MeasurementDataDirtyFlag.HasFlag(DirtyFlagMeasurementData.DF_AUDIOGRAM))
                    {
                        // Each changed item adds one line, built from the RecalcChanges pattern
                        // with the item's name as its argument.
                        string audiogramChanged = string.Format(this._StringServiceManager.GetString(Strings.RecalcChanges).StringValue, this._StringServiceManager.GetString(Strings.Audiogram));
                        builder.AppendLine(audiogramChanged);
                    }

                    // A change on either side is reported under one RECD line.
                    if ((Session.Instance.MeasurementDataDirtyFlag & DirtyFlagMeasurementData.DF_RECD_BOTH) != 0)
                    {
                        string recdChanged = string.Format(this._StringServiceManager.GetString(Strings.RecalcChanges).StringValue, this._StringServiceManager.GetString(Strings.RECD));
                        builder.AppendLine(recdChanged);
                    }

                    // A change on either side is reported under one REUG line.
                    if ((Session.Instance.MeasurementDataDirtyFlag & DirtyFlagMeasurementData.DF_REUG_BOTH) != 0)
                    {
                        string reugChanged = string.Format(this._StringServiceManager.GetString(Strings.RecalcChanges).StringValue, this._StringServiceManager.GetString(Strings.REUG));
                        builder.AppendLine(reugChanged);
                    }
                }

                // For example, with the audiogram and one RECD side dirty, the result is the
                // header, a blank line, then an audiogram line and one RECD line. Because every
                // line is added with AppendLine, the result ends with a line break.
                messageString = builder.ToString();

            return messageString;
        }
        #endregion
    }
}
