/*
 * Consent categories and consent lifecycle states. Each enum reserves zero for an undefined value
 * and numbers its named members upward from 1.
 */
namespace CyveZo.XPlatform.CloudCommonData
{
    #region enum ConsentTypes

    public enum ConsentTypes
    {
        Undefined = 0,
        FittingSoftware,
        App,
        OTC,
        RFT,
        LiveAssist
    }
    #endregion

    #region enum ConsentStatus

    public enum ConsentStatus
    {
        undefined = 0,
        Accepted,
        Renewed,
        Withdrawn,
        Expired,
        Denied
    }
    #endregion
}
