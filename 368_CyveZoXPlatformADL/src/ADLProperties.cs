/*
 * Properties type that combines the update base class with the Dooku1, Palpatine6 and basic
 * interfaces. Its copy constructor also carries over two extra fields.
 */
using CyveZo.XPlatform.ADL.Interface;

namespace CyveZo.XPlatform.ADL
{
    public class ADLProperties : AdlPropertiesUpdate, IAdlPropertiesDooku1, IAdlPropertiesUpdate, IAdlPropertiesPalpatine6, IAdlPropertiesBasic
    {
        public ADLProperties()
        {
        }

        public ADLProperties(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            // Those two fields are taken only when the source is itself an ADLProperties; any
            // other source leaves them at their defaults.
            var a = baseProperties as ADLProperties;
            if (a != null)
            {
                UseTimeInPhoneStreaming = a.UseTimeInPhoneStreaming;
                Bass3StateHistogram = a.Bass3StateHistogram;
            }
        }
    }
}
