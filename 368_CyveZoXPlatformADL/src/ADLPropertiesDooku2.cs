/*
 * Adds no members of its own: both constructors pass straight through to
 * AdlPropertiesMagneticInduction.
 */
namespace CyveZo.XPlatform.ADL
{
	public class ADLPropertiesDooku2 : AdlPropertiesMagneticInduction
	{
		public ADLPropertiesDooku2()
		{
		}

		public ADLPropertiesDooku2(ADLPropertiesBase baseProperties)
			: base(baseProperties)
		{
		}
	}
}
