using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class ComponentLoadingTests
    {
        [Theory]
        [InlineData("CyveZo.Algorithm.Dooku2.AfxdfsInitFree", "CyveZo.Algorithm.Dooku2")]
        [InlineData("CyveZo.Algorithm.Dooku3.CrosBiCros", "CyveZo.Algorithm.Dooku3")]
        [InlineData("CyveZo.Algorithm.Dooku3.AfgcFixedFeedbackGainRecipe", "CyveZo.Algorithm.Dooku3")]
        [InlineData("CyveZo.Algorithm.Dooku3.AfxdfsMaximumStableGain", "CyveZo.Algorithm.Dooku3")]
        public void ConfigurationLoadsAComponentByItsTypeAndAssemblyName(string typeName, string assembly)
        {
            var info = new MetaDataInfo { TypeName = typeName, AssemblyString = assembly };

            var component = info.CreateInstance(new List<KeyValuePair<string, object>>());

            Assert.Equal(typeName, info.Type.FullName);
            Assert.IsAssignableFrom<BlackboardComponent>(component);
        }
    }
}
