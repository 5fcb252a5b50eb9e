/*
 * Shared state for the accessory pages. It holds the paired-accessory list, the UI-link flags, the
 * current navigation item and delegate hooks that other parts fill in to unpair an accessory or
 * open a pairing popup. ReloadAccessoriesFromSession rebuilds the list from the session.
 * AddPairedBLEAccessory and RemoveUnpairedAccessory change it one item at a time. Each of these
 * three raises AccessoriesUpdated when it finishes. The injected handlers are kept only so they
 * can be passed to every WirelessAccessory the context creates.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    public class AccessoriesContext : BindableBase
    {
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly ICyveZoDialogService _DialogSevice;
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;

        public event EventHandler<EventArgs> AccessoriesUpdated;

        /// <summary>
        /// Hooks assigned from outside; the BLE pairing dialog calls RequestUnpairAccessory
        /// directly, so it must be set before that dialog's remove command runs.
        /// </summary>
        public Func<WirelessAccessory, Task> RequestUnpairAccessory { get; set; }
        public Func<Task> RequestOpenBLEPairingPopup { get; set; }
        public Func<Task> RequestOpenLegacyPairingPopup { get; set; }

        private bool _IsAutostreamingOn;
        public bool IsAutostreamingOn
        {
            get => _IsAutostreamingOn;
            set => base.SetProperty(ref _IsAutostreamingOn, value);
        }

        private bool _IsUILinkEnabled;
        public bool IsUILinkEnabled
        {
            get => _IsUILinkEnabled;
            private set
            {
                base.SetProperty(ref _IsUILinkEnabled, value);
            }
        }

        private bool _IsUILinked;
        public bool IsUILinked
        {
            // SetUILinkState clears the enabled flag when one side is connected and the other
            // simulated, so the stored linked value is masked here rather than lost.
            get { return _IsUILinked && _IsUILinkEnabled; } //If Sim side is not possible to operate 
            set
            {
                base.SetProperty(ref _IsUILinked, value);
            }
        }

        private NavigationItem _CurrentNavigationItem;
        public NavigationItem CurrentNavigationItem
        {
            get { return _CurrentNavigationItem; }
            set { base.SetProperty(ref _CurrentNavigationItem, value); }
        }

        private ObservableCollection<WirelessAccessory> _PairedAccessories = new ObservableCollection<WirelessAccessory>();
        public ObservableCollection<WirelessAccessory> PairedAccessories
        {
            get => _PairedAccessories;
            private set => base.SetProperty(ref _PairedAccessories, value);
        }

        public AccessoriesContext   (IFittingAPIConnectionHandler connectionHandler, IFittingAPIProgramsHandler programsHandler, IFittingAPISessionPropertiesHandler sessionHandler, IStringServiceManager stringService, IFittingAPICrosBiCrosHandler crosHandler,
            ICyveZoLogger logger,
            ICyveZoDialogService dialogService,
            IFittingAPIAccessoriesHandler accessoriesHandler)
        {
            _ConnectionHandler = connectionHandler;
            _ProgramsHandler = programsHandler;
            _SessionHandler = sessionHandler;
            _StringService = stringService;
            _CrosHandler = crosHandler;
            _Logger = logger;
            _DialogSevice = dialogService;
            _AccessoriesHandler = accessoriesHandler;
        }

        /// <summary>
        /// IsUILinkEnabled is set first because isLinkable reads it. Example: binaural, products
        /// support accessories, both sides real gives isLinkable true; with setLinkedToDefault true
        /// IsUILinked becomes true, otherwise it keeps its earlier value. The default-false path
        /// can only clear the link, never turn it on.
        /// </summary>
        public void SetUILinkState(bool setLinkedToDefault = false)
        {
            IsUILinkEnabled = !_SessionHandler.IsOneSideConnectedOneSideSimulated();
            bool isLinkable = _SessionHandler.IsBinaural && AccessoriesHelper.AreSessionProductsSupportAccessories(_SessionHandler) && this.IsUILinkEnabled;
            IsUILinked = setLinkedToDefault ? isLinkable: IsUILinked && isLinkable;
        }


        /// <summary>
        /// Only an accessory whose underlying Accessory reports IsPaired is added; a null or
        /// unpaired argument adds nothing, but the update event is still raised. No duplicate check
        /// is made.
        /// </summary>
        public void AddPairedBLEAccessory(WirelessAccessory addedAccessory)
        {
            if (PairedAccessories != null)
            {
                if (addedAccessory?.Accessory?.IsPaired == true)
                {
                    PairedAccessories.Add(addedAccessory);
                }
            }

            AccessoriesUpdated?.Invoke(this, new EventArgs());
        }

        public void RemoveUnpairedAccessory(WirelessAccessory accessory)
        {
            if ((this.PairedAccessories != null) && (accessory != null))
            {
                // The item removed is the one GetAccessoryToRemove finds in the list, which need
                // not be the instance passed in; when it finds nothing, removing null from the
                // collection removes nothing.
                this.PairedAccessories.Remove(GetAccessoryToRemove(accessory));
            }

            AccessoriesUpdated?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Chooses the identity to match on by kind. Legacy streamers match by Channel. A BLE
        /// accessory with a device name matches by byte address if it is a generic central,
        /// otherwise by device name. A new-gen LE accessory matches by serial number, or is taken
        /// as-is when it has none. Anything else matches by AccessoryType. The first match wins.
        /// </summary>
        private WirelessAccessory GetAccessoryToRemove(WirelessAccessory accessory)
        {
            if (accessory == null || PairedAccessories == null)
            {
                return null;
            }
            WirelessAccessory accessoryToRemove = accessory;
            if (AccessoryTypes.LegacyStreamerTypes.Contains(accessory.AccessoryType))
            {
                accessoryToRemove = PairedAccessories.FirstOrDefault(ac => ac.Channel == accessory.Channel);
            }
            else if (AccessoriesHelper.IsBleTypeAccessory(accessory.Accessory) && !string.IsNullOrEmpty(accessory.Accessory.BleDeviceName))
            {
                if (accessory.Accessory.Type == FuseAccessoryType.BleGenericCentral)
                {
                    accessoryToRemove = PairedAccessories.FirstOrDefault(ac => (ac.Accessory.BleByteAddress != null) && ac.Accessory.BleByteAddress.SequenceEqual(accessory.Accessory.BleByteAddress));
                }
                else
                {
                    accessoryToRemove = PairedAccessories.FirstOrDefault(ac => ac.Accessory.BleDeviceName == accessory.Accessory.BleDeviceName);
                }

            }
            else if (AccessoriesHelper.IsNewGenLETypeAccessory(accessory.Accessory))
            {
                accessoryToRemove = (accessory.SerialNumber != null) ? PairedAccessories.FirstOrDefault(ac => ac.SerialNumber == accessory.SerialNumber) : accessory;
            }
            else
            {
                accessoryToRemove = PairedAccessories.FirstOrDefault(acc => acc.AccessoryType == accessory.AccessoryType);
            }
            return accessoryToRemove;
        }

        public void ReloadAccessoriesFromSession()
        {
            int count;
            // With no accessory collection in the session the method returns before clearing, so
            // the current list and the event are left untouched.
            var accessories = _SessionHandler.Accessories?.ToEnumerable();
            if (accessories == null)
                return;

            PairedAccessories?.Clear();
            List<WirelessAccessory> pairedAcc = new List<WirelessAccessory>();
            if (accessories != null)
            {
                // When nothing is paired the list stays empty, so the collection ends up cleared
                // and the event still fires.
                if (accessories.Any(ac => ac.IsPaired))
                {
                    count = 0;
                    // count numbers legacy streamers in session order, whether paired or supported
                    // or not, and is raised after the accessory is built. Example: [TV unpaired,
                    // RemoteControl paired, SimpleBLE paired] gives count 1 to RemoteControl and 2
                    // to SimpleBLE.
                    accessories.ToList().ForEach(ac =>
                    {
                        if (ac.IsPaired && AccessoriesHelper.IsSupportedAccessory(_SessionHandler, _CrosHandler, ac))
                        {
                            var accessory = new WirelessAccessory(ac, _StringService, this, _SessionHandler, _AccessoriesHandler, _Logger, _ProgramsHandler, _DialogSevice, count);
                            pairedAcc.Add(accessory);
                        }
                        if (AccessoryTypes.LegacyStreamerTypes.Contains(ac.Type))
                            count++;

                    });

                }
            }
            // The new items are built in a separate list and appended in one call after the loop.
            this.PairedAccessories?.AddRange(pairedAcc);
            AccessoriesUpdated?.Invoke(this, new EventArgs());

        }

    }
}
