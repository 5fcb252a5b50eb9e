/*
 * Builds a read-only history entry from one audit-history status change of either a remote service
 * request or a fine-tuning record. Each constructor copies the change date, status, group and
 * title. It also picks whose name to show: the modifying user's name when the status counts as
 * dispenser-initiated, otherwise the patient's name. ID stays null. The open and closed session
 * flags are read live from the wrapped record, so they follow that record's current state rather
 * than the historical one.
 */
using System;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;
using Prism.Mvvm;

namespace CyveZo.Fuse2.Patient.Models;

public class HistoryAuditViewModel : BindableBase, IExpanderViewOptimizationViewModel, IRemoteOptimizationServiceViewModel
{
    /// <summary>
    /// The request or fine-tuning item this entry belongs to; after construction, only its session
    /// flags are read.
    /// </summary>
    private IRemoteOptimizationServiceViewModel _DataModel;

    #region Constructors
    public HistoryAuditViewModel(RSRAuditHistory historyItem, RemoteServiceRequestViewModel rsr, string patientFirstName, string patientLastName)
    {
		if (historyItem is null)
		{
			throw new ArgumentNullException(nameof(historyItem), "HistoryItem cannot be null");
		}

		if (rsr is null)
        {
            throw new ArgumentNullException(nameof(rsr), "RemoteServiceRequestViewModel cannot be null");
        }

        _DataModel = rsr;
        ID = null; // this is a comparison-only object. not attached to a specific ID
        GroupId = rsr.GroupId;
        // The single status change date serves as both the received time and the last-modified
        // time, converted to local time.
        ReceivedDate = LastModifiedData = historyItem.StatusChangeDate.ToLocalTime();
        Status = historyItem.RSRStatus.ToROSStatus();
        // EvaluateChangedBy decides where the name comes from. For a status that is not
        // dispenser-initiated, the patient names passed in are used and the audit record's user
        // names are ignored.
        var dispenserInitiated = Status.EvaluateChangedBy() == Support.ChangedBy.Dispenser;
        var firstName = dispenserInitiated ? historyItem.ModifiedUserFirstName : patientFirstName;
        var lastName = dispenserInitiated ? historyItem.ModifiedUserLastName : patientLastName;
        ChangedBy = ROSDataItemViewModel.CombineFirstLastName(firstName, lastName);
        Title = rsr.Title;
    }

    public HistoryAuditViewModel(AuditHistory historyItem, RemoteFineTuningViewModel rft, string patientFirstName, string patientLastName)
    {
		if (historyItem is null)
		{
			throw new ArgumentNullException(nameof(historyItem), "HistoryItem cannot be null");
		}

		if (rft is null)
		{
			throw new ArgumentNullException(nameof(rft), "RemoteFineTuningViewModel cannot be null");
		}

		_DataModel = rft;
        ID = null; // this is a comparison-only object. not attached to a specific ID
        GroupId = rft.GroupId;
        ReceivedDate = LastModifiedData = historyItem.StatusChangeDate.ToLocalTime();
        Status = historyItem.RFTStatus.ToROSStatus();
        var dispenserInitiated = Status.EvaluateChangedBy() == Support.ChangedBy.Dispenser;
        var firstName = dispenserInitiated ? historyItem.ModifiedUserFirstName : patientFirstName;
        var lastName = dispenserInitiated ? historyItem.ModifiedUserLastName : patientLastName;
        ChangedBy = ROSDataItemViewModel.CombineFirstLastName(firstName, lastName);
        Title = rft.Title;
    }

    /// <summary>
    /// Takes values that are already resolved and uses statusChangeDate as given, with no
    /// local-time conversion; only ros is checked for null.
    /// </summary>
    private HistoryAuditViewModel(DateTimeOffset statusChangeDate, ROSStatus status, string groupId, string dispenserFirstName, string dispenserLastName,
        string patientFirstName, string patientLastName, ObjectName title, IRemoteOptimizationServiceViewModel ros)
    {
        if (ros is null)
        {
            throw new ArgumentNullException(nameof(ros), "IRemoteOptimizationServiceViewModel cannot be null");
        }

        _DataModel = ros;
        ID = null; // this is a comparison-only object. not attached to a specific ID
        GroupId = groupId;
        ReceivedDate = LastModifiedData = statusChangeDate;
        Status = status;
        var dispenserInitiated = Status.EvaluateChangedBy() == Support.ChangedBy.Dispenser;
        var firstName = dispenserInitiated ? dispenserFirstName : patientFirstName;
        var lastName = dispenserInitiated ? dispenserLastName : patientLastName;
        ChangedBy = ROSDataItemViewModel.CombineFirstLastName(firstName, lastName);
        Title = title;
    }
    #endregion

    #region Properties
    public string ID { get; }

    public string ChangedBy { get; private set; }

    public string GroupId { get; private set; }

    public bool IsClosedSession => _DataModel.IsClosedSession;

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

	/// <summary>
	/// Entries never expand, so IsExpanded is a plain stored flag that raises no notification.
	/// </summary>
	public bool CanExpand => false;

	public bool IsExpanded { get; set; }

	public ROSDataItemViewModel Parent { get; set; }

	public DateTimeOffset ReceivedDate { get; private set; }
    public ObjectName Title { get; private set; }
    public ROSStatus Status { get; private set; }
    public bool IsOpenSession => _DataModel.IsOpenSession;
    /// <summary>
    /// A history entry has only one status, so its initial status is that same value.
    /// </summary>
    public ROSStatus InitialStatus => Status;
    public bool IsSelected
    {
        get => _IsSelected;

        set
        {
            // Selecting also selects the parent. Unlike FineTuningViewModel, deselecting collapses
            // nothing, and the notification comes from SetProperty.
            SetProperty(ref _IsSelected, value);
            if (_IsSelected && Parent is not null)
            {
                Parent.IsSelected = true;
            }
        }
    }

    public bool IsUnread
    {
        // Always reads false and ignores writes.
        get => false;
        set { }
    }

    public DateTimeOffset LastModifiedData { get; private set; }
    #endregion

    #region Fields
    private bool _IsVisible = true;
    private bool _IsSelected;

    #endregion
}
