/*
 * Settable integer product ids for six device kinds, with defaults from 1 to 6.
 */
namespace DRANOZA.Fitting.DeviceAccess
{
    public class Pid
    {
        public int SpeedLink { get; set; } = 1;
        public int NoahLink { get; set; } = 2;
        public int HiPro { get; set; } = 6;
        public int Airlink { get; set; } = 3;
        public int Accessory { get; set; } = 4;
        public int BootLoader { get; set; } = 5;
    }
}
