using System.Collections.Generic;
using CyveZo.Fuse3.Material;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace Fuse3.Tests
{
    /// <summary>
    /// 120's material layer: its registrations and its bindable spacing, as the stand-alone App
    /// registers and binds them.
    /// </summary>
    public class MaterialTests
    {
        [Fact]
        public void TheMaterialRegistrationsResolveASectionItem()
        {
            // As 141's App.RegisterTypes registers the material layer.
            var extension = new UnityContainerExtension();
            IContainerRegistry registry = extension;
            Material.PerformRegistration((t1, t2) => registry.Register(t1, t2));

            var section = extension.Resolve<ISectionItem>();

            Assert.IsType<SectionItem>(section);
        }

        [Fact]
        public void ChangingASideOfAThicknessNotifiesTheSideAndAll()
        {
            var thickness = new MaterialThickness(MaterialSizes.XLarge, 4);
            var changed = new List<string>();
            thickness.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            thickness.Left = 8;

            Assert.Equal(new[] { "Left", "All" }, changed);
            Assert.Equal(-1, thickness.All);
        }
    }
}
