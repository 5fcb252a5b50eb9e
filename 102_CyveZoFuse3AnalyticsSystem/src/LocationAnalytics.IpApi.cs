using System;
using System.Security;
using System.Threading.Tasks;
using CyveZo.Fuse3.Analytics.System.Models;
using CyveZo.XPlatform.Encryption.Extensions;

namespace CyveZo.Fuse3.Analytics.System
{
    public partial class LocationAnalytics
    {
        // https://ip-api.com/ (the key selects the paid endpoint)
        private Task<IpApiJson?> GetIpApiJsonByIpAsync(string ip, SecureString accessKey) => this.GetJsonByIpAsync<IpApiJson>(new Uri($"https://pro.ip-api.com/json/{ip}?key={accessKey.ToUnsecureString()}"));
    }
}
