/*
 * Runs a command-line tool that reboots a single hearing instrument, chosen by serial number, side
 * and communication device type. Main parses and validates the switches, prints the device types
 * Channel.AvailableDevices reports, runs the start-up phases that load configuration, and then
 * hands the chosen values to DoReboot.Run when -R is present. Run creates the communication
 * device, detects the serial, builds a fitting session and instrument, connects, and boots through
 * BootDevice. BootDevice reaches the hardware through the lazily created per-side channels, which
 * share _CommunicationDevice and one lock. Each outcome becomes the process exit code from
 * ReturnCode.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using CyveZo.Fuse2.Config;

using CyveZo.Fuse3.Configuration.Interfaces;


using CyveZo.Ratatosk;

using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Product;

using CyveZo.XPlatform.Common;


using StringVersion = CyveZo.XPlatform.Common.StringVersion;
using System.IO;
using CyveZo.Fuse2.JALLERIX;

namespace CalroVo
{
    class Program
    {
        /// <summary>
        /// Guards creation and disposal of both side channels, so ClearChannels cannot run while a
        /// getter is creating or returning a channel.
        /// </summary>
        static object _NoahlinkLockObject = new object();
        /// <summary>
        /// CommunicationDevice_NetworkNodeDiscoveredHandler compares this serial with each
        /// discovered fitting node's serial and prints a "Found" line on a match.
        /// </summary>
        private static string _Serial_to_find = "1600807777";
        /// <summary>
        /// The device type strings that Channel.AvailableDevices is indexed by. The plain "Hipro"
        /// entry and the "Hipro:0" entry are shown as the serial and the USB variant by
        /// TranslateSupportedDeviceType.
        /// </summary>
        public static class CommunicationDeviceTypeStrings
        {
            public const string Hipro = "Hipro";
            public const string HiproUSB = "Hipro:0";
            public const string NoahLink = "NoahLink";
            public const string SpeedLink = "SpeedLink:0";
            public const string FittingDongle = "FittingDongle:0";
            public const string WebLink = "WebLink:0";
        }
        public enum CommunicationDeviceTypes : Int32
        {
            NotSet = -1,
            Hipro = 0,
            NoahLink = 1,
            SpeedLink = 2,
            FittingDongle = 4,
            WebLink = 8
        }
        /// <summary>
        /// Set by DoReboot.Run from the device type chosen on the command line. GetChannel returns
        /// null while it is unset, and both channels are created against whatever device it holds
        /// at first access.
        /// </summary>
        private static CommunicationDevice _CommunicationDevice;
        /// <summary>
        /// Assigned in Main before DoReboot.Run calls GetProductCdiDriver on it, so Run must not be
        /// reached by any other path.
        /// </summary>
        private static IConfigMan _ConfigMan;
        /// <summary>
        /// Disposed in Run's finally through a null-conditional call, so a null value there is
        /// skipped.
        /// </summary>
        private static AssemblyResolver _AssemblyResolver;


        private static Channel _LeftChannel;
        /// <summary>
        /// Creates the left channel on first access from the current _CommunicationDevice and
        /// returns the same instance until ClearChannels nulls it.
        /// </summary>
        private static Channel LeftChannel
        {
            get
            {
                lock (_NoahlinkLockObject)
                {
                    if (_LeftChannel == null)
                    {
                        _LeftChannel = Channel.CreateChannel(_CommunicationDevice, Side.Left);
                    }
                    return _LeftChannel;
                }
            }
        }
        

        private static Channel _RightChannel;
        /// <summary>
        /// Right-side counterpart of LeftChannel, built with the same lock and the same lazy
        /// creation.
        /// </summary>
        private static Channel RightChannel
        {
            get
            {
                lock (_NoahlinkLockObject)
                {
                    if (_RightChannel == null)
                    {
                        _RightChannel = Channel.CreateChannel(_CommunicationDevice, Side.Right);
                    }
                    return _RightChannel;
                }
            }
        }

        /// <summary>
        /// Disposes and nulls both channels under the shared lock, so the next getter call creates
        /// a fresh channel for the device that is current at that time.
        /// </summary>
        private static void ClearChannels()
        {
            lock (_NoahlinkLockObject)
            {
                _LeftChannel?.Dispose();
                _LeftChannel = null;

                _RightChannel?.Dispose();
                _RightChannel = null;
            }
        }

        /// <summary>
        /// These values become the process exit code. A reboot that returns false exits with
        /// GENERAL_ERROR.
        /// </summary>
        private enum ReturnCode
        {
            OK = 0,
            GENERAL_ERROR = 1000,
            Invalid_Commandline = 1001,
            CommDevice_CreateFail = 1002,
            Nothing_Detected = 1003
        }
        /// <summary>
        /// Switch names are compared in upper case because ParseCommandLine upper-cases them, so
        /// "-n", "/N" and "\n" all become the key "N".
        /// </summary>
        private static class CommandLineArgs
        {
            public const string Reboot = "R";
            public const string SerialNumber = "N";
            public const string CommunicationDevice = "C";
            public const string Side = "S";
            public const string Debugging = "D";
        }


        /// <summary>
        /// Runs the steps in this order: validate, list devices, load configuration, map the switch
        /// values, and reboot only when -R was given. Any exception that escapes them sets
        /// GENERAL_ERROR.
        /// </summary>
        static void Main( string[] args )
        {

            Environment.ExitCode = (int)ReturnCode.OK;

            try
            {
                // Makes the executable's folder the working directory, so relative file paths used
                // later resolve there rather than against the caller's directory.
                var localExecutionAssemblyLocation = new Uri(Assembly.GetEntryAssembly().Location);
                Environment.CurrentDirectory = Path.GetDirectoryName(localExecutionAssemblyLocation.LocalPath);

                var commandLine = ParseCommandLine(args);
                // On an invalid command line, prints usage and exits with Invalid_Commandline
                // (1001) before any device or configuration work starts.
                if (!CommandLineIsValid(commandLine))
                {
                    System.Console.WriteLine();
                    System.Console.WriteLine("==============================================================================================");
                    System.Console.WriteLine("Command line Usage: ");
                    System.Console.WriteLine("    CalroVo [-R] [-N] xxxxxxxxxx [-S] Left | Right [-C] Speedlink | Airlink");
                    System.Console.WriteLine("        -R: Request Reboot operation");
                    System.Console.WriteLine("             -N: Serial Number of device to perform operation on");
                    System.Console.WriteLine("             -S: Side to perform operation on. Choices are Left or Right");
                    System.Console.WriteLine("             -C: Communication Device Type to use. Choices are Speedlink, HiPro, Airlink");
                    System.Console.WriteLine("==============================================================================================");

                    Environment.ExitCode = (int)ReturnCode.Invalid_Commandline;
                    return;
                }

                // Takes the values of AvailableDevices and converts each to a string for display
                // only. The device actually used is looked up by key later in Run.
                var supportDevices = Channel.AvailableDevices.Values.ToList();


                System.Console.WriteLine("Supported communication devices available on this machine: ");




                // Maps device type strings to display names. Strings not listed here are printed
                // unchanged.
                static string TranslateSupportedDeviceType(string communicationDeviceType)
                {
                    if (communicationDeviceType == CommunicationDeviceTypeStrings.SpeedLink) return "Speedlink";
                    if (communicationDeviceType == CommunicationDeviceTypeStrings.FittingDongle) return "Airlink2";
                    if (communicationDeviceType == CommunicationDeviceTypeStrings.Hipro) return "HiPro - Serial";
                    if (communicationDeviceType == CommunicationDeviceTypeStrings.HiproUSB) return "HiPro - USB";
                    if (communicationDeviceType == CommunicationDeviceTypeStrings.NoahLink) return "Legacy Noahlink";
                    return communicationDeviceType;
                }

                foreach (var communicationDeviceId in supportDevices)
                {
                    string communicationDeviceId_string = communicationDeviceId.ToString();

                    var translated = TranslateSupportedDeviceType(communicationDeviceId_string);

                    System.Console.WriteLine(translated);
                }

                _ConfigMan = ConfigMan.Instance;
                // The registered start-up actions (InitializeConfigMan among them) run here, as the
                // main program runs them, so the product list is loaded before DoReboot reads it.
                CyveZo.Fuse3.Shared.Common.JALLERIXBackgroundService.ExecutePhase1().Wait();
                CyveZo.Fuse3.Shared.Common.JALLERIXBackgroundService.ExecutePendingPhases().Wait();
                // get command line seial number
                var serial = commandLine[CommandLineArgs.SerialNumber];
                // Each indexer lookup below needs its key present; a missing key throws
                // KeyNotFoundException, and the outer catch turns that into GENERAL_ERROR. The
                // device type defaults to SpeedLink, so "-C speedlink" keeps "SpeedLink:0", while
                // "-C airlink" upper-cases to "AIRLINK" and selects "FittingDongle:0".
                string commDevice = CommunicationDeviceTypeStrings.SpeedLink;
                var communicationDeviceType = commandLine[CommandLineArgs.CommunicationDevice];
                if (communicationDeviceType.ToUpper() == "HIPRO")
                {
                    commDevice = CommunicationDeviceTypeStrings.HiproUSB;
                }
                if (communicationDeviceType.ToUpper() == "AIRLINK")
                {
                    commDevice = CommunicationDeviceTypeStrings.FittingDongle;
                }
                // Any side other than "right" in any letter case leaves Left. CommandLineIsValid
                // has already limited the value to Left or Right.
                var side = EarSide.Left;
                string sSide = commandLine[CommandLineArgs.Side];
                if (sSide.ToUpper() == "RIGHT")
                {
                    side = EarSide.Right;
                }

                // Only the reboot switch leads to device work. Without it, Main ends after
                // configuration has loaded and leaves the exit code at OK.
                if (commandLine.ContainsKey(CommandLineArgs.Reboot))
                {
                    new DoReboot().Run(serial, side, commDevice);
                }

            }
            catch (Exception exp)
            {
                // Any failure escaping the steps above gives exit code 1000 and prints only the
                // exception message.
                Environment.ExitCode = (int)ReturnCode.GENERAL_ERROR;
                System.Console.WriteLine("General Failure: " + exp.Message);
            }

        }

        /// <summary>
        /// Builds a map from upper-cased switch name to value. For example, "-R -N 123 -S Left -C
        /// Speedlink" gives R="", N="123", S="Left", C="Speedlink". A null argument array gives an
        /// empty map.
        /// </summary>
        private static Dictionary<string, string> ParseCommandLine( string[] args )
        {
            var commandLine = new Dictionary<string, string>();

            if (args is null)
            {
                return commandLine;
            }
            for (var i = 0; i < args.Length; i++)
            {
                var command = args[i];
                // Only arguments starting with "/", "-" or "\" are read as switches; other tokens
                // are passed over by the loop.
                if (command.StartsWith("/") || command.StartsWith("-") || command.StartsWith("\\"))
                {
                    var name = command.Substring(1).ToUpper();
                    // When a switch repeats, the first occurrence is kept. The repeat's value
                    // token is not consumed here and is passed over unless it looks like a switch
                    // itself.
                    if (commandLine.ContainsKey(name))
                    {
                        continue;
                    }

                    var value = string.Empty;
                    if (name == CommandLineArgs.Reboot || name == CommandLineArgs.Debugging)
                    {
                        //  matches what switches we have so fare - getting the value os not needed b/c the presence of the are the switch itself
                    }
                    else if (name == CommandLineArgs.CommunicationDevice ||
                             name == CommandLineArgs.SerialNumber ||
                             name == CommandLineArgs.Side)
                    {
                        // Value switches consume the next argument whatever it looks like. At the
                        // end of the array the value stays an empty string.
                        i++;
                        if (i < args.Length)
                        {
                            value = args[i];
                        }
                    }
                    else
                    {
                        // Unknown switches are dropped and not added to the map.
                        continue;
                    }

                    commandLine.Add(name, value);
                }
            }

            return commandLine;
        }

        /// <summary>
        /// Reboot needs N, S and C together; D alone passes without the checks below; any other
        /// combination is rejected. The checks below then require a numeric serial, a side of Left
        /// or Right, and a device of Airlink, Speedlink or HiPro, all matched without regard to
        /// case.
        /// </summary>
        private static bool CommandLineIsValid( Dictionary<string, string> commandLine )
        {
            if (commandLine.ContainsKey(CommandLineArgs.Reboot))
            {
                if ((!(commandLine.ContainsKey(CommandLineArgs.SerialNumber)))
                ||  (!(commandLine.ContainsKey(CommandLineArgs.Side))) 
                || (!(commandLine.ContainsKey(CommandLineArgs.CommunicationDevice))))
                {
                    Console.WriteLine("Invalid command line. All 4 switches needed for a reboot command");
                    return false;
                }
            }
            else if (commandLine.ContainsKey(CommandLineArgs.Debugging))
            {
                Console.WriteLine("Running in VS Debugger.");
                return true;
            }
            else
            {
                Console.WriteLine("Unsupported command line.");
                return false;
            }


            // validate serial number
            var serial = commandLine[CommandLineArgs.SerialNumber];
            // Accepts anything long.TryParse accepts. For example, "0012345" passes and "12A45" is
            // rejected with the message below.
            var isANumber = long.TryParse(serial, out long parsedVal);
            if (isANumber == false)
            {
                Console.WriteLine(string.Format("The serial number '{0}' is not numeric! Devices from the factory come like this! Reburn your device with unique NUMERIC serial number or make sure command line is correct.", serial));
                return false;
            }

            var sSide = commandLine[CommandLineArgs.Side];
            if ((sSide.ToUpper() != "RIGHT") && (sSide.ToUpper() != "LEFT"))
            {
                Console.WriteLine("Invalid Side command line. Options are Right or Left");
                return false;
            }

            var communicationDeviceType = commandLine[CommandLineArgs.CommunicationDevice];
            if ((communicationDeviceType.ToUpper() != "AIRLINK") && (communicationDeviceType.ToUpper() != "SPEEDLINK") && (communicationDeviceType.ToUpper() != "HIPRO"))
            {
                Console.WriteLine("Invalid Communication Device command line. Option are Airlink or Speedlink or HiPro");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Prints a marker for every discovery, an extra line when the node's serial equals
        /// _Serial_to_find, and then the node details.
        /// </summary>
        static void CommunicationDevice_NetworkNodeDiscoveredHandler(object sender, NetworkNodeDiscoveredEventArgs e)
        {
            Progress("DiscoveredHandler");


            // The null-conditional access makes a discovery with no fitting node compare as null,
            // so it never matches.
            if ( e.FittingNetworkNode?.SerialNumber == _Serial_to_find )
            {
                Progress("Found " + _Serial_to_find);
            }

            DiscoveryPrint(e);
        }

        /// <summary>
        /// Prints a framed "_" line for each progress event, unlike ProgressReporter, which prints
        /// only a dot.
        /// </summary>
        private static void FittingSession_OnProgressChanged(object sender, OperationProgressEventArgs e)
        {
            Progress("_");
        }



        /// <summary>
        /// Prints the serial and the side. A missing node prints an empty line instead of throwing.
        /// </summary>
        private static void DiscoveryPrint(NetworkNodeDiscoveredEventArgs e)
        {
            System.Console.WriteLine(e.NetworkNode?.SerialNumber?.ToString());    // Network Node and Fitting Node both have Serial Number
            System.Console.WriteLine(e.FittingNetworkNode?.Side.ToString());      // only the Fitting Network Node has the Side
        }


        /// <summary>
        /// Writes a dot with no newline for each progress event, so dots build up on one line while
        /// Detect and Connect run.
        /// </summary>
        static private void ProgressReporter(object sender, OperationProgressEventArgs eventArgs)
        {
            System.Console.Write(".");
        }

        /// <summary>
        /// Frames the message between dot lines so it stands out among ProgressReporter's dots.
        /// </summary>
        static private void Progress(string msg)
        {
            System.Console.WriteLine(".");
            System.Console.WriteLine(msg);
            System.Console.WriteLine(".");
        }



        /// <summary>
        /// Returns null when no device has been created or the side is not a single ear. Otherwise
        /// it returns the cached channel for that side.
        /// </summary>
        internal static Channel GetChannel(EarSide side)
        {
            if (_CommunicationDevice == null || !EarSideExtentions.IsMonaural(side)) { return null; }

            return side == EarSide.Left ? LeftChannel : RightChannel;
        }


        /// <summary>
        /// Reports success only for a single-ear side, and only when neither getting the channel
        /// nor Boot throws. Failures print the inner exception's message when there is one.
        /// </summary>
        private static bool BootDevice(EarSide side, BootType bootType)
        {
            var success = false;
            if (EarSideExtentions.IsMonaural(side))
            {
                System.Console.WriteLine("Boot " + side.ToString() + " started. Boot type=" + bootType.ToString());
                try
                {
                    var channel = GetChannel(side);
                    channel?.Boot(bootType);
                    success = true;
                }
                catch (Exception exp)
                {
                    System.Console.WriteLine("Boot " + side.ToString() + " failed: " + (exp.InnerException?.Message ?? exp.Message));
                }
                finally
                {

                    System.Console.WriteLine("Boot " + side.ToString() + " endeded");
                }
            }
            return success;
        }

        /// <summary>
        /// Performs one reboot run. All device state it touches is static on Program and is cleared
        /// in Run's finally.
        /// </summary>
        internal class DoReboot
        {
            /// <summary>
            /// Kept in a field so the finally block can disconnect the session even when a later
            /// step throws.
            /// </summary>
            private FittingSession _Session;

            public void Run(string serial, EarSide side, string communicationDeviceType)
            {
                try
                {
                    // The indexer throws KeyNotFoundException when the device type is not present
                    // on this machine. This is caught below and sets the exit code to GENERAL_ERROR.
                    _CommunicationDevice = CommunicationDevice.CreateDevice(Channel.AvailableDevices[communicationDeviceType]);
                    // A null device stops the run with CommDevice_CreateFail (1002). The finally
                    // block still runs, with _Session still null.
                    if (_CommunicationDevice == null)
                    {
                        System.Environment.ExitCode = (int)Program.ReturnCode.CommDevice_CreateFail; // "Failed to create communication device.");
                        return;
                    }

                    System.Console.WriteLine("Creating Fitting Session.....");
                    FittingSession fittingSession = new FittingSession()
                    {
                        CommunicationDevice = _CommunicationDevice
                    };
                    _Session = fittingSession;

                    // The bag holds just the requested serial, so detection stops after the first
                    // match.
                    var lookInDevices = new ConcurrentBag<string>() { serial };

                    fittingSession.OnProgressChanged += Program.ProgressReporter;


                    System.Console.WriteLine("Detecting.....");

                    var listOfNetworkNodes = DetectLookForSerials(fittingSession, lookInDevices);

                    foreach (var item in listOfNetworkNodes)
                    {
                        DumpNodeInformation(item);
                    }


                    // An empty result sets Nothing_Detected (1003). No session node has been set
                    // at this point.
                    if (!listOfNetworkNodes.Any())
                    {
                        System.Console.WriteLine("Nothing Found.....");
                        Environment.ExitCode = (int)ReturnCode.Nothing_Detected;
                        return;
                    }


                    System.Console.WriteLine("Setting Node in session.....");
                    {
                        // With one serial searched, at most one node is reported, so First takes
                        // that node.
                        var networkNode = listOfNetworkNodes.First();


                        if (side != EarSide.Left)
                        {
                            fittingSession.RightNode = networkNode;
                        }
                        else
                        {
                            fittingSession.LeftNode = networkNode;
                        }

                        // Only the Name part of the device name is used to find the product.
                        var SV = new StringVersion(networkNode.DeviceName);

                        System.Console.WriteLine("Getting CDI Driver.....");
                        // Version 0 is passed to the CDI driver lookup in every case.
                        int deviceVersion = 0;

                        var productName = SV.Name;

                        var mask = _ConfigMan.GetProductCdiDriver(productName, deviceVersion);
                        
                        System.Console.WriteLine(mask);
                        System.Console.WriteLine("Creating Hewaring Instrument.....");

                        // The instrument is created from the string form of the mask returned by
                        // GetProductCdiDriver.
                        HearingInstrument hearingInstrument = HearingInstrument.CreateHearingInstrument(mask.ToString());

                        System.Console.WriteLine("Setting HI in session.....");
                        if (side != EarSide.Left)
                        {
                            _Session.RightInstrument = hearingInstrument;
                        }
                        else
                        {
                            _Session.LeftInstrument = hearingInstrument;
                        }

                        System.Console.WriteLine("Connecting.....");
                        fittingSession.Connect(false, 0, null, true, true);
                        // Ends the line of progress dots before the next message.
                        System.Console.WriteLine("");
                        System.Console.WriteLine("Connected.....");


                        // Boots into the running DSP state through the side's channel. A false
                        // result sets GENERAL_ERROR while the run otherwise finishes normally.
                        if (Program.BootDevice(side, BootType.DspRunning))
                        {
                            System.Console.WriteLine("Device was rebooted Successfully");
                        }
                        else
                        {
                            System.Console.WriteLine("Device reboot operation failed");
                            Environment.ExitCode = (int)ReturnCode.GENERAL_ERROR;
                        }
                    }
                    return;




                }
                catch (Exception exp)
                {
                    Environment.ExitCode = (int)ReturnCode.GENERAL_ERROR;
                    System.Console.WriteLine(exp.Message);
                }
                finally
                {

                    // Disconnects only the requested side. If the session was never created, the
                    // null-conditional calls skip this step.
                    if (side == EarSide.Left)
                        _Session?.Disconnect(CyveZo.Ratatosk.Side.Left, true);
                    else
                        _Session?.Disconnect(CyveZo.Ratatosk.Side.Right, true);

                    // Disposes the channels created for this run's device, so a later GetChannel
                    // cannot return a channel bound to it.
                    Program.ClearChannels();
                    _AssemblyResolver?.Dispose();
                    // Detaches ProgressReporter from the session created in this run.
                    if (_Session != null) { _Session.OnProgressChanged -= ProgressReporter;}
                }
            }



            /// <summary>
            /// Subscribes a discovery handler, runs Detect, and returns the fitting nodes whose
            /// serials were requested. The handler is removed in finally even if Detect throws.
            /// </summary>
            private IEnumerable<FittingNetworkNode> DetectLookForSerials(FittingSession session, IEnumerable<string> serials)
            {
                var lookForSerials = new ConcurrentBag<string>(serials);
                var reportedNodes = new ConcurrentBag<FittingNetworkNode>();
                EventHandler<NetworkNodeDiscoveredEventArgs> discoveredHandler =
                    (sender, e) =>
                    {
                        System.Console.WriteLine("Discovered: " + e?.FittingNetworkNode?.SerialNumber);

                        // TryTake removes an arbitrary item from the bag. With the single serial
                        // Run supplies, that item is the matched serial, so the bag becomes empty.
                        if (lookForSerials.Contains(e.FittingNetworkNode.SerialNumber))
                        {
                            string junk;
                            System.Console.WriteLine("Match found: " + e.FittingNetworkNode.SerialNumber);
                            lookForSerials.TryTake(out junk); // remove it from list to search
                            reportedNodes.Add(e.FittingNetworkNode); // list to return
                        }
                        // Once every requested serial has been found, detection is cancelled
                        // instead of waiting for Detect to finish on its own.
                        if (!lookForSerials.Any())
                        {
                            System.Console.WriteLine("No more serials to look for. Cancelling Detection....");
                            session.CancbrilaNixt();
                        }
                    };
                try
                {
                    session.CommunicationDevice.NetworkNodeDiscoveredHandler += discoveredHandler;

                    System.Console.WriteLine("Detecting....");
                    session.Detect();
                }
                finally
                {
                    session.CommunicationDevice.NetworkNodeDiscoveredHandler -= discoveredHandler;
                }

                return reportedNodes;
            }


            /// <summary>
            /// Prints one line per detected node with serial, authentication ability, side and
            /// signal strength.
            /// </summary>
            private void DumpNodeInformation(FittingNetworkNode node)
            {
                var info = $"Node: SerialNumber={node.SerialNumber}, CanAuthenticate={node.CanAuthenticate}, Side={node.Side}, SignalStrength={node.SignalStrength}";
                System.Console.WriteLine(info);
            }
        }

    }





}
