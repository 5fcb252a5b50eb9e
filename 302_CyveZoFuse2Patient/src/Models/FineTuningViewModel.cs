/*
 * Presents a remote fine-tuning record as a selectable, expandable list item. Most properties read
 * or write straight through to the wrapped RemoteFineTuningDataModel, and setters raise change
 * notifications for the bound view. Selection and expansion are linked: expanding an item selects
 * it, deselecting it collapses it, and selecting it also selects its Parent. IsClosedSession,
 * IsOpenSession, IsReadyToSend and Status are all derived from RFTStatus.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Patient.Models;

public class FineTuningViewModel : BindableBase, IExpanderViewOptimizationViewModel, IRemoteOptimizationServiceViewModel
{
    #region Constructors

    protected FineTuningViewModel(RemoteFineTuningDataModel rft)
    {
        DataModel = rft;
        if (DataModel is not null)
        {
            ID = DataModel.RFTID;
            ChangedBy = ROSDataItemViewModel.CombineFirstLastName(DataModel.DispenserFirstName, DataModel.DispenserLastName);
            // A blank RSRID gets a fresh GUID, so each such record forms its own group instead of
            // sharing one.
            GroupId = !string.IsNullOrWhiteSpace(DataModel.RSRID) ? DataModel.RSRID : Guid.NewGuid().ToString();

            // Takes the latest status change and converts it to local time. A null or empty
            // history leaves lastDate null, and LastModifiedData then falls back to ReceivedDate.
            var lastDate = DataModel.StatusChangeHistory?
                .OrderByDescending(h => h.StatusChangeDate)
                .FirstOrDefault()
                ?.StatusChangeDate.ToLocalTime();
            LastModifiedData = lastDate.HasValue ? lastDate.Value : ReceivedDate;
        }
    }
    #endregion

    #region Properties

    public string ID { get; }

    public RemoteFineTuningDataModel DataModel { get; private set; }
    public string Description
    {
        // Reads as null while the status is SavedInCloud, although the setter still writes to the
        // data model.
        get => IsReadyToSend ? null : DataModel.Description;

        set
        {
            DataModel.Description = value;
            RaisePropertyChanged(nameof(Description));
        }
    }
    public string Notes
    {
        get => DataModel.SessionNotes;

        set
        {
            DataModel.SessionNotes = value;
            RaisePropertyChanged(nameof(Notes));
        }
    }
    public RFTStatus RFTStatus
    {
        get => DataModel.RFTStatus;

        set
        {
            // The old flag values are captured before the write, so only flags that actually flip
            // are announced. For example, SavedInCloud to DeletedByDispenser raises both
            // IsClosedSession and IsOpenSession, while SavedInCloud to DownloadedByApp raises
            // neither.
            var wasClosedSession = IsClosedSession;
            var wasOpenSession = IsOpenSession;
            DataModel.RFTStatus = value;
            RaisePropertyChanged(nameof(RFTStatus));
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(IsReadyToSend));

            if (IsClosedSession != wasClosedSession)
            {
                RaisePropertyChanged(nameof(IsClosedSession));
            }

            if (IsOpenSession != wasOpenSession)
            {
                RaisePropertyChanged(nameof(IsOpenSession));
            }
        }
    }
    public RemotePackageDataTypeRFT RFTType => DataModel.RFTType;
    public string GroupId { get; private set; }
    public DateTimeOffset ReceivedDate => DataModel.ReceivedDate.ToLocalTime();
    public virtual bool CanExpand => true;
    public bool IsExpanded
    {
        get => _IsExpanded;

        set
        {
            SetProperty(ref _IsExpanded, value);
            // Expanding forces selection; the equality guard in the IsSelected setter stops this
            // from looping back.
            if (_IsExpanded)
            {
                IsSelected = true;
            }
        }
    }

	public bool IsSelected
	{
		get => _IsSelected;

		set
		{
			if (_IsSelected != value)
			{
				_IsSelected = value;
				// Deselecting collapses the item, and selecting pushes the selection up to the
				// parent. Deselecting never clears the parent's selection.
				if (!IsSelected)
				{
					IsExpanded = false;
				}
				else
				{
					if (Parent is not null)
					{
						Parent.IsSelected = true;
					}
				}
				RaisePropertyChanged(nameof(IsSelected));
			}
		}
	}
    public bool IsClosedSession => RFTStatus == RFTStatus.DeletedByDispenser;
    public bool IsOpenSession => !IsClosedSession && (RFTStatus == RFTStatus.SavedInCloud || RFTStatus == RFTStatus.DownloadedByApp || RFTStatus == RFTStatus.OpenArchived);

    public ROSDataItemViewModel? Parent { get; set; }
    public bool IsVisible
    {
        get => _IsVisible;

        set
        {
            if (_IsVisible != value)
            {
                _IsVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }
    }

    public string ChangedBy { get; private set; }
    public ObjectName? Title { get; protected set; }
    public ROSStatus Status => RFTStatus.ToROSStatus();
    public bool IsReadyToSend => RFTStatus == RFTStatus.SavedInCloud;

    public ROSStatus InitialStatus => RFTStatus.SavedInCloud.ToROSStatus();
    public DateTimeOffset LastModifiedData { get; private set; }

    public bool IsUnread
    {
        // Always reads false and ignores writes.
        get => false;
        set {  }
    }

    public bool IsCurrent
    {
        get
        {
            var lastFittedID = DataModel.LastFittedID;
            // True when every non-null hearing instrument has the record's LastFittedID; also true
            // when the instrument list is empty.
            return !DataModel.HearingInstruments.Any(hi => hi is not null && hi.LastFittedID != lastFittedID);
        }
    }
    #endregion

    #region Fields
    private bool _IsExpanded;
    private bool _IsVisible = true;
    private bool _IsSelected;

    #endregion
}
