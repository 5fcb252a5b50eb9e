/*
 * Extends the update properties with two raw MiLink use-time counters, each rejected when
 * negative. Each counter is also exposed in hours through DataLoggingConverter.TimeCoy2TimeHours,
 * which is computed on every read and not stored. The copy constructor first lets the
 * AdlPropertiesUpdate chain copy its own fields, then copies the two counters only when the source
 * is also of this type.
 */
using CyveZo.XPlatform.ADL.Interface;
using System;

namespace CyveZo.XPlatform.ADL
{
    public class AdlPropertiesMagneticInduction : AdlPropertiesUpdate, IAdlPropertiesMagneticInduction
    {

        int _useTimeMiLinkDown;
        
        int _useTimeMiLinkUp;

        /// <summary>
        /// How long MiLink has been running on device 
        /// </summary>
        public int UseTimeMiLinkDown
        {
            get { return _useTimeMiLinkDown; }
            set
            {
                // Zero passes; only values below zero throw, even though the message says
                // "positive".
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(UseTimeMiLinkDown), "shall be positive");
                }
                _useTimeMiLinkDown = value;
            }
        }


        public int UseTimeMiLinkUp
        {
            get { return _useTimeMiLinkUp; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(UseTimeMiLinkUp), "shall be positive");
                }
                _useTimeMiLinkUp = value;
            }
        }


        /// <summary>
        /// Read-only and derived, so it always follows the current UseTimeMiLinkDown; setting the
        /// raw counter is the only way to change it.
        /// </summary>
        public double UseTimeMiLinkDownHours
        {
            get
            {
                return CyveZo.XPlatform.ADL.Serializer.DataLoggingConverter.TimeCoy2TimeHours(UseTimeMiLinkDown);
            }
        }

        public double UseTimeMiLinkUpHours
        {
            get
            {
                return CyveZo.XPlatform.ADL.Serializer.DataLoggingConverter.TimeCoy2TimeHours(UseTimeMiLinkUp);
            }
        }


        public AdlPropertiesMagneticInduction()
        {

        }
        /// <summary>
        /// Initializer using other ADL properties as base.
        /// </summary>
        /// <param name="baseProperties"></param>
        public AdlPropertiesMagneticInduction(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            // A source of another type leaves both counters at zero.
            if (!(baseProperties is AdlPropertiesMagneticInduction properties)) return;
            this.UseTimeMiLinkDown = properties.UseTimeMiLinkDown;
            this.UseTimeMiLinkUp = properties.UseTimeMiLinkUp;
        }


    }


}
