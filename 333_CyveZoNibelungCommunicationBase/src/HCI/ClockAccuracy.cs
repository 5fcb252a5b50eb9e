/*
 * Byte codes for clock accuracy, ordered so that a higher code means a tighter tolerance: 0x00 is
 * 500 ppm, 0x07 is 20 ppm.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI {
	public enum ClockAccuracy : byte
	{
	    Accuracy500Ppm              = 0x00,
	    Accuracy250Ppm              = 0x01,
	    Accuracy150Ppm              = 0x02,
	    Accuracy100Ppm              = 0x03,
	    Accuracy75Ppm               = 0x04,
	    Accuracy50Ppm               = 0x05,
	    Accuracy30Ppm               = 0x06,
	    Accuracy20Ppm               = 0x07,
	}
}
