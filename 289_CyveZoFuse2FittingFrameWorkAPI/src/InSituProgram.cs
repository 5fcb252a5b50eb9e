using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	/// <summary>
	/// This class servers as an interface between InSitu functionality and the Communication with the SPU program .
	/// </summary>
	internal class InSituProgram : IDisposable
	{				
		#region Private members

		private IDevicePrograms _DevicePrograms;
		
		#endregion

		#region Public properties
		
		/// <summary>
		/// Holds the ProgramWrapper 
		/// </summary>
		public IProgramWrapper ProgramWrapper
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Holds a pre-defined list of frequencies to run Max and Min ToneAmplitude on.
		/// </summary>
		public ReadOnlyCollection<int> DefaultFrequencies
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Holds a curve of Min Tone amplitudes for each Default Frequency
		/// </summary>
		public DomainCurve MinToneAmplitudeCurve
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Holds a curve of Max Tone amplitudes for each Default Frequency
		/// </summary>
		public DomainCurve MaxToneAmplitudeCurve
		{
			get;
			private set;
		}				 
		
		/// <summary>
		/// Side to run InSitu on (should be right or left, no binaural)
		/// </summary>
        public EarSide Side { get; }

        #endregion

        #region Public events
		public event EventHandler<EventArgs> ToneCompleted;
		public event EventHandler<EventArgs> TalkOverCompleted;
		#endregion

		#region Constructors
		private Task _ToneStartedTask = Task.CompletedTask;

		/// <summary>
		/// Constructs an instance of InSitu to communicate with a target SPU program  .
		/// </summary>
		/// <param name="devicePrograms">The device program interface supported by the device.</param>
		/// <param name="side">Side for which to use the SPU program (should be Right or Left)</param>
		/// <paramref name="isExtendedBandWidth"/>
		public InSituProgram(IDevicePrograms devicePrograms, EarSide side, bool isExtendedBandWidth)
		{
			if (devicePrograms == null || !side.IsMonaural())
			{
				// Binaural or unset sides are refused here, so Side is always Left or Right
				// afterwards.
				throw new ArgumentException("devicePrograms", "Invalid parameter for InSituCommunicationProgram");
			}

			_DevicePrograms = devicePrograms;
			Side = side;
			
			// Verify 'SPU' 'InSitu' can be found against the platform (Available on CI2.1)                                            
			ProgramWrapper = _DevicePrograms.CreateProgram(Side, ProgramWrapperType.InSituAudiometry);
            if (ProgramWrapper == null)
            {
                throw new System.ArgumentNullException("ProgramWrapper", "The InSitu Program can't be null");
            }
                        
			// Create default list of frequencies
			CreateDefaultFrequencyList(isExtendedBandWidth);

			// Based on the list of frequencies build our amplitude curves.
			BuildAmplitudeCurves();
		}
		#endregion

		private async Task<bool> IsToneDonePlaying()
        {
            // A device without the ToneDone command reports the tone as done, so the wait loops in
            // StartTone and StopTone end.
            bool? isToneDonePlaying = true;

            if (ProgramWrapper?.CommandExist("InSitu.ToneDone") == true)
            {
                var result = await ProgramWrapper.ExecuteCommandAsync("InSitu.ToneDone");
                isToneDonePlaying = result as bool?;
            }

            return isToneDonePlaying == true;
        }                

		#region Public CommunicationWithHearingModule methods

        /// <summary>
		/// Starts a defined tone pattern on the device at a given frequency and amplitude
		/// </summary>
		/// <param name="mode">The mode kind of tone to play</param>
		///<param name="frequency">The frequency to play the tone at</param>
		///<param name="amplitude">The amplitude to play the tone at </param>
		/// <param name="duration">Length of time, in milliseconds, to play the tone</param>
		public async Task StartTone(InSituToneMode mode, short frequency, double amplitude, int duration)
		{
			if (ProgramWrapper != null && ProgramWrapper.CommandExist("InSitu.StartTone"))
			{
				// The microphone is turned off before each tone so talk-over sound is not mixed
				// into the test signal.
				SetMicrophoneStatus(false);
				SetToneMode(mode);
				SetToneFrequency(frequency);
                SetToneAmplitude(amplitude);
                SetToneDuration(duration);
                
                // StartTone runs only after Synchronize has pushed the mode, frequency, amplitude
                // and duration to the device; the task is kept so StopTone can wait for it.
                _ToneStartedTask = _DevicePrograms.Synchronize().ContinueWith(async t =>
                {
                    await t;
                    return await ProgramWrapper.ExecuteCommandAsync("InSitu.StartTone");
                }).Unwrap();
                await _ToneStartedTask;

                bool toneFinishedPlaying;
                // Polls with no delay or time-out until the device reports the tone done;
                // ToneCompleted is raised only after that.
                do
				{
                    toneFinishedPlaying = await IsToneDonePlaying();
				} while (!toneFinishedPlaying);
				ToneCompleted?.Invoke(this, new EventArgs());
			}
		}

		public async Task StopTone()
		{
            if (ProgramWrapper?.CommandExist("InSitu.StopTone") == true)
            {
                // Waits for any pending start so a stop cannot reach the device before its start
                // command.
                await _ToneStartedTask.ConfigureAwait(true);

                await ProgramWrapper.ExecuteCommandAsync("InSitu.StopTone");

                bool toneFinishedPlaying;
                do
                {
                    toneFinishedPlaying = await IsToneDonePlaying();
                } while (!toneFinishedPlaying);
                ToneCompleted?.Invoke(this, new EventArgs());
            }
        }

		/// <summary>
		/// Start Talk Over Mode where the microphone is enabled so that the system is good to go to conduct a conversation at high gain
		/// </summary>
		/// <param name="micGain">The gain to apply to the microphone while conducting a conversation</param>
        public Task StartTalkOver(double micGain)
		{		  
		  	// Gain is set before the microphone is enabled, so both reach the device in the same
		  	// Synchronize.
		  	SetMicrophoneGain(micGain);
			SetMicrophoneStatus(true);

			return _DevicePrograms.Synchronize();
		}
		public async Task StopTalkOver()
		{
			SetMicrophoneStatus(false);
            await _DevicePrograms.Synchronize();
			TalkOverCompleted?.Invoke(this, new EventArgs());
		}
		#endregion

		#region Private CommunicationWithHearingModule methods

		private void CreateDefaultFrequencyList(bool isExtendedBandWidth)
		{
			var list = new List<int> { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
			if (isExtendedBandWidth)
			{
				// Extended bandwidth adds 8000 Hz, giving 10 frequencies instead of 9.
				list.Add(8000);
			}
			DefaultFrequencies = new ReadOnlyCollection<int>(list);
		}

		private void BuildAmplitudeCurves()
		{
			MaxToneAmplitudeCurve = new DomainCurve { CurveType = CurveType.MaximumToneAmplitude };
			MinToneAmplitudeCurve = new DomainCurve { CurveType = CurveType.MinimumToneAmplitude };
			foreach (int frequency in DefaultFrequencies)
			{
				// Safe narrowing, since every listed frequency fits in a short.
				short frequencyShort = (short)frequency;
				// Each limit read sets the tone frequency first, because the device reports its
				// min and max for the current frequency.
				double minAmp = GetMinToneAmplitudeForGivenFrequency(frequencyShort);
				double maxAmp = GetMaxToneAmplitudeForGivenFrequency(frequencyShort);
				MinToneAmplitudeCurve.CurvePoints.Add(new DomainPoint(frequencyShort, minAmp));
				MaxToneAmplitudeCurve.CurvePoints.Add(new DomainPoint(frequencyShort, maxAmp));
			}
		}
		
		private void SetToneMode(InSituToneMode mode)
		{
			if (ProgramWrapper?.PropertyExist("InSitu.ToneMode") == true)
			{
                var value = mode == InSituToneMode.PureTone ? "Pure tone" : "Warble tone";
                ProgramWrapper.GetProperty("InSitu.ToneMode").Set(value);
            }
		}
		
		private void SetToneFrequency(short frequency)
		{
            frequency = Math.Abs(frequency);     //let's bang ABS into this command to avoid errors for negative numbers.
            if (ProgramWrapper?.PropertyExist("InSitu.ToneFrequency") == true)
			{
                // Sent as a string because the property also accepts the value "All".
                ProgramWrapper.GetProperty("InSitu.ToneFrequency").Set(frequency.ToString()); //we should send this as a string because we allow the frequency to be set to "All"
            }
		}
		
		private void SetToneAmplitude(double amplitude)
		{
            amplitude = Math.Abs(amplitude);     //let's bang ABS into this command to avoid errors for amplitudes less than 0.
            if (ProgramWrapper != null &&
                ProgramWrapper.PropertyExist("InSitu.MaximumAmplitude") &&
                ProgramWrapper.PropertyExist("InSitu.MinimumAmplitude") &&
				ProgramWrapper.PropertyExist("InSitu.ToneAmplitude"))
			{
                var max = (int)ProgramWrapper.GetProperty("InSitu.MaximumAmplitude").Get();
				var min = (int)ProgramWrapper.GetProperty("InSitu.MinimumAmplitude").Get();

				// Bound the amplitude by the min and max.
				var boundedAmplitude = Math.Min(Math.Max((int)amplitude, min), max);
				ProgramWrapper.GetProperty("InSitu.ToneAmplitude").Set(boundedAmplitude);
			}
		}
		
		private void SetToneDuration(int duration)
		{
            duration = Math.Abs(duration);     //let's bang ABS into this command to avoid errors for durations less than 0.
            if (ProgramWrapper?.PropertyExist("InSitu.ToneDuration") == true)
			{
                ProgramWrapper.GetProperty("InSitu.ToneDuration").Set(duration);
            }
		}
		
		private void SetMicrophoneStatus(bool isEnabled)
		{
			if (ProgramWrapper?.PropertyExist("InSitu.MicrophoneEnable") == true)
			{
				ProgramWrapper.GetProperty("InSitu.MicrophoneEnable").Set(isEnabled);
			}
		}

        private void SetMicrophoneGain(double microphoneGain)
		{
            microphoneGain = Math.Abs(microphoneGain);     //let's bang ABS into this command to avoid errors with negative microphone gain.
            if (ProgramWrapper?.PropertyExist("InSitu.MicrophoneGain") == true)
			{
				ProgramWrapper.GetProperty("InSitu.MicrophoneGain").Set(microphoneGain);
			}
		}
		
		private double GetMinToneAmplitudeForGivenFrequency(short frequency)
		{
			double value = 0;
			SetToneFrequency(frequency);
			if (ProgramWrapper != null && ProgramWrapper.PropertyExist("InSitu.MinimumAmplitude"))
			{
				value = Convert.ToDouble(ProgramWrapper.GetProperty("InSitu.MinimumAmplitude").Get());
			}
			return value;
		}
		
		private double GetMaxToneAmplitudeForGivenFrequency(short frequency)
		{
			double value = 0;
			SetToneFrequency(frequency);
			if (ProgramWrapper != null && ProgramWrapper.PropertyExist("InSitu.MaximumAmplitude"))
			{
				value = Convert.ToDouble(ProgramWrapper.GetProperty("InSitu.MaximumAmplitude").Get());
			}
			return value;
		}
		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			if (ProgramWrapper != null)
			{
				// The in-situ program is removed from the device; afterwards ProgramWrapper is
				// null and the command checks in other methods skip their device calls.
				_DevicePrograms.DeleteProgram(ProgramWrapper, false);
				ProgramWrapper = null;
			}
			_DevicePrograms = null;
		}
		#endregion
	}
}
