/*
 * Runs a guided in-situ threshold search. Tone Heard, Missed and Skipped commands update
 * Heard/Missed counts kept per frequency and level, then move the parent's current frequency and
 * level. A heard tone lowers the level and a missed one raises it, in 5 or 10 dB steps kept within
 * the parent's decibel options. A level is recorded on the parent when it is heard twice with a
 * miss 5 dB below it, or when the range limit is reached; the next point is then chosen from a
 * lazily built frequency order. That order has a breaking index that links the trailing low
 * frequencies back to its first entry. RemoveGuidedModeFrequencyOrderEntry works on the backing
 * field directly, so the order must already have been built through the property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CyveZo.Fuse2.InSitu.Models;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    public class GuidedModeViewModel
    {
        #region Constants

        /// <summary>
        /// Number of Heard responses at one frequency and level needed before MarkDecibelLevel
        /// looks for a miss 5 dB lower and records a threshold.
        /// </summary>
        private const int GUIDED_MODE_HEARD_TRIGGER = 2;
        /// <summary>
        /// Largest allowed gap, in dB, between the levels of a fallback-key frequency and its
        /// predecessor; a larger gap sends the next tone to the in-between frequency.
        /// </summary>
        private const double MAX_DECIBEL_THRESHHOLD = 20;

        #endregion

        #region Private Variables

        private List<Hertz> _GuidedModeFrequencyOrder;
        /// <summary>
        /// Index whose predecessor is taken to be the first entry, and whose entry is the
        /// predecessor of index 0; every change to the order resets it to _BreakingIndexMAX, so
        /// here the two are always equal.
        /// </summary>
        private int _BreakingIndex;
        private int _BreakingIndexMAX;

        /// <summary>
        /// Heard and Missed counts per frequency and level, kept across commands until
        /// RemoveGuidedModeEntries drops them; they choose the step size and drive the threshold
        /// test.
        /// </summary>
        private readonly Dictionary<GuidedModeKey, GuidedModeResults> _GuidedModeResultsDictionary;
        private Dictionary<Hertz, Hertz> _GuidedModeFrequencyFallbackDictionary;

        private readonly InSituSideViewModel _Parent;

        #endregion

        #region Properties

        internal List<Hertz> GuidedModeFrequencyOrder
        {
            get
            {
                if (_GuidedModeFrequencyOrder == null)
                {
                    _GuidedModeFrequencyOrder = [ Hertz.F1000Hz, Hertz.F2000Hz, Hertz.F4000Hz, Hertz.F6000Hz, Hertz.F500Hz ];
                    // Index 3 starts as the breaking index; adding 250 Hz raises it to 4, so in
                    // the six-entry order 500 Hz (index 4) gets 1000 Hz as its predecessor, and
                    // 1000 Hz gets 500 Hz.
                    _BreakingIndexMAX = 3;

                    if (!_Parent.IsCustomInSitu())
                    {
                        _GuidedModeFrequencyOrder.Add(Hertz.F250Hz);
                        _BreakingIndexMAX++;
                    }

                    _BreakingIndex = _BreakingIndexMAX;
                }
                return _GuidedModeFrequencyOrder;
            }
        }

        private Dictionary<Hertz, Hertz> GuidedModeFrequencyFallbackDictionary
        {
            get
            {
                // Maps a frequency to the in-between frequency tested when levels jump too much;
                // GetNextFrequencyInOrder uses the reverse lookup to continue from 750 Hz as if
                // from 1000 Hz.
                _GuidedModeFrequencyFallbackDictionary ??= new Dictionary<Hertz, Hertz>
                                                           {
                                                               {Hertz.F1000Hz, Hertz.F750Hz},
                                                               {Hertz.F2000Hz, Hertz.F1500Hz},
                                                               {Hertz.F4000Hz, Hertz.F3000Hz},
                                                           };
                return _GuidedModeFrequencyFallbackDictionary;
            }
        }

        #endregion
        
        #region Constructor and Init methods

        public GuidedModeViewModel(InSituSideViewModel parent)
        {
            _Parent = parent;
            _GuidedModeResultsDictionary = new Dictionary<GuidedModeKey, GuidedModeResults>();
        }

        #endregion

        #region Methods - Public

        public void SetExtendedBandwidthMode(bool isExtendedBandWidthSupported, List<Hertz> extendedBandwidthFrequences)
        {
            if (extendedBandwidthFrequences != null && extendedBandwidthFrequences.Any())
            {
                // Count runs the Remove predicate once per given frequency, so removedCount is how
                // many were actually present in the order, and the breaking index drops by that
                // many.
                var removedCount = extendedBandwidthFrequences.Count(f => GuidedModeFrequencyOrder.Remove(f));
                _BreakingIndexMAX -= removedCount;
                _BreakingIndex = _BreakingIndexMAX;

                if (isExtendedBandWidthSupported)
                {
                    
                    // Finds the end of the ascending run: the first index whose numeric value is
                    // below the entry before it, or the list end. With
                    // [1000,2000,4000,6000,500,250] this gives 4, so inserting 8000 Hz puts it
                    // after 6000 Hz and the breaking index moves from 4 to 5, still at 500 Hz.
                    var insertionIndex = 1;
                    for (; insertionIndex < GuidedModeFrequencyOrder.Count; insertionIndex++)
                    {
                        if ((short)GuidedModeFrequencyOrder[insertionIndex] < (short)GuidedModeFrequencyOrder[insertionIndex - 1]) break;
                    }
                    GuidedModeFrequencyOrder.InsertRange(insertionIndex, extendedBandwidthFrequences);
                    _BreakingIndexMAX += extendedBandwidthFrequences.Count;
                    _BreakingIndex = _BreakingIndexMAX;
                }
            }
        }

        public void RemoveGuidedModeEntries(Hertz? frequency = null)
        {
            // With a frequency, drops the counts for every level at that frequency; without one,
            // clears all counts.
            if ( frequency != null)
            {
                // Keys are collected into a list first because the dictionary cannot be changed
                // while it is being enumerated.
                List<GuidedModeKey> keysToRemove = _GuidedModeResultsDictionary?.Where(pair => pair.Key.Frequency == frequency)
                                                                               .Select(pair => pair.Key).ToList();
                keysToRemove.ForEach(key => _GuidedModeResultsDictionary.Remove(key));
            } else {
                _GuidedModeResultsDictionary.Clear();
            }
        }

        public void RemoveGuidedModeFrequencyOrderEntry(CyveZo.Fuse2.InSitu.Models.Hertz freq)
        {
            // Lowers the breaking index by one after the removal.
            _GuidedModeFrequencyOrder.Remove(freq);
            _BreakingIndexMAX -= 1;
            _BreakingIndex = _BreakingIndexMAX;
        }

        #endregion

        #region Methods - Private

       /// <summary>
       /// Retrieves the next valid GuidedModeInSituPoint.
       /// This involves:
       /// 1) determining valid Hertz cycling constraints (see GetNextFrequencyInOrder)
       /// 2) validating the Decibel level (see MarkDecibleLevel)
       /// </summary>
       private InSituPoint NextGuidedModeInSituPoint(Hertz currentFrequency)
       {
           Hertz? priorFrequency = null;
           var priorDecibels = 0.0;
           var nextFrequency = default(Hertz);
           var nextDecibels = 0.0;

           // check if we are between an odd Hertz boundary and switch if a greater than +/-20 db condition exists
           if (GuidedModeFrequencyFallbackDictionary.ContainsKey(currentFrequency))
           {
               // For 1000 Hz at index 0 the predecessor is the breaking-index entry, so in the
               // six-entry order 1000 Hz is compared with 500 Hz.
               priorFrequency = PreviousGuidedModedFrequency(currentFrequency);
               if (priorFrequency is { } priorFrequencyValue)
               {
                   var currentDecibels = _Parent.InSituIntensity((short)currentFrequency);
                   priorDecibels = _Parent.InSituIntensity((short)priorFrequencyValue);
                   var deltaDecibels = currentDecibels - priorDecibels;
                   if (Math.Abs(deltaDecibels) > MAX_DECIBEL_THRESHHOLD)
                   {
                       nextFrequency = GuidedModeFrequencyFallbackDictionary[currentFrequency];
                       // The next level is the midpoint: 2000 Hz at 60 dB after 1000 Hz at 30 dB
                       // gives a delta of 30 > 20, so 1500 Hz is played at 60 - 15 = 45 dB.
                       nextDecibels = currentDecibels - deltaDecibels/2;
                   }
               }
           }

           // A numeric value of zero means no fallback was chosen, since nextFrequency still holds
           // default(Hertz).
           if ((short)nextFrequency == 0)
           {
               nextFrequency = GetNextFrequencyInOrder(currentFrequency);

               // On wrapping back to the first entry, the level already recorded there is reused;
               // otherwise the level is 10 dB above the current frequency's.
               if (nextFrequency == GuidedModeFrequencyOrder[0])
               {
                   var point = _Parent.InSituPoints?.FirstOrDefault(p => p.Frequency == (short) nextFrequency);
                   if (point != null)
                   {
                       nextDecibels = point.Intensity;
                   }
                   else
                   {
                       nextDecibels = _Parent.InSituIntensity((short)currentFrequency) + 10;
                   }
               }
               else
               {
                   // The level starts 10 dB above the predecessor's: 4000 Hz after 2000 Hz
                   // recorded at 35 dB starts at 45 dB; with no positive level there it starts at
                   // 40 dB.
                   priorFrequency = PreviousGuidedModedFrequency(nextFrequency);
                   if (priorFrequency is { } priorFrequencyValue)
                   {
                       priorDecibels = _Parent.InSituIntensity((short)priorFrequencyValue);
                       if (priorDecibels > 0)
                       {
                           nextDecibels = priorDecibels + 10;
                       }
                       else
                       {
                           nextDecibels = 40;
                       }
                   }
                   else
                   {
                       nextFrequency = Hertz.F1000Hz;
                       nextDecibels = 40;
                   }
               }
           }
           return new InSituPoint(nextFrequency, nextDecibels);
       }

       /// <summary>
       /// GuidedModeFrequencyOrder order determines the order of frequency progression on
       /// sequential Tone Skipped /Heard / Missed results.
       /// Once at the end of the GuidedModeFrequencyOrder collection, the index is reset to 0
       /// </summary>
       private Hertz GetNextFrequencyInOrder(Hertz frequency)
        {
            var currentIndex = GuidedModeFrequencyOrder.IndexOf(frequency);
            if (currentIndex < 0)
            {
                // presumed non-standard Hertz value
                if (GuidedModeFrequencyFallbackDictionary.ContainsValue(frequency))
                {
                    // A fallback value maps back to its key, so after testing 750 Hz the next
                    // frequency is the one after 1000 Hz.
                    frequency = GuidedModeFrequencyFallbackDictionary.FirstOrDefault(p => p.Value == frequency).Key;
                }
                else
                {
                    var freq = (int)frequency;
                    // Otherwise the nearest order entry by numeric distance is used; on a tie the
                    // later entry wins, because min is kept only when strictly closer.
                    frequency = GuidedModeFrequencyOrder.Aggregate((min, x) =>
                        {
                            return (Math.Abs((short)min - freq) < Math.Abs((short)x - freq)) ? min : x;
                        });
                }
                currentIndex = GuidedModeFrequencyOrder.IndexOf(frequency);
            }

            // Moving past the last entry wraps to the first.
            currentIndex++;
            // verify we are not outside the bounds for the collection
            if (currentIndex > ((GuidedModeFrequencyOrder.Count) - 1))
            {
                currentIndex = 0;
            }
            return GuidedModeFrequencyOrder[currentIndex];
        }

        private Hertz? PreviousGuidedModedFrequency(Hertz frequency)
        {
            Hertz? previous = null;
            var currentIndex = GuidedModeFrequencyOrder.IndexOf(frequency);
            if (currentIndex > 0)
            {
                // In the six-entry order this gives 500 Hz → 1000 Hz and 250 Hz → 500 Hz; other
                // entries take the one before them.
                if (currentIndex == _BreakingIndex)
                {
                    previous = GuidedModeFrequencyOrder[0];
                }
                else {
                    previous = GuidedModeFrequencyOrder[currentIndex - 1];
                }
            }
            else
            {
                // Index 0, and any frequency not in the order (index -1), gets the entry at the
                // breaking index.
                previous = GuidedModeFrequencyOrder[_BreakingIndex];
            }

            return previous;
        }
        
        private void AddGuidedInSituPoint(GuidedModeKey gmkTarget, bool isNoResponse)
        {
            // Updates the recorded point at this frequency or adds a new one, then marks it
            // unmasked; isNoResponse says whether the level was never heard.
            if (_Parent.InSituPoints?.FirstOrDefault(x => x.Frequency == (short)gmkTarget.Frequency) is not AudiogramPoint point)
            {
                point = new AudiogramPoint((short)gmkTarget.Frequency, (short)gmkTarget.Intensity);
                _Parent.InSituPoints.Add(point);
            }
            else
            {
                point.Intensity = (short)gmkTarget.Intensity;
            }

            point.IsMasked = false;
            point.IsNoResponse = isNoResponse;
        }

        /// <summary>
        /// Returns null when a point has been recorded and the next point already selected, so the
        /// caller must not change frequency or level afterwards; otherwise the next level to play.
        /// </summary>
        private async Task<double?> MarkDecibelLevel(GuidedModeResponse gmResponse, GuidedModeKey gmkTarget, GuidedModeResults targetResults)
        {
            // Threshold rule: heard at least twice at 40 dB and missed at least once at 35 dB
            // records 40 dB, then moves to the next point.
            if (targetResults.Heard >= GUIDED_MODE_HEARD_TRIGGER)
            {
                var decibelResults = default(GuidedModeResults);
                var stepDown = Decibels.Db5;
                var lowerIntensity = gmkTarget.Intensity - (short)stepDown;
                var key = new GuidedModeKey(gmkTarget.Frequency, lowerIntensity);        
                if (_GuidedModeResultsDictionary.TryGetValue(key, out decibelResults) && decibelResults.Missed > 0)
                {
                    AddGuidedInSituPoint(gmkTarget, false);  
                    var inSituPoint = NextGuidedModeInSituPoint(gmkTarget.Frequency);
                    _Parent.SelectNextPoint(inSituPoint);
                    return null;
                }
            }

            var intensity = (short)gmkTarget.Intensity;
            // determine if we have passed the 5dB threshold
            var stepSize = _GuidedModeResultsDictionary?.Where(kpv => (kpv.Key.Frequency == gmkTarget.Frequency && kpv.Value.Heard > 0))?.Any() == true ? 5d : 10d;

            double newDecibel = intensity; // holds the decibel result

            switch (gmResponse)
            {
                case GuidedModeResponse.Heard:
                    //get the min, increment down if above
                    var minDb = (short)_Parent.DecibelOptions.Min();
                    // A tone heard at or below the lowest option cannot go lower, so that level is
                    // recorded as heard.
                    if (intensity > minDb)
                    {
                        newDecibel = intensity - stepSize;
                        if (newDecibel < minDb)
                        {
                            //check to see if it 10db or 5db step
                            if (stepSize == 10)
                            {
                                // With a minimum of 0 and an intensity of 5, a 10 dB step gives
                                // -5; the 5 dB step gives 0, which is kept.
                                newDecibel = intensity - 5;
                            }
                            if (newDecibel < minDb)
                            {
                                //Default It
                                newDecibel = minDb;
                            }
                        }
                    }
                    else {
                        AddGuidedInSituPoint(gmkTarget, false);
                        var point = NextGuidedModeInSituPoint(gmkTarget.Frequency);
                        _Parent.SelectNextPoint(point);
                        return null;
                    }
                    break;
                case GuidedModeResponse.Missed:
                    var maxDb = (short)_Parent.DecibelOptions.Max();
                    // A tone missed at or above the highest option is recorded as a no-response
                    // point at that level.
                    if (intensity < maxDb)
                    {
                        newDecibel = intensity + stepSize;
                        if (newDecibel > maxDb)
                        {
                            //check to see if it 10db or 5db step
                            if (stepSize == 10)
                            {
                                // With a maximum of 120 and an intensity of 115, a 10 dB step
                                // gives 125, so the 5 dB step gives 120; from 118 the 5 dB step
                                // gives 123, which is clamped to 120.
                                newDecibel = intensity + 5;
                            }
                            if (newDecibel > maxDb)
                            {
                                //Default It
                                newDecibel = maxDb;
                            }
                        }
                    }
                    else
                    {
                        AddGuidedInSituPoint(gmkTarget, true);
                        var point = NextGuidedModeInSituPoint(gmkTarget.Frequency);
                        _Parent.SelectNextPoint(point);
                        return null;
                    }
                    // handle guarding for EAR
                    if (newDecibel >= 100 && !_Parent.WasExtendedRangeAccepted)
                    {
                        var guardResult = await _Parent.GuardExtendedRange(newDecibel);
                        newDecibel = guardResult;
                    }
                    break;
            }
            
            return newDecibel;
        }

        #endregion

        #region Methods - On Command
        
        public async Task OnGuidedModeCommand (GuideModeCommands cmd)
        {
            var frequency = _Parent.Frequency;
            var decibels = _Parent.Decibels;
            var results = new GuidedModeResults { Heard = 0, Missed = 0 };
            // The key for the tone currently playing, so counts are kept per frequency and level.
            var gmKey = new GuidedModeKey(frequency, decibels);

            var inSituPoint = default(InSituPoint);
            
            switch (cmd)
            {
                case GuideModeCommands.ToneSkipped:
                    // A skip records no count and keeps the level, moving only to the next
                    // frequency.
                    inSituPoint = new InSituPoint(GetNextFrequencyInOrder(frequency), (short)decibels);
                    break;
                case GuideModeCommands.ToneHeard:
                    if (_GuidedModeResultsDictionary.ContainsKey(gmKey))
                    {
                        results = _GuidedModeResultsDictionary[gmKey];
                    }
                    // The count is stored before MarkDecibelLevel runs so that its step-size and
                    // threshold checks include this response.
                    results.Heard++;
                    _GuidedModeResultsDictionary[gmKey] = results;
                    var heardNextDecibels = await MarkDecibelLevel(GuidedModeResponse.Heard, gmKey, results);
                    // Null means the parent was already moved by SelectNextPoint; writing the old
                    // frequency back would undo that.
                    if (heardNextDecibels == null) return;
                    inSituPoint = new InSituPoint(frequency, heardNextDecibels.Value);
                    break;
                case GuideModeCommands.ToneMissed:
                    if (_GuidedModeResultsDictionary.ContainsKey(gmKey))
                    {
                        results = _GuidedModeResultsDictionary[gmKey];
                    }
                    results.Missed++;
                    _GuidedModeResultsDictionary[gmKey] = results;
                    var missedNextDecibels = await MarkDecibelLevel(GuidedModeResponse.Missed, gmKey, results);
                    if (missedNextDecibels == null) return;
                    inSituPoint = new InSituPoint(frequency, missedNextDecibels.Value);
                    break;
            }

            // Writing back to the parent makes this the current tone, which the next command
            // reads.
            _Parent.Frequency = inSituPoint.Frequency;
            _Parent.Decibels = inSituPoint.Intensity;
        }
        
        #endregion
    }
}
