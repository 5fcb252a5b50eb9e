namespace CyveZo.Fuse2.RemoteFineTuning;

using Fuse3.Shared.Common;
using XPlatform.CloudCommonData;

public static class HearingInstrumentsExtension
{
    /// <summary>
    /// Returns null for a null token. HIID and BTAddress become Base64 text of the raw byte arrays,
    /// and Side is copied unchanged.
    /// </summary>
    public static HearingInstrumentDataModel ToHearingInstrumentDataModel(this FittingSessionToken token)
    {
        if (token == null)
            return null;

        return new HearingInstrumentDataModel
        {
            // DATA SENT TO CLOUD IS IN 2 - 4 BYTE BASE 64, so the device will be able to decrypt it.
            // Inside this layer it is 8-12 byte Base64.
            HIID = XPlatform.Helpers.ConversionHelpers.GetBase64StringFromBytes(
                token.HIUniqueID),
            BTAddress =
                XPlatform.Helpers.ConversionHelpers.GetBase64StringFromBytes(
                    token.BlueToothAddress),
            EarSide = token.Side
        };
    }
}
