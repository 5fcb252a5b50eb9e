/*
 * Empty base class shared by the ATT response types, adding no members.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public abstract class AttResponseBase
    {
    }
}
