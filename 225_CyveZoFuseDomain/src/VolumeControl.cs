using CyveZo.Fuse.DomainFeatures;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// This is a special class that represents the HI and the IU options for the volume control.
    /// This based on the MaxVolIncrease and the MaxVolDecreaseHI Domainfeature and can, based on the
    /// value inside, update the MaxVolIncrease or the MaxVolDecrease on all programs.
    /// </summary>
    public class VolumeControl : RangeValueFeature, IDisposable
    {
        /// <summary>
        /// The cached value can be used to hold the value until we can set it, initially
        /// some features will not be contained within slot - for instance - and then we must be able
        /// to catch the initial set.
        /// </summary>
        private object _CachedValue;

        /// <summary>
        /// The program slots must be kept, to ensure it is possible to update the information
        /// as required.
        /// </summary>
        private ProgramSlots programSlots;

        /// <summary>
        /// Constructor allowing any object to be injected.
        /// </summary>
        /// <param name="slots">ProgramSlots object, that all the changes hold.</param>
        public VolumeControl(ProgramSlots slots)
        {
            // slots may be null, in which case values are cached until SetProgramSlots is called.
            this.programSlots = slots;
        }

        /// <summary>
        /// Constructor with no arguments passed.
        /// </summary>
        public VolumeControl()
        {
            this.programSlots = null;
        }

        /// <summary>
        /// Method for updating the program slots, 
        /// allowing all programs to be updated.
        /// </summary>
        /// <param name="slots">ProgramSlots object, that all the changes hold.</param>
        public void SetProgramSlots(ProgramSlots slots)
        {
            this.programSlots = slots;
            // Replays any value set before slots were known; nothing is pushed when no value is pending.
            if (this._CachedValue != null)
            {
                object cached = this._CachedValue;
                this._CachedValue = null;
                this.Value = cached;
            }
        }

        /// <summary>
        /// Override of the value and the data member, allows transfer of data object between
        /// DLLs and throught the Fuse 
        /// </summary>
        [DataMember]
        public override object Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                // The target program feature follows this feature's ID: MaxVolDecreaseHI writes
                // MaxVolDecrease, any other ID writes MaxVolIncrease.
                string featureID = "MaxVolIncrease";
                if (this.ID == "MaxVolDecreaseHI")
                {
                    featureID = "MaxVolDecrease";
                }

                if (this.programSlots == null)
                {
                    // Without slots only the cache is updated; base.Value stays unchanged until
                    // the slots arrive.
                    this._CachedValue = value;
                }
                else
                {
                    foreach (ProgramSlot item in this.programSlots)
                    {
                        // Programs whose environment lacks the target feature are skipped without
                        // error.
                        if (item.CurrentEnvironment != null && item.CurrentEnvironment.Features.ContainsKey(featureID))
                        {
                            item.CurrentEnvironment.Features[featureID].Value = value;
                        }
                    }

                    // base.Value is set only after every program is updated.
                    base.Value = value;
                }
            }
        }

        /// <summary>
        /// When this object gets disposed, disposes and nulls the program slots.
        /// </summary>
        public void Dispose()
        {
            if (this.programSlots != null)
            {
                // This object owns the slots, so disposing it also disposes the shared
                // ProgramSlots.
                this.programSlots.Dispose();
                this.programSlots = null;
            }

            base.Dispose();
        }
    }
}
