/*
 * Supplies one ear's audiogram chart with a host audiogram curve and an instrument audiogram
 * curve, plus their display dates, all read from the shared AudiogramChangeContext. The
 * constructor loads both curves unless the side is binaural, then records whether the session has
 * that side connected. UpdateHostCurves re-reads only the host side, for use after the context's
 * host selection changes.
 */
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.Patient.ViewModels
{
	public class AudiogramViewModel : BaseViewModel
	{
		public EarSide Side { get; }

		public IAudiogram HostAudiogram { get; private set; }
		public IAudiogram InstrumentAudiogram { get; private set; }

		public bool IsSideConnected { get => _IsSideConnected; set => SetProperty(ref _IsSideConnected, value); }
		public ObjectName HostAudiogramDate { get => _HostAudiogramDate; set => SetProperty(ref _HostAudiogramDate, value); }
		public ObjectName InstrumentAudiogramDate { get => _InstrumentAudiogramDate; set => SetProperty(ref _InstrumentAudiogramDate, value); }

		public ObservableCollection<ICurve> HostCurves { get => _HostCurves; set => SetProperty(ref _HostCurves, value); }
		public ObservableCollection<ICurve> InstrumentCurves { get => _InstrumentCurves; set => SetProperty(ref _InstrumentCurves, value); }

		public string FrequencyTitle { get => _FrequencyTitle; set => SetProperty(ref _FrequencyTitle, value); }
		public bool IsSideEnabled { get => _IsSideEnabled; set => SetProperty(ref _IsSideEnabled, value); }

		private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
		private readonly AudiogramChangeContext _AudiogramContext;

		private bool _IsSideConnected = true;
		private ObjectName _HostAudiogramDate;
		private ObjectName _InstrumentAudiogramDate;

		private ObservableCollection<ICurve> _HostCurves;
		private ObservableCollection<ICurve> _InstrumentCurves;
		private string _FrequencyTitle;
		private bool _IsSideEnabled;


		public AudiogramViewModel(IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionProperties, AudiogramChangeContext context, EarSide earSide) : base(stringService, null)
		{
			AddStrings(typeof(RunTimeStringIDs));

			_SessionHandler = sessionProperties;
			_AudiogramContext = context;

			Side = earSide;
			SetAudiogramCurves();
			// The connection flag is computed after the curves are loaded, and requires a non-null
			// session handler.
			IsSideConnected = _SessionHandler.GetConnectedSide().ContainsSide(Side);
		}

		public void UpdateHostCurves()
		{
			SetHostCurves();
		}

		private void SetAudiogramCurves()
		{
			// For a binaural side, no curves are loaded: HostCurves and InstrumentCurves stay null
			// and IsSideEnabled stays false.
			if (Side.IsBinaural()) return;
			InitializeCurves();
		}

		private void InitializeCurves()
		{
			var selectedAudiogram = _AudiogramContext.GetSelectedAudiogramForSide(Side);
			var instrumentAudiogram = _AudiogramContext.GetInstrumentAudiogramForSide(Side);

			// The side is enabled when either a selected audiogram or an instrument audiogram
			// exists.
			IsSideEnabled = (selectedAudiogram != null || instrumentAudiogram != null);

			if (IsSideEnabled)
			{
				SetHostCurves();
				SetInstrumentCurve();

			}
		}

		private void SetHostCurves()
		{
			var hostAudiograms = _AudiogramContext.GetHostAudiogramsForSide(Side);

			// A null or empty list leaves the previous HostAudiogram, curves and date untouched.
			if (hostAudiograms?.Count > 0)
			{
				var selectedSessionAudiogram = _AudiogramContext.GetSelectedAudiogramForSide(Side);

				// Prefers the host audiogram whose creation date matches the session's selection;
				// when none matches, or there is no selection for the side, the first one is used.
				HostAudiogram = hostAudiograms.FirstOrDefault(a => selectedSessionAudiogram != null && a.CreationDate == selectedSessionAudiogram.CreationDate) ?? hostAudiograms.First();

				HostCurves = SetCurves(HostAudiogram) ?? new ObservableCollection<ICurve>();

				DateTimeOffset creationDate = HostAudiogram.CreationDate;
				// The date is converted to a 32-bit seconds value and back. It is then shifted by
				// the audiogram's own UTC offset before DateTime is taken, unlike the instrument
				// date, which is formatted directly.
				var dateInSeconds = creationDate.ToUInt32();
				var dateTimeOffset = dateInSeconds.ToDateTimeOffset().Add(creationDate.Offset);

				HostAudiogramDate = new ObjectName(-1, dateTimeOffset.DateTime.ToString());
			}
		}

		private ObservableCollection<ICurve> SetCurves(IAudiogram audiogram)
		{
			var curves = new ObservableCollection<ICurve>();

			// Uses the in-situ air-conduction curve only when it is flagged, exists and has data;
			// otherwise it uses AirConduction. Either way, the collection holds exactly one curve.
			if (audiogram.UsingInSituCurves)
			{
				if (audiogram.GetInSituACCurve() != null && audiogram.GetInSituACCurve().HasData())
				{
					curves.Add(audiogram.GetInSituACCurve());
					return curves;
				}
			}

			curves.Add(audiogram.AirConduction);
			return curves;
		}

		private void SetInstrumentCurve()
		{
			var instrumentAudiogram = _AudiogramContext.GetInstrumentAudiogramForSide(Side);
			// Without an instrument audiogram, the previous instrument values stay as they were.
			if (instrumentAudiogram == null) { return; }

			InstrumentAudiogram = instrumentAudiogram;
			InstrumentCurves = SetCurves(InstrumentAudiogram);
			InstrumentAudiogramDate = new ObjectName(-1, InstrumentAudiogram.CreationDate.ToString());
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Registered in the constructor through AddStrings.
		/// </summary>
		internal static class RunTimeStringIDs
		{
			public const string FrequencyTitle = "2836";
			public const string DecibleTitle = "9893";
			public const string InstrumentAudiogram = "7697";
		}
	}
}
