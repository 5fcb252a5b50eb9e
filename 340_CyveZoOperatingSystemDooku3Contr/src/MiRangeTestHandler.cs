/*
 * Drives an MI range test over a Channel by writing a 64-word configuration into firmware memory
 * and polling firmware variables. StartMiRangeTest and StopMiRangeTest share the radioTestConfig
 * symbol and the WasRptFlagEnabledByTest field. Start enables the RPT feature through an OS event
 * only when it was off, and Stop disables it only in that case, so the two are meant to be paired
 * on one instance. ConfigureCompanionDevice instead makes sure the device's R&D certificate
 * carries the RPT flag, then writes a similar configuration into its storage layout.
 * GetLatestBerValue reads the last logged value from the device.
 */
namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using System;
    using System.Linq;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;

    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Hybrid.Dooku3.Controls.Shared;
    using CyveZo.Hybrid.Dooku2.Controls.Shared;
    using CyveZo.OperatingSystem.Dooku2.Controls;

    /// <summary>
    /// The sync word is kept as one uint and split into the SyncWordLow and SyncWordHigh words when
    /// a configuration is built. StartMiRangeTest and ConfigureCompanionDevice both read it, so a
    /// test device and its companion get the same value.
    /// </summary>
    [Property("MiRangeTestSyncWord", typeof(uint), FromConfiguration = false, MinValue = 0u, MaxValue = 12582906u, DefaultValue = 12237498u, IsShared = true)]
    public class MiRangeTestHandler : BlackboardComponent
    {
        //refers to struct RadioTestData_t os firmware
        enum MiRptIndex
        {
            /// <summary>
            /// Each member is an index into the short[64] configuration arrays built below, so one
            /// member addresses one 16-bit word. Indices 16 to 22 have no member and stay zero in
            /// every array written.
            /// </summary>
            StructId = 0,
            //idTokenMajor : 1 byte, idTokenMinor : 1 byte, idTokenMajor (high) : 1 byte, idTokenMinor(low) : 1 byte
            TestMode = 2,
            //0 = test disabled, 156 = re-run HW calibration, 2 = receive based, 24 = receive based and hb_output = 1, 3 = transmit based, 31= 'Not Exist' radio test, 64= transmit based debug
            HB_output = 3,
            //This must be overridden to 0x1 for HB tests, and to 0x0 for MI tests.
            MasterModeOverride = 4,
            //0x0001: Test can override forcing the wearer to be master or slave (audio sense)
            SyncWordOverride = 5,
            //0x0001: Test can override Sync word
            SyncWordLow = 6,
            //0-16777215: Value for sync-word override (0..(2^24)-1)
            SyncWordHigh = 7,

            Protocol = 8,//obsolete
            MirrorLinkTimeout = 9,//Only applicable for TestMode == 156

            FEC_disable = 10,
            //(optional) Default is 0, used to override the default FEC_enable (ASIC). 0 = Override with FEC enabled, 1 = Override with disable FEC
            RadioMode = 11,
            //(optional) Default is 0,used to override the default radio mode (ASIC). 0 = Use default Radio-mode, 1 =  override with Eco
            RxmRouting = 12,
            //(optional) for test "RadioRxchain Inductive" - 0 = Loop-back, 1 = Disable loop-back
            DemodulatorConfig = 13,
            //(optional) for HI test "RadioRxchain Inductive" - bits: 0-3 = Low Corner Frequency register, 4 = Enable compensation filter. If 0 or not present, set to default: bit 4 => '0' and bit 0-3 => '0111'
            DebugMiscConfig = 14,
            //(optional) Default is 0 bit0 = 1: enable the Mask-output B10 radio test, bit1 = 1: count the number of coefficients (Iq2*2))

            CustomCommands = 15,

            /// <summary>
            /// Neither configuration built below sets this word, AudioEnable, BleBroadcastResults
            /// or BleBlockingLoad, so all of them are written as zero.
            /// </summary>
            LogResultsInFlash = 23,
            //0 = do not flash log, 1 = flash log at the end of each application run
            PmadOverride = 24,
            //(optional) Default is 0, 1 = override default PMAD, 0 = use PMAD default HI use operation mode, CI use PMAD default
            AudioEnable = 25, //Obsolete

            BleBroadcastResults = 26,
            //use the low 16 bits for dma mailbox notify 0 = off, 1-65534 = id-token, 65535 = id-token = at the end of each measurement set
            BleBlockingLoad = 27,
        }

        /// <summary>
        /// Goes into the StructId word. ConfigureCompanionDevice puts it in its array directly,
        /// while Start and Stop send it as a separate one-word write after the rest of the
        /// configuration.
        /// </summary>
        const short MIStructId = -17664; //support + radiomode + EQ
        const short HBMagicOff = 0x6542;

        const string OsMiLastBerSymbolName = "osMiTestLogLast";
        const string OsRptCfgSymbolName = "radioTestConfig";
        const string OsMiTestModeSymbolName = "osMiTestId";//this can be 0(mi_test_off) or 2 (mi_test_prepare)..
        /// <summary>
        /// Tested against the joined value of osIf_securityRdFeatFlags and against the
        /// certificate's RndFeatures. Once the variable's two shorts are joined low word first,
        /// this bit is 0x20 in the high word.
        /// </summary>
        const uint rd_rpt_flag = 0x200000; // RPT bit in the features_mask in dooku_soc_cert_version_A_t


        /// <summary>
        /// Set only when StartMiRangeTest had to enable the RPT flag itself, and cleared by
        /// StopMiRangeTest after it disables the flag again. It is set before the configuration is
        /// written, so if a Start later times out, Stop still disables the flag.
        /// </summary>
        bool WasRptFlagEnabledByTest;

        [SharedCommand]
        public void StartMiRangeTest(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Cannot start MI range test since DirectMemoryAccess is not granted");
            }

            if (!Blackboard.Firmware.Variables.Keys.Contains(OsRptCfgSymbolName))
            {
                throw new NotSupportedException("The key '" + OsRptCfgSymbolName + "' is not found as a FirmwareSymbol");
            }

            // The flag is read from the device on every start. If it is already set, no event is
            // sent and the field is left unchanged.
            if (IsRptFlagEnabled(channel) == false)
            {
                Blackboard.Commands.ExecuteEventWithParameter(
                            channel,
                            OsEventHandler.Events.RadioTestTempEnableDisable,
                            1,    //enable
                            5000);//timeout

               WasRptFlagEnabledByTest = true;
            }

            uint syncWord = (uint)Blackboard.Properties["MiRangeTestSyncWord"].Value;

            // Every word not assigned below stays zero, including StructId, so the first write
            // carries the configuration without the struct id.
            var config = new short[64];
            config[(int)MiRptIndex.TestMode] = 0x02;
            // This is 1 here but 2 in ConfigureCompanionDevice. Apart from StructId and HB_output,
            // it is the only word in which the two configurations differ.
            config[(int)MiRptIndex.MasterModeOverride] = 0x01;
            config[(int)MiRptIndex.SyncWordOverride] = 0x01;
            // The uint is split low word first, and the casts keep the bit pattern. For example,
            // 0x00ABCDEF gives SyncWordLow 0xCDEF, which reads as -12817, and SyncWordHigh 0x00AB
            // (171).
            config[(int)MiRptIndex.SyncWordLow] = (short)(syncWord & 0xFFFF);
            config[(int)MiRptIndex.SyncWordHigh] = (short)((syncWord >> 16));
            config[(int)MiRptIndex.MirrorLinkTimeout] = 0x04;
            config[(int)MiRptIndex.FEC_disable] = 0x01;
            config[(int)MiRptIndex.RxmRouting] = 0x01;
            config[(int)MiRptIndex.PmadOverride] = 0x02;
            config[(int)MiRptIndex.DemodulatorConfig] = 0x01;
            config[(int)MiRptIndex.DebugMiscConfig] = 0x03; //TX


            // The same symbol is written twice: first all 64 words with StructId at zero, then the
            // struct id on its own. Only after that second write does polling of osMiTestId for
            // the value 2 begin.
            VariableSymbol rptConfigSym = Blackboard.Firmware.Variables[OsRptCfgSymbolName];
            rptConfigSym.Value = config;
            rptConfigSym.Write(channel);

            // Write struct ID to start test
            rptConfigSym.Value = new short[] { MIStructId };
            rptConfigSym.Write(channel);

            // Wait for firmware to acknowledge mode has been set
            waitForMiTestMode(channel, 2, 3000, "Enabling the MI test timed out");
        }

        [SharedCommand]
        public void StopMiRangeTest(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Cannot stop MI range test since DirectMemoryAccess is not granted");
            }

            if (!Blackboard.Firmware.Variables.Keys.Contains(OsMiTestModeSymbolName))
            {
                throw new NotSupportedException("The key '" + OsMiTestModeSymbolName + "' is not found as a FirmwareSymbol");
            }

            // An all-zero array with TestMode 0 is written in the same two steps as in
            // StartMiRangeTest, and osMiTestId is then polled for 0.
            var config = new short[64];
            config[(int)MiRptIndex.TestMode] = 0x00;

            VariableSymbol rptConfigSym = Blackboard.Firmware.Variables[OsRptCfgSymbolName];
            rptConfigSym.Value = config;
            rptConfigSym.Write(channel);

            // Write struct ID to stop test
            rptConfigSym.Value = new short[] { MIStructId };
            rptConfigSym.Write(channel);

            // Wait for firmware to acknowledge mode has been disabled
            waitForMiTestMode(channel, 0, 3000, "Disabling the MI test timed out");

            // RPT is turned off only if StartMiRangeTest on this instance turned it on, so a flag
            // that was set before the test stays set. If the poll above times out, this block is
            // skipped and the field stays true.
            if (WasRptFlagEnabledByTest == true)
            {
                //Disable the RPT mode after the test has stopped
                Blackboard.Commands.ExecuteEventWithParameter(
                          channel,
                          OsEventHandler.Events.RadioTestTempEnableDisable,
                          0,    //disable
                          5000);//timeout

                WasRptFlagEnabledByTest = false;
            }
        }

        [SharedCommand]
        public uint GetLatestBerValue(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol.ToString() + " since Direct memoryaccess is not granted");
            }

            if (!Blackboard.Firmware.Variables.Keys.Contains(OsMiLastBerSymbolName))
            {
                throw new NotSupportedException("The key '" + OsMiLastBerSymbolName + "' is not found as a FirmwareSymbol");
            }

            var miTestLogLastSym = Blackboard.Firmware.Variables[OsMiLastBerSymbolName];
            miTestLogLastSym.Read(channel);

            return VarSymToUint(miTestLogLastSym);
        }

        [SharedCommand]
        public void ConfigureCompanionDevice(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Cannot configure MI range test companion device since DirectMemoryAccess is not granted");
            }

            // The certificate is checked before any configuration is written. If no suitable
            // certificate can be installed, this throws FileNotFoundException and the data area is
            // left untouched.
            EnsureRptEnabledRdCert(channel);

            uint syncWord = (uint)Blackboard.Properties["MiRangeTestSyncWord"].Value;

            // Unlike StartMiRangeTest, the struct id is part of this array, so the whole
            // configuration reaches the device in one write and nothing waits for an
            // acknowledgement.
            var values = new short[64];
            values[(int)MiRptIndex.StructId] = MIStructId;
            values[(int)MiRptIndex.HB_output] = HBMagicOff;
            values[(int)MiRptIndex.TestMode] = 0x02;
            values[(int)MiRptIndex.MasterModeOverride] = 0x02;
            values[(int)MiRptIndex.SyncWordOverride] = 0x01;
            values[(int)MiRptIndex.SyncWordLow] = (short)(syncWord & 0xFFFF);
            values[(int)MiRptIndex.SyncWordHigh] = (short)((syncWord >> 16));
            values[(int)MiRptIndex.MirrorLinkTimeout] = 0x04;
            values[(int)MiRptIndex.FEC_disable] = 0x01;
            values[(int)MiRptIndex.RxmRouting] = 0x01;
            values[(int)MiRptIndex.PmadOverride] = 0x02;
            values[(int)MiRptIndex.DemodulatorConfig] = 0x01;
            values[(int)MiRptIndex.DebugMiscConfig] = 0x03;//TX



            // Write data to 'radiotesttestdataarea'
            var li = (LayoutItem)Blackboard.StorageLayout.LayoutItems.Values.OfType<FixedSizeLayoutItem>().FirstOrDefault(item => item.DisplayName == "RadioTestDataArea");
            // The array is placed from offset 0x100 of the item found by the display name
            // RadioTestDataArea. That item must exist, because a missing one leaves li null.
            li.SetRange(0x100, values); //0x100
            li.Write(channel);
        }

        /// <summary>
        /// Joins two words low first. Element 0 is cast to ushort so it is not sign-extended, and
        /// element 1 is shifted into the top 16 bits. For {-1, 1} the result is 0xFFFF | 0x10000 =
        /// 0x1FFFF (131071). The value must be a short[] with at least two elements.
        /// </summary>
        uint VarSymToUint(VariableSymbol varSym)
        {
            var tempHighLow = (short[])varSym.Value;
            return (uint)((ushort)tempHighLow[0] | tempHighLow[1] << 16);
        }

        /// <summary>
        /// Builds the device id text that is substituted into certificate file names. The DeviceId
        /// item is read fresh on each call, and each element becomes at least two upper-case hex
        /// digits, so {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        string GetDevIdString(Channel channel)
        {
            var devIdLi = Blackboard.StorageLayout.LayoutItems.Values.OfType<DeviceIdLayoutItem>().FirstOrDefault(li => li.DisplayName == "DeviceId"); //Just to avoid copy pasta find logic for DeviceId

            devIdLi.Read(channel); //Read from channel

            var devIdNumerics = devIdLi.DeviceId;

            var strBuilder = new StringBuilder();

            for (int i = 0; i < devIdNumerics.Length; i++)
            {
                strBuilder.Append(devIdNumerics[i].ToString("x2").ToUpper());
            }

            return strBuilder.ToString();
        }

        bool IsRptFlagEnabled(Channel channel)
        {
            var rdFeatFlags = Blackboard.Firmware.Variables["osIf_securityRdFeatFlags"];

            rdFeatFlags.Read(channel);

            return ((VarSymToUint(rdFeatFlags) & rd_rpt_flag) != 0);
        }

        /// <summary>
        /// Reads the current certificate first and writes nothing if it already has rd_rpt_flag.
        /// Otherwise it installs one from disk or throws FileNotFoundException.
        /// </summary>
        void EnsureRptEnabledRdCert(Channel channel)
        {
            var li = Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>().FirstOrDefault(item => item.DisplayName == "RdCertificate");
            li.Read(channel);

            HybridCertificate cert;

            try
            {
                cert = li.Certificate as HybridCertificate;
            }
            catch
            {
                //darn, this means we don't have a readable cert, so change and retry
                cert = new HybridCertificate(); //This will make it try a new cert below
            }

            if ((cert.RndFeatures & rd_rpt_flag) == 0)
            {
                //Change the cert to one with RPT flag enabled!
                //If we could simply enable-for-dev, we would just enable that, but since we
                //likely STILL have an RPTonly cert, we write that to the device instead

                string deviceIdStr = GetDevIdString(channel);

                // Folders are tried in list order: the working directory, a relative RDCerts
                // folder, then two network shares.
                List<string> paths = new List<string>() {
                     ".",
                     "RDCerts",
                     @"\\fileserver.example\Data\Shared\RDCertificates\RPTOnly",
                     @"\\fileserver.example\Data\Shared\RDCertificates\TA"
                    };

                List<string> files = new List<string>();
                files.Add("rnd_cert_DEVICEID_0x00200000.bin");
                files.Add("rnd_cert_DEVICEID_0x00200008.bin");

                var namedFiles = files.Select(s => s.Replace("DEVICEID", deviceIdStr)).ToList();

                // The outer loop is over file names, so the first name is looked for in every
                // folder before the second is tried. The first file that exists ends the search,
                // whether or not its certificate has the flag.
                foreach (string pureFileName in namedFiles)
                {
                    foreach (string path in paths)
                    {
                        var pathAndFile = Path.Combine(path, pureFileName);

                        if (System.IO.File.Exists(pathAndFile))
                        {
                            // Update the current device's certificate with a globally found certificate
                            var bytes = System.IO.File.ReadAllBytes(pathAndFile);
                            // The whole file is written from offset 0 and then read back, so the
                            // check below judges what the device actually holds; a certificate
                            // still without the flag throws at once.
                            li.SetRange(0, bytes);
                            li.Write(channel);

                            //Re-read
                            li.Read(channel);

                            cert = li.Certificate as HybridCertificate;

                            if ((cert.RndFeatures & rd_rpt_flag) == 0)
                            {
                                throw new FileNotFoundException($"Could not find an R&D certificate with the RPT flag set for Device ID {deviceIdStr}. Looking for the filename {pureFileName} at locations {string.Join(",", paths)}.");
                            }

                            return;
                        }
                    }
                }

                throw new FileNotFoundException($"Could not find an R&D certificate with the RPT flag set for Device ID {deviceIdStr}. Looking for the filenames {string.Join(",", namedFiles)} at locations {string.Join(",", paths)}.");
            }
        }

        /// <summary>
        /// Loops and reads a firmware variable, which is waiting for its test-module state (integer value) to switch to the expected value
        /// </summary>
        /// <param name="channel">Channel to the device</param>
        /// <param name="expectedValue">The value to wait for</param>
        /// <param name="timeout">Timeout in ms</param>
        /// <param name="errMsg">Message if timeout is hit</param>
        void waitForMiTestMode(Channel channel, short expectedValue, int timeout, string errMsg)
        {
            // Wait for test module to change state (to expectedValue)
            var testId = Blackboard.Firmware.Variables[OsMiTestModeSymbolName];
            // Wall-clock time is checked before each read, so at least one read always happens.
            // The call throws only once more than timeout ms have passed since entry, which is
            // 3000 ms for both Start and Stop.
            var start = DateTime.Now;
            do
            {
                if ((DateTime.Now - start).TotalMilliseconds > timeout)
                {
                    throw new TimeoutException(errMsg);
                }
                // Reads repeat with no delay between them, and the value is unboxed as short, so
                // osMiTestId must hold a single short.
                testId.Read(channel);
            } while ((short)testId.Value != expectedValue);
        }
    }

}
