/*
 * Ties the melody's reported Value to its on/off state: enabling copies MelodyReferenceValue into
 * Value, and disabling writes 0. CalculateReferenceValue captures the reference from
 * DefaultFeatureValue unless factory presets are being loaded. The setter reads the reference at
 * the moment Enabled is set, so the reference must be calculated first for Value to reflect it.
 * DBMin, DBMax, Command and the reference value are serialized data contract members.
 */
using CyveZo.Fuse.Common;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.DomainFeatures
{
    [DataContract]
    public class MelodyFeature : Feature, CyveZo.Fuse.DomainFeature.Interfaces.IMelodyFeature
    {
        private const int MelodyDisabledValue = 0;

        [DataMember(Name = "DBMin")]
        public int DBMin
        {
            get { return dBMin; }
            set { dBMin = value; }
        }
        int dBMin;

        [DataMember(Name = "DBMax")]
        public int DBMax
        {
            get { return dBMax; }
            set { dBMax = value; }
        }
        int dBMax;

        [DataMember(Name = "Command")]
        public string Command
        {
            get { return this._Command; }
            set { this._Command = value; }
        }
        private string _Command;

        [DataMember(Name = "MelodyReferenceValue")]
        public int MelodyReferenceValue
        {
            get { return this._MelodyReferenceValue; }
            set { this._MelodyReferenceValue = value; }
        }
        private int _MelodyReferenceValue;

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // The base state is stored first, and Value is then overwritten to match it.
                base.Enabled = value;
                if (value == true)
                {
                    this.Value = this.MelodyReferenceValue;
                }
                else
                {
                    this.Value = MelodyDisabledValue;
                }
            }
        }

        public void CalculateReferenceValue(bool isLoadFactoryPresets)
        {
            // When factory presets are loaded, the existing reference value, for example one
            // deserialized from the contract, is kept unchanged.
            if (isLoadFactoryPresets == false)
            {
                this.MelodyReferenceValue = (int)this.DefaultFeatureValue;
            }
        }
    }

   
}
