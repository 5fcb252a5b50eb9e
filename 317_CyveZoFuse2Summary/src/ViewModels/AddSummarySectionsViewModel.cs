/*
 * Backs a dialog for adding report sections back to the summary report. The dialog context is a
 * list whose first item is the summary report view model, and the handler re-reads that item
 * whenever any property of this view model changes. The add command is enabled only while at least
 * one removed section is selected. It adds the selected sections through the report view model and
 * then closes the dialog, while cancel only closes it.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class AddSummarySectionsViewModel : BaseViewModel
{
	//string IDs
	internal static class RunTimeStringIDs
	{
		public const string CANCEL = "2190";
		public const string ADD_ITEMS = "9011";
	}

	private SummaryReportViewModel _SummaryReportViewModel;
	public SummaryReportViewModel SummaryReportViewModel
	{
		get => _SummaryReportViewModel;
		set => SetProperty(ref _SummaryReportViewModel, value);
	}

	public AddSummarySectionsViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService) : base(stringService, cyvezoDialogService)
	{
		AddStrings(typeof(RunTimeStringIDs));
		PropertyChanged += DialogContext_PropertyChanged;
		AddReportSectionsCmd = new AutoCanExecuteCommandWrapper(new DelegateCommand(() => AddReportSectionsCmdEx().Await(), AddReportSectionsCmdCanEx));
		CancelCmd = new DelegateCommand(() => CancelCmdEx().Await());
	}

	public ICommand AddReportSectionsCmd { get; private set; }
	public ICommand CancelCmd { get; private set; }

	private Task AddReportSectionsCmdEx()
	{
		SummaryReportViewModel.AddSelectedSectionsToReport();
		return RaiseRequestClose(null);
	}

	/// <summary>
	/// Returns false while no report view model is set or its removed-section list is null, so the
	/// add button stays disabled until the dialog context has been read.
	/// </summary>
	private bool AddReportSectionsCmdCanEx()
	{
		if (SummaryReportViewModel?.RemovedReportSections != null)
		{
			if (SummaryReportViewModel.RemovedReportSections.Any(section => section.IsSelected))
			{
				return true;
			}
		}

		return false;
	}

	private Task CancelCmdEx()
	{
		return RaiseRequestClose(null);
	}

	private void DialogContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// This throws unless the dialog context is a non-empty List<object>. A first item of any
		// other type leaves SummaryReportViewModel null.
		var collection = (List<object>)DialogContext;
		SummaryReportViewModel = collection[0] as SummaryReportViewModel;
	}

	private void DiscardCommands()
	{
		(AddReportSectionsCmd as AutoCanExecuteCommandWrapper)?.Dispose();
	}

	public override void Dispose()
	{
		PropertyChanged -= DialogContext_PropertyChanged;
		DiscardCommands();
		base.Dispose();
		GC.SuppressFinalize(this);
	}
}
