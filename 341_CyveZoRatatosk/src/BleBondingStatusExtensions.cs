/*
 * Treats every bonding status other than Bonded as ready for a new bonding attempt.
 */
namespace CyveZo.Ratatosk
{
    internal static class BleBondingStatusExtensions
    {
        public static bool IsReadyForBonding(this BleBondingStatus bondingStatus)
        {
            return bondingStatus != BleBondingStatus.Bonded;
        }
    }
}
