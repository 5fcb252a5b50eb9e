namespace CyveZo.XPlatform.Common.Configuration.Cloud
{
    /// <summary>
    /// Address and token pair for one Telriria cloud environment.
    /// </summary>
    public class TelririaKey
    {
        public string Url { get; set; }
        public string Token { get; set; }
    }
}
