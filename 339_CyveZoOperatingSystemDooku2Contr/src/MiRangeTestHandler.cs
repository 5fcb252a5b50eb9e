/*
 * Runs a radio range test on the device. It writes a 64-value configuration block into firmware
 * memory, then polls the osMiTestId symbol until the device reports the requested mode.
 * StartMiRangeTest and StopMiRangeTest share WasRptFlagEnabledByTest: Start switches RPT on
 * through an event only when the security feature flags show it off, and Stop switches it off
 * again only if this same instance did so. ConfigureCompanionDevice instead stores a similar block
 * in the RadioTestDataArea layout item, after making sure the device's RdCertificate carries the
 * RPT flag. GetLatestBerValue returns the logged bit error rate as one 32-bit value.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Ratatosk;
    using Ratatosk.NvramLayout;
    using Ratatosk.Product;
    using CyveZo.Hybrid.Dooku2.Controls.Shared;

    /// <summary>
    /// A Dooku2 specific collection of methods for MI Range Test
    /// </summary>    
    [Property("MiRangeTestSyncWord", typeof(uint), FromConfiguration = false, MinValue = 0x0u, MaxValue = 0xBFFFFAu, DefaultValue = 0xBABABAu, IsShared = true)]
    public class MiRangeTestHandler : BlackboardComponent
    {
        private const string OsMiLastBerSymbolName = "osMiTestLogLast";
        private const string OsRptCfgSymbolName = "radioTestConfig";
        private const string OsMiTestModeSymbolName = "osMiTestId";
        /// <summary>
        /// Set only by StartMiRangeTest when it had to enable RPT, and cleared by StopMiRangeTest
        /// after disabling it, so start and stop must run on the same instance for RPT to be
        /// restored. If a start times out after enabling RPT, the flag stays set and the next stop
        /// still disables RPT.
        /// </summary>
        private bool WasRptFlagEnabledByTest = false;

        /// <summary>
        /// Positions of each setting in the 64-value configuration array, counted in 16-bit values;
        /// positions 1, 16 to 22 and 28 onward are left at zero by every writer here.
        /// </summary>
        private enum MiRptIndex
        {
            StructId = 0,
            TestMode = 2, // Off = 0, Master = 1 and Slave = 2
            HB_output = 3,
            MasterModeOverride= 4,
            SyncWordOverride = 5, 
            SyncWordLow = 6,
            SyncWordHigh = 7,
            Protocol = 8,
            MirrorLinkTimeout = 9,
            FEC_disable = 10,
            RadioMode = 11,
            RxmRouting = 12,
            DemodulatorConfig = 13,
            DebugMiscConfig = 14,
            CustomCommands = 15,
            LogResultsInFlash = 23,
            PmadOverride = 24,
            AudioEnable = 25,
            BleBroadcastResults = 26,
            BleBlockingLoad = 27
        }
        
        /// <summary>
        /// Written on its own as the final step of StartMiRangeTest and StopMiRangeTest, and placed
        /// in the StructId slot of the stored block by ConfigureCompanionDevice.
        /// </summary>
        private const short MIStructId = -17664;
        private const short HBMagicOff = 25922;
        /// <summary>
        /// Tested against the combined 32-bit flag words; this is bit 21, which falls on bit 5 of
        /// the upper 16-bit value.
        /// </summary>
        private const uint rd_rpt_flag = 0x00200000; // for some reason RD and Firmware states are flipped in the flags. So the RD flag truely indicates that RPT is using the RD certificate.

        /// <summary>
        /// Enables MI Range Test
        /// If RPT is not enabled it will temporarily enable RPT during the test but will disable it again after the test is stopped
        /// </summary>        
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
                throw new NotSupportedException("The key 'radioTestConfig' is not found as a FirmwareSymbol");
            }

            // The flags are read fresh from osIf_securityRdFeatFlags on every start, so a device
            // that already has RPT on is left as it is and the field is not set.
            if (!IsRptFlagEnabled(channel))
            {
                // As a precaution RPT must be enabled when the test is started.
                // Failed test results indicate that RPT was not active during the test, which caused the failure. (Or had caused RPT to crash)
                // RPT needs to be turned off after to return the device to normal manufacturing mode
                Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.RadioTestTempEnableDisable, 1, 5000);
                WasRptFlagEnabledByTest = true;
            }

            // The property is declared on this class with a maximum of 0xBFFFFA, so the upper half
            // written below never exceeds 0xBF.
            uint syncword = (uint)Blackboard.Properties["MiRangeTestSyncWord"].Value;
            short[] cfgItemArray = new short[64];
            cfgItemArray[(int)MiRptIndex.TestMode] = 2; // 2 for slave mode
            cfgItemArray[(int)MiRptIndex.MasterModeOverride] = 1;
            cfgItemArray[(int)MiRptIndex.SyncWordOverride] = 1; // 1= override master's sync word  
            // The sync word is split into two 16-bit halves; with the default 0xBABABA, the low
            // slot gets the bit pattern 0xBABA and the high slot gets 0x00BA.
            cfgItemArray[(int)MiRptIndex.SyncWordLow] = (short)(syncword & 0xffff);  
            cfgItemArray[(int)MiRptIndex.SyncWordHigh] = (short)(syncword >> 16);  
            cfgItemArray[(int)MiRptIndex.MirrorLinkTimeout] = 4;
            cfgItemArray[(int)MiRptIndex.FEC_disable] = 1;
            cfgItemArray[(int)MiRptIndex.RxmRouting] = 1; // 2 for Left Receiver (1 for right receiver, default)
            cfgItemArray[(int)MiRptIndex.DemodulatorConfig] = 1;
            cfgItemArray[(int)MiRptIndex.DebugMiscConfig] = 3;
            cfgItemArray[(int)MiRptIndex.PmadOverride] = 2;

            VariableSymbol rptCfg = this.Blackboard.Firmware.Variables[OsRptCfgSymbolName];
            rptCfg.Value = cfgItemArray;

            // The full block is written first with index 0 still zero, so the struct id reaches
            // the device only in the one-value write that follows, when the rest of the block is
            // already in place.
            rptCfg.Write(channel);

            //To apply settings correct initial command has to be sent "B2"
            rptCfg.Value = new short[] { MIStructId };
            rptCfg.Write(channel);

            // Blocks for up to 3000 ms until osMiTestId reads 2, the same slave value just written
            // to TestMode, and throws TimeoutException otherwise; RPT stays enabled if that
            // happens.
            waitForMiTestMode(channel, 2, 3000, "Enabling the MI test timed out");
        }

        /// <summary>
        /// Disables MI Range Test on the HI device.
        /// </summary>
        /// <param name="channel">main physical channel of the product</param>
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
                throw new NotSupportedException("The key 'osMiTestId' is not found as a FirmwareSymbol");
            }

            // An all-zero block sets TestMode to 0, which the enum marks as off, and clears every
            // override the start wrote.
            short[] cfgItemArray = new short[64];
            
            VariableSymbol rptCfg = this.Blackboard.Firmware.Variables[OsRptCfgSymbolName];
            rptCfg.Value = cfgItemArray;

            rptCfg.Write(channel);

            //To apply settings correct initial command has to be sent "B2"
            rptCfg.Value = new short[] { MIStructId };
            rptCfg.Write(channel);

            waitForMiTestMode(channel, 0, 3000, "Disabling the MI test timed out"); // 0 for MI Test off

            // Runs only after the device confirms the test is off, so a timeout above leaves RPT
            // enabled and the flag set for a later call.
            if (WasRptFlagEnabledByTest)
            {
                //RPT has been turned on temporarily during the test. Return the device back to normal 
                Blackboard.Commands.ExecuteEventWithParameter(channel, OsEventHandler.Events.RadioTestTempEnableDisable, 0, 5000);
                WasRptFlagEnabledByTest = false;
            }
        }

        /// <summary>
        /// Obtains log bit error rate value from FW
        /// </summary>        
        /// <param name="channel">main physical channel of the product</param>
        /// <returns>bit error rate value from FW</returns>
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
                throw new NotSupportedException("The key 'osMiTestLogLast' is not found as a FirmwareSymbol");
            }

            var osMiTestLogLast = this.Blackboard.Firmware.Variables[OsMiLastBerSymbolName];
            osMiTestLogLast.Read(channel);
            // The symbol must hold at least two 16-bit values; VarSymToUint combines them as the
            // low and high halves.
            return VarSymToUint(osMiTestLogLast); 
        }

        /// <summary>
        /// Ensures RPT feature is active, which is needed for the MIRangeTest
        /// Persists the MI range test configuration into the VM_RADIO_TEST region of NVM via the RadioTestDataArea layout class (since the VM_RADIO_TEST region isn't currently supported!)
        /// </summary>        
        /// <param name="channel">communication channel</param>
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

            // Sets up the RDCertificate to ensure RPT will be enabled in RND mode
            EnsureRptEnabledRdCert(channel);

            // Offset handed to SetRange; if it is counted in bytes, as the name says, the 64
            // values cover bytes 256 to 383 of the item.
            int blockByteOffset = 256;

            uint syncword = (uint)Blackboard.Properties["MiRangeTestSyncWord"].Value;
            short[] cfgItemArray = new short[64];
            // Unlike StartMiRangeTest, the struct id sits inside the block itself, and the whole
            // block is stored with a single write.
            cfgItemArray[(int)MiRptIndex.StructId] = MIStructId; // 0xbb00
            cfgItemArray[(int)MiRptIndex.TestMode] = 2; // 2 for slave mode
            // HB_output and MasterModeOverride differ from the live configuration written by
            // StartMiRangeTest: HBMagicOff is set here, and the override is 2 instead of 1.
            cfgItemArray[(int)MiRptIndex.HB_output] = HBMagicOff; 
            cfgItemArray[(int)MiRptIndex.MasterModeOverride] = 2;
            cfgItemArray[(int)MiRptIndex.SyncWordOverride] = 1; // 1= override master's sync word
            cfgItemArray[(int)MiRptIndex.SyncWordLow] = (short)(syncword & 0xffff);  
            cfgItemArray[(int)MiRptIndex.SyncWordHigh] = (short)(syncword >> 16);  
            cfgItemArray[(int)MiRptIndex.MirrorLinkTimeout] = 4;
            cfgItemArray[(int)MiRptIndex.FEC_disable] = 1;
            cfgItemArray[(int)MiRptIndex.RxmRouting] = 1; // 2 for Left Receiver (1 for right receiver, default)
            cfgItemArray[(int)MiRptIndex.DemodulatorConfig] = 1;
            cfgItemArray[(int)MiRptIndex.DebugMiscConfig] = 3;
            cfgItemArray[(int)MiRptIndex.PmadOverride] = 2;

            // Picks the first fixed-size layout item whose display name is exactly
            // RadioTestDataArea; the storage layout must define one.
            LayoutItem lastLayoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<FixedSizeLayoutItem>().FirstOrDefault(li => li.DisplayName == "RadioTestDataArea");

            lastLayoutItem.SetRange(blockByteOffset, cfgItemArray);  

            lastLayoutItem.Write(channel);
         }

        private uint VarSymToUint(VariableSymbol varSym)
        {
            short[] varSymShortArray = (short[])varSym.Value;
            // Element 1 becomes the upper 16 bits and element 0 the lower. The ushort cast stops a
            // negative low value from sign-extending, so [-1, 0] gives 0x0000FFFF and [0x10, 0x2]
            // gives 0x00020010.
            return (uint)varSymShortArray[1] << 16 | (ushort)varSymShortArray[0];
        }

        private string GetDevIdString(Channel channel)
        {
            // Takes the first DeviceIdLayoutItem named DeviceId and reads it from the device on
            // every call.
            var devid = Blackboard.StorageLayout.LayoutItems.Values.OfType<DeviceIdLayoutItem>().FirstOrDefault(li => li.DisplayName == "DeviceId");

            devid.Read(channel);
            var arr = devid.DeviceId;
            var sb = new StringBuilder();

            for (int i = 0; i < arr.Length; i++)
            {
                // Each byte becomes two uppercase hex digits with a leading zero, so bytes 0x0A
                // and 0xFF give 0AFF; the result replaces DEVICEID in the certificate file name.
                sb.Append(arr[i].ToString("x2").ToUpper());
            }

            return sb.ToString();
        }

        private bool IsRptFlagEnabled(Channel channel)
        {
            var osIf_securityRdFeatFlags = Blackboard.Firmware.Variables["osIf_securityRdFeatFlags"];
            osIf_securityRdFeatFlags.Read(channel);

            return (VarSymToUint(osIf_securityRdFeatFlags) & rd_rpt_flag) != 0;
        }

        private void EnsureRptEnabledRdCert(Channel channel)
        {
            // Reads the RdCertificate item from the device and checks its RndFeatures for the RPT
            // flag; when the flag is already set, nothing else happens.
            var cert = Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>().FirstOrDefault(li => li.DisplayName == "RdCertificate");
            cert.Read(channel);
            HybridCertificate hybridCertificate;
            try
            {
                hybridCertificate = cert.Certificate as HybridCertificate;
            }
            catch
            {
                hybridCertificate = new HybridCertificate();
            }

            if ((hybridCertificate.RndFeatures & rd_rpt_flag) == 0)
            {
                // Searched in this order: the working directory, an RDCerts folder relative to it,
                // then a network share. The first location that holds the file decides the
                // outcome.
                var pathPossibilities = new List<string> { ".", "RDCerts", @"\\fileserver.example\Shared\Dooku2_RDCertificates\TA" };
                var filenamePattern = "rnd_cert_DEVICEID_0x00200008.bin";
                var deviceIdStr = this.GetDevIdString(channel);
                var filename = filenamePattern.Replace("DEVICEID", deviceIdStr);

                foreach (var p in pathPossibilities)
                {
                    var certdir = Path.Combine(p, filename);
                    if (File.Exists(certdir))
                    {
                        var certbytes = File.ReadAllBytes(certdir);

                        // The file's bytes overwrite the certificate item from offset 0, are
                        // written to the device and read back, so the flag is checked against what
                        // the device now holds.
                        cert.SetRange(0, certbytes);
                        cert.Write(channel);
                        cert.Read(channel);

                        hybridCertificate = cert.Certificate as HybridCertificate;

                        // A file that is found but lacks the flag ends the search with an
                        // exception at once, so later locations are never tried.
                        if ((hybridCertificate.RndFeatures & rd_rpt_flag) != 0)
                        {
                            break;
                        }
                        else
                        {
                            throw new FileNotFoundException(string.Format("Could not find an R&D certificate with the RPT flag set for Device ID {0}. Looking for the filename {1} at locations {2}.", deviceIdStr, filename, string.Join(",", pathPossibilities)));
                        }
                    }
                }

                // Reached after the loop either with the flag set by a loaded file or with no file
                // found anywhere; in the second case this throws.
                if ((hybridCertificate.RndFeatures & rd_rpt_flag) == 0)
                {
                    throw new FileNotFoundException(string.Format("Could not find an R&D certificate with the RPT flag set for Device ID {0}. Looking for the filename {1} at locations {2}.", deviceIdStr, filename, string.Join(",", pathPossibilities)));
                }
            }
        }

        private void waitForMiTestMode(Channel channel, short expectedValue, int timeout, string errMsg)
        {
            VariableSymbol osMiTestModeSymbol = this.Blackboard.Firmware.Variables[OsMiTestModeSymbolName];
            
            // Uses wall-clock time from DateTime.Now; the elapsed check runs before each read, so
            // at least one read always happens, even with a timeout of 0.
            DateTime beginDate = DateTime.Now;
            do
            {
                if ((DateTime.Now - beginDate).TotalMilliseconds > timeout)
                {
                    throw new TimeoutException(errMsg);
                }

                // Reads back to back, with no pause, until the symbol equals the expected value
                // cast to short.
                osMiTestModeSymbol.Read(channel);

            } while ((short)osMiTestModeSymbol.Value != expectedValue);
        }
    }
}
