using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels
{
    public class UndoRedoViewModel : CyveZo.Fuse2.UICommon.BaseViewModel
    {
        #region Private Members
        private readonly ICyveZoLogger _Logger;
        private readonly IUndoRedoService _UndoRedoService;
        private readonly IPreferenceService _PreferenceService;

        private bool _IsUndoEnabled;
        private bool _IsRedoEnabled;
        #endregion

        #region Public Members
        /// <summary>
        /// Undo command of the view
        /// </summary>
        public DelegateCommand UndoCommand { get; private set; }

        /// <summary>
        /// Redo command of the view
        /// </summary>
        public DelegateCommand RedoCommand { get; private set; }

        /// <summary>
        /// Bind able variable for disabling the Undo control base on the Undo stack
        /// </summary>
        public bool IsUndoEnabled
        {
            get { return _IsUndoEnabled; }
            set
            {
                SetProperty(ref _IsUndoEnabled, value);
            }
        }

        /// <summary>
        /// Bind able variable for enable Redo control base on the Redo stack
        /// </summary>
        public bool IsRedoEnabled
        {
            // Computed live from the service, so the stored field only serves to raise change
            // notifications.
            get { return CanRedo(); }
            set
            {
                SetProperty(ref _IsRedoEnabled, value);
            }
        }

        /// <summary>
        /// IsAvailable property for returning whether undo redo functionality is available or not
        /// </summary>
        public bool IsUndoRedoGainsFeatureAvailable
        {
            get
            {
                // Reads the preference flag; with no preference service the feature reports
                // unavailable.
                return _PreferenceService?.GetValue<bool>("UndoredoGainsJallerix") ?? false;
            }
        }
        #endregion

        #region Properties

        #endregion

        public UndoRedoViewModel(IStringServiceManager stringServiceManager, ICyveZoLogger logger, IPreferenceService preferenceService, IUndoRedoService undoRedoService) : base(stringServiceManager)
        {
            _Logger = logger;
            _PreferenceService = preferenceService;
            _UndoRedoService = undoRedoService;

            // Await() fires the async operation from a synchronous command; the command's own
            // check uses CanUndo.
            UndoCommand = new DelegateCommand(() => Undo().Await(), CanUndo);
            RedoCommand = new DelegateCommand(() => Redo().Await(), CanRedo);
        }


        /// <summary>
        /// Initializes the viewmodel and subscribes to the events for Redo Stack and Undo Stack
        /// </summary>
        public override async System.Threading.Tasks.Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Subscription and the first state refresh run on a thread-pool thread, so the command
            // notifications may be raised off the UI thread.
            await Task.Run(() =>
            {
                SubscribeToEvents();
                UpdateUndoRedoCanExecute();
            });
        }

        /// <summary>
        /// Subscribes to the events for UndoRedo stacks
        /// </summary>
        protected void SubscribeToEvents()
        {
            if (_UndoRedoService != null)
                _UndoRedoService.ActionsChanged += UndoRedoService_ActionsChanged;
        }

        /// <summary>
        /// Unsubscribes the undo redo events
        /// </summary>
        protected void UnsubscribeFromEvents()
        {
            if (_UndoRedoService != null)
                _UndoRedoService.ActionsChanged -= UndoRedoService_ActionsChanged;
        }

        #region Disposable Members
        /// <summary>
        /// Overloaded function for unsubscribing from the events
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing first stops stack changes from reaching this model during or after
            // base disposal.
            UnsubscribeFromEvents();
            base.Dispose();
        }
        #endregion

        #region Action Changed event
        /// <summary>
        /// Events called when UndoRedo stacks' are changed
        /// </summary>
        private void UndoRedoService_ActionsChanged(object sender, EventArgs e)
        {
            UpdateUndoRedoCanExecute();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Checks whether undo operation can be executed or not for Undo Operation
        /// </summary>
        private bool CanUndo()
        {
            // Guards on the redo list being non-null but then reads the undo list count.
            return _UndoRedoService?.RedoActions != null && _UndoRedoService.UndoActions.Count > 0;
        }

        /// <summary>
        /// Performs the async task for Undo
        /// </summary>
        private async Task Undo()
        {
            // Checked again because the stacks can change between CanExecute and execution; a null
            // service yields a completed task.
            if (CanUndo())
                await (_UndoRedoService?.Undo() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Checks whether redo operation can be executed or not for Redo Operation
        /// </summary>
        private bool CanRedo()
        {
            return _UndoRedoService?.RedoActions != null && _UndoRedoService.RedoActions.Count > 0;
        }

        /// <summary>
        /// Performs the async task for Redo
        /// </summary>
        private async Task Redo()
        {
            if (CanRedo())
                await (_UndoRedoService?.Redo() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Raise the Command's Event of Undo and Redo 
        /// </summary>
        private void UpdateUndoRedoCanExecute()
        {
            // Commands re-query CanUndo and CanRedo, and the bound flags are refreshed after,
            // keeping both in step with the stacks.
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();

            IsUndoEnabled = CanUndo();
            IsRedoEnabled = CanRedo();
        }
        #endregion

    }


}
