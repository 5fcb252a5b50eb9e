/*
 * Declares four Prism pub-sub events. Two carry no payload, one carries a pair of IUIProgram
 * values, and one carries an integer with an ear side.
 */
using System;
using Prism.Events;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.Domain.Interfaces;

namespace CyveZo.Fuse2.FittingInfrastructure
{
    public class DummyProgramEnvironmentChangedEvent : PubSubEvent
    {
    }

    public class CheckDummyProgramCurrentEvent : PubSubEvent<EventArgs<IUIProgram,IUIProgram>>
    {
    }

    public class CheckDummyProgramUnselectedEvent : PubSubEvent
    {
    }

    public class DummyProgramGainChangeEvent : PubSubEvent<EventArgs<int, EarSide>>
    {
    }

    

}
