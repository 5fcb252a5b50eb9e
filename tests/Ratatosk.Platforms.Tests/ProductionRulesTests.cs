using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Production;
using Xunit;

namespace Ratatosk.Platforms.Tests
{
    public class ProductionRulesTests
    {
        [Fact]
        public void ScenarioRulesFromTheSettingsKeepTheLayoutItems()
        {
            var rules = StorageLayoutRuleBuilder.BuildRulesFromScenarios(Scenario.Production | Scenario.Restore);

            Assert.NotEmpty(rules);
            using (var engine = new StorageLayoutRuleEngine())
            {
                Assert.True(engine.RunRules(rules, new EnvironmentDataItem()));
            }
        }
    }
}
