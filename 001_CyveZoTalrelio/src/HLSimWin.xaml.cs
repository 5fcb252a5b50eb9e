/*
 * Runs a hearing-loss simulation dialog. It loads a list of sound assets from XML, plays the
 * selected one through HLSimPlayer either unchanged or shaped by one ear's hearing loss, and shows
 * that ear's audiogram and a live spectrum. Each ear's threshold and loudness-discomfort curves
 * come from the session audiogram. Missing discomfort levels are estimated from fixed tables. The
 * audiogram tab picks the ear: index 0 is right and any other index is left. That ear's curves are
 * handed to the player before playback. While playing, a 50 ms timer polls the player for its
 * position and spectrum and redraws the spectrum chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using CyveZo.Talrelio.ValueConverters;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.HLSimPlayer;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Counseling;
using CyveZo.Fuse.UI.CustomWindows;

namespace CyveZo.Talrelio
{
	public partial class HLSimWin : TalrelioDialogBase
	{
		/// <summary>
		/// Property names used by this window: State is the binding path on the player, and
		/// AirConduction is matched against the chart's PropertyChanged name.
		/// </summary>
		private static class PropertyNames
		{
			public const string State = "State";
			public const string AirConduction = "AirConduction";
		}

		/// <summary>
		/// String IDs registered with WinSession under "HLSimWin"; the lookups in
		/// cbSoundListSelectionChanged use these constant names as keys.
		/// </summary>
		private static class LocalStrings
		{
			public const string Audiogram          = "2240";
			public const string SoundFileSpectrum  = "2241";
			public const string Normal             = "2242";
			public const string Simulated          = "2243";
			public const string Right              = "2244";
			public const string Left               = "2245";
			public const string Frequency          = "2836";
			public const string Intensity          = "2837";
			public const string HearingLossSimulation = "1980";
			public const string DeviceError = "2921";

			public const string SoundDeviceErrorCap = "5078";

        }

		private class HLSimXml
		{
			public const string hlSimFile  = "HLSim.xml";
			public const string SoundAsset = "SoundAsset";
		}

		private ObservableCollection<SoundAsset> _SoundAssets;
		private SysCurve _LeftTHR;
		private SysCurve _LeftLDL;
		private SysCurve _RightTHR;
		private SysCurve _RightLDL;
		private HLSimPlayer _HLlSimPlayer;
		private System.Windows.Threading.DispatcherTimer _HLSimTimer;
		private SysCurve	_NormalCurve;
		private SysCurve	_SimulatedCurve;
		private SysCurve	_SpectrumBar;
		private UICurve		_NormalUICurve;
		private UICurve		_SimulatedUICurve;
		private UICurve		_SpectrumUIBar;
		private readonly IStringServiceManager _StringServiceManager = null;

		/// <summary>
		/// Each ear's curves are filled at this many audiogram frequencies, and the two LDL tables
		/// below are indexed in step with them, so both need at least this many entries.
		/// </summary>
		private const int MAX_THRESHOLD_COUNT         = 11;
		private const int AUDIOGRAM_POINT_MASKED      = 0;
		private const int AUDIOGRAM_MASKED_OFFSET     = 250;
		/// <summary>
		/// Base discomfort level per frequency index, used only when the session audiogram has no
		/// measured LDL at that frequency.
		/// </summary>
		private float[] normLDL = new float[]{100, 106, 102, 101, 100, 100, 100,  99,  97,  97,  97};
		/// <summary>
		/// How much the estimated discomfort level rises as the threshold rises toward 85, per
		/// frequency index.
		/// </summary>
		private float[] rangeLDL= new float[] { 15,  15,  15,  16,  18,  18,  18,  17,  16,  15,  15}; 

        public HLSimWin() : this(ConfigMan.Instance.StrServiceManager)
        {
        }
        /// <summary>
        /// The order of the steps matters: InitializeComponent creates the charts that the Init
        /// methods fill, and the strings are registered before any lookup can happen.
        /// </summary>
        public HLSimWin(IStringServiceManager strManager)
        {
            if (strManager == null)
            {
                throw new System.ArgumentNullException("strManager", "String Manager cannot be null");
            }

            _StringServiceManager = strManager;
            WinSession.Instance.AddStrings("HLSimWin", typeof(LocalStrings));
            this.InitializeComponent();
            this.InitAudiogramChart();
            this.InitSpectrumChart();
            this.InitPlayer();
            this.InitTimer();
        }

		public ObservableCollection<SoundAsset> SoundAssets
		{
			get { return this._SoundAssets; }
		}

		public HLSimPlayer Player
		{
			get { return this._HLlSimPlayer; }
		}

		/// <summary>
		/// Sounds are loaded into a new collection before the player is fetched from
		/// HLSimPlayer.Instance.
		/// </summary>
		private void InitPlayer()
		{
			this._SoundAssets = new ObservableCollection<SoundAsset>();
			this.LoadSounds();
			this._HLlSimPlayer = HLSimPlayer.Instance;	
		}

		/// <summary>
		/// The language folder is HLSimPath combined with the UI language, except for markets BR
		/// and PT, which use pt-BR. Assets from that folder are added first and those from the
		/// language-independent folder after them. A missing HLSim.xml in either folder is simply
		/// skipped, so the list can end up empty.
		/// </summary>
		private void LoadSounds()
		{
			string sMarket = ConfigMan.Instance.GetAppPreference("Market").Trim();
			string sLanguage = String.Empty;

			sLanguage = Path.Combine(ConfigMan.Instance.GetAppPreference("HLSimPath"), _StringServiceManager.Language);

			if (!String.IsNullOrEmpty(sMarket))
			{
				if (sMarket == "BR" || sMarket == "PT")
				{
					sLanguage = Path.Combine(ConfigMan.Instance.GetAppPreference("HLSimPath"), "pt-BR");
				}
			}

			string file = Path.Combine(sLanguage, HLSimXml.hlSimFile);
			if (File.Exists(file))
			{
				this.LoadHLSimFile(file, sLanguage);
			}

			string languageIndependentFolder = ConfigMan.Instance.GetAppPreference("HLSimLanguageIndependentPath");
			string fileLangIndependent = Path.Combine(languageIndependentFolder, HLSimXml.hlSimFile);
			if (File.Exists(fileLangIndependent))
			{
				this.LoadHLSimFile(fileLangIndependent, languageIndependentFolder);
			}

		}

		private void LoadHLSimFile(string fullPath, string path)
		{
			// Picks up SoundAsset elements at any depth, matching on the unqualified name. Each
			// asset records the folder it came from in SoundInfo.Path.
			foreach (XElement element in XDocument.Load(fullPath).DescendantNodes().OfType<XElement>().Where(n => n.Name == HLSimXml.SoundAsset))
			{
				SoundAsset soundAsset = new SoundAsset();
				soundAsset.Parse(element);
				soundAsset.SoundInfo.Path = path;
				this._SoundAssets.Add(soundAsset);
			}
		}

		private void InitTimer()
		{
			this._HLSimTimer = new System.Windows.Threading.DispatcherTimer();
			this._HLSimTimer.Tick += this.HLSimTimerTick;
			// 50 ms gives about 20 progress and spectrum updates per second while playing.
			this._HLSimTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
		}

		/// <summary>
		/// Both ears are filled here once, at construction; btnUnusedClick can refill the selected
		/// ear later.
		/// </summary>
		private void InitAudiogramChart()
		{
			this._LeftTHR = new SysCurve(HLSimPlayer.AudiogramFrequencies, CurveTypes.AirConduction);
			this._LeftLDL = new SysCurve(HLSimPlayer.AudiogramFrequencies, CurveTypes.LDL);
			this._RightTHR = new SysCurve(HLSimPlayer.AudiogramFrequencies, CurveTypes.AirConduction);
			this._RightLDL = new SysCurve(HLSimPlayer.AudiogramFrequencies, CurveTypes.LDL);

			this.GetThresholdAndLDL(EarSide.LEFT_EAR, this._LeftTHR, this._LeftLDL);
			this.GetThresholdAndLDL(EarSide.RIGHT_EAR, this._RightTHR, this._RightLDL);
		}

		private void AddAudiogramCurves(EarSide side, SysCurve acCurve, SysCurve uclCurve)
		{
			// The chart gets a copy of the threshold curve, so edits made on the chart reach the
			// field only through AudiogramChart_InputCurveChanged. The LDL curve is passed as is.
			SysCurve newSysCurve = new SysCurve();
			newSysCurve.CopyAll(acCurve);
			UICurve uiAcCurve = new UICurve(newSysCurve, side);
			uiAcCurve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(CurveTypes.AirConduction, InputLevels.Undefined, side);
			UICurve uiUclCurve = new UICurve(uclCurve, side);
			uiUclCurve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(CurveTypes.AirConduction, InputLevels.Undefined, side);
			this.audiogramChart.SetCurves(new UICurve[] { uiAcCurve, uiUclCurve });
		}

		/// <summary>
		/// The bar, normal and simulated curves are created once and reused; HLSimTimerTick only
		/// copies new pairs into them.
		/// </summary>
		private void InitSpectrumChart()
		{
			this._SpectrumBar = new SysCurve();
			this._SpectrumUIBar = new UICurve(this._SpectrumBar, EarSide.NO_EARS);
			this._SpectrumUIBar.DisplayAsBarChart = true;
			this._SpectrumUIBar.CurveStroke = new SolidColorBrush(System.Windows.Media.Colors.Lime);

			this._NormalCurve = new SysCurve(CurveTypes.ModelNormal);
			this._NormalUICurve = new UICurve(this._NormalCurve, EarSide.NO_EARS);
			this._NormalUICurve.CurveStrokeThickness = 2;

			this._SimulatedCurve = new SysCurve(CurveTypes.ModelSimulated);
			this._SimulatedUICurve = new UICurve(this._SimulatedCurve, EarSide.NO_EARS);
			this._SimulatedUICurve.CurveStrokeThickness = 1;

			this.spectrumChart.SetCurves(new UICurve[] { this._SpectrumUIBar, this._NormalUICurve, this._SimulatedUICurve });
		}

		/// <summary>
		/// Overwrites ac and ucl at each of the first MAX_THRESHOLD_COUNT player frequencies. The
		/// threshold is read from the session audiogram when it has any assigned air-conduction
		/// frequencies. Otherwise it falls back to AUDIOGRAM_POINT_MASKED (0).
		/// </summary>
		private void GetThresholdAndLDL(EarSide side, SysCurve ac, SysCurve ucl)
		{
			double acValue;
			double uclValue;
			Fuse.DomainSupport.Audiogram Audiogram = Session.Instance.Audiograms[side];

			for (int i = 0; i < MAX_THRESHOLD_COUNT; i++)
			{
				double freq = HLSimPlayer.AudiogramFrequencies[i];
				if ((Audiogram.AirConduction != null) && (Audiogram.AirConduction.AssignedFrequencies.Count() > 0))
				{
					if (Audiogram.AirConduction.Pairs.ContainsKey(freq))
					{
						acValue = Audiogram.AirConduction[freq];
					}
					else
					{
						acValue = Audiogram.AirConduction[freq];
					}
				}
				else
				{
					acValue = AUDIOGRAM_POINT_MASKED;
				}

				ac[freq] = acValue;

				// A measured LDL is used only when it is positive. A zero or negative value counts
				// as missing and is estimated instead.
				if (Audiogram.LoudnessDiscomfort[freq] > 0)
					ucl[freq] = Audiogram.LoudnessDiscomfort[freq];
				else
				{
					// Estimate rising with the square of threshold/85. Example at index 0: a
					// threshold of 85 gives 100 + 15·1 = 115; a threshold of 42.5 gives 100 +
					// 15·0.25 = 103.75, which rounds to 104; a threshold of 0 gives 100.
					uclValue = normLDL[i] + 1 * rangeLDL[i] * ((acValue / 85) * (acValue / 85));
					ucl[freq] = Math.Round(uclValue, 0);

				}


			}
		}

		/// <summary>
		/// Only the selected ear's curves are pushed. The other ear keeps whatever the player
		/// already holds.
		/// </summary>
		private void SetPlayerTHRAndLDL()
		{
			if (tabAudiogram.SelectedIndex == 0)
			{
				this._HLlSimPlayer.RightTHR = this._RightTHR;
				this._HLlSimPlayer.RightLDL = this._RightLDL;
			}
			else
			{
				this._HLlSimPlayer.LeftTHR = this._LeftTHR;
				this._HLlSimPlayer.LeftLDL = this._LeftLDL;
			}
		}

		/// <summary>
		/// The timer is stopped first so no tick reads the player after it stops.
		/// </summary>
		private void Stop()
		{
			this._HLSimTimer.Stop();
			this._HLlSimPlayer.Stop();
			progressBar.Value = 0;
		}

		/// <summary>
		/// Stop runs before the player is disposed because Stop calls into the player. The timer
		/// handler is detached, the sound assets are disposed and cleared, and ProgressHost is
		/// detached from ProgressBorder before it is disposed.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			this.Stop();
            if (this._HLlSimPlayer != null)
            {
                this._HLlSimPlayer.Dispose();
                this._HLlSimPlayer = null;
            }
			this._HLSimTimer.Tick -= this.HLSimTimerTick;
			this._HLSimTimer = null;
            this._LeftLDL = null;
            this._LeftTHR = null;
            this._RightLDL = null;
            this._RightTHR = null;
            this._NormalCurve = null;
            this._SimulatedCurve = null;
            this._NormalUICurve = null;
            this._SpectrumBar = null;
            this._SpectrumUIBar = null;
            this._SimulatedUICurve = null;
			foreach (SoundAsset item in _SoundAssets)
			{
				item.Dispose();
			}
			this._SoundAssets.Clear();
            this.ProgressBorder.Child = null;
            this.ProgressHost.Dispose();
			this.ProgressHost = null;
		}

		#region UI handlers

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			// Binds the play button image one-way to the player's State through the converter, so
			// the image follows play and pause changes.
			Binding b2 = new Binding(PropertyNames.State);
			b2.Mode = BindingMode.OneWay;
			b2.Source = this._HLlSimPlayer;
			b2.Converter = new HLSimPlayerStateConverter();
			imagePlay.SetBinding(Image.SourceProperty, b2);
			// Selecting index 0 raises cbSoundListSelectionChanged, which loads the first asset
			// into the player.
			cbSoundList.SelectedIndex = 0;
		}

		private void WindowUnloaded(object sender, RoutedEventArgs e)
		{
			if ((this._HLlSimPlayer.State == HLSimPlayer.States.Playing) || (this._HLlSimPlayer.State == HLSimPlayer.States.Paused))
			{
				this.Stop();
			}
		}
		/// <summary>
		/// On an ear switch, the new ear's curves go to the player and the audiogram is redrawn,
		/// red for right and blue for left. A simulated mode moves to the new ear, while Normal
		/// mode is left alone.
		/// </summary>
		private void TabAudiogramSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Brush brush = null;
			this.SetPlayerTHRAndLDL();
			if (this.tabAudiogram.SelectedIndex == 0)
			{
				this.AddAudiogramCurves(EarSide.RIGHT_EAR, this._RightTHR, this._RightLDL);
				this.audiogramChart.InputAudiogramEarside = EarSide.RIGHT_EAR;
				brush = new SolidColorBrush(System.Windows.Media.Colors.Red);

				if (this._HLlSimPlayer.Mode == HLSimPlayer.Modes.SimulatedLeft)
				{
					this._HLlSimPlayer.Mode = HLSimPlayer.Modes.SimulatedRight;
				}
			}
			else
			{
				this.AddAudiogramCurves(EarSide.LEFT_EAR, this._LeftTHR, this._LeftLDL);
				this.audiogramChart.InputAudiogramEarside = EarSide.LEFT_EAR;
				brush = new SolidColorBrush(System.Windows.Media.Colors.Blue);
				if (this._HLlSimPlayer.Mode == HLSimPlayer.Modes.SimulatedRight)
				{
					this._HLlSimPlayer.Mode = HLSimPlayer.Modes.SimulatedLeft;
				}
			}
			this.normalLine.Stroke = brush;
			this.simulatedLine.Stroke = brush;
			this._NormalUICurve.CurveStroke = brush;
			this._SimulatedUICurve.CurveStroke = brush;
			// Clears the spectrum chart; the next timer tick during playback puts the curves back.
			this.spectrumChart.SetCurves(new UICurve[0]);
		}
		private void AudiogramChart_InputCurveChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only air-conduction edits are copied back to the selected ear's threshold. The LDL
			// curve is not recomputed here.
			if (e.PropertyName == PropertyNames.AirConduction)
			{
				UICurve uiCurve = this.audiogramChart.GetUICurve(CurveTypes.AirConduction, InputLevels.Undefined);

                if (uiCurve != null)
                {
                    if (tabAudiogram.SelectedIndex == 0)
                    {
                        this._RightTHR.CopyValues(uiCurve.GetBaseSysCurve());
                    }
                    else
                    {
                        this._LeftTHR.CopyValues(uiCurve.GetBaseSysCurve());
                    }
                }
			}
		}

		/// <summary>
		/// Discards chart edits for the selected ear by re-reading the session audiogram, then
		/// redraws.
		/// </summary>
		private void btnUnusedClick(object sender, RoutedEventArgs e)
		{
			if (this.tabAudiogram.SelectedIndex == 0)
			{
				this.GetThresholdAndLDL(EarSide.RIGHT_EAR, this._RightTHR, this._RightLDL);
				this.AddAudiogramCurves(EarSide.RIGHT_EAR, this._RightTHR, this._RightLDL);
			}
			else
			{
				this.GetThresholdAndLDL(EarSide.LEFT_EAR, this._LeftTHR, this._LeftLDL);
				this.AddAudiogramCurves(EarSide.LEFT_EAR, this._LeftTHR, this._LeftLDL);
			}
		}

		private void HLSimTimerTick(object sender, EventArgs e)
		{
			this.progressBar.Value = this._HLlSimPlayer.Position;
			// Any state other than Playing ends polling. When the state is Ended the player is
			// stopped too, which puts it back in a state where btnPlayClick calls Play again.
			if (this._HLlSimPlayer.State != HLSimPlayer.States.Playing)
			{
				this._HLSimTimer.Stop();
				// When playback ends (the Ended state), the player is stopped as well as the
				// timer.
				if (this._HLlSimPlayer.State == HLSimPlayer.States.Ended)
				{
					this._HLlSimPlayer.Stop();
				}
				return;
			}
			SysCurve SoundFileSpectrumBar = new SysCurve();
			SysCurve SoundFileSpectrum = new SysCurve();

			// A zero result means no spectrum this tick, and the chart keeps its last drawing.
			if (this._HLlSimPlayer.GetSpectrum(SoundFileSpectrumBar, SoundFileSpectrum) == 0)
			{
				return;
			}

			SysCurve spectrumCurve;
			UICurve uiCurve;
			// Only the curve for the active radio button gets fresh pairs. The other curve keeps
			// its last values but is still redrawn below.
			if (rbNormal.IsChecked.Value)
			{
				spectrumCurve = this._NormalCurve;
				uiCurve = this._NormalUICurve;
				this.spectrumChart.Remove(CurveTypes.ModelNormal, InputLevels.Undefined);
			}
			else
			{
				spectrumCurve = this._SimulatedCurve;
				uiCurve = this._SimulatedUICurve;
				this.spectrumChart.Remove(CurveTypes.ModelSimulated, InputLevels.Undefined);
			}
			spectrumCurve.CopyPairs(SoundFileSpectrum);
			this._SpectrumBar.CopyPairs(SoundFileSpectrumBar);
			this.spectrumChart.Remove(CurveTypes.Undefined, InputLevels.Undefined);
			this.spectrumChart.SetCurves(new UICurve[] { this._SpectrumUIBar, this._NormalUICurve, this._SimulatedUICurve });
		}

		/// <summary>
		/// Toggles playback. While Playing it pauses, while Paused it resumes with ReStart, and in
		/// any other state it first pushes the current ear's curves and then starts from the
		/// beginning with Play.
		/// </summary>
		private void btnPlayClick(object sender, RoutedEventArgs e)
		{
			if (this._HLlSimPlayer.State == HLSimPlayer.States.Playing)
			{
				this._HLlSimPlayer.Pause();
				this._HLSimTimer.Stop();
			}
			else
			{
				if (this._HLlSimPlayer.State == HLSimPlayer.States.Paused)
				{
					this._HLlSimPlayer.ReStart();
					this._HLSimTimer.Start();
				}
				else
				{
					this.SetPlayerTHRAndLDL();
					this._HLlSimPlayer.Play();
					this._HLSimTimer.Start();
				}
			}
		}

		private void btnStopClick(object sender, RoutedEventArgs e)
		{
			this.Stop();
		}

		private void rbNormalClick(object sender, RoutedEventArgs e)
		{
			this._HLlSimPlayer.Mode = HLSimPlayer.Modes.Normal;
		}

		/// <summary>
		/// Tab index 0 means the right ear, matching the other handlers.
		/// </summary>
		private void rbSimulatedClick(object sender, RoutedEventArgs e)
		{
			if (this.tabAudiogram.SelectedIndex == 0)
			{
				this._HLlSimPlayer.Mode = HLSimPlayer.Modes.SimulatedRight;
			}
			else
			{
				this._HLlSimPlayer.Mode = HLSimPlayer.Modes.SimulatedLeft;
			}
		}

		private void cbSoundListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The asset path is logged before it is assigned to the player.
			SoundAsset soundAsset = (sender as ComboBox).SelectedItem as SoundAsset;
			CyveZo.Fuse.Support.Logger.LogData("Talrelio HLSim Sound Path:   " + soundAsset.SoundPath, false);
			try
			{
				// If the player rejects the file with DFuseException, a device error dialog is
				// shown. The progress bar is still reset from the player's Length afterwards.
				this._HLlSimPlayer.Filename = soundAsset.SoundPath;
			}
			catch(DFuseException)
			{
				CyveZo.Fuse.Common.ObjectName header = WinSession.Instance.Strings["HLSimWin"]["SoundDeviceErrorCap"];
				MessageBoxDialog.ShowGeneralMessage(WinSession.Instance.Strings["HLSimWin"]["DeviceError"], header, CyveZo.Fuse.Common.MessageBoxButtonOptions.OK, CyveZo.Fuse.Common.DialogImages.Error);
            }
			this.progressBar.Maximum = this._HLlSimPlayer.Length;
			this.progressBar.Value = 0;
		}
        #endregion

    }
}
