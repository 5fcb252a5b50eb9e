/*
 * Answers session-level queries and performs actions for one or both ears: the patient app
 * passcode, audiogram curves, button-event mappings, battery state, environments and TSG
 * restriction checks. Most per-ear queries first require a monaural side, then look up the active
 * product through Session. When the side or product is missing they fall back to null, false, an
 * empty list or a sentinel value. Choosing an audiogram leads to ReGenerateTargetsAsync, which
 * creates or regenerates the fitting rule for each ear and stores it on the active product. It
 * then either writes targets into gains or refreshes each program's target-dependent data, and
 * finally raises a target-changed event.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using CyveZo.Fuse2.Config;
    using CyveZo.Fuse2.DeviceAccessLayer;
    using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
    using CyveZo.Fuse2.Domain;
    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse2.HostData;
    using CyveZo.Fuse2.Hosts.Interfaces;
    using CyveZo.Fuse2.UndoRedoService;
    using CyveZo.Fuse3.Configuration.Interfaces;
    using CyveZo.Fuse3.Domain.Interfaces;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.Exceptions;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Logging;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.HardwareExtensions;
    using CyveZo.XPlatform.Helpers;
    using CyveZo.XPlatform.Logging.Interfaces;
    using CyveZo.XPlatform.RemoteCommunication.Contracts;
    using CyveZo.XPlatform.FittingRules;
    using CyveZo.XPlatform.FittingRules.Interfaces;
    using DRANOZA.Fitting.Preferences;
    using CyveZoLogger = CyveZo.Fuse3.Logging.CyveZoLogger;
    using PreferenceValue = DRANOZA.Fitting.Preferences.PreferenceValue;

    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        public string GetPatientAppCurrentPassCode()
        {
            // Stays null when there is no patient in the session, so callers must handle a null
            // passcode.
            string passcode = null;
            if (Session.Patient != null)
            {
                passcode = Session.Patient.PassCode;
            }

            return passcode;
        }


        public void ChangePatientAppPassCode(string passcode)
        {
            // Each check that fails makes the method return without doing anything and without
            // reporting it, so the patient's stored passcode stays as it was.
            if (!string.IsNullOrEmpty(passcode))
            {
                if (Session.Patient != null)
                {
                    byte[] passCodeArray = System.Text.Encoding.UTF8.GetBytes(passcode);
                    if (passCodeArray != null)
                    {
                        // The length is counted in UTF-8 bytes, not characters. "123456" is 6
                        // bytes and is accepted, but "12345é" is 7 bytes because é takes two, so
                        // it is rejected.
                        if (passCodeArray.Length == 6)
                        {
                            // The patient's passcode is stored before the device codes are
                            // generated. It stays changed even if generation yields nothing for
                            // either ear.
                            Session.Patient.PassCode = passcode;
                            // Each ear's unique ID is copied from its session authentication token
                            // when one exists. An ear without a token leaves its ID unset, so no
                            // code is written to that ear.
                            FittingSessionToken rightToken = GetSessionAuthenticationToken(EarSide.Right);
                            FittingSessionToken leftToken = GetSessionAuthenticationToken(EarSide.Left);
                            CyveZo.Fuse3.Shared.Common.PassCodeModel passCodeModel = new CyveZo.Fuse3.Shared.Common.PassCodeModel();

                            if (rightToken != null)
                            {
                                passCodeModel.RightHIUniqueID = rightToken.HIUniqueID;
                            }

                            if (leftToken != null)
                            {
                                passCodeModel.LeftHIUniqueID = leftToken.HIUniqueID;
                            }

                            // The generator's result replaces the local model, so only the IDs and
                            // per-ear passcodes it returns decide which devices are updated.
                            passCodeModel = CyveZo.Fuse3.Shared.Common.PassCodeHelper.GeneratePassCode(passCodeModel, passCodeArray);
                            if (passCodeModel != null)
                            {
                                // An ear is written only when the returned model has both its
                                // unique ID and its generated passcode. A one-sided fitting
                                // therefore updates just that ear.
                                if (passCodeModel.LeftHIUniqueID != null && passCodeModel.LeftHIPassCode != null)
                                {
                                    DevicePrograms.UpdateAssistPassCode(EarSide.Left, passCodeModel.LeftHIPassCode);
                                }

                                if (passCodeModel.RightHIUniqueID != null && passCodeModel.RightHIPassCode != null)
                                {
                                    DevicePrograms.UpdateAssistPassCode(EarSide.Right, passCodeModel.RightHIPassCode);
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool CanApplyBinauralCorrection()
        {
            // Session.TargetRule must be a PreferenceValue, because the cast here has no fallback.
            // Its base rule type decides whether binaural correction is allowed.
            if (Session.CanApplyBinauralCorrection(((PreferenceValue)Session.TargetRule).GetBaseTypeEnum()))
            {
                return true;
            }

            return false;
        }

        public bool CanApplyProductTargetOffsets => Session.CanApplyProductTargetOffsets;

        public bool CanDisplayDummyProgram => Session.CanDisplayDummyProgram;

        public ProgramMismatchState ProgramMismatchState => Session.ProgramMismatchState;

        public bool HasDeviceOptionSetOnActiveProduct(EarSide side, XPlatform.Common.DeviceOptions option)
        {
            bool result = false;

            // Binaural or empty sides return false rather than combining the flags of both ears.
            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                    // HasFlag is true only when every bit of option is set, so passing a combined
                    // mask asks whether all of those options are present.
                    result = activeProduct.DeviceOptions.HasFlag(option);
                }
            }

            return result;
        }

        public IList<ICurve> GetAudiogramCurvesForAudiogram(IAudiogram audiogram)
        {
            // The list is empty for a null audiogram. Otherwise it has four entries in a fixed
            // order: air conduction, bone conduction, most comfortable and uncomfortable level, so
            // callers can read them by position 0 to 3.
            var curves = new List<ICurve>();

            if (audiogram != null)
            {
                curves.Add(audiogram.AirConduction);
                curves.Add(audiogram.BoneConduction);
                curves.Add(audiogram.MostComfortable);
                curves.Add(audiogram.UnComfortableLevel);
            }

            return curves;
        }

        public IList<ICurve> GetAudiogramCurvesForSide(EarSide side)
        {
            var curves = new List<ICurve>();

            // Every side other than Left, including Both and None, reads the right audiogram.
            // GetAudiogramForSide returns null for those sides instead.
            IAudiogram audiogram = side.Equals(EarSide.Left) ? LeftAudiogram : RightAudiogram;

            if (audiogram != null)
            {
                curves.Add(audiogram.AirConduction);
                curves.Add(audiogram.BoneConduction);
                curves.Add(audiogram.MostComfortable);
                curves.Add(audiogram.UnComfortableLevel);
            }

            return curves;
        }

        public IAudiogram GetAudiogramForSide(EarSide side)
        {
            IAudiogram result = null;

            // Only Left or Right produce an audiogram, and the result can still be null if that
            // ear has none loaded.
            if (side.IsMonaural())
            {
                result = side == EarSide.Left ? LeftAudiogram : RightAudiogram;
            }

            return result;
        }

        public IList<ICurve> GetInstrumentAudiogramCurvesForSide(EarSide side)
        {
            var curves = new List<ICurve>();

            // Reads the audiogram stored in the instrument's info space rather than the session's
            // own audiogram, so the two lists can differ until ChooseDeviceAudiogramAsync copies
            // one over.
            IAudiogram audiogram = GetDeviceInfoSpaceAudiogram(side);

            if (audiogram != null)
            {
                curves.Add(audiogram.AirConduction);
                curves.Add(audiogram.BoneConduction);
                curves.Add(audiogram.MostComfortable);
                curves.Add(audiogram.UnComfortableLevel);
            }

            return curves;
        }

        public async Task ChooseDeviceAudiogramAsync(EarSide side, bool useDeviceTargetRule = true)
        {
            // Both ears get their session audiogram set from the device before any target update
            // runs. Right is handled before left in each phase.
            if (side.ContainsSide(EarSide.Right))
            {
                SetSessionAudiogramToDeviceAudioGram(EarSide.Right);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                SetSessionAudiogramToDeviceAudioGram(EarSide.Left);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                // The third argument is passed as true for both ears. Its meaning lies inside
                // UpdateTargetsOrGainsAsync.
                await UpdateTargetsOrGainsAsync(EarSide.Right, useDeviceTargetRule, true).ConfigureAwait(false);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                await UpdateTargetsOrGainsAsync(EarSide.Left, useDeviceTargetRule, true).ConfigureAwait(false);
            }
        }

        public Task ChooseSessionAudiogramAsync(
            EarSide side,
            EarSide ignoreTargetRuleChangedSide = EarSide.None)
        {
            // Regenerates from the current session audiograms without creating a new fitting rule
            // and without pushing targets into gains. ReGenerateTargetsAsync splits a binaural
            // side into right then left.
            return ReGenerateTargetsAsync(side, false, false);
        }

        public bool IsFirstFit(EarSide side = EarSide.Both)
        {
            bool result = false;

            // For Both, the result is true only when both ears have no valid first-fit date. The
            // left ear is checked only after the right one counts as not yet fitted, and None
            // always gives false.
            if (side == EarSide.Both)
            {
                // A missing info-space storage passes a null date into the check.
                DateTimeOffset? firstFitDate = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Right)?.FirstFitDate;
                result = IsInvalidDateTimeOffsetForInitialFit(firstFitDate);
                if (result)
                {
                    firstFitDate = DeviceInfoSpace.GetInfoSpaceDataStorage(EarSide.Left)?.FirstFitDate;
                    result = IsInvalidDateTimeOffsetForInitialFit(firstFitDate);
                }
            }
            else if (side != EarSide.None)
            {
                DateTimeOffset? firstFitDate = DeviceInfoSpace.GetInfoSpaceDataStorage(side)?.FirstFitDate;
                result = IsInvalidDateTimeOffsetForInitialFit(firstFitDate);
            }

            return result;
        }

        public EnvironmentMapper CreateEnvironmentMapper()
        {
            // The right product's programs are mapped first, then the left's. Features share one
            // dictionary keyed by RatatoskID, so the first string ID seen for an ID is kept and
            // later duplicates are skipped.
            var mapper = new EnvironmentMapper();
            (RightActiveProduct as ActiveProduct)?.AvailablePrograms?.ForEach(program =>
            {
                mapper.EnvironmentsRight.Add(program.ProgramIndex, program.DisplayName);
                program.Features?.ForEach(feature =>
                {
                    if (!mapper.Features.ContainsKey(feature.RatatoskID))
                    {
                        mapper.Features.Add(feature.RatatoskID, feature.FeatureStringId);
                    }
                });
            });
            (LeftActiveProduct as ActiveProduct)?.AvailablePrograms?.ForEach(program =>
            {
                mapper.EnvironmentsLeft.Add(program.ProgramIndex, program.DisplayName);
                program.Features?.ForEach(feature =>
                {
                    if (!mapper.Features.ContainsKey(feature.RatatoskID))
                    {
                        mapper.Features.Add(feature.RatatoskID, feature.FeatureStringId);
                    }
                });
            });
            return mapper;
        }

        public Dictionary<ButtonPressTypes, Tuple<int, ButtonEvents>> GetButtonEventMappings(EarSide side)
        {
            // Stays null, not empty, when the side is binaural, the product or its store is
            // missing, or the product has none of the four button capabilities.
            Dictionary<ButtonPressTypes, Tuple<int, ButtonEvents>> mappings = null;
            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct product)
                {
                    if (product.ProductStore != null)
                    {
                        //get button functions for the current product
                        bool hasConfigurableButtonEvents = product.HasConfigurableButtonEvents();
                        bool isAssistRemote = product.HasDeviceOption(XPlatform.Common.DeviceOptions.IsAssistRemote);
                        bool hasVC = product.HasDeviceOption(XPlatform.Common.DeviceOptions.VC);
                        bool hasLongPush = product.ProductStore.IsLongPushSupported;

                        // Configurable button events take priority: if present, only the
                        // configurable branch runs, even when the product is also an assist remote
                        // or has VC.
                        if (hasConfigurableButtonEvents || isAssistRemote || hasVC || hasLongPush)
                        {
                            mappings = new Dictionary<ButtonPressTypes, Tuple<int, ButtonEvents>>();

                            bool isCustomDevice = product.ProductStore.IsCustomDevice();
                            int i;
                            if (hasConfigurableButtonEvents)
                            {
                                // On multi-button devices the tuple's first item is 1 for up
                                // presses and 2 for down presses, with short and long events
                                // mapped separately.
                                if (product.ProductStore.IsMultiButtonDevice)
                                {
                                    ButtonFeatureType buttonFeatureType = ButtonFeatureType.ConfigurableMultiButton;
                                    i = 1;
                                    mappings.Add(ButtonPressTypes.ShortPressUp, new Tuple<int, ButtonEvents>(i, GetButtonEvent(side, "Os.VolumeUpShortEvent", buttonFeatureType)));
                                    i = 2;
                                    mappings.Add(ButtonPressTypes.ShortPressDown, new Tuple<int, ButtonEvents>(i, GetButtonEvent(side, "Os.VolumeDownShortEvent", buttonFeatureType)));
                                    i = 1;
                                    mappings.Add(ButtonPressTypes.LongPressUp, new Tuple<int, ButtonEvents>(i, GetButtonEvent(side, "Os.VolumeUpLongEvent", buttonFeatureType)));
                                    i = 2;
                                    mappings.Add(ButtonPressTypes.LongPressDown, new Tuple<int, ButtonEvents>(i, GetButtonEvent(side, "Os.VolumeDownLongEvent", buttonFeatureType)));
                                }
                                else
                                {
                                    ButtonFeatureType buttonFeatureType = ButtonFeatureType.CoonfigurableButton;
                                    i = 1;
                                    mappings.Add(ButtonPressTypes.ShortPush, new Tuple<int, ButtonEvents>(i, GetButtonEvent(side, "Os.ButtonShortEvent", buttonFeatureType)));
                                    mappings.Add(ButtonPressTypes.LongPush, new Tuple<int, ButtonEvents>(i, GetButtonEvent(side, "Os.ButtonLongEvent", buttonFeatureType)));
                                    // On a custom device with VC, a third entry gets number 2. Its
                                    // event depends on whether VC is enabled on the product.
                                    if (isCustomDevice && hasVC)
                                    {
                                        var splittedButtonEvent = product.VCEnabled ? ButtonEvents.TinnitusMaskerHalfIntensity : ButtonEvents.VolumecontrolOnOff;
                                        mappings.Add(ButtonPressTypes.BatteryLevel, new Tuple<int, ButtonEvents>(i + 1, splittedButtonEvent));
                                    }
                                }
                            }
                            else
                            {
                                ButtonFeatureType buttonFeatureType = ButtonFeatureType.Wireless;
                                if (isAssistRemote)
                                {
                                    mappings.Add(ButtonPressTypes.ShortPush, new Tuple<int, ButtonEvents>(1, GetButtonEvent(side, "Os.ButtonShortEvent", buttonFeatureType)));
                                    bool singleE2ConfigurabilityEnabled = _PreferenceService.GetValue<bool>("ShowInstrumentE2EComm");
                                    if (hasLongPush && singleE2ConfigurabilityEnabled)
                                    {
                                        mappings.Add(ButtonPressTypes.LongPush, new Tuple<int, ButtonEvents>(1, GetButtonEvent(side, "Os.ButtonLongEvent", buttonFeatureType)));
                                    }
                                }
                                // Numbering continues after the assist-remote push button.
                                // Example: an assist remote with VC that is not custom and has
                                // long push gives ShortPush 1, ShortPressUp 2, ShortPressDown 3
                                // and LongPressDown 3, plus LongPressUp 2 when synchronized.
                                int num = isAssistRemote ? 2 : 1;
                                if (hasVC)
                                {
                                    if (isCustomDevice)
                                    {
                                        var splittedButtonEvent = product.VCEnabled ? ButtonEvents.TinnitusMaskerHalfIntensity : ButtonEvents.VolumecontrolOnOff;
                                        // num is incremented after use. Example: a custom device
                                        // with VC that is not an assist remote maps BatteryLevel
                                        // to 1, then LongPressDown to 2 and LongPressUp to 1.
                                        mappings.Add(ButtonPressTypes.BatteryLevel, new Tuple<int, ButtonEvents>(num++, splittedButtonEvent));
                                    }
                                    else
                                    {
                                        mappings.Add(ButtonPressTypes.ShortPressUp, new Tuple<int, ButtonEvents>(num++, GetButtonEvent(side, "Os.VolumeUpShortEvent", buttonFeatureType)));
                                        // Short press down reuses the incremented value without
                                        // incrementing again, so a later long press down gets the
                                        // same number.
                                        mappings.Add(ButtonPressTypes.ShortPressDown, new Tuple<int, ButtonEvents>(num, GetButtonEvent(side, "Os.VolumeDownShortEvent", buttonFeatureType)));
                                    }
                                }
                                if (hasLongPush)
                                {
                                    mappings.Add(ButtonPressTypes.LongPressDown, new Tuple<int, ButtonEvents>(num, GetButtonEvent(side, "Os.VolumeDownLongEvent", buttonFeatureType)));
                                    if (HasSynchronizedUpDownLongButtonPush(side))
                                    {
                                        // Long press up takes the number one below long press
                                        // down, which pairs it with the same button as short press
                                        // up in the examples above.
                                        mappings.Add(ButtonPressTypes.LongPressUp, new Tuple<int, ButtonEvents>(num - 1, GetButtonEvent(side, "Os.VolumeUpLongEvent", buttonFeatureType)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return mappings;
        }

        public bool HasSynchronizedUpDownLongButtonPush(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return false;
            }

            var product = side == EarSide.Left ? LeftActiveProduct : RightActiveProduct;
            // All three conditions are required: a store, an algorithm package at or above
            // Vigo130, and long-push support. Even then the answer depends on whether the product
            // exposes the volume-up long event feature.
            if (product?.ProductStore != null && product.ProductStore.AlgoPackage >= AlgoPackage.Vigo130 && product.ProductStore.IsLongPushSupported)
            {
                return product.Features?.FirstOrDefault(f => f.FeatureID == "Os.VolumeUpLongEvent") != null;
            }

            return false;
        }

        public void TargetPercentageFromPreferences()
        {
            Session.InitializeTargetPercentageFromPreferences();
        }

        public DeviceConfiguration GetCurrentDeviceConfiguration(EarSide side)
        {
            // Binaural sides and missing products return DeviceConfiguration.Undefined.
            DeviceConfiguration deviceConfiguration = DeviceConfiguration.Undefined;

            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                        deviceConfiguration = activeProduct.CurrentConfig;
                    }
                }

            return deviceConfiguration;
        }

        public string GetProductIdentificationString(EarSide side)
        {
            string productIdentificationString = null;

            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                    // Joins the product ID and the text of its current configuration with a dot.
                    // An ID of 42 gives "42." followed by the configuration name.
                    productIdentificationString = $"{activeProduct.ID}.{activeProduct.CurrentConfig}";
                }
            }

            return productIdentificationString;
        }

        public short[] GainFrequencies(EarSide side)
        {
            short[] gainFrequencies = null;

            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                    // Returns the product's own array rather than a copy made here. Null is
                    // returned for binaural sides or when the side has no product.
                    gainFrequencies = activeProduct.GainFrequencies;
                }
            }

            return gainFrequencies;
        }

        public void ValidateRemoteControlDisplayNames(IActiveProduct ap)
        {
            try
            {
                // Only wireless products are checked. Each program whose environment is supported
                // gets its display name replaced by the length-checked name, and then all names
                // are validated together.
                if (ap != null && ap.IsWireless)
                {
                    var rcProgramNamesValidation = new RCProgramNamesValidation(Session, CrosBiCrosHandler);
                    foreach (Program ps in ap.AllPrograms)
                    {
                        var environment = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == ps.EnvironmentId);
                        if (ps != null && environment != null)
                        {
                            ps.DisplayName = rcProgramNamesValidation.ValidateBLEProgramNameLength(ps.DisplayName, environment.RemoteControlAppName, ps.ProgramIndex);
                        }
                    }

                    rcProgramNamesValidation.ValidateProgramNames();
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        public bool HasAudiogramForSide(EarSide side, bool isRequiredForFitting = false)
        {
            // Both and None leave the audiogram null, so the result depends on how
            // AudiogramHelpers.HasAudiogram treats null.
            IAudiogram audiogram = null;
            if (side == EarSide.Left)
            {
                audiogram = LeftAudiogram;
            }
            else if (side == EarSide.Right)
            {
                audiogram = RightAudiogram;
            }

            return AudiogramHelpers.HasAudiogram(audiogram, isRequiredForFitting);
        }

        public bool SideHasAudiogramWithMinimumPoints(EarSide side, int minimum)
        {
            bool result = false;
            // Binaural sides return false without calling the helper.
            if (side.IsMonaural())
            {
                IAudiogram audiogram = side == EarSide.Left ? LeftAudiogram : RightAudiogram;
                result = AudiogramHelpers.HasMinimumPoints(audiogram, minimum);
            }

            return result;
        }

        public IDeviceInformation GetDeviceInfoFromActiveProduct(EarSide side)
        {
            // Both Session and ConnectionHandler are null-tolerant here, so a missing session or
            // handler yields null instead of throwing.
            var activeProduct = Session?.GetActiveProduct(side);
            return ConnectionHandler?.GetDeviceInfoFromActiveProduct(activeProduct);
        }

        public string GetActiveProductDeviceName(EarSide side)
        {
            return GetDeviceInfoFromActiveProduct(side)?.DeviceName?.Name;
        }

        public bool IsBatteryOK(EarSide side)
        {
            bool status = DeviceMonitor.GetMonitoredBatteryStatus(side);

            return status;
        }

        public int? GetBatteryLevel(EarSide side)
        {
            int? level = null;
            IProduct product = GetActiveProduct(side)?.ProductStore;
            // A level is only requested for a single ear whose product is rechargeable. Otherwise
            // the result is null, and no log line is written.
            if (side.IsMonaural() && product != null && product.IsRechargeable)
            {
                // The monitor uses its own side type, so Left maps to Left and any other monaural
                // value maps to Right.
                Ratatosk.Side operatingSide = side == EarSide.Left ? Ratatosk.Side.Left : Ratatosk.Side.Right;

                level = DeviceMonitor.GetMonitoredBatteryLevels(operatingSide)?.BatteryLevel;

                var logger = CyveZoLogger.Instance;
                logger.Log($"ShowBatteryLevelAndState: Side={side}, BatteryLevel={(level.HasValue ? level.ToString() : "NULL")}", Category.Debug);
            }

            return level;
        }

        public EarSide GetReceiverConnectionLostSide()
        {
            return DeviceMonitor.GetReceiverConnectionLostSide();
        }

        public short GetEnvironmentId(EarSide side, string environmentId)
        {
            // short.MinValue means no match. That happens when there is no product, no environment
            // list, or no environment whose name ID equals the given string.
            short result = short.MinValue;
            var activeProduct = Session.GetActiveProduct(side);
            if (activeProduct?.SupportedEnvironments != null)
            {
                var productEnv = activeProduct.SupportedEnvironments.FirstOrDefault(ev => ev != null && ev.XML_NAME_ID == environmentId);
                if (productEnv != null)
                {
                    result = productEnv.EnvironmentID;
                }
            }

            return result;
        }

        /// <summary>
        /// The environment of the side's current program; null when the side has no product, no such program or
        /// the product does not support its environment.
        /// </summary>
        public CyveZo.Fuse3.DomainSupport.DomainEnvironment GetDomainEnvironment(EarSide side)
        {
            var activeProduct = Session?.GetActiveProduct(side);
            // The current program is matched by index across all programs, not only the available
            // ones.
            int programIndex = GetCurrentProgramIndex(side);
            var program = activeProduct?.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == programIndex);
            return program == null ? null : activeProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
        }

        #region Internal

        internal async Task ReGenerateTargetsAsync(EarSide side, bool bCreateFittingRule, bool applyTargetsToGains = false)
        {
            // None returns at once. A binaural side recurses, handling right first and then left.
            if (side == EarSide.None)
            {
                return;
            }

            var current = CultureInfo.CurrentCulture;
            // Switches the thread's current culture to invariant while targets are rebuilt. The
            // value saved in current is put back at the end of the monaural path.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (!side.IsMonaural())
            {
                await ReGenerateTargetsAsync(EarSide.Right, bCreateFittingRule, applyTargetsToGains).ConfigureAwait(false);
                await ReGenerateTargetsAsync(EarSide.Left, bCreateFittingRule, applyTargetsToGains).ConfigureAwait(false);
                return;
            }
            else
            {
                if (side.IsMonaural())
                {
                    var ap = side == EarSide.Left ? LeftActiveProduct as ActiveProduct : RightActiveProduct as ActiveProduct;
                    if (ap != null)
                    {
                        if (bCreateFittingRule)
                        {
                            // Creating a rule builds it from scratch. Otherwise the existing rule
                            // manager only regenerates targets for this ear.
                            CreateFittingRule(side);
                        }
                        else
                        {
                            Session.FittingRuleManager.ReGenerateTargets(side);
                        }

                        // The product's rule is taken from the static per-ear rule after the
                        // creation or regeneration step. That order matters because the coupler
                        // correction and every program below read ap.FittingRule.
                        ap.FittingRule = side == EarSide.Left ? FittingAPIBase.FittingRuleLeft : FittingAPIBase.FittingRuleRight;
                        SimulationHandler.PopulateCouplerCorrectionforThirdPartyFittingRule(ap);

                        foreach (Program crProgram in ap.AllPrograms)
                        {
                            // With applyTargetsToGains, gains and MPO are set up from the rule.
                            // Otherwise only target-dependent properties are refreshed and the
                            // program is marked as fitted to gain.
                            if (applyTargetsToGains)
                            {
                                await ProgramsHandler.SetupGainsAndMPO(crProgram, ap.FittingRule, applyTargetsToGains);
                            }
                            else
                            {
                                crProgram.UpdateTargetDependentProperties(ap.FittingRule);
                                crProgram.IsTargetFittedToGain = true;
                                // First-fit gain offsets are applied only when a new rule was
                                // created and the session is not reading from the device, so
                                // reading a device keeps its stored gains.
                                if (bCreateFittingRule && !IsReadingDevice)
                                {
                                    await UpdateFirstFitGainOffsetsAsync(crProgram).ConfigureAwait(false);
                                }
                            }
                        }
                        // Speech targets are updated and the target-changed event is raised only
                        // after every program has been processed, so handlers see the final
                        // targets.
                        await UpdateUseSpeechTargets(side);
                        EventHandler.RaiseCurrentProgramTargetChanged(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
                    }
                }
            }

            CultureInfo.CurrentCulture = current;
        }
        #endregion

        public bool IsTsgEditingRestricted()
        {
            bool result = false;
            // Editing is restricted only in a teleaudiology session whose Market preference equals
            // "US", compared case-insensitively.
            if (IsTAInSession)
            {
                string userMarket = Session?.ConfigMan?.GetApplicationPreference("Market");
                var isSessionMarketUS = !string.IsNullOrEmpty(userMarket) && string.Compare(userMarket, "US", CultureInfo.InvariantCulture, CompareOptions.OrdinalIgnoreCase) == 0;
                if (isSessionMarketUS)
                {
                    // When the preference service is null the result defaults to true, meaning
                    // restricted.
                    result = _PreferenceService?.GetValue<bool>("TeleaudiologyTsgRestrictedJallerix") ?? true;
                }
            }

            return result;
        }

        public bool IsTsgRestricted(IProduct leftProduct = null, IProduct rightProduct = null)
        {
            bool result = false;
            bool dookuTsgRestricted = _PreferenceService.GetValue<bool>("IsDookuTsgSupported");
            // When the IsDookuTsgSupported preference is true, the result is always false.
            if (!dookuTsgRestricted)
            {
                // Products are read from the session only when neither argument is given. Passing
                // just one product leaves the other null, so only that one is checked.
                if (leftProduct == null && rightProduct == null)
                {
                    leftProduct = Session.LeftActiveProduct?.ProductStore;
                    rightProduct = Session.RightActiveProduct?.ProductStore;
                }

                // && binds tighter than ||, so the result is true if either present product has an
                // algorithm package other than None.
                result = leftProduct != null && leftProduct.AlgoPackage != AlgoPackage.None || rightProduct != null && rightProduct.AlgoPackage != AlgoPackage.None;
            }

            return result;
        }

        private bool IsTsgEnabled(IProgram p)
        {
            // True only when the TSG.Enabled feature value is a boxed bool true. A string such as
            // "true", a missing feature or a program that is not a Program gives false.
            return ((p as Program)?.Features?.FirstOrDefault(f => f?.FeatureID == "TSG.Enabled"))?.FeatureValue is bool isTsgEnabled && isTsgEnabled;
        }

        private double TsgNoiseLevel(IProgram p)
        {
            var noiseLevelStr = (p as Program)?.Features?.FirstOrDefault(f => f?.FeatureID == "TSG.NoiseLevel")?.FeatureValue;
            double noiseLevel = 0.0d;
            // The value is parsed from its text form. A failed parse leaves 0 from TryParse and
            // negative values are clamped to 0, so "-3.5" gives 0, "12.5" gives 12.5 and a missing
            // feature gives 0.
            if (noiseLevelStr != null && double.TryParse(noiseLevelStr.ToString(), out noiseLevel) && noiseLevel < 0)
            {
                noiseLevel = 0.0d;
            }

            return noiseLevel;
        }
    }
}
