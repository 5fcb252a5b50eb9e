using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations;
using Xunit;
using AD = CyveZo.Ratatosk.Communication.Advertisement.AD;
using CpdTypes = Nibelung.CPD.Device.AdvertisementTypes;

namespace Ratatosk.Communication.Tests
{
    public class CpdAdStoreWrapperTests
    {
        [Theory]
        [InlineData(CpdTypes.ADV_NONCONN_IND, AD.AdvertisementTypes.Si_m_SimLE_BR_EDR_Controller, false)]
        [InlineData(CpdTypes.ADV_IND | CpdTypes.SCAN_RSP, AD.AdvertisementTypes.LE_Limited_Discoverable_Mode | AD.AdvertisementTypes.Si_m_SimLE_BR_EDR_Host, true)]
        public void AdvertisingTypesMapByValueAndOnlyNonConnectableIsHidden(CpdTypes cpdTypes, AD.AdvertisementTypes expected, bool discoverable)
        {
            var store = new CpdAdStoreWrapper().CreateAdStoreWrapper(new DecodedDataTypes(), null, cpdTypes);

            Assert.Equal(expected, store.AdvertisementType);
            Assert.Equal(discoverable, store.IsDiscoverable);
        }
    }
}
