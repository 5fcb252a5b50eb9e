/*
 * Common base type for the SMP response objects; it adds no members.
 */
namespace CyveZo.Nibelung.SMP.Domain
{
    public abstract class SmpResponseBase
    {
        protected SmpResponseBase()
        {

        }
    }
}
