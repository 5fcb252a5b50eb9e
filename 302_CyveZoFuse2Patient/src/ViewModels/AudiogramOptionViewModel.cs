/*
 * Backs one ear's host-audiogram selector. It fills a combo box from the side's audiogram history,
 * which it fetches through the session handler. It then picks the entry matching the shared
 * context's selected audiogram. Every later selection change is reported back to the context
 * through RaiseHostAudiogramChanged, so the context is the point of exchange with other views.
 * InitializeOptions can be called again to rebuild the list.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.Patient.ViewModels
{
	public class AudiogramOptionViewModel : BindableBase
	{
		public EarSide Side { get; }

		public AudiogramViewModel AudiogramChartViewModel { get; }

		public bool IsEnabled { get => _IsEnabled; private set => SetProperty(ref _IsEnabled, value); }

		public ObservableCollection<AudiogramComboboxItemViewModel> HostComboboxItems { get => _HostComboboxItems; set { SetProperty(ref _HostComboboxItems, value); } }
		/// <summary>
		/// SetProperty returns true only when the value actually changes. Re-selecting the current
		/// item therefore raises nothing in the context.
		/// </summary>
		public AudiogramComboboxItemViewModel SelectedComboboxItem { get => _SelectedComboboxItem; set { if (SetProperty(ref _SelectedComboboxItem, value)) OnSelectedComboboxItemChanged(); } }
		public bool IsSingleHostAudiogram { get => _IsSingleHostAudiogram; set => SetProperty(ref _IsSingleHostAudiogram, value); }


		public AudiogramChangeContext AudiogramContext { get => _AudiogramContext; set => SetProperty(ref _AudiogramContext, value); }
		public bool IsHostAudiogramAvailable { get => _IsHostAudiogramAvailable; private set => SetProperty(ref _IsHostAudiogramAvailable, value); }

		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private bool _IsEnabled;
		private ObservableCollection<AudiogramComboboxItemViewModel> _HostComboboxItems;
		private AudiogramComboboxItemViewModel _SelectedComboboxItem;
		private bool _IsSingleHostAudiogram;
		private AudiogramChangeContext _AudiogramContext;
		private bool _IsHostAudiogramAvailable;

		public AudiogramOptionViewModel(
			EarSide side,
			IFittingAPISessionPropertiesHandler sessionHandler,
			AudiogramChangeContext audiogramContext,
			AudiogramViewModel audiogramChartViewModel,
			bool isEnabled = true)
		{
			Side = side;
			_SessionHandler = sessionHandler;
			AudiogramContext = audiogramContext;
			IsEnabled = isEnabled;
			AudiogramChartViewModel = audiogramChartViewModel;

			_AudiogramContext = audiogramContext;

			HostComboboxItems = new ObservableCollection<AudiogramComboboxItemViewModel>();
			InitializeOptions();
		}

		public void UpdateIsEnabled(bool isEnabled)
		{
			IsEnabled = isEnabled;
		}

		public void InitializeOptions()
		{
			InitializeHostComboboxItems();
		}

		private void InitializeHostComboboxItems()
		{
			// Clears first so that repeated InitializeOptions calls rebuild the list rather than
			// append to it.
			HostComboboxItems.Clear();
			var audiogramHistoryList = Side.GetAudiogramHistory(_SessionHandler);
			// On an empty or null history, IsSingleHostAudiogram, IsHostAudiogramAvailable and
			// SelectedComboboxItem keep their previous values.
			if (audiogramHistoryList == null || audiogramHistoryList.Count == 0) { return; }

			audiogramHistoryList?.ForEach(audiogram =>
			{
				// Null history entries are skipped, so the counts below include only real
				// audiograms.
				if (audiogram != null)
				{
					var item = new AudiogramComboboxItemViewModel(audiogram);
					HostComboboxItems.Add(item);
				}
			});

			// Example: a history of three entries, one of them null, gives Count 2, so single is
			// false and available is true.
			IsSingleHostAudiogram = HostComboboxItems.Count == 1;
			IsHostAudiogramAvailable = HostComboboxItems.Count > 0;
			// Assigning here fires OnSelectedComboboxItemChanged whenever the value differs, so
			// the context is notified even during construction.
			SelectedComboboxItem = GetSelectedComboboxItem();
		}

		private AudiogramComboboxItemViewModel GetSelectedComboboxItem()
		{
			var selectedAudiogram = AudiogramContext?.GetSelectedAudiogramForSide(Side);
			if (selectedAudiogram == null) { return null; }

			// DateTimeOffset.Compare compares UTC instants, so the same moment recorded with
			// different offsets still matches.
			var selectedItem = HostComboboxItems.FirstOrDefault(item => DateTimeOffset.Compare(item.Audiogram.CreationDate, selectedAudiogram.CreationDate) == 0);
			if (selectedItem != null) { return selectedItem; }

			// The curve comparison is the fallback when no creation date matches. After that comes
			// the first item, and the result is null only when the list is empty.
			return HostComboboxItems.FirstOrDefault(item => item.Audiogram.AreCurvesEqual(selectedAudiogram as Audiogram, true)) ?? HostComboboxItems.FirstOrDefault();
		}

		private void OnSelectedComboboxItemChanged()
		{
			// Clearing the selection passes a null audiogram to the context.
			AudiogramContext?.RaiseHostAudiogramChanged(SelectedComboboxItem?.Audiogram);
		}
	}
}
