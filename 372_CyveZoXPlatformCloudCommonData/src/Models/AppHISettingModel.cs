using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Decoded per-side program settings built from raw gain and feature bytes; the layout depends
    /// on the algorithm package.
    /// </summary>
    public class AppHISettingModel
    {
        // Keeping same logic as in bare for now
        const short SkipProgramIndexForExtended = 5;
        /// <summary>
        /// Program slot 5 is both the skipped input index and the slot that input 6 is stored into,
        /// so the two constants must stay equal.
        /// </summary>
        const short AutoPhoneProgramIndex = 5;
        const short StreamerProgramIndex = 6;

        /// <summary>
        /// Standard bandwidth reads inputs 1..4; extended reads 1..9 minus 5, which gives eight
        /// programs.
        /// </summary>
        const short MaxProgramCount = 4;
        const short MaxProgramCountExtended = 9;
        const short ProgramStdFeaturesCountStandard = 8;
        const short ProgramStdFeaturesCountExtended = 9;
        const short ProgramGainDataLengthStandard = 12;
        const short ProgramGainDataLengthExtended = 13;
        const int MaxProgramNumber = 7;

        AlgoPackage _AlgoPlatform;
        bool _IsExtendedBandWidth;

        // This holds side for the settings
        public EarSide Side { get; set; }

        // This holds environment ID for each program.
        public uint[] ProgramEnvironmentIds { get; set; }

        // These are programs and their gain and standard features
        public List<AppProgramDataModel> Programs { get; set; }

        public int Volume { get; set; }

        public bool IsMuted { get; set; }

        /// <summary>
        /// The default side and the default package are enum value 0; when that value is not P6,
        /// the model decodes as extended bandwidth.
        /// </summary>
        public AppHISettingModel()
                 :this((EarSide)0)
        {

		}

		public AppHISettingModel(EarSide side)
            : this(side, (AlgoPackage)0)
        {
            
        }

        public AppHISettingModel(EarSide side, AlgoPackage algoPlatform)
        {
            this.InitializeAlgoPlatform(algoPlatform);

            this.Side = side;
            this.Programs = new List<AppProgramDataModel>();
            this.ProgramEnvironmentIds = new uint[MaxProgramNumber];
        }

        /// <summary>
        /// The package is taken from the BLE device name; for a null or empty name the package
        /// given by the base constructor stays.
        /// </summary>
        public AppHISettingModel(EarSide side, string deviceName) : this(side)
        {
            if (!string.IsNullOrEmpty(deviceName))
            {
                var bleIdentifier = new BleIdentifier.BleIdentifier(deviceName);
                if (bleIdentifier != null)
                {
                    // Runs after the base constructor, so it replaces both the package and the
                    // bandwidth flag it set.
                    this.InitializeAlgoPlatform(bleIdentifier.AlgoPackage);
                }
            }
        }

        private void InitializeAlgoPlatform(AlgoPackage algoPlatform)
        {
            _AlgoPlatform = algoPlatform;
            // Every package other than Palpatine6 counts as extended, including ones AddStandardFeatures
            // later rejects with an exception.
            _IsExtendedBandWidth = _AlgoPlatform != AlgoPackage.Palpatine6;
        }

        /// <summary>
        /// This method extracts program data for 4 programs and adds them to the AppHISettingModel
        /// </summary>
        /// <param name="gainData">byte array for gain data in bare bytes</param>
        /// <param name="featureArray">Array of the feature bytes as bare bytes</param>
        /// <param name="programEnvironmentIds">Array of Program Environment data</param>
        public void AddData(byte[] gainData, byte[] featureArray, uint[] programEnvironmentIds = null)
        {
            // If either array is null, nothing is added at all.
            if (gainData != null && featureArray != null)
            {
                var gainDataLength = _IsExtendedBandWidth ? ProgramGainDataLengthExtended : ProgramGainDataLengthStandard;
                var featuresCount = _IsExtendedBandWidth ? ProgramStdFeaturesCountExtended : ProgramStdFeaturesCountStandard;
                var max = _IsExtendedBandWidth ? MaxProgramCountExtended : MaxProgramCount;

                // Inputs are 1-based; input i takes the slice starting at (i-1)*length, so
                // extended input 7 reads gain bytes 78..90.
                for (Int16 index = 1; index <= max; index++)
                {
                    // Based on bare demand we require to skip this index 
                    if (index != SkipProgramIndexForExtended)
                    {
                        uint programEnvironmentId = 0;
                        // Skip and Take do not throw on short input; a short slice is later
                        // rejected by length checks, or simply ignored.
                        var features = featureArray.Skip((index - 1) * featuresCount).Take(featuresCount).ToArray();
                        var gainValues = gainData.Skip((index - 1) * gainDataLength).Take(gainDataLength).ToArray();

                        // Environment ids are used only when at least max entries are present;
                        // otherwise every program gets 0.
                        if (programEnvironmentIds != null && programEnvironmentIds.Length >= max)
                        {
                            // For index 9 this reads element 8, so the default seven-element
                            // ProgramEnvironmentIds array fails the length check and all ids
                            // become 0.
                            programEnvironmentId = programEnvironmentIds[index - 1];
                        }

                        // Inputs 6..9 after the skip are folded: 6 goes to slot 5, and 7, 8 and 9
                        // all go to slot 6, each overwriting the one before.
                        if (index > SkipProgramIndexForExtended)
                        {
                            if (index == AutoPhoneProgramIndex + 1)
                            {
                                AddProgramData(AutoPhoneProgramIndex, features, gainValues, programEnvironmentId);
                            }
                            else
                            {
                                AddProgramData(StreamerProgramIndex, features, gainValues, programEnvironmentId);
                            }
                        }
                        else
                        {
                            AddProgramData(index, features, gainValues, programEnvironmentId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Electric hearing instrument program data
        /// </summary>
        /// <param name="programIndex">Program index</param>
        /// <param name="featurearray"></param>
        /// <param name="gaindata"></param>
        /// <param name="programEnvironmentId"></param>
        public void AddProgramData(short programIndex, byte[] featurearray, byte[] gaindata, uint programEnvironmentId = 0)
        {
            // The index -1 is the default from the parameterless AppProgramDataModel constructor
            // and is refused here.
            if (featurearray != null && gaindata != null && programIndex != -1)
            {
                // Programs are unique by index; adding again updates the existing entry in place.
                var exsistingProgramModel = this.Programs.FirstOrDefault(p => p.ProgramIndex == programIndex);
                if (exsistingProgramModel == null)
                {
                    // in case if there is no exsisting program model for that program number then create a new one and adddd
                    exsistingProgramModel = new AppProgramDataModel(programIndex, _AlgoPlatform);
                    this.Programs.Add(exsistingProgramModel);
                }
                
                exsistingProgramModel.ProgramEnvironmentId = programEnvironmentId;
                // Gain data comes before features; both calls overwrite the data the program held
                // before.
                exsistingProgramModel.SetProgramGainData(gaindata);
                //add standard features
                this.AddStandardFeatures(exsistingProgramModel, featurearray);
            }
        }

        /// <summary>
        /// Electric hearing instrument standardfeature
        /// </summary>
        /// <param name="programDataModel">ProgramNumber</param>
        /// <param name="features">Standard Feature byte array in bare bytes</param>
        private void AddStandardFeatures(AppProgramDataModel programDataModel, byte[] features)
        {
            // If the feature array is the wrong length, the old features are kept unchanged
            // instead of being cleared.
            var featureSetLength = _IsExtendedBandWidth
                ? ProgramStdFeaturesCountExtended
                : ProgramStdFeaturesCountStandard;
            if (programDataModel != null && features != null && features.Length == featureSetLength)
            {
                if (programDataModel.Features != null)
                {
                    programDataModel.Features.Clear();
                }
                foreach (var val in features)
                {
                    AppProgramFeatureModel featureModel;
                    // The lookup table is chosen per byte; an unsupported package throws on the
                    // first byte, after the existing features were already cleared.
                    switch (_AlgoPlatform)
                    {
                        case AlgoPackage.Palpatine6:
                            featureModel = StandardFeaturesP6LookUp.GetFeatureModel(val);
                            break;

                        case AlgoPackage.Dooku1:
						case AlgoPackage.Dooku2:
						case AlgoPackage.Dooku3:
							featureModel = StandardFeaturesDookuLookUp.GetFeatureModel(val);
                            break;

                        default:
                            throw new Exception($"AppHISettingModel.AddStandardFeatures AlgoPackage not supported {_AlgoPlatform}.");
                    }

                    // A byte the lookup table does not know is dropped, so Features can end up
                    // shorter than the input.
                    if (featureModel != null)
                    {
                        programDataModel.Features.Add(featureModel);
                    }
                }
            }
        }
    }
}
