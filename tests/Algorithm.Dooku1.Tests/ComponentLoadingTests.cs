using System.Collections.Generic;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class ComponentLoadingTests
    {
        [Theory]
        [InlineData("CyveZo.Algorithm.Dooku1.MelodyPlayer", "CyveZo.Algorithm.Dooku1")]
        [InlineData("CyveZo.Algorithm.Palpatine6.Pnr", "CyveZo.Algorithm.Palpatine6")]
        [InlineData("CyveZo.Algorithm.Palpatine6.Decorr", "CyveZo.Algorithm.Palpatine6")]
        public void ConfigurationLoadsAComponentByItsTypeAndAssemblyName(string typeName, string assembly)
        {
            var info = new MetaDataInfo { TypeName = typeName, AssemblyString = assembly };

            var component = info.CreateInstance(new List<KeyValuePair<string, object>>());

            Assert.Equal(typeName, info.Type.FullName);
            Assert.IsAssignableFrom<BlackboardComponent>(component);
        }
    }
}
