using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using Xunit;

namespace Fuse3.Tests
{
    public class DomainSupportTests
    {
        [Fact]
        public void ValuesAddedToOrRemovedFromACloneLeaveTheSourcePropertysValues()
        {
            // A band-quantity property as the fitting API builds one from the product's list.
            var source = new ExtendedProperty
            {
                PropertyType = ExtendedPropertyType.BandQuantity,
                PropertyValuesList = new List<PropertyValue> { new PropertyValue { Value = "8" }, new PropertyValue { Value = "16" } },
                DefaultValue = "16"
            };

            var clone = (ExtendedProperty)source.Clone();
            clone.PropertyValuesList.Add(new PropertyValue { Value = "24" });
            clone.PropertyValuesList.RemoveAt(0);

            Assert.Equal(new[] { "8", "16" }, source.PropertyValuesList.Select(v => v.Value));
            Assert.Equal(new[] { "16", "24" }, clone.PropertyValuesList.Select(v => v.Value));
            Assert.Equal((ExtendedPropertyType.BandQuantity, "16"), (clone.PropertyType, clone.DefaultValue));
        }
    }
}
