/*
 * Tells which side of the link started an MTU size change.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT
{
    public enum MtuSizeChangeOrigin
    {
        Master,
        Slave
    }
}
