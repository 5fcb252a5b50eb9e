/*
 * Shows the selected left and right devices, their icons and the errors that apply to the pair,
 * and lets the user unselect a side. At initialization it hooks the detection context's
 * DeviceSelected and Refresh events. It also attaches its own handler to each selected entity's
 * ErrorStateChanged event, so error changes rebuild the list. Each rebuild collects the per-device
 * errors, adds at most one binaural mismatch error when there is no other error, and passes the
 * result back to the context through SetBinauralErrors.
 */
using DRANOZA.Markets.Products;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Discovery.Models;
using Microsoft.AspNetCore.Components;
using DRANOZA.Web.Localization.Resources;
using Microsoft.Extensions.Localization;
using DRANOZA.Fitting.Core.Interfaces.Models;
using CyveZo.XPlatform.Common;
using System.Diagnostics.CodeAnalysis;

namespace DRANOZA.Web.Discovery.Components
{
    /// <summary>
    /// Provides a component for displaying an instrument pair.
    /// </summary>
    public partial class SelectedInstruments : BaseWebComponent
    {
        /// <summary>
        /// Rebuilt from scratch on each selection, unselection or error change, then rendered and
        /// handed to the context.
        /// </summary>
        private List<DeviceError> _Errors = new List<DeviceError>();

        /// <summary>
        /// Gets or sets the detection context.
        /// </summary>
        [CascadingParameter]
        // This is a false positive [CS8618 warning], because the parameter is provided/set by the blazor engine.
        public DetectionContext DetectionContext { get; set; } = default!;

        /// <summary>
        /// Gets or sets the localizer used to localize error messages.
        /// </summary>
        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;

        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            // Both handlers are attached once here and are not detached anywhere in this class.
            DetectionContext.DeviceSelected += OnDeviceSelected;
            DetectionContext.Refresh += Refresh;
        }

        private void Refresh()
        {
            InvokeAsync(StateHasChanged);
        }

        private void OnDeviceSelected(IDeviceEntity deviceEntity)
        {
            // Errors are rebuilt before the entity's handler is attached, and the re-render is
            // queued through InvokeAsync because the event may arrive outside the renderer's
            // context.
            GetDeviceErrors();
            if (deviceEntity is DeviceEntity de)
            {
                de.ErrorStateChanged += OnErrorStateChanged;
            }
            InvokeAsync(StateHasChanged);
        }

        private void OnErrorStateChanged()
        {
            GetDeviceErrors();
            InvokeAsync(StateHasChanged);
        }

        private void UnSelectDevice(EarSide side)
        {
            DeviceEntity deviceEntity = DetectionContext.GetDeviceEntity(side);
            // The entity is fetched and detached first, then unselected, and the errors are
            // recomputed from what remains selected.
            deviceEntity.ErrorStateChanged -= OnErrorStateChanged;

            DetectionContext.UnSelectDevice(side);

            GetDeviceErrors();
        }

        private void GetDeviceErrors()
        {
            // The right error is listed before the left one, and null entries drop out, so this
            // step yields zero, one or two errors.
            _Errors = new List<DeviceError?> { DetectionContext.RightDeviceEntity?.Error, DetectionContext.LeftDeviceEntity?.Error }
                           .FindAll(e => e != null)
                           .Select(error => EnumDeviceError(error, EarSide.Right))
                           .ToList();

            AddBinauralErrors();
        }

        private void AddBinauralErrors()
        {
            // Only evaluate if no errors have been found
            if (!_Errors.Any())
                EvaluateMismatchedReceivers();

            // Product compatibility is checked only when neither the per-device errors nor the
            // receiver check produced an error, so at most one binaural error is added.
            if (!_Errors.Any())
                EvaluateMismatchedProducts();

            // The list is passed on even when it is empty.
            DetectionContext.SetBinauralErrors(_Errors);
        }

        private static DeviceError? EnumDeviceError(DeviceError? error, EarSide side) => error is DeviceError de ? de : null;

        private void EvaluateMismatchedProducts()
        {
            Product? leftProduct = DetectionContext.LeftDeviceEntity?.Product;
            Product? rightProduct = DetectionContext.RightDeviceEntity?.Product;
            if (leftProduct != null && rightProduct != null)
            {
                // Any result other than Compatible becomes a fatal MismatchProducts error with no
                // side, carrying the compatibility's message id.
                BinauralCompatibility compatibility = rightProduct.GetBinauralCompatibilityWith(leftProduct!);
                if (compatibility != BinauralCompatibility.Compatible)
                {
                    _Errors.Add(new DeviceError(ErrorType.MismatchProducts, EarSide.None, null, compatibility.MessageStringId, true));
                }
            }
        }

        private void EvaluateMismatchedReceivers()
        {
            List<HearingDevice> devices = DetectionContext.Devices();

            // Adds an error only for a mix: when one device has that receiver and another does
            // not, both All checks are false. An empty or uniform device list adds nothing, and
            // the error added here is non-fatal.
            if (devices.All(x => x.HasMarieReceiver()) is false && devices.All(x => x.HasMarieReceiver() is false))
            {
                _Errors.Add(new DeviceError(ErrorType.MismatchReceivers, EarSide.None, null, "10555", false));
            }
        }

        [SuppressMessage(
            "Performance",
            "CA1822:Mark members as static",
            Justification = "It cannot be static since it is called from a razor component.")]
        private ProductImageInfo? GetImageInfo(EarSide side)
        {
            DeviceEntity? deviceEntity = (side == EarSide.Left) ? DetectionContext.LeftDeviceEntity : DetectionContext.RightDeviceEntity;
            IconState iconState = IconState.None;

            if (deviceEntity!.Error != null)
            {
                // Fatal errors show the error icon, and any other error shows a warning.
                iconState = (deviceEntity.Error.IsFatal) ? IconState.Error : IconState.Warning;
            }

            return new ProductImageInfo(deviceEntity.HearingDevice.Product, side, null, false, false, iconState);
        }

        private bool CanUnselect(EarSide side)
        {
            if (DetectionContext.GetDevice(side).IsConnected())
                return true;

            // A device that is not connected can be unselected only over a wired interface; with
            // no interface this returns false.
            return DetectionContext.CommunicationInterface?.IsWired() ?? false;
        }

        private bool IsConnected(DeviceEntity deviceEntity) => deviceEntity?.HearingDevice?.DeviceState == DeviceState.Connected;


        private bool IsBimodalDeviceSelected(EarSide side)
        {
            var deviceEntity = (side == EarSide.Left) ? DetectionContext.LeftDeviceEntity : DetectionContext.RightDeviceEntity;
            // A missing entity, device or product each yields false.
            return deviceEntity?.HearingDevice?.Product?.SupportsDedicatedBimodal() ?? false;
        }
    }
}
