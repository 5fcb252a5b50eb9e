using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Bunit;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.PatientManager.Models;
using DRANOZA.Web.PatientManager.Views.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.JSInterop.Infrastructure;
using Xunit;
using static DRANOZA.Tests.ConnectionManagerTests;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The web pages' JS modules in a browser: a case of tests/browser's scripts, run by node over jsdom
    /// with Bootstrap's bundle (its packages installed by npm ci at the first run).
    /// </summary>
    public class WebScriptsTests
    {
        /// <summary>The checkout's root folder, which holds the solution.</summary>
        internal static readonly Lazy<string> Root = new(() =>
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "CyveZo.sln")))
            {
                root = root.Parent;
            }
            return root.FullName;
        });

        private static readonly Lazy<string> Folder = new(() =>
        {
            var folder = Path.Combine(Root.Value, "tests", "browser");
            if (File.GetLastWriteTimeUtc(Path.Combine(folder, "package-lock.json")) > File.GetLastWriteTimeUtc(Path.Combine(folder, "node_modules", ".package-lock.json")))
            {
                Run(folder, "npm", "ci --no-audit --no-fund", "");
            }
            return folder;
        });

        private static string Run(string folder, string program, string arguments, string input)
        {
            using var process = Process.Start(new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, error);
            return output.Result;
        }

        /// <summary>
        /// Runs node script.mjs case with the input on its standard input; answers what it prints.
        /// </summary>
        public static string Browser(string script, string @case, string input = "") => Run(Folder.Value, "node", $"{script} {@case}", input);

        /// <summary>
        /// The circuit's side of JS interop: the arguments as Blazor serializes them for the browser, the
        /// browser's calls to .NET objects dispatched as Blazor dispatches them.
        /// </summary>
        private class Circuit : JSRuntime
        {
            public string Args;

            protected override void BeginInvokeJS(long taskId, string identifier, string argsJson, JSCallResultType resultType, long targetInstanceId)
                => Args = argsJson;

            protected override void EndInvokeDotNet(DotNetInvocationInfo invocationInfo, in DotNetInvocationResult invocationResult)
            {
            }
        }

        [Fact]
        public void DialogsAndTooltipsUseBootstrapOnTheirElement()
        {
            Browser("components.mjs", "bootstrap");
        }

        [Fact]
        public async Task TheAudiogramPagesChartShowsThePatientsMaskedPointAndAClickPlotsAMaskedPointIntoTheirAudiogram()
        {
            using var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddLogging().AddLocalization();
            context.Services.AddSingleton(Answering<IPatientManager>.With((method, args) => null));
            // As 074 loads a patient whose database holds only an air conduction curve, a masked point.
            var audiograms = new Audiograms();
            foreach (var side in new[] { EarSide.Left, EarSide.Right })
            {
                audiograms.Add(side, new Audiogram(side) { AirConduction = new AudiogramCurve(AudiogramCurveType.AirConduction) { CurvePoints = { new AudiogramPoint(500, 30, true, false) } } });
            }
            var page = context.Render<PatientAudiogram>(p => p.AddCascadingValue(new PatientContext { Audiograms = audiograms }));
            // The left ear's chart, as the page hands it to components.js.
            var circuit = new Circuit();
            _ = circuit.InvokeVoidAsync("makeAudiogramChart", context.JSInterop.Invocations["makeAudiogramChart"].First().Arguments.ToArray());

            var chartUpdated = Browser("components.mjs", "chart", $"{{\"body\":{JsonSerializer.Serialize(page.Markup)},\"args\":{circuit.Args}}}");

            // The page is the one .NET object the circuit tracks (id 1).
            await page.InvokeAsync(() => DotNetDispatcher.Invoke(circuit, new DotNetInvocationInfo(null, "ChartUpdated", 1, null), chartUpdated));
            var point = (AudiogramPoint)audiograms[EarSide.Left].AirConduction.CurvePoints.Single(p => p.Frequency == 2000);
            Assert.Equal((50, true, false), (point.Intensity, point.IsMasked, point.IsNoResponse));

            // Copied to the right ear, which gets a new audiogram holding the left ear's points, masked as they were.
            page.Find("[id$=copy-left]").Click();
            Assert.Equal(new short[] { 500, 2000 }, audiograms[EarSide.Right].AirConduction.AllFrequencies);
            Assert.All(audiograms[EarSide.Right].AirConduction.CurvePoints, p => Assert.True(((AudiogramPoint)p).IsMasked));
        }

        [Fact]
        public async Task AnAccordionItemOpenedAndClosedInTheBrowserRaisesItsEventsInOrder()
        {
            using var context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            var raised = new List<string>();
            var item = context.Render<AccordionItem>(p => p.Add(a => a.Id, "families").Add(a => a.ParentId, "parent")
                .Add(a => a.OnExpanding, () => raised.Add("expanding")).Add(a => a.OnExpanded, () => raised.Add("expanded"))
                .Add(a => a.OnCollapsing, () => raised.Add("collapsing")).Add(a => a.OnCollapsed, () => raised.Add("collapsed")));
            var circuit = new Circuit();
            _ = circuit.InvokeVoidAsync("setupEventListeners", context.JSInterop.Invocations["setupEventListeners"].Single().Arguments.ToArray());

            var methods = JsonSerializer.Deserialize<string[]>(Browser("accordion.mjs", "toggle", $"{{\"body\":{JsonSerializer.Serialize(item.Markup)},\"args\":{circuit.Args}}}"));

            foreach (var method in methods)
            {
                await item.InvokeAsync(() => DotNetDispatcher.Invoke(circuit, new DotNetInvocationInfo(null, method, 1, null), "[]"));
            }
            Assert.Equal(new[] { "expanding", "expanded", "collapsing", "collapsed" }, raised);
        }
    }
}
