/*
 * Picks the first workflow state from the command-line launch argument. Activation reads the
 * "LaunchArg" context parameter and keeps it along with a lowercased copy that the conditions
 * test. It then hands over to the base class's active transition. The seven transitions are
 * numbered in listed order, and each pairs a condition method with a target state. Some conditions
 * have side effects: the transparent and Noah checks add entries such as "StartFromLaunchPad" to
 * the shared context parameters while they are evaluated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States;
using System.Threading.Tasks;

/// <summary>
///     This is the first state workflow starts and it evaluates for the condition to initialize the applications
/// </summary>
public class LaunchState : SystemState
{
    /// <summary>
    /// Matches "-" or "/", then "PatientId=" and digits, then optional segments. The host segment
    /// needs a literal "Guid=" before "noah" or "sa". For "/patientid=7:guid=salaunchpad" the guid
    /// part cannot fit, so Id is 7, host is "sa" and page is "launchpad".
    /// </summary>
    private const string TransParentArgumentPattern =
        @"(-|/)PatientId=(?<Id>\d+):?(Guid=(?<guid>[{(]?[\d\w]{8}[-]?([\d\w]{4}[-]?){3}[\d\w]{12}[)}]?)?(?<host>noah|sa)(?<page>launchpad)?(rsrId=(?<RsrId>[\d\w]+))?)*(noSplash)*(IDebug)*(sessiondateticks=(?<sessiondateticks>[\d]+))?(sessionid=(?<SessionID>\d+))?(peerId=(?<PeerId>[\w-]+))?";

    private string _LaunchArgument;
    /// <summary>
    /// Lowercased copy of the argument. Conditions compare it against lowercase literals, and the
    /// developer shortcut below may replace it without touching the original.
    /// </summary>
    private string _LaunchArgumentLower;

    /// <summary>
    ///     This is the first state workflow starts and it evaluates for the condition to initialize the applications
    /// </summary>
    public LaunchState(ISystemContext context, ICyveZoLogger logger)
        : base(context, logger)
    {
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        var id = 0;
        var transitions = new SortedSet<Transition>
        {
            new Transition(id++)
            {
                Condition = IsLaunchPad,
                State = typeof(LaunchPadState),
                TrailLog = "Launch Transparent"
            },
            new Transition(id++)
            {
                Condition = IsTransparentLaunch,
                State = typeof(TransparentLaunchState),
                TrailLog = "Launch Transparent"
            },
            new Transition(id++)
            {
                Condition = IsLaunchFromNoah,
                State = typeof(NoahState),
                TrailLog = "Launch From Noah"
            },
            new Transition(id++)
            {
                Condition = ShouldLaunchTheming,
                State = typeof(ThemingState),
                TrailLog = "Launch in Theming Mode"
            },
            new Transition(id++)
            {
                Condition = ShouldLaunchSandBox,
                State = typeof(SandBoxState),
                TrailLog = "Launch SandBox"
            },
            new Transition(id++)
            {
                Condition = IsPlayGroundRequested,
                State = typeof(PlayGroundState),
                TrailLog = "Launch PlayGround"
            },
            new Transition(id++)
            {
                Condition = IsWebUpdateLaunch,
                State = typeof(WebUpdateState),
                TrailLog = "Launched for WebUpdate"
            }
        };

        return transitions;
    }

    protected override Task HandleStateActivation()
    {
        _LaunchArgument = Context.Parameters["LaunchArg"].GetValueAs<string>();
        _LaunchArgumentLower = _LaunchArgument.ToLower();

        Logger.Log($"Workflow:: Launch JALLERIX with argument: {_LaunchArgumentLower}", Category.Info);

        return PerformCurrentActiveTransition();
    }

    /// <summary>
    /// When the lowered argument is exactly "nosplash", swaps it for the text stored in the common
    /// application data folder. If the read fails for any reason, it logs setup guidance and leaves
    /// the argument as it was.
    /// </summary>
    private async Task CheckAndSetDeveloperStandAloneArgs()
    {
        if (_LaunchArgumentLower == "nosplash")
        {
            try
            {
                var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var nospalshArgument = await File.ReadAllTextAsync(Path.Combine(programData, "currentsapatient.txt"));
                _LaunchArgumentLower = nospalshArgument;
            }
            catch (Exception)
            {
                Logger.Log(
                    "DEAR DEVELOPER, PLEASE START CYVEZO.FUSE3.STANDALONE, CREATE A PATIENT, AND CHECK THE BOX IN THE PATIENT LIST AND TRY AGAIN",
                    Category.Info);
            }
        }
    }

    private bool IsLaunchPad()
    {
        // True for an empty argument or for an argument that is exactly "nosplash".
        return string.IsNullOrEmpty(_LaunchArgument) || _LaunchArgumentLower?.Equals("nosplash") == true;
    }

    private bool IsWebUpdateLaunch()
    {
        // Substring test, so "-w" or "/w" anywhere counts, for example "-web" or "/w=1".
        return ((_LaunchArgumentLower.Contains('-' + "w"))) || (_LaunchArgumentLower.Contains('/' + "w"));
    }

    private bool ShouldLaunchTheming()
    {
        // Whole-argument comparison: "-theme" matches, but "-theme x" does not.
        return _LaunchArgumentLower.Equals("-theme", StringComparison.OrdinalIgnoreCase) || _LaunchArgumentLower.Equals("/theme", StringComparison.OrdinalIgnoreCase);
    }

    private bool ShouldLaunchSandBox()
    {
        return _LaunchArgumentLower.Equals("-box", StringComparison.OrdinalIgnoreCase) || _LaunchArgumentLower.Equals("/box", StringComparison.OrdinalIgnoreCase);
    }

    private bool IsPlayGroundRequested()
    {
        return _LaunchArgumentLower.Equals("-play", StringComparison.OrdinalIgnoreCase) ||
               _LaunchArgumentLower.Equals("/play", StringComparison.OrdinalIgnoreCase);
    }

    private bool IsLaunchFromNoah()
    {
        var argumentToCheck = new[] { "-noah", "/noah", "-t", "/t" };
        // Substring test, so "-theme" also hits through "-t". The return value then excludes
        // theming, although the landing-screen flag has already been added.
        var isNoahLaunch = argumentToCheck.Any(x => _LaunchArgumentLower.Contains(x));
        if (isNoahLaunch) HandleLandingScreenArguments();
        return isNoahLaunch && !ShouldLaunchTheming();
    }

    private void HandleLandingScreenArguments()
    {
        // Stays true unless the argument contains "apiaction": for "-noah" it is true, and for
        // "-noah apiaction=x" it is false.
        var startFromLaunchPad = !_LaunchArgumentLower.Contains("apiaction");

        Context.Parameters.Add("StartFromLaunchPad", startFromLaunchPad);
    }

    private bool IsTransparentLaunch()
    {
        var rx = new Regex(TransParentArgumentPattern, RegexOptions.IgnoreCase);
        // Match searches anywhere in the argument, not only at its start. Groups that did not take
        // part yield empty strings.
        var launchArgument = rx.Match(_LaunchArgumentLower);

        var retVal = false;

        if (launchArgument.Success)
        {
            retVal = true;
            long patientId;

            // The digits can exceed the range of long. In that case no patient parameters are
            // added, yet the method still returns true and sets StartFromLaunchPad.
            if (long.TryParse(launchArgument.Groups["Id"].Value, out patientId))
            {
                Context.Parameters.Add("Host", launchArgument.Groups["host"].Value);
                Context.Parameters.Add("Guid", launchArgument.Groups["guid"].Value);
                Context.Parameters.Add("RsrID", launchArgument.Groups["RsrId"].Value);
                Context.Parameters.Add("PatientID", patientId);
                Context.Parameters.Add("SessionID", launchArgument.Groups["SessionID"].Value);
                // True only when an rsrId segment was captured.
                Context.Parameters.Add("NavigateToTimeLine",
                    !string.IsNullOrEmpty(launchArgument.Groups["RsrId"].Value));
                Context.Parameters.Add("IsTransparentLaunch", true);
                Context.Parameters.Add("PeerId", launchArgument.Groups["PeerId"].Value);
                var ticksValue = launchArgument.Groups["sessiondateticks"].Value;
                if (!string.IsNullOrEmpty(ticksValue))
                {
                    Context.Parameters.Add("StandAloneSessionTick", ticksValue);
                }

                // The argument is lowercased, so the literal is lowered too in order to match.
                if (_LaunchArgumentLower.Contains("FsNotify".ToLower()))
                {
                    Context.Parameters.Add("FsNotify", true);
                }
            }

            // Comes from the page group, which only follows a host inside a "Guid=" segment.
            var startFromLaunchPad = launchArgument.Groups["page"].Value == "launchpad";
            Context.Parameters.Add("StartFromLaunchPad", startFromLaunchPad);
        }

        return retVal;
    }
}
