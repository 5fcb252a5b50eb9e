using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.CloudAgentDesktop.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Helpers.Extensions;
using IxdetorCloudService;
using Xunit;

namespace XPlatform.Tests
{
    public class CloudAgentTests
    {
        [Fact]
        public async Task CloudClientLogsInAndKeepsPatientsOnTheLocalService()
        {
            var options = new CloudServiceOptions { SubscriptionKey = "key-1" };
            options.Users["hcp"] = "pw";
            options.Stores.Add("Main street");
            await using var service = CloudServiceStub.Create("http://127.0.0.1:0", options);
            await service.StartAsync();

            CloudAgent.SetBaseURI(service.Urls.First(), "key-1".ToSecureString());
            Assert.NotNull(await CloudAgent.LoginAsync("hcp", "pw".ToSecureString()));
            Assert.Equal("Main street", (await CloudAgent.GetStoreListAsync()).Stores.Single().StoreName);
            var id = await CloudAgent.SubmitPatientConsent(new PatientModel { FirstName = "Ada", StoreID = "1" });
            Assert.Equal("Ada", (await CloudAgent.GetPatientConsentedInfoAsync(id, "1")).FirstName);

            var failure = await Assert.ThrowsAsync<ServiceException>(() => CloudAgent.LoginAsync("hcp", "wrong".ToSecureString()));
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, failure.StatusCode);
        }

        [Fact]
        public async Task TokenNearItsExpiryIsRefreshedAndTheReplacedOrExpiredTokenIsRefused()
        {
            // The client refreshes a token 5 minutes before it expires: one of 2 minutes is refreshed before each call.
            var options = new CloudServiceOptions { SubscriptionKey = "key-2", TokenLifetime = TimeSpan.FromMinutes(2) };
            options.Users["hcp"] = "pw";
            options.Stores.Add("Main street");
            await using var service = CloudServiceStub.Create("http://127.0.0.1:0", options);
            await service.StartAsync();
            CloudAgent.SetBaseURI(service.Urls.First(), "key-2".ToSecureString());
            SecureToken refreshed = null;
            CloudAgent.OnTokenChanged += token => refreshed = token;

            var login = new string((await CloudAgent.LoginAsync("hcp", "pw".ToSecureString())).AccessTokenChars);
            Assert.Equal("Main street", (await CloudAgent.GetStoreListAsync()).Stores.Single().StoreName);
            Assert.NotEqual(login, new string(refreshed.AccessTokenChars));

            using var client = new HttpClient();
            client.DefaultRequestHeaders.Add("X-GN-Subscription-Key", "key-2");
            Task<HttpResponseMessage> Stores(string token) =>
                client.SendAsync(new HttpRequestMessage(HttpMethod.Get, service.Urls.First() + "/ixdetor/api/store") { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", token) } });
            Assert.Equal(HttpStatusCode.OK, (await Stores(new string(refreshed.AccessTokenChars))).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Stores(login)).StatusCode);

            options.TokenLifetime = TimeSpan.FromMinutes(-1);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("hcp;pw")));
            var expired = JsonDocument.Parse(await client.GetStringAsync(service.Urls.First() + "/ixdetor/api/jallerix/token")).RootElement.GetProperty("accessToken").GetString();
            client.DefaultRequestHeaders.Authorization = null;
            Assert.Equal(HttpStatusCode.Unauthorized, (await Stores(expired)).StatusCode);
        }
    }
}
