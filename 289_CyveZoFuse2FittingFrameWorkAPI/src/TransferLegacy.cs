/*
 * Converts a legacy fitting file, already loaded into the session's FittingDataFactory, into
 * ActiveProduct objects and related session data. GetLegacyActiveProduct handles one ear at a
 * time. It reads that ear's ActiveProductElement, deserializes the stored product XML and loads
 * instrument features and a static list of base environments. It then copies HI feature values,
 * manual-control events, program environments, gain, MPO and Satisfy curves, and accessories
 * across. Legacy environment IDs are translated by GetMappedLegacyEnvironmentId before lookup, and
 * the static environment list must be filled by InitializeLegacyAPSupportedEnv before the program
 * loops or GetEnvironment's Restaurant fallback read it. Other extension methods read single
 * values from the same data: the fitting rule, coupler type, session notes and an E2E flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.Common;
using System.Xml.Linq;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.HostData.FittingDataSerialization;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using FeatureData = DRANOZA.Patients.Interfaces.Data.Serialization.Product.LegacyFeature;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Holds no instance state; every member is static. Most internal members are extension methods
    /// on FittingData or ISession that read the legacy data only when session.FittingDataFactory is
    /// a FittingDataFactory, and return a default otherwise.
    /// </summary>
    internal static class TransferLegacy
    {
        #region Fields

        /// <summary>
        /// Substrings searched for in the upper-cased CorfigConfiguration value by GetCouplerType;
        /// a match on any of these four selects CouplerUponInitialhit.
        /// </summary>
        private const string TWOCCValue = "TWOCC";
        private const string TwoCCValue = "2CC";
        private const string SevenElevenValue = "711";
        private const string OESValue = "OES";
        /// <summary>
        /// Element and attribute names read from the legacy XML; XML_SATISFYENABLED is also the
        /// feature ID looked up in the APE feature list.
        /// </summary>
        private const string XML_VALUE = "Value";
        private const string XML_ID = "ID";
        private const string XML_SATISFYENABLED = "Satisfy.Enabled";
        private const string XML_HIFEATURES = "HIFeatures";
        /// <summary>
        /// Prefixes stripped from TSG.NaturalSound values before matching, so "Left.X" and
        /// "Right.X" both select the value with ID "X".
        /// </summary>
        private const string TSG_RIGHT_SIDE = "Right.";
        private const string TSG_LEFT_SIDE = "Left.";
        /// <summary>
        /// Accessory type names compared with the legacy accessory Type string in
        /// GetLegacyAccessories to decide between unpairing and pairing by serial number.
        /// </summary>
        private const string _RemoteControl = "RemoteControl";
        private const string _RemoteControl2 = "RemoteControl2";
        private const string _BTB = "BTB";
        private const string _SAS = "SAS";
        private const string _SpouseMicrophone = "SpouseMicrophone";
        private const string _SpouseMicrophone2 = "SpouseMicrophone2";
        private const string _SpouseMicrophone2Pro = "SpouseMicrophone2Pro";
        private const string _SpouseMicrophone2Micro = "SpouseMicrophone2Micro";
        private const string _BLE = "BLE";
        /// <summary>
        /// Serial number that marks an accessory as not paired; BLE, remote and BTB records with
        /// this serial are left in their constructed state instead of being unpaired.
        /// </summary>
        private const string _SerialNumberUnPaired = "0";
        /// <summary>
        /// Environment name that several legacy IDs collapse to in GetMappedLegacyEnvironmentId,
        /// and the name GetEnvironment and InitializeLegacyActiveProduct check for.
        /// </summary>
        private const string _EnvironmentNameBasic = "Basic";
        /// <summary>
        /// Static cache of base environments shared by every call in the process. GetEnvironment
        /// and InitializeLegacyActiveProduct read it directly, so InitializeLegacyAPSupportedEnv
        /// has to have run before them.
        /// </summary>
        static List<DomainEnvironment> _BaseEnvironmentsForLegacyTransfer;
        /// <summary>
        /// Algo package the cache was built for. It is null until the first load, so the first
        /// comparison in InitializeLegacyAPSupportedEnv always reloads the cache.
        /// </summary>
        static XPlatform.BleIdentifier.AlgoPackage? _BaseEnvironmentsAlgoPackage;
        #endregion

        /// <summary>
        /// Converts Feedback Manager data to a new Active Product In SOlo Admin using legacy rules and data.
        /// </summary>
        /// <param name="fittingData"></param>
        /// <param name="session"></param>
        /// <param name="side"></param>
        /// <param name="algoPackage"></param>
        /// <returns></returns>
        internal static ActiveProduct GetLegacyActiveProduct(this FittingData fittingData, ISession session, EarSide side, XPlatform.BleIdentifier.AlgoPackage algoPackage)
        {
            // Local Variables
            ActiveProduct activeproduct = null;

            // Abort Conditions
            if (fittingData == null || session == null || !side.IsMonaural()) return activeproduct;

            // Attempt to get the APE from Feedback Manager
            var ape = session.GetLegacyAPElement(side);

            // Abort Condition
            if (ape == null) return activeproduct;

            // Create the ActiveProduct from the APE in Feedback Manager
            activeproduct = CreateLegacyActiveProductFromAPE(session, side);

            // Initialize the Active Product
            InitializeLegacyActiveProduct(session, activeproduct, ape, algoPackage);

            // Transfer the Hi Features and Values
            TransferAPEHIFeaturesToAP(session, ape, activeproduct);

            // Runs after the HI feature transfer, which removed every AP feature missing from the
            // legacy file and set values on the rest. This step then adds back legacy button
            // events that the AP lacks or holds with no selected value.
            ProcessManualContols(ape, activeproduct);

            // Synchronize the Programs and Environments in the Active Product
            TransferAPEProgramsAndFeaturesToAP(session, ape.Programs, activeproduct, false);
            // Accessory programs take the same path with isAccessory true. They are matched by
            // position rather than by ProgramIndex, and missing ones are created with indexes 5 to
            // 7.
            TransferAPEProgramsAndFeaturesToAP(session, ape.AccessoryPrograms, activeproduct, true);

            // Sync the accessories to the AP
            activeproduct.Accessories = GetLegacyAccessories(session, side);

            // Legacy Cloud Merge Rule numbers
            activeproduct.SatisfyPerDay = (short)ape.SatisfyPerDay;
            // Satisfy counters are narrowed to short on assignment.
            activeproduct.SatisfyDurationPeriod = (short)ape.SatisfyDurationPeriod;
            activeproduct.SerialNumber = ape.SerialNumber;
            activeproduct.IsFlexDevice = false;
            // Network addresses are stored as their ToString form.
            activeproduct.NetworkAddress = ape.NetworkAddress.ToString();
            activeproduct.OtherNetworkAddress = ape.OtherNetworkAddress.ToString();
            // Satisfy Enabled Hack
            if (ape.Features != null)
            {

                // IsSatisfyEnabled is only overwritten when the legacy feature list contains
                // Satisfy.Enabled; otherwise the value set while creating and initializing the AP
                // is kept.
                var satisfyData = ape.Features.FirstOrDefault((f) => { return f.ID == XML_SATISFYENABLED; });
                if (satisfyData != null)
                {
                    //Do not transfer this if this does not exist
                    activeproduct.IsSatisfyEnabled = GetSatisfyEnabled(ape);
                }
            }
            // Null comes back when an input is missing, the side is not monaural or the file has
            // no element for that side.
            return activeproduct;
        }

        /// <summary>
        /// Normalizes button events in the APE itself, then adds manual control features to the AP.
        /// The rename changes the loaded legacy data in place, so later reads from the same session
        /// see the VolumeUp IDs.
        /// </summary>
        private static void ProcessManualContols(ActiveProductElement activeProductElement, ActiveProduct apSrc)
        {
            if (activeProductElement == null) return;

            // A lot of older devices used OK button for navigation but lot of software did not handle this event, so we emulate volume up for these devices.
            HandleMilanoButtonSupport(activeProductElement);

            //Ripple the new Manual controls into previous flex apes...
            AddManualControlFeature(activeProductElement, apSrc);
        }

        /// <summary>
        /// Adds legacy manual-control features that the AP lacks. Example: a legacy
        /// Os.ButtonShortEvent with value V and no such AP feature gives a new Enum feature whose
        /// only value, and selected value, has ID V.
        /// </summary>
        private static void AddManualControlFeature(ActiveProductElement activeProductElement, ActiveProduct apSrc)
        {
            if (activeProductElement == null || apSrc == null) return;
            foreach (var featureData in activeProductElement.Features)
            {

                // Matched by exact feature ID; the first match wins.
                var feature = apSrc.Features.FirstOrDefault(f => f.FeatureID == featureData.ID);

                // A feature the AP already holds with a selected value keeps it; legacy data never
                // overrides it here.
                if (feature != null && feature.FeatureValue != null)
                {
                    continue;

                }
                if (IsManualControlFeature(featureData.ID))
                {
                    // Add in new Mnaual control features because the files are legacy FLEX files
                    var tempFeature = new Feature();
                    tempFeature.FeatureID = featureData.ID;
                    tempFeature.DataType = FeatureDataType.Enum;
                    // The legacy value string becomes the FeatureValueId of a bare FeatureValue
                    // with no other fields set.
                    var fv = new FeatureValue();
                    fv.FeatureValueId = featureData.Value;

                    // Feature absent from the AP: the new feature built above is added.
                    if (feature == null)
                    {
                        tempFeature.FeatureValues.Add(fv);
                        tempFeature.FeatureValue = fv;
                        apSrc.Features.Add(tempFeature);
                        continue;
                    }
                    else if (featureData.ID == "Os.VolumeDownLongEvent")
                    {
                        // Reached only for Os.VolumeDownLongEvent when the AP has it with a null
                        // value: the legacy value is appended and selected. The other five IDs in
                        // that state are left untouched, and tempFeature is discarded.
                        feature.FeatureValues?.Add(fv);
                        feature.FeatureValue = fv;
                    }


                }
            }
        }

        /// <summary>
        /// Condition introduced to handle intermediate situation
        /// where the AP does not have the new features.
        /// </summary>
        /// <param name="fittingData"></param>
        /// <param name="session"></param>
        /// <param name="apSrc"></param>
        /// <param name="apDest"></param>
        internal static void AddMissingFeatures(this FittingData fittingData, ISession session, ActiveProduct apSrc, ActiveProduct apDest)
        {

            // The legacy element is chosen by apSrc's ear side; a side with no element leaves
            // apDest untouched.
            var apeSrc = session.GetLegacyAPElement(apSrc.EarSide);
            if (apeSrc == null) return;

            foreach (var featureData in apeSrc.Features)
            {
                // Only legacy features that apSrc lacks are considered; their values go into the
                // feature of the same ID in apDest.
                var feature = apSrc.Features.FirstOrDefault(f => f.FeatureID == featureData.ID);

                if (feature == null)
                {
                    // Deisgn review before extending any migration fixes into already shipped Features
                    var gFeature = apDest.Features.FirstOrDefault(f => f.FeatureID == featureData.ID);
                    // Features that apDest lacks as well are skipped; nothing is created.
                    if (gFeature != null)
                    {
                        // Add Missing Features
                        TransferFeature(gFeature, featureData);
                    }

                }

            }
        }

        /// <summary>
        /// True only for the six exact, case-sensitive Os.* volume and button event IDs; null or
        /// any other string gives false.
        /// </summary>
        internal static bool IsManualControlFeature(string featureID)
        {
            bool retVal = false;
            if (featureID == "Os.VolumeDownLongEvent"
              || featureID == "Os.VolumeDownShortEvent"
              || featureID == "Os.VolumeUpLongEvent"
              || featureID == "Os.VolumeUpShortEvent"
              || featureID == "Os.ButtonLongEvent"
              || featureID == "Os.ButtonShortEvent"
              )
            {
                retVal = true;

            }
            return retVal;
        }

        /// <summary>
        /// Transfer the session notes.
        /// </summary>
        /// <param name="fittingData"></param>
        /// <param name="session"></param>
        internal static void AddSessionNotes(this FittingData fittingData, ISession session)
        {
            // Copies notes and subject from the file's Others section. When the factory is of
            // another type or Others is null, the session notes stay as they were.
            if (session.FittingDataFactory is FittingDataFactory factory)
                if (factory.FittingData?.Others != null)
                {
                    session.Notes = factory.FittingData.Others.SessionNotes;
                    session.NotesSubject = factory.FittingData.Others.SessionNotesSubject;
                }
        }


        /// <summary>
        /// Checks if Milano button supported ,If so will convert OK to VolumeUp 
        /// </summary>
        /// <param name="activeProductElement"></param>
        internal static void HandleMilanoButtonSupport(ActiveProductElement activeProductElement)
        {
            if (activeProductElement != null)
            {
                // The two button events are renamed to the volume-up IDs only when all four
                // checked events exist, so the lookups below always find their feature. The
                // feature objects are renamed in place and keep their values.
                if (IsMilanoButtonSupport(activeProductElement))
                {
                    var volumeUpLongEvent = activeProductElement.Features.FirstOrDefault((f) => { return f.ID == "Os.ButtonLongEvent"; });
                    volumeUpLongEvent.ID = "Os.VolumeUpLongEvent";

                    var volumeUpShortEvent = activeProductElement.Features.FirstOrDefault((f) => { return f.ID == "Os.ButtonShortEvent"; });
                    volumeUpShortEvent.ID = "Os.VolumeUpShortEvent";

                }
            }
        }
        /// <summary>
        /// True only when the APE has VolumeDownLong, ButtonLong, VolumeDownShort and ButtonShort
        /// events; the volume-up events are not checked. A null APE gives false.
        /// </summary>
        internal static bool IsMilanoButtonSupport(ActiveProductElement activeProductElement)
        {
            bool isMilano = false;
            if (activeProductElement != null)
            {
                var volumeDownLongEvent = activeProductElement.Features.FirstOrDefault((f) => { return f.ID == "Os.VolumeDownLongEvent"; });
                if (volumeDownLongEvent != null)
                {
                    var buttonLongEvent = activeProductElement.Features.FirstOrDefault((f) => { return f.ID == "Os.ButtonLongEvent"; });
                    if (buttonLongEvent != null)
                    {
                        var volumeDownShortEvent = activeProductElement.Features.FirstOrDefault((f) => { return f.ID == "Os.VolumeDownShortEvent"; });
                        if (volumeDownShortEvent != null)
                        {
                            var buttonShortEvent = activeProductElement.Features.FirstOrDefault((f) => { return f.ID == "Os.ButtonShortEvent"; });
                            if (buttonShortEvent != null)
                            {
                                isMilano = true;
                            }
                        }

                    }

                }
            }
            return isMilano;
        }



        /// <summary>
        /// Find the FM FittingRule corresponding with the ID.
        /// </summary>
        /// <remarks>
        /// The ID is persisted at earSide child ptogram level, but the FittingRule itself 
        /// is only persisted on the fittingData itself.
        /// </remarks>
        /// <param name="fittingData"></param>
        /// <param name="session"></param>
        /// <param name="fittingRuleID"></param>
        /// <param name="fittingRuleOffsets"></param>
        /// <returns>The FittingRuleType or 0 as the default.</returns>
        internal static FittingRuleTypes GetFittingRule(this FittingData fittingData, ISession session, ref short fittingRuleID, ref CurveCollection fittingRuleOffsets)
        {
            // Defaults returned when no legacy data is found: PassThrough, ID 0 and no offsets.
            // The ref arguments are reset even when nothing is read.
            FittingRuleTypes fittingRule = FittingRuleTypes.PassThrough;
            fittingRuleID = 0;
            fittingRuleOffsets = null;


            if (session.FittingDataFactory is FittingDataFactory factory)
            {
                if (factory.FittingData != null)
                {
                    ProgramData programDataElement = null;

                    // Only the first active product and its first program are read, whichever ear
                    // that product belongs to.
                    if (factory.FittingData.ActiveProducts.Count > 0 && factory.FittingData.ActiveProducts[0] != null)
                    {
                        programDataElement = factory.FittingData.ActiveProducts[0].Programs[0];

                        if (programDataElement != null)
                        {
                            // BaseTypeId is parsed with Int16.Parse and cast to the enum, so a
                            // non-numeric value throws FormatException.
                            fittingRule = (FittingRuleTypes)Int16.Parse(programDataElement.FittingRule.BaseTypeId);
                            // An ID that fits in Int16 is used directly; for example, "12" gives
                            // 12. An ID that is numeric but too large, such as "70000", gets a
                            // fresh ID from the session's FittingRuleManager. A non-numeric ID
                            // leaves fittingRuleID at 0 after the failed TryParse.
                            if (Int16.TryParse(programDataElement.FittingRule.ID, out fittingRuleID) == false)
                            {
                                Int64 trylongValue;
                                if (Int64.TryParse(programDataElement.FittingRule.ID, out trylongValue))
                                {
                                    fittingRuleID = session.FittingRuleManager.GenerateID();
                                }
                            }
                            // Offsets become one Offset curve per dB level.
                            fittingRuleOffsets = GetLegacyFittingRuleOffsetsCurve(programDataElement.FittingRule.Offsets);
                        }

                    }
                }
            }

            return fittingRule;
        }

        /// <summary>
        /// Builds one Offset curve per legacy DBLevel. Each curve is tagged with the input level
        /// derived from its Level name and gets its frequency/dB pairs in file order. Null offsets
        /// give null, not an empty collection.
        /// </summary>
        private static CurveCollection GetLegacyFittingRuleOffsetsCurve(Offsets offsets)
        {
            // This procedure only works with one Active Product
            CurveCollection offsetCurves = null;


            if (offsets != null)
            {
                offsetCurves = new CurveCollection();
                foreach (var dBLevel in offsets.DBLevel)
                {
                    string dbLevel = dBLevel.Level;
                    DomainCurve dbLevelCurve = new DomainCurve(CurveType.Offset);
                    dbLevelCurve.SoundInputLevel = GetInputLevelForDBLevel(dbLevel);
                    foreach (var curvePoint in dBLevel.Pairs)
                    {
                        // Frequency is narrowed to Int16 for the DomainPoint.
                        DomainPoint point = new DomainPoint((Int16)curvePoint.Frequency, curvePoint.Db);
                        dbLevelCurve.CurvePoints.Add(point);
                    }
                    offsetCurves.Add(dbLevelCurve);
                }
            }

            return offsetCurves;
        }


        /// <summary>
        /// Returns the CouplerType based on the LegacyProduct value of "26"
        /// </summary>
        /// <param name="fittingData"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        internal static CouplerTypes GetCouplerType(this FittingData fittingData, ISession session)
        {
            // NotRequired is the result for missing data, for a missing or empty
            // CorfigConfiguration feature, and for a value containing none of the four substrings.
            CouplerTypes couplerType = CouplerTypes.NotRequired;

            if (session.FittingDataFactory is FittingDataFactory factory)
            {
                // Only the first active product is read.
                if (factory.FittingData?.ActiveProducts[0] != null)
                {
                    if (factory.FittingData.ActiveProducts[0].Features != null)
                    {
                        FeatureData cFeature = factory.FittingData.ActiveProducts[0].Features.FirstOrDefault((f) => { return f.ID == "CorfigConfiguration"; });
                        if (cFeature != null)
                        {
                            if (!string.IsNullOrEmpty(cFeature.Value))
                            {
                                // Matching is by substring and ignores case through ToUpper.
                                // Example: "oes-coupler" becomes "OES-COUPLER", contains OES and
                                // gives CouplerUponInitialhit; "NONE" gives NotRequired.
                                string val = cFeature.Value.ToUpper();

                                //Fuse 1 : 2CC
                                //Fuse 1 : TWOCC
                                //Fuse 3 : CouplerUponInitialhit
                                if (val.Contains(TwoCCValue) || val.Contains(TWOCCValue))
                                {
                                    couplerType = CouplerTypes.CouplerUponInitialhit;
                                }

                                //Fuse 1 : OES
                                //Fuse 1 : 711
                                //Fuse 3 : CouplerUponInitialhit
                                else if (val.Contains(OESValue) || val.Contains(SevenElevenValue))
                                {
                                    couplerType = CouplerTypes.CouplerUponInitialhit;
                                }
                                else
                                {
                                    couplerType = CouplerTypes.NotRequired;
                                }

                            }
                        }
                    }
                }
            }

            return couplerType;
        }

        /// <summary>
        /// Returns the Satisfy enabled flag.
        /// </summary>
        /// <param name="activeProductElement"></param>
        /// <returns> True if the satisfy is enabled.</returns>
        private static bool GetSatisfyEnabled(ActiveProductElement activeProductElement)
        {
            // Reads the first Satisfy.Enabled feature; the only caller invokes this after
            // confirming that such a feature exists.
            bool bSatisfyEnabled = false;

            string strSatisfyEnabled = activeProductElement.Features.FirstOrDefault((fd) => { return fd != null
                                                            && fd.ID == XML_SATISFYENABLED; }).Value.ToString();

            //Set strSatisfyEnable to false if instrument is "not enabled" in the earmold selection of the Fitting Client
            if (!string.IsNullOrEmpty(strSatisfyEnabled))
            {
                // Only "true", in any case, enables Satisfy. Example: "TRUE" gives true; "1",
                // "yes" or an empty value give false.
                if (strSatisfyEnabled.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    bSatisfyEnabled = true;
                }
            }



            return bSatisfyEnabled;
        }
        /// <summary>
        /// Turns legacy accessory records into FuseAccessory objects and sets their pairing state.
        /// Returns null, not an empty collection, when the factory, the data or the accessory list
        /// is missing, or when no record has both a serial number and a type.
        /// </summary>
        private static FuseAccessoriesCollection GetLegacyAccessories(ISession session, EarSide side)
        {

            if (session.FittingDataFactory is FittingDataFactory factory)
            {
                if (factory.FittingData?.Others?.Accessories != null)
                {
                    var accessories = new List<FuseAccessory>();
                    foreach (var accessoryData in factory.FittingData.Others.Accessories)
                    {
                        // Records lacking either a serial number or a type are skipped entirely.
                        if (!string.IsNullOrEmpty(accessoryData.SerialNumber) && !string.IsNullOrEmpty(accessoryData.Type))
                        {
                            FuseAccessory tempAccessory = null;
                            // BLE accessories also carry name, address and byte info. Every type
                            // string goes through Enum.Parse, so a name that is not in
                            // FuseAccessoryType throws ArgumentException.
                            if (accessoryData.Type == _BLE)
                            {
                                tempAccessory = new FuseAccessory((XPlatform.Common.FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accessoryData.Type), accessoryData.BLEName, accessoryData.BLEAddress, accessoryData.BLEByteInfo);
                            }
                            else
                            {
                                tempAccessory = new FuseAccessory((XPlatform.Common.FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accessoryData.Type));
                            }

                            if (tempAccessory != null)
                            {
                                // A BLE, RemoteControl, RemoteControl2 or BTB record with a serial
                                // other than "0" is unpaired. With serial "0" it falls to the next
                                // test, which does not list these types, so the accessory keeps
                                // its constructed state.
                                if (accessoryData.SerialNumber != _SerialNumberUnPaired
                                    && (accessoryData.Type == _BLE || accessoryData.Type == _RemoteControl || accessoryData.Type == _RemoteControl2 || accessoryData.Type == _BTB))
                                    tempAccessory.UnPair();
                                else if (accessoryData.Type == _SAS || accessoryData.Type == _SpouseMicrophone || accessoryData.Type == _SpouseMicrophone2
                                     || accessoryData.Type == _SpouseMicrophone2Pro || accessoryData.Type == _SpouseMicrophone2Micro)
                                {
                                    // SAS and spouse microphone types are paired by numeric
                                    // serial. Example: "123456" pairs with 123456; "A12" fails to
                                    // parse, is logged and the accessory is unpaired. Types not
                                    // named in either test reach no branch and are added as
                                    // constructed.
                                    long snLong = 0;
                                    if (Int64.TryParse(accessoryData.SerialNumber, out snLong))
                                        tempAccessory.Pair(snLong);
                                    else
                                    {
                                        CyveZoLogger.Instance.Log($"Accessory:: Accessory {tempAccessory.Type} {accessoryData.SerialNumber} cannot be parsed to long. Unpairing accessory.", Category.Accessory);
                                        tempAccessory.UnPair();
                                    }
                                }
                            }

                            accessories.Add(tempAccessory);
                        }
                    }

                    if (accessories.Count > 0)
                        return new FuseAccessoriesCollection(accessories);
                }
            }
            return null;

        }



        #region Initialize Accessories

        /// <summary>
        /// Will remove the Accessory Programs from all the snapshots and initialize them for the first one.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="apePrograms"> OBservable collection of ProgramData</param>
        /// <param name="activeProduct"></param>
        /// <param name="isAccessory"> True if its an accessory program</param>
        private static void TransferAPEProgramsAndFeaturesToAP(ISession session, ObservableCollection<ProgramData> apePrograms, ActiveProduct activeProduct, bool isAccessory)
        {

            // Synchronize the Program Collection
            SynchronizeAPEProgramsToAP(session, apePrograms, activeProduct, isAccessory);

            // Synchronize the Program Features and Values
            SynchronizeAPEProgramFeaturesToAP(session, apePrograms, activeProduct, isAccessory);

        }

        /// <summary>
        /// Copies environment, features, curves and the auto-relate flag from each legacy program
        /// into the matching AP program. It runs after SynchronizeAPEProgramsToAP, which adds or
        /// removes AP programs so that the lists line up before they are indexed here.
        /// </summary>
        private static void SynchronizeAPEProgramFeaturesToAP(ISession session, ObservableCollection<ProgramData> apePrograms,
                                                               ActiveProduct activeProduct, bool isAccessory)
        {
            // Transfer each of the Program Features
            if (activeProduct == null || apePrograms == null) return;
            // For accessories the index is the position in the legacy list, advanced at the end of
            // each pass. For regular programs the legacy ProgramIndex is used directly as the
            // index into AvailablePrograms.
            int currentIndex = 0;
            foreach (var pg in apePrograms)
            {
                if (!isAccessory) currentIndex = pg.ProgramIndex;

                // Get the Program 
                IProgram tempProgram = null;

                tempProgram = isAccessory ? activeProduct.AccessoryPrograms[currentIndex] : activeProduct.AvailablePrograms[currentIndex];

                if (tempProgram != null && pg.Environment != null)
                {

                    // Get the Environment and set the EnvironmentId
                    DomainEnvironment environment = GetEnvironment(activeProduct, pg.Environment.ID);

                    // Programs whose legacy environment cannot be resolved in the AP keep their
                    // features, curves and auto-relate flag unchanged.
                    if (environment != null)
                    {
                        tempProgram.EnvironmentId = environment.EnvironmentID;
                        // Add the program features from the Environment
                        SetAPEFeaturesToAP(activeProduct, pg, tempProgram);
                        // Curves are applied after the features. MPO is always replaced; gains and
                        // Satisfy start gains are replaced only when the legacy program has them.
                        SetLegacyMPOToTempProgram(pg, tempProgram);
                        SetLegacyGainToTempProgram(pg, tempProgram);
                        SetLegacySatisfyToTempProgram(pg, tempProgram);

                        tempProgram.IsAutorelated = pg.AutoRelate;

                    }
                }

                if (isAccessory) currentIndex++;
            }
        }

        /// <summary>
        /// Set the Legacy Program Satisfy start gains
        /// </summary>
        /// <param name="programdata"></param>
        /// <param name="program"></param>
        private static void SetLegacySatisfyToTempProgram(ProgramData programdata, IProgram program)
        {

            // SatisfyStartGains
            // Convert the basic data to the new Program object
            if (programdata.SatisfyStartGains != null)
            {
                // One Gain curve per legacy DBLevel, with the input level taken from its Level
                // name. The same collection object is passed to both SatisfyStartGains and
                // SatisfyInitialStartGains.
                CurveCollection gains = new CurveCollection();
                foreach (var dBLevel in programdata.SatisfyStartGains.DBLevel)
                {
                    string dbLevel = dBLevel.Level;
                    DomainCurve dbLevelCurve = new DomainCurve(CurveType.Gain);
                    dbLevelCurve.SoundInputLevel = GetInputLevelForDBLevel(dbLevel);
                    foreach (var curvePoint in dBLevel.Pairs)
                    {
                        DomainPoint point = new DomainPoint((Int16)curvePoint.Frequency, curvePoint.Db);
                        dbLevelCurve.CurvePoints.Add(point);
                    }
                    gains.Add(dbLevelCurve);
                }
                program.SatisfyStartGains = gains;
                program.SatisfyInitialStartGains = gains;
            }


        }


        /// <summary>
        /// Replaces the program's gains with one Gain curve per legacy DBLevel; a null Gains block
        /// leaves the existing gains in place.
        /// </summary>
        private static void SetLegacyGainToTempProgram(ProgramData programdata, IProgram program)
        {
            // Gains
            if (programdata.Gains != null)
            {
                CurveCollection gains = new CurveCollection();
                foreach (var dBLevel in programdata.Gains.DBLevel)
                {
                    string dbLevel = dBLevel.Level;
                    DomainCurve dbLevelCurve = new DomainCurve(CurveType.Gain);
                    dbLevelCurve.SoundInputLevel = GetInputLevelForDBLevel(dbLevel);
                    foreach (var curvePoint in dBLevel.Pairs)
                    {
                        DomainPoint point = new DomainPoint((Int16)curvePoint.Frequency, curvePoint.Db);
                        dbLevelCurve.CurvePoints.Add(point);
                    }
                    gains.Add(dbLevelCurve);
                }
                program.Gains = gains;
            }
        }

        /// <summary>
        /// Maps legacy level names to input levels, folding two names into Medium and two into
        /// Loud. Example: "DB70" gives Medium; "DB60" or null gives Unknown.
        /// </summary>
        private static InputLevel GetInputLevelForDBLevel(string dbLevel)
        {

            switch (dbLevel)
            {
                case "DB50":
                    return InputLevel.Soft;
                case "DB65":
                case "DB70":
                    return InputLevel.Medium;
                case "DB80":
                case "DB90":
                    return InputLevel.Loud;
                default:
                    return InputLevel.Unknown;
            }
        }

        /// <summary>
        /// Builds a single MPO curve from the legacy frequency/dB pairs and assigns it to the
        /// program. programdata.MPO has to be non-null because it is enumerated without a check.
        /// </summary>
        private static void SetLegacyMPOToTempProgram(ProgramData programdata, IProgram program)
        {
            // Transfer the MPO DBLevel Curves
            CurveCollection MPOcurves = new CurveCollection();
            DomainCurve MPOdbLevelCurve = new DomainCurve(CurveType.MPO);
            foreach (var curvePoint in programdata.MPO)
            {
                DomainPoint point = new DomainPoint((Int16)curvePoint.Frequency, curvePoint.Db);
                MPOdbLevelCurve.CurvePoints.Add(point);
            }
            program.MPO = MPOdbLevelCurve;
        }

        /// <summary>
        /// Will add the Environment Features to the active product test 
        /// and will set their values. Should only be used for intial configuration.
        /// 
        /// </summary>
        /// <param name="activeProduct">Active product to add the environment SpecificFeatures</param>
        /// <param name="programdata">Program Data containing the Environment and user value settings</param>
        /// <param name="program">Program to receive the environment features</param>
        private static void SetAPEFeaturesToAP(ActiveProduct activeProduct, ProgramData programdata, IProgram program)
        {
            // Nothing changes when any input, the legacy environment or its feature list is
            // missing.
            if (activeProduct == null || programdata == null || programdata.Environment == null
                                        || programdata.Environment.Features == null || program == null)
                return;

            // Do a lookup to get the total set of environments.
            DomainEnvironment environment = GetEnvironment(activeProduct, programdata.Environment.ID);


            // The environment is resolved from the AP's supported list after ID remapping, so a
            // legacy ID the AP cannot resolve leaves the program's features as they were.
            if (environment != null)
            {
                // Clear Features
                program.Features.Clear();
                // The program's features were cleared just above. Afterwards the program holds
                // only the environment features that had a legacy entry with a non-empty value,
                // plus any steering flag added below.
                foreach (var featureData in programdata.Environment.Features)
                {
                    string remappedFeatureId = featureData.ID;
                    // Both legacy directionality IDs map onto the single Directionality feature.
                    // The original ID is still used for the TSG.Steering test and in the log text.
                    if (featureData.ID == "NaturalDirectionality" || featureData.ID == "AdaptiveDirectionality")
                    {
                        remappedFeatureId = "Directionality";
                    }

                    // TSG.Enabled values are logged under the PhaseInversion category before the
                    // normal lookup.
                    if (featureData.ID == "TSG.Enabled")
                    {
                        CyveZoLogger.Instance.Log($"LegacyTransfer:: *** ProgramData for TsgEnabled for " +
                                                   $" Side = {program.Side} for Program ID = {program.ProgramIndex} Feature {"TSG.Enabled"}" +
                                                   $" value {featureData.Value}.", Category.PhaseInversion);
                    }

                    // The environment's Feature serves only as a template: new Feature(feature) is
                    // built from it below, and that new object receives the legacy value.
                    Feature feature = environment.Features.FirstOrDefault((f) =>
                    {
                        //Feed the accessory features in the datapacket with program features
                        if (f != null)
                        {
                            return f.FeatureID == remappedFeatureId;
                        }
                        return false;

                    });

                    // Legacy entries with an empty value are skipped; because the list was
                    // cleared, that feature is then absent from the program.
                    if ((feature) != null && !string.IsNullOrEmpty(featureData.Value))
                    {
                        Feature newFeature = new Feature(feature);
                        object val = featureData.Value;
                        if (newFeature is Feature)
                        {
                            if (newFeature.DataType == FeatureDataType.Enum)
                            {
                                // A Directionality value unknown to the environment gets a
                                // FeatureValue from GetLegacyDirectionalityFeatureValue. That
                                // value is never null, carries the legacy string as its ID, and is
                                // added to the new feature and selected.
                                if (remappedFeatureId == "Directionality" && newFeature.FeatureValues.FirstOrDefault((fv) =>
                                                                                                          {
                                                                                                              return fv != null && fv.FeatureValueId == featureData.Value;
                                                                                                          }) == null)
                                {
                                    //Hack for Focus ear and Monitor Ear feature values going away if not Binaural...
                                    FeatureValue newFV;

                                    GetLegacyDirectionalityFeatureValue(featureData.Value, out newFV);

                                    if (newFV != null)
                                    {
                                        newFeature.FeatureValues.Add(newFV);
                                        CyveZoLogger.Instance.Log("TransferSettings Enum Directionality  LegacyFeature = " + featureData.Value, Category.LegacyTransfer);
                                        newFeature.FeatureValue = newFeature.FeatureValues.FirstOrDefault((fv) => { return fv != null && fv.FeatureValueId == featureData.Value; });

                                        if (newFeature.FeatureValue == null)
                                        {
                                            newFeature.FeatureValue = newFeature.FeatureValues.FirstOrDefault((fv) => { return fv != null && fv.RatatoskID == featureData.Value; });
                                        }

                                    }
                                }
                                else if (remappedFeatureId == "TSG.NaturalSound")
                                {
                                    // TSG.NaturalSound values lose their Left./Right. prefix
                                    // before being matched by FeatureValueId.
                                    GetLegacyTSGNatucyveZoFeatureValue(newFeature, featureData.Value);
                                }
                                else
                                {
                                    CyveZoLogger.Instance.Log("TransferSettings Enum LegacyFeature = " + featureData.Value, Category.LegacyTransfer);
                                    // Other enum values are matched first by FeatureValueId, then
                                    // by RatatoskID. With no match, FeatureValue is assigned null
                                    // and the feature is still added.
                                    newFeature.FeatureValue = newFeature.FeatureValues.FirstOrDefault((fv) =>
                                                                                                           {
                                                                                                               return fv != null && fv.FeatureValueId == featureData.Value;
                                                                                                           });

                                    if (newFeature.FeatureValue == null)
                                    {
                                        newFeature.FeatureValue = newFeature.FeatureValues.FirstOrDefault((fv) =>
                                                                                                            {
                                                                                                                return fv != null && fv.RatatoskID == featureData.Value;
                                                                                                            });
                                    }
                                }
                            }
                            else if (newFeature.DataType == FeatureDataType.Bool)
                            {
                                bool boolVal = false;
                                // A value that does not parse as a bool, such as "1", yields
                                // false.
                                bool.TryParse(featureData.Value, out boolVal);
                                CyveZoLogger.Instance.Log("TransferSettings bool LegacyFeature = " + featureData.Value, Category.LegacyTransfer);
                                newFeature.FeatureValue = boolVal;
                            }
                            else if (newFeature.DataType == FeatureDataType.String)
                            {
                                // String features take the legacy value only when it equals the
                                // RatatoskID of one of their values; otherwise the new feature
                                // keeps the value it was built with.
                                foreach (var item in newFeature.FeatureValues)
                                {
                                    if (item.RatatoskID == val.ToString())
                                    {
                                        newFeature.FeatureValue = val;

                                    }
                                }

                            }
                            else if ((newFeature.DataType == FeatureDataType.IntArray) || (newFeature.DataType == FeatureDataType.CompressionIntArray))
                            {
                                var arrayFeature = val.ToString();
                                // Array features are split by Utils.ConvertStringToArray, and each
                                // element is parsed with Int32.Parse, which throws FormatException
                                // on a non-integer element.
                                var arrayStr = XPlatform.Common.Utils.ConvertStringToArray(arrayFeature);
                                newFeature.FeatureValue = Array.ConvertAll<string, Int32>(arrayStr, Int32.Parse);

                            }
                            else
                            {
                                CyveZoLogger.Instance.Log("TransferSettings Not Enum LegacyFeature = " + featureData.Value, Category.LegacyTransfer);
                                // Any other data type receives the raw legacy string.
                                newFeature.FeatureValue = val;
                            }


                            // if legacy file has empty value for this specific feature, it falls back to default from XMl.
                            program.Features.Add(newFeature);

                        }
                    }
                    else if (feature == null && featureData.ID.ToUpper() == "TSG.Steering".ToUpper())
                    {
                        // Legacy TSG.Steering, compared ignoring case, has no feature of that ID
                        // in the environment. The values Environmental and VolumeControlEnv
                        // instead add a copy of Tsg.EnvironmentalSteeringEnabled set to true, and
                        // only when that feature is a Bool. Other values add nothing.
                        Feature environmentalsteeringFeature = environment.Features.FirstOrDefault((f) =>
                        {
                            return f != null && f.FeatureID == "Tsg.EnvironmentalSteeringEnabled";
                        });

                        if (environmentalsteeringFeature != null && featureData.Value != null)
                        {
                            if (featureData.Value == "Environmental" || featureData.Value == "VolumeControlEnv")
                            {
                                Feature newFeature = new Feature(environmentalsteeringFeature);

                                if (newFeature.DataType == FeatureDataType.Bool)
                                {
                                    newFeature.FeatureValue = true;
                                    program.Features.Add(newFeature);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Legacy Support Methods

        /// <summary>
        /// True when both ears have legacy elements and either ear has a program whose
        /// E2E.IsMSPBEnabled parses as false; a missing ear gives false.
        /// </summary>
        internal static bool IsLegacyE2EAvailableButOff(this FittingData fittingData, ISession session)
        {
            if (fittingData == null)
                return false;
            var leftPe = session.GetLegacyAPElement(EarSide.Left);

            var rightPe = session.GetLegacyAPElement(EarSide.Right);

            if (leftPe == null || rightPe == null)
                return false;

            // "HearLinkE2E.IsMSPBEnabled" flag is set to False when there is no processor  found in the machine.
            return IsLegacyE2EAvailableButOff(rightPe.Programs) || IsLegacyE2EAvailableButOff(leftPe.Programs);
        }

        /// <summary>
        /// Within one side, the first E2E.IsMSPBEnabled value that parses decides the answer.
        /// Example: "True" in one program and then "False" in a later one returns false at the
        /// first. An unparsable value is passed over and the search continues; no such feature
        /// gives false.
        /// </summary>
        private static bool IsLegacyE2EAvailableButOff(ObservableCollection<ProgramData> programs)
        {
            if (programs == null)
                return false;
            foreach (var programData in programs)
            {
                if (programData == null || programData.Environment == null || programData.Environment.Features == null)
                    continue;
                foreach (var featureData in programData.Environment.Features)
                {
                    if (featureData.ID == "E2E.IsMSPBEnabled")
                    {
                        bool val = true;
                        if (bool.TryParse(featureData.Value, out val))
                        {
                            return (val == false);
                        }

                    }
                }
            }

            return false;
        }

        private static void GetLegacyDirectionalityFeatureValue(string value, out FeatureValue newFV)
        {
            // Always produces a FeatureValue that needs binaural and whose ID is the legacy
            // string. FocusEar3 and MonitorEar3 share one string ID, FocusEar4 and MonitorEar4
            // share another, and each of these gets a RatatoskID equal to its name. Any other
            // input keeps an empty string ID and an empty RatatoskID.
            newFV = new FeatureValue();
            newFV.NeedsBinaural = true;
            newFV.FeatureValueId = value;

            newFV.FeatureValueStringId = string.Empty;
            newFV.RatatoskID = string.Empty;
            switch (value)
            {

                case "FocusEar3":
                    {
                        newFV.FeatureValueStringId = "8660";
                        newFV.RatatoskID = "FocusEar3";
                    }
                    break;
                case "MonitorEar3":
                    {

                        newFV.FeatureValueStringId = "8660";
                        newFV.RatatoskID = "MonitorEar3";
                    }
                    break;
                case "FocusEar4":
                    {

                        newFV.FeatureValueStringId = "8661";

                        newFV.RatatoskID = "FocusEar4";
                    }
                    break;

                case "MonitorEar4":
                    {

                        newFV.FeatureValueStringId = "8661";
                        newFV.RatatoskID = "MonitorEar4";


                    }
                    break;
            }

        }
        /// <summary>
        /// Only one prefix is removed, with Right. checked first. Example: "Right.X" becomes "X"
        /// and is matched against FeatureValueId only. A value without a prefix is matched as is,
        /// and no match sets FeatureValue to null. The caller passes only non-empty strings.
        /// </summary>
        private static void GetLegacyTSGNatucyveZoFeatureValue(Feature newFeature, string value)
        {
            string newValue = value;

            if (newValue.StartsWith(TSG_RIGHT_SIDE))
            {
                newValue = newValue.Remove(0, TSG_RIGHT_SIDE.Length);
            }
            else if (newValue.StartsWith(TSG_LEFT_SIDE))
            {
                newValue = newValue.Remove(0, TSG_LEFT_SIDE.Length);
            }

            CyveZoLogger.Instance.Log("TransferSettings Enum TSG NatucyveZo  LegacyFeature = " + newValue, Category.LegacyTransfer);
            newFeature.FeatureValue = newFeature.FeatureValues.FirstOrDefault((fv) => { return fv != null && fv.FeatureValueId == newValue; });

        }

        #endregion
        #region Synchronize Methods

        /// <summary>
        /// Synchronize the APE (Active Product Element) with the newly Cloned ActiveProduct
        /// </summary>
        /// <remarks>
        /// Will Add and remove the programs to align with the new environments list
        /// </remarks>
        /// <param name="session"></param>
        /// <param name="apePrograms"></param>
        /// <param name="activeProduct"></param>
        /// <param name="isAccessory"></param>
        private static void SynchronizeAPEProgramsToAP(ISession session, ObservableCollection<ProgramData> apePrograms, ActiveProduct activeProduct, bool isAccessory)
        {
            // Add and remove programs to the equivalent number of APElement Programs (via the environments)
            if (activeProduct == null || apePrograms == null) return;

            //-1- Add a program for every FE program
            //-2- Remove a program that is not found in the APE
            int currentLocation = 0;
            // Regular programs are only resized by count here. A longer legacy list adds AP
            // programs, a shorter one trims trailing AP programs, and equal counts change nothing.
            if (!isAccessory)
            {
                if (apePrograms.Count > activeProduct.AvailablePrograms.Count)
                {
                    AddMissingLegacyProgramsToAP(session, apePrograms, activeProduct);
                }
                else if (apePrograms.Count < activeProduct.AvailablePrograms.Count)
                {
                    RemoveNotInLegacyProgramsFromAP(session, apePrograms, activeProduct);
                }
            }
            else
            {
                // Accessory programs are matched by position. Each legacy accessory program with a
                // resolvable environment either updates the AP accessory program at that position
                // or, past the end, creates one. Unresolved environments are skipped without
                // advancing the position, so the next legacy program takes that slot.
                var progIndex = 5;
                foreach (var programData in apePrograms)
                {
                    // Get the Environment and set the EnvironmentId
                    var environment = GetEnvironment(activeProduct, programData.Environment.ID);

                    if (environment != null)
                    {
                        // The program index comes from the resolved environment's name, defaulting
                        // to 5.
                        progIndex = GetAccessoryProgramIndex(environment.XML_NAME_ID);
                        // Add missing programs
                        IProgram tempProgram = null;


                        if (currentLocation >= activeProduct.AccessoryPrograms.Count)
                        {
                            // Creates or reuses a program with that index. If the index is no
                            // larger than MaxProgramCount, the new program goes into
                            // AvailablePrograms rather than AccessoryPrograms.
                            tempProgram = LegacyCreateAndSetUpProgram(session, activeProduct, progIndex, environment);
                            tempProgram.EnvironmentId = environment.EnvironmentID;
                            currentLocation++;

                        }
                        else
                        {
                            // additional checks change enviroment id , display name etc..
                            var prg = activeProduct.AccessoryPrograms[currentLocation];
                            if (prg != null)
                            {
                                // An existing accessory program is pointed at the new environment
                                // and renumbered; its features are filled in later by
                                // SynchronizeAPEProgramFeaturesToAP.
                                prg.EnvironmentId = environment.EnvironmentID;
                                prg.ProgramIndex = progIndex;
                            }
                            currentLocation++;
                        }




                    }


                }
            }

        }

        /// <summary>
        /// An existing program with the requested index in AllPrograms is returned untouched. Only
        /// a newly created program is added to a list and initialized from the environment. A null
        /// ap or env gives null.
        /// </summary>
        private static Program LegacyCreateAndSetUpProgram(ISession session, ActiveProduct ap, int programIndex, DomainEnvironment env)
        {
            Program newProgram = null;

            // Create a new program with a program ID  0 if necessary...
            if (ap != null && env != null)
            {
                // Convert to new Flex Program Initialization
                newProgram = ap.AllPrograms.FirstOrDefault((pg) => { return pg.ProgramIndex == programIndex; }) as Program;
                if (newProgram == null)
                {
                    newProgram = new Program(session, ap.EarSide, programIndex);
                    if (newProgram != null)
                    {
                        // Indexes up to MaxProgramCount go to AvailablePrograms and higher ones to
                        // AccessoryPrograms, each only if no program in that list already has the
                        // index.
                        if (programIndex <= ap.ProductStore.MaxProgramCount)
                        {
                            // Only add a case if the program does not already exist...
                            if (!ap.AvailablePrograms.Any((p) => { return p.ProgramIndex == programIndex; }))
                                ap.AvailablePrograms.Add(newProgram);
                        }
                        else
                        {
                            if (!ap.AccessoryPrograms.Any((p) => { return p.ProgramIndex == programIndex; }))
                                ap.AccessoryPrograms.Add(newProgram);
                        }
                    }

                    newProgram.InitializeProgramEnvironment(env, true);
                }
            }

            return newProgram;
        }

        /// <summary>
        /// Fixed slots for the mapped accessory environments: telephone and telecoil environments
        /// use 5, StreamerTVRadioPCPlusM uses 6 and BTBSpeechPlusM uses 7. Any other name,
        /// including null, also gets 5.
        /// </summary>
        private static int GetAccessoryProgramIndex(string envId)
        {
            var progIndex = 5;
            switch (envId)
            {
                case "AcousticTelephone":
                case "TelecoilLoop":
                case "TelecoilPhone":
                    progIndex = 5;
                    break;
                case "StreamerTVRadioPCPlusM":
                    progIndex = 6;
                    break;
                case "BTBSpeechPlusM":
                    progIndex = 7;
                    break;
            }
            return progIndex;
        }



        /// <summary>
        /// Will remvoe the programs in excess of the APE
        /// When using Apply Last Fitted Profile,older FIle will lead to extra programs in AP
        /// </summary>
        /// <param name="session"></param>
        /// <param name="apePrograms"></param>
        /// <param name="activeProduct"></param>
        private static void RemoveNotInLegacyProgramsFromAP(ISession session, ObservableCollection<ProgramData> apePrograms, ActiveProduct activeProduct)
        {
            if (apePrograms == null || activeProduct == null) return;

            // Programs at positions at or beyond the legacy count are trailing extras. Example: 4
            // AP programs and 2 legacy programs mark positions 2 and 3 for removal.
            int currentLocation = 0;

            // Collect the extra programs
            List<Program> toRemove = new List<Program>();
            // Removal waits for a second pass, since removing inside this foreach would modify the
            // collection being enumerated.
            foreach (var program in activeProduct.AvailablePrograms)
            {
                if (currentLocation >= apePrograms.Count)
                {
                    toRemove.Add(program);
                    currentLocation++;
                    continue;
                }
                currentLocation++;
            }

            // Need to do a remove for each in this case....
            if (toRemove != null && toRemove.Count > 0)
            {
                // Remove from the bottom up
                for (int i = toRemove.Count - 1; i >= 0; i--)
                {
                    // Programs are removed from the last collected one back to the first.
                    var rmProgram = toRemove[i];
                    if (rmProgram != null)
                    {
                        activeProduct.AvailablePrograms.Remove(rmProgram);
                    }
                }
            }

        }

        private static void AddMissingLegacyProgramsToAP(ISession session, ObservableCollection<ProgramData> apePrograms, ActiveProduct activeProduct)
        {
            if (apePrograms == null || activeProduct == null) return;

            // Legacy programs up to the current AP count are taken as already matched; each one
            // beyond it gets a new program with index position + 1. Example: 2 AP programs and 4
            // legacy ones create programs 3 and 4, provided each new program lands in
            // AvailablePrograms and raises its count.
            int currentLocation = 0;

            // Add the extra programs
            foreach (var programData in apePrograms)
            {
                Program newProgram = null;
                if (currentLocation >= activeProduct.AvailablePrograms.Count)
                {
                    // Get the Environment and set the EnvironmentId
                    var environment = GetEnvironment(activeProduct, programData.Environment.ID);

                    // When the environment cannot be resolved, the position is not advanced, so
                    // the next legacy program is tried for the same index.
                    if (environment != null)
                    {
                        newProgram = LegacyCreateAndSetUpProgram(session, activeProduct, currentLocation + 1, environment);
                        newProgram.EnvironmentId = environment.EnvironmentID;
                        currentLocation++;
                    }
                    continue;
                }
                currentLocation++;
            }

        }

        /// <summary>
        /// Resolves a legacy environment ID against the AP's supported environments after remapping
        /// with the AP's algo package, which is None when there is no product store. Example:
        /// "Noise" maps to "Outdoor" and is looked up by XML_NAME_ID.
        /// </summary>
        private static DomainEnvironment GetEnvironment(ActiveProduct activeProduct, string envId)
        {
            var algoPackage = XPlatform.BleIdentifier.AlgoPackage.None;
            if (activeProduct?.ProductStore != null)
                algoPackage = activeProduct.ProductStore.AlgoPackage;

            var mappedEnvId = GetMappedLegacyEnvironmentId(envId, algoPackage);
            // The lookup is an exact, case-sensitive match on XML_NAME_ID; the first match wins.
            var env = activeProduct?.SupportedEnvironments?.FirstOrDefault((ev) => { return ev.XML_NAME_ID == mappedEnvId; }) ?? null;
            if (env == null && mappedEnvId == _EnvironmentNameBasic)
            {
                env = activeProduct?.SupportedEnvironments?.FirstOrDefault((ev) => { return ev.XML_NAME_ID == _EnvironmentNameBasic; }) ?? null;
            }
            else if (env == null)
            {
                // A legacy Restaurant ID with no match resolves to BeastMode from the static base
                // list rather than from the AP's own environments, so that list must already be
                // loaded.
                if (envId == "Restaurant" || mappedEnvId == "Restaurant")
                {
                    env = _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.XML_NAME_ID == "BeastMode"; });
                }
            }
            return env;
        }

        #endregion

        #region ApplyLast and Apply Last Taken Cases Support Methods

        /// <summary>
        /// Transfer the Hi Features from legacy to the new.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="activeProductElement"></param>
        /// <param name="activeproduct"></param>
        private static void TransferAPEHIFeaturesToAP(ISession session, ActiveProductElement activeProductElement, ActiveProduct activeproduct)
        {
            // Does nothing unless both the AP and the legacy element have feature lists.
            if (activeproduct == null || activeproduct.Features == null || activeProductElement == null || activeProductElement.Features == null)
                return;

            // Features are collected here and removed after the loop, because removing from
            // activeproduct.Features inside the foreach would modify the collection being
            // enumerated.
            List<Feature> fToRemove = new List<Feature>();
            foreach (Feature feature in activeproduct.Features)
            {
                if (feature != null && feature.FeatureID != null)
                {
                    FeatureData featureData = activeProductElement.Features.FirstOrDefault((f) =>
                    {
                        return f != null && f.ID == feature.FeatureID;
                    });
                    if (featureData == null)
                    {

                        // HI Features that are not in the legacy file are removed from the Product definition
                        fToRemove.Add(feature);
                        continue;
                    }

                    // Features present in both take the legacy value; an empty legacy value leaves
                    // the loaded default.
                    TransferFeature(feature, featureData);


                }
            }

            if (fToRemove != null && fToRemove.Count > 0)
            {
                foreach (var f in fToRemove)
                {
                    activeproduct.Features.Remove(f);
                }
            }
        }

        /// <summary>
        /// Writes a legacy string into an existing feature according to its data type; an empty or
        /// null value changes nothing. Enum values match by FeatureValueId, then RatatoskID, and
        /// end as null with no match. Bools that fail to parse become false. Strings are taken only
        /// when some value's RatatoskID equals them. All other types, arrays included, get the raw
        /// string.
        /// </summary>
        private static void TransferFeature(Feature feature, FeatureData featureData)
        {
            if (feature != null && !string.IsNullOrEmpty(featureData.Value))
            {
                object val = featureData.Value;
                if (feature.DataType == FeatureDataType.Enum)
                {
                    CyveZoLogger.Instance.Log("TransferSettings Enum LegacyFeature = " + featureData.Value, Category.LegacyTransfer);
                    feature.FeatureValue = feature.FeatureValues.FirstOrDefault((fv) => { return fv != null && fv.FeatureValueId == featureData.Value; });

                    if (feature.FeatureValue == null)
                    {
                        feature.FeatureValue = feature.FeatureValues.FirstOrDefault((fv) => { return fv != null && fv.RatatoskID == featureData.Value; });
                    }
                }
                else if (feature.DataType == FeatureDataType.Bool)
                {
                    bool boolVal = false;
                    bool.TryParse(featureData.Value, out boolVal);
                    CyveZoLogger.Instance.Log("TransferSettings bool LegacyFeature = " + featureData.Value, Category.LegacyTransfer);
                    feature.FeatureValue = boolVal;
                }
                else if (feature.DataType == FeatureDataType.String)
                {
                    foreach (var item in feature.FeatureValues)
                    {
                        if (item.RatatoskID == val.ToString())
                        {
                            feature.FeatureValue = val;
                            CyveZoLogger.Instance.Log("TransferSettings string LegacyFeature = " + featureData.Value, Category.LegacyTransfer);

                        }
                    }
                }

                else
                {
                    CyveZoLogger.Instance.Log("TransferSettings " + feature.DataType + " Type = " + featureData.Value, Category.LegacyTransfer);
                    feature.FeatureValue = val;
                }

            }


        }
        #endregion

        #region Create New Active Product From Legacy

        private static void InitializeLegacyActiveProduct(ISession session, ActiveProduct activeproduct,
                                                          ActiveProductElement activeProductElement,
                                                          XPlatform.BleIdentifier.AlgoPackage algoPackage)
        {
            // Order matters: features are loaded first, then the base environment cache, which the
            // program loops below read. Each AP program is then paired with the legacy program at
            // the same list position.
            if (activeproduct == null) return;

            // Load all the Features
            InitializeLegacyAPFeatures(session, activeProductElement, activeproduct);

            // Ad in all the environments
            InitializeLegacyAPSupportedEnv(session, activeproduct, algoPackage);

            #region Load Program Features

            // Regular programs: position n takes the environment of legacy program n. Positions
            // past the end of the legacy list keep their current environment but still receive
            // that environment's base features.
            int progPos = 0;//position in legacy programs from FM
            foreach (var eProg in activeproduct.AvailablePrograms)
            {

                if (progPos < activeProductElement.Programs.Count)
                {
                    var envLegacy = activeProductElement.Programs?[progPos]?.Environment?.ID;
                    var envLegacyDisplayName = activeProductElement.Programs?[progPos]?.DisplayName;
                    // GetMappedOrEmpty returns empty when the ID has no mapping, and the lookup
                    // then uses the raw legacy ID. Example: "Church" maps to "Lecture";
                    // "Restaurant" has no mapping and is looked up as is.
                    var envMapped = GetMappedOrEmpty(envLegacy, algoPackage);
                    var envMappedValid = !string.IsNullOrEmpty(envMapped);
                    DomainEnvironment env = envMappedValid ?
                                            _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.XML_NAME_ID == envMapped; }) :
                                            _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.XML_NAME_ID == envLegacy; });

                    // New conditions for id mapping not available..
                    if (env == null && envMappedValid && envMapped == _EnvironmentNameBasic)
                    {
                        env = _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.XML_NAME_ID == _EnvironmentNameBasic; });
                    }
                    else if (env == null && envMappedValid == false && envLegacy == "Restaurant")
                    {
                        // This is done to handle the case when an older FLEX file is loaded with environment 4(we shipped this env initially) with Instrument
                        // initializes with Basic instead of Beastmode.
                        // transfer version: 34
                        // file version = 34,33
                        // Beast mode program should be activated.
                        env = _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.XML_NAME_ID == "BeastMode"; });
                        // When Restaurant is not in the base list, BeastMode is used. Its display
                        // name and ID replace the legacy ones, and since BeastMode is not listed
                        // in GetLegacyDisplayName, the BeastMode name is kept.
                        if (env != null)
                        {
                            envLegacyDisplayName = env.EnvironmentName.StringValue;
                            envLegacy = "BeastMode";
                        }
                    }

                    if (env != null)
                    {
                        eProg.EnvironmentId = env.EnvironmentID;

                        // Remapped legacy IDs take the new environment's name; others keep the
                        // name stored in the file.
                        eProg.DisplayName = GetLegacyDisplayName(eProg, env, envLegacyDisplayName, envLegacy);

                        CyveZoLogger.Instance.Log("InitializeLegacyActiveProduct: Legacy Regular ProgramId = " + eProg.ProgramIndex.ToString() +
                                                 " Display Name set to " + eProg.DisplayName, Category.LegacyTransfer);
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log("InitializeLegacyActiveProduct: Environment not found for Legacy Regular ProgramId = " + eProg.ProgramIndex.ToString() +
                                                 " Legacy Environment = " + envLegacy, Category.LegacyTransfer);
                    }
                }

                // The environment's base features are found by EnvironmentId in the static list,
                // whether or not the ID was set above.
                var featureCol = _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.EnvironmentID == eProg.EnvironmentId; })?.Features;

                if (featureCol != null && featureCol.Count > 0)
                {
                    // Can not copy these to all Environments because of Feature Values can not copy across because of unique DataBinding
                    List<Feature> features = new List<Feature>();
                    foreach (var feature in featureCol)
                    {
                        // Each feature is wrapped in new Feature(...) before being added to the
                        // program.
                        Feature newFeature = new Feature(feature);
                        if (newFeature is Feature)
                        {
                            features.Add(newFeature);
                        }

                    }

                    if (features != null && features.Count > 0)
                    {
                        // The copies are appended to whatever features the program already had.
                        eProg.Features.AddRange(features);
                    }

                }

                progPos++;
            }

            progPos = 0;
            foreach (var eProg in activeproduct.AccessoryPrograms)
            {
                // Accessory programs are paired by position in the same way. IDs without a mapping
                // are looked up unchanged, because GetMappedLegacyEnvironmentId returns them as
                // is.
                if (progPos < activeProductElement.AccessoryPrograms.Count)
                {
                    var ae = activeProductElement.AccessoryPrograms?[progPos]?.Environment?.ID;
                    var aeD = activeProductElement.AccessoryPrograms?[progPos]?.DisplayName;
                    var envIdstr = GetMappedLegacyEnvironmentId(activeProductElement.AccessoryPrograms?[progPos]?.Environment?.ID, algoPackage);

                    if (!string.IsNullOrEmpty(envIdstr))
                    {
                        DomainEnvironment env = _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.XML_NAME_ID == envIdstr; });

                        if (env != null)
                        {
                            eProg.EnvironmentId = env.EnvironmentID;

                            eProg.DisplayName = GetLegacyDisplayName(eProg, env, aeD, ae);
                            CyveZoLogger.Instance.Log("InitializeLegacyActiveProduct: Legacy Accessory ProgramId = " + eProg.ProgramIndex.ToString() +
                                                       " EnvironmentId set to " + env.EnvironmentID.ToString(), Category.LegacyTransfer);
                        }
                        else
                        {
                            CyveZoLogger.Instance.Log("InitializeLegacyActiveProduct: Environment not found for Legacy Accessory ProgramId = " + eProg.ProgramIndex.ToString() +
                                                       " Legacy Environment = " + envIdstr, Category.LegacyTransfer);
                        }
                    }

                }

                var featureCol = _BaseEnvironmentsForLegacyTransfer.FirstOrDefault((ev) => { return ev != null && ev.EnvironmentID == eProg.EnvironmentId; })?.Features;

                if (featureCol != null && featureCol.Count > 0)
                {
                    // Unlike the regular-program loop, the cached Feature objects are added here
                    // without a new Feature(...) wrapper.
                    eProg.Features.AddRange(featureCol);
                }

                progPos++;
            }
            #endregion

        }

        /// <summary>
        /// This method returns DisplayName for the flex program.
        /// </summary>
        /// <param name="program"></param>
        /// <param name="env"></param>
        /// <param name="envLegacyDisplayName"></param>
        /// <param name="envLegacyID"></param>
        /// <returns></returns>
        private static string GetLegacyDisplayName(Program program, DomainEnvironment env,
                                                   string envLegacyDisplayName, string envLegacyID)
        {
            // Defaults to the display name stored in the legacy file.
            string displayName = envLegacyDisplayName;


            // Legacy IDs that GetMappedLegacyEnvironmentId renames take the resolved environment's
            // name, provided it has one. AcousticChurch and Nature are remapped too but are not
            // listed, so they keep the legacy display name. Example: Traffic shows the name of the
            // environment it resolved to.
            switch (envLegacyID)
            {

                case "NaturalDirectionality":
                case "BasicPlusSoftSwitching":
                case "BasicPlusSoftSwitchingPlus3":
                case "BasicPlusSoftSwitchingMinus3":

                case "TelecoilLoopMPlusT":
                case "Telcoil":
                case "Traffic":
                case "Telcoil-MT":

                case "DAIPlusM":

                case "Party":

                case "Noise":
                case "Wind":
                case "Multi-talker":
                case "Church":

                case "StreamerTVRadioPC":
                case "BTBSpeech":

                    {
                        if (env.EnvironmentName != null)
                        {
                            displayName = env.EnvironmentName.StringValue;
                        }
                    }
                    break;

            }
            return displayName;
        }

        private static string GetMappedLegacyEnvironmentId(string id, XPlatform.BleIdentifier.AlgoPackage algoPackage)
        {
            // Null or empty IDs come back unchanged, as does any ID without a case below.
            if (string.IsNullOrEmpty(id)) return id;

            string remappedEnvId = id;

            #region legacy environment name mapping to the new environment name
            switch (id)
            {
                case "Multi-talker":
                    remappedEnvId = "Restaurant";
                    break;

                case "DAIPlusM":
                    remappedEnvId = "DAI";
                    break;

                case "NaturalDirectionality":
                case "BasicPlusSoftSwitching":
                case "BasicPlusSoftSwitchingPlus3":
                case "BasicPlusSoftSwitchingMinus3":
                case "AcousticChurch":

                    {
                        remappedEnvId = _EnvironmentNameBasic;
                    }
                    break;


                case "Party":
                    {
                        // Party depends on the algo package's numeric value: above 1 gives
                        // BeastMode, otherwise Restaurant.
                        if ((int)algoPackage > 1)
                        {
                            remappedEnvId = "BeastMode";
                        }
                        else
                        {
                            remappedEnvId = "Restaurant";
                        }
                    }


                    break;
                case "Church":
                    {
                        remappedEnvId = "Lecture";
                    }
                    break;

                // Four legacy outdoor-type IDs collapse to Outdoor.
                case "Noise":
                case "Nature":
                case "Traffic":
                case "Wind":

                    {
                        remappedEnvId = "Outdoor";
                    }
                    break;
                case "Telcoil":
                case "TelecoilLoopMPlusT":

                    {

                        remappedEnvId = "TelecoilLoop";
                    }
                    break;

                case "Telcoil-MT":

                    {

                        remappedEnvId = "TelecoilPhone";
                    }
                    break;

                // Streaming and BTB IDs gain the PlusM suffix, which GetAccessoryProgramIndex maps
                // to slots 6 and 7.
                case "StreamerTVRadioPC":

                    {

                        remappedEnvId = "StreamerTVRadioPCPlusM";
                    }
                    break;

                case "BTBSpeech":

                    {
                        remappedEnvId = "BTBSpeechPlusM";
                    }
                    break;

            }
            #endregion

            return remappedEnvId;
        }

        /// <summary>
        /// Returns the mapped ID only when mapping changes it. Example: "Church" gives "Lecture"
        /// and "Outdoor" gives an empty string, while null or empty input comes back unchanged.
        /// </summary>
        private static string GetMappedOrEmpty(string id, XPlatform.BleIdentifier.AlgoPackage algoPackage)
        {
            if (string.IsNullOrEmpty(id)) return id;
            string remap = GetMappedLegacyEnvironmentId(id, algoPackage);
            if (id == remap) return string.Empty;
            return remap;
        }

        private static void InitializeLegacyAPSupportedEnv(ISession session, ActiveProduct activeproduct, XPlatform.BleIdentifier.AlgoPackage algoPackage)
        {
            if (activeproduct == null) return;

            // The base list is cached in a static field on first use. Later calls reuse it
            // while the algo package stays the same, and reload it when the package changes.
            if (_BaseEnvironmentsForLegacyTransfer == null || _BaseEnvironmentsAlgoPackage != algoPackage)
            {
                _BaseEnvironmentsForLegacyTransfer = GetBaseEnvironmentsForLegacyTransfer(session, algoPackage);
                _BaseEnvironmentsAlgoPackage = algoPackage;
            }

            // The AP receives the result of Utils.Clone for each cached environment rather than
            // the cached objects themselves; entries that do not come back as DomainEnvironment
            // are dropped.
            List<DomainEnvironment> newLegacyEnvironments = new List<DomainEnvironment>();
            foreach (var env in _BaseEnvironmentsForLegacyTransfer)
            {
                var newEnv = XPlatform.Common.Utils.Clone(env) as DomainEnvironment;

                if (newEnv != null)
                {
                    newLegacyEnvironments.Add(newEnv);
                }
            }
            // If no environment could be produced, the AP's supported environments are left as
            // they were.
            if (newLegacyEnvironments != null && newLegacyEnvironments.Count > 0)
            {
                activeproduct.SupportedEnvironments = newLegacyEnvironments;
            }
        }

        /// <summary>
        /// Get the base Environments.
        /// </summary>
        /// <returns>The Environments</returns>
        private static List<DomainEnvironment> GetBaseEnvironmentsForLegacyTransfer(ISession session, XPlatform.BleIdentifier.AlgoPackage algoPackage)
        {
            // Could remove and generate a definitve list by GenericActiveProduct if required by the base case...
            // Initial Environments have to be from a Wireless HA product or All possible environments
            var product = session.ConfigMan.MasterProductList.FirstOrDefault((p) => p.IsWireless == true && p.PricePoint == XPlatform.BleIdentifier.PricePoint.ProductShipped
                                             && p.AlgoPackage == algoPackage && ((DeviceOptions)p.AvailableOptions).HasFlag(DeviceOptions.EnvironmentsAvailableAlways) && ((DeviceOptions)p.AvailableOptions).HasFlag(DeviceOptions.SatisfyAvailable));

            // Each later search is looser than the one before. The first drops the shipped price
            // point, the next requires only the algo package, and the last takes the first product
            // of the first family.
            if (product == null)
            {
                product = session.ConfigMan.MasterProductList.FirstOrDefault((p) =>
                {
                    return p.IsWireless == true && p.AlgoPackage == algoPackage && ((DeviceOptions)p.AvailableOptions).HasFlag(DeviceOptions.EnvironmentsAvailableAlways) &&
                                                               ((DeviceOptions)p.AvailableOptions).HasFlag(DeviceOptions.SatisfyAvailable);
                });
            }

            if (product == null)
            {
                product = session.ConfigMan.MasterProductList.FirstOrDefault((p) =>
                {
                    if (p.AlgoPackage == algoPackage) return true;
                    return false;
                });
            }

            if (product == null)
            {
                // All else fails take the first product available
                product = session.ConfigMan.ProductFamilies[0].Products[0];

            }

            // Get the environment - with all of the features levels...
            return session.ConfigMan.LoadEnvironments(product, -1);
        }

        private static void InitializeLegacyAPFeatures(ISession session, ActiveProductElement activeProductElement, ActiveProduct activeproduct)
        {
            // The feature set comes from the first product, scanning families in order, that is
            // shown in Normal mode and is not marked legacy; it does not come from the AP's own
            // product.
            Product product = null;
            foreach (var family in session.ConfigMan.ProductFamilies)
            {
                foreach (var p in family.Products)
                {
                    if (p != null && p.DisplayMode == ProductSelectionDisplayMode.Normal && p.IsLegacy == false)
                    {
                        product = p;
                        break;
                    }
                }

                if (product != null)
                    break;
            }

            if (product != null && activeproduct != null)
            {

                // The major version of CurrentCDIName selects the feature set; 0 is used when no
                // version can be read.
                var tempActive = new StringVersion(activeproduct.CurrentCDIName);
                var ver = tempActive.Version?.Major ?? 0;
                activeproduct.Features = session.ConfigMan.LoadInstrumentFeatures(product, ver);
            }

            // explicitly use the ID to populate the productstore.
            if (activeProductElement.ID != null && activeproduct.ProductStore != null)
            {
                // Wireless and dual-microphone flags on the product store are taken from the
                // legacy element's ID string.
                var parsedFPId = new FuseProductIdentifier(activeProductElement.ID, true);

                if (parsedFPId != null)
                {
                    activeproduct.ProductStore.IsWireless = parsedFPId.IsWireless;
                    activeproduct.ProductStore.IsDualMicroPhoneDevices = parsedFPId.IsDual;
                }
            }
        }

        #endregion

        #region Legacy FittingDataSerialization Methods

        internal static ActiveProductElement GetLegacyAPElement(this ISession session, EarSide side)
        {
            // Returns the first legacy product element for the requested ear, or null for a null
            // session, a non-monaural side, or a factory holding no data.
            if (session == null || !side.IsMonaural()) return null;

            ActiveProductElement tmp = null;
            if (session.FittingDataFactory is FittingDataFactory factory)
            {
                if (factory.FittingData != null && factory.FittingData.ActiveProducts != null)
                {
                    if (side == EarSide.Right)
                        tmp = factory.FittingData.ActiveProducts.FirstOrDefault((x) => { return x.EarSide == EarSide.Right; });
                    else if (side == EarSide.Left)
                        tmp = factory.FittingData.ActiveProducts.FirstOrDefault((x) => { return x.EarSide == EarSide.Left; });
                }
            }
            return tmp;
        }


        // This method has issues in supporting  legacy files before v22.
        //
        // Above earlier version file clca1199 v15, it doesnt work for 711 devices;as there is no way to set
        // correct Active product CDI and deviceID combination to create GAP using new API.
        private static ActiveProduct CreateLegacyActiveProductFromAPE(ISession session, EarSide side)
        {
            // Deserializes the stored product XML for the side into an ActiveProduct, then
            // attaches it to the catalogue product found by its ID and private label. Returns null
            // when the side has no stored XML.
            bool isSatisfySupportedInFile = false;
            if (!side.IsMonaural()) return null;

            // Create the active Product
            ActiveProduct ap = null;

            IProduct tmpProduct;

            IFittingRule fittingRule = null;

            // Get the active product from the legacy feedback manager file
            if (session.FittingDataFactory is FittingDataFactory factory)
            {
                if (factory.FittingData != null)
                {
                    if (side == EarSide.Right && factory.RightProductElementForLegacyTransfer != null)
                    {
                        ap = factory.RightProductElementForLegacyTransfer.FromXElement<ActiveProduct>();
                        // Fitting rule 
                        ap.FittingRule = fittingRule;
                        ap?.AllPrograms?.ForEach((program) => program.InitializeMembers(session, ap, ap.FittingRule));

                        // The Satisfy flag is read straight from the element's HIFeatures XML.
                        isSatisfySupportedInFile = IsSatisfyEnabledForLegacy(factory.RightProductElementForLegacyTransfer);
                    }
                    else if (side == EarSide.Left && factory.LeftProductElementForLegacyTransfer != null)
                    {
                        ap = factory.LeftProductElementForLegacyTransfer.FromXElement<ActiveProduct>();
                        // Fitting rule 
                        ap.FittingRule = fittingRule;
                        ap?.AllPrograms?.ForEach((program) => program.InitializeMembers(session, ap, ap.FittingRule));

                        isSatisfySupportedInFile = IsSatisfyEnabledForLegacy(factory.LeftProductElementForLegacyTransfer);
                    }

                    if (ap != null)
                    {
                        // Initialize the Active Product and the Generic Active Product for consistency.
                        // Find the product and initialize the GAP.
                        tmpProduct = session.ConfigMan.GetProduct(ap.ID, ap.PrivateLabel, false);
                        if (tmpProduct != null)
                        {
                            // A file with Satisfy enabled sets IsSatisfySupported on the catalogue
                            // product object before the AP is initialized with it.
                            if (isSatisfySupportedInFile)
                            {
                                // SATISFY:: Honor the legacy setting in the FEEDBACK manager file.
                                tmpProduct.IsSatisfySupported = true;
                            }
                            // Don't add the environments from XML, because this active product is just the GAP for now....

                            ap.InitializeMembers(session, tmpProduct, null);

                        }

                        // Run a sanity check on the program ids....
                        if (ap.AvailablePrograms != null && ap.AvailablePrograms.Count > 0)
                        {
                            // Programs are renumbered 1..n by list position. Example: three
                            // available programs get indexes 1, 2 and 3, whatever the XML held.
                            for (int i = 0; i < ap.AvailablePrograms.Count; i++)
                            {
                                ap.AvailablePrograms[i].ProgramIndex = i + 1;
                            }
                        }
                    }
                }
            }

            return ap;
        }

        private static bool IsSatisfyEnabledForLegacy(XElement productElement)
        {
            bool isSatisfyEnabled = false;


            if (productElement != null)
            {
                // Reads the Value attribute of the first HIFeatures child whose ID attribute is
                // Satisfy.Enabled, using bool.Parse, so a missing or non-boolean Value throws.
                // With no such child the result is false.
                var hiFEatures = productElement.Element(XML_HIFEATURES);
                if (hiFEatures != null)
                {
                    // Add the HI Features
                    foreach (var xFeature in hiFEatures.Elements())
                    {
                        if (xFeature.Attribute(XML_ID)?.Value == XML_SATISFYENABLED)
                        {
                            isSatisfyEnabled = bool.Parse(xFeature.Attribute(XML_VALUE)?.Value);
                            break;
                        }

                    }
                }
            }
            return isSatisfyEnabled;
        }

        #endregion

    }
}
