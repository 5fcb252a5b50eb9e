using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using System;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Events the domain event relay (285) publishes for the fitting API's domain events, with the payloads it
    /// publishes them with, and the events the views raise to each other about the same fitting.
    /// </summary>
    public class ConnectionEstablishedEvent : CyveZoFittingEvent<EarSide> { }

    public class ConnectionLostEvent : CyveZoFittingEvent<EarSide> { }

    public class ProductClearedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    public class InstrumentReadCompletedEvent : CyveZoFittingEvent<EventArgs> { }

    public class SaveCompletedEvent : CyveZoFittingEvent<EventArgs> { }

    public class HostDataProcessedEvent : CyveZoFittingEvent<EventArgs> { }

    public class DomainDataLoadingEventCompleted : CyveZoFittingEvent<EventArgs<EarSide>> { }

    public class CurrentProgramResponseChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    public class InitialFitStartedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    public class InitialFitCompletedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

    public class ProgramFittedEvent : CyveZoFittingEvent<EventArgs<EarSide, int>> { }

    public class SatisfyEnabledChangedEvent : CyveZoFittingEvent<EventArgs<EarSide>> { }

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
    /// A remote-service item's read status changed: the sender, its count of unread items and a flag; the cloud
    /// services publish null as well.
    /// </summary>
    public class ReadStatusChangedEvent : PubSubEvent<Tuple<object, int?, bool>> { }

    /// <summary>
    /// The cloud services sign the user in without asking, before their status is read again.
    /// </summary>
    public class SigningInSilentlyEvent : PubSubEvent<object> { }
}
