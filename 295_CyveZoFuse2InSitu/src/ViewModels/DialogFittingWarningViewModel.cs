/*
 * Backs a fitting warning dialog that offers to remeasure or to import existing thresholds.
 * Remeasure only closes the dialog. Import first closes this dialog. It then copies the shared
 * ModalDialogContext into a new context, shows the "DialogImportThresholds" dialog with that copy,
 * and writes the import flags and collections back afterwards. Import is offered only when a
 * connected ear has a conventional or in-situ air-conduction curve with assigned frequencies, read
 * from the session handler's audiograms. While initialized, any connection status change closes
 * the dialog.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Curves;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    public class DialogFittingWarningViewModel : BaseViewModel
    {
        IEventAggregator _EventAggregator;
        CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger _Logger;
        IFittingAPISessionPropertiesHandler _SessionHandler;
        ModalDialogContext _ModalDialogContext;

        public ICommand FittingWarningRemeasureCommand { get; set; }
        public DelegateCommand FittingWarningImportCommand { get; set; }

        ModalDialogContext ModalDialogContext
        {
            get
            {
                // Casts the dialog's context lazily. If DialogContext is not a ModalDialogContext,
                // the cast yields null and is retried on the next access instead of being cached.
                _ModalDialogContext ??= DialogContext as ModalDialogContext;
                return _ModalDialogContext;
            }
        }

        public DialogFittingWarningViewModel(IFittingAPISessionPropertiesHandler session, ICyveZoLogger logger, CyveZo.Fuse2.StringService.Interfaces.IStringServiceManager stringServiceManager, CyveZo.Fuse3.Dialogs.Interfaces.ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _Logger = logger;
            _SessionHandler = session;
            _EventAggregator = eventAggregator;

            FittingWarningRemeasureCommand = new DelegateCommand(() => FittingWarningRemeasure().Await());
            // CanImport is the command's can-execute predicate, so the import button follows its
            // result.
            FittingWarningImportCommand = new DelegateCommand(() => FittingWarningImport().Await(), CanImport);
        }

        #region Init/Dispose
        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(StringIDs));
            // This subscription is paired with the Unsubscribe in Dispose. The null-conditional
            // skips both calls if GetEvent returns null.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);
        }

        public override void Dispose()
        {
            base.Dispose();
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
        }
        #endregion

        /// <summary>
        /// A change on either ear closes the dialog. The side passed in is not looked at.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            RaiseRequestClose(null).Await();
        }

        bool CanImport()
        {
            // Enable the import button if there are any existing Conventional or InSitu MeasurementResults
            // for either the Right or Left on a connected device.
            InSituAudiometryViewModel iavm = ModalDialogContext.Context as InSituAudiometryViewModel;
            // A side counts only if its view model reports a connected device and it has curve
            // data. A missing audiometry view model makes both flags false.
            bool rightButton = ((iavm?.RightViewModel?.IsDeviceConnected) == true) && AreThereAnyExistingAudiogramsToImport(EarSide.Right);
            bool leftButton = ((iavm?.LeftViewModel?.IsDeviceConnected) == true) && AreThereAnyExistingAudiogramsToImport(EarSide.Left);
            bool enableButton = rightButton || leftButton;

            // Check for the case where the device could be connected but for one of the EarSides the 
            // HF pack is not fitted and within that pack, the setting to allow import is turned off.
            // In this case there can be existing MeasurementResults but we should not enable the button.
            if (enableButton)
            {
                // The button is disabled when a side that cannot import is also reported invalid.
                // Example: the right side is connected with data, and the left is not importable
                // with InvalidSide() returning Left. Then leftButton is false and the invalid set
                // contains Left, so the whole button is disabled even though the right side could
                // import.
                var invalidSide = iavm?.InvalidSide() ?? EarSide.None;
                if (!rightButton && invalidSide.ContainsSide(EarSide.Right))
                    enableButton = false;

                if (!leftButton && invalidSide.ContainsSide(EarSide.Left))
                    enableButton = false;
            }

            return enableButton;
        }

        /// <summary>
        /// Checks the conventional air-conduction curve first and falls back to the in-situ one. A
        /// curve with no assigned frequencies counts the same as no curve.
        /// </summary>
        private bool AreThereAnyExistingAudiogramsToImport(EarSide es)
        {
            IAudiogramCurve conventional = GetAudiogram(es, AudiogramCurveType.AirConduction);

            if (conventional != null && conventional.AssignedFrequencies.Count > 0)
            {
                return true;
            }

            IAudiogramCurve inSitu = GetAudiogram(es, AudiogramCurveType.AC_insitu);

            return inSitu != null && inSitu.AssignedFrequencies.Count > 0;
        }

        /// <summary>
        /// Any side other than Right or Left, such as None, yields null. The overload below returns
        /// null when that side has no audiogram.
        /// </summary>
        public IAudiogramCurve GetAudiogram(EarSide side, AudiogramCurveType type)
        {
            switch (side)
            {
                case EarSide.Right:
                    return GetAudiogram(_SessionHandler.RightAudiogram, type);
                case EarSide.Left:
                    return GetAudiogram(_SessionHandler.LeftAudiogram, type);
                default:
                    return null;
            }
        }

        private IAudiogramCurve GetAudiogram(IAudiogram audiogram, AudiogramCurveType type)
        {
            if (audiogram == null)
            {
                return null;
            }

            switch (type)
            {
                case AudiogramCurveType.AirConduction:
                    return audiogram.GetConventionalACCurve();
                case AudiogramCurveType.AC_insitu:
                    return audiogram.GetInSituACCurve();
                default:
                    // Only the two air-conduction types are supported. Any other type is logged as
                    // an error and then rejected with an ArgumentException.
                    _Logger.Log("Tried to get " + type + " audiogram when Audiogram Import can only support AirConduction or InSituAirConduction", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                    throw new ArgumentException("Wrong AudiogramCurveType requested in AudiogramReader.GetAudiogram");
            }
        }

        /// <summary>
        /// The import dialog edits a separate copy of the context. Only the imported flags and both
        /// collections are copied back once it finishes, while select mode and the frequency
        /// settings stay as they were. If there is no dialog service, the awaited task completes at
        /// once and the unchanged copy is written back.
        /// </summary>
        async Task FittingWarningImport()
        {
            await RaiseRequestClose(null);
            if (ModalDialogContext == null)
            {
                return;
            }

            ModalDialogContext context = new ModalDialogContext()
            {
                RightCollection = ModalDialogContext.RightCollection,
                LeftCollection = ModalDialogContext.LeftCollection,
                WasRightAudiogramImported = ModalDialogContext.WasRightAudiogramImported,
                WasLeftAudiogramImported = ModalDialogContext.WasLeftAudiogramImported,
                IsAudiogramSelectMode = ModalDialogContext.IsAudiogramSelectMode,
                AllowedFrequences = ModalDialogContext.AllowedFrequences,
                MinFrequency = ModalDialogContext.MinFrequency,
                MaxFrequency = ModalDialogContext.MaxFrequency,
                Context = ModalDialogContext.Context
            };

            DialogParameters param = new DialogParameters
            {
                { "Title", base.GetString(StringIDs.ImportThresholdTitle) },
                { "DialogContext", context }
            };

            await (CyveZoDialogService?.ShowDialogAsync("DialogImportThresholds", param) ?? Task.CompletedTask);

            ModalDialogContext.WasLeftAudiogramImported = context.WasLeftAudiogramImported;
            ModalDialogContext.WasRightAudiogramImported = context.WasRightAudiogramImported;
            ModalDialogContext.LeftCollection = context.LeftCollection;
            ModalDialogContext.RightCollection = context.RightCollection;
        }

        /// <summary>
        /// Closes with no result, leaving any remeasurement to whoever opened the dialog.
        /// </summary>
        Task FittingWarningRemeasure() => RaiseRequestClose(null);

        /// <summary>
        /// Keys registered through AddStrings in Initialize and resolved with GetString.
        /// </summary>
        internal static class StringIDs
        {
            public const string Remeasure = "5857";
            public const string Import = "5858";
            public const string ContinueToFit = "5859";
            public const string ImportThresholdTitle = "5848";
            public const string FittingWarningTitle = "5855";
            public const string FittingWarning = "11407";
        }
    }
}
