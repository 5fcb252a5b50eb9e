/*
 * Builds and updates one ear's save progress list. The list holds a header naming the right or
 * left instrument, a database row that is always present, and instrument and cloud rows only when
 * their flags are set. Side must be set before CreateProgressContent, since it picks the header.
 * UpdateProgress depends on the rows stored in fields by that call. It sets a row's thumbnail to
 * the given state and switches its title between in-progress and completed wording.
 */
using System;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
	public class SaveSideProgressViewModel : BaseViewModel, ISaveSideProgressViewModel
	{
		/// <summary>
		/// These rows are kept so UpdateProgress can change them later. If a flag is absent on a
		/// later create, that field keeps its earlier row or stays null.
		/// </summary>
		private IBindableContentControlViewModel<ILayoutViewModel> _DatabaseSaveProgress;
		private IBindableContentControlViewModel<ILayoutViewModel> _InstrumentSaveProgress;
		private IBindableContentControlViewModel<ILayoutViewModel> _CloudSaveProgress;
		private IStatemachinePresentationFactory _PresentationFactory;
		private IObjectItemsViewModel _UserInteractionContent;

		public EarSide Side
		{
			get;
			set;
		}

		public SaveSideProgressViewModel(IStringServiceManager stringService, IStatemachinePresentationFactory presentationFactory)
			:base(stringService,null)
		{
			_PresentationFactory = presentationFactory;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Hands the RuntimeStrings type to the base class before any GetString lookups on its
			// keys.
			AddStrings(typeof(RuntimeStrings));
		}
		public IObjectItemsViewModel CreateProgressContent(SaveProgressTypes saveProgressType)
		{
			// Each call creates a new list and replaces the previous list reference.
			_UserInteractionContent = _PresentationFactory.CreateObjectItemsViewModel();
			_UserInteractionContent.Spacing = MaterialAllSizes.Size6;
			// Any side other than Right, including Both or None, gets the left header.
			var header = GetString(Side == EarSide.Right ? RuntimeStrings.RightInstrument : RuntimeStrings.LeftInstrument);
			// The header uses Information layout and Waiting state. The progress rows below
			// default to Footnote layout and Waiting state.
			_UserInteractionContent.AddContent(CreateSaveProgress(header, ProgressStates.Waiting, LayoutTypes.Information));
			_DatabaseSaveProgress = CreateSaveProgress(GetString(RuntimeStrings.SaveToDatabase));
			_UserInteractionContent.AddContent(_DatabaseSaveProgress);
			// The type is tested as flags. For example, a value with both Instrument and Cloud set
			// yields database, instrument and cloud rows, in that order.
			if (saveProgressType.HasFlag(SaveProgressTypes.Instrument))
			{
				_InstrumentSaveProgress = CreateSaveProgress(GetString(RuntimeStrings.SaveToInstrument));
				_UserInteractionContent.AddContent(_InstrumentSaveProgress);
			}

			if (saveProgressType.HasFlag(SaveProgressTypes.Cloud))
			{
				_CloudSaveProgress = CreateSaveProgress(GetString(RuntimeStrings.UploadToCloud));
				_UserInteractionContent.AddContent(_CloudSaveProgress);
			}
			return _UserInteractionContent;
		}

		public void UpdateProgress(SaveProgressTypes progress, ProgressStates progressState)
		{
			IBindableContentControlViewModel<ILayoutViewModel> contentControlViewModel = null;
			string progressKey = null;
			// The switch matches exact values, so a combined flags value falls to default and
			// throws, unless it equals one of the three named values.
			switch (progress)
			{
				case SaveProgressTypes.Database:
					contentControlViewModel = _DatabaseSaveProgress;
					// Only Good switches to the completed wording. Any other state, including
					// errors, keeps the pending wording and shows that state's thumbnail.
					progressKey =  progressState == ProgressStates.Good ? RuntimeStrings.SavedToDatabase : RuntimeStrings.SaveToDatabase;
					break;
				case SaveProgressTypes.Instrument:                    
					contentControlViewModel = _InstrumentSaveProgress;
					progressKey = progressState == ProgressStates.Good ? RuntimeStrings.SavedToInstrument : RuntimeStrings.SaveToInstrument;
					break;
				case SaveProgressTypes.Cloud:
					contentControlViewModel = _CloudSaveProgress;
					progressKey = progressState == ProgressStates.Good ? RuntimeStrings.UploadedToCloud : RuntimeStrings.UploadToCloud;
					break;
				default:
					throw new InvalidOperationException($"The given progress is not supported by this method");
			}

			// A row that was never created, or has no content, is skipped without error.
			if (contentControlViewModel?.Content != null)
			{
				contentControlViewModel.Content.Thumbnail.Content = progressState;
				contentControlViewModel.Content.Title.Text = GetString(progressKey);
			}
		}

		private IBindableContentControlViewModel<ILayoutViewModel> CreateSaveProgress(ObjectName title, ProgressStates progressState = ProgressStates.Waiting, LayoutTypes layoutTypes = LayoutTypes.Footnote)
		{
			var layoutViewModel = _PresentationFactory.CreateLayoutViewModel(layoutTypes);
			layoutViewModel.Title.Text = title;
			layoutViewModel.Thumbnail.Content = progressState;
			return _PresentationFactory.CreateBindableContentControlViewModel(layoutViewModel, false);
		}
		private static class RuntimeStrings
		{
			public const string RightInstrument = "7560";
			public const string LeftInstrument = "7561";
			public const string SaveToDatabase = "7641";
			public const string SavedToDatabase = "8354";
			public const string SaveToInstrument = "7642";
			public const string UploadToCloud = "9817";
			public const string UploadedToCloud = "9818";
			public const string SavedToInstrument = "8355";
		}

	}
}
