using System;
using System.Collections.ObjectModel;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    /// <summary>
    /// Represents engine/settings requiring software init. 
    /// </summary>
    [Property("BlockSize", typeof(short), FromConfiguration = true, MinValue = (short)12, MaxValue = (short)64, DefaultValue = (short)24, IsShared = true)]
    [Property("StartApplicationTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)2000)]
    [Property("StopApplicationTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)5000)]
    [Property("LoadPresetTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [Property("PersistFittingBlockTimeOut", typeof(short), FromConfiguration = true, MinValue = (short)0, DefaultValue = (short)5000, IsShared = true)]
    [Property("DoNotBootFlagAddress", typeof (int), DefaultValue = 0x00000056, IsShared = true)]
	public class OsConfig : BlackboardComponent
	{
        /// <summary>
        /// Represents various boot indicator (osBootIndicator) magic values.
        /// </summary>
        /// <remarks>
        /// The boot process shall write these values (lower 15 bits only) to # osBootIndicator in order to indicate its status.
        /// 
        /// #### Value ranges:  
        ///
        /// ~~~
        ///
        /// Module     Value range
        /// ------     -----------
        /// ROM code   -32768 - -32513 and 0 - 255
        ///
        /// Init file  -32512 - -32257
        ///
        /// OS         -32256 - -28161 and -16256 - -12161 and -36 - -27
        ///
        /// App        (in -32768 - -28160 and -16256 - -12161)
        ///                Machine Description: -28160 - -28001 and -12257 - -12161
        ///                Algo 1:              -28000 - -27801 and -12160 - -11961
        ///                Algo 2:              -27800 - -27601 and -11960 - -11761
        ///                Algo 3:              -27600 - -27401 and -11760 - -11561
        ///                Algo 4:              -27400 - -27201 and -11560 - -11361
        ///                Algo 5:              -27200 - -27001 and -11360 - -11161
        ///                Algo 6:              -27000 - -26801 and -11160 - -10961
        ///                Algo 7:              -26800 - -26601 and -10960 - -10761
        ///                Algo 8:              -26600 - -26401 and -10760 - -10561
        ///                Algo 9:              -26400 - -26201 and -10560 - -10361
        ///
        /// BIOS       16384 - 32767
        ///
        /// ~~~
        /// 
        /// Bits:
        ///
        /// ~~~
        ///           7   6   5   4   3   2   1   0
        /// bits 0-7  x   x   x   x   x   x   x   x  //  16-bit boot indicator
        /// bits 8-14 .  ...  . x x x x x x x x  .  //  15-bit boot indicator value
        /// bits 15   .   .   .   .   .   .   .  x  //  16-bit boot indicator MSB = 15-bit value sign
        ///
        /// ~~~
        /// </remarks>
        public enum BootIndicatorMagicValues : short
        {
            //
            //	Rom code codes:-----------------------------
            //															-32768 - -32513 
            //                                                          and
            //                                                          0 - 255
            #region general definitions
             //	These values are independent of warnings/errors
            Rom_BootOk = 0,
            /// <summary>
            /// Values up to 255 are ROM progress codes and do not depend on warnings or errors.
            /// </summary>
            Rom_BootInitDsp = 1,
            Rom_BootInitSpi = 2,
            Rom_BootTest = 3,
            Rom_BootInitComplete = 4,
            Rom_BootLoading = 5,
            Rom_BootComplete = 6,
            Rom_BootTestRom = 7,
            Rom_BootTestRam = 8,

            //	These values are independent of warnings/errors and are for internal purposes
            Rom_BootError1 = 143, //(0x8f),

            //	These values are independent of warnings/errors and are for internal purposes
            Rom_BootError2 = -28529, //(0x908f),

            // These error codes (pos) are going to be displayed as BootWarning - not error
            Rom_BootErrorLoaderChecksum = -32763, //(0x8005),
            Rom_BootErrorBasicLoaderCommand = 144, //(0x90),

            // These error codes (neg) are going to be displayed as BootError level
            Rom_BootErrorFatalLoaderCommand = -32624, //(0x8090),
            Rom_BootErrorSpiRead = 145, //(0x91),

            /// <summary>
            /// Negative ROM codes from -32768 upward are fatal boot errors.
            /// </summary>
            Rom_BootErrorFatal = -32768, //(0x8000),
            Rom_BootErrorSpiTimeout = -32767, //(0x8001),
            Rom_BootErrorTest = -32766, //(0x8002),
            Rom_BootErrorRamTest = -32765, //(0x8003),
            Rom_BootErrorRomTest = -32764, //(0x8004),
            /// <summary>
            /// Shares -32763 with Rom_BootErrorLoaderChecksum, so converting that value to a name
            /// may give either one.
            /// </summary>
            Rom_BootErrorFatalLoaderChecksum = -32763, //(0x8005),
            Rom_BootErrorSpiPageSize = -32762, //(0x8006)
            #endregion general definitions
            //	Init-file codes:----------------------------
            //															-32512 - -32257
            Init_BootErrorHwCalLoaderChecksum = -32507, //(0x8105),
            Init_BootErrorHwCalLoaderCommand = -32368, //(0x8190),
            Init_BootErrorHwCfgLoaderChecksum = -32251, //(0x8205),
            Init_BootErrorHwCfgLoaderCommand = -32112, //(0x8290),
            Init_BootErrorOsLoaderChecksum = -31995, //(0x8305),
            Init_BootErrorOsLoaderCommand = -31856, //(0x8390),

            //	Application codes: 							-32768 - -28160. 
            //															and
            //															-16256 - -12161
            //                     Machine Desc:                        -28160 - -28001
            //                                                          and
            //                                                          -12257 - -12161
            //                     Algo 1:                              -28000 - -27801
            //                                                          and
            //                                                          -12160 - -11961
            //                     Algo 2:                              -27800 - -27601
            //                                                          and  
            //                                                          -11960 - -11761
            //                     Algo 3:                              -27600 - -27401
            //                                                          and 
            //                                                          -11760 - -11561
            //                     Algo 4:                              -27400 - -27201
            //                                                          and
            //                                                          -11560 - -11361
            //                     Algo 5:                              -27200 - -27001
            //                                                          and
            //                                                          -11360 - -11161
            //                     Algo 6:                              -27000 - -26801
            //                                                          and
            //                                                          -11160 - -10961
            //                     Algo 7:                              -26800 - -26601
            //                                                          and
            //                                                          -10960 - -10761
            //                     Algo 8:                              -26600 - -26401
            //                                                          and
            //                                                          -10760 - -10561
            //                     Algo 9:                              -26400 - -26201
            //                                                          and
            //                                                          -10560 - -10361

            //	OS codes:									-36 - -27
            //															and
            //                                                          -32256 - -28161
            //                                                          and
            //                                                          -16256 - -12161
            OS_Init = -3616,
            /// <summary>
            /// OS_Init and OS_Running sit two apart.
            /// </summary>
            OS_Running = -3614,
            /// <summary>
            /// -1 marks an OS panic.
            /// </summary>
            OS_Panic = -1,

            App_InitcodeEnd = 16866,
            /// <summary>
            /// The hex value matches the decimal 4578 in the comment.
            /// </summary>
            App_SignalProcessingEnd = 0x11e2, // 4578
        }

        /// <summary>
        /// Always reports 24, whatever the firmware holds, which is also the BlockSize default.
        /// </summary>
        [PropertyDecoder("BlockSize")]
        public static new short? BlockSizeDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            return 24;
        }
    }
}
