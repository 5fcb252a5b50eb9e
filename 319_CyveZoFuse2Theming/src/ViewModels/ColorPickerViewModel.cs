/*
 * Hex colour editor state for a picker popup. The host assigns HexUpdatedCommand and
 * CompletedCommand. Each assignment to Hex is passed on through HexUpdatedCommand. OK hands the
 * current hex to CompletedCommand, and Cancel hands back the value given to SetDefaultHex. Call
 * SetDefaultHex before showing the picker so the starting value is recorded and is not reported as
 * an edit.
 */
using Prism.Commands;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;
using System.Windows;

namespace CyveZo.Fuse2.Theming.ViewModels
{
    public class ColorPickerViewModel
         : BaseViewModel
    {
        /// <summary>
        /// While true, Hex stores new values without invoking HexUpdatedCommand; only SetDefaultHex
        /// sets it, and only around its own assignment.
        /// </summary>
        private bool _SupressHexUpdated;

        /// <summary>
        /// Starting hex kept for Cancel; it stays null if SetDefaultHex is never called, and Cancel
        /// then reports null.
        /// </summary>
        private string _OriginalHex;

        private string _Hex;
        public string Hex
        {
            get
            {
                return _Hex;
            }

            set
            {
                SetProperty(ref _Hex, value);
                // Runs after every assignment, even when SetProperty finds the value unchanged, so
                // the host can receive the same hex more than once.
                HexUpdated();
            }
        }

        public System.Windows.Input.ICommand OKCommand { get; private set; }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        public System.Windows.Input.ICommand HexUpdatedCommand { get; set; }

        public System.Windows.Input.ICommand CompletedCommand { get; set; }

        public ColorPickerViewModel() : base(null, null)
        {
            OKCommand = new DelegateCommand(OK);

            CancelCommand = new DelegateCommand(Cancel);
        }

        /// <summary>
        /// The IsInitialized guard makes repeated calls harmless; the nested string IDs are passed
        /// to AddStrings once.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(DesignTimeStringIDs));

                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }

        private void OK()
        {
            Completed(_Hex);
        }

        private void Cancel()
        {
            Completed(_OriginalHex);
        }

        private void HexUpdated()
        {
            if (!_SupressHexUpdated)
            {
                if (HexUpdatedCommand != null && HexUpdatedCommand.CanExecute(_Hex))
                {
                    HexUpdatedCommand.Execute(_Hex);
                }
            }
        }

        private void Completed(string hex)
        {
            if (CompletedCommand != null && CompletedCommand.CanExecute(hex))
            {
                CompletedCommand.Execute(hex);
            }
        }

        /// <summary>
        /// Records the original for Cancel, then assigns Hex with forwarding switched off so the
        /// starting value never reaches HexUpdatedCommand; the flag is cleared straight after.
        /// </summary>
        public void SetDefaultHex(string hex)
        {
            _OriginalHex = hex;

            _SupressHexUpdated = true;
            Hex = hex;
            _SupressHexUpdated = false;
        }

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>(nameof(OK), new ObjectName(-1, "OK"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>(nameof(Cancel), new ObjectName(-1, "Cancel"));
        }
    }
}
