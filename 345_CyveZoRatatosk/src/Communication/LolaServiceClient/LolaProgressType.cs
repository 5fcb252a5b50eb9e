/*
 * Kind of LOLA transfer that a progress report refers to.
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    public enum LolaProgressType
    {
        None,

        Read,

        Write
    }
}
