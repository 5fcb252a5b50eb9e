using System;
using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.MessageService.Support;

namespace CyveZo.Fuse2.FSNotify.Support;

/// <summary>
/// Which messages the list shows: all, or the patient messages of the chosen clinician and patient.
/// </summary>
public enum TypeFilter
{
	All,
	Patient
}

public enum StateFilter
{
	All
}

/// <summary>
/// The list's filters and its paging: of the messages handed to it in order (newest first), the
/// first 25 a page that match show.
/// </summary>
public class FilterStatus
{
	private const int PAGE_SIZE = 25;
	private int _Left;

	public TypeFilter Type { get; set; }

	public StateFilter State { get; set; }

	public Name Dispenser { get; set; }

	public Name Patient { get; set; }

	public string PatientFilter { get; set; }

	/// <summary>
	/// The name of the clinicians' list entry that stands for all of them.
	/// </summary>
	public string AllDispensers { get; set; }

	public void Initialize()
	{
		Type = TypeFilter.All;
		State = StateFilter.All;
		Dispenser = null;
		Patient = null;
		PatientFilter = null;
	}

	public void PrepareToFilter(int currentPage)
	{
		_Left = PAGE_SIZE * currentPage;
	}

	public bool IsFilteredMessage(Message message)
	{
		if (message == null || message.CurrentMessageState == MessageVisualState.Hidden || _Left <= 0 || !Matches(message))
			return false;
		_Left--;
		return true;
	}

	private bool Matches(Message m)
	{
		if (Type != TypeFilter.Patient)
			return true;
		if (m.NotificationType != MessageType.RSRNotification)
			return false;
		if (Dispenser != null && Dispenser.FullName != AllDispensers
			&& (Dispenser.FirstName != m.HCPFirstName || Dispenser.LastName != m.HCPLastName))
			return false;
		// The patients' list names a patient whose name another patient shares "Last, id".
		if (Patient != null && (Patient.FirstName != (m.PatientFirstName ?? string.Empty)
			|| (Patient.LastName != (m.PatientLastName ?? string.Empty) && Patient.LastName != $"{m.PatientLastName ?? string.Empty}, {m.JALLERIXPatientId}")))
			return false;
		return string.IsNullOrEmpty(PatientFilter)
			|| $"{m.PatientFirstName} {m.PatientLastName}".IndexOf(PatientFilter.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
	}
}
