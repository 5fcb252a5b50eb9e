/*
 * Contract for shared update hooks: settable delegates, a count property and an event that
 * implementers raise through NotifyWebUpdatesAvailable.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Updates.Services.Interfaces
{
    public interface IUpdateServices
    {
        Func<Task> AccessoryUpdaterAction { get; set; }
        Func<Task> WebUpdateAction { get; set; }
        int WebUpdatesCount { get; set; }
        event Action<int> WebUpdatesAvailable;
        void NotifyWebUpdatesAvailable(int updatesAvailable);
    }
}
