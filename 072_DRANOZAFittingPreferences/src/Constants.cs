/*
 * Holds the data-contract namespace used by pediatrics types and resolver.
 */
namespace DRANOZA.Fitting.Preferences
{
    internal class Constants
    {
        internal const string PEDIATRICS_NAMESPACE = "http://schemas.datacontract.org/2004/07/cyvezo.fuse2.pediatrics";
    }
}
