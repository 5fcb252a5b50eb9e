/*
 * Holds one age group's pediatric fitting data: its ID taken from a ClientFittingMode value, a
 * fitting rule ID, lists of programs and environments, and five on/off hearing-instrument feature
 * flags. Programs are keyed by PresetIndex and environments by ID. Adding an entry whose key is
 * already present removes the old entry and appends the new one at the end. The feature flags are
 * private and can only be reached through SetHIFeature and GetHIFeatureValue, which map each
 * handled PediatricHIFeatures value to one field. PediatricPrefStorage keeps a list of these, one
 * per AgeGroupID when filled through AddAgeGroup.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Rs = CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DataStorage
{
    /// <summary>
    /// Name and Namespace fix the serialized contract as AgeGroup in the Domain namespace, so
    /// stored data uses that element name rather than the class name.
    /// </summary>
    [DataContract(Name = "AgeGroup", Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class AgeGroupStorage
    {
        [DataMember]
        public short AgeGroupID;
        [DataMember]
        public List<ProgramStorage> Programs = new List<ProgramStorage>();
        [DataMember]
        public List<EnvironmentStorage> Environments = new List<EnvironmentStorage>();
        [DataMember]
        public int FittingRuleID;
        /// <summary>
        /// Private members are still written and read by the data contract serializer because
        /// DataMember is applied to them; only code outside the class has to go through the feature
        /// accessors.
        /// </summary>
        [DataMember]
        private bool StandardBeeps;
        [DataMember]
        private bool WirelessBeeps;
        [DataMember]
        private bool VolumeControl;
        [DataMember]
        private bool ManualProgramSwitch;
        [DataMember]
        private bool LEDStatus;

        /// <summary>
        /// Constructor
        /// </summary>
        public AgeGroupStorage()
        {
            // The parameterless constructor defaults to the Adult mode with fitting rule 7, the
            // same rule the one-argument constructor uses.
            this.Initialize(Rs.ClientFittingMode.Adult, 7);
        }

        /// <summary>
        /// Constructor used to initialize the <paramref name="fittingMode"/> and <paramref name="fittingRule"/> properties.
        /// </summary>
        /// <param name="fittingMode">Used to initialize the AgeGroupID field.</param>
        /// <param name="fittingRule">Used to initialize the FittingRuleID field.</param>
        public AgeGroupStorage(Rs.ClientFittingMode fittingMode, int fittingRule)
        {
            this.Initialize(fittingMode, fittingRule);
        }

        public AgeGroupStorage(Rs.ClientFittingMode fittingMode)
        {
            this.Initialize(fittingMode, 7);
        }

        /// <summary>
        /// Adds a program to the storage entity, programs are stored based on their preset index.
        /// Programs with the same preset index are replaced by the newly added program.
        /// </summary>
        /// <param name="prgnew">The pediatric program being added.</param>
        public void AddProgram(ProgramStorage prgnew)
        {
            if (prgnew == null)
                return;

            // Find returns the first program with the same PresetIndex, so adding preset 2 when
            // the list holds presets 1, 2, 3 leaves them in the order 1, 3, 2.
            ProgramStorage prgExist = this.Programs.Find(delegate(ProgramStorage prgPrev)
                                                        {
                                                            return prgPrev.PresetIndex == prgnew.PresetIndex;
                                                        });

            if (prgExist != null)
            {
                this.Programs.Remove(prgExist);
            }

            this.Programs.Add(prgnew);
        }

        public void AddEnvironment(EnvironmentStorage env)
        {
            if (env == null)
                return;

            // Same replace-then-append rule as AddProgram, matched on ID with ordinal string
            // equality.
            EnvironmentStorage envExist = this.Environments.Find(delegate(EnvironmentStorage envPrev)
                                                                {
                                                                    return envPrev.ID == env.ID;
                                                                });

            if (envExist != null)
            {
                this.Environments.Remove(envExist);
            }

            this.Environments.Add(env);
        }

        public void SetHIFeature(Rs.PediatricHIFeatures featureType, bool value)
        {
            // Feature values not listed in the switch are ignored without error; VisualIndications
            // is stored in LEDStatus.
            switch (featureType)
            {
                case Rs.PediatricHIFeatures.StandardBeeps:
                    this.StandardBeeps = value;
                    break;
                case Rs.PediatricHIFeatures.WirelessBeeps:
                    this.WirelessBeeps = value;
                    break;
                case Rs.PediatricHIFeatures.VolumeControl:
                    this.VolumeControl = value;
                    break;
                case Rs.PediatricHIFeatures.ManualProgramSwitch:
                    this.ManualProgramSwitch = value;
                    break;
                case Rs.PediatricHIFeatures.VisualIndications:
                    this.LEDStatus = value;
                    break;
            }
        }

        public bool GetHIFeatureValue(Rs.PediatricHIFeatures featureType)
        {
            // Starts false, so any feature not handled below reads as off.
            bool toReturn = false;

            switch (featureType)
            {
                case Rs.PediatricHIFeatures.StandardBeeps:
                    toReturn = this.StandardBeeps;
                    break;
                case Rs.PediatricHIFeatures.WirelessBeeps:
                    toReturn = this.WirelessBeeps;
                    break;
                case Rs.PediatricHIFeatures.VolumeControl:
                    toReturn = this.VolumeControl;
                    break;
                case Rs.PediatricHIFeatures.ManualProgramSwitch:
                    toReturn = this.ManualProgramSwitch;
                    break;
                case Rs.PediatricHIFeatures.VisualIndications:
                    toReturn = this.LEDStatus;
                    break;
            }

            return toReturn;
        }

        #region Private Methods

        private void Initialize(Rs.ClientFittingMode fittingMode, int fittingRule)
        {
            // The enum value is narrowed to short; AgeGroupID is the key that GetAgeGroupStorage
            // and AddAgeGroup compare against.
            this.AgeGroupID = (short)fittingMode;
            this.FittingRuleID = fittingRule;
        }

        #endregion
    }
}
