/*
 * Sets Version to 1 and Platform to Dooku2 after the AdlPropertiesEpsonCharger base constructor
 * has run, in both constructors.
 */
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL
{
	public class AdlPropertiesDooku2V1 : AdlPropertiesEpsonCharger
	{
		public AdlPropertiesDooku2V1()
		{
			InitializeExtentProperties();
		}

		public AdlPropertiesDooku2V1(ADLPropertiesBase baseProperties)
			: base(baseProperties)
		{
			InitializeExtentProperties();
		}

		private void InitializeExtentProperties()
		{
			base.Version = 1;
			base.Platform = AlgoPackage.Dooku2;
		}
	}
}
