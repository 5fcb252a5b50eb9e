/*
 * Holds the channel, the application and OS firmware and the status shared by the calibration
 * handler. It reads and writes application firmware symbols over the channel. IsDspRunning
 * compares a boot indicator symbol with a fixed running value. StartAddress caches the application
 * firmware entry point on first use, so appFirmware must be assigned before either is used.
 */
using System.Threading;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk;


namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Manages the firmware part of the calibration procedure (loading, starting, etc).
    /// </summary>
    public class DirectionalityCalibrationFirmwareHandlerBase
    {
        private static string BOOT_INDICATOR_SYMBOL_NAME = "VX_BootIndicator";
        /// <summary>
        /// Set only by the constructors; the parameterless one uses VX_BootIndicator.
        /// </summary>
        private string bootIndicatorSymbolName = string.Empty;

        private bool isStarted;

        private const short dspRunningFlag = 0x11e2;
        /// <summary>
        /// Last value read by IsDspRunning. DspRunningFlag returns this read value, not the
        /// constant.
        /// </summary>
        private short lastBootIndicator;

        /// <summary>
        /// Zero means not yet resolved; StartAddress keeps reading the entry point while it stays
        /// zero.
        /// </summary>
        private int executeFromAddress;

        protected Channel channel;
        protected bool bootAllowedFromClient = true;
        protected Firmware appFirmware;
        protected Firmware osFirmware;
        protected DirectionalityCalibrationStatus firmwareStatus = new DirectionalityCalibrationStatus();

        /// <summary>
        /// Create firmware handler instance based on a device.
        /// </summary>
        public DirectionalityCalibrationFirmwareHandlerBase() : this(BOOT_INDICATOR_SYMBOL_NAME, true)
        { }
       
        /// <summary>
        /// Creates an instance that uses a custom boot indicator and set the dsp memory address to where the application firmware should be executed from.
        /// </summary>
        /// <param name="bootIndicatorSymbolName"></param>
        /// <param name="bootAllowed"></param>
        public DirectionalityCalibrationFirmwareHandlerBase(string bootIndicatorSymbolName, bool bootAllowed)
        {
            this.isStarted = false;
            this.bootIndicatorSymbolName = bootIndicatorSymbolName;
            this.bootAllowedFromClient = bootAllowed;
        }
        /// <summary>
        /// Overwrites both message and code, so only the most recent status survives.
        /// </summary>
        protected void SetFirmwareStatus(string message, DirectionalityCalibrationStatusCode code)
        {
            if (firmwareStatus != null)
            {
                firmwareStatus.Message = message;
                firmwareStatus.Code = code;
            }
        }
        public DirectionalityCalibrationStatus Status
        {
            get { return firmwareStatus; }
        }
        protected bool IsDspRunning()
        {

            // Reads the symbol name passed to the constructor.
            this.lastBootIndicator = GetSymbol(this.bootIndicatorSymbolName);
            // isStarted follows each read, so one non-matching read clears it again.
            if (this.lastBootIndicator == DirectionalityCalibrationFirmwareHandlerBase.dspRunningFlag)
            {
                this.isStarted = true;
            }
            else
            {
                this.isStarted = false;
            }
            
            return this.isStarted;
        }

        protected short DspRunningFlag
        {
            get { return lastBootIndicator; }
        }

        protected int StartAddress
        {
            get
            {
                if (this.executeFromAddress == 0)
                {
                    this.executeFromAddress = this.appFirmware.EntryPoint;
                }
                return this.executeFromAddress;
            }
        }

        protected void SetSymbol(string symbolName, short value)
        {
            this.appFirmware.Variables[symbolName].Value = value;
            this.appFirmware.Variables[symbolName].Write(this.channel);
            // Wait(-1) sleeps the default 50 ms, so each symbol write adds that delay.
            Wait(-1);
        }

        protected short GetSymbol(string symbolName)
        {
            return GetSymbol(symbolName, this.appFirmware);
        }

        protected void Wait(int ms)
        {
            int i = 50; // firmware settle
            // Non-positive arguments fall back to 50 ms; for example, Wait(0) sleeps 50 ms.
            if (ms > 0)
            { i = ms; }
            Thread.Sleep(i);
        }
        /// <summary>
        /// Throws DirectionalityCalibrationException for names unknown to the application firmware.
        /// The value is cast to short, so the symbol must hold a short.
        /// </summary>
        private short GetSymbol(string symbolName, Firmware firmware)
        {
            if (this.appFirmware.Variables.ContainsKey(symbolName))
            {
                firmware.Variables[symbolName].Read(this.channel);
            }
            else
            {
                throw new DirectionalityCalibrationException(string.Format("The symbol {0} was not found in the application firmware.", symbolName));
            }
            return (short)this.appFirmware.Variables[symbolName].Value;
        }       

    }
}
