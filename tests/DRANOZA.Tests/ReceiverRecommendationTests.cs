using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Computations;
using DRANOZA.Markets.Products;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Receiver recommendation from the air conduction audiogram.
    /// </summary>
    public class ReceiverRecommendationTests
    {
        [Fact]
        public void RieReceiverFollowsTheAudiogram()
        {
            var recommendation = new ServiceCollection().AddFittingComputations().BuildServiceProvider()
                .CreateScope().ServiceProvider.GetRequiredService<IReceiverRecommendation>();
            var product = new Product { ModelName = "RIE", FormFactor = FormFactor.RIE };
            foreach (var power in new[] { DeviceConfiguration.DynamicRange40NM, DeviceConfiguration.DynamicRange60NM, DeviceConfiguration.DynamicRange70, DeviceConfiguration.DynamicRange100 })
                product.Receivers.Add(new Receiver { Power = power });

            var mild = new AudiogramCurve { [250] = 20, [500] = 30, [1000] = 35, [2000] = 45, [4000] = 55 };
            var severe = new AudiogramCurve { [250] = 60, [500] = 70, [1000] = 75, [2000] = 80, [4000] = 90 };
            var profound = new AudiogramCurve { [250] = 90, [500] = 100, [1000] = 105, [2000] = 110, [4000] = 115 };

            Assert.Equal(DeviceConfiguration.DynamicRange60NM, recommendation.GetRecommendedReceiver(product, mild)!.Power);
            Assert.Equal(DeviceConfiguration.DynamicRange70, recommendation.GetRecommendedReceiver(product, severe)!.Power);
            Assert.Equal(DeviceConfiguration.DynamicRange100, recommendation.GetRecommendedReceiver(product, profound)!.Power);
            Assert.Null(recommendation.GetRecommendedReceiver(product, new AudiogramCurve { [500] = 30 }));
        }
    }
}
