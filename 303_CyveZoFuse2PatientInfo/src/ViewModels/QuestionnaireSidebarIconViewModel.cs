#region Namespaces

using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

#endregion // Namespaces

namespace CyveZo.Fuse2.PatientInfo.ViewModels;

/// <summary>
/// ViewModel handling the display and interaction of a Questionnaire from the remote service for the icon in the Fuse2 sidebar.
/// </summary>
public class QuestionnaireSidebarIconViewModel : QuestionnaireCommandViewModel
{
	#region ctor

	/// <summary>
	/// Initializes a new instance of the <see cref="QuestionnaireSidebarIconViewModel" /> class.
	/// </summary>
	public QuestionnaireSidebarIconViewModel()
		: this(null, null, null, null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="QuestionnaireSidebarIconViewModel"/> class.
	/// </summary>
	/// <param name="cyvezoDialogService">The <see cref="ICyveZoDialogService"/> to help display the Questionnaire modal.</param>
	/// <param name="eventAggregator">The <see cref="IEventAggregator"/> to subscribe to new remote service requests.</param>
	/// <param name="sessionProperties">The <see cref="IFittingAPISessionPropertiesHandler"/> to get the patient from.</param>
	/// <param name="stringService">The <see cref="IStringServiceManager" /> to support multi-languages.</param>
	public QuestionnaireSidebarIconViewModel(ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IFittingAPISessionPropertiesHandler sessionProperties, IStringServiceManager stringService)
		: base(cyvezoDialogService, eventAggregator, sessionProperties, stringService)
	{
	}

	#endregion // ctor
}
