/*
 * View model for one entry in a list of remote optimization records; it exposes title, status,
 * date, unread state, selection and firmware-mismatch state for binding. The constructor fills
 * Items with the given records plus audit entries built from each record's status change history,
 * newest first. Every change to Items rebuilds FilteredItems, the visible subset, on the UI
 * dispatcher. Title and the firmware flags and tooltips are only set by SetProperties, which runs
 * a firmware check chosen by the type of the last item and compares device firmware majors with
 * cloud versions from the session properties. Selecting expands the entry and selects the parent;
 * deselecting collapses it and deselects the children.
 */
namespace CyveZo.Fuse2.Patient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using Prism.Mvvm;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Patient.Support;
using System.ComponentModel.Design;
using System.Globalization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Runtime.CompilerServices;
using CyveZo.XPlatform.Transform.Parsers;

public class ROSDataItemViewModel : BindableBase
{
    /// <summary>
    /// Builds a short display name: both parts give the culture-uppercased first initial, a period,
    /// a space and the last name, so "anna" and "smith" give "A. smith". Only one part gives that
    /// part unchanged, and neither gives an empty string.
    /// </summary>
    internal static string CombineFirstLastName(string firstName, string lastName)
    {
        var name = string.Empty;
        var hasLastName = !string.IsNullOrEmpty(lastName);

        if (string.IsNullOrEmpty(firstName))
        {
            if (hasLastName)
            {
                name = lastName;
            }
        }
        else
        {
            if (hasLastName)
            {
                // Safe because firstName was checked as non-empty above, so First() has a
                // character to take.
                var initial = char.ToUpper(firstName.First(), CultureInfo.CurrentCulture).ToString();
                return string.Concat(initial, ". ", lastName);
            }

            name = firstName;
        }

        return name;
    }

    public ObjectName Title { get; private set; }

    public bool ShowItemsHeader { get; private set; }

    public ROSItemViewModel Parent { get; private set; }

    /// <summary>
    /// After InitializeItems sorts Items newest first, this is the latest received date; it is null
    /// when Items is empty.
    /// </summary>
    public DateTimeOffset? Date => Items?.FirstOrDefault()?.ReceivedDate;

    private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
    private readonly IStringServiceManager _StringManager;

    private bool _IsSelected;
    /// <summary>
    /// Setter keeps the selection tree consistent. Deselecting collapses this entry and clears
    /// every child's selection. Selecting pushes selection up to Parent and expands this entry.
    /// </summary>
    public bool IsSelected
    {
        get => _IsSelected;

        set
        {
            if (_IsSelected != value)
            {
                // Children are cleared before the flag changes. IsExpanded = false does not touch
                // selection, so this cannot recurse.
                if (!value)
                {
                    IsExpanded = false;
                    Items?.ToList().ForEach(item => item.IsSelected = false);
                }

                // The field is set before Parent and IsExpanded are touched. When expanding sets
                // IsSelected back to true, the equality check then stops the loop.
                _IsSelected = value;
                RaisePropertyChanged();

                if (_IsSelected)
                {
                    if (Parent != null)
                    {
                        Parent.IsSelected = true;
                    }

                    if (!IsExpanded)
                    {
                        IsExpanded = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// FilteredItems is never null after its getter runs; the null check covers the getter being
    /// skipped.
    /// </summary>
    public bool CanExpand => FilteredItems?.Any() == true;

    private bool _HasCloudFirmwareVersionMismatch;
    public bool HasCloudFirmwareVersionMismatch
    {
        get => _HasCloudFirmwareVersionMismatch;
        private set => SetProperty(ref _HasCloudFirmwareVersionMismatch, value);
    }

    private string _CloudFirmwareVersionMismatchToolTip;
    public string CloudFirmwareVersionMismatchToolTip
    {
        get => _CloudFirmwareVersionMismatchToolTip;
        private set => SetProperty(ref _CloudFirmwareVersionMismatchToolTip, value);
    }

    private bool _IsCloudMajorFirmwareVersionSupported;
    public bool IsCloudMajorFirmwareVersionSupported
    {
        get => _IsCloudMajorFirmwareVersionSupported;
        private set => SetProperty(ref _IsCloudMajorFirmwareVersionSupported, value);
    }

    private string _CloudMajorFirmwareVersionNotSupportedToolTip;
    public string CloudMajorFirmwareVersionNotSupportedToolTip
    {
        get => _CloudMajorFirmwareVersionNotSupportedToolTip;
        private set => SetProperty(ref _CloudMajorFirmwareVersionNotSupportedToolTip, value);
    }

    private bool _IsActionEnabled;
    public bool IsActionEnabled
    {
        get => _IsActionEnabled;
        set => SetProperty(ref _IsActionEnabled, value);
    }

    private bool _IsExpanded;

    /// <summary>
    /// Expanding recomputes whether actions are allowed from the current session state and selects
    /// the entry. Collapsing changes nothing else.
    /// </summary>
    public bool IsExpanded
    {
        get => _IsExpanded;

        set
        {
            if (_IsExpanded != value)
            {
                _IsExpanded = value;
                RaisePropertyChanged("IsExpanded");

                if (_IsExpanded)
                {
                    // Actions stay off while the session reports IsTAInSession, or while the cloud
                    // firmware major is not supported.
                    IsActionEnabled = !_SessionProperties.IsTAInSession && IsCloudMajorFirmwareVersionSupported;
                    IsSelected = true;
                }
            }
        }
    }

    /// <summary>
    /// Reads FilteredItems, so hidden items never make the entry unread.
    /// </summary>
    public bool IsUnread => FilteredItems.Any(x => x.IsUnread);

    /// <summary>
    /// Call after a child's unread flag changes. The notification bubbles up through Parent, so the
    /// parent can refresh its own aggregate.
    /// </summary>
    public void UpdateIsUnreadStatus()
    {
        RaisePropertyChanged(nameof(IsUnread));
        Parent?.UpdateIsUnreadStatus();
    }

    /// <summary>
    /// Status comes from the first item that implements IExpanderViewOptimizationViewModel. Updated
    /// ratings show their status description. A service request that is not on hold shows its
    /// description. Anything else, including no matching item, goes through the string service with
    /// the item's Status.
    /// </summary>
    public object Status
    {
        get
        {
            object status = null;
            var item = Items?.OfType<IExpanderViewOptimizationViewModel>()?.FirstOrDefault();

            if (item is RemoteFineTuningRatingsViewModel ratingsViewModel
                && ratingsViewModel.RatingsStatus == RFTRatingsStatus.Updated)
            {
                status = ratingsViewModel.StatusDescrition;
            }
            else if (item is RemoteServiceRequestViewModel serviceRequestViewModel
                && serviceRequestViewModel.RSRStatus != RSRStatus.OnHold)
            {
                status = serviceRequestViewModel.Description;
            }
            else
            {
                status = _StringManager.Description(item?.Status);
            }

            return status;
        }
    }

    /// <summary>
    /// Status and Date are computed and never notify on their own, so callers raise them here after
    /// item data changes.
    /// </summary>
    public void UpdateStatus()
    {
        RaisePropertyChanged(nameof(Status));
        RaisePropertyChanged(nameof(Date));
    }

    private ObservableCollection<IRemoteOptimizationServiceViewModel> _FilteredItems;
    /// <summary>
    /// Created lazily and filled on first read. _FilteredItems is assigned before
    /// UpdateFilteredItems runs, so the refill reading this property does not recurse.
    /// </summary>
    public ObservableCollection<IRemoteOptimizationServiceViewModel> FilteredItems
    {
        get
        {
            if (_FilteredItems == null)
            {
                _FilteredItems = new ObservableCollection<IRemoteOptimizationServiceViewModel>();
                UpdateFilteredItems();
            }

            return _FilteredItems;
        }
    }

    /// <summary>
    /// The collection is bound to the UI, so it is rebuilt only on the dispatcher thread. Calls
    /// from other threads are queued at ContextIdle priority and return before the rebuild happens.
    /// </summary>
    public void UpdateFilteredItems()
    {
        if (Application.Current.Dispatcher.CheckAccess())
        {
            UpdateFiteredItemsLocal();
        }
        else
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                UpdateFiteredItemsLocal();
            }));
        }
    }

    /// <summary>
    /// Rebuilt from scratch each time, so it always mirrors Items order and the current IsVisible
    /// flags.
    /// </summary>
    private void UpdateFiteredItemsLocal()
    {
        FilteredItems.Clear();
        FilteredItems.AddRange(Items.Where(ros => ros.IsVisible));
    }

    private ObservableCollection<IRemoteOptimizationServiceViewModel> _Items;
    /// <summary>
    /// Every add, remove or clear on Items triggers a refilter. An InitializeItems pass therefore
    /// refilters once for the Clear and once for each AddRange notification.
    /// </summary>
    public ObservableCollection<IRemoteOptimizationServiceViewModel> Items
    {
        get
        {
            if (_Items == null)
            {
                _Items = new ObservableCollection<IRemoteOptimizationServiceViewModel>();
                _Items.CollectionChanged += (s, e) => UpdateFilteredItems();
            }

            return _Items;
        }
    }

    /// <summary>
    /// The parent, string service and session handler are kept for the view model's lifetime. Items
    /// is filled immediately, but the title and firmware state wait for SetProperties.
    /// </summary>
    public ROSDataItemViewModel(ROSItemViewModel parent, IStringServiceManager stringManager, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, List<IRemoteOptimizationServiceViewModel> items, string patientFirstName, string patientLastName)
    {
        Parent = parent;
        _StringManager = stringManager;
        _SessionProperties = sessionPropertiesHandler;

        InitializeItems(items, patientFirstName, patientLastName);
    }


    /// <summary>
    /// Collects the given records and their history audit entries in a temporary list, then adds
    /// them to Items in one sorted batch.
    /// </summary>
    private void InitializeItems(List<IRemoteOptimizationServiceViewModel> items, string patientFirstName, string patientLastName)
    {
        Items.Clear();
        var tempItems = new List<IRemoteOptimizationServiceViewModel>();
        tempItems.AddRange(items);

        //get REM_AuditHistory items from RFT and RSR and insert into a clean list
        items?.ForEach(ros =>
        {
            // Each record is linked back to this entry, and its history is turned into
            // HistoryAuditViewModel entries that show the patient name.
            ros.Parent = this;
            var rft = ros as RemoteFineTuningViewModel;
            var rsr = ros as RemoteServiceRequestViewModel;

            if (rft?.DataModel?.StatusChangeHistory?.Any() == true)
            {
                // Only the first DPSExportError entry is removed, and it is removed from the
                // record's own data model, so the change persists on that model.
                var historyItem = rft.DataModel.StatusChangeHistory.FirstOrDefault(item => item.RFTStatus == RFTStatus.DPSExportError);
                if (historyItem != null)
                {
                    rft.DataModel.StatusChangeHistory.Remove(historyItem);
                }
                tempItems.AddRange(rft.DataModel.StatusChangeHistory.Select(historyItem => new HistoryAuditViewModel(historyItem, rft, patientFirstName, patientLastName)));
            }
            else if (rsr?.DataModel?.StatusChangeHistory?.Any() == true)
            {
                // The first service-request history entry is dropped from the data model before
                // the rest become audit entries.
                rsr.DataModel.StatusChangeHistory.RemoveAt(0);
                tempItems.AddRange(rsr.DataModel.StatusChangeHistory.Select(historyItem => new HistoryAuditViewModel(historyItem, rsr, patientFirstName, patientLastName)));
            }
        });

        // Sorted by ReceivedDate descending, so Items starts with the newest entry and ends with
        // the oldest.
        Items.AddRange(tempItems.OrderByDescending(item => item.ReceivedDate));
    }

    /// <summary>
    /// Get text from Task to display in ui and set expected properties
    /// </summary>
    public void SetProperties(ROSItemsCollection rosItems)
    {
        // After the constructor's sort, the last item is the oldest received record, and it
        // decides both the title and which firmware check runs.
        var displayItem = Items.LastOrDefault();
        string stringID = null;

        if (displayItem is RemoteFirmwareUpdateViewModel)
        {
            stringID = RunTimeStringIDs.RemoteFirmwareUpdate;
            // Firmware update entries show no items header and use the two-sided update check
            // below.
            ShowItemsHeader = false;
            var firmwareUpdateViewModel = displayItem as RemoteFirmwareUpdateViewModel;
            SetCloudFirmwareVersionMismatch(firmwareUpdateViewModel);
        }
        else // Show Header for RFT and RSR session details
        {
            this.ShowItemsHeader = true;

            var ftViewModel = displayItem as FineTuningViewModel;
            if (ftViewModel != null)
            {
                SetCloudFirmwareVersionMismatch(ftViewModel.DataModel?.HearingInstruments);
            }
            else
            {
                var serviceRequestViewModel = displayItem as RemoteServiceRequestViewModel;
                if (serviceRequestViewModel != null)
                {
                    SetCloudFirmwareVersionMismatch(serviceRequestViewModel, rosItems);
                }
            }

            // A service request takes the fine-tuning summary title when any fine-tuning item sits
            // alongside it in Items.
            if (displayItem is RemoteFineTuningViewModel || (displayItem is RemoteServiceRequestViewModel && Items.Any(item => item is FineTuningViewModel)))
            {
                stringID = RunTimeStringIDs.RemoteFineTuningSummary;
            }
            else if (displayItem is InOfficeTuningViewModel)
            {
                stringID = (displayItem as InOfficeTuningViewModel).Title.StringID.ToString();
            }
            else if (displayItem is RemoteServiceRequestViewModel)
            {
                stringID = RunTimeStringIDs.RemoteServiceRequest;
            }
        }

        // If no branch chose a string ID, the previous Title is kept.
        if (!string.IsNullOrEmpty(stringID))
        {
            Title = _StringManager?.GetString(stringID);
        }
    }

    /// <summary>
    /// When the session reports the cloud major firmware as unsupported, only the not-supported
    /// tooltip is refreshed. Otherwise the mismatch flag is computed per ear against the
    /// fine-tuning record found through rosItems.
    /// </summary>
    private void SetCloudFirmwareVersionMismatch(RemoteServiceRequestViewModel serviceRequestViewModel, ROSItemsCollection rosItems)
    {
        IsCloudMajorFirmwareVersionSupported = _SessionProperties.IsCloudMajorFirmwareVersionSupported();

        if (!IsCloudMajorFirmwareVersionSupported)
        {
            serviceRequestViewModel?.DataModel?.HearingInstruments?.ForEach(h =>
            {
                Version deviceVersion = null;
                // The FDI version is preferred over CDI and is used only when FirmwareVersion is
                // blank or fails the device parser.
                var versionStr = h.FDIVersion ?? h.CDIVersion;
                var isVersionParsedSuccessfully = true;

                if (string.IsNullOrWhiteSpace(h.FirmwareVersion) ||
                    !DeviceFirmwareVersionParser.TryParseFirmwareVersionString(h.FirmwareVersion, out deviceVersion))
                {
                    // fallback to try version parser
                    isVersionParsedSuccessfully = Version.TryParse(versionStr, out deviceVersion);
                }

                if (isVersionParsedSuccessfully)
                {
                    // Runs for each parsed instrument, so the last one parsed decides the tooltip
                    // text.
                    SetCloudMajorFirmwareVersionNotSupportedTooltip(deviceVersion);
                }
            });
        }
        else
        {
            // Any stops at the first mismatching ear, so the tooltip reflects that ear. A null
            // instrument list gives false.
            HasCloudFirmwareVersionMismatch = serviceRequestViewModel?.DataModel?.HearingInstruments?.Any(h =>
            {
                var hasHIFWMismatch = false;

                if (h.EarSide == EarSide.Left)
                {
                    hasHIFWMismatch = HasSideRsrCloudFWMismatch(EarSide.Left, rosItems);
                }
                else if (h.EarSide == EarSide.Right)
                {
                    hasHIFWMismatch = HasSideRsrCloudFWMismatch(EarSide.Right, rosItems);
                }

                return hasHIFWMismatch;
            }) ?? false;
        }
    }

    /// <summary>
    /// Starts at true, so a side that is not monaural, or whose fine-tuning instrument lacks a
    /// parsable FDIVersion, counts as a mismatch. Majors are compared: FDIVersion 3.2.1 against a
    /// cloud version of 4.0 gives 3 != 4, a mismatch. A null cloud version gives no mismatch.
    /// </summary>
    private bool HasSideRsrCloudFWMismatch(EarSide side, ROSItemsCollection rosItems)
    {
        var hasHIFWMismatch = true;

        var rftViewModel = FindRemoteFineTuningViewModel(rosItems);

        if (side.IsMonaural())
        {
            var newHIDataModel = rftViewModel?.DataModel?.HearingInstruments?.FirstOrDefault(h => h.EarSide == side);

            if (newHIDataModel != null && !string.IsNullOrEmpty(newHIDataModel.FDIVersion) && Version.TryParse(newHIDataModel.FDIVersion, out var rsrFWVersion))
            {
                var cloudFWVersion = _SessionProperties?.GetCloudHIFirmwareVersion(side);
                hasHIFWMismatch = cloudFWVersion != null && cloudFWVersion.Major != rsrFWVersion.Major;
                if (hasHIFWMismatch)
                {
                    UpdateMismatchTooltip(rsrFWVersion, cloudFWVersion);
                }
            }
        }

        return hasHIFWMismatch;
    }

    /// <summary>
    /// Finds this entry among the data items of rosItems by reference, then returns the first
    /// remote fine-tuning item in its own FilteredItems. It returns null when this entry is not in
    /// rosItems or no such item is visible.
    /// </summary>
    private RemoteFineTuningViewModel FindRemoteFineTuningViewModel(ROSItemsCollection rosItems)
    {
        RemoteFineTuningViewModel rftViewModel = null;

        if (rosItems != null)
        {
            foreach (var rosItemViewModel in rosItems)
            {
                if (rosItemViewModel?.DataItems != null)
                {
                    foreach (var dataItem in rosItemViewModel.DataItems)
                    {
                        if (dataItem == this)
                        {
                            rftViewModel = dataItem.FilteredItems?.FirstOrDefault(i => i is RemoteFineTuningViewModel) as RemoteFineTuningViewModel;
                            return rftViewModel;
                        }
                    }
                }
            }
        }

        return rftViewModel;
    }

    /// <summary>
    /// Set cloud device firmware version mismatch properties
    /// </summary>
    /// <param name="firmwareUpdateViewModel">RemoteFirmwareUpdateViewModel</param>
    private void SetCloudFirmwareVersionMismatch(RemoteFirmwareUpdateViewModel firmwareUpdateViewModel)
    {
        var hasMismatch = false;
        // Only read when hasMismatch is true, and by then it has been replaced by a parsed side
        // version.
        Version mismatchVersion = new Version();

        if (firmwareUpdateViewModel?.RFULeft != null)
        {
            Version firmwareVersion = null;
            // Only evaluate when we could well parse the version since OnSessionPropertyChanged can get called before
            // we have successfully parsed
            if (!string.IsNullOrWhiteSpace(firmwareUpdateViewModel.RFULeft.FirmwareVersion) &&
                    DeviceFirmwareVersionParser.TryParseFirmwareVersionString(firmwareUpdateViewModel.RFULeft.FirmwareVersion, out firmwareVersion))
            {
                var leftHIFirmwareVersion = _SessionProperties?.LeftCloudHIFirmwareVersion;
                var hasSideMismatch = leftHIFirmwareVersion != null && leftHIFirmwareVersion.Major != firmwareVersion.Major;
                if (hasSideMismatch)
                {
                    hasMismatch = true;
                    mismatchVersion = firmwareVersion;
                }
                // Set only for a side whose version parsed. If neither side parses, the property
                // keeps its earlier value.
                IsCloudMajorFirmwareVersionSupported = !hasMismatch;
            }
        }

        if (firmwareUpdateViewModel?.RFURight != null)
        {
            Version firmwareVersion = null;
            // Only evaluate when we could well parse the version since OnSessionPropertyChanged can get called before
            // we have successfully parsed
            if (!string.IsNullOrWhiteSpace(firmwareUpdateViewModel.RFURight.FirmwareVersion) &&
                    DeviceFirmwareVersionParser.TryParseFirmwareVersionString(firmwareUpdateViewModel.RFURight.FirmwareVersion, out firmwareVersion))
            {
                var rightHIFirmwareVersion = _SessionProperties?.RightCloudHIFirmwareVersion;
                var hasSideMismatch = rightHIFirmwareVersion != null && rightHIFirmwareVersion.Major != firmwareVersion.Major;
                // Right is checked against the right cloud version, but it only becomes the
                // reported version when left had no mismatch. Support still turns false if either
                // side mismatched.
                if (!hasMismatch && hasSideMismatch)
                {
                    hasMismatch = true;
                    mismatchVersion = firmwareVersion;
                }
                IsCloudMajorFirmwareVersionSupported = !hasMismatch;
            }
        }

        if (hasMismatch)
        {
            SetCloudMajorFirmwareVersionNotSupportedTooltip(mismatchVersion);
        }
    }

    /// <summary>
    /// Same not-supported tooltip path as the service-request overload. When supported, each
    /// instrument's parsed version is compared directly with the session's cloud version for its
    /// ear.
    /// </summary>
    private void SetCloudFirmwareVersionMismatch(List<HearingInstrumentDataModel> hearingInstruments)
    {
        IsCloudMajorFirmwareVersionSupported = _SessionProperties.IsCloudMajorFirmwareVersionSupported();

        if (!IsCloudMajorFirmwareVersionSupported)
        {
            hearingInstruments?.ForEach(h =>
            {
                Version deviceVersion = null;
                var versionStr = h.FDIVersion ?? h.CDIVersion;
                var isVersionParsedSuccessfully = true;

                if (string.IsNullOrWhiteSpace(h.FirmwareVersion) ||
                    !DeviceFirmwareVersionParser.TryParseFirmwareVersionString(h.FirmwareVersion, out deviceVersion))
                {
                    // fallback to try version parser
                    isVersionParsedSuccessfully = Version.TryParse(versionStr, out deviceVersion);
                }

                if (isVersionParsedSuccessfully)
                {
                    SetCloudMajorFirmwareVersionNotSupportedTooltip(deviceVersion);
                }
            });
        }
        else
        {
            // Instruments with no parsable version, or with an ear side other than left or right,
            // count as no mismatch. Any stops at the first mismatch, so that instrument fills the
            // tooltip.
            HasCloudFirmwareVersionMismatch = hearingInstruments?.Any(h =>
            {
                Version deviceVersion = null;
                var versionStr = h.FDIVersion ?? h.CDIVersion;
                var isVersionParsedSuccessfully = true;

                if (string.IsNullOrWhiteSpace(h.FirmwareVersion) ||
                    !DeviceFirmwareVersionParser.TryParseFirmwareVersionString(h.FirmwareVersion, out deviceVersion))
                {
                    // fallback to try version parser
                    isVersionParsedSuccessfully = Version.TryParse(versionStr, out deviceVersion);
                }

                var hasHIFWMismatch = false;

                if (isVersionParsedSuccessfully)
                {
                    Version cloudHIFWVersion;

                    if (h.EarSide == EarSide.Left)
                    {
                        cloudHIFWVersion = _SessionProperties?.LeftCloudHIFirmwareVersion;
                        // Only major parts are compared: device 5.1 against cloud 5.9 is no
                        // mismatch, but against 6.0 it is.
                        hasHIFWMismatch = cloudHIFWVersion != null && cloudHIFWVersion.Major != deviceVersion.Major;

                        if (hasHIFWMismatch)
                        {
                            UpdateMismatchTooltip(deviceVersion, cloudHIFWVersion);
                        }
                    }
                    else if (h.EarSide == EarSide.Right)
                    {
                        cloudHIFWVersion = _SessionProperties?.RightCloudHIFirmwareVersion;
                        hasHIFWMismatch = cloudHIFWVersion != null && cloudHIFWVersion.Major != deviceVersion.Major;

                        if (hasHIFWMismatch)
                        {
                            UpdateMismatchTooltip(deviceVersion, cloudHIFWVersion);
                        }
                    }
                }

                return hasHIFWMismatch;
            }) ?? false;
        }
    }

    /// <summary>
    /// Fills the mismatch format text with the session's minimum and maximum of the two versions.
    /// It leaves the tooltip unchanged when the text is missing.
    /// </summary>
    private void UpdateCloudMajorFirmwareVersionNotSupportedToolTip(Version deviceMismatchVersion, Version cloudMismatchVersion)
    {
        var versionMismatchTooltipText = _StringManager.GetString(RunTimeStringIDs.FirmwareVersionMismatch)?.ToString();
        if (!string.IsNullOrEmpty(versionMismatchTooltipText))
        {
            var min = _SessionProperties.GetMinimumFirmwareVersion(deviceMismatchVersion, cloudMismatchVersion);
            var max = _SessionProperties.GetMaximumFirmwareVersion(deviceMismatchVersion, cloudMismatchVersion);
            CloudMajorFirmwareVersionNotSupportedToolTip = string.Format(versionMismatchTooltipText, min, max);
        }
    }

    /// <summary>
    /// Set Device Version Mismatch tool tip
    /// </summary>
    private void SetCloudMajorFirmwareVersionNotSupportedTooltip(Version deviceVersion)
    {
        // A single-ear result checks that ear, and a binaural result checks the left ear only. Any
        // other result leaves the tooltip unchanged.
        var earSide = _SessionProperties.GetCloudMajorFirmwareVersionNotSupportedSide();
        EarSide sideToBeChecked = EarSide.None;

        if (earSide.IsMonaural())
            sideToBeChecked = earSide;
        else if (earSide.IsBinaural())
            sideToBeChecked = EarSide.Left;

        if (sideToBeChecked != EarSide.None)
        {
            var cloudVersion = _SessionProperties.GetCloudHIFirmwareVersion(sideToBeChecked);

            // The inner lookup yields the not-supported info text. The outer GetString overload
            // takes it with the device and cloud versions as arguments, and its StringValue
            // becomes the tooltip, or null if the lookup returns nothing.
            CloudMajorFirmwareVersionNotSupportedToolTip = _StringManager.GetString(_StringManager.GetString(RunTimeStringIDs.CloudMajorFirmwareVersionNotSupportedInfo),
                deviceVersion, cloudVersion)?.StringValue;
        }
    }

    /// <summary>
    /// Set Cloud Version Mismatch tool tip
    /// </summary>
    /// <param name="deviceMismatchVersion">Mismatch Device Version</param>
    /// <param name="cloudMismatchVersion">Cloud hearing instrument version</param>
    private void UpdateMismatchTooltip(Version deviceMismatchVersion, Version cloudMismatchVersion)
    {
        // Formats the localized mismatch text with the device version first and the cloud version
        // second. If the text is empty or missing, the previous tooltip is kept.
        var versionMismatchTooltipText = _StringManager.GetString(RunTimeStringIDs.FirmwareVersionMismatch)?.ToString();
        if (!string.IsNullOrEmpty(versionMismatchTooltipText))
        {
            CloudFirmwareVersionMismatchToolTip = string.Format(versionMismatchTooltipText, deviceMismatchVersion, cloudMismatchVersion);
        }
    }

    /// <summary>
    /// String Id's
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed")]
    static class RunTimeStringIDs
    {
        /// <summary>
        /// String Key: 9420
        /// </summary>
        public const string InOfficeSession = "9420";
        /// <summary>
        /// String Key: 9465
        /// </summary>
        public const string RemoteFineTuningSummary = "9465";
        /// <summary>
        /// String Key: 9466
        /// </summary>
        public const string RemoteServiceRequest = "9466";
        /// <summary>
        /// String Key: 9520
        /// </summary>
        public const string RemoteFirmwareUpdate = "9520";
        /// <summary>
        /// String Key: 10662
        /// </summary>
        public const string FirmwareVersionMismatch = "10662";
        /// <summary>
        /// String Key: 10751
        /// </summary>
        public const string CloudMajorFirmwareVersionNotSupportedInfo = "10751";
    }
}
