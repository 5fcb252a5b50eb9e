/*
 * Declares TokenChangedDelegate, a void callback signature taking a single SecureToken argument.
 */
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CloudAgentDesktop
{
    public delegate void TokenChangedDelegate(SecureToken token);
}
