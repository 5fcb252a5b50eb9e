namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// A code slot whose firmware loads overlays: its entry address carries the signal pattern
    /// bits that tell the operating system so.
    /// </summary>
    public class FirmwareWithOverlaysItem : FirmwareItem
    {
        public FirmwareWithOverlaysItem(string name, int startAddress, int initialSize, int signalPattern)
            : base(name, startAddress, initialSize)
        {
            SignalPattern = signalPattern;
        }

        public int SignalPattern { get; }
    }
}
