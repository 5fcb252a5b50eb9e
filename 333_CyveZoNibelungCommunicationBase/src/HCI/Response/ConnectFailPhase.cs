/*
 * Records the stage at which a connection attempt failed, zero meaning none.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    public enum ConnectFailPhase
    {
        NotFailed = 0,
        ConnectPhase  = 1,
        ValidateConnectionPhase = 2
    }
}
