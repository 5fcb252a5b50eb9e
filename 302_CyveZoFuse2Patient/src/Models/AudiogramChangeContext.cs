/*
 * Holds the audiogram choices for each ear while an audiogram change is in progress: the chosen
 * option, the selected audiogram, the selected host audiogram, the instrument audiogram and the
 * list of host audiograms, each keyed by EarSide. Callers store values through the Set methods and
 * read them back through the Get methods. When an ear has no entry, the Get methods return a
 * fallback instead of throwing. The three events fire only when a caller invokes the matching
 * Raise method, and no setter raises them, so callers must raise the event after storing the
 * value.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using CyveZo.Fuse2.Patient.Models.AudiogramChange;

namespace CyveZo.Fuse2.Patient.Models
{
    public class AudiogramChangeContext : BindableBase
    {
        /// <summary>
        /// A missing entry reads as AudiogramOptionType.Host through GetSelectedOptionForSide.
        /// </summary>
        public Dictionary<EarSide, AudiogramOptionType> SelectedOption { get; private set; } = new();

        public Dictionary<EarSide, IAudiogram> SelectedAudiogram { get; private set; } = new();
        /// <summary>
        /// Unlike the other dictionaries, this one has a public setter, so a caller can replace the
        /// whole dictionary; the Set and Get methods then work on the new instance.
        /// </summary>
        public Dictionary<EarSide, IAudiogram> SelectedHostAudiogram { get; set; } = new();
        public Dictionary<EarSide, IAudiogram> InstrumentAudiogram { get; private set; } = new();
        public Dictionary<EarSide, List<IAudiogram>> HostAudiograms { get; private set; } = new();
        public event EventHandler<AudiogramOptionEventArgs> AudiogramOptionChanged;
        public event EventHandler<HostAudiogramEventArgs> HostAudiogramChanged;
        public event EventHandler<EventArgs> NoahAudiogramChanged;

        /// <summary>
        /// Clear does not reset this value, so it carries over between uses.
        /// </summary>
        public AudiogramRecalculateOption RecalculateType { get; set; }

        /// <summary>
        /// Empties every dictionary but leaves RecalculateType and all event subscriptions as they
        /// were.
        /// </summary>
        public void Clear()
        {
            SelectedOption.Clear();
            SelectedAudiogram.Clear();
            SelectedHostAudiogram.Clear();
            InstrumentAudiogram.Clear();
            HostAudiograms.Clear();
        }

        public AudiogramOptionType GetSelectedOptionForSide(EarSide side)
        {
            if (SelectedOption.ContainsKey(side))
            {
                return SelectedOption[side];
            }

            // Host is the default both for an ear that was never set and after Clear.
            return AudiogramOptionType.Host;
        }
        
        public IAudiogram? GetSelectedAudiogramForSide(EarSide side)
        {
            if (SelectedAudiogram.ContainsKey(side))
            {
                return SelectedAudiogram[side];
            }

            return null;
        }
       
        public IAudiogram? GetInstrumentAudiogramForSide(EarSide side)
        {
            if (InstrumentAudiogram.ContainsKey(side))
            {
                return InstrumentAudiogram[side];
            }

            return null;
        }
        
        public List<IAudiogram> GetHostAudiogramsForSide(EarSide side)
        {
            if (HostAudiograms.ContainsKey(side))
            {
                return HostAudiograms[side];
            }

            // The fallback list is created new on each call and is not stored, so items added to
            // it are lost; call SetHostAudiograms to keep a list.
            return new List<IAudiogram>();
        }
        
        public IAudiogram? GetSelectedHostAudiogramForSide(EarSide side)
        {
            if (SelectedHostAudiogram.ContainsKey(side))
            {
                return SelectedHostAudiogram[side];
            }

            return null;
        }

        public void SetSelectedAudiogram(IAudiogram? audiogram)
        {
            if (audiogram is null)
            {
                return;
            }

            // The entry is keyed by the audiogram's own Side. Binaural sides are accepted here,
            // unlike in SetSelectedHostAudiogram and SetSelectedOptionForSide.
            if (SelectedAudiogram.ContainsKey(audiogram.Side))
            {
                SelectedAudiogram[audiogram.Side] = audiogram;
            }
            else
            {
                SelectedAudiogram.TryAdd(audiogram.Side, audiogram);
            }
        }
        
        public void SetSelectedHostAudiogram(IAudiogram? audiogram)
        {
            // Binaural audiograms are dropped, so this dictionary only ever holds single-ear
            // entries.
            if (audiogram is null || audiogram.Side.IsBinaural())
            {
                return;
            }

            if (SelectedHostAudiogram.ContainsKey(audiogram.Side))
            {
                SelectedHostAudiogram[audiogram.Side] = audiogram;
            }
            else
            {
                SelectedHostAudiogram.TryAdd(audiogram.Side, audiogram);
            }
        }

        public void SetSelectedOptionForSide(EarSide side, AudiogramOptionType option)
        {
            // Binaural sides are ignored, so the stored options stay per single ear.
            if (side.IsBinaural() || SelectedOption is null)
            {
                return;
            }

            if (SelectedOption.ContainsKey(side))
            {
                SelectedOption[side] = option;
            }
            else
            {
                SelectedOption.TryAdd(side, option);
            }
        }
        
        public void SetInstrumentAudiogram(IAudiogram audiogram)
        {
            if (audiogram is null)
            {
                return;
            }

            if (InstrumentAudiogram.ContainsKey(audiogram.Side))
            {
                InstrumentAudiogram[audiogram.Side] = audiogram;
            }
            else
            {
                InstrumentAudiogram.TryAdd(audiogram.Side, audiogram);
            }
        }
        
        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// up in GetHostAudiogramsForSide.
        /// </summary>
        public void SetHostAudiograms(EarSide side, List<IAudiogram> audiograms)
        {
            if (audiograms is null)
            {
                return;
            }

            if (HostAudiograms.ContainsKey(side))
            {
                HostAudiograms[side] = audiograms;
            }
            else
            {
                HostAudiograms.TryAdd(side, audiograms);
            }
        }

        public void RaiseAudiogramOptionChanged(EarSide side, AudiogramOptionType optionType)
        {
            AudiogramOptionChanged?.Invoke(this, new AudiogramOptionEventArgs(side, optionType));
        }
        
        public void RaiseHostAudiogramChanged(IAudiogram audiogram)
        {
            // Uses the same filter as SetSelectedHostAudiogram: a null or binaural audiogram
            // raises nothing.
            if (audiogram is null || audiogram.Side.IsBinaural())
            {
                return;
            }
            
            HostAudiogramChanged?.Invoke(this, new HostAudiogramEventArgs(audiogram));
        }
        
        public void RaiseNoahAudiogramChanged()
        {
            NoahAudiogramChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
