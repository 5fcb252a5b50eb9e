/*
 * Shows a remote service request in a patient timeline and loads its full package from the cloud
 * service on demand. Most fields read and write through the wrapped data model and raise change
 * notifications for the values that depend on them. The first expansion, or a call to
 * CreateRemoteServiceModel, fetches the request detail, copies the close reason and internal
 * comments, and deserializes the package into a questionnaire, per-ear settings and a patient
 * message. Both paths share the _IsPackageDeserialized flag, so a package that has loaded is not
 * fetched again. Selecting the item expands it automatically only after that load has succeeded.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Patient.Models
{
    public partial class RemoteServiceRequestViewModel : BindableBase, IExpanderViewOptimizationViewModel, IRemoteOptimizationServiceViewModel
    {
        private readonly ITimelineCloudServices _TimelineCloudServices;
        private bool _IsExpanded;
        /// <summary>
        /// Set only after a non-blank package has been fetched. Until then, every expansion or
        /// CreateRemoteServiceModel call fetches the detail again.
        /// </summary>
        private bool _IsPackageDeserialized;
        private bool _IsLoadingPackage;
        private ObservableCollection<IQuestionnaireModel>? _Questionnaire;
        private IRemoteSettingModel? _RightEarSettings;
        private IRemoteSettingModel? _LeftEarSettings;
        private string? _PatientMsg;

        public bool IsLoadingPackage
        {
            get { return _IsLoadingPackage; }
            set { SetProperty(ref _IsLoadingPackage, value); }
        }

        public ObservableCollection<IQuestionnaireModel>? Questionnaire
        {
            get { return _Questionnaire; }
            set { SetProperty(ref _Questionnaire, value); }
        }

        public IRemoteSettingModel? RightEarSettings
        {
            get { return _RightEarSettings; }
            set { SetProperty(ref _RightEarSettings, value); }
        }

        public IRemoteSettingModel? LeftEarSettings
        {
            get { return _LeftEarSettings; }
            set { SetProperty(ref _LeftEarSettings, value); }
        }

        public string ID { get; }
        public RemoteServiceRequestDataModel DataModel { get; private set; }

        public string? Description
        {
            get { return DataModel.Description; }
            set
            {
                if (DataModel.Description != value)
                {
                    DataModel.Description = value;
                    RaisePropertyChanged(nameof(Description));
                }
            }
        }

        public string? PatientMsg
        {
            get { return _PatientMsg; }
            set { SetProperty(ref _PatientMsg, value); }
        }

        public string? DispenserMsg
        {
            get { return DataModel.DispenserMsg; }
            set
            {
                if (DataModel.DispenserMsg != value)
                {
                    DataModel.DispenserMsg = value;
                    RaisePropertyChanged(nameof(DispenserMsg));
                }
            }
        }

        public bool IsNoahPatient
        {
            get { return DataModel.IsNoahPatient; }
            set
            {
                if (DataModel.IsNoahPatient != value)
                {
                    DataModel.IsNoahPatient = value;
                    RaisePropertyChanged(nameof(IsNoahPatient));
                }
            }
        }

        public DateTimeOffset ReceivedDate
        {
            get { return DataModel.ReceivedDate.ToLocalTime(); }
        }

        /// <summary>
        /// Status and IsUnread are derived from RSRStatus, so they are notified along with it.
        /// </summary>
        public RSRStatus RSRStatus
        {
            get { return DataModel.RSRStatus; }
            set
            {
                DataModel.RSRStatus = value;
                RaisePropertyChanged(nameof(RSRStatus));
                RaisePropertyChanged(nameof(Status));
                RaisePropertyChanged(nameof(IsUnread));

                // Each session flag is raised on every set, so a flag turning false is
                // notified as well.
                RaisePropertyChanged(nameof(IsClosedSession));
                RaisePropertyChanged(nameof(IsOpenSession));
            }
        }

        private bool IsRsrNew()
        {
            return DataModel.RSRVisibilityStatus == RSRVisibilityStatus.New;
        }

        public bool IsUnread
        {
            // A request closed by the dispenser never shows as unread, even while its visibility
            // is still New.
            get { return IsRsrNew() && RSRStatus != RSRStatus.ClosedByDispenser; }
            set
            {
                // The setter checks only visibility, not status. Clearing the flag on a New
                // request that the dispenser has closed still writes Read and notifies the cloud
                // service.
                if (IsRsrNew() && !value)
                {
                    DataModel.RSRVisibilityStatus = RSRVisibilityStatus.Read;

                    _TimelineCloudServices.ChangeItemReadStatus(this);

                    RaisePropertyChanged(nameof(IsUnread));
                    Parent?.UpdateIsUnreadStatus();
                }
            }
        }

        /// <summary>
        /// Only a request with a non-empty Description can expand.
        /// </summary>
        public bool CanExpand { get { return !String.IsNullOrEmpty(Description); } }

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (SetProperty(ref _IsExpanded, value))
                {
                    if (_IsExpanded)
                    {
                        IsSelected = true;
                        IsUnread = false;

                        if ( !_IsPackageDeserialized )
                        {
                            // Deserialize package on background thread 
                            DeserializePackage();
                        }
                    }
                }
            }
        }

        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    // The field is written before the nested setters run. When auto-expansion sets
                    // IsSelected back to true, the equality check stops the recursion.
                    _IsSelected = value;

                    if (_IsSelected)
                    {
                        if (Parent != null)
                            Parent.IsSelected = true;

                        // Selection expands the item only once its package has loaded; before
                        // that, only an explicit expansion starts the load.
                        if (!IsExpanded && _IsPackageDeserialized)
                            IsExpanded = true;
                    }
                    else
                    {
                        IsExpanded = false;
                    }

                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        public string ChangedBy
        {
            get;
            private set;
        }

        public string GroupId
        {
            get;
            private set;
        }

        public bool IsClosedSession => RSRStatus == RSRStatus.ClosedByDispenser;

        public bool HasSettingsPackage
        {
            get
            {
                // A null package type list counts as having no package, because the == true
                // comparison turns the null result into false.
                return DataModel.RSRPackageTypes?.Any(x => x.RSRType == RemotePackageDataTypeRSR.RSRSettings) == true;
            }
        }

        public bool HasQuestionairePackage
        {
            get
            {
                return DataModel.RSRPackageTypes?.Any(x => x.RSRType == RemotePackageDataTypeRSR.RSRQuestionaire) == true;
            }
        }

        public string? CloseReason
        {
            get { return DataModel.CloseReason; }
            set
            {
                DataModel.CloseReason = value;
                RaisePropertyChanged(nameof(CloseReason));
            }
        }

        public string? InternalComments
        {
            get { return DataModel.InternalComments; }
            set
            {
                DataModel.InternalComments = value;
                RaisePropertyChanged(nameof(InternalComments));
                RaisePropertyChanged(nameof(ShowOtherComments));
            }
        }

        public bool ShowOtherComments
        {
            // Other comments show only for requests the dispenser has closed that also have
            // non-blank internal comments.
            get { return IsClosedSession && !string.IsNullOrWhiteSpace(InternalComments); }
        }

        public ROSDataItemViewModel? Parent
        {
            get;
            set;
        }

        private bool _IsVisible = true;
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;

                    RaisePropertyChanged(nameof(IsVisible));
                }
            }
        }

        public ObjectName Title
        {
            get;
            private set;
        }

        public Support.ROSStatus Status
        {
            get { return RSRStatus.ToROSStatus(); }
        }

        /// <summary>
        /// A Rejected request is neither open nor closed: IsClosedSession is false and this is
        /// false too.
        /// </summary>
        public bool IsOpenSession { get { return !IsClosedSession && RSRStatus != RSRStatus.Rejected; } }

        /// <summary>
        /// Always the Stopped status mapped to a timeline status, whatever the current RSRStatus
        /// is.
        /// </summary>
        public Support.ROSStatus InitialStatus { get { return RSRStatus.Stopped.ToROSStatus(); } }

        public DateTimeOffset LastModifiedData
        {
            get;
            private set;
        }

        public RemoteServiceRequestViewModel(IStringServiceManager stringManager, RemoteServiceRequestDataModel rsr, ITimelineCloudServices timelineCloudServices, string patientFirstName, string patientLastName)
        {
            _IsVisible = true;

            if (rsr == null)
            {
                throw new ArgumentNullException(nameof(rsr), "RemoteServiceRequestDataModel cannot be null");
            }

            _TimelineCloudServices = timelineCloudServices;
            DataModel = rsr;

            ID = DataModel.RSRID;

            ChangedBy = ROSDataItemViewModel.CombineFirstLastName(patientFirstName, patientLastName);

            Title = stringManager?.GetString(RunTimeStringIDs.RemoteRequest);
            // A blank RSRID gets a fresh GUID as its group key, so such items never share a group;
            // ID itself keeps the blank value.
            GroupId = (!String.IsNullOrWhiteSpace(DataModel.RSRID)) ? DataModel.RSRID : Guid.NewGuid().ToString();

            // The newest status change, in local time, is the last-modified date; for example,
            // changes at 09:00 and 14:00 give 14:00. With no history, the local ReceivedDate is
            // used.
            LastModifiedData = DataModel.StatusChangeHistory?.OrderByDescending(h => h.StatusChangeDate)?.FirstOrDefault()?.StatusChangeDate.ToLocalTime() ?? ReceivedDate;
            _IsPackageDeserialized = false;
        }

        /// <summary>
        /// Asynchronously generates package data for use when this RSR is to be accepted. Also, deserializes package if not done already. 
        /// </summary>
        /// <returns>RSR package for this RSR</returns>
        public async Task<RemoteServiceRequestModel?> CreateRemoteServiceModel()
        {
            RemoteServiceRequestModel? result = null;

            // Awaits the same load that expansion uses, and returns at once if the package is
            // already loaded. The continuation stays on the captured context.
            bool isDeserialized = await DeserializePackageAsync().ConfigureAwait(true);

            if (isDeserialized)
            {
                // The loaded fields are passed as they stand, so a questionnaire or settings
                // missing from the package are passed as null.
                result = new RemoteServiceRequestModel(ID, Description, PatientMsg, Questionnaire, RightEarSettings, LeftEarSettings);
            }

            // Null means the detail was not returned or carried no package.
            return result;
        }

        internal void DeserializePackage()
        {
            if ( !_IsPackageDeserialized )
            {
                // IsLoadingPackage is raised before the background task starts. A continuation
                // scheduled on the calling thread's synchronization context clears it, so this
                // must be called from a thread that has one. The continuation runs whether the
                // load succeeds or faults.
                IsLoadingPackage = true;

                var task = Task.Run( async () => await DeserializePackageAsync().ConfigureAwait(false));
                task.ContinueWith((t) => { IsLoadingPackage = false; }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext() );
            }
        }

        internal async Task<bool> DeserializePackageAsync()
        {
            if (!_IsPackageDeserialized)
            {
                RemoteServiceRequestDataModel? obj = null;

                /// Get data from server
                obj = await _TimelineCloudServices.GetRSRDetail(ID).ConfigureAwait(true);  

                // A null detail leaves the flag false, so the next call tries the fetch again.
                if (obj != null)
                {
                    // The close reason and internal comments are copied whenever detail arrives,
                    // even when it has no package. Setting InternalComments also refreshes
                    // ShowOtherComments.
                    CloseReason = obj.CloseReason;
                    InternalComments = obj.InternalComments;

                    if (!string.IsNullOrWhiteSpace(obj.RSRPackage))
                    {
                        var data = _TimelineCloudServices.DeserializePackage(obj.RSRPackage);
                        if (data != null)
                        {
                            // An empty questionnaire or settings list leaves the current value in
                            // place. PatientMsg is always replaced when data is returned.
                            if (data.Questionnaire?.Any() == true)
                            {
                                Questionnaire = new ObservableCollection<IQuestionnaireModel>(data.Questionnaire);
                            }

                            if (data.Settings?.Any() == true)
                            {
                                // The first setting for each side is used, and a side with no
                                // setting gets null.
                                RightEarSettings = data.Settings.FirstOrDefault(setting => setting.Side == XPlatform.Common.EarSide.Right);
                                LeftEarSettings = data.Settings.FirstOrDefault(setting => setting.Side == XPlatform.Common.EarSide.Left);
                            }

                            PatientMsg = data.PatientMsg;
                        }

                        // The flag is set as soon as the package string is non-blank, even when
                        // deserialization returns null, so that package is not fetched again.
                        _IsPackageDeserialized = true;
                    }
                }
            }

            return _IsPackageDeserialized;
        }

        /// <summary>
        /// Identifier passed to the string manager for the Title lookup.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string RemoteRequest = "9468";
        }
    }
}
