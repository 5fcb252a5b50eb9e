/*
 * Holds a scan interval and scan window pair with value equality, so instances with the same
 * numbers compare equal and hash alike. The setters are public, so an instance changed after being
 * stored in a hashed collection can hash differently. Range checks happen in StartScanParameters,
 * not here.
 */
namespace Nibelung.CPD
{
    public class ScanTiming
    {
        public ushort ScanInterval { get; set; }

        public ushort ScanWindow { get; set; }

        public ScanTiming(ushort scanInterval, ushort scanWindow)
        {
            ScanInterval = scanInterval;
            ScanWindow = scanWindow;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so a subclass instance never equals a base instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ScanTiming)obj);
        }

        private bool Equals(ScanTiming other)
        {
            return ScanWindow == other.ScanWindow && ScanInterval == other.ScanInterval;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (ScanWindow.GetHashCode() * 397) ^ ScanInterval.GetHashCode();
            }
        }

        public override string ToString()
        {
            return $"{nameof(ScanTiming)}: [{nameof(ScanWindow)}: {ScanWindow}, {nameof(ScanInterval)}: {ScanInterval}]";
        }
    }
}
