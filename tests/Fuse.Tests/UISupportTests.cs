using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.Support.Models;
using Xunit;

namespace Fuse.Tests
{
    public class UISupportTests
    {
        [Fact]
        public void MelodyOffWritesZeroAndOnRestoresTheLastValue()
        {
            var feature = new Feature { ID = "Melody", Value = 3, Enabled = true, Side = EarSide.LEFT_EAR };
            var melody = new MelodyFeatureModel(feature, null, 2);
            var written = new List<object>();
            melody.ValueChanged += m => written.Add(m.Value);

            melody.IsEnabled = false;
            melody.IsEnabled = true;

            Assert.Equal(new object[] { 0, 2 }, written);
            Assert.False(melody.Play.CanExecute(null));
        }
    }
}
