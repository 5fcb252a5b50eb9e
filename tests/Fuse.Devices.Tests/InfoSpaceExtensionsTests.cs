using System.Globalization;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 223's info-space extensions: the ear an instrument is fitted to is read from the fitting
    /// side it reports, whatever the culture the program runs under.
    /// </summary>
    public class InfoSpaceExtensionsTests
    {
        public class FittedRight : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IRatatoskProduct.GetIdentificationField) ? "Right" : null;
        }

        [Fact]
        public void AnInstrumentFittedRightReadsAsTheRightEarUnderATurkishCulture()
        {
            var instrument = DispatchProxy.Create<IRatatoskProduct, FittedRight>();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("tr-TR");

                Assert.Equal(EarSide.RIGHT_EAR, instrument.GetSide());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
