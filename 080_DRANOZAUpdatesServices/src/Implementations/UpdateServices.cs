/*
 * Holds assignable update delegates, a count and an event, so one component can announce how many
 * web updates exist and subscribers receive it.
 */
using System;
using System.Threading.Tasks;

namespace DRANOZA.Updates.Services.Implementations
{
    public class UpdateServices : Interfaces.IUpdateServices
    {
        public Func<Task> AccessoryUpdaterAction { get; set; }
        public Func<Task> WebUpdateAction { get; set; }
        public int WebUpdatesCount { get; set; } = 0;
        public event Action<int> WebUpdatesAvailable;
        public void NotifyWebUpdatesAvailable(int updatesAvailable)
        {
            // The null-conditional call skips raising when nobody has subscribed; WebUpdatesCount
            // is left unchanged.
            WebUpdatesAvailable?.Invoke(updatesAvailable);
        }
    }
}
