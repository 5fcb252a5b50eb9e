/*
 * Renders one detected left/right device pair as a grid item and decides whether the pair can be
 * selected for both ears and which icon each side shows. While the pair is linked, the component
 * listens to each side's ErrorStateChanged event and re-renders when it fires. Toggling the link
 * off or selecting both sides stops that listening. OnParametersSet subscribes again on every
 * parameter update, so the subscribe step first detaches the handler to keep one attachment per
 * entity.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Discovery.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using System.Diagnostics.CodeAnalysis;

namespace DRANOZA.Web.Discovery.Components
{
    /// <summary>
    /// Represents an item selection on the detection grid.
    /// </summary>
    public partial class PairedDeviceItem : BaseWebComponent
    {
        //---------------------------------------------------------------------
        // Properties declaration (Public)
        //---------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the device pair associated with this item.
        /// </summary>
        [Parameter]
        public DeviceEntityPair DevicePair { get; set; } = null!;

        /// <summary>
        /// Gets or sets the component's localizer for the fitting language resource.
        /// </summary>
        /// <remarks>
        /// This property is automatically initialized and injected by the Blazor framework.
        /// </remarks>
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

        /// <summary>Gets or sets a value indicating the host detection context.</summary>
        [CascadingParameter]
        public DetectionContext DetectionContext { get; set; } = null!;

        // ---------------------------------------------------------------------
        // Methods declaration (Private)
        // ---------------------------------------------------------------------
        // Toggles the linked state of the component.
        private void ToggleLink()
        {
            if (DevicePair == null)
                return;

            // Flipping the flag decides the subscription: linked pairs follow error changes and
            // unlinked pairs stop.
            DevicePair.IsLinked = !DevicePair.IsLinked;

            if (DevicePair.IsLinked)
                SubscribeToEvents();
            else
                UnsubscribeFromEvents();

            StateHasChanged();
        }

        private void SelectBothDevices()
        {
            // Handlers are detached before the context takes over both sides, so this item stops
            // re-rendering on their error changes.
            UnsubscribeFromEvents();
            DetectionContext?.SelectDevice(EarSide.Both, DevicePair);
        }

        /// <summary>
        /// Returns true, which disables the both-ears selection, in three cases: either side has no
        /// hearing device, either device is connected, or both devices support a detectable
        /// receiver and either one lacks an attached receiver or both report the same current
        /// receiver side. For example, two unconnected devices that do not support detectable
        /// receivers leave the selection enabled.
        /// </summary>
        private bool BothDisabled()
        {
            HearingDevice? leftDevice = DevicePair?.Left?.HearingDevice;
            HearingDevice? rightDevice = DevicePair?.Right?.HearingDevice;

            if (leftDevice == null || rightDevice == null)
                return true;

            if (IsAnyOfTheDevicesUnlocked(leftDevice!, rightDevice!))
                return true;

            if (AreBothDevicesDetectable(leftDevice!, rightDevice!))
            {
                // Either check alone disables the selection; when both receivers are attached and
                // report different sides, the code falls through to false.
                if (AreAllDevicesHaveDetectableReceiverAttached(leftDevice!, rightDevice!) || AreReceiversOnDifferentSides(leftDevice!, rightDevice!))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsAnyOfTheDevicesUnlocked(HearingDevice left, HearingDevice right) => left.IsConnected() || right.IsConnected();

        private bool AreBothDevicesDetectable(HearingDevice left, HearingDevice right) => left.SupportsDetectableReceiver() && right.SupportsDetectableReceiver();

        private bool AreAllDevicesHaveDetectableReceiverAttached(HearingDevice left, HearingDevice right) => !left.HasDetectableReceiverAttached() || !right.HasDetectableReceiverAttached();

        /// <summary>
        /// Two null receiver data values compare equal here, so that case also returns true.
        /// </summary>
        private bool AreReceiversOnDifferentSides(HearingDevice left, HearingDevice right) => left.DetectableReceiverData?.CurrentReceiverSide == right.DetectableReceiverData?.CurrentReceiverSide;


        private ProductImageInfo? GetImageInfo(EarSide side)
        {
            DeviceEntity? deviceEntity = (side == EarSide.Left) ? DevicePair.Left : DevicePair.Right;

            if (deviceEntity == null)
                return null;


            // Only the four mismatch error types show a warning icon; any other error, or no
            // error, leaves the icon plain.
            IconState iconState = IconState.None;

            if(deviceEntity.Error!=null)
            {
                switch(deviceEntity.Error.ErrorType)
                {
                    case ErrorType.MismatchProducts:
                    case ErrorType.MismatchReceivers:
                    case ErrorType.MismatchProgram:
                    case ErrorType.MismatchSoftwareVersion:
                        iconState = IconState.Warning;
                        break;
                    default:
                        iconState = IconState.None;
                        break;
                }
            }

            // The side passed to the image comes from the device itself, not from the requested
            // side.
            return new ProductImageInfo(deviceEntity.HearingDevice.Product, deviceEntity.HearingDevice.Side, null, false, false, iconState);
        }

        /// <inheritdoc/>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            if (DevicePair?.Left != null)
            {
                // Removing before adding keeps a single attachment, even though this runs on every
                // parameter set and on each relink.
                DevicePair.Left.ErrorStateChanged -= ErrorStateChanged;
                DevicePair.Left.ErrorStateChanged += ErrorStateChanged;
            }

            if (DevicePair?.Right != null)
            {
                DevicePair.Right.ErrorStateChanged -= ErrorStateChanged;
                DevicePair.Right.ErrorStateChanged += ErrorStateChanged;
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (DevicePair?.Left != null)
            {
                DevicePair.Left.ErrorStateChanged -= ErrorStateChanged;
            }

            if (DevicePair?.Right != null)
            {
                DevicePair.Right.ErrorStateChanged -= ErrorStateChanged;
            }
        }

        private void ErrorStateChanged()
        {
            // The event may be raised outside the renderer's context, so the re-render is
            // dispatched through InvokeAsync.
            InvokeAsync(StateHasChanged);
        }
    }
}
