namespace CyveZo.Fuse.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using CyveZo.Fuse.ADL;
    using CyveZo.Fuse.ADLEVFTCommon;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.DomainFeature.Interfaces;
    using CyveZo.Fuse.DomainFeatures;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.Domain.DomainSupport;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.FittingDataSerialization;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.Support;

    /// <summary>
    /// Provides methods to convert data.
    /// </summary>
    public static class DataConversions
    {
        /// <summary>
        /// Parameter name shared by both SetFittingRuleParameters overloads: the writing overload
        /// stores the age under this key and the reading overload matches on it, so changing the
        /// value changes which saved files can be read back.
        /// </summary>
        public const string AgeInMonthValue = "AgeInMonth";

        /// <summary>
        /// Gets a value indicating whether the active environment is all around binaural.
        /// </summary>
        /// <param name="environment">Active environment.</param>
        /// <returns>Boolean.</returns>
        public static bool IsAllAroundBinaural(this Environment environment)
        {
            // GetAllAroundId picks the all-around ID of whichever ear's product lists this
            // environment, checking the left product first, or falls back to "Basic".
            string allAroundId = GetAllAroundId(environment);
            CyveZo.Fuse.DomainFeatures.FeatureValue featureValue = GetAllAroundFeatureValue(environment, allAroundId);
            // The NeedsBinaural flag is consulted only when the environment is that all-around
            // environment and carries a NaturalDirectionality value of type FeatureValue; every
            // other case yields false.
            return featureValue != null && featureValue.NeedsBinaural;
        }

        /// <summary>
        /// Searches the left product's available program slots, then the right product's, for a
        /// slot whose Environments list contains this environment. The first match returns that
        /// product's AllAroundId, so an environment listed by both ears reports the left product's
        /// ID. A missing product or missing program list is passed over rather than treated as an
        /// error.
        /// </summary>
        private static string GetAllAroundId(this Environment environment)
        {
            ActiveProduct left = CyveZo.Fuse.Domain.Session.Instance.ActiveProductLeft;
            if (left != null && left.AvailablePrograms != null
                && left.AvailablePrograms.FirstOrDefault(ps => ps.Environments.Contains(environment)) != null)
            {
                return left.AllAroundId;
            }

            ActiveProduct right = CyveZo.Fuse.Domain.Session.Instance.ActiveProductRight;
            if (right != null && right.AvailablePrograms != null
                && right.AvailablePrograms.FirstOrDefault(ps => ps.Environments.Contains(environment)) != null)
            {
                return right.AllAroundId;
            }

            // Reached when neither product is present or neither lists the environment; the
            // literal then only matches an environment whose ID is "Basic".
            return "Basic";
        }

        /// <summary>
        /// Returns the NaturalDirectionality feature value only when the environment's ID equals
        /// the given all-around ID. A null environment, a different ID, a missing feature, a null
        /// value, or a value that is not a FeatureValue all give null, so callers only need one
        /// null check.
        /// </summary>
        private static FeatureValue GetAllAroundFeatureValue(this CyveZo.Fuse.Domain.Environment environment, string allAroundId)
        {
            if (environment == null || environment.ID != allAroundId || !environment.ContainsFeatureWithId("NaturalDirectionality"))
            {
                return null;
            }

            Feature allAroundFeature = environment.Features["NaturalDirectionality"];
            if (allAroundFeature != null && allAroundFeature.Value != null)
            {
                // The as-cast turns a value of any other type into null rather than throwing.
                return allAroundFeature.Value as FeatureValue;
            }

            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the active environment is all around soft swithing.
        /// </summary>
        /// <param name="environment">Active environment.</param>
        /// <returns>Boolean.</returns>
        public static bool IsAllAroundSoftSwithching(this Environment environment)
        {
            string allAroundId = GetAllAroundId(environment);
            FeatureValue featureValue = GetAllAroundFeatureValue(environment, allAroundId);
            // Soft switching is recognised by the FeatureValueId string of the directionality
            // value, not by NeedsBinaural, so the two public checks are independent: a value can
            // need binaural without being soft switching, and the reverse.
            return featureValue != null && featureValue.FeatureValueId == "SoftSwitching";
        }

        /// <summary>
        /// Gets a value indicating whether [environment has directionality set to bass].
        /// </summary>
        /// <param name="environment">The recommended environment for the session.</param>
        /// <returns>Bool value that indicates whether [environment has directionality set to bass].</returns>
        public static bool EnvironmentHasDirectionalitySetToBass(this Environment environment)
        {
            // True when NaturalDirectionality currently has any one of these seven values set; a
            // null environment, or any other value, gives false. A new directionality value that
            // should count here must be added to this chain.
            if (environment != null && (environment.ContainsFeatureWithValueSet("NaturalDirectionality", "MonitorEar")
                || environment.ContainsFeatureWithValueSet("NaturalDirectionality", "MonitorEar3")
                || environment.ContainsFeatureWithValueSet("NaturalDirectionality", "MonitorEar4")
                || environment.ContainsFeatureWithValueSet("NaturalDirectionality", "FocusEar")
                || environment.ContainsFeatureWithValueSet("NaturalDirectionality", "FocusEar3")
                || environment.ContainsFeatureWithValueSet("NaturalDirectionality", "FocusEar4")
                || environment.ContainsFeatureWithValueSet("NaturalDirectionality", "SpatialHearingLite")))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the init free gain level.
        /// </summary>
        /// <param name="environment">The environment being changed.</param>
        /// <param name="product">The active product.</param>
        /// <param name="isDFSActive">Flag indicating DFS active.</param>
        public static void SetInitFree(this Environment environment, ActiveProduct product, bool isDFSActive)
        {
            // Nothing happens when the environment, the product or its InitFreeManager is missing;
            // otherwise the manager applies the value itself, given the product and the DFS flag.
            if (environment != null && product != null && product.InitFreeManager != null)
            {
                product.InitFreeManager.SetValueOnEnvironment(environment, product, isDFSActive);
            }
        }

        /// <summary>
        /// Converts active product object to activeproductelement object.
        /// </summary>
        /// <param name="ap">instance of ActiveProduct domain object.</param>
        /// <param name="session">Client fitting session object.</param>
        /// <returns>fitted element object.</returns>
        public static ActiveProductElement ToActiveProductElement(this CyveZo.Fuse.Domain.ActiveProduct ap, CyveZo.Fuse.Domain.Interfaces.ISession session)
        {
            // Without a session no element is built and the caller receives null instead of a
            // partly filled element.
            if (session == null)
            {
                return null;
            }

            ActiveProductElement returnValue = null;
            string comDevProg = string.Empty;
            // The communication-device preference belongs to the session, so each ear's element
            // gets the same ProgramInterface; it stays an empty string when the preference or its
            // selected value is unset.
            PreferenceEnum comDevProf = session.CommDevicePreference;
            if (comDevProf != null && comDevProf.Value != null)
            {
                comDevProg = comDevProf.Value.ID;
            }

            returnValue = new ActiveProductElement();

            if (returnValue != null)
            {
                returnValue.EarSide = ap.EarSide;
                returnValue.ID = ap.ProductStore.ProductID;
                returnValue.Name = ap.ProductStore.ProductName;
                // The driver is stored by its ToString text, not as an object.
                returnValue.Driver = ap.ProductStore.Driver.ToString();
                returnValue.NetworkAddress = ap.NetworkAddress;
                returnValue.OtherNetworkAddress = ap.OtherNetworkAddress;
                returnValue.SerialNumber = ap.SerialNumber;
                returnValue.ProgramInterface = comDevProg;
                returnValue.RawDFSData = ap.RawData;
                // PowerBands is stored as a plain int; both loading methods cast it back to the
                // PowerBands enum.
                returnValue.PowerBands = (int)ap.GetPowerBands();
                // The two-dimensional calibration matrix is flattened into one Data entry per row,
                // each row a comma-joined string of invariant-culture numbers.
                returnValue.UICalibrationData = ConvertData(ap.UICalibrationData);
                returnValue.WarrantyEndDate = ap.WarrantyEndDate;
                returnValue.VCEnabled = ap.IsVolumeControlEnabled();
                returnValue.PBEnabled = ap.IsPushButtonEnabled();
                returnValue.SatisfyPerDay = ap.SatisfyPerDay;
                returnValue.SatisfyDurationPeriod = ap.SatisfyDurationPeriod;

                if (ap.HIFeatures != null)
                {
                    // Clearing first means the element holds only the product's current HI
                    // features, with no duplicates when it is saved more than once.
                    returnValue.Features.Clear();

                    foreach (Feature feature in ap.HIFeatures.Values)
                    {
                        // A feature with no value is given its default here, on the domain feature
                        // itself, so saving also fills empty features in the live product.
                        if (feature.Value == null)
                        {
                            feature.Value = feature.DefaultFeatureValue;
                        }

                        if (feature.Value != null)
                        {
                            // A FeatureValue is written by its FeatureValueId and any other value
                            // by ToString; on load SetFeatureValue reverses this by key lookup in
                            // the feature's value table or by type conversion.
                            FeatureData featuredata = new FeatureData(
                                feature.ID,
                                feature.Value is FeatureValue ? ((FeatureValue)feature.Value).FeatureValueId : feature.Value.ToString());
                            if (featuredata != null)
                            {
                                returnValue.Features.Add(featuredata);
                            }
                        }
                    }
                }

                // Regular and accessory program slots go through the same writer; the flag decides
                // whether the result lands in Programs or AccessoryPrograms.
                ProcessProgramFeatures(returnValue, session, ap.AvailablePrograms, false);
                ProcessProgramFeatures(returnValue, session, ap.AccessoryPrograms, true);

                // ADL parameters are copied last; SaveADL prefers the hearing-instrument data when
                // it has parameters and otherwise uses the host data.
                SaveADL(returnValue.ADL, ap.ADL);
            }

            return returnValue;
        }

        /// <summary>
        /// Creates the questions element.
        /// </summary>
        /// <param name="session">Client fitting session object.</param>
        /// <param name="questions">Question element object.</param>
        /// <param name="cultureId">The Culture id.</param>
        public static void CreateQuestions(this CyveZo.Fuse.Domain.Interfaces.ISession session, CyveZo.Fuse.FittingDataSerialization.Questions questions, string cultureId)
        {
            // If the session, its patient, the questions element or its list is missing, the
            // element is left exactly as it was.
            if (session == null || session.Patient == null || questions == null || questions.Question == null)
            {
                return;
            }

            // The list is rebuilt from scratch on every call, so removed answers do not linger
            // from an earlier save.
            questions.Question.Clear();

            if (session.Patient.ExperienceLevel != null)
            {
                questions.Question.Add(new Question("ExperienceLevel", session.Patient.ExperienceLevel.ID));
            }

            if (session.TimestampSave != null)
            {
                DateTimeOffset timestamp = session.TimestampSave.Value;
                // The "u" pattern with the invariant culture produces a universal sortable
                // timestamp that reads the same whatever the machine culture is.
                questions.Question.Add(new Question("HostFittingTimestamp", session.TimestampSave.Value.ToString("u", CultureInfo.InvariantCulture), cultureId));
            }

            // NaN marks an unmeasured score. The speech block is written when any of the four
            // scores is measured, and each WRN or SNR pair is written when either of its two sides
            // is measured; an unmeasured side is then saved as the NaN text.
            if (!double.IsNaN(session.Patient.WRNRight) || !double.IsNaN(session.Patient.WRNLeft) || !double.IsNaN(session.Patient.SNRLeft) || !double.IsNaN(session.Patient.SNRRight))
            {
                if (!double.IsNaN(session.Patient.WRNLeft) || !double.IsNaN(session.Patient.WRNRight))
                {
                    Question wrnElement = new Question();
                    wrnElement.ID = "WRN";
                    // These scores use the current culture's ToString, unlike the timestamp above,
                    // so the decimal separator follows the machine settings.
                    wrnElement.Left = session.Patient.WRNLeft.ToString();
                    wrnElement.Right = session.Patient.WRNRight.ToString();

                    questions.Question.Add(wrnElement);
                }

                if (!double.IsNaN(session.Patient.SNRLeft) || !double.IsNaN(session.Patient.SNRRight))
                {
                    Question snrElement = new Question();
                    snrElement.ID = "SNR";
                    snrElement.Left = session.Patient.SNRLeft.ToString();
                    snrElement.Right = session.Patient.SNRRight.ToString();
                    questions.Question.Add(snrElement);
                }

                // SpeechTestPreference is written only together with measured speech scores, and
                // its selected value is read directly, so a measured score requires that
                // preference to hold a value.
                questions.Question.Add(new Question("SpeechTestPreference", session.Patient.SpeechTestPreference.Value.ID));
            }

            if (session.Patient.Lifestyle != null)
            {
                questions.Question.Add(new Question("Lifestyle", session.Patient.Lifestyle.ID));
            }

            if (session.Patient.HIExperience != null)
            {
                questions.Question.Add(new Question("HIExperience", session.Patient.HIExperience.ID));
            }

            if (session.Patient.CircuitType != null)
            {
                questions.Question.Add(new Question("TypeOfCircuit", session.Patient.CircuitType.ID));
            }

            // Stores the first four environments in Value1 to Value4. Further entries are counted
            // and ignored, and a null entry ends the scan, so for [A, B, null, C] only A and B are
            // stored. The question is added even when the list is empty, with all four values
            // unset.
            if (session.Patient.FrequentEnvironments != null)
            {
                Question environments = new Question();
                environments.ID = "FrequentEnvironments";
                int count = 0;
                foreach (PreferenceValue preference in session.Patient.FrequentEnvironments)
                {
                    if (preference == null)
                    {
                        break;
                    }

                    switch (count)
                    {
                        case 0:
                            environments.Value1 = preference.ID;
                            break;
                        case 1:
                            environments.Value2 = preference.ID;
                            break;
                        case 2:
                            environments.Value3 = preference.ID;
                            break;
                        case 3:
                            environments.Value4 = preference.ID;
                            break;

                        default:
                            break;
                    }

                    count++;
                }

                questions.Question.Add(environments);
            }
        }

        /// <summary>
        /// Creates the others element.
        /// </summary>
        /// <param name="session">ClientFitting session object.</param>
        /// <param name="others">Others element.</param>
        public static void CreateOthersElement(this CyveZo.Fuse.Domain.Interfaces.ISession session, CyveZo.Fuse.FittingDataSerialization.Others others)
        {
            // A null element ends the call at once; every collection below is created on demand
            // and cleared, so the same element can be filled again.
            if (others == null)
            {
                return;
            }

            if (others.Accessories == null)
            {
                others.Accessories = new ObservableCollection<AccessoryData>();
            }

            others.Accessories.Clear();

            foreach (CyveZo.Fuse.Common.FuseAccessory accessory in session.Accessories)
            {
                AccessoryData accessoryData;
                // Hubs also carry their BLE address, device name and info; every other accessory
                // type stores only its serial number and type name.
                if (accessory.Type != FuseAccessoryType.Hub)
                {
                    accessoryData = new AccessoryData(accessory.SerialNumber.ToString(), accessory.Type.ToString());
                }
                else
                {
                    accessoryData = new AccessoryData(accessory.SerialNumber.ToString(), accessory.Type.ToString(), accessory.BleAddress, accessory.BleDeviceName, accessory.BleInfo);
                }

                others.Accessories.Add(accessoryData);
            }

            if (others.FittingRules == null)
            {
                others.FittingRules = new ObservableCollection<FittingRuleParameter>();
            }

            others.FittingRules.Clear();
            // The writing overload adds nine name/value parameters, which the reading overload
            // matches by name.
            SetFittingRuleParameters(others.FittingRules, session);

            if (others.MeasurementData == null)
            {
                others.MeasurementData = new MeasurementData();
            }

            // The method, transducer, units and fitting mode are written as text, which the
            // reading overload parses back into the session.
            SetAudiogramMeasurementData(others.MeasurementData.AudiogramMeasurement, session);

            others.MeasurementData.RECDs.Clear();
            // The RECD and REUG lists are emptied and then refilled from the session's separate
            // per-ear maps, chosen by the data type.
            SetRecdReugData(others.MeasurementData.RECDs, session, RemDataType.RECD);

            others.MeasurementData.REUGs.Clear();
            SetRecdReugData(others.MeasurementData.REUGs, session, RemDataType.REUG);

            if (others.InSituSettings == null)
            {
                others.InSituSettings = new ObservableCollection<InSituSetting>();
            }

            others.InSituSettings.Clear();

            // One in-situ entry per ear, left first, then right, each filled from that ear's
            // audiogram.
            InSituSetting leftInSituSettings = new InSituSetting();
            leftInSituSettings.EarSide = EarSide.LEFT_EAR;
            SetInsituSettings(leftInSituSettings, session);
            others.InSituSettings.Add(leftInSituSettings);

            InSituSetting rightInSituSettings = new InSituSetting();
            rightInSituSettings.EarSide = EarSide.RIGHT_EAR;
            SetInsituSettings(rightInSituSettings, session);
            others.InSituSettings.Add(rightInSituSettings);

            // Gain clamping, binaural correction and the target percentage are copied
            // unconditionally.
            others.UseGainClamping = session.UseGainClamping;
            others.BinauralCorrection = session.BinauralCorrection;

            // Notes are copied only when they contain non-blank text, so an element that already
            // holds notes keeps them when the session has none.
            if (!string.IsNullOrWhiteSpace(session.NotesContent))
            {
                others.SessionNotes = session.NotesContent;
            }

            if (!string.IsNullOrWhiteSpace(session.NotesSubject))
            {
                others.SessionNotesSubject = session.NotesSubject;
            }

            others.TargetPercentageValue = session.TargetPercentageValue;
        }

        /// <summary>
        /// Combines an array into another array.
        /// </summary>
        /// <param name="first">First array.</param>
        /// <param name="second">Second array.</param>
        /// <returns>Combined array.</returns>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            // The result is the first array followed by the second, e.g. {1, 2} and {3} give {1,
            // 2, 3}; both arrays must be non-null because their lengths are read directly.
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

        /// <summary>
        /// Each matrix row becomes one Data entry holding its row index and its values joined by
        /// commas in the invariant culture, with no trailing comma. For example {{1.5, 2}, {3, 4}}
        /// gives (0, "1.5,2") and (1, "3,4"). A null matrix gives an empty collection.
        /// </summary>
        private static ObservableCollection<Data> ConvertData(double[,] data)
        {
            ObservableCollection<Data> returnDataArray = new ObservableCollection<Data>();
            if (data != null)
            {
                int rows = data.GetLength(0);
                int columns = data.GetLength(1);

                for (int i = 0; i < rows; i++)
                {
                    StringBuilder columnData = new StringBuilder(string.Empty);

                    for (int j = 0; j < columns; j++)
                    {
                        // Only the last column is written without a following comma.
                        if (j == columns - 1)
                        {
                            columnData.AppendFormat(CultureInfo.InvariantCulture, "{0}", data[i, j]);
                        }
                        else
                        {
                            columnData.AppendFormat(CultureInfo.InvariantCulture, "{0},", data[i, j]);
                        }
                    }

                    Data rowData = new Data(i, columnData.ToString());
                    returnDataArray.Add(rowData);
                }
            }

            return returnDataArray;
        }

        /// <summary>
        /// Reverses the row format: the row count is the number of entries, the column count comes
        /// from splitting the first entry, and each row is placed at its own Index, not at its
        /// position in the collection. A null or empty collection gives null.
        /// </summary>
        private static double[,] ConvertData(ObservableCollection<Data> datas)
        {
            if (datas == null || datas.Count() == 0)
            {
                return null;
            }

            int rows = datas.Count();
            int columns = -1;
            Data firstRow = datas[0];
            if (firstRow != null)
            {
                // Only the first row sets the width, so each later row needs at least that many
                // values and an Index below the row count; extra values in a row are ignored.
                columns = firstRow.Value.Split(',').Length;
            }

            double[,] returnArray = null;

            // A null first row leaves the width at -1, and the method then returns null instead of
            // a matrix.
            if (rows > 0 && columns > 0)
            {
                returnArray = new double[rows, columns];

                foreach (Data data in datas)
                {
                    string[] rowdata = data.Value.Split(',');
                    int rowIndex = data.Index;

                    for (int j = 0; j < columns; j++)
                    {
                        // Values are parsed with the invariant culture, as the writer formats them.
                        returnArray[rowIndex, j] = double.Parse(rowdata[j], CultureInfo.InvariantCulture);
                    }
                }
            }

            return returnArray;
        }

        /// <summary>
        /// Loads active product from host.
        /// </summary>
        /// <param name="data">Fitting data object.</param>
        /// <param name="session">ClientFitting session object.</param>
        /// <param name="side">Ear side.</param>
        /// <returns>Active product object.</returns>
        public static CyveZo.Fuse.Domain.ActiveProduct LoadFromHostToActiveProduct(this CyveZo.Fuse.FittingDataSerialization.FittingData data, CyveZo.Fuse.Domain.Interfaces.ISession session, EarSide side)
        {
            // Builds a new product for the given ear from the first stored element with that ear
            // side. Null is returned when the session, data, element or product definition is
            // missing. An exception is passed to the handler and not rethrown, so a product
            // created before the failure is returned partly filled.
            CyveZo.Fuse.Domain.ActiveProduct returnProduct = null;

            if (session == null)
            {
                return null;
            }

            if (data != null)
            {
                try
                {
                    ActiveProductElement element = data.ActiveProducts.FirstOrDefault(ap => ap.EarSide == side);
                    if (element != null)
                    {
                        string id = element.ID;
                        string sessionCommProgram = string.Empty;

                        // The product definition is found by the stored product ID; an ID the
                        // installation does not know yields no product.
                        CyveZo.Fuse.DomainSupport.Product product = CyveZo.Fuse.DomainSupport.Product.GetProductById(id);
                        if (product != null)
                        {
                            returnProduct = new CyveZo.Fuse.Domain.ActiveProduct(product, side);

                            if (returnProduct != null)
                            {
                                // The product is boxed into an object so it can be passed by
                                // reference; DataLoaded records whether configuration data was
                                // found, and the product is used either way.
                                object configObj = returnProduct;
                                if (ConfigMan.Instance.LoadActiveProductData(ref configObj))
                                {
                                    returnProduct.DataLoaded = true;
                                }

                                // Only features the product already defines are restored; stored
                                // IDs it does not know are skipped without notice.
                                if (returnProduct.HIFeatures != null)
                                {
                                    foreach (FeatureData feature in element.Features)
                                    {
                                        if (returnProduct.HIFeatures.ContainsKey(feature.ID))
                                        {
                                            SetFeatureValue(returnProduct.HIFeatures[feature.ID], feature.Value);
                                        }
                                    }
                                }

                                // Old host files that hold the legacy all-around environment take
                                // the migration path; every other file restores programs directly.
                                if (IsAllAroundLegacyMigration(returnProduct, element.Programs))
                                {
                                    ProcessProgramFeaturesWithLegacyMigration(returnProduct, session, element.Programs);
                                }
                                else
                                {
                                    ProcessProgramFeatures(returnProduct, session, element.Programs, false);
                                }

                                // Accessory programs never go through legacy migration.
                                ProcessProgramFeatures(returnProduct, session, element.AccessoryPrograms, true);

                                returnProduct.SatisfyPerDay = element.SatisfyPerDay;
                                returnProduct.SatisfyDurationPeriod = element.SatisfyDurationPeriod;
                                returnProduct.SerialNumber = element.SerialNumber;
                                returnProduct.NetworkAddress = element.NetworkAddress;
                                returnProduct.OtherNetworkAddress = element.OtherNetworkAddress;
                                // The stored int is cast straight back to PowerBands.
                                returnProduct.PowerBands = (PowerBands)element.PowerBands;
                                returnProduct.WarrantyEndDate = element.WarrantyEndDate;
                                returnProduct.RawData = element.RawDFSData;
                                // The calibration rows are rebuilt into a matrix, or null when
                                // none were stored.
                                returnProduct.UICalibrationData = ConvertData(element.UICalibrationData);

                                // ADL data is restored only when the element has it and the
                                // product has demo and host data with parameters; the session's
                                // host timestamp becomes the last-load date.
                                if (element.ADL != null && CanLoadADLData(returnProduct))
                                {
                                    LoadADL(returnProduct.ADL, element.ADL, session.TimestampHostData);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                }
            }

            return returnProduct;
        }

        /// <summary>
        /// Assigns attribute values of instance of ActiveProduct from a instance of ActiveProductElement.
        /// </summary>
        /// <param name="activeProductElement">Active product element object.</param>
        /// <param name="activeProduct">Active product domain object.</param>
        /// <param name="session">Client fitting session object.</param>
        /// <param name="side">ear to be used.</param>
        /// <param name="isReconfiguring">Indicates whether device is being reconfigured.</param>
        public static void ToActiveProduct(
            this CyveZo.Fuse.FittingDataSerialization.ActiveProductElement activeProductElement,
            CyveZo.Fuse.Domain.ActiveProduct activeProduct,
            CyveZo.Fuse.Domain.Interfaces.ISession session,
            EarSide side,
            bool isReconfiguring = false)
        {
            // Fills an existing product in place instead of creating one; nothing happens when the
            // session or product is missing or the element is null. As with loading from host, an
            // exception is handled and the remaining steps are skipped.
            if (session == null || activeProduct == null)
            {
                return;
            }

            if (activeProductElement != null)
            {
                try
                {
                    if (activeProduct.HIFeatures != null)
                    {
                        foreach (FeatureData feature in activeProductElement.Features)
                        {
                            if (activeProduct.HIFeatures.ContainsKey(feature.ID))
                            {
                                // During reconfiguration these five physical-fit features keep
                                // their current values on the product, and the stored values are
                                // not applied.
                                if (isReconfiguring)
                                {
                                    switch (feature.ID)
                                    {
                                        case "CorfigConfiguration":
                                        case "VentConfiguration":
                                        case "JALLERIX.DomeSize":
                                        case "JALLERIX.TubeSize":
                                        case "DeviceCalibrationSetup":
                                            continue;
                                    }
                                }

                                SetFeatureValue(activeProduct.HIFeatures[feature.ID], feature.Value);
                            }
                        }
                    }

                    if (IsAllAroundLegacyMigration(activeProduct, activeProductElement.Programs))
                    {
                        ProcessProgramFeaturesWithLegacyMigration(activeProduct, session, activeProductElement.Programs);
                    }
                    else
                    {
                        ProcessProgramFeatures(activeProduct, session, activeProductElement.Programs, false);
                    }

                    ProcessProgramFeatures(activeProduct, session, activeProductElement.AccessoryPrograms, true);

                    activeProduct.SatisfyPerDay = activeProductElement.SatisfyPerDay;
                    activeProduct.SatisfyDurationPeriod = activeProductElement.SatisfyDurationPeriod;
                    activeProduct.SerialNumber = activeProductElement.SerialNumber;
                    activeProduct.NetworkAddress = activeProductElement.NetworkAddress;
                    activeProduct.OtherNetworkAddress = activeProductElement.OtherNetworkAddress;
                    activeProduct.PowerBands = (PowerBands)activeProductElement.PowerBands;
                    activeProduct.WarrantyEndDate = activeProductElement.WarrantyEndDate;

                    // The stored volume-control and push-button enable flags are applied only to
                    // products without multi-button support of either kind.
                    if (!activeProduct.HasMultiButtonSupport() && !activeProduct.HasSinglePushButtonWithMultiButtonSupport())
                    {
                        activeProduct.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.VolumeControl, activeProductElement.VCEnabled, true);
                        activeProduct.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.ManualProgramSwitch, activeProductElement.PBEnabled, true);
                    }

                    activeProduct.RawData = activeProductElement.RawDFSData;
                    // The calibration matrix is rebuilt from the stored rows and replaces the
                    // product's current one, or becomes null when no rows were stored.
                    activeProduct.UICalibrationData = ConvertData(activeProductElement.UICalibrationData);

                    if (activeProductElement.ADL != null && CanLoadADLData(activeProduct))
                    {
                        LoadADL(activeProduct.ADL, activeProductElement.ADL, session.TimestampHostData);
                    }

                    // Satisfy responses are reloaded after all stored values are in place, and
                    // only when Satisfy is enabled.
                    if (activeProduct.IsSatisfyEnabled)
                    {
                        activeProduct.ReloadResponses();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Sets fitting rule parameters.
        /// </summary>
        /// <param name="fittingRuleParameters">List of Fitting rule parameters.</param>
        /// <param name="session">Client fitting session object.</param>
        public static void SetFittingRuleParameters(this ObservableCollection<FittingRuleParameter> fittingRuleParameters, CyveZo.Fuse.Domain.Interfaces.ISession session)
        {
            // Each value is written by its ToString text, mostly enum names. Three parameter names
            // differ from their property names: AidQuantities holds Fitting, Limiting holds Limits
            // and MicPosition holds MicDirection.
            if (session != null && session.FittingRuleProperties != null)
            {
                fittingRuleParameters.Add(new FittingRuleParameter("Depth", session.FittingRuleProperties.Depth.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Gender", session.FittingRuleProperties.Gender.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("ClientType", session.FittingRuleProperties.ClientType.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("AidQuantities", session.FittingRuleProperties.Fitting.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Limiting", session.FittingRuleProperties.Limits.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("MicPosition", session.FittingRuleProperties.MicDirection.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Channels", session.FittingRuleProperties.Channels.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Orientation", session.FittingRuleProperties.Orientation.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter(DataConversions.AgeInMonthValue, session.FittingRuleProperties.AgeInMonth.ToString()));
            }
        }

        /// <summary>
        /// Sets the instance of IFittingRuleProperties from a list of FittingRuleParameter instances.
        /// </summary>
        /// <param name="session">The session object.</param>
        /// <param name="fittingRuleParameters">FittingRuleParameters object.</param>
        public static void SetFittingRuleParameters(
        this CyveZo.Fuse.Domain.Interfaces.ISession session,
        ObservableCollection<FittingRuleParameter> fittingRuleParameters)
        {
            // Unknown parameter names are ignored. Enum.Parse is case-sensitive and throws on an
            // unknown name, and Int16.Parse throws on bad text, and neither is caught here. The
            // session's FittingRuleProperties is written directly, so it must exist.
            if (fittingRuleParameters == null)
            {
                return;
            }

            foreach (FittingRuleParameter parameter in fittingRuleParameters)
            {
                switch (parameter.ParamName)
                {
                    case "Depth":
                        session.FittingRuleProperties.Depth = (FittingDepth)Enum.Parse(typeof(FittingDepth), parameter.ParamValue);
                        break;
                    case "Gender":
                        session.FittingRuleProperties.Gender = (NAL_NL2_Gender)Enum.Parse(typeof(NAL_NL2_Gender), parameter.ParamValue);
                        break;
                    case "ClientType":
                        session.FittingRuleProperties.ClientType = (AdultChild)Enum.Parse(typeof(AdultChild), parameter.ParamValue);
                        break;
                    case "AidQuantities":
                        session.FittingRuleProperties.Fitting = (AidQuantities)Enum.Parse(typeof(AidQuantities), parameter.ParamValue);
                        break;
                    case "Limiting":
                        session.FittingRuleProperties.Limits = (Limits)Enum.Parse(typeof(Limits), parameter.ParamValue);
                        break;
                    case "MicPosition":
                        session.FittingRuleProperties.MicDirection = (MicPositions)Enum.Parse(typeof(MicPositions), parameter.ParamValue);
                        break;
                    case "Channels":
                        // Channels and the age are parsed as Int16, so text outside -32768 to
                        // 32767 throws an OverflowException.
                        session.FittingRuleProperties.Channels = Int16.Parse(parameter.ParamValue);
                        break;
                    case "Orientation":
                        session.FittingRuleProperties.Orientation = (Common.Orientations)Enum.Parse(typeof(Orientations), parameter.ParamValue);
                        break;
                    case DataConversions.AgeInMonthValue:
                        session.FittingRuleProperties.AgeInMonth = Int16.Parse(parameter.ParamValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets audiogram measurement object.
        /// </summary>
        /// <param name="audiogramMeasurementData">Audiogram element object.</param>
        /// <param name="session">Client fitting session object.</param>
        public static void SetAudiogramMeasurementData(this AudiogramMeasurement audiogramMeasurementData, CyveZo.Fuse.Domain.Interfaces.ISession session)
        {
            if (session != null)
            {
                // The preference is fetched by name and cast with as; a preference of another
                // type, or one with no selected value, leaves the stored method unchanged.
                PreferenceEnum preference = session.FindPreference("MeasurementMethod") as PreferenceEnum;
                if (preference != null && preference.Value != null)
                {
                    // The selected value's ID is stored as the method; the transducer, units and
                    // fitting mode below are stored by their ToString text.
                    audiogramMeasurementData.MeasurementMethod = preference.Value.ID.ToString();
                }

                audiogramMeasurementData.Transducer = session.AudiogramTransducer.ToString();
                audiogramMeasurementData.MeasuredIn = session.AudiogramMeasuredIn.ToString();
                audiogramMeasurementData.ClientFittingMode = session.ClientFittingMode.ToString();
            }
        }

        /// <summary>
        /// Sets the Audiogram Measurement Data.
        /// </summary>
        /// <param name="session">The session object.</param>
        /// <param name="audiogramMeasurementData">The audiogram Measurement Data.</param>
        public static void SetAudiogramMeasurementData(this CyveZo.Fuse.Domain.Interfaces.ISession session, AudiogramMeasurement audiogramMeasurementData)
        {
            // Each field is applied only when it holds text, so an empty field leaves the
            // session's current setting unchanged.
            if (audiogramMeasurementData != null)
            {
                if (!string.IsNullOrEmpty(audiogramMeasurementData.MeasurementMethod))
                {
                    PreferenceEnum preference = session.FindPreference("MeasurementMethod") as PreferenceEnum;
                    if (preference != null)
                    {
                        // The stored method is matched against the preference's values by ID; an
                        // ID with no match leaves the preference's current value in place.
                        PreferenceValue preferenceValue = preference.Values.Find(p => p.ID == audiogramMeasurementData.MeasurementMethod);
                        if (preferenceValue != null && preference.Values.Contains(preferenceValue))
                        {
                            preference.Value = preferenceValue;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(audiogramMeasurementData.Transducer))
                {
                    // The transducer, units and fitting mode are parsed back from their names with
                    // Enum.Parse, which throws on an unknown name.
                    session.AudiogramTransducer = (Transducer)Enum.Parse(typeof(Transducer), audiogramMeasurementData.Transducer);
                }

                if (!string.IsNullOrEmpty(audiogramMeasurementData.MeasuredIn))
                {
                    session.AudiogramMeasuredIn = (AudiometricMeasurement)Enum.Parse(typeof(AudiometricMeasurement), audiogramMeasurementData.MeasuredIn);
                }

                if (!string.IsNullOrEmpty(audiogramMeasurementData.ClientFittingMode))
                {
                    session.ClientFittingMode = (ClientFittingMode)Enum.Parse(typeof(ClientFittingMode), audiogramMeasurementData.ClientFittingMode);
                }
            }
        }

        /// <summary>
        /// Sets RECD and REUG data from session to RECD/REUG object.
        /// </summary>
        /// <param name="recdReugData">RECD/REUC element.</param>
        /// <param name="session">Client fitting session object.</param>
        /// <param name="dataType">RemDataType.</param>
        public static void SetRecdReugData(this ObservableCollection<RECDREUG> recdReugData, CyveZo.Fuse.Domain.Interfaces.ISession session, RemDataType dataType)
        {
            // Undefined data writes nothing. RECD reads the session's RECD map and every other
            // defined type reads the REUG map.
            if (session != null && dataType != RemDataType.Undefined)
            {
                SortedDictionary<EarSide, RealEarMeasurementData> map = dataType == RemDataType.RECD ? session.RECDMap : session.REUGMap;

                if (map != null)
                {
                    // SortedDictionary enumerates its keys in order, so entries are written in the
                    // EarSide enum's order.
                    foreach (EarSide side in map.Keys)
                    {
                        RealEarMeasurementData measurementData = map[side];
                        if (measurementData != null)
                        {
                            RECDREUG data = new RECDREUG();
                            // The creation date uses the current culture's ToString, and the
                            // reading overload parses it back with the current culture as well.
                            data.CreationDate = measurementData.CreationDate.ToString();
                            data.EarSide = side;
                            data.Transducer = measurementData.Transducer.ToString();
                            data.UsingMeasured = measurementData.UsingMeasured;

                            // The measured curve is written only when it has assigned frequencies;
                            // points with a null value are dropped, and each kept point stores its
                            // frequency key and intensity.
                            if (measurementData.Measured != null && measurementData.Measured.AssignedFrequencies.Count > 0)
                            {
                                List<Pair> pair = measurementData.Measured.Pairs.Where(pair1 => pair1.Value != null).Select(pair1 => new Pair(pair1.Key, pair1.Value.Intensity)).ToList();
                                data.MeasuredCurve = new ObservableCollection<Pair>(pair);
                            }

                            recdReugData.Add(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets RECD and REUG data from RECD/REUC element.
        /// </summary>
        /// <param name="session">Client fitting session object.</param>
        /// <param name="recdReugData">RECD/REUC element.</param>
        /// <param name="dataType">RemDataType.</param>
        public static void SetRecdReugData(this CyveZo.Fuse.Domain.Interfaces.ISession session, ObservableCollection<RECDREUG> recdReugData, RemDataType dataType)
        {
            // Writes into the RECD/REUG objects of Session.Instance, not into the session passed
            // in. RIGHT_EAR selects the right-ear object and any other side selects the left-ear
            // object.
            if (recdReugData != null && dataType != RemDataType.Undefined)
            {
                foreach (RECDREUG data in recdReugData)
                {
                    RealEarMeasurementData measurementData = null;
                    if (dataType == RemDataType.RECD)
                    {
                        measurementData = data.EarSide == EarSide.RIGHT_EAR ? Session.Instance.RECDRight : Session.Instance.RECDLeft;
                    }
                    else
                    {
                        measurementData = data.EarSide == EarSide.RIGHT_EAR ? Session.Instance.REUGRight : Session.Instance.REUGLeft;
                    }

                    if (measurementData != null)
                    {
                        // An empty or unparsable date leaves DateTime.MinValue, because TryParse
                        // sets its output to the default value on failure.
                        DateTime date = DateTime.MinValue;
                        if (!string.IsNullOrEmpty(data.CreationDate))
                        {
                            DateTime.TryParse(data.CreationDate, out date);
                        }

                        measurementData.CreationDate = date;
                        // The transducer is parsed by name, so an empty or unknown name throws
                        // here.
                        measurementData.Transducer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), data.Transducer);
                        measurementData.UsingMeasured = data.UsingMeasured;

                        // The measured curve is replaced only when the file says it is in use and
                        // supplies one; otherwise the existing measured curve is kept.
                        if (data.UsingMeasured && data.MeasuredCurve != null)
                        {
                            CurveTypes curveType = dataType == RemDataType.RECD ? CurveTypes.RECD : CurveTypes.REUG;
                            SysCurve curve = new SysCurve(curveType);

                            foreach (Pair pair in data.MeasuredCurve)
                            {
                                SysCurvePoint point = new SysCurvePoint(pair.Frequency, pair.Db);
                                curve.Pairs.Add(pair.Frequency, point);
                            }

                            measurementData.Measured = curve;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets Insitu related data from session to Insitu setting object.
        /// </summary>
        /// <param name="insituSetting">Insitu setting instance.</param>
        /// <param name="session">Client fitting session object.</param>
        public static void SetInsituSettings(this InSituSetting insituSetting, CyveZo.Fuse.Domain.Interfaces.ISession session)
        {
            // Only LEFT_EAR and RIGHT_EAR copy anything; for any other side the setting is left as
            // it is, and a missing audiogram leaves the flag unset.
            if (session != null)
            {
                switch (insituSetting.EarSide)
                {
                    case EarSide.LEFT_EAR:
                        Audiogram leftAudiogram = session.Audiograms[EarSide.LEFT_EAR];
                        if (leftAudiogram != null)
                        {
                            insituSetting.UsingInSituAC = leftAudiogram.UsingInSituCurves;
                        }

                        break;
                    case EarSide.RIGHT_EAR:
                        Audiogram rightAudiogram = session.Audiograms[EarSide.RIGHT_EAR];
                        if (rightAudiogram != null)
                        {
                            insituSetting.UsingInSituAC = rightAudiogram.UsingInSituCurves;
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Sets insitu related data to session object from Insitu setting element.
        /// </summary>
        /// <param name="session">Client fitting session object.</param>
        /// <param name="insituSetting">Insitu setting element.</param>
        public static void SetInsituSettings(this CyveZo.Fuse.Domain.Interfaces.ISession session, InSituSetting insituSetting)
        {
            if (insituSetting != null)
            {
                // The stored flag is honoured only when the audiogram actually holds in-situ AC
                // curve data; otherwise the flag is forced to false. For example, a stored true
                // with an empty curve loads as false.
                bool? useInSituCurveInLoad = null;

                switch (insituSetting.EarSide)
                {
                    case EarSide.LEFT_EAR:
                        Audiogram leftAudiogram = session.Audiograms[EarSide.LEFT_EAR];
                        if (leftAudiogram != null)
                        {
                            useInSituCurveInLoad = leftAudiogram.GetInSituACCurve().HasData() ? insituSetting.UsingInSituAC : false;

                            // The audiogram is written only when the value changes, so loading the
                            // same state again leaves its property untouched.
                            if (useInSituCurveInLoad != leftAudiogram.UsingInSituCurves)
                            {
                                leftAudiogram.UsingInSituCurves = (bool)useInSituCurveInLoad;
                            }
                        }

                        break;
                    case EarSide.RIGHT_EAR:
                        Audiogram rightAudiogram = session.Audiograms[EarSide.RIGHT_EAR];
                        if (rightAudiogram != null)
                        {
                            useInSituCurveInLoad = rightAudiogram.GetInSituACCurve().HasData() ? insituSetting.UsingInSituAC : false;

                            if (useInSituCurveInLoad != rightAudiogram.UsingInSituCurves)
                            {
                                rightAudiogram.UsingInSituCurves = (bool)useInSituCurveInLoad;
                            }
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Check if ADL is enabled and session file has adl data before loading it.
        /// </summary>
        /// <param name="activeproduct">Active product.</param>
        /// <returns>true or false.</returns>
        public static bool CanLoadADLData(CyveZo.Fuse.Domain.ActiveProduct activeproduct)
        {
            // Every object that LoadADL needs is checked in turn: the ADL, its demo data with
            // parameters, and its host data with parameters. Any missing object makes the result
            // false.
            if (activeproduct.ADL == null)
            {
                return false;
            }

            if (activeproduct.ADL.DemoData == null)
            {
                return false;
            }

            if (activeproduct.ADL.DemoData.Parameters == null)
            {
                return false;
            }

            if (activeproduct.ADL.HostData == null)
            {
                return false;
            }

            if (activeproduct.ADL.HostData.Parameters == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Load ADL data from session.
        /// </summary>
        /// <param name="adl">Adl.</param>
        /// <param name="savedData">Serialized ADL data.</param>
        /// <param name="timestampHostData">Time stamp host data.</param>
        private static void LoadADL(this ADL adl, ADLSavedData savedData, DateTimeOffset? timestampHostData)
        {
            // Missing saved data or missing host parameters throw; callers first pass
            // CanLoadADLData, which also rules out the second case.
            if (savedData == null)
            {
                throw new NullReferenceException("ADL saved data cannot be null");
            }

            if (adl == null || adl.HostData == null || adl.HostData.Parameters == null)
            {
                throw new NullReferenceException("Host ADL Data cannot be null!");
            }

            // The reset date comes from the saved string, and the last-load date from the host
            // timestamp, or the current time when there is none.
            DateTime resetDate = GetAdlResetDate(savedData.ResetDate);
            DateTime lastLoadDate = GetSessionSaveDate(timestampHostData);

            ADLData data = adl.HostData;
            data.ADLResetDate = resetDate;
            data.LastLoadDate = lastLoadDate;
            // The host parameters are emptied and rebuilt only from saved parameters that the demo
            // data also defines; without demo data the host data stays empty.
            data.Parameters.Clear();
            if (adl.DemoData != null)
            {
                LoadDemoDataToHost(adl.DemoData, savedData, data);
            }
        }

        private static DateTime GetSessionSaveDate(DateTimeOffset? timestampHostData)
        {
            // Without a host timestamp the current local time is used; otherwise the timestamp is
            // converted to local time.
            DateTime sessionSaveTime = DateTime.Now;
            if (timestampHostData != null)
            {
                sessionSaveTime = timestampHostData.Value.LocalDateTime;
            }

            return sessionSaveTime;
        }

        /// <summary>
        /// The saved text is parsed with the invariant culture, taken as UTC when it carries no
        /// offset, and converted to local time. Empty or unparsable text leaves
        /// DateTimeOffset.MinValue, which is then converted to local time in the same way.
        /// </summary>
        private static DateTime GetAdlResetDate(string resetDate)
        {
            DateTime adlResetDate = DateTime.MinValue;
            DateTimeOffset offsetDate = DateTimeOffset.MinValue;
            if (!string.IsNullOrEmpty(resetDate))
            {
                DateTimeOffset.TryParse(resetDate, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offsetDate);
            }

            adlResetDate = offsetDate.LocalDateTime;
            return adlResetDate;
        }

        /// <summary>
        /// Each saved parameter that exists in the demo data is rebuilt from a clone of the demo
        /// parameter with its points cleared. Each saved point is then rebuilt from a clone of the
        /// demo point with the same ID, taking the saved Y value, description and instrument
        /// position. Saved parameters or points with no demo counterpart are dropped, and the
        /// points keep their saved order.
        /// </summary>
        private static void LoadDemoDataToHost(ADLData demoData, ADLSavedData savedData, ADLData hostData)
        {
            foreach (SerializableADLParameter adlParamSaved in savedData.Params)
            {
                if (demoData.Parameters.ContainsKey(adlParamSaved.Name))
                {
                    ADLParameter demoParam = demoData.Parameters[adlParamSaved.Name];
                    ADLParameter param = demoParam.Clone() as ADLParameter;
                    if (param != null)
                    {
                        if (param.ADLDataPoints == null)
                        {
                            param.ADLDataPoints = new ADLDataPoints();
                        }

                        param.ADLDataPoints.Clear();

                        foreach (SerializableADLDataPoint dataPointSaved in adlParamSaved.ADLDataPoints)
                        {
                            // Null demo points and points with empty IDs are skipped, and the
                            // first point whose ID matches the saved PointID serves as the
                            // template.
                            IEnumerable<ADLDataPoint> list = demoParam.ADLDataPoints.Where(pt => pt != null).Where(pt => !string.IsNullOrEmpty(pt.ID)).Where(pt => pt.ID.Equals(dataPointSaved.PointID));
                            if (list.Count() > 0)
                            {
                                ADLDataPoint iAdlDataPoint = list.First().Clone() as ADLDataPoint;
                                iAdlDataPoint.YValue = dataPointSaved.YValue;
                                iAdlDataPoint.Description = dataPointSaved.Description;
                                iAdlDataPoint.HIPosition = dataPointSaved.HIPosition;
                                param.ADLDataPoints.Add(iAdlDataPoint);
                            }
                        }

                        hostData.Parameters.Add(adlParamSaved.Name, param);
                    }
                }
            }
        }

        /// <summary>
        /// Save date in ADL parameter object.
        /// </summary>
        /// <param name="savedData">Serialized ADL data.</param>
        /// <param name="adl">Adl.</param>
        private static void SaveADL(this ADLSavedData savedData, ADL adl)
        {
            // Hearing-instrument data wins when it has any parameters; otherwise the host data is
            // saved. The reset date is taken from the same source as the parameters so the two
            // stay consistent.
            if (adl != null && adl.HIData != null && adl.HIData.Parameters != null
                && savedData != null)
            {
                ADLParameters parameters = null;
                DateTime resetDate = DateTime.MinValue;

                if (adl.HIData.Parameters.Count > 0)
                {
                    parameters = adl.HIData.Parameters;
                    resetDate = adl.HIData.ADLResetDate;
                }
                else if (adl.HostData != null && adl.HostData.Parameters != null)
                {
                    parameters = adl.HostData.Parameters;
                    resetDate = adl.HostData.ADLResetDate;
                }

                // The reset date is converted to UTC and written with the invariant culture, which
                // matches how GetAdlResetDate parses it back.
                savedData.ResetDate = new DateTimeOffset(resetDate).ToUniversalTime().ToString(CultureInfo.InvariantCulture);
                savedData.Params.Clear();

                foreach (ADLParameter ap in parameters.Values.Where(p => p != null))
                {
                    // Each parameter is written under its ID with one serializable point per data
                    // point, holding its position, description, ID and Y value.
                    SerializableADLParameter adlparam = new SerializableADLParameter(ap.ID);
                    adlparam.ADLDataPoints.Clear();

                    foreach (ADLDataPoint dataPoint in ap.ADLDataPoints)
                    {
                        SerializableADLDataPoint param = new SerializableADLDataPoint(dataPoint.HIPosition, dataPoint.Description, dataPoint.ID, dataPoint.YValue);

                        adlparam.ADLDataPoints.Add(param);
                    }

                    savedData.Params.Add(adlparam);
                }
            }
            else if (savedData != null && savedData.Params != null)
            {
                // When there is no hearing-instrument ADL data, the saved parameters are cleared
                // so stale points from an earlier save are not written again.
                savedData.Params.Clear();
            }
        }

        /// <summary>
        /// Sets the fitting rule in session.
        /// </summary>
        /// <param name="fittingRuleData">The fitting rule data.</param>
        /// <param name="session">The session.</param>
        public static void SetFittingRuleInSession(this FittingRuleData fittingRuleData, CyveZo.Fuse.Domain.Interfaces.ISession session)
        {
            // Does nothing without a session or its fitting rule manager; any exception below is
            // handled and not rethrown.
            if (session == null)
            {
                return;
            }

            if (session.FittingRuleManager == null)
            {
                return;
            }

            try
            {
                CurveCollection fittingRuleCollection = null;
                // Offset curves are built only when the stored rule has offset levels; otherwise
                // null offsets are passed on.
                if (fittingRuleData.Offsets != null && fittingRuleData.Offsets.DBLevel != null && fittingRuleData.Offsets.DBLevel.Count > 0)
                {
                    fittingRuleCollection = new CurveCollection();
                    foreach (DBLevel dbLevelData in fittingRuleData.Offsets.DBLevel)
                    {
                        string inputLevel = dbLevelData.Level;
                        SysCurve fittingRuleCurve = new SysCurve(CurveTypes.Offset);
                        // Each offset curve's input level is parsed from its stored level name.
                        fittingRuleCurve.SoundInputLevel = (InputLevels)Enum.Parse(typeof(InputLevels), inputLevel);

                        foreach (Pair pair in dbLevelData.Pairs)
                        {
                            SysCurvePoint point = new SysCurvePoint(pair.Frequency, pair.Db);
                            // Offset points are keyed by frequency and hold the stored dB value.
                            fittingRuleCurve.Pairs.Add(pair.Frequency, point);
                        }

                        fittingRuleCollection.Add(fittingRuleCurve);
                    }
                }

                // A missing rule ID or base type ID is passed as an empty string, never null.
                session.FittingRuleManager.CreateTempCustomRuleIfNeeded(fittingRuleData.ID != null ? fittingRuleData.ID : string.Empty, fittingRuleData.BaseTypeId != null ? fittingRuleData.BaseTypeId : string.Empty, fittingRuleCollection);

                ////This code sets the target rule to the rule at the time of save, does not base it on what's written in the program info
                if (!string.IsNullOrEmpty(fittingRuleData.ID) && session.FittingRuleManager.Rules != null)
                {
                    RulePreferenceValue targetRule = session.FittingRuleManager.Rules.Find(r => r.ID == fittingRuleData.ID);
                    if (session.TargetRule.ID != targetRule.ID)
                    {
                        // The target rule is assigned only when its ID differs, so reloading the
                        // same rule does not replace the current target.
                        session.TargetRule = targetRule;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Creates a fitting rule data object from a preference value.
        /// </summary>
        /// <param name="session">The session object.</param>
        /// <param name="ruleInfo">The rule info.</param>
        /// <param name="fittingRuleData">The fitting rule data.</param>
        public static void SetFittingRuleToFittingData(this CyveZo.Fuse.Domain.Interfaces.ISession session, RulePreferenceValue ruleInfo, FittingRuleData fittingRuleData)
        {
            // The rule ID comes from the session's matching rule. The base type ID is the first
            // rule of the same Type, which can be the rule itself, and falls back to the rule's
            // own ID when no rule of that type is found. Custom rules also export one offset level
            // per curve, with null points dropped.
            if (fittingRuleData == null || ruleInfo == null)
            {
                return;
            }

            RulePreferenceValue rule = session.FittingRuleManager.Rules.Find(r => r.ID == ruleInfo.ID);
            if (rule != null)
            {
                fittingRuleData.ID = rule.ID;
                RulePreferenceValue baseRule = session.FittingRuleManager.Rules.Find(r => r.Type == ruleInfo.Type);
                fittingRuleData.BaseTypeId = baseRule != null ? baseRule.ID : rule.ID;

                if (ruleInfo.IsCustom)
                {
                    fittingRuleData.Offsets = new Offsets();

                    foreach (var curveItem in rule.Offsets)
                    {
                        DBLevel dbLevel = new DBLevel(curveItem.SoundInputLevel.ToString());
                        List<Pair> pair = curveItem.Pairs.Where(pair1 => pair1.Value != null).Select(pair1 => new Pair(pair1.Key, pair1.Value.Intensity)).ToList();
                        dbLevel.Pairs = new ObservableCollection<Pair>(pair);
                        fittingRuleData.Offsets.DBLevel.Add(dbLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether one stored program holds the legacy all-around environment and, if so,
        /// where its directionality value goes. With an AdaptiveDirectionality value of "Omni" or
        /// "SoftSwitching", the program moves to the NaturalDirectionality environment and feature,
        /// and that value is carried over. Any other value, or no such entry, moves it to "Basic"
        /// with AdaptiveDirectionality as the migrated feature. Programs in any other environment
        /// return false with all three outputs empty.
        /// </summary>
        private static bool MigrateLegacy(CyveZo.Fuse.FittingDataSerialization.ProgramData programdata, out string newEnvironmentId, out string migratedFeatureId, out string legacyFeatureValue)
        {
            newEnvironmentId = string.Empty;
            migratedFeatureId = string.Empty;
            legacyFeatureValue = string.Empty;
            bool hasMigratedLegacyData = false;

            string legacyAoEnvironmentId = string.Empty; //// 5.2 - 5.7 - 5.8 - Noah3.x all had different legacy IDs, were all 'All Around'

            if (CyveZo.Fuse.Domain.Session.Instance.LegacyMigrateEnvironmentMapper != null)
            {
                // The legacy mapper turns the all-around key into the environment ID used in this
                // host data; when there is no mapper the ID stays empty and nothing migrates.
                legacyAoEnvironmentId = CyveZo.Fuse.Domain.Session.Instance.LegacyMigrateEnvironmentMapper.Invoke("BasicPlusSoftSwitching");
            }

            if (!string.IsNullOrEmpty(legacyAoEnvironmentId) && programdata.Environment.ID == legacyAoEnvironmentId)
            {
                var adaptiveDirectionalityFeatureEntryData = programdata.Environment.Features.FirstOrDefault(f => f.ID == "AdaptiveDirectionality");
                if (adaptiveDirectionalityFeatureEntryData != null && adaptiveDirectionalityFeatureEntryData.Value != null
                    && (adaptiveDirectionalityFeatureEntryData.Value == "Omni" || adaptiveDirectionalityFeatureEntryData.Value == "SoftSwitching"))
                {
                    newEnvironmentId = "NaturalDirectionality";
                    hasMigratedLegacyData = true;
                    migratedFeatureId = "NaturalDirectionality";
                    legacyFeatureValue = adaptiveDirectionalityFeatureEntryData.Value; // Omni or SoftSwitching
                }
                else
                {
                    newEnvironmentId = "Basic";
                    hasMigratedLegacyData = true;

                    //// 'NaturalDirectionality' was 'AdaptiveDirectionality' - old legacy basic environments use AdaptiveDirectionality - migrate that to NaturalDirectionality
                    migratedFeatureId = "AdaptiveDirectionality";
                    // On this branch the AdaptiveDirectionality entry may be missing; then the
                    // value stays empty.
                    legacyFeatureValue = adaptiveDirectionalityFeatureEntryData?.Value ?? string.Empty;
                }
            }

            return hasMigratedLegacyData;
        }

        /// <summary>
        /// For each stored program, finds the slot at its Location, possibly migrates it, and then
        /// selects an environment. The environment comes first from the slot's own list, by the
        /// migrated or stored ID, and otherwise is a clone of the product's template. Feature
        /// values, the fitting rule, the gain, satisfy-start and MPO curves, autorelation and the
        /// display name are then restored. Locations beyond the slot count, or programs without an
        /// environment, are skipped.
        /// </summary>
        private static void ProcessProgramFeaturesWithLegacyMigration(this CyveZo.Fuse.Domain.ActiveProduct activeproduct, CyveZo.Fuse.Domain.Interfaces.ISession session, ObservableCollection<ProgramData> programs)
        {
            if (activeproduct == null || programs == null || session == null)
            {
                return;
            }

            // The check is repeated here, so a program is migrated only when the file as a whole
            // qualifies.
            bool isMigratingLegacyAoData = IsAllAroundLegacyMigration(activeproduct, programs);

            int index = 0;

            foreach (ProgramData programdata in programs)
            {
                index = programdata.Location;
                ProgramSlot slot = null;
                if (index < activeproduct.AvailablePrograms.Count)
                {
                    slot = activeproduct.AvailablePrograms[index];
                }

                if (slot != null && programdata != null && programdata.Environment != null)
                {
                    Environment environment = null;
                    FeatureData directionalityFeatureEntryData = null;
                    string computedLegacyEnviromentID = string.Empty;
                    string migratedFeatureId = string.Empty;
                    string directionalityValue = string.Empty;

                    bool hasMigratedLegacyData = false;

                    if (isMigratingLegacyAoData)
                    {
                        hasMigratedLegacyData = MigrateLegacy(programdata, out computedLegacyEnviromentID, out migratedFeatureId, out directionalityValue);
                    }

                    if (slot.Environments != null && slot.Environments.Count > 0)
                    {
                        if (hasMigratedLegacyData)
                        {
                            //// This is the legacy AO bucket setting - 'AdaptiveDirectionality'
                            directionalityFeatureEntryData = programdata.Environment.Features.FirstOrDefault(f => f.ID == migratedFeatureId);
                            if (directionalityFeatureEntryData != null)
                            {
                                directionalityValue = directionalityFeatureEntryData.Value; // Omni or SoftSwitching
                            }

                            environment = slot.Environments.Find(ev => ev.ID == computedLegacyEnviromentID);
                        }
                        else
                        {
                            environment = slot.Environments.Find(ev => ev.ID == programdata.Environment.ID);
                        }

                        if (environment != null)
                        {
                            // The slot switches environment only when it differs; a migrated
                            // program also gets the new ID as its default environment name.
                            if (slot.CurrentEnvironment == null || slot.CurrentEnvironment != environment)
                            {
                                slot.CurrentEnvironment = environment;

                                if (slot.Program != null)
                                {
                                    slot.Program.Environment = environment;
                                }

                                if (hasMigratedLegacyData)
                                {
                                    slot.DefaultEnvironmentName = computedLegacyEnviromentID;
                                }
                            }
                        }
                    }

                    // When the slot does not list the environment, a clone of the product's
                    // template is used, so the slot holds its own copy and not the shared
                    // template.
                    if (environment == null)
                    {
                        Environment tempEnvironment = null;

                        if (hasMigratedLegacyData)
                        {
                            //// This is the legacy AO bucket setting - 'AdaptiveDirectionality'
                            directionalityFeatureEntryData = programdata.Environment.Features.FirstOrDefault(f => f.ID == migratedFeatureId);
                            if (directionalityFeatureEntryData != null)
                            {
                                directionalityValue = directionalityFeatureEntryData.Value; // Omni or SoftSwitching
                            }
                        }
                        else
                        {
                            // Programs that are not migrated pass their stored ID through
                            // EnvironmentMapper, which can rename environments from older files.
                            computedLegacyEnviromentID = programdata.Environment.ID;

                            if (CyveZo.Fuse.Domain.Session.Instance.EnvironmentMapper != null)
                            {
                                computedLegacyEnviromentID = CyveZo.Fuse.Domain.Session.Instance.EnvironmentMapper.Invoke(programdata.Environment.ID);
                            }
                        }

                        // A mapped ID the product does not define leaves the program without an
                        // environment, and nothing further is restored for it.
                        if (activeproduct.Environments != null && activeproduct.Environments.ContainsKey(computedLegacyEnviromentID))
                        {
                            tempEnvironment = activeproduct.Environments[computedLegacyEnviromentID];
                        }

                        if (tempEnvironment != null)
                        {
                            environment = tempEnvironment.Clone() as Environment;
                            slot.CurrentEnvironment = environment;

                            if (slot.Program != null)
                            {
                                slot.Program.Environment = environment;
                            }

                            if (hasMigratedLegacyData)
                            {
                                slot.DefaultEnvironmentName = computedLegacyEnviromentID;
                            }
                        }
                    }

                    if (environment != null)
                    {
                        //// If there is no 'Basic' directionality feature, and we're loading a legacy program - assign its stored value to the preset basic
                        if (hasMigratedLegacyData && (programdata.Environment.Features.FirstOrDefault(f => f.ID == migratedFeatureId) == null)
                                && environment.Features.ContainsKey(migratedFeatureId))
                        {
                            CyveZo.Fuse.DomainFeatures.Feature directionalityFeature = environment.Features[migratedFeatureId];

                            if (directionalityFeature != null && !string.IsNullOrEmpty(directionalityValue))
                            {
                                SetFeatureValue(directionalityFeature, directionalityValue);
                            }

                            foreach (FeatureData featuredata in programdata.Environment.Features)
                            {
                                if (environment.ContainsFeatureWithId(featuredata.ID))
                                {
                                    SetFeatureValue(environment.Features[featuredata.ID], featuredata.Value);
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the stored feature with the migrated ID is not copied
                            // under its own ID. Its value goes to the environment's migrated
                            // feature, or to NaturalDirectionality when the AdaptiveDirectionality
                            // entry is null; every other stored feature is copied when the
                            // environment has it.
                            foreach (FeatureData featuredata in programdata.Environment.Features)
                            {
                                if (hasMigratedLegacyData && featuredata.ID == migratedFeatureId)
                                {
                                    //// This is the legacy Feature.AdaptiveDirectionality setting - which we need to migration offsets from
                                    CyveZo.Fuse.DomainFeatures.Feature migratedFeature = environment.Features[migratedFeatureId];

                                    //// 'AdaptiveDirectionality' falls back to 'NaturalDirectionality' while migrating
                                    if (migratedFeature == null && migratedFeatureId == "AdaptiveDirectionality")
                                    {
                                        migratedFeature = environment.Features["NaturalDirectionality"];
                                    }

                                    if (migratedFeature != null && !string.IsNullOrEmpty(directionalityValue))
                                    {
                                        SetFeatureValue(migratedFeature, directionalityValue);
                                    }

                                    continue;
                                }

                                if (environment.ContainsFeatureWithId(featuredata.ID))
                                {
                                    SetFeatureValue(environment.Features[featuredata.ID], featuredata.Value);
                                }
                            }
                        }

                        // Each program with a stored rule calls into the session again, so a later
                        // program can replace the target rule set by an earlier one.
                        if (programdata.FittingRule != null)
                        {
                            SetFittingRuleInSession(programdata.FittingRule, session);
                        }

                        // The gain, satisfy-start gain and MPO curves are rebuilt from the stored
                        // data and replace the program's current curves.
                        SetGainsInDomain(programdata, slot);
                        SetSatisfyStartGainsInDomain(programdata, slot);
                        SetMPOInDomain(programdata, slot);

                        slot.Program.IsAutorelated = programdata.AutoRelate;

                        // When loading from the host, BLE devices whose environment has a
                        // remote-control app name get the display name checked for length before
                        // it is set through the host-specific setter; otherwise the name is
                        // assigned directly.
                        if (session.IsLoadingFromHost)
                        {
                            // For AOD Loading, RC names should allow special characters too.
                            string validProgramName = programdata.DisplayName;
                            if (activeproduct.IsBLEDevice && environment.RemoteControlAppName != null)
                            {
                                RCProgramNamesValidation rcProgramNamesValidation = new RCProgramNamesValidation(Session.Instance);
                                validProgramName = rcProgramNamesValidation.ValidateBLEProgramNameLength(programdata.DisplayName, slot.AutoProgramType, environment.RemoteControlAppName);
                            }

                            slot.Program.SetProgramDisplayNameFromNoah(validProgramName);
                        }
                        else
                        {
                            slot.Program.DisplayName = programdata.DisplayName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same slot, environment and feature steps as the migration path, without
        /// renaming, and is used for accessory slots and for non-legacy files. After restoring
        /// values it also enforces the slot's TSG feature rules.
        /// </summary>
        private static void ProcessProgramFeatures(this CyveZo.Fuse.Domain.ActiveProduct activeproduct, CyveZo.Fuse.Domain.Interfaces.ISession session, ObservableCollection<ProgramData> programs, bool isAccessory)
        {
            if (activeproduct == null || programs == null || session == null)
            {
                return;
            }

            int index = 0;

            foreach (ProgramData programdata in programs)
            {
                index = programdata.Location;
                ProgramSlot slot = null;
                if (isAccessory)
                {
                    // The flag picks the accessory or the regular slot list; a Location beyond
                    // that list skips the program.
                    if (index < activeproduct.AccessoryPrograms.Count)
                    {
                        slot = activeproduct.AccessoryPrograms[index];
                    }
                }
                else
                {
                    if (index < activeproduct.AvailablePrograms.Count)
                    {
                        slot = activeproduct.AvailablePrograms[index];
                    }
                }

                if (slot != null)
                {
                    CyveZo.Fuse.Domain.Environment environment = null;

                    // This is to set the proper environment feature to each instance of environment
                    if (slot.Environments != null && slot.Environments.Count > 0)
                    {
                        // The stored environment ID is first looked up in the slot's own list of
                        // environments.
                        environment = slot.Environments.Find(ev => ev.ID == programdata.Environment.ID);
                        if (environment != null)
                        {
                            if (slot.CurrentEnvironment == null || slot.CurrentEnvironment != environment)
                            {
                                slot.CurrentEnvironment = environment;
                                slot.Program.Environment = environment;
                            }
                        }
                    }

                    if (environment == null)
                    {
                        string environmentId = programdata.Environment.ID;

                        if (CyveZo.Fuse.Domain.Session.Instance.EnvironmentMapper != null)
                        {
                            environmentId = CyveZo.Fuse.Domain.Session.Instance.EnvironmentMapper.Invoke(programdata.Environment.ID);
                        }

                        // The mapped ID is read directly from the product's environment table, and
                        // a non-null entry is cloned so that the slot gets its own copy.
                        CyveZo.Fuse.Domain.Environment tempEnvironment = activeproduct.Environments[environmentId];
                        if (tempEnvironment != null)
                        {
                            environment = tempEnvironment.Clone() as CyveZo.Fuse.Domain.Environment;
                            slot.CurrentEnvironment = environment;
                            slot.Program.Environment = environment;
                        }
                    }

                    if (environment != null)
                    {
                        foreach (FeatureData featuredata in programdata.Environment.Features)
                        {
                            if (environment.ContainsFeatureWithId(featuredata.ID))
                            {
                                SetFeatureValue(environment.Features[featuredata.ID], featuredata.Value);
                            }
                        }

                        if (programdata.FittingRule != null)
                        {
                            SetFittingRuleInSession(programdata.FittingRule, session);
                        }

                        SetGainsInDomain(programdata, slot);
                        SetSatisfyStartGainsInDomain(programdata, slot);
                        SetMPOInDomain(programdata, slot);

                        slot.Program.IsAutorelated = programdata.AutoRelate;

                        // Runs after feature values, rule and curves are restored, so the rules
                        // see the loaded state.
                        slot.EnforceTsgFeatureRules(false);

                        if (session.IsLoadingFromHost)
                        {
                            // For AOD Loading, RC names should allow special characters too.
                            string validProgramName = programdata.DisplayName;
                            if (activeproduct.IsBLEDevice && environment.RemoteControlAppName != null)
                            {
                                RCProgramNamesValidation rcProgramNamesValidation = new RCProgramNamesValidation(Session.Instance);
                                validProgramName = rcProgramNamesValidation.ValidateBLEProgramNameLength(programdata.DisplayName, slot.AutoProgramType, environment.RemoteControlAppName);
                            }

                            slot.Program.SetProgramDisplayNameFromNoah(validProgramName);
                        }
                        else
                        {
                            slot.Program.DisplayName = programdata.DisplayName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for host data that exists, whose file version is unset or has a major number
        /// below 2, and whose legacy mapper maps the all-around key to itself. The product must
        /// also be flagged all-around legacy, and at least one stored program must use that
        /// environment ID. For example, a version 1 file with an identity mapper and one such
        /// program qualifies.
        /// </summary>
        private static bool IsAllAroundLegacyMigration(CyveZo.Fuse.Domain.ActiveProduct activeproduct, ObservableCollection<ProgramData> programs)
        {
            if (activeproduct == null || programs == null)
            {
                return false;
            }

            XFittingData hostFittingData = Session.Instance.HostFittingData;
            if (hostFittingData == null)
            {
                return false;
            }

            if (hostFittingData.DataFileVersion != null && (hostFittingData.DataFileVersion.Major >= 2))
            {
                return false;
            }

            string newId = string.Empty;

            if (Session.Instance.LegacyMigrateEnvironmentMapper != null)
            {
                newId = Session.Instance.LegacyMigrateEnvironmentMapper.Invoke("BasicPlusSoftSwitching");
            }

            return newId == "BasicPlusSoftSwitching" && activeproduct.IsAllAroundLegacy && programs.FirstOrDefault(p => p.Environment != null && p.Environment.ID == newId) != null;
        }

        /// <summary>
        /// Builds a single MPO curve from the stored pairs, keyed by frequency, and replaces the
        /// program's MPO collection; the stored MPO list must be present.
        /// </summary>
        private static void SetMPOInDomain(CyveZo.Fuse.FittingDataSerialization.ProgramData programdata, ProgramSlot slot)
        {
            CurveCollection mpoCollection = new CurveCollection();
            SysCurve mpoCurve = new SysCurve(CurveTypes.MPO);
            foreach (Pair pair in programdata.MPO)
            {
                SysCurvePoint point = new SysCurvePoint(pair.Frequency, pair.Db);
                mpoCurve.Pairs.Add(pair.Frequency, point);
            }

            mpoCollection.Add(mpoCurve);
            slot.Program.MPO = mpoCollection;
        }

        /// <summary>
        /// Builds one gain curve per stored level, parsing the level name into InputLevels, which
        /// throws on an unknown name; the stored gains must be present.
        /// </summary>
        private static void SetGainsInDomain(CyveZo.Fuse.FittingDataSerialization.ProgramData programdata, ProgramSlot slot)
        {
            CurveCollection gainCollection = new CurveCollection();
            foreach (DBLevel dbLevelData in programdata.Gains.DBLevel)
            {
                string inputLevel = dbLevelData.Level;
                SysCurve gainCurve = new SysCurve(CurveTypes.Gain);
                gainCurve.SoundInputLevel = (InputLevels)Enum.Parse(typeof(InputLevels), inputLevel);

                foreach (Pair pair in dbLevelData.Pairs)
                {
                    SysCurvePoint point = new SysCurvePoint(pair.Frequency, pair.Db);
                    gainCurve.Pairs.Add(pair.Frequency, point);
                }

                gainCollection.Add(gainCurve);
            }

            slot.Program.Gains = gainCollection;
        }

        /// <summary>
        /// Satisfy-start gains are optional; when present, one collection instance is assigned to
        /// both the start and the initial start gains, so the two properties share it.
        /// </summary>
        private static void SetSatisfyStartGainsInDomain(CyveZo.Fuse.FittingDataSerialization.ProgramData programdata, ProgramSlot slot)
        {
            if (programdata.SatisfyStartGains != null)
            {
                CurveCollection satisfyStartGainCollection = new CurveCollection();
                foreach (DBLevel dbLevelData in programdata.SatisfyStartGains.DBLevel)
                {
                    string inputLevel = dbLevelData.Level;
                    SysCurve gainCurve = new SysCurve(CurveTypes.Gain);
                    gainCurve.SoundInputLevel = (InputLevels)Enum.Parse(typeof(InputLevels), inputLevel);

                    foreach (Pair pair in dbLevelData.Pairs)
                    {
                        SysCurvePoint point = new SysCurvePoint(pair.Frequency, pair.Db);
                        gainCurve.Pairs.Add(pair.Frequency, point);
                    }

                    satisfyStartGainCollection.Add(gainCurve);
                }

                slot.Program.SatisfyStartGains = satisfyStartGainCollection;
                slot.Program.SatisfyInitialStartGains = satisfyStartGainCollection;
            }
        }

        /// <summary>
        /// Applies one stored string to a feature, checking the cases in this order. A null or
        /// empty string leaves the feature unchanged, and the literal text "null" clears the value.
        /// An EVFT feature receives an int array. A feature without a value table is converted to
        /// the runtime type of its current value. Any other feature is looked up in its value table
        /// by key.
        /// </summary>
        private static void SetFeatureValue(this CyveZo.Fuse.DomainFeatures.Feature feature, string value)
        {
            if (feature == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            if (value == "null") // This is for some legacy data where null is stored as string.
            {
                feature.Value = null;
            }
            else if (feature is EVFT)
            {
                EVFT evftFeature = feature as EVFT;
                try
                {
                    string[] split = CyveZo.Fuse.Support.Utils.ConvertStringToArray(value);
                    // Each piece is converted with Convert.ToInt32; a piece that is not an integer
                    // throws, and the handler leaves the previous value in place.
                    evftFeature.Value = split.Select(p => Convert.ToInt32(p)).ToArray();
                }
                catch (Exception ex)
                {
                    CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                }
            }
            else
            {
                if (feature.Values == null || feature.Values.Count() == 0)
                {
                    try
                    {
                        if (feature.Value != null)
                        {
                            Type convertType = feature.Value.GetType();
                            // The text is converted to the type of the current value with the
                            // invariant culture; for example a current double and "2.5" give 2.5.
                            // A feature whose current value is null cannot be set this way.
                            feature.Value = Convert.ChangeType(value, convertType, CultureInfo.InvariantCulture);
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
                    }
                }
                else
                {
                    if (feature.Values.ContainsKey(value))
                    {
                        feature.Value = feature.Values[value];
                    }
                    else
                    {
                        // Session files store the entire vent configuration in the session file (ex. VentConfiguration with 3 mm inch dome). For Vent Configuration features, we only care about the value of the configuration as it appears in the enumeration (ex. inch, mm, small, etc.). First we try to see if a key exists in the enumeration that matches "value", otherwise we try to find a key that "startsWith" the serialized value string.
                        if (feature.ID == "VentConfiguration" && feature.Values.Keys.Any(c => c.StartsWith(value)))
                        {
                            // The first key that starts with the stored text is used.
                            string featureValueKey = feature.Values.Keys.FirstOrDefault(c => c.StartsWith(value));
                            feature.Value = feature.Values[featureValueKey];
                        }
                        else
                        {
                            // Any other unknown key resets the feature to its default value
                            // instead of keeping the old one.
                            feature.Value = feature.DefaultFeatureValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only slots that are active, HI-enabled and have a program with an environment are
        /// written. Each written slot's Location is its index in the full slot list, including
        /// skipped slots, so loading maps it back to the same slot. The target list is replaced
        /// only when at least one slot qualifies, so an element keeps its earlier programs
        /// otherwise.
        /// </summary>
        private static void ProcessProgramFeatures(this CyveZo.Fuse.FittingDataSerialization.ActiveProductElement activeproductElement, CyveZo.Fuse.Domain.Interfaces.ISession session, ProgramSlots slots, bool isAccessory)
        {
            if (activeproductElement == null || slots == null || session == null)
            {
                return;
            }

            ObservableCollection<ProgramData> programs = new ObservableCollection<ProgramData>();

            foreach (ProgramSlot slot in slots)
            {
                if (slot.IsActive && slot.IsHIEnabled && slot.Program != null && slot.Program.Environment != null)
                {
                    ProgramData programdata = new ProgramData();

                    EnvironmentData environmentdata = programdata.Environment;
                    environmentdata.ID = slot.Program.Environment.ID;

                    programdata.Location = slots.IndexOf(slot);

                    programdata.AutoRelate = slot.Program.IsAutorelated;

                    programdata.DisplayName = slot.Program.DisplayName;

                    environmentdata.Features.Clear();
                    foreach (CyveZo.Fuse.DomainFeatures.Feature feature in slot.Program.Environment.Features.Values)
                    {
                        // A feature with no value is written as an empty string, which
                        // SetFeatureValue ignores on load, so that feature keeps whatever value
                        // the environment already has.
                        string featureValue = string.Empty;
                        if (feature.Value != null)
                        {
                            if (feature is EVFT)
                            {
                                // EVFT arrays go through the same utility pair that
                                // SetFeatureValue uses to split them back.
                                featureValue = CyveZo.Fuse.Support.Utils.ConvertArrayToString(feature.Value as Array);
                            }
                            else if (feature.Value is FeatureValue)
                            {
                                featureValue = ((FeatureValue)feature.Value).FeatureValueId;
                            }
                            else
                            {
                                featureValue = feature.Value.ToString();
                            }
                        }

                        FeatureData featureParameter = new FeatureData(feature.ID, featureValue);
                        environmentdata.Features.Add(featureParameter);
                    }

                    // Fills the program's FittingRule in place; nothing is written when the slot's
                    // rule info is null.
                    SetFittingRuleToFittingData(session, slot.Program.RuleInfo, programdata.FittingRule);

                    ////Set Gains in FittingData
                    SetGainsFromDomain(slot, programdata);
                    SetSatisfyStartGainsFromDomain(slot, programdata);
                    SetMPOFromDomain(slot, programdata);

                    programs.Add(programdata);
                }
            }

            if (programs != null && programs.Any())
            {
                if (isAccessory)
                {
                    activeproductElement.AccessoryPrograms = programs;
                }
                else
                {
                    activeproductElement.Programs = programs;
                }
            }
        }

        private static void SetMPOFromDomain(CyveZo.Fuse.Domain.ProgramSlot slot, ProgramData programData)
        {
            // Only the first MPO curve is saved, matching SetMPOInDomain, which rebuilds exactly
            // one; null points are dropped.
            SysCurve mpoCurve = slot.Program.MPO[0];
            if (mpoCurve != null)
            {
                List<Pair> pair = mpoCurve.Pairs.Where(pair1 => pair1.Value != null).Select(pair1 => new Pair(pair1.Key, pair1.Value.Intensity)).ToList();
                programData.MPO = new ObservableCollection<Pair>(pair);
            }
        }

        private static void SetGainsFromDomain(CyveZo.Fuse.Domain.ProgramSlot slot, ProgramData programData)
        {
            // One level per gain curve, named by its input level enum so that SetGainsInDomain can
            // parse it back.
            programData.Gains = new Gains();
            foreach (SysCurve gainCurve in slot.Program.Gains)
            {
                DBLevel dbLevel = new DBLevel(gainCurve.SoundInputLevel.ToString());
                List<Pair> pair = gainCurve.Pairs.Where(pair1 => pair1.Value != null).Select(pair1 => new Pair(pair1.Key, pair1.Value.Intensity)).ToList();
                dbLevel.Pairs = new ObservableCollection<Pair>(pair);

                programData.Gains.DBLevel.Add(dbLevel);
            }
        }

        private static void SetSatisfyStartGainsFromDomain(CyveZo.Fuse.Domain.ProgramSlot slot, ProgramData programData)
        {
            // Satisfy-start gains are always written, possibly with no levels, while loading
            // replaces them only when the element is present.
            programData.SatisfyStartGains = new Gains();
            foreach (SysCurve gainCurve in slot.Program.SatisfyStartGains)
            {
                DBLevel dbLevel = new DBLevel(gainCurve.SoundInputLevel.ToString());
                List<Pair> pair = gainCurve.Pairs.Where(pair1 => pair1.Value != null).Select(pair1 => new Pair(pair1.Key, pair1.Value.Intensity)).ToList();
                dbLevel.Pairs = new ObservableCollection<Pair>(pair);
                programData.SatisfyStartGains.DBLevel.Add(dbLevel);
            }
        }

        /// <summary>
        /// String-service IDs for the localized names of the per-day hour options; only
        /// ToObjectName reads them.
        /// </summary>
        private static class HoursStringIDs
        {
            public static readonly string TwoHours = "7980";

            public static readonly string FourHours = "7897";

            public static readonly string SixHours = "7898";

            public static readonly string EightHours = "7899";

            public static readonly string TenHours = "7900";

            public static readonly string TwelveHours = "7901";

            public static readonly string FourteenHours = "7902";

            public static readonly string SixteenHours = "7903";
        }

        /// <summary>
        /// String-service IDs for the localized names of the duration options, read by the duration
        /// ToObjectName overload.
        /// </summary>
        private static class DaysStringIDs
        {
            public static readonly string OneWeek = "7888";
            public static readonly string TwoWeeks = "7889";
            public static readonly string ThreeWeeks = "7890";
            public static readonly string FourWeeks = "7891";
            public static readonly string TwoMonths = "7892";
            public static readonly string ThreeMonths = "7893";
            public static readonly string FourMonths = "7894";
            public static readonly string FiveMonths = "7895";
            public static readonly string SixMonths = "7896";
        }

        /// <summary>
        /// Converts the selected SatisfyPerDayHoursPref to an ObjectName.
        /// </summary>
        /// <param name="perDayHours">The selected SatisfyPerDayHoursPref</param>
        /// <param name="stringService">The StringService used for converting into strings.</param>
        /// <returns>An ObjectName with the string ID of the selected pref</returns>
        public static ObjectName ToObjectName(this SatisfyPerDayHours perDayHours, IStringServiceManager stringService)
        {
            // An empty ObjectName is returned when there is no string service or the option is not
            // listed; otherwise the name comes from the string service for the matching ID.
            ObjectName objectName = new ObjectName();
            if (stringService == null)
            {
                return objectName;
            }

            switch (perDayHours)
            {
                case SatisfyPerDayHours.TwoHours:
                    objectName = stringService.GetString(HoursStringIDs.TwoHours);
                    break;
                case SatisfyPerDayHours.FourHours:
                    objectName = stringService.GetString(HoursStringIDs.FourHours);
                    break;
                case SatisfyPerDayHours.SixHours:
                    objectName = stringService.GetString(HoursStringIDs.SixHours);
                    break;
                case SatisfyPerDayHours.EightHours:
                    objectName = stringService.GetString(HoursStringIDs.EightHours);
                    break;
                case SatisfyPerDayHours.TenHours:
                    objectName = stringService.GetString(HoursStringIDs.TenHours);
                    break;
                case SatisfyPerDayHours.TwelveHours:
                    objectName = stringService.GetString(HoursStringIDs.TwelveHours);
                    break;
                case SatisfyPerDayHours.FourteenHours:
                    objectName = stringService.GetString(HoursStringIDs.FourteenHours);
                    break;
                case SatisfyPerDayHours.SixteenHours:
                    objectName = stringService.GetString(HoursStringIDs.SixteenHours);
                    break;
                default:
                    break;
            }

            return objectName;
        }

        /// <summary>
        /// Converts the selected SatisfyDurationPreference to an ObjectName.
        /// </summary>
        /// <param name="satisfyDuration">The selected SatisfyDurationPreference</param>
        /// <param name="stringService">The StringService used for converting into strings.</param>
        /// <returns>An ObjectName with the string ID of the selected pref</returns>
        public static ObjectName ToObjectName(this SatisfyDurationDays satisfyDuration, IStringServiceManager stringService)
        {
            // Works like the hours overload: an empty ObjectName without a string service or for
            // an unlisted option, otherwise the string-service entry for the matching ID.
            ObjectName objectName = new ObjectName();
            if (stringService == null)
            {
                return objectName;
            }

            switch (satisfyDuration)
            {
                case SatisfyDurationDays.OneWeek:
                    objectName = stringService.GetString(DaysStringIDs.OneWeek);
                    break;
                case SatisfyDurationDays.TwoWeeks:
                    objectName = stringService.GetString(DaysStringIDs.TwoWeeks);
                    break;
                case SatisfyDurationDays.ThreeWeeks:
                    objectName = stringService.GetString(DaysStringIDs.ThreeWeeks);
                    break;
                case SatisfyDurationDays.FourWeeks:
                    objectName = stringService.GetString(DaysStringIDs.FourWeeks);
                    break;
                case SatisfyDurationDays.TwoMonths:
                    objectName = stringService.GetString(DaysStringIDs.TwoMonths);
                    break;
                case SatisfyDurationDays.ThreeMonths:
                    objectName = stringService.GetString(DaysStringIDs.ThreeMonths);
                    break;
                case SatisfyDurationDays.FourMonths:
                    objectName = stringService.GetString(DaysStringIDs.FourMonths);
                    break;
                case SatisfyDurationDays.FiveMonths:
                    objectName = stringService.GetString(DaysStringIDs.FiveMonths);
                    break;
                case SatisfyDurationDays.SixMonths:
                    objectName = stringService.GetString(DaysStringIDs.SixMonths);
                    break;
                default:
                    break;
            }

            return objectName;
        }
    }
}
