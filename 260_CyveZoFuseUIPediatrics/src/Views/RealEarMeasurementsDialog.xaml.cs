/*
 * Window for reviewing and editing real-ear measurement data, with audiogram, RECD and REUG view
 * models, through a RealEarMeasurementsDialogViewModel built in the constructor. Closing is routed
 * through one handler. An ImportFromNoah result triggers an import from the session's Noah host
 * and keeps the window open, while a None or null result asks about unsaved changes. The import
 * reads measurement data from the host and summarizes in a message box which ears and types
 * arrived. It passes the list to the view model only when the list is non-empty and the user chose
 * OK. User-facing text comes from the string service, looked up by the keys in MsgStrings.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.UI.Pediatrics.Views
{
    /// <summary>
    /// Interaction logic for RealEarMeasurementsDialog.xaml
    /// </summary>
    public partial class RealEarMeasurementsDialog : RoundedDialog
    {
        #region Nested Class
        /// <summary>
        /// Keys passed to the string service's GetString; the text shown depends on what the
        /// service returns for each key.
        /// </summary>
        private static class MsgStrings
        {
            public const string UnsavedChanges = "5867";
            public const string UnsavedChangesMessage = "6752";
            public const string NoDataFromNoah = "6717";
            public const string OkayToImportFromNoah = "6718";
            public const string RecdLeftData = "6719";
            public const string RecdRightData = "6720";
            public const string ReugLeftData = "6721";
            public const string ReugRightData = "6722";
            public const string UsingZeroDBInput = "5032";
            public const string NotEnoughMainPoints = "5198";
            public const string Audiogram = "2148";
            public const string RECD = "6410";
            public const string REUG = "6411";
            public const string ImportFromNoah = "6694";
        }
        #endregion

        #region Member Variables

        public static readonly DependencyProperty RealEarMeasurementsDialogViewModelProperty = DependencyProperty.Register("RealEarMeasurementsDialogViewModel", typeof(RealEarMeasurementsDialogViewModel), typeof(RealEarMeasurementsDialog));
        /// <summary>
        /// Fixed at 1200 by 800 in the constructor and read by SetInitialWindowDimensions, so it
        /// must be set before that call.
        /// </summary>
        private readonly Size DefaultWindowSize;
        private readonly IStringServiceManager _StrSvcMgr;
        private readonly ISession _Session;
        #endregion

        #region Ctor
        /// <summary>
        /// Passes null for the session, string service and framework controller, and
        /// RemDataType.Undefined; the other constructor accepts the framework controller but does
        /// not keep it.
        /// </summary>
        public RealEarMeasurementsDialog()
            : this((ISession) null, RemDataType.Undefined, (IStringServiceManager) null, (IFrameWorkController) null){}

        #endregion

        #region Properties

        /// <summary>
        /// Set to true by OnConnectDisconnectHandler and not reset anywhere in this class.
        /// </summary>
        public bool ReConnectRequested { get; private set; }

        public RealEarMeasurementsDialogViewModel RealEarMeasurementsDialogViewModel
        {
            get { return (RealEarMeasurementsDialogViewModel)GetValue(RealEarMeasurementsDialogViewModelProperty); }
            set { SetValue(RealEarMeasurementsDialogViewModelProperty, value); }
        }

        #endregion
        #region Ctor

        public RealEarMeasurementsDialog(ISession session, RemDataType dataTypeSelected, IStringServiceManager strManager, IFrameWorkController frameworkController)
        {
            this.InitializeComponent();
            this.DefaultWindowSize = new Size(1200, 800);
            // The view model receives this window's CloseCommand alongside the session, string
            // service and selected data type.
            this.RealEarMeasurementsDialogViewModel = new RealEarMeasurementsDialogViewModel(session, strManager, dataTypeSelected, this.CloseCommand);
            this._StrSvcMgr = strManager;
            this._Session = session;
            this.SetInitialWindowDimensions();
            // UpdateExclamationPoints runs on Loaded, once the XAML content is in place, rather
            // than in the constructor.
            this.Loaded += this.RealEarMeasurementsDialog_Loaded;
            this.Closing += this.RealEarMeasurementsDialog_Closing;
        }

        private void RealEarMeasurementsDialog_Closing(object sender, CancelEventArgs e)
        {
            // A null DialogResult is handled like None: the unsaved-changes prompt decides.
            if (this.DialogResult != null)
            {
                // An ImportFromNoah result does not close the window; it starts the Noah import and cancels
                // the close. Any other non-null result is let through with no prompt.
                switch ((PediatricDialogResults)this.DialogResult)
                {
                    case PediatricDialogResults.ImportFromNoah:
                        this.ExecuteImport();
                        // Cancelling keeps the dialog open after the import, whatever its outcome.
                        e.Cancel = true;
                        break;
                    case PediatricDialogResults.None:
                        e.Cancel = !this.ShouldCloseDialog();
                        break;
                }
            }
            else
            {
                e.Cancel = !this.ShouldCloseDialog();
            }
        }
        /// <summary>
        /// UpdateExclamationPoints is skipped when no view model is set.
        /// </summary>
        private void RealEarMeasurementsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.RealEarMeasurementsDialogViewModel != null)
                this.RealEarMeasurementsDialogViewModel.UpdateExclamationPoints();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Constructs a Message Box and displays it to the user
        /// </summary>
        /// <param name="msg">Message to display</param>
        /// <param name="capt"></param>
        /// <param name="details"></param>
        /// <param name="buttons">Indicates which button is pressed</param>
        /// <param name="icon">Type of icon to be shown in the dialog</param>
        /// <returns>Result of pressed button</returns>
        private MessageBoxButtonOptions ShowMessageBox(object msg, object capt, object details, MessageBoxButtonOptions buttons, DialogImages icon)
        {
            // Forwards to MessageBoxDialog.ShowGeneralMessage, passing details after the icon,
            // then three nulls and this window, and returns whichever button option comes back.
            return
                MessageBoxDialog.ShowGeneralMessage(msg, capt, buttons, icon, details, null, null, null, this);
        }

        private void ExecuteImport()
        {
            List<RealEarMeasurementData> data = null;
            try
            {
                // The import runs only when the session host implements INoahHost; any other host
                // returns without a message or a change.
                if (this._Session.Host != null && this._Session.Host is INoahHost)
                {
                    var host = this._Session.Host as INoahHost;
                    if (host != null)
                    {
                        data = host.LoadRealEarMeasurementData();
                        // The options box is shown even when nothing came back. A null list is
                        // shown as an empty one.
                        var selected = this.DisplayAvailableRemOptions(data ?? new List<RealEarMeasurementData>());
                        // The view model is updated only when at least one entry came back and the
                        // user answered OK; with no data the box offers OK alone, and that OK
                        // changes nothing.
                        if (data != null && data.Count() > 0 && selected == MessageBoxButtonOptions.OK)
                            this.RealEarMeasurementsDialogViewModel.SetWorkingMeasuredData(data);
                    }
                }
            }
            finally
            {
                // On every path, including an exception from the host or the message box, the
                // finally empties the returned list and drops the local reference.
                if (data != null)
                {
                    data.Clear();
                    data = null;
                }
            }
        }

        private bool ShouldCloseDialog()
        {
            var result = true;
            // Without unsaved changes the window closes with no prompt.
            if (this.RealEarMeasurementsDialogViewModel.IsDirty)
            { // display message
                // The changed parts named by GetChangedStringMessage are passed as the format
                // argument of the unsaved-changes message.
                var res = this.ShowMessageBox(string.Format(this._StrSvcMgr.GetString(MsgStrings.UnsavedChangesMessage).StringValue, this.GetChangedStringMessage()),
                                              /* string header*/this._StrSvcMgr.GetString(MsgStrings.UnsavedChanges), null,
                                               MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No | MessageBoxButtonOptions.Cancel, DialogImages.Warning);
                // Yes saves and closes, No closes without saving, and Cancel keeps the window
                // open; any other returned option leaves result true and the window closes.
                switch (res)
                {
                    case MessageBoxButtonOptions.No:
                        break;
                    case MessageBoxButtonOptions.Yes:
                        //do the save
                        this.RealEarMeasurementsDialogViewModel.SaveChanges();
                        break;
                    case MessageBoxButtonOptions.Cancel:
                        result = false;
                        break;
                }
            }
            return result;
        }
        private string GetDisplayStringForAvailableRem(EarSide recdSide, EarSide reugSide)
        {
            var result = new StringBuilder();
            // Each AppendLine adds its own line. Example: left RECD and right REUG give the import
            // prompt line, then the RECD-left and REUG-right lines. BOTH_EARS for a type adds both
            // of its lines.
            if (recdSide == EarSide.NO_EARS && reugSide == EarSide.NO_EARS)
                result.AppendLine(this._StrSvcMgr.GetString(MsgStrings.NoDataFromNoah).StringValue);
            else
            {
                result.AppendLine(this._StrSvcMgr.GetString(MsgStrings.OkayToImportFromNoah).StringValue);
                if (recdSide == EarSide.BOTH_EARS || recdSide == EarSide.LEFT_EAR)
                    result.AppendLine(this._StrSvcMgr.GetString(MsgStrings.RecdLeftData).StringValue);
                if (recdSide == EarSide.BOTH_EARS || recdSide == EarSide.RIGHT_EAR)
                    result.AppendLine(this._StrSvcMgr.GetString(MsgStrings.RecdRightData).StringValue);
                if (reugSide == EarSide.BOTH_EARS || reugSide == EarSide.LEFT_EAR)
                    result.AppendLine(this._StrSvcMgr.GetString(MsgStrings.ReugLeftData).StringValue);
                if (reugSide == EarSide.BOTH_EARS || reugSide == EarSide.RIGHT_EAR)
                    result.AppendLine(this._StrSvcMgr.GetString(MsgStrings.ReugRightData).StringValue);
            }
            return result.ToString();
        }
        private MessageBoxButtonOptions DisplayAvailableRemOptions(List<RealEarMeasurementData> remData)
        {
            // Both start at NO_EARS, so an empty list leaves them there and leads to the no-data
            // message.
            var recdData = EarSide.NO_EARS;
            var reugData = EarSide.NO_EARS;
            // Any entry that is not Left counts as Right, and any data type that is not Recd
            // counts as REUG. Two entries for the same ear also give BOTH_EARS.
            foreach (var rem in remData)
            {
                if (rem.EarSide == EarSide.LEFT_EAR)
                {
                    if (rem.DataType == RemDataType.RECD)
                        recdData = recdData == EarSide.NO_EARS ? EarSide.LEFT_EAR : EarSide.BOTH_EARS;
                    else
                        reugData = reugData == EarSide.NO_EARS ? EarSide.LEFT_EAR : EarSide.BOTH_EARS;
                }
                else
                {
                    if (rem.DataType == RemDataType.RECD)
                        recdData = recdData == EarSide.NO_EARS ? EarSide.RIGHT_EAR : EarSide.BOTH_EARS;
                    else
                        reugData = reugData == EarSide.NO_EARS ? EarSide.RIGHT_EAR : EarSide.BOTH_EARS;
                }
            }
            // Cancel is offered only when some data was found; with none, the no-data message gets
            // an OK button only.
            var options = MessageBoxButtonOptions.OK;
            if (recdData != EarSide.NO_EARS || reugData != EarSide.NO_EARS)
                options |= MessageBoxButtonOptions.Cancel;
            var msg = this.GetDisplayStringForAvailableRem(recdData, reugData);
            var result = this.ShowMessageBox(msg, this._StrSvcMgr.GetString(MsgStrings.ImportFromNoah), null,
                                          options, DialogImages.Information);
            return result;
        }

        /// <summary>
        /// Each view model counts as changed only when it is present and its HaveChanges returns
        /// true.
        /// </summary>
        private string GetChangedStringMessage()
        {
            var audioChanged = this.RealEarMeasurementsDialogViewModel.ViewModelAudiograms != null && this.RealEarMeasurementsDialogViewModel.ViewModelAudiograms.HaveChanges();
            var remRChanged = this.RealEarMeasurementsDialogViewModel.ViewModelRecd != null && this.RealEarMeasurementsDialogViewModel.ViewModelRecd.HaveChanges();
            var reugChanged = this.RealEarMeasurementsDialogViewModel.ViewModelReug != null && this.RealEarMeasurementsDialogViewModel.ViewModelReug.HaveChanges();
            var result = string.Empty;

            // The checks run from most to fewest changed parts. Example: with the audiogram and
            // RECD changed and REUG unchanged, the result is the Audiogram label, " & ", then the
            // RECD label. When none report changes, the final else returns the REUG label.
            if (remRChanged && reugChanged && audioChanged)
                result = this._StrSvcMgr.GetString(MsgStrings.Audiogram).StringValue + " , " + this._StrSvcMgr.GetString(MsgStrings.RECD).StringValue + " & " + this._StrSvcMgr.GetString(MsgStrings.REUG).StringValue;
            else if (remRChanged && reugChanged)
                result = this._StrSvcMgr.GetString(MsgStrings.RECD).StringValue + " & " + this._StrSvcMgr.GetString(MsgStrings.REUG).StringValue;
            else if (audioChanged && reugChanged)
                result = this._StrSvcMgr.GetString(MsgStrings.Audiogram).StringValue + " & " + this._StrSvcMgr.GetString(MsgStrings.REUG).StringValue;
            else if (audioChanged && remRChanged)
                result = this._StrSvcMgr.GetString(MsgStrings.Audiogram).StringValue + " & " + this._StrSvcMgr.GetString(MsgStrings.RECD).StringValue;
            else if (audioChanged)
                result = this._StrSvcMgr.GetString(MsgStrings.Audiogram).StringValue;
            else if (remRChanged)
                result = this._StrSvcMgr.GetString(MsgStrings.RECD).StringValue;
            else
                result = this._StrSvcMgr.GetString(MsgStrings.REUG).StringValue;
            return result;
            
        }
        /// <summary>
        /// The side argument plays no part, and repeated calls leave the flag true.
        /// </summary>
        private void OnConnectDisconnectHandler(EarSide side)
        {
            if (!this.ReConnectRequested)
                this.ReConnectRequested = true;
        }

        private void SetInitialWindowDimensions()
        {
            // Each dimension shrinks to 75% of the primary screen when the screen is smaller than
            // the default. Example: a 1024 by 768 screen gives 768 wide and 576 high, while a 1920
            // by 1080 screen keeps 1200 by 800.
            this.Height = (System.Windows.SystemParameters.PrimaryScreenHeight < this.DefaultWindowSize.Height)
                          ? 0.75 * System.Windows.SystemParameters.PrimaryScreenHeight
                          : this.DefaultWindowSize.Height;
            this.Width = (System.Windows.SystemParameters.PrimaryScreenWidth < this.DefaultWindowSize.Width)
                          ? 0.75 * System.Windows.SystemParameters.PrimaryScreenWidth
                          : this.DefaultWindowSize.Width;
        }
        #endregion
    }
}
