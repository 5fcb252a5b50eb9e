/*
 * Asks whether to recalculate and stores the answer in a ConfirmRecalculateDialogContext, then
 * closes with ButtonResult.OK or ButtonResult.Cancel. The ShouldRecalculate choice is copied into
 * the context when Initialize runs and again on every set. The context therefore holds the current
 * choice whichever button closes the dialog.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;
using System.Windows.Input;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    public class ConfirmRecalculateViewModel : BaseViewModel
    {
        #region String IDs

        /// <summary>
        /// Used in place of RunTimeStringIDs when IsInDesignMode is true. Each key is paired with
        /// an ObjectName built from that same key and -1.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> DoYouWantToRecalculateText = new Tuple<string, ObjectName>("DoYouWantToRecalculateText", new ObjectName(-1, "DoYouWantToRecalculateText"));
            public static readonly Tuple<string, ObjectName> YesIwantText = new Tuple<string, ObjectName>("YesIwantText", new ObjectName(-1, "YesIwantText"));
            public static readonly Tuple<string, ObjectName> NoIdontText = new Tuple<string, ObjectName>("NoIdontText", new ObjectName(-1, "NoIdontText"));
        }

        internal static class RunTimeStringIDs
        {
            public const string DoYouWantToRecalculateText = "8639";
            public const string YesIwantText = "8640";
            public const string NoIdontText = "8641";
            public const string OK = "2197";
            public const string Cancel = "2190";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Starts true, and Initialize pushes this default into the context even if the user never
        /// touches the option.
        /// </summary>
        private bool _ShouldRecalculate = true;
        public bool ShouldRecalculate
        {
            get { return _ShouldRecalculate; }
            set
            {
                SetProperty(ref _ShouldRecalculate, value);
                // Runs after SetProperty whether or not the value actually changed, so the context
                // always mirrors the field.
                SetDialogContextShouldRecalculate();
            }
        }

        public ICommand OKCommand { get; }

        public ICommand CancelCommand { get; }

        #endregion Properties

        #region Constructors

        public ConfirmRecalculateViewModel(IStringServiceManager stringService)
                        : base(stringService, null)
        {
            this.OKCommand = new DelegateCommand(() => OnOK().Await());

            this.CancelCommand = new DelegateCommand(() => OnCancel().Await());
        }

        #endregion Constructors

        #region Initialize

        public override void Initialize()
        {
            base.Initialize();

            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            SetDialogContextShouldRecalculate();
        }

        private System.Threading.Tasks.Task OnOK()
        {
            
            // The button result is the only difference between the two commands. The recalculation
            // choice itself travels in the context, not in this result.
            return RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        private System.Threading.Tasks.Task OnCancel()
        {
            
            return RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        private void SetDialogContextShouldRecalculate()
        {
            // Does nothing when no context is set or it is of another type. The type check and the
            // as-cast guard the same case twice.
            if (this.DialogContext != null && (DialogContext is ConfirmRecalculateDialogContext))
            {
                ConfirmRecalculateDialogContext dialogContext = DialogContext as ConfirmRecalculateDialogContext;

                if (dialogContext != null)
                {
                    dialogContext.ShouldRecalculate = this._ShouldRecalculate;
                }
            }
        }
        #endregion Initialize
    }
}
