/*
 * Cloud deployment stages. Each defined stage carries a three-letter Description code, while
 * Undefined (0) has none.
 */
using System.ComponentModel;

namespace CyveZo.XPlatform.Common
{
	public enum IxdetorCloudEnvironment
	{
		Undefined = 0,

		[Description("dev")]
		Development = 1,

		[Description("int")]
		Integration = 2,

		[Description("tst")]
		Test = 3,

		[Description("evl")]
		Evaluation = 4,

		[Description("ver")]
		Verification = 5,

		[Description("alp")]
		Alpha = 6,

		[Description("stg")]
		Staging = 7,

		[Description("prd")]
		Production = 8,
	}
}
