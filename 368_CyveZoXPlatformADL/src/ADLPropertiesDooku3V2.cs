using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.BleIdentifier;
using System;
using System.Linq;
using System.Reflection;

namespace CyveZo.XPlatform.ADL
{
    /// <summary>
    /// Dooku 3 version 2 extends baseclass ADLPropertiesDooku3V1 with the added fields
    /// </summary>
    public class AdlPropertiesDooku3V2 : AdlPropertiesDooku3V1, IAdlPropertiesDooku3V2
    {

        /// <summary>
        /// Used when no source record exists; the record starts as version 2 with all tap counts
        /// zero.
        /// </summary>
        public AdlPropertiesDooku3V2()
        {
            InitializeExtentProperties();
        }
        public AdlPropertiesDooku3V2(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            InitializeExtentProperties();

            // The tap counts are copied only when the source is itself a version 2 record;
            // otherwise the zeroed counts set above remain.
            if (!(baseProperties is AdlPropertiesDooku3V2 properties)) return;
            // A clone keeps the copy from sharing one tap-count object with the source, so later
            // edits to either stay separate.
            this.TappingOnDevice = (TappingOnDevice)properties.TappingOnDevice.Clone();

        }

        TappingOnDevice _tappingOnDevice;

        public TappingOnDevice TappingOnDevice
        {
            get { return _tappingOnDevice; }
            set
            {
                // Every public property of the tap-count class must read as an int, since each
                // value is cast to int; a property of another type would throw on the cast.
                foreach (var property in typeof(TappingOnDevice).GetRuntimeProperties())
                {
                    // Each count must fit in 0..65535.
                    if (((int)property.GetValue(value) < 0 || (int)property.GetValue(value) > ushort.MaxValue))
                    {
                        throw new ArgumentOutOfRangeException($"The number {((int)property.GetValue(value))} for the property {property.Name} is overflowing");
                    }
                }
                _tappingOnDevice = value;
            }
        }
        
        
        private void InitializeExtentProperties()
        {
            Version = 2;
            Platform = AlgoPackage.Dooku3;
            // Assigning through the setter runs the range check on the fresh zeroed counts.
            TappingOnDevice = new TappingOnDevice();
        
        }

        /// <summary>
        /// Deep clone does not handle inherited types very well
        /// Needs to create new instance of the top type and copy properties from base.
        /// Override so base class buildApropriate instance.
        /// </summary>
        /// <returns></returns>
        public override ADLPropertiesBase DeepClone()
        {
            // Builds the most derived type so the version 2 fields are copied along with
            // everything the base constructors copy.
            return new AdlPropertiesDooku3V2(this);
        }

        
    
    }
}
