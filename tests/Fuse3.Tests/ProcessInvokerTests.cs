using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Fuse3.StandAlone;
using CyveZo.Fuse3.StandAlone.Helper;
using DRANOZA.Web.Interfaces;
using Xunit;

namespace Fuse3.Tests
{
    public class ProcessInvokerTests
    {
        [Fact]
        public async Task ChoosingAPatient_StartsTheFittingProgramWithItsLaunchArguments()
        {
            // The fitting program beside the stand-alone program: here a script that writes the
            // command line it is given.
            var name = "FittingProgram" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var program = Path.Combine(Path.GetDirectoryName(typeof(ProcessInvoker).Assembly.Location), name + ".exe");
            var written = program + ".args";
            File.WriteAllText(program, $"#!/bin/sh\nprintf '%s' \"$*\" > '{written}'\n");
            File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            try
            {
                var config = PreferencesConfig.Create(new Dictionary<string, string>
                {
                    ["ProcessName"] = name,
                    ["PreviousProcessName"] = "Previous" + name,
                    ["PreviousSWDataFilesPath"] = "/opt/previous/data/files.xml",
                });
                // As the web patient pages call the invoker App registers for them.
                var invoker = new WebJALLERIXProcessInvoker(new ProcessInvoker(config), null);
                var guid = Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e");
                var sessionDate = new DateTime(2026, 12, 1, 9, 30, 0);
                await invoker.StartJALLERIXProcess(new LaunchInfo(42, sessionDate, guid, 7, IsLaunchPad: true));

                for (var i = 0; i < 100 && !File.Exists(written); i++) Thread.Sleep(50);
                Assert.Equal($"-PatientID=42Guid={guid}salaunchpadnoSplashsessiondateticks={sessionDate.Ticks}SessionID=7", File.ReadAllText(written));
                Assert.Equal(42, invoker.CurrentLaunchInfo.PatientId);

                // The fitting program's launch state reads the patient, host and session from it.
                var pattern = (string)typeof(CyveZo.Fuse2.EllaTor.States.LaunchState).GetField("TransParentArgumentPattern", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var match = Regex.Match(File.ReadAllText(written), pattern, RegexOptions.IgnoreCase);
                Assert.Equal(("42", guid.ToString(), "sa", "7"), (match.Groups["Id"].Value, match.Groups["guid"].Value, match.Groups["host"].Value, match.Groups["SessionID"].Value));
            }
            finally
            {
                File.Delete(program);
                File.Delete(written);
            }
        }
    }
}
