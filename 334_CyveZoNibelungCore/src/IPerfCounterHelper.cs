using System.Diagnostics;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Updates the stack's performance counters.
    /// </summary>
    public interface IPerfCounterHelper
    {
        string GlobalCounterCategory { get; }

        string InstanceCounterCategory { get; }

        bool LoadGlobalCounters();

        CounterCreationDataCollection GetCounterCreatationDataCollection(bool globalCounters);

        void Hci_IncrCommandsSend();

        void Hci_IncrEventsReceived();

        void Hci_IncrLmpErrors();

        void Att_IncrPacketsReceived();

        void Att_IncrPacketsSend();
    }
}
