using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL
{
    public class AdlPropertiesMystique1V1 : AdlPropertiesVersion, IAdlPropertiesMystique1V1
    {
        public AdlPropertiesMystique1V1()
        {
            InitializeExtentProperties();
        }
        public AdlPropertiesMystique1V1(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            // For a source of this type the Version and Platform values copied by the base
            // constructor are kept as they are.
            if (baseProperties is AdlPropertiesMystique1V1) return;
            InitializeExtentProperties();
        }

        private void InitializeExtentProperties()
        {
            // Reached only from the default constructor or when the source is of another type.
            Version = 1;
            Platform = AlgoPackage.Mystique1;
        }
    }
}
