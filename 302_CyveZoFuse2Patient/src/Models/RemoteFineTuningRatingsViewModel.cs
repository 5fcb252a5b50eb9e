/*
 * Wraps a fine-tuning ratings record as a patient timeline item. Rating, comparison, status and
 * read state are derived from the wrapped model each time they are read. The constructor fixes the
 * title, the date taken from the audit history, the author name and the group key, and then builds
 * the status text. Selection and expansion are tied to the parent item: expanding selects the item
 * and marks it read, selecting also selects the parent, and deselecting collapses it. Marking the
 * item read writes to the model, tells the cloud service and asks the parent to refresh its unread
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.Models
{
    public class RemoteFineTuningRatingsViewModel : BindableBase, IExpanderViewOptimizationViewModel, IRemoteOptimizationServiceViewModel
    {
        private readonly ITimelineCloudServices _TimelineCloudServices;
        private bool _IsExpanded;
        private bool _IsVisible;
        private bool _IsSelected;

        /// <summary>
        /// Returns every member of the given enum except those whose value is zero, in the order
        /// Enum.GetValues yields them. The enum must be int-based, because each boxed value is
        /// unboxed to int for the test.
        /// </summary>
        public static List<object> GetValidEnumValues(Type enumType)
        {
            var enumValues = new List<object>();

            foreach (var value in Enum.GetValues(enumType))
            {
                if ((int) value != 0)
                {
                    enumValues.Add(value);
                }
            }
            return enumValues;
        }

        public RemoteFineTuningRatingsModel DataModel
        {
            get;
            private set;
        }
        public bool CanExpand { get { return true; } }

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

        public string ID { get { return DataModel?.RFTID; } }
        public ROSStatus InitialStatus
        {
            get
            {
                return ROSStatus.Ratings;
            }
        }

        /// <summary>
        /// Cancelled and Rated are the only statuses counted as closed. Every other status counts
        /// as open through IsOpenSession.
        /// </summary>
        public bool IsClosedSession { get { return RatingsStatus == RFTRatingsStatus.Cancelled || RatingsStatus == RFTRatingsStatus.Rated; } }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // Only a real change goes further. Expanding selects the item, which also selects
                // the parent, and marks it read. Collapsing leaves selection alone.
                if (SetProperty(ref _IsExpanded, value))
                {
                    if (_IsExpanded)
                    {
                        IsSelected = true;
                        IsUnread = false;
                    }
                }
            }
        }
        public bool IsOpenSession
        {
            get { return !IsClosedSession; }
        }
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;

                    // Deselecting always collapses the item. Selecting pushes selection up to the
                    // parent but does not expand the item.
                    if (!IsSelected)
                    {
                        IsExpanded = false;
                    }
                    else
                    {
                        if (Parent != null)
                            Parent.IsSelected = true;
                    }

                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }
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
        public DateTimeOffset LastModifiedData
        {
            get;
            private set;
        }

        public ROSDataItemViewModel Parent
        {
            get;
            set;
        }

        public DateTimeOffset ReceivedDate
        {
            get { return LastModifiedData; }
        }
        public ROSStatus Status
        {
            get { return RatingsStatus.ToROSStatus(); }
        }

        public ObjectName Title
        {
            get;
            protected set;
        }
        /// <summary>
        /// Read straight from the model, so RatingsStatus, Status and the session flags follow the
        /// model's current value but raise no change notifications.
        /// </summary>
        public RFTRatingsStatus RatingsStatus { get { return DataModel.Status; } }
        public FeedbackRating Ratings
        {
            get
            {
                // A stored value with no matching FeedbackRating member maps to NotApplicable
                // rather than an undefined enum value. RatingsComparison below applies the same
                // rule to the fitting comparison.
                int value = (int)DataModel.Value;

                if (!Enum.IsDefined(typeof(FeedbackRating), value))
                {
                    return FeedbackRating.NotApplicable;
                }

                return (FeedbackRating)value;
            }
        }

        public FeedbackRatingsComparison RatingsComparison
        {
            get
            {
                int comparisons = (int)DataModel.FittingComparison;

                if (!Enum.IsDefined(typeof(FeedbackRatingsComparison), comparisons))
                {
                    return FeedbackRatingsComparison.NotApplicable;
                }

                return (FeedbackRatingsComparison)comparisons;
            }
        }

        public ObjectName StatusDescrition
        {
            get;
            private set;
        }

        public bool IsUnread
        {
            // Any visibility other than Read counts as unread.
            get { return DataModel.Visibility != VisibilityStatus.Read; }
            set
            {
                // Only the change from unread to read acts; setting true, or setting false on an
                // item already read, changes nothing. The model is updated before the cloud
                // service call, and the parent recomputes its own unread flag last.
                if (IsUnread && !value)
                {
                    DataModel.Visibility = VisibilityStatus.Read;

                    _TimelineCloudServices.ChangeItemReadStatus(this);

                    RaisePropertyChanged(nameof(IsUnread));
                    Parent?.UpdateIsUnreadStatus();
                }
            }
        }

        public RemoteFineTuningRatingsViewModel(IStringServiceManager stringManager, RemoteFineTuningRatingsModel ratingsModel, ITimelineCloudServices timelineCloudServices, string patientFirstName, string patientLastName) 
        {
            _IsVisible = true;
            DataModel = ratingsModel;
            _TimelineCloudServices = timelineCloudServices;

            Title = stringManager?.GetString(RunTimeStringIDs.Feedback);
            // Takes the first audit entry whose status equals the current status, not the newest
            // entry, and shows its modified time in local time. With no history or no match, the
            // date is default(DateTimeOffset).
            LastModifiedData = (DataModel?.RFTRatingAuditHistory?.FirstOrDefault(historyItem => historyItem.Status == RatingsStatus))?.ModifiedDate.ToLocalTime() ?? default(DateTimeOffset);
            ChangedBy = ROSDataItemViewModel.CombineFirstLastName(patientFirstName, patientLastName);
            // A blank RFTID gets a fresh GUID, so such items never share a group with another
            // item.
            GroupId = String.IsNullOrWhiteSpace(DataModel.RFTID) ? Guid.NewGuid().ToString() : DataModel.RFTID;

            // With a null string manager, Title is null and StatusDescrition is left unset.
            UpdateStrings(stringManager);
        }

        private void UpdateStrings(IStringServiceManager stringManager)
        {
            if (stringManager != null)
            {
                // The text combines the FeedbackStatus string with the description of
                // InitialStatus, which is always Ratings, so the result is the same for every
                // status.
                var first = stringManager.GetString(RunTimeStringIDs.FeedbackStatus);
                var second = stringManager.Description(InitialStatus);
                StatusDescrition = stringManager.GetString(first, second);
            }
        }

        /// <summary>
        /// Identifiers passed to the string manager's GetString lookups.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Feedback = "10061";
            public const string FeedbackStatus = "10060";
        }

    }
}
