/*
 * A request pairing an Hiid string with an HiChallenge string.
 */
namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class TabletAuthenticationRequest
    {
        public string Hiid { get; set; }
        public string HiChallenge { get; set; }

    }
}
