using Prism.Events;
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Published when the program shuts down or restarts; the payload tells which.
    /// </summary>
    public class ShuttingDownEvent : PubSubEvent<ShutDownRequest> { }

    /// <summary>
    /// Published with the path of a downloaded market file that replaces the current one when the
    /// program shuts down.
    /// </summary>
    public class CompletingMarketUpdateEvent : PubSubEvent<string> { }

    /// <summary>
    /// Published to ask for a check for web updates.
    /// </summary>
    public class WebUpdateCheck : PubSubEvent { }

    /// <summary>
    /// Published with the display names of the web updates found; an empty name marks the running
    /// version as obsolete.
    /// </summary>
    public class WebUpdateAvailable : PubSubEvent<List<string>> { }

    /// <summary>
    /// Published with the number of web updates available.
    /// </summary>
    public class WebUpdateCount : PubSubEvent<int> { }

    /// <summary>
    /// Published when the patient host has loaded.
    /// </summary>
    public class HostLoadCompletedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Published with the width and height of the main window when the views must lay themselves
    /// out again.
    /// </summary>
    public class WindowSizeChangedEvent : PubSubEvent<Tuple<double, double>> { }

    /// <summary>
    /// Published with the name of the property of a menu item that changed.
    /// </summary>
    public class CyveZoMenuItemChangedEvent : PubSubEvent<string> { }

    /// <summary>
    /// Published when the module loader has initialized the modules of a group.
    /// </summary>
    public class ModulesLoadedEvent : PubSubEvent<object> { }

    /// <summary>
    /// Published with whether the shell's menu is to be shown.
    /// </summary>
    public class MenuVisibilityEvent : PubSubEvent<bool> { }

    /// <summary>
    /// Published when the shell's slide animation has ended.
    /// </summary>
    public class ShellAnimationCompleted : PubSubEvent { }

    /// <summary>
    /// Published with the side whose audiogram of the session changed.
    /// </summary>
    public class SessionAudiogramChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    /// <summary>
    /// Published when the host's data (patient, session) changed.
    /// </summary>
    public class HostDataChangedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Published with the side whose instrument reports a low battery.
    /// </summary>
    public class LowBatteryEvent : CyveZoFittingEvent<EarSide> { }

    /// <summary>
    /// Published with true while an operation that must not be interrupted (a save) runs, and
    /// false when it ends.
    /// </summary>
    public class CriticalOperationInProcess : PubSubEvent<bool> { }

    /// <summary>
    /// Published when the stand-alone window is asked to close.
    /// </summary>
    public class StandAloneCloseEvent : PubSubEvent { }

    /// <summary>
    /// Published when the Noah host asks the program to disconnect.
    /// </summary>
    public class NoahDisconnectRequestedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Published when the Noah host asks the program to switch to another patient.
    /// </summary>
    public class NoahSwitchPatientRequestedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Published when the Noah host's audiograms changed.
    /// </summary>
    public class NoahAudiogramChangedEvent : CyveZoFittingEvent<EventArgs> { }

    /// <summary>
    /// Published when the Noah host is closing.
    /// </summary>
    public class NoahHostClosingEvent : PubSubEvent<EventArgs> { }

    /// <summary>
    /// Published when an item (patient, session) was removed in the Noah host.
    /// </summary>
    public class NoahHostItemRemovedEvent : PubSubEvent<EventArgs> { }
}
