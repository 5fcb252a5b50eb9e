/*
 * Moves saved fitting data into the live session and runs the detection stage of a device reset.
 * The transfer methods copy addresses, calibration and raw data, settings, physical-property
 * features and ADL host data from a loaded ActiveProduct onto the session's product for one ear.
 * ShouldActivateProductInSession and IsProductSame decide whether a new product has to be
 * activated at all. The Process methods read the Others and Questions elements into the session
 * and its patient, parsing numbers with the invariant culture and timestamps with a stored or
 * current culture. DoPreReset stores the side and skip flag in fields, subscribes the reset
 * handlers to DeviceManager and starts detection. Reset_DeviceDetected fills the per-ear device
 * fields, and Reset_DetectProcessCompleted detaches the handlers, resolves the side and hands
 * OnReadInfoSpace to AsyncManager with PreResetCompleted as its completion handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Xml.Schema;
using System.Windows;
using System.Linq;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using System.Windows.Interop;
using System.Windows.Controls;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DeviceAccessLayer;
using System.Globalization;
using System.Security;
using System.Security.Policy;
using Microsoft.Win32;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Transfer Settings

        /// <summary>
        /// Copies data from the source to the destination ActiveProduct.
        /// </summary>
        /// <param name="apSrc">Source ActiveProduct</param>
        /// <param name="apDest">Destination ActiveProduct</param>
        void TransferPhysicalProperties(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // A missing source or destination makes the copy a silent no-op rather than an error.
            if (apSrc == null || apDest == null)
                return;
            // Only source features of the PhysicalProperties type whose ID also exists in the
            // destination are copied. Destination features with no source counterpart keep their
            // current values.
            foreach (var ft in apSrc.HIFeatures.Values)
            {
                if (ft.FeatureType == FeatureTypes.PhysicalProperties || ft.FeatureType == FeatureTypes.PhysicalProperties)
                {
                    if (apDest.HIFeatures.ContainsKey(ft.ID))
                    {
                        var ftDest = apDest.HIFeatures[ft.ID];
                        // The destination feature object stays in its dictionary; only its value
                        // is overwritten through CopyFeatureValue.
                        CopyFeatureValue(ft, ftDest);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a saved product's state onto the product already active in the session for one
        /// ear: addresses, power bands, warranty end, calibration and raw data, general settings,
        /// physical properties, ADL data and, in some cases, the serial number.
        /// </summary>
        void TransferSettingsToDomain(EarSide side, ActiveProduct product)
        {
            switch (side)
            {
                // NO_EARS and BOTH_EARS fall through to break, so nothing is copied for them; a
                // binaural load needs one call per ear.
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    break;
                default:
                    if (product == null)
                        return;
                    // Intermediate progress updates are muted while the many setters below run,
                    // and only when an AsyncManager job is active; the flag is cleared again after
                    // the copy.
                    if (AsyncManager.IsRunning)
                        AsyncManager.IgnoreIntermediateProgressUpdate = true;

                    // The destination is whatever product is already active for this side. If none
                    // is, nothing is copied, but the progress flag is still restored below.
                    var apDest = _Session.GetActiveProduct(side);
                    if (apDest != null)
                    {
                        apDest.NetworkAddress = product.NetworkAddress;
                        apDest.OtherNetworkAddress = product.OtherNetworkAddress;
                        apDest.PowerBands = product.PowerBands;
                        apDest.WarrantyEndDate = product.WarrantyEndDate;
                        apDest.SetUICalibrationDataFromSavedSession(product.UICalibrationData);
                        apDest.SetRawDFSDataFromSavedSession(product.RawData);

                        // TransferPhysicalProperties runs after TransferSettings, so for any
                        // PhysicalProperties feature touched by both, the value copied from
                        // product is the one that remains.
                        TransferSettings(product, apDest);

                        TransferPhysicalProperties(product, apDest);

                        // ADL data is copied only when both products pass CanLoadADLData;
                        // otherwise the destination keeps its own ADL state.
                        if (DataConversions.CanLoadADLData(product) && DataConversions.CanLoadADLData(apDest))
                            TransferADLSettings(product.ADL, apDest.ADL);

                        // A connected device that already reports a serial number keeps it. The
                        // saved serial is used only when the destination's serial is empty or the
                        // device is not connected, e.g. when working offline.
                        if (string.IsNullOrEmpty(apDest.SerialNumber) || !apDest.IsConnected)
                            apDest.SerialNumber = product.SerialNumber;

                    }
                    if (AsyncManager.IsRunning)
                        AsyncManager.IgnoreIntermediateProgressUpdate = false;

                    break;
            }
        }

        /// <summary>
        /// Rebuilds the destination's ADL host data from the source, using the destination's demo
        /// data as the template for every parameter and data point. Only values that exist in both
        /// source and template survive.
        /// </summary>
        void TransferADLSettings(Domain.ADL adlSrc, Domain.ADL adlDest)
        {
            if (adlSrc == null || adlDest == null)
            {
                return;
            }
            
            // The reset and last-load dates are copied straight across before the parameters are
            // rebuilt.
            adlDest.HostData.ADLResetDate = adlSrc.HostData.ADLResetDate;
            adlDest.HostData.LastLoadDate = adlSrc.HostData.LastLoadDate;

            // The destination's demo data supplies the structure; the source supplies only the
            // values.
            ADLData adlDest_DemoData = adlDest.DemoData;

            // Clearing first drops host parameters that no longer have a source counterpart, and
            // it keeps the Add below from meeting a key that is already present.
            adlDest.HostData.Parameters.Clear();

            foreach (ADLParameter adlParamSrc in adlSrc.HostData.Parameters.Values)
            {
                // A source parameter whose ID is not in the demo data is dropped, not copied
                // as-is.
                if (adlDest_DemoData.Parameters.ContainsKey(adlParamSrc.ID))
                {
                    ADLParameter adlParaDemoData = adlDest_DemoData.Parameters[adlParamSrc.ID];
                    // The demo parameter is cloned so that the template in DemoData is never
                    // modified by the value copy.
                    ADLParameter adlParaHostAppData = adlParaDemoData.Clone();

                    if (adlParaHostAppData != null)
                    {
                        if (adlParaHostAppData.ADLDataPoints == null)
                        {
                            adlParaHostAppData.ADLDataPoints = new ADLDataPoints();
                        }

                        // The cloned demo points are removed, so only points matched from the
                        // source end up in the new parameter.
                        adlParaHostAppData.ADLDataPoints.Clear();

                        foreach (var pointSrc in adlParamSrc.ADLDataPoints)
                        {
                            // Demo points that are null or have an empty ID are skipped; the
                            // remaining ones are matched to the source point by exact ID.
                            IEnumerable<ADLDataPoint> point = adlParaDemoData.ADLDataPoints
                                .Where(pt => pt != null)
                                .Where(pt => !string.IsNullOrEmpty(pt.ID))
                                .Where(pt => pt.ID.Equals(pointSrc.ID));

                            // Source points with no matching demo point are dropped. For example,
                            // source points A, B and C against demo points A and C give a host
                            // parameter with cloned A and C only.
                            if(point.Count() > 0)
                            {
                                // The first matching demo point is cloned. Only YValue,
                                // Description and HIPosition come from the source; every other
                                // field keeps the template value.
                                ADLDataPoint ptDest = Utils.Clone(point.First()) as ADLDataPoint;
                                ptDest.YValue = pointSrc.YValue;
                                ptDest.Description = pointSrc.Description;
                                ptDest.HIPosition = pointSrc.HIPosition;

                                adlParaHostAppData.ADLDataPoints.Add(ptDest);
                            }
                        }
                        
                        // The parameter is keyed by the source parameter's ID, even when it ends
                        // up with no data points.
                        adlDest.HostData.Parameters.Add(adlParamSrc.ID, adlParaHostAppData);
                    }

                }
            }
        }
        #endregion

        #region Activate Product In Session

        /// <summary>
        /// Activates a product for one ear and then announces it. NO_EARS and BOTH_EARS are
        /// ignored, the same as in TransferSettingsToDomain.
        /// </summary>
        void ActivateProductInSession(EarSide side, Product product, string progressMessage = null)
        {
            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    break;
                default:
                    // Unlike TransferSettingsToDomain, the progress flag is set here whether or
                    // not an AsyncManager job is running.
                    AsyncManager.IgnoreIntermediateProgressUpdate = true;
                    SetActiveProductsInSession(side, product, progressMessage);
                    // The activation event is sent only after SetActiveProductsInSession, so
                    // listeners see the new product already in place.
                    _Session.SendActiveProductModeandActivatedEvent(side);
                    AsyncManager.IgnoreIntermediateProgressUpdate = false;
                    break;
            }
        }

        /// <summary>
        /// Treats two products as the same when they are equal by ProductID, or when one is the
        /// platform upgrade of the other in the direction given by the IsReplaced or IsUpgraded
        /// flag. A null on either side always returns false.
        /// </summary>
        private bool IsProductSame(Product productInSession, Product productNew)
        {
            var flgIsSame = false;
            if (productInSession != null && productNew != null)
            {
                // Platform upgrades are compared with ==, while the last case compares ProductID
                // values, so two distinct Product objects with the same ID count as the same.
                if ((productInSession.IsReplaced && productInSession.GetPlatformUpgrade() == productNew) /* i.e. 501 repl. by 51s */
                    || (productInSession.IsUpgraded && productNew.GetPlatformUpgrade() == productInSession) /* i.e. 501 upgraded to 51 */
                    || (productInSession.ProductID == productNew.ProductID)) /* i.e. 501 to 501 - no change */
                {
                    flgIsSame = true;
                }
            }
            return flgIsSame;
        }

        /// <summary>
        /// Returns true only for a single-ear side with a non-null new product when that ear has no
        /// active product or has one that IsProductSame rejects. A null new product never triggers
        /// activation.
        /// </summary>
        private bool ShouldActivateProductInSession(EarSide side, Product productNew)
        {
            var flgActivate = false;
            if (side != EarSide.NO_EARS && side != EarSide.BOTH_EARS)
            {
                var apCurrent = _Session.GetActiveProduct(side);
                // Example: the right ear already holds a product with the same ProductID as
                // productNew, so IsProductSame is true and false is returned; with no active
                // product on that ear, true is returned.
                if ((apCurrent == null && productNew != null) || (apCurrent != null && productNew != null && this.IsProductSame(apCurrent.ProductStore, productNew) == false) /* If different product than current product */)
                {
                    flgActivate = true;
                }
            }
            return flgActivate;
        }

        #endregion

        #region Process FittingData

        #region ProcessMeasurementData

        /// <summary>
        /// Applies the measurement part of the Others element to the session: the target
        /// percentage, audiogram measurements, RECD and REUG curves, gain options and session
        /// notes.
        /// </summary>
        private void ProcessMeasurementData(Others others)
        {
            if (others == null)
                return;

            //Recalc targets before measurement data so that measured data percent values are not reset due targets regeneration.
            if (others.TargetPercentageValue != _Session.TargetPercentageValue)
            {
                _Session.TargetPercentageValue = others.TargetPercentageValue;
                _Session.ReGenerateTargets(false, false, false);
            }

            // Gain clamping and binaural correction are applied only together with measurement
            // data; without MeasurementData the session keeps its current values for both.
            if (others.MeasurementData != null)
            {
                // The audiogram measurement, RECD and REUG data are all written through
                // DataConversions with the same session, one after another.
                DataConversions.SetAudiogramMeasurementData(_Session, others.MeasurementData.AudiogramMeasurement);
                DataConversions.SetRecdReugData(_Session, others.MeasurementData.RECDs, RemDataType.RECD);
                DataConversions.SetRecdReugData(_Session, others.MeasurementData.REUGs, RemDataType.REUG);
                _Session.UseGainClamping = others.UseGainClamping;
                _Session.BinauralCorrection = others.BinauralCorrection;
            }
            // Blank or whitespace-only notes and subjects do not overwrite existing session notes.
            if (!string.IsNullOrWhiteSpace(others.SessionNotes))
                _Session.NotesContent = others.SessionNotes;

            if (!string.IsNullOrWhiteSpace(others.SessionNotesSubject))
                _Session.NotesSubject = others.SessionNotesSubject;
        }

        /// <summary>
        /// Applies fitting-rule parameters, in-situ settings and paired accessories from the Others
        /// element to the session.
        /// </summary>
        private void ProcessOthersElement(Others others)
        {
            if (others == null)
                return;

            // The fitting-rule parameters are passed to DataConversions whether or not other parts
            // of the element are present.
            DataConversions.SetFittingRuleParameters(_Session, others.FittingRules);
            
            if (others.InSituSettings != null)
            {
                // In-situ settings are applied one at a time in list order.
                foreach (var insitusetting in others.InSituSettings)
                {
                    DataConversions.SetInsituSettings(_Session, insitusetting);
                }
            }

            // The session's accessory list is replaced only when at least one usable entry is
            // found; an empty or fully skipped list leaves the current accessories in place.
            if (others.Accessories != null && others.Accessories.Count > 0)
            {
                var accessories = new List<FuseAccessory>();
                foreach (var accessoryData in others.Accessories)
                {
                    // Entries without a serial number or a type are skipped silently.
                    if (!string.IsNullOrEmpty(accessoryData.SerialNumber) && !string.IsNullOrEmpty(accessoryData.Type))
                    {
                        FuseAccessory accessoryNew;
                        // The comparison is exact and case-sensitive, so only the type string
                        // "BLE" takes the constructor that also carries the device name, address
                        // and info.
                        if (accessoryData.Type == "BLE")
                        {
                            // Enum.Parse throws for a type name that is not a FuseAccessoryType
                            // member, and the exception leaves this method.
                            accessoryNew = new FuseAccessory((FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accessoryData.Type),
                                                                             accessoryData.BleDeviceName,
                                                                             accessoryData.BleAddress,
                                                                             accessoryData.BleInfo);
                        }
                        else
                        {
                            accessoryNew = new FuseAccessory((FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accessoryData.Type));
                        }

                        // The serial number must be an integer in invariant format; int.Parse
                        // throws for text such as "12a". Because the session is assigned only
                        // after the loop, a throw here leaves the session's accessories unchanged.
                        accessoryNew?.Pair(int.Parse(accessoryData.SerialNumber, CultureInfo.InvariantCulture)); 

                        accessories.Add(accessoryNew);
                    }
                }
                if (accessories.Count > 0)
                    _Session.Accessories = new FuseAccessories(accessories);
            }
        }

        /// <summary>
        /// Parses a date string first with the given culture and then, if that fails and the
        /// culture is not en-US, with en-US, assuming UTC when no offset is present. If every
        /// attempt fails, DateTimeOffset.MinValue is returned, not an error.
        /// </summary>
        private DateTimeOffset ConvertStringToDate(string dateInfo, string cultureId)
        {
            DateTimeOffset hostDataTime = DateTimeOffset.MinValue;

            Logger.LogDebugData("ConvertStringToDate -- creating new CultureInfo: " + cultureId);
            // The CultureInfo constructor throws for a null or unknown culture name; that
            // exception is not caught here.
            var culture = new CultureInfo(name: cultureId, useUserOverride: true);
            if (!DateTimeOffset.TryParse(dateInfo, culture, DateTimeStyles.AssumeUniversal, out hostDataTime))
            {
                Logger.LogDebugData("ConvertStringToDate -- failed to convert with specified culture.");

                // The ToLower comparison makes the en-US check case-insensitive, so "EN-US" does
                // not cause a second, identical attempt.
                if (cultureId.ToLower() != "en-us")
                {
                    //Retry with en-US culture if the alternate culture fails to parse
                    Logger.LogDebugData("ConvertStringToDate -- Trying US culture.");
                    var cultureUS = new CultureInfo(name: "en-US", useUserOverride: true);

                    // A failed TryParse sets hostDataTime to default, which equals
                    // DateTimeOffset.MinValue, so the return value below stays MinValue.
                    if (!DateTimeOffset.TryParse(dateInfo, cultureUS, DateTimeStyles.AssumeUniversal, out hostDataTime))
                    {
                        Logger.LogDebugData("ConvertStringToDate -- could not convert");
                    }
                }
            }

            return hostDataTime;
        }

        /// <summary>
        /// Maps each saved question to a patient or session property by its ID. Values are looked
        /// up by ID in the matching preference list, and a value that is not found leaves the
        /// property unchanged. Unknown question IDs are ignored.
        /// </summary>
        private void ProcessQuestions(Questions questions)
        {
            foreach (Question question in questions.Question)
            {
                string questionId = question.ID;
                // The patient check is made for each question, so with no patient every question
                // is skipped, including HostFittingTimestamp, which does not touch the patient.
                if (_Session.Patient == null)
                    continue;

                PreferenceEnum prefEnum;
                switch (questionId)
                {
                    // The experience levels come from the static Domain.Patient.ExperienceLevels,
                    // not from a session preference as the other enum questions do.
                    case "ExperienceLevel":
                        prefEnum = Domain.Patient.ExperienceLevels;
                        if (prefEnum != null)
                        {
                            // The continue statements in this switch move to the next question, so
                            // an empty value or an ID not found in the list skips only the current
                            // question.
                            if (prefEnum.Values == null || string.IsNullOrEmpty(question.Value))
                                continue;
                            PreferenceValue prefVal = prefEnum.Values.Find(pv => pv.ID == question.Value);
                            if (prefVal == null)
                                continue;
                            _Session.Patient.ExperienceLevel = prefVal;
                        }
                        break;
                    case "HostFittingTimestamp":
                        // Sets the session timestamp, possibly to null when the question carries
                        // no usable value.
                        _Session.TimestampHostData = ExtractTimestampHostData(question);
                        break;
                    case "SpeechTestPreference":
                        prefEnum = _Session.Patient.SpeechTestPreference;
                        if (prefEnum != null)
                        {
                            if (prefEnum.Values == null || string.IsNullOrEmpty(question.Value))
                                continue;
                            PreferenceValue prefVal = prefEnum.Values.Find(pv => pv.ID == question.Value);
                            if (prefVal == null)
                                continue;
                            _Session.Patient.SpeechTestPreference.Value = prefVal;
                        }
                        break;
                    // Each ear is parsed in its own try block, so a bad right value such as "abc"
                    // is reported and skipped while the left value is still read. Parsing is
                    // invariant, so "12.5" gives 12.5 regardless of the user's locale.
                    case "SNR":
                        if (!string.IsNullOrEmpty(question.Right))
                        {
                            try
                            {
                                _Session.Patient.SNRRight = double.Parse(question.Right, CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                        if (!string.IsNullOrEmpty(question.Left))
                        {
                            try
                            {
                                _Session.Patient.SNRLeft = double.Parse(question.Left, CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                        break;
                    case "WRN":
                        // WRN follows the same per-ear, invariant-culture parsing as SNR.
                        if (!string.IsNullOrEmpty(question.Right))
                        {
                            try
                            {
                                _Session.Patient.WRNRight = double.Parse(question.Right, CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                        if (!string.IsNullOrEmpty(question.Left))
                        {
                            try
                            {
                                _Session.Patient.WRNLeft = double.Parse(question.Left, CultureInfo.InvariantCulture);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.HandleException(ex);
                            }
                        }
                        break;

                    case "Lifestyle":
                        // The ShowPHHA preference decides which lifestyle list the saved ID is
                        // looked up in; without that preference the lifestyle question is skipped
                        // entirely.
                        var prefShowPhha = _Session.FindPreference("ShowPHHA") as PreferenceBool;
                        if (prefShowPhha == null)
                            continue;
                        var prefLifestyle = (prefShowPhha.Value ? _Session.FindPreference("LifestyleWithPHHA") : _Session.FindPreference("Lifestyle")) as PreferenceEnum;
                        if (prefLifestyle != null)
                        {
                            if (prefLifestyle.Values == null || string.IsNullOrEmpty(question.Value))
                                continue;
                            PreferenceValue prefValLifestyle = prefLifestyle.Values.Find(pv => pv.ID == question.Value);
                            if (prefValLifestyle == null)
                                continue;
                            _Session.Patient.Lifestyle = prefValLifestyle;
                        }
                        break;

                    // Both the current value and the before-autofit copy are set, so the loaded
                    // experience also serves as the baseline for later autofit runs.
                    case "HIExperience":
                        prefEnum = _Session.FindPreference("HIExperience") as PreferenceEnum;
                        if (prefEnum != null)
                        {
                            if (prefEnum.Values == null || string.IsNullOrEmpty(question.Value))
                                continue;
                            PreferenceValue prefVal = prefEnum.Values.Find(pv => pv.ID == question.Value);
                            if (prefVal == null)
                                continue;
                            _Session.Patient.HIExperience = prefVal;
                            _Session.Patient.HIExperienceBeforeAutofit = prefVal;
                        }
                        break;

                    // Circuit type is set the same way, in both the current and the before-autofit
                    // properties.
                    case "TypeOfCircuit":
                        prefEnum = _Session.FindPreference("TypeOfCircuit") as PreferenceEnum;
                        if (prefEnum != null)
                        {
                            if (prefEnum.Values == null || string.IsNullOrEmpty(question.Value))
                                continue;
                            PreferenceValue prefVal = prefEnum.Values.Find(pv => pv.ID == question.Value);
                            if (prefVal == null)
                                continue;
                            _Session.Patient.CircuitType = prefVal;
                            _Session.Patient.CircuitTypeBeforeAutofit = prefVal;
                        }
                        break;

                    case "FrequentEnvironments":
                        var frequentEnvs = new List<PreferenceValue>();
                        // The values are looked up in the FrequentEnvironments2 preference list.
                        // The result always replaces the patient's list, even when it ends up
                        // empty because the preference or its values are missing.
                        var frequentEnvironmentsPref = _Session.FindPreference("FrequentEnvironments2") as PreferenceEnum;
                        if (frequentEnvironmentsPref != null)
                        {
                            if (frequentEnvironmentsPref.Values != null)
                            {
                                // Four slots are read, taking Value1 to Value4 in order; the
                                // initial question.Value is always overwritten by the switch.
                                for (int i = 0; i < 4; i++)
                                {
                                    var id = question.Value;
                                    switch (i)
                                    {
                                        case 0:
                                            id = question.Value1;
                                            break;
                                        case 1:
                                            id = question.Value2;
                                            break;
                                        case 2:
                                            id = question.Value3;
                                            break;
                                        case 3:
                                            id = question.Value4;
                                            break;
                                    }

                                    // An ID that is not in the list falls back to "Default" for
                                    // slot 0 when Value1 is "Default", and to "None" for every
                                    // other slot.
                                    var prefValFE = frequentEnvironmentsPref.Values.Find(pv => pv.ID == id);
                                    if (prefValFE == null)
                                    {
                                        // Special case for DEFAULT.
                                        if (i == 0 && question.Value1 == "Default")
                                        {
                                            // The default for "Frequent Environments 1" is "Default".
                                            var frequentEnvironment1Pref = _Session.FindPreference(PreferenceIDs.FrequentEnvironments1.ToString()) as PreferenceEnum;
                                            // The "Default" entry is taken from the
                                            // FrequentEnvironments1 preference, because the
                                            // FrequentEnvironments2 list is not searched for it
                                            // here.
                                            if (frequentEnvironment1Pref != null && frequentEnvironment1Pref.Values != null)
                                            {
                                                prefValFE = frequentEnvironment1Pref.Values.Find(pv => pv.ID == "Default");
                                            }
                                        }
                                        else
                                        {
                                            // Default to "None"
                                            prefValFE = frequentEnvironmentsPref.Values.Find(pv => pv.ID == "None");
                                        }
                                    }
                                    // A slot whose fallback is also missing is left out, so the
                                    // list can hold fewer than four entries; for example, Value1
                                    // "Default" with no FrequentEnvironments1 preference gives no
                                    // first entry.
                                    if (prefValFE != null)
                                    {
                                        frequentEnvs.Add(prefValFE); 
                                    }
                                }
                            }
                        }
                        _Session.Patient.FrequentEnvironments = frequentEnvs;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the host fitting timestamp from a question. A null question or empty value gives
        /// null.
        /// </summary>
        private DateTimeOffset? ExtractTimestampHostData(Question question)
        {
            if (question == null || string.IsNullOrEmpty(question.Value))
                return null;

            // A value containing 'Z' is treated as a UTC timestamp and parsed culture-invariantly;
            // if parsing fails, control reaches the null return below.
            if (question.Value.Contains('Z'))
            {
                DateTimeOffset dateTime;
                if (DateTimeOffset.TryParse(question.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dateTime))
                    return dateTime;
            }
            else
            {
                // Without a 'Z', the culture stored with the question is used when present, else
                // the current UI culture ID; ConvertStringToDate returns MinValue rather than null
                // on failure.
                if (!string.IsNullOrEmpty(question.Culture))
                    return ConvertStringToDate(question.Value, question.Culture);
                else
                {
                    return ConvertStringToDate(question.Value, _StringServiceManager.GetCurrentCultureID());
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a CultureInfo without user overrides. Any failure, such as an unknown name, is
        /// reported to ExceptionHandler and gives InvariantCulture instead.
        /// </summary>
        private CultureInfo GetCultureInfo(string name)
        {
            try
            {
                return new CultureInfo(name, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return CultureInfo.InvariantCulture;
        }

        #endregion

        #endregion

        #region IFrameWorkController Members
        #region Events

        public event FuseWorkerCompletedEventHandler ResetProcessStarted;
        public event FuseWorkerCompletedEventHandler ResetProcessCompleted;

        /// <summary>
        /// PreResetStarted and PreResetCompleted bracket the detection stage that DoPreReset
        /// starts. PreResetCompleted is raised directly on detection failures and is also passed to
        /// AsyncManager as the completion handler of OnReadInfoSpace.
        /// </summary>
        public event FuseWorkerCompletedEventHandler PreResetStarted;
        public event FuseWorkerCompletedEventHandler PreResetCompleted;

        #endregion

        #region Methods - Public

        #region Reset

        /// <summary>
        /// Starts the first stage of a reset: the reset state is cleaned, the requested side and
        /// skip flag are stored, audiograms are reinitialized and asynchronous detection is begun.
        /// The rest of the work runs in the DeviceManager callbacks.
        /// </summary>
        public void DoPreReset(EarSide side, bool skipReadInfoSpace = false)
        {
            // PreResetStarted is raised with null event arguments.
            if (PreResetStarted != null)
                PreResetStarted(this, null);

            // The cleanup runs before the new side and flag are stored, so the state left by a
            // previous reset does not carry over into this one.
            this.DoResetCleanUp(false);

            this._Side = side;
            this._SkipReadInfoSpace = skipReadInfoSpace;

            this.ResetAudiograms();

            // The listeners must be attached before DetectAsync is called so that no detection
            // event is missed.
            this.AttachResetListeners();
            
            // Detection is always started for EarSide.NO_EARS; the requested side is applied only
            // when detection completes. A non-NoError return means no completion callback will
            // arrive, so cleanup and PreResetCompleted are raised here instead.
            CommunicationStatusMessage retVal = DeviceManager.DetectAsync(null, null, EarSide.NO_EARS, true);
            // On this path the listeners stay attached; the next AttachResetListeners call
            // detaches them before subscribing again.
            if (retVal != CommunicationStatusMessage.Success)
            {
                this.DoResetCleanUp(true);
                if (PreResetCompleted != null)
                    PreResetCompleted(this, new FuseWorkerCompletedEventArgs(retVal, null));
            }
        }
        private void ResetAudiograms()
        {
            _Session.ReInitializeAudiograms();
        }

        private void AttachResetListeners()
        {
            // Detaching first keeps repeated calls from subscribing the same handlers twice, which
            // would run each callback more than once.
            this.DetachResetListeners();

            DeviceManager.ProgressChanged += DeviceManager_DetectProgressChanged;
            DeviceManager.DeviceDetected += Reset_DeviceDetected;
            DeviceManager.DetectProcessCompleted += Reset_DetectProcessCompleted;
        }

        private void DetachResetListeners()
        {
            DeviceManager.ProgressChanged -= DeviceManager_DetectProgressChanged;
            DeviceManager.DeviceDetected -= Reset_DeviceDetected;

            DeviceManager.DetectProcessCompleted -= Reset_DetectProcessCompleted;
        }

        private void DeviceManager_DetectProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Detection progress is forwarded only below MAX_DETECT_PROGRESS; updates at or above
            // it are dropped, as are null arguments.
            if (ProgressChanged != null && e != null && e.ProgressPercentage < MAX_DETECT_PROGRESS)
                ProgressChanged(this, e);
        }

        /// <summary>
        /// Device detected callback for device manager module
        /// </summary>
        /// <param name="DeviceInfo"></param>
        private void Reset_DeviceDetected(DetectedDeviceInformation DeviceInfo)
        {
            // Devices that report no connected side are ignored.
            if (DeviceInfo.ConnectedSide.HasValue)
            {
                // Any side other than RIGHT_EAR is stored in the left slot. A later detection for
                // the same side overwrites the earlier one.
                if (DeviceInfo.ConnectedSide == EarSide.RIGHT_EAR)
                {
                    this._ResetDeviceRight = DeviceInfo;
                }
                else
                {
                    this._ResetDeviceLeft = DeviceInfo;
                }
            }
        }

        /// <summary>
        /// Detect process completed callback for device manager module
        /// </summary>
        /// <param name="sender">Instance of device manager</param>
        /// <param name="e">Arguments to indicate whether a detected device was found or not</param>
        private void Reset_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {

            // The handlers are detached first, so no further DeviceManager events reach the reset
            // callbacks once detection has finished.
            this.DetachResetListeners();


            CommunicationStatusMessage retVal = CommunicationStatusMessage.Success;

            try
            {
                // When no side was requested, the side is built from what was detected; for
                // example, with only a right device found, _Side becomes RIGHT_EAR, and with both
                // found it becomes the combined side.
                if (this._Side == EarSide.NO_EARS)
                {
                    if (this._ResetDeviceRight.HasValue)
                        this._Side = this._Side.GetCombinedSide(EarSide.RIGHT_EAR);

                    if (this._ResetDeviceLeft.HasValue)
                        this._Side = this._Side.GetCombinedSide(EarSide.LEFT_EAR);
                }

                // Either device(s) not found or unsufficient device(s) found
                if (this._Side == EarSide.NO_EARS ||
                    (this._Side.ContainsSide(EarSide.LEFT_EAR) && !this._ResetDeviceLeft.HasValue) ||
                    (this._Side.ContainsSide(EarSide.RIGHT_EAR) && !this._ResetDeviceRight.HasValue))
                {
                    // Reached when no side results, or when a requested ear has no detected
                    // device; for example, a LEFT_EAR request with only a right device found. The
                    // caller learns of it through PreResetCompleted with NoDeviceAttached.
                    retVal = CommunicationStatusMessage.NoDeviceAttached;
                    this.DoResetCleanUp(false);

                    if (PreResetCompleted != null)
                        PreResetCompleted(this, new FuseWorkerCompletedEventArgs(retVal, null));
                    return;
                }

                // Validation runs only once every requested ear has a detected device.
                retVal = ValidateDeviceForReset();
                if (retVal != CommunicationStatusMessage.Success)
                {
                    this.DoResetCleanUp(true);
                }

                // OnReadInfoSpace runs through AsyncManager with the controller's progress
                // handler, and PreResetCompleted is passed as its completion handler.
                AsyncManager.Run(this.OnReadInfoSpace, this.ProgressChanged, this.PreResetCompleted, false);
            }
            catch (Exception ex)
            {
                // Exceptions raised while resolving the side or starting the work are reported to
                // ExceptionHandler rather than rethrown.
                ExceptionHandler.HandleException(ex);
                if (retVal == CommunicationStatusMessage.Success)
                {
                    retVal = CommunicationStatusMessage.GeneralFailure;
                }
            }
        }

        /// <summary>
        /// Background work for the reset: it connects the detected devices for the resolved side
        /// and, unless skipping was requested, reads their info space. The status is returned
        /// through e.Result.
        /// </summary>
        private void OnReadInfoSpace(object sender, DoWorkEventArgs e)
        {
            if (e != null)
            {

                CommunicationStatusMessage retVal = CommunicationStatusMessage.GeneralFailure;

                try
                {
                    // Only devices on ears included in _Side are passed to ConnectSync; the other
                    // argument is null.
                    var detectedDeviceRight = this._Side.ContainsSide(EarSide.RIGHT_EAR) ? this._ResetDeviceRight : null;
                    var detectedDeviceLeft = this._Side.ContainsSide(EarSide.LEFT_EAR) ? this._ResetDeviceLeft : null;
                    retVal = this.DeviceManager.ConnectSync(detectedDeviceRight, detectedDeviceLeft);

                    if (retVal == CommunicationStatusMessage.Success)
                    {
                        // The progress message is shown only after a successful connection, and
                        // the info space is read only when _SkipReadInfoSpace is false.
                        UpdateResetProgress(this.GetString("3956"));
                        if (!_SkipReadInfoSpace)
                            DeviceManager.ReadInfoSpace(_Side);
                    }
                }
                catch (Exception ex)
                {
                    retVal = CommunicationStatusMessage.GeneralFailure;
                    ExceptionHandler.HandleException(ex);
                    // On any exception the status becomes GeneralFailure and SynchronizeRelease is
                    // called for the same side.
                    SynchronizeRelease(_Side);
                }

                // The result is set on every path where e is non-null, including the failure
                // paths.
                e.Result = retVal;
            }
        }

        #endregion

        #endregion
        #endregion
    }
}
