using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.BleIdentifier;
using System;

namespace CyveZo.XPlatform.ADL
{
    public class AdlPropertiesVersion : ADLPropertiesDooku2, IAdlPropertiesVersion
    {


        public AdlPropertiesVersion()
        {

        }


        /// <summary>
        /// Initializer using other ADL properties as base.
        /// </summary>
        /// <param name="baseProperties"></param>
        public AdlPropertiesVersion(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            // Only a record of this type brings a Version and Platform; otherwise both keep their
            // defaults.
            if (!(baseProperties is AdlPropertiesVersion properties)) return;
            this.Version = properties.Version;
            this.Platform = properties.Platform;

        }

        /// <summary>
        /// Has no range check; the derived classes set it to their own version number.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// This flag refers to the HW Platform that determines which algorithm package is used on the Hearing Instruments.
        /// ADL design supporting CyveZo Motion. Motion has Mini Audio Dsp at hardmem7.
        /// Motion uses AlgoPackage.Algo1_Or_Algo2_With_mini_Dsp for encryption.
        /// 
        ///  Valid at: 
        ///      Motion
        ///      Epson Charger
        /// 
        /// </summary>
        public AlgoPackage Platform { get;  set; }


    }
}
