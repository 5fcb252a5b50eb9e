using System;
using System.Linq;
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
        public async Task TokenNearItsExpiryIsRefreshedBeforeTheCall()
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
        }

        [Fact]
        public void ProgramGainLevelTwoIsTheNegatedSumOfLevelsOneAndThree()
        {
            var program = new CyveZo.XPlatform.CloudCommonData.Models.AppProgramDataModel(1, CyveZo.XPlatform.BleIdentifier.AlgoPackage.Dooku3);
            var gainData = new byte[13];
            gainData[3] = 0x21;

            program.SetProgramGainData(gainData);

            Assert.Equal(new short[] { 2, -3, 1 }, new[] { program.GainOffsets[0], program.GainOffsets[10], program.GainOffsets[20] });
        }
    }
}
