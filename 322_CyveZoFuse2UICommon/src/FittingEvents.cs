using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using System;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// The fitting rule of the current prescription changed (the domain event relay publishes it with the rule).
    /// </summary>
    public class TargetRuleChangedEvent : CyveZoFittingEvent<EventArgs<RulePrefValue>> { }

    /// <summary>
    /// The fitting rule view adds or deletes a custom target rule; the prescription views reload their rules.
    /// </summary>
    public class CustomTargetRuleAddedEvent : PubSubEvent<EventArgs> { }

    public class CustomTargetRuleDeleteEvent : PubSubEvent<EventArgs> { }

    /// <summary>
    /// The client's experience level was changed in the profile.
    /// </summary>
    public class PatientExperienceLevelChangedEvent : PubSubEvent<EventArgs<PreferenceValue>> { }

    /// <summary>
    /// A tube or a vent/dome was chosen for a side (tube: side and tube name; vent: dome picture and side).
    /// </summary>
    public class TubeLengthChangedEvent : PubSubEvent<EventArgs<EarSide, ObjectName>> { }

    public class VentDomeChangedEvent : PubSubEvent<EventArgs<string, EarSide>> { }

    public class MajorFirmwareVersionChangedEvent : PubSubEvent { }

    /// <summary>
    /// The programs were managed (renamed, reordered, pasted); the program strip and tool bar rebuild.
    /// </summary>
    public class ManageProgramsCompletedEvent : PubSubEvent<EventArgs> { }

    /// <summary>
    /// Auto relate finished: true when the programs were related, false when it was cancelled or failed.
    /// </summary>
    public class AutoRelateEvent : PubSubEvent<bool> { }

    /// <summary>
    /// A remote-service item's read status changed: the sender, its count of unread items and a flag; the cloud
    /// services publish null as well.
    /// </summary>
    public class ReadStatusChangedEvent : PubSubEvent<Tuple<object, int?, bool>> { }

    /// <summary>
    /// The cloud services sign the user in without asking, before their status is read again.
    /// </summary>
    public class SigningInSilentlyEvent : PubSubEvent<object> { }
}
