/*
 * Exposes an in-situ tone test for one ear through a program object created by the framework
 * controller: tone frequency, amplitude, mode and duration, microphone gain and enable, and start,
 * stop and done commands. Each setting is a named property on the program. Every accessor first
 * checks that the program exists and has the property; otherwise a read returns a default and a
 * write does nothing. Supported frequencies come from a fixed map of nine frequencies to string
 * IDs, and per-frequency amplitude limits are read once in the constructor. Dispose deletes the
 * program, after which reads give defaults and writes are ignored.
 */
using System;
using System.Linq;
using CyveZo.Fuse.Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.InSitu
{
    public class InSituMeasurement : IInSituCommunication, IDisposable
    {
        private const double MinMicGain = 0.0;
        private const double MaxMicGain = 1.0;
        private const double MinToneDuration = 48;
        private const double MaxToneDuration = 50000;
        private const double DefaultToneFrequency = 1000;

        private IRatatoskProgram _InSituProgram;
        /// <summary>
        /// Maps each supported frequency to the text written to and read from the ToneFrequency
        /// property; its keys are the only frequencies the setter accepts.
        /// </summary>
        private Dictionary<double, string> _ToneFrequencyIDs;
        private ReadOnlyCollection<double> _AvailableFrequencies;
        /// <summary>
        /// Per-frequency amplitude limits filled in the constructor; they stay empty when the
        /// program or either limit property is missing.
        /// </summary>
        private SysCurve _MinToneAmplitude;
        private SysCurve _MaxToneAmplitude;

        public InSituMeasurement(IFrameWorkController frameworkController, EarSide side)
        {
            if (frameworkController == null)
            {
                throw new ArgumentNullException("You must provide an IFrameWorkController instance.");
            }

            // Every member below tolerates a null program here.
            _InSituProgram = frameworkController.CreateInsituProgram(side);

            _ToneFrequencyIDs = new Dictionary<double, string>();
            _ToneFrequencyIDs.Add(250, "250");
            _ToneFrequencyIDs.Add(500, "500");
            _ToneFrequencyIDs.Add(750, "750");
            _ToneFrequencyIDs.Add(1000, "1000");
            _ToneFrequencyIDs.Add(1500, "1500");
            _ToneFrequencyIDs.Add(2000, "2000");
            _ToneFrequencyIDs.Add(3000, "3000");
            _ToneFrequencyIDs.Add(4000, "4000");
            _ToneFrequencyIDs.Add(6000, "6000");

            _AvailableFrequencies = new ReadOnlyCollection<double>(_ToneFrequencyIDs.Keys.ToList());

            _MinToneAmplitude = new SysCurve();
            _MaxToneAmplitude = new SysCurve();

            // Limits are read per frequency: the ToneFrequency setter selects each frequency on
            // the program before its maximum and minimum are read. As a result, the program is
            // left set to the last frequency enumerated.
            if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MaximumAmplitude") && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MinimumAmplitude"))
            {
                foreach (var frequency in _ToneFrequencyIDs.Keys)
                {
                    ToneFrequency = frequency;

                    _MaxToneAmplitude.Pairs.Add(frequency, new SysCurvePoint(frequency, (int)_InSituProgram.GetPropertyObject("InSitu.MaximumAmplitude").Get()));
                    _MinToneAmplitude.Pairs.Add(frequency, new SysCurvePoint(frequency, (int)_InSituProgram.GetPropertyObject("InSitu.MinimumAmplitude").Get()));
                }
            }
        }

        public ReadOnlyCollection<double> AvailableFrequencies
        {
            get
            {
                return _AvailableFrequencies;
            }
        }

        public double ToneAmplitude
        {
            get
            {
                var amplitude = 0.0;

                // Reads 0 when the program or property is missing.
                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneAmplitude"))
                {
                    amplitude = (int)_InSituProgram.GetPropertyObject("InSitu.ToneAmplitude").Get();
                }

                return amplitude;
            }
            set
            {
                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MaximumAmplitude") && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MinimumAmplitude") && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneAmplitude"))
                {
                    var maxAmplitude = (int)_InSituProgram.GetPropertyObject("InSitu.MaximumAmplitude").Get();
                    var minAmplitude = (int)_InSituProgram.GetPropertyObject("InSitu.MinimumAmplitude").Get();
                    // Truncated to int, then clamped to the limits the program reports at its
                    // current frequency. For example, 97.8 with limits 10 and 90 becomes 97 and
                    // then 90. Nothing is written unless all three properties exist.
                    var clamped = Math.Min(Math.Max((int)value, minAmplitude), maxAmplitude);

                    _InSituProgram.GetPropertyObject("InSitu.ToneAmplitude").Set(clamped);
                }
            }
        }

        public SysCurve MinToneAmplitude
        {
            get
            {
                return _MinToneAmplitude;
            }
        }

        public SysCurve MaxToneAmplitude
        {
            get
            {
                return _MaxToneAmplitude;
            }
        }

        public double ToneFrequency
        {
            get
            {
                // Falls back to 1000 when the property is missing or its text matches no ID.
                var freq = DefaultToneFrequency;

                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneFrequency"))
                {
                    var readFreq = _InSituProgram.GetPropertyObject("InSitu.ToneFrequency").Get();
                    var frequencyText = readFreq.ToString();

                    var kvp = _ToneFrequencyIDs.FirstOrDefault(tf => tf.Value == frequencyText);

                    // A default KeyValuePair has key 0 and a null value, which no map entry has,
                    // so it means no match was found.
                    if (!kvp.Equals(default(KeyValuePair<double, string>)))
                    {
                        freq = kvp.Key;
                    }
                }

                return freq;
            }
            set
            {
                double clamped = value;

                // Checked before the program, so an unsupported frequency throws even when the
                // program is missing or deleted.
                if (!_ToneFrequencyIDs.ContainsKey(value))
                {
                    throw new ArgumentException("Not supported frequency, Please call IsToneFrequecyAvailable to validate the freqouency before setting it");
                }

                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneFrequency"))
                {
                    _InSituProgram.GetPropertyObject("InSitu.ToneFrequency").Set(_ToneFrequencyIDs[clamped]);
                }
            }
        }

        public InSituToneMode ToneMode
        {
            get
            {
                var mode = InSituToneMode.PureTone;

                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneMode"))
                {
                    // Only the exact warble text maps to WarbleTone; any other value reads as
                    // PureTone.
                    if (_InSituProgram.GetPropertyObject("InSitu.ToneMode").Get().ToString() == "Warble tone")
                    {
                        mode = InSituToneMode.WarbleTone;
                    }
                }

                return mode;
            }
            set
            {
                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneMode"))
                {
                    _InSituProgram.GetPropertyObject("InSitu.ToneMode").Set(value == InSituToneMode.PureTone ? "Pure tone" : "Warble tone");
                }
            }
        }

        public double ToneDuration
        {
            get
            {
                // Defaults to the minimum duration when unavailable.
                var duration = MinToneDuration;

                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneDuration"))
                {
                    duration = (int)_InSituProgram.GetPropertyObject("InSitu.ToneDuration").Get();
                }

                return duration;
            }
            set
            {
                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.ToneDuration"))
                {
                    // Clamped to 48..50000 and truncated; for example, 20 becomes 48 and 60000.7
                    // becomes 50000.
                    var clamped = (int)Math.Min(Math.Max(value, MinToneDuration), MaxToneDuration);

                    _InSituProgram.GetPropertyObject("InSitu.ToneDuration").Set(clamped);
                }
            }
        }

        public double MicGain
        {
            get
            {
                // Defaults to full gain, 1.0, when unavailable.
                var gain = MaxMicGain;

                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MicrophoneGain"))
                {
                    gain = (double)_InSituProgram.GetPropertyObject("InSitu.MicrophoneGain").Get();
                }

                return gain;
            }
            set
            {
                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MicrophoneGain"))
                {
                    // Clamped to 0..1. Unlike the tone setters, the microphone setters synchronize
                    // the program immediately.
                    var clamped = Math.Min(Math.Max(value, MinMicGain), MaxMicGain);

                    _InSituProgram.GetPropertyObject("InSitu.MicrophoneGain").Set(clamped);
                    _InSituProgram.Synchronize();
                }
            }
        }

        public bool MicEnable
        {
            get
            {
                var enable = false;

                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MicrophoneEnable"))
                {
                    enable = (bool)_InSituProgram.GetPropertyObject("InSitu.MicrophoneEnable").Get();
                }
                return enable;
            }
            set
            {
                if (_InSituProgram != null && _InSituProgram.DoesPropertyExistOnProgram("InSitu.MicrophoneEnable"))
                {
                    _InSituProgram.GetPropertyObject("InSitu.MicrophoneEnable").Set(value);
                    _InSituProgram.Synchronize();
                }
            }
        }

        public void StartProgram()
        {
            if (_InSituProgram != null)
            {
                _InSituProgram.Start();
            }
        }

        public void StartTone()
        {
            if (_InSituProgram != null && _InSituProgram.DoesCommandExistOnProgram("InSitu.StartTone"))
            {
                // The tone setters never synchronize, so the program is synchronized here just
                // before the start command.
                _InSituProgram.SynchronizeWithoutTimer();
                _InSituProgram.ExecuteCommand("InSitu.StartTone", new object[0] { });
            }
        }

        public void StopTone()
        {
            if (_InSituProgram != null && _InSituProgram.DoesCommandExistOnProgram("InSitu.StopTone"))
            {
                _InSituProgram.ExecuteCommand("InSitu.StopTone", new object[0] { });
            }
        }

        public bool IsToneDonePlaying()
        {
            // Reports done when the program or command is missing, so a wait on this returns at
            // once.
            var isDone = true;

            if (_InSituProgram != null && _InSituProgram.DoesCommandExistOnProgram("InSitu.ToneDone"))
            {
                isDone = (bool)_InSituProgram.ExecuteCommand("InSitu.ToneDone", new object[0] { });
            }

            return isDone;
        }

        public bool IsToneFrequecyAvailable(double frequency)
        {
            // Exact key match on the double: 1000 is available, 1000.5 is not.
            return _ToneFrequencyIDs.ContainsKey(frequency);
        }

        public void Dispose()
        {
            // The field is cleared, so a second call does nothing.
            if (_InSituProgram != null)
            {
                _InSituProgram.Delete();
                _InSituProgram = null;
            }
        }
    }
}
