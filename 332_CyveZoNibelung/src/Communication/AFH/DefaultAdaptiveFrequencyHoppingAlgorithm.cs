/*
 * Classifies 37 channels from lost-packet and noise counts and returns a 37-bit map with
 * blacklisted channels cleared. Each call turns counts into per-channel rates and sorts channels
 * into the white list, black candidates or the existing blacklist. It then lets a few of the
 * quietest blacklisted channels back in and blacklists the worst-scoring candidates up to a cap.
 * Only the blacklist survives between calls, so each result depends on earlier calls; every other
 * collection is rebuilt each time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.Communication.AFH
{
    internal class DefaultAdaptiveFrequencyHoppingAlgorithm : IAdaptiveFrequencyHoppingAlgorithm
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps a candidate channel to its weighted score, which orders candidates for
        /// blacklisting.
        /// </summary>
        private Dictionary<int, double> _blackCandidates; // <channelId, chanInfo>
        /// <summary>
        /// Noise levels of channels that were already blacklisted when the call began, used to pick
        /// channels to re-enable.
        /// </summary>
        private Dictionary<int, double> _blackListNoises; // <channelId, noiseLevel>
        /// <summary>
        /// Noise levels of channels judged good in this call; their maximum is the bar a
        /// blacklisted channel must meet to come back.
        /// </summary>
        private Dictionary<int, double> _whileListNoises; // <channelId, noiseLevel>
        /// <summary>
        /// Kept across calls; its channels get bit 0 in the returned map.
        /// </summary>
        private readonly HashSet<int> _blackList = new HashSet<int>(); // <channelId>
        private double[] _lostRates;
        private double[] _noiseLevels;
        private const int ChannelCount = 37;
        /// <summary>
        /// Caps the blacklist so at least 15 of the 37 channels stay enabled.
        /// </summary>
        private const int MaxDisabledChannels = 22;
        private const double LostRateThreshold = 0.1;
        /// <summary>
        /// A candidate's score is 70% lost rate and 30% noise level.
        /// </summary>
        private const double LostRateWeight = 0.7;
        private const double NoiseLevelThreshold = 0.05;
        /// <summary>
        /// Fraction of the blacklist considered for re-enabling in each call, with a floor of one
        /// channel.
        /// </summary>
        private const double ReenableRate = 0.3333;

        public DefaultAdaptiveFrequencyHoppingAlgorithm()
        {
            Logger.Debug("Instantiating {0}()", GetType().Name);
        }

        public ulong CalculateChannelClassificationData(
            int[] lastNumberOfLostPackages,
            int[] lastNumberOfConnections, 
            int[] lastNumberOfHighNoiseSamples, 
            ulong lastNoiseSampleCount)
        {
            if (lastNumberOfLostPackages == null) throw new ArgumentNullException(nameof(lastNumberOfLostPackages));
            if (lastNumberOfConnections == null) throw new ArgumentNullException(nameof(lastNumberOfConnections));
            if (lastNumberOfHighNoiseSamples == null) throw new ArgumentNullException(nameof(lastNumberOfHighNoiseSamples));
            if (lastNumberOfLostPackages.Length < ChannelCount) throw new ArgumentException("Wrong size", nameof(lastNumberOfLostPackages));
            if (lastNumberOfConnections.Length < ChannelCount) throw new ArgumentException("Wrong size", nameof(lastNumberOfConnections));
            if (lastNumberOfHighNoiseSamples.Length < ChannelCount) throw new ArgumentException("Wrong size", nameof(lastNumberOfHighNoiseSamples));

            _blackCandidates = new Dictionary<int, double>();
            _blackListNoises = new Dictionary<int, double>();
            _whileListNoises = new Dictionary<int, double>();
            // A channel with no connections gets -1, which later exempts it from the lost-rate
            // test. Example: 6 lost out of 40 gives 0.15.
            _lostRates = lastNumberOfLostPackages
                .Zip(lastNumberOfConnections, (lostPackages, connections) => connections == 0 ? -1 : (double)lostPackages / connections).ToArray();
            // Fraction of samples that were high-noise; the manager never passes a zero count
            // here.
            _noiseLevels = lastNumberOfHighNoiseSamples
                .Select(ns => (double) ns / lastNoiseSampleCount).ToArray();

            DumpParameters();

            DoChannelClassificationAndPartition();
            Logger.Trace("After initial channel classification, {0} in white list, {1} in black candidates list", _whileListNoises.Count, _blackCandidates.Count);

            // Re-enabling runs first, so any channels it frees lower the blacklist count and leave
            // room for more candidates.
            RenableGoodChannels();
            BlacklistCandidates();

            return ComputeChannelMap();
        }

        /// <summary>
        /// Builds its strings only when trace logging is on; the lost-rate figures skip -1 entries,
        /// while the noise figures include every channel.
        /// </summary>
        private void DumpParameters()
        {
            if (Logger.IsTraceEnabled)
            {
                var validLostRates = _lostRates.Where(l => l >= 0).ToList();
                Logger.Trace(CultureInfo.InvariantCulture,
                    "lowest lost rate: {0}, highest lost rate: {1}, average lost rate: {2}",
                    validLostRates.Any() ? validLostRates.Min().ToString(CultureInfo.InvariantCulture) : "N/A",
                    validLostRates.Any() ? validLostRates.Max().ToString(CultureInfo.InvariantCulture) : "N/A",
                    validLostRates.Any() ? validLostRates.Average().ToString(CultureInfo.InvariantCulture) : "N/A");
                Logger.Trace(CultureInfo.InvariantCulture,
                    "lowest noise level: {0}, highest noise level: {1}, average noise level: {2}",
                    _noiseLevels.Min(),
                    _noiseLevels.Max(),
                    _noiseLevels.Average());
                Logger.Trace("'Channel info (package lost rate, noise level)': {0}", LoggingHelpers.DebugArrayToString(_lostRates.Zip(_noiseLevels, (lostRate, noiseLevel) => string.Format(CultureInfo.InvariantCulture, "({0}, {1})", lostRate, noiseLevel))));
                Logger.Trace("Before the channel classification, there are {0} channels({1}) in the black list",
                    _blackList.Count,
                    string.Join(",", _blackList.OrderBy(i => i)));
            }
        }

        private void BlacklistCandidates()
        {
            if (_blackCandidates.Count > 0)
            {
                // Example: with 20 channels blacklisted and 5 candidates, 2 are added, the two
                // with the highest scores.
                var count = Math.Min(MaxDisabledChannels - _blackList.Count, _blackCandidates.Count);
                Logger.Trace("The total number of channels which will be added to the black list is {0}", count);
                foreach (var b in _blackCandidates.OrderByDescending(b => b.Value).Take(count))
                {
                    Logger.Trace(CultureInfo.InvariantCulture, "Channel [{0}]({1}, {2})is added to the black list",b.Key, _lostRates[b.Key], _noiseLevels[b.Key]);

                    _blackList.Add(b.Key);
                }
            }

                            Logger.Trace("Finally, {0}({1}) in black list, {2} in white list",
                _blackList.Count,
                string.Join(",", _blackList.OrderBy(i => i)),
                ChannelCount - _blackList.Count);
        }

        private void RenableGoodChannels()
        {
            // Example: 9 blacklisted gives (int)(9 * 0.3333) = 2, and any count from 1 to 6 gives
            // 1.
            var reenable = Math.Max((int) (_blackList.Count*ReenableRate), 1);
            // Nothing is re-enabled when no channel was judged good this call, since there is then
            // no noise bar to compare against.
            if (_blackList.Count > 0 && _whileListNoises.Count > 0)
            {
                var sortBlackListNoises = _blackListNoises.OrderBy(n => n.Value).Take(reenable).ToList(); // Sort in ascending order of noise level

                var highestNoise = _whileListNoises.Max(wn => wn.Value);
                var candidates = sortBlackListNoises.Where(c => c.Value <= highestNoise).ToList();
                // If no chosen channel is as quiet as the loudest white-list channel, the single
                // quietest one still comes back when its noise is at most 0.05.
                if (!candidates.Any())
                {
                    if (sortBlackListNoises.First().Value <= NoiseLevelThreshold)
                    {
                        candidates.Add(sortBlackListNoises.First());
                    }
                }
                foreach (var noise in candidates)
                {
                    Logger.Trace(CultureInfo.InvariantCulture, "Channel {0} is removed from the black list since its noise level {1} is better than the worst noise level ({2}) from the white list or not bigger than the threshold ({3})",
                        noise.Key, 
                        noise.Value,
                        highestNoise,
                        NoiseLevelThreshold);
                    _blackList.Remove(noise.Key);
                }
            }
        }

        private void DoChannelClassificationAndPartition()
        {
            for (var i = 0; i < ChannelCount; i++)
            {
                // Blacklisted channels are not scored; their lost rate is overwritten with -1.
                if (_blackList.Contains(i))
                {
                    _blackListNoises[i] = _noiseLevels[i];
                    _lostRates[i] = -1;
                    continue;
                }
                // A -1 lost rate skips this test, so a channel with no connections joins the white
                // list however noisy it is.
                if (_lostRates[i] != -1)
                {
                    if (_lostRates[i] > LostRateThreshold || _noiseLevels[i] > NoiseLevelThreshold)
                    {
                        // Example: lost rate 0.2 and noise 0.1 give 0.7*0.2 + 0.3*0.1 = 0.17.
                        _blackCandidates[i] = _lostRates[i]*LostRateWeight + _noiseLevels[i]*(1-LostRateWeight);
                        continue;
                    }
                }
                _whileListNoises[i] = _noiseLevels[i];
            }
        }

        private ulong ComputeChannelMap()
        {
            ulong channelMap = 0;
            for (var i = 0; i < ChannelCount; i++)
            {
                // Example: a blacklist of {0, 3} gives 0x1FFFFFFFF6; bits 37 and above stay 0.
                var value = (ulong)1 << i;
                if (_blackList.Contains(i))
                {
                    // set 0
                    channelMap &= (~value);
                }
                else
                {
                    // set 1
                    channelMap |= value;
                }
            }
            return channelMap;
        }
    }
}
