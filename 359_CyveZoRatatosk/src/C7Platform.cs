using System;
using System.Linq;

using CyveZo.Ratatosk.Common;
using CyveZo.Ratatosk.C7Strategies;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Platform description for C7 chips: memory and register layouts, boot indicator address and
    /// flash settings read from configuration.
    /// </summary>
    public sealed class C7Platform : PlatformCommon
    {
        #region Static properties and fields

        /// <summary>
        /// Used when configuration gives no positive page program size.
        /// </summary>
        const int defaultPageProgramSize = 128; //bytes

        const Int32 Dsp701BootIndicatorAddress = 0xC1;
        const Int32 Dsp702BootIndicatorAddress = 0x60000;

        #endregion

        #region Public properties

        /// <summary>
        /// The flash info this platform is running.
        /// Can be lazy even on running DSP, use <see cref="PlatformCommon.UpdateFlashInfo(IFlashInfoCommon)"/> or <see cref="PlatformCommon.UpdateFlash"/> explicitly to update.
        /// May not always be correct for C7, due to the fact that we cannot read flash_dump from cpu.c , so even if the DSP is running, the info will not be updated.
        /// </summary>
        public new IFlashInfoC7 FlashInfo
        {
            get { return base.FlashInfo as IFlashInfoC7; }
        }

        /// <summary>
        /// Returns I2C address of the Dsp version.
        /// </summary>
        internal override byte DspVersionAddress { get { return 0x2B; } }
        /// <summary>
        /// Returns I2C address of the Special register.
        /// </summary>
        internal override byte SpecialAddress { get { return 0x2F; } }
        /// <summary>
        /// Returns the Boot Indicator address (depends on the platform)
        /// </summary>
        public override int BootIndicatorAddress
        {
            get
            {
                // Tape-out version 1 keeps the boot indicator at a low address; every other
                // tape-out version uses the high one.
                if (TapeOutVersion == 1)
                    return Dsp701BootIndicatorAddress; //xy-700
                return Dsp702BootIndicatorAddress; //xy-720
            }
        }

        #endregion Public properties

        #region MemoryTables and RegisterTables

        /// <summary>
        /// The number with each space is passed to the base class alongside the name; the 24 and 48
        /// variants carry 3 and 6, the plain ones 2.
        /// </summary>
        private static readonly MemorySpace[] MemorySpacesC7 = new MemorySpace[]
        {
                new MemorySpace("Pram", 2),
                new MemorySpace("Nvram", 1),
                new MemorySpace("Dram", 1),
                new MemorySpace("Xram", 2),
                new MemorySpace("Xram24", 3),
                new MemorySpace("Yram", 2),
                new MemorySpace("Yram24", 3),
                new MemorySpace("Xyram", 4),
                new MemorySpace("Xyram48", 6),
                new MemorySpace("RadioRam8", 1),
                new MemorySpace("RadioRam16", 2),
                new MemorySpace("RadioRam32", 4),
            };

        private static readonly RegisterSpace[] RegisterSpacesC7 = new RegisterSpace[]
        {
                new RegisterSpace("Peripheral", 2),
                new RegisterSpace("I2CMaster0Peripheral", 2),
                new RegisterSpace("I2CMaster1Peripheral", 2),
                new RegisterSpace("ProtectedPeripheral", 2),
            };

        #endregion

        /// <summary>
        ///     Construct a new platform instance.
        /// </summary>
        public C7Platform() : this(0x70, 0x55) { }

        /// <summary>
        /// The name comes from the version byte's nibbles, e.g. 0x71 gives "C7.1"; the last array
        /// lists the flash sizes passed to the base, 512 KB to 4 MB.
        /// </summary>
        internal C7Platform(byte version, byte tapeOutVersion)
            : base(string.Format("C{0}.{1}", version >> 4, version & 0xF), tapeOutVersion, ProcessorType.ProcessorC7, MemorySpacesC7, RegisterSpacesC7, 0x1000,
                  new[]
                   {
                       PlatformMonitorTypes.MULTIPLE_C4_4KB
                   },
                   new[] { 0x080000, 0x100000, 0x200000, 0x400000 })
        {
        }

        #region Private methods


        /// <summary>
        /// Read the settings from the configuration
        /// </summary>
        protected override void ReadSettings()
        {
            // Any failure while reading configuration, such as a missing or badly typed key, is
            // swallowed so the defaults below still apply.
            try
            {
                var settings = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Platforms");
                if (settings != null)
                {
                    DefaultBootRunningTimeout = settings.Value<int>("C7BootRunningTimeout");
                    DefaultBootNotHostTimeout = settings.Value<int>("C7BootNotHostTimeout");
                    ShouldUseDebug = settings.Value<bool>("C7SuperDebug");
                    PageProgramSize = settings.Value<int>("C7PageProgramSize");
                }
            }
            catch
            {// default values are set in the next lines
            }

            // Zero or negative values, whether configured or never set, fall back to the defaults,
            // so the timeouts and page size are always positive afterwards.
            if (DefaultBootRunningTimeout <= 0)
            {
                DefaultBootRunningTimeout = 5000;
            }
            if (DefaultBootNotHostTimeout <= 0)
            {
                DefaultBootNotHostTimeout = 5000;
            }
            if (PageProgramSize <= 0)
            {
                PageProgramSize = C7Platform.defaultPageProgramSize;
            }
        }
        #endregion
    }
}
