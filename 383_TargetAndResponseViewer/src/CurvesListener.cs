/*
 * Pushes fitting curves (targets, gains, responses, MPO, audiogram) for each ear out through
 * CurvesEmitter whenever the fitting session changes. Initialize resolves the event aggregator and
 * fitting framework API, hooks the session events and the notification listener, then makes a
 * first emission, and every session handler re-emits the whole set for both sides. Sending is
 * gated by IsSendingCurvesEnabled, which starts false and is switched only by Start/Stop
 * notifications; while it is off, an emission just asks CurvesEmitter to request data. Each curve
 * group becomes one CurveData per curve type, filled from the current program, the fitting rule or
 * the audiogram, and usually sent with no items when there is no active product or no curves.
 */
using Prism.Events;
using Prism.Ioc;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TargetAndResponseViewer
{
    public static class CurvesListener
    {
        /// <summary>
        /// GetCurveData keeps only curve points whose frequency is exactly one of these ten values;
        /// a point at 125 or 1250 is dropped.
        /// </summary>
        static readonly short[] _Frequencies = new short[] {250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        /// <summary>
        /// Set by Initialize; the emission helpers use _FittingFrameWorkAPI without a null check,
        /// so nothing may emit before Initialize has run.
        /// </summary>
        static IEventAggregator _EventAggregator;
        static IFittingFrameWorkAPI _FittingFrameWorkAPI;
        /// <summary>
        /// Starts false, so the emission at the end of Initialize only requests data; it changes
        /// only through StartSendingCurves and StopSendingCurves notifications.
        /// </summary>
        static bool IsSendingCurvesEnabled { get; set; }

        /// <summary>
        /// Handlers are attached before listening starts, so a notification raised once listening
        /// begins finds its handler; the closing EmitAllCurves sends the full set only if sending
        /// has already been switched on, and otherwise just requests data.
        /// </summary>
        public static async Task Initialize()
        {
            // Only this lookup tolerates a null container; the lookup on the next line would throw
            // in that case.
            _EventAggregator = ContainerLocator.Container?.Resolve<IEventAggregator>();
            _FittingFrameWorkAPI = ContainerLocator.Container.Resolve<IFittingFrameWorkAPI>();

            SubscribeToEvents();
            await NotificationListener.ListenForNotifications();
            await EmitAllCurves(EarSide.Both);
        }

        /// <summary>
        /// Each call adds the handlers again, so calling Initialize twice would make every change
        /// emit twice. The notification handler is attached even when no event aggregator was
        /// resolved.
        /// </summary>
        static void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                // Every session event below leads to a full re-emission for both ears, whatever
                // side or value its arguments carry.
                _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Subscribe(OnResponseChanged);
                _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnProgramChanged);
                _EventAggregator.GetEvent<CurrentProgramMPOChangedEvent>().Subscribe(OnMPOChanged);
                _EventAggregator.GetEvent<TargetRuleChangedEvent>().Subscribe(OnTargetRuleChanged);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnReadCompleted);
                _EventAggregator.GetEvent<CurrentProgramTargetChangedEvent>().Subscribe(HandleCurrentProgramTargetChanged);
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(HandleProductActivated);
                _EventAggregator.GetEvent<MainSystemContentLoadedEvent>().Subscribe(OnMainSystemContentLoaded);
                _EventAggregator?.GetEvent<GainClampingChangedEvent>().Subscribe(OnGainClampingChanged);
            }
            NotificationListener.NotificationDataReceived += NotificationDataReceived;
        }

        /// <summary>
        /// Other notification ids are ignored. Switching sending on pushes the full set for both
        /// sides at once, so the receiver need not wait for the next session event; switching it
        /// off only stops later emissions.
        /// </summary>
        private static void NotificationDataReceived(NotificationData notificationData)
        {
            if (notificationData.NotificationId == NotificationId.StopSendingCurves)
            {
                IsSendingCurvesEnabled = false;
                CyveZoLogger.Instance.Log("Medusa:: Stop sending curves", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
            }
            else if(notificationData.NotificationId == NotificationId.StartSendingCurves)
            {
                IsSendingCurvesEnabled = true;
                EmitAllCurves(EarSide.Both).Await();
                CyveZoLogger.Instance.Log("Medusa:: Start sending curves", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
            }
        }

        #region Events
        private static void OnResponseChanged(EventArgs<EarSide> e)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void OnInitialFitCompleted(EventArgs<EarSide> e)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void HandleCurrentProgramTargetChanged(EventArgs<EarSide> e)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void OnMPOChanged(EventArgs<EarSide> e)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void OnProgramChanged(EventArgs<EarSide> e)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void HandleProductActivated(EventArgs<EarSide> e)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void OnReadCompleted(EventArgs obj)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void OnTargetRuleChanged(EventArgs<DRANOZA.Fitting.Preferences.RulePrefValue> obj)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        private static void OnMainSystemContentLoaded()
        {
            EmitAllCurves(EarSide.Both).Await();
        }
        private static void OnGainClampingChanged(EventArgs<EarSide> obj)
        {
            EmitAllCurves(EarSide.Both).Await();
        }

        #endregion

        #region Emiting Curves
        /// <summary>
        /// Errors from any emission are logged and swallowed here, so event handlers never see
        /// them. When sending is off, the method asks CurvesEmitter to request data and emits
        /// nothing. The left side is fully awaited before the right side starts, and
        /// ConfigureAwait(false) lets the right side continue without the captured context.
        /// </summary>
        private static async Task EmitAllCurves(EarSide side)
        {
            try
            {
                if (IsSendingCurvesEnabled == false)
                {
                    await CurvesEmitter.RequestToSendData();
                    return;
                }
               
                if (side.ContainsSide(EarSide.Left))
                {
                    await EmitAllCurvesFor(EarSide.Left).ConfigureAwait(false);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    await EmitAllCurvesFor(EarSide.Right).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log($"Exception caught message={ex.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Exception);
            }
        }

        /// <summary>
        /// Starts all eleven groups at once and completes when all have finished; if several fail,
        /// awaiting the combined task rethrows only the first exception, which EmitAllCurves logs.
        /// </summary>
        private static Task EmitAllCurvesFor(EarSide side)
        {
            var tasks = new List<Task>
            {
                EmitTargetRelatedCurves(side),
                EmitInitialiGainsRelatedCurves(side),
                EmitGainsSentToDeviceRelatedCurves(side),
                EmitGainsAcceptedByDeviceRelatedCurves(side),
                EmitResponsesFromDeviceRelatedCurves(side),
                EmitDisplayResponsesRelatedCurves(side),
                EmitDomainResponsesRelatedCurves(side),
                EmitOutputDisplayResponsesRelatedCurves(side),
                EmitTargetsDisplayRelatedCurves(side),
                EmitDisplayMPORelatedCurves(side),
                EmitAudiogramAndTargetsRelatedCurves(side),
            };

            return Task.WhenAll(tasks);
        }
        #region Target
        #endregion

        /// <summary>
        /// TargetsFromFittingRule gets a description naming the rule and stimulus type through
        /// GetDescription; AidedGainTargets goes out with an empty one.
        /// </summary>
        private static Task EmitTargetRelatedCurves(EarSide side)
        {
            return Emit(side, TRV_CurveType.TargetsFromFittingRule, TRV_CurveType.AidedGainTargets);  
        }


        #region Intitial Irt Gains

        #endregion
        private static Task EmitInitialiGainsRelatedCurves(EarSide side)
        {
            return Emit(side, TRV_CurveType.InitialGains);
        }

        #region Gains Sent to the Device
        #endregion

        private static Task EmitGainsSentToDeviceRelatedCurves(EarSide side)
        {
            return Emit(side, TRV_CurveType.GainsSentToDevice);
        }
        #region Gains Accepted by the Device
        #endregion
        private static Task EmitGainsAcceptedByDeviceRelatedCurves(EarSide side)
        {
            return Emit(side, TRV_CurveType.GainsAcceptedByDevice);
        }

        #region Responses from the Device
        #endregion
        private static Task EmitResponsesFromDeviceRelatedCurves(EarSide side)
        {
            return Emit(side, TRV_CurveType.ResponsesDevice);
        }

        #region Responses in Domain(dbHL, dbSPL)
        #endregion
        private static Task EmitDomainResponsesRelatedCurves(EarSide side)
        {
            // Both types are read from the current program's TRVProperties and sent under their
            // enum names.
            return Emit(side, TRV_CurveType.ResponsesDomain, TRV_CurveType.GainsDomain);
        }

        #region Responses in Output Domain (db SPL)
        #endregion
        /// <summary>
        /// Uses the selector overload, so the CurveType sent is the property name "Responses"
        /// rather than a TRV_CurveType name, and the description is empty.
        /// </summary>
        private static Task EmitDisplayResponsesRelatedCurves(EarSide side)
        {
            return Emit(side,
           program => program.Responses,
           nameof(Program.Responses)
                );
        }

        private static Task EmitOutputDisplayResponsesRelatedCurves(EarSide side)
        {
            return Emit(side,
                program => program.ResponsesdbSPL,
                nameof(Program.ResponsesdbSPL)
                );
        }

        #region Targets in Display Domain
        #endregion
        /// <summary>
        /// Sends two entries: the program's DisplayTargets property under that name, and the
        /// TargetsDisplay TRV type.
        /// </summary>
        private static Task EmitTargetsDisplayRelatedCurves(EarSide side)
        {
            var tasks = new List<Task>
            {
                Emit(side, program=> program.DisplayTargets, nameof(Program.DisplayTargets)),
                Emit(side, TRV_CurveType.TargetsDisplay)
            };


            return Task.WhenAll(tasks);
        }

        #region DisplayMPO
        #endregion
        /// <summary>
        /// The last entry wraps the single DisplayMPO curve in a one-element array under its own
        /// name; if DisplayMPO is null, GetCurveData leaves that item slot null.
        /// </summary>
        private static Task EmitDisplayMPORelatedCurves(EarSide side)
        {
            var tasks = new List<Task>
            {
                Emit(side, TRV_CurveType.DisplayMPO),
                Emit(side, TRV_CurveType.MPOFromFittingRule),
                Emit(side, TRV_CurveType.MPOSentToDevice),
                Emit(side, TRV_CurveType.MPOAcceptedByDevice),

                Emit(side, program=> new DomainCurve[] { program.DisplayMPO }, "DisplayMPOConvertedToInt"),
            };
            return Task.WhenAll(tasks);
        }

        #region Audiogram
        #endregion
        /// <summary>
        /// Unlike the other groups, this one emits nothing at all when the side has no fitting
        /// rule: the task list stays empty and WhenAll completes at once. With a rule, the
        /// audiogram entry is sent only when the session has an audiogram for the side, while the
        /// target entries always go out, empty where there is nothing to send.
        /// </summary>
        private static Task EmitAudiogramAndTargetsRelatedCurves(EarSide side)
        {
            var fittingRule = GetFittingRule(side);

            var tasks = new List<Task>();

            if (fittingRule != null)
            {
                var audiogram = _FittingFrameWorkAPI.SessionProperties.GetAudiogramForSide(side);
                if (audiogram != null)
                {
                    var fittingRuleName = GetFittingRuleName();
                    // Only the air-conduction curve is sent; the rule name in the description is
                    // blank when no name is available.
                    tasks.Add(Emit(side, new IAudiogramCurve[] { audiogram.AirConduction }, "Audiogram", $"{"Audiogram"} (AC) and Targets from Fitting Rule {fittingRuleName}"));
                }

  
                var compression = _FittingFrameWorkAPI.Programs.CurrentCompressionMode(side);
                // Targets depend on the side's current compression mode, so a compression change
                // shows up in this entry on the next emission.
                var targets = fittingRule.GetTargets(compression);
                var stimulusType = GetStimulusType(fittingRule);

                tasks.Add(Emit(side, targets, "CurrentFittingRuleTargets", $"Current Targets (InsertionGain/{stimulusType})"));                   

                tasks.Add(Emit(side, fittingRule.PureToneTargets, "PureToneTargets"));

                // Whether speech targets are sent depends on CanFittingRuleSupportSpeechTargets,
                // while the stimulus type in descriptions depends on UsesSpeechTargets; the two
                // flags are checked separately.
                if (fittingRule.CanFittingRuleSupportSpeechTargets)
                {
                    tasks.Add(Emit(side, fittingRule.SpeechTargets, "SpeechTargets"));                  
                }
                else
                {
                    // The cast picks the selector overload over the curve-list one, and its null
                    // selector sends the SpeechTargets entry with no items and an empty
                    // description.
                    tasks.Add(Emit(side, (Func<Program, IEnumerable<IDomainCurve>>)null, "SpeechTargets")); 
                }

                // The fitting rules give no 2cc coupler targets: their slots go out empty.
                tasks.Add(Emit(side, (Func<Program, IEnumerable<IDomainCurve>>)null, "Coupler2ccPureToneTargets"));
                tasks.Add(Emit(side, (Func<Program, IEnumerable<IDomainCurve>>)null, "Coupler2ccSpeechTargets"));
            }

            return Task.WhenAll(tasks);
        }

        #region Curves data
        /// <summary>
        /// Reads curves from the side's current program through curvesProvider and hands them to
        /// the curve-list overload. With no active product or no selector it sends an empty entry
        /// with an empty description; with no current program the selector is skipped and the
        /// curve-list overload sends the empty entry instead.
        /// </summary>
        private static Task Emit(EarSide side, Func<Program, IEnumerable<IDomainCurve>> curvesProvider, string curveType)
        {
            Task curveDataTask = Task.CompletedTask;

            if (HasActiveProduct(side) && curvesProvider != null)
            {
                var currentProgram = GetCurrentProgram(side);
                var curves = currentProgram != null ? curvesProvider(currentProgram.GetProgram()) : null;
                curveDataTask = Emit(side, curves, curveType);           
            }
            else
            {
                var curveData = GetEmptyCurveData(side, curveType, String.Empty);
                curveDataTask =  CurvesEmitter.Emit(curveData);
            }

            return curveDataTask;
        }

        /// <summary>
        /// Whichever branch runs, one CurveData is emitted, so each curve type is still sent when
        /// it has no data; a null list or missing product yields an empty CurveItems array.
        /// </summary>
        private static Task Emit(EarSide side, IEnumerable<ICurve> curves, string curveType, string description = "")
        {
            Task curveDataTask = Task.CompletedTask;
            if (HasActiveProduct(side) && curves != null)
            {
                var curveData = GetCurveData(side, curves, curveType, description);
                curveDataTask = CurvesEmitter.Emit(curveData);                
            }
            else
            {
                var curveData = GetEmptyCurveData(side, curveType, description);
                curveDataTask = CurvesEmitter.Emit(curveData);
            }

            return curveDataTask; 
        }

        /// <summary>
        /// Produces one CurveData per requested type and emits them concurrently. Curves come from
        /// the current program's TRVProperties indexed by type; with no current UIProgram they are
        /// null and the entry goes out empty.
        /// </summary>
        private static Task Emit(EarSide side, params TRV_CurveType[] curveTypes)
        {
            List<Task> tasks = new List<Task>();

            foreach (var curveType in curveTypes)
            {
                var description = GetDescription(side, curveType);

                if (HasActiveProduct(side))
                {
                    var currentProgram = GetCurrentProgram(side);
                    var curveData = GetCurveData(side, currentProgram, curveType, description);
                    tasks.Add(CurvesEmitter.Emit(curveData));
                }
                else
                {
                    var curveData = GetEmptyCurveData(side, curveType, description);
                    tasks.Add(CurvesEmitter.Emit(curveData));
                }
            }

            return Task.WhenAll(tasks);
        }
        #endregion

        /// <summary>
        /// Only TargetsFromFittingRule gets text: for a speech-based rule named X it yields
        /// "Targets from Fitting Rule X (InsertionGain/Speech)"; every other type gets an empty
        /// string.
        /// </summary>
        private static string GetDescription(EarSide side, TRV_CurveType curveType)
        {
            string description = string.Empty;
            if (curveType == TRV_CurveType.TargetsFromFittingRule)
            {
                var fittingRule = GetFittingRule(side);
                var stimulusType = GetStimulusType(fittingRule);
                var fittingRuleName = GetFittingRuleName();
                description = $"Targets from Fitting Rule {fittingRuleName} (InsertionGain/{stimulusType})";
            }

            return description;
        }

        /// <summary>
        /// Null when the side has no active product; otherwise whatever rule the product holds,
        /// which may itself be null.
        /// </summary>
        private static IFittingRule GetFittingRule(EarSide side)
        {
            var activeProduct = _FittingFrameWorkAPI.SessionProperties.GetActiveProduct(side);
            if (activeProduct == null)
            {
                return null;
            }

            return activeProduct.FittingRule;
        }

        /// <summary>
        /// ToList copies the property's curves into a new list so GetCurveData can count and index
        /// them; the enum name becomes the CurveType string.
        /// </summary>
        private static CurveData GetCurveData(EarSide side, UIProgram program, TRV_CurveType curveType, string description)
        {
            var curves = program?.TRVProperties[curveType];
            return GetCurveData(side, curves?.ToList(), curveType.ToString(), description);
        }

        /// <summary>
        /// The CurveType sent is the enum's name.
        /// </summary>
        private static CurveData GetEmptyCurveData(EarSide side, TRV_CurveType curveType, string description)
        {
            return GetCurveData(side, null, curveType.ToString(), description);
        }

        private static CurveData GetEmptyCurveData(EarSide side, string curveType, string description)
        {
            return GetCurveData(side, null, curveType, description);
        }

        /// <summary>
        /// Side is sent as the enum's name. Each non-null curve becomes one CurveItem at the same
        /// index, and null curves leave null slots, so the array length equals the curve count:
        /// three curves with the middle one null give [item, null, item]. ElementAt walks the
        /// sequence from the start for inputs without an indexer, so large non-list inputs cost
        /// quadratic time.
        /// </summary>
        private static CurveData GetCurveData(EarSide side, IEnumerable<ICurve> curves, string curveType, string description)
        {
            var curveData = new CurveData
            {
                Side = $"{side}",
                CurveType = curveType,
                Description = description
            };

            if (HasActiveProduct(side) && curves != null)
            {
                var itemCount = curves.Count();
                curveData.CurveItems = new CurveItem[itemCount];
                for (int index = 0; index < itemCount; index++)
                {
                    var curveItem = curves.ElementAt(index);
                    if(curveItem == null)
                    {
                        continue;
                    }
                    // InputLevel is the domain curve's sound input level and "Undefined" for other
                    // curve types. Points stays a deferred query that is evaluated only when it is
                    // enumerated; intensities are cast to int, so 62.7 becomes 62.
                    var item = new CurveItem
                    {
                        InputLevel = (curveItem as IDomainCurve)?.SoundInputLevel.ToString() ?? "Undefined",
                        Points = curveItem.CurvePoints
                                                      .Where(x => _Frequencies.Contains(x.Frequency))
                                                      .Select(x => new SantitizedPoint(x.Frequency, (int)x.Intensity))
                    };

                    if (index < itemCount && itemCount == curveData.CurveItems.Length)
                    {
                        curveData.CurveItems[index] = item;
                    }
                }
            }
            else
            {
                // An empty array rather than null, so consumers always get an array.
                curveData.CurveItems = Array.Empty<CurveItem>();                
            }

            return curveData;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Queried afresh on each call; a single emission checks it several times.
        /// </summary>
        static bool HasActiveProduct(EarSide side)
          => _FittingFrameWorkAPI.SessionProperties.GetActiveProduct(side) != null;

        /// <summary>
        /// Null when there is no current program or when it is not a UIProgram.
        /// </summary>
        static UIProgram GetCurrentProgram(EarSide side)
        {
           return _FittingFrameWorkAPI?.Programs.GetCurrentUIProgram(side) as UIProgram;
        }

        /// <summary>
        /// May return null, which interpolates as an empty name in descriptions.
        /// </summary>
        private static string GetFittingRuleName()
        {
            return _FittingFrameWorkAPI?.FittingRuleHandler?.GetTargetRuleName();
        }

        /// <summary>
        /// PureTone unless a rule is given and uses speech targets; a null rule, as when there is
        /// no active product, gives PureTone.
        /// </summary>
        static StimulusTypes GetStimulusType(IFittingRule fittingRule)
        {
            StimulusTypes stimulusType = StimulusTypes.PureTone;
            if (fittingRule != null && fittingRule.UsesSpeechTargets)
            {
                 stimulusType = StimulusTypes.Speech;
            }

            return stimulusType;
        }
        #endregion

        /// <summary>
        /// Frequency and intensity pair held in CurveItem.Points; both members are typed object, so
        /// the values passed in are boxed.
        /// </summary>
        private struct SantitizedPoint
        {
            public SantitizedPoint(object frequency, object intensity)
            {
                Frequency = frequency;
                Intensity = intensity;
            }

            public object Frequency { get; set; }

            public object Intensity { get; set; }
        }
    }
}
