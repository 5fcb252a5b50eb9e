/*
 * Adds a six-element clogging score array to the version 2 properties and marks the object as
 * version 3. Both constructors call InitializeExtentProperties after the base chain has run, so
 * Version ends at 3 even though the version 2 constructor set it to 2 first. The copy constructor
 * then replaces the zero-filled array with a copy of the source's array, but only when the source
 * is also version 3.
 */
using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.BleIdentifier;
using System;

namespace CyveZo.XPlatform.ADL
{
    /// <summary>
    /// Dooku 3 version 3 extends baseclass ADLPropertiesDooku3V2 with the added fields
    /// </summary>
    public class AdlPropertiesDooku3V3 : AdlPropertiesDooku3V2, IAdlPropertiesDooku3V3
    {
        

        public AdlPropertiesDooku3V3()
        {
            InitializeExtentProperties();
        }
        public AdlPropertiesDooku3V3(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            InitializeExtentProperties();
            
            if (!(baseProperties is AdlPropertiesDooku3V3 properties)) return;
            // Clone returns a new array, so later edits to the source's scores do not reach this
            // object, and the setter still checks the length and range again.
            this.Clogging = (double[])properties.Clogging.Clone();
            
        }

        
        private void InitializeExtentProperties()
        {
            Version = 3;
            Platform = AlgoPackage.Dooku3;
            Clogging = new double[6];
        }

        private double[] _clogging;
        
        /// <summary>
        /// Array of 6 doubles listing the full clogging score of each microphone.
        /// </summary>
        public double[] Clogging
        {
            get { return _clogging; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Clogging), "Clogging array cannot be null.");
                }
                if (value.Length != 6)
                {
                    throw new ArgumentException("Clogging array must have exactly 6 elements.", nameof(Clogging));
                }
                foreach (double num in value)
                {
                    CheckArgument(num, "Clogging");
                }
                _clogging = value;
            }
        }

        private static void CheckArgument(double value, string property)
        {
            // Both bounds are inclusive: -20.0 and 20.0 pass, while 20.5 throws.
            if (value < -20.0 || value > 20.0)
            {
                throw new ArgumentOutOfRangeException($"The value {value} for the property {property} is out of the allowed range (-20.0 to 20.0).");
            }
        }

    }
}
