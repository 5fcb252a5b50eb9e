/*
 * Drives the BLE pairing dialog. Once shown, it starts a SimpleBLE pairing search through the
 * accessories handler. Each discovery callback is moved onto the UI thread, where a paired
 * accessory is wrapped, listed in BleAccessories and added to the shared AccessoriesContext
 * received as "DialogContext". Results are announced through AccessoryStatusUpdated. While
 * _IsSearching stays true, a new search starts on a background task after each result or after a
 * new-gen LE accessory is unpaired. Initialize must run before the dialog opens, and closing or
 * cancelling stops pairing.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Accessories.Accessories.Models;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Accessories.Accessories.ViewModels
{
    public class PairAccessoryBLEViewModel : BaseViewModel
    {
        /// <summary>
        /// Search timeouts in seconds, chosen in StartSearchingForAccessories by whether the
        /// session is binaural.
        /// </summary>
        public const int _DefaultTimeoutInSecsMonaural = 30;
        public const int _DefaultTimeoutInSecsBinaural = 80;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly FittingFrameWorkAPI.Interfaces.IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// The accessory wrapped by the latest paired discovery; OnPairingProcessCompleted reports
        /// it and then resets it to null.
        /// </summary>
        private WirelessAccessory _PairingBLEAccessory;
        private bool _IsSearching;
        private ObservableCollection<WirelessAccessory> _BleAccessories;
        private ObjectName _ConnectingDeviceDisplayString;
        private AccessoriesContext _RegionContext;

        public PairAccessoryBLEViewModel(IStringServiceManager stringServiceManager,
             ICyveZoDialogService cyveZoDialogService,
             IFittingAPISessionPropertiesHandler sessionHandler,
             IFittingAPIAccessoriesHandler accessoriesHandler,
             IEventAggregator eventAggregator,
             FittingFrameWorkAPI.Interfaces.IFittingAPIConnectionHandler connectionHandler,
             ICyveZoLogger logger) : base(stringServiceManager, cyveZoDialogService)
        {
            this._SessionHandler = sessionHandler;
            this._AccessoriesHandler = accessoriesHandler;
            this._EventAggregator = eventAggregator;
            this._ConnectionHandler = connectionHandler;
            this._Logger = logger;
            // This subscription is made at construction and removed in Dispose.
            this._AccessoriesHandler.AccessoryDiscovered += this.OnAccessoryDiscovered;

        }

        #region Public Properties
        public bool IsSearching
        {
            get => _IsSearching;
            set => SetProperty(ref _IsSearching, value);
        }

        public ObservableCollection<WirelessAccessory> BleAccessories
        {
            get => _BleAccessories;
            set => SetProperty(ref _BleAccessories, value);
        }

        public ICommand CancelCommand { get; private set; }

        public ObjectName ConnectingDeviceDisplayString
        {
            get => _ConnectingDeviceDisplayString;
            set => SetProperty(ref _ConnectingDeviceDisplayString, value);

        }

        public AccessoriesContext RegionContext
        {
            get => _RegionContext;
            set => SetProperty(ref _RegionContext, value);
        }

        public DelegateCommand<WirelessAccessory> RemoveAccessoryCommand { get; private set; }
        #endregion Public Properties

        #region Public Methods
        public override void Initialize()
        {
            base.Initialize();

            AddStrings(typeof(StringIDs));

            CancelCommand = new DelegateCommand(() => this.CancelCommandExecute().Await());
            RemoveAccessoryCommand = new DelegateCommand<WirelessAccessory>((c) => this.OnRemoveAccessory(c).Await());
            BleAccessories = new ObservableCollection<WirelessAccessory>();

            _EventAggregator.GetEvent<AccessoryStatusUpdated>().Subscribe(OnAccessoryStatusUpdated);
        }

        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            // Stays null when the parameters lack "DialogContext"; later paths dereference it
            // without checks.
            RegionContext = parameters?.SafeTryGetValue<AccessoriesContext>("DialogContext");
            return base.OnDialogOpened(parameters);
        }
		
        public override async Task OnDialogShown()
        {
            await base.OnDialogShown();

            //Start search once the dialog is opened
            _IsSearching = true;
            // The flag is set before the search starts, so the restarts queued after each result
            // keep going until close or cancel clears it.
            await StartSearchingForAccessories();
        }
		
        public override async Task OnDialogClosed()
        {
            await base.OnDialogClosed();
            _IsSearching = false;
            // The flag is cleared again after StopPairing, so a background restart already queued
            // finds it false and does not run.
            StopSearchingForAccessories();
        }

        public override void Dispose()
        {
            base.Dispose();
            _EventAggregator?.GetEvent<AccessoryStatusUpdated>()?.Unsubscribe(OnAccessoryStatusUpdated);

            if (_AccessoriesHandler != null)
            {
                _AccessoriesHandler.AccessoryDiscovered -= OnAccessoryDiscovered;
            }
        }
        #endregion Public Methods

        #region Private Methods

        private void OnAccessoryStatusUpdated(AccessoryUpdatePayload payload)
        {
            // Only a successful unpair of a new-gen LE accessory is handled; pairing events this
            // class publishes itself fall through.
            if ((payload?.Accessory?.Accessory != null) &&
                AccessoriesHelper.IsNewGenLETypeAccessory(payload.Accessory.Accessory) &&
                payload.PairingAction == AccessoryPairingAction.Unpairing &&
                payload.StatusMessage == CommunicationStatusMessage.Success)
            {
                this.BleAccessories.Remove(payload.Accessory);

                // The search restarts off the calling thread and only if the dialog is still
                // searching.
                Task.Run(() => {
                    if (_IsSearching)
                    {
                        this.StartSearchingForAccessories().Await();
                    }
                });


            }

        }

        private Task OnRemoveAccessory(WirelessAccessory accessory)
        {
            // Unpairing is delegated to whoever set the hook on the shared context.
            return this.RegionContext.RequestUnpairAccessory(accessory);
        }

        private void OnAccessoryDiscovered(bool result, FuseAccessory accessory)
        {
            OnAccessoryDiscoveredAsync(result, accessory).Await();
        }
        private async Task OnAccessoryDiscoveredAsync(bool result, FuseAccessory accessory)
        {
            // Failed results are dropped unless the accessory is SimpleBLE; a null accessory with
            // a failed result is also dropped.
            if (!result && accessory?.Type != FuseAccessoryType.SimpleBLE)
            {
                return;
            }

            // Dispatcher.Invoke returns the Task produced on the UI thread, so the list and
            // context changes run there and are awaited.
            await Application.Current.Dispatcher.Invoke(() => OnBLEAccessoryDiscovered(result, accessory));
        }


        private Task OnBLEAccessoryDiscovered(bool result, FuseAccessory accessory)
        {
            WirelessAccessory wirelessAccessory = null;
            // Unpaired discoveries are not listed, but still go to completion with a null wrapper
            // so the search can restart.
            if (accessory.IsPaired)
            {
                wirelessAccessory = new WirelessAccessory(accessory,
                    base.StringService,
                    this.RegionContext, _SessionHandler, _AccessoriesHandler, _Logger, null, CyveZoDialogService, 0);

                BleAccessories.Add(wirelessAccessory);
                _PairingBLEAccessory = wirelessAccessory;
            }
            return OnPairingProcessCompleted(result, wirelessAccessory);
        }
        private async Task CancelCommandExecute()
        {
            // The dialog closes first; StopPairing then runs on a background task that is not
            // awaited.
            await this.RaiseRequestCloseDialog(new DialogResult(ButtonResult.Cancel), "PairAccessoryBLEView");

            Task.Run(() =>
            {
                this.StopSearchingForAccessories();
            });
        }

        private void StopSearchingForAccessories()
        {
            _AccessoriesHandler.StopPairing();
            _IsSearching = false;
        }

        private Task StartSearchingForAccessories()
        {
            // Example: a binaural session searches for 80 seconds, a monaural one for 30.
            var timeOut = _SessionHandler.IsBinaural ? _DefaultTimeoutInSecsBinaural : _DefaultTimeoutInSecsMonaural;
            var totalPairingAttemties = 0;
            var accessoryType = FuseAccessoryType.SimpleBLE; // we suppot pairing only remote in BLE
            return _AccessoriesHandler.PairAccessories(accessoryType, totalPairingAttemties, timeOut);
        }

        private Task OnPairingProcessCompleted(bool result, WirelessAccessory wirelessAccessory)
        {

            // A null wrapper is passed through; the context ignores it but still raises
            // AccessoriesUpdated.
            RegionContext.AddPairedBLEAccessory(wirelessAccessory);

            // Success publishes Pairing with the new accessory. A failure with no accessory is
            // published as PairingCancelled. A failure for a paired accessory publishes nothing.
            if(result)
            {
                _EventAggregator.GetEvent<AccessoryStatusUpdated>()?.Publish(new AccessoryUpdatePayload()
                {
                    StatusMessage = CommunicationStatusMessage.Success,
                    Accessory = _PairingBLEAccessory,
                    PairingAction = AccessoryPairingAction.Pairing
                });
            }
            else if(_PairingBLEAccessory == null)
            {

                _EventAggregator.GetEvent<AccessoryStatusUpdated>()?.Publish(new AccessoryUpdatePayload()
                {
                    StatusMessage = CommunicationStatusMessage.Success,
                    Accessory = _PairingBLEAccessory,
                    PairingAction = AccessoryPairingAction.PairingCancelled
                });
            }
            // Reset before the restart so the next result cannot reuse this accessory.
            _PairingBLEAccessory = null;

            // The new search is queued and not awaited, so this method returns at once.
            Task.Run(async () =>
            {
                if (_IsSearching)
                {
                    await this.StartSearchingForAccessories();
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Identifiers registered with the base view model's string lookup in Initialize.
        /// </summary>
        private static class StringIDs
        {
            public const string Searching = "6724";
            public const string Cancel = "10054";
            public const string Connect = "7601";
            public const string ToPairAccCaption = "11049";
        }
    }
#endregion Private Methods
}
