/*
 * View model for an accessory card popup: it mirrors the wrapped accessory's auto-streaming flag
 * and exposes a command that asks the region context to unpair the accessory. Setting
 * IsAutoStreamingOn to a new value writes it back to the accessory and then raises
 * AutoStreamingUpdated. The remove command is enabled only while the session handler reports a
 * state that allows removal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using Prism.Commands;

using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    /// <summary>
    /// View model for the <see cref="Views.AccessoryCardPopup"/> view.
    /// This view displays information for an accessory, as well as provides for additional operations.
    /// </summary>
    public class AccessoryCardPopup : BaseViewModel
    {
        #region String IDs

        [ExcludeFromCodeCoverage]
        private static class StringIDs
        {
            public const string Connect = "2182";
            public const string RemoveDevice = "10927";
            public const string Options = "11063";
            public const string EditName = "10929";
            public const string AutoStreaming = "11124";
        }

        #endregion // String IDs

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private WirelessAccessory _Accessory;
        private bool _IsAutoStreamingOn;
        private AccessoriesContext _RegionContext;

        #region Presentation

        #region Commands

        public ICommand RemoveAccessoryCommand { get; }

        #endregion // Commands

        #region Events
        /// <summary>
        /// Assigned by the owner after construction; it is invoked only after a changed
        /// auto-streaming value has been written to an accessory.
        /// </summary>
        public Action AutoStreamingUpdated { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the the region context
        /// </summary>
        public AccessoriesContext RegionContext
        {
            get { return _RegionContext; }
            set { this.SetProperty(ref _RegionContext, value); }
        }

        /// <summary>
        /// Gets and sets the auto streaming state flag
        /// </summary>
        public bool IsAutoStreamingOn
        {
            get { return _IsAutoStreamingOn; }
            set
            {
                // SetProperty returns false for an unchanged value, so assigning the same flag
                // again neither writes to the accessory nor raises AutoStreamingUpdated.
                if (SetProperty(ref _IsAutoStreamingOn, value))
                {
                    UpdateAutoStreamingState();
                }
            }
        }

        #endregion //Properties

        #endregion // Presentation

        #region Constructors

        public AccessoryCardPopup(IStringServiceManager stringServiceManager, AccessoriesContext regionContext, WirelessAccessory accessory, IFittingAPISessionPropertiesHandler sessionHandler) : base(stringServiceManager)
        {
            AddStrings(typeof(StringIDs));
            _SessionHandler = sessionHandler;

            RegionContext = regionContext;

            RemoveAccessoryCommand = new DelegateCommand(OnRemoveAccessory, CanRemoveAccessory);

            // Data
            _Accessory = accessory;
            // Runs after _Accessory is assigned because the setter's write-back reads it. If the
            // accessory reports true, the change from the field's default of false writes true
            // back and then tries to raise AutoStreamingUpdated, which is still unassigned here,
            // so nothing is notified; a null accessory gives false.
            IsAutoStreamingOn = _Accessory?.Accessory?.IsAutoStreamingOn ?? false;
        }

        #endregion // Constructors

        #region Methods

        #region Events

        private void UpdateAutoStreamingState()
        {
            // Without a wrapped accessory, the new flag stays only in this view model and no
            // notification is raised.
            if (_Accessory?.Accessory != null)
            {
                _Accessory.Accessory.IsAutoStreamingOn = IsAutoStreamingOn;
                AutoStreamingUpdated?.Invoke();
            }
        }

        #endregion // Events

        #region Commands Actions

        private bool CanRemoveAccessory()
        {
            // Removal is allowed only when the mode is not Observation,
            // IsOneSideConnectedOneSideSimulated returns false, and IsTAInSession is false.
            bool enabled = _SessionHandler.Mode != FittingMode.Observation && !_SessionHandler.IsOneSideConnectedOneSideSimulated() && _SessionHandler.IsTAInSession == false;
            return enabled;
        }

        private void OnRemoveAccessory()
        {
            // Unpairing is handed to the region context's RequestUnpairAccessory with the wrapped
            // accessory; with no region context, nothing happens.
            RegionContext?.RequestUnpairAccessory.Invoke(_Accessory);
        }

        #endregion // Commands Actions

        #endregion // Methods
    }
}
