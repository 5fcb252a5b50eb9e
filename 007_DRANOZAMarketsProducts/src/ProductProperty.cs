/*
 * Holds product property keys as const strings that callers use by value. Most members take their
 * own name through nameof, so renaming such a member also changes the stored string. Three members
 * instead carry a fixed literal that differs from their name. Because these are const, assemblies
 * that reference them embed the literal when they compile and keep the old text until they are
 * rebuilt.
 */
namespace DRANOZA.Markets.Products;

public static class ProductProperty
{
    /// <summary>
    /// Each nameof value is the bare identifier, so E2E holds "E2E" and MultiButton holds
    /// "MultiButton".
    /// </summary>
    public const string E2E = nameof(E2E);
    public const string MultiButton = nameof(MultiButton);
    public const string Insitu = nameof(Insitu);
    public const string Satisfy = nameof(Satisfy);
    public const string TSG = nameof(TSG);
    public const string TSGNaturalSounds = nameof(TSGNaturalSounds);
    public const string DualMicrophone = nameof(DualMicrophone);
    public const string MFI = nameof(MFI);
    public const string MFI2 = nameof(MFI2);
    public const string RFT = nameof(RFT);
    public const string RFU = nameof(RFU);
    public const string Wireless = nameof(Wireless);
    public const string Pediatric = nameof(Pediatric);
    public const string AutoPhone = nameof(AutoPhone);
    public const string DAIAutoJump = nameof(DAIAutoJump);
    public const string LED = nameof(LED);
    public const string LEDLightPattern = nameof(LEDLightPattern);
    public const string MaRIE = nameof(MaRIE);
    public const string ActiveVent = nameof(ActiveVent);
    public const string LongPush = nameof(LongPush);
    public const string Bimodal = nameof(Bimodal);
    public const string Callano = nameof(Callano);
    public const string BAHA = nameof(BAHA);
    public const string Rechargeable = nameof(Rechargeable);
    public const string Streamer = nameof(Streamer);
    public const string LegacyOpen = nameof(LegacyOpen);

    public const string VolumeControlPushButtonAsMultiButton = nameof(VolumeControlPushButtonAsMultiButton);

    public const string EVFT = nameof(EVFT);
    public const string CrosBiCros = nameof(CrosBiCros);
    public const string CrosTransmitter = nameof(CrosTransmitter);
    public const string Telecoil = nameof(Telecoil);
    public const string Legacy = nameof(Legacy);
    public const string Custom = nameof(Custom);
    public const string DetectableReceiver = nameof(DetectableReceiver);
    public const string MixInStreaming = nameof(MixInStreaming);
    public const string HandsFree = nameof(HandsFree);
    public const string BleAudio = nameof(BleAudio);
    public const string DNR = nameof(DNR);
    public const string Accelerometer = nameof(Accelerometer);
    public const string Surround = nameof(Surround);
    /// <summary>
    /// The key is "Binaural" rather than the member name, so renaming this member leaves the value
    /// unchanged; the same holds for MonauralRequired ("Monaural") and UIEnabled ("UI").
    /// </summary>
    public const string BinauralRequired = "Binaural";
    public const string MonauralRequired = "Monaural";
    /// <summary>
    /// Mixin holds "Mixin", whose lowercase i sets it apart from the "MixIn" prefix of
    /// MixInStreaming under a case-sensitive comparison.
    /// </summary>
    public const string Mixin = nameof(Mixin);
    public const string GNReceiver = nameof(GNReceiver);
    public const string UIEnabled = "UI";
    public const string Visible = nameof(Visible);
    public const string Speech = nameof(Speech);
    public const string Comfort = nameof(Comfort);
    public const string OTC = nameof(OTC);
    public const string Enabled = nameof(Enabled);
    public const string PushToSelect = nameof(PushToSelect);
    public const string MultiPoint = nameof(MultiPoint);
    public const string Flex = nameof(Flex);
    /// <summary>
    /// DedicatedBimodal holds "DedicatedBimodal", a key separate from Bimodal's "Bimodal".
    /// </summary>
    public const string DedicatedBimodal = nameof(DedicatedBimodal);
}
