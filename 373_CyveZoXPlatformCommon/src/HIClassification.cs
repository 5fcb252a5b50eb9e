/*
 * Classification as Prescription (0, the default) or OTC (1).
 */
namespace CyveZo.XPlatform.Common
{
	public enum HIClassification
	{
		Prescription = 0,
		OTC = 1
	}
}
