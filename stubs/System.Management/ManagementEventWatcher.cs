// Stand-in for System.Management (Windows Management Instrumentation), which runs only on Windows:
// event watchers for the device creation and deletion events that a simulated device reports
// through SimulatedPnp.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace System.Management
{
  public class WqlEventQuery
  {
    public WqlEventQuery(string queryString)
    {
      QueryString = queryString;
    }

    public string QueryString { get; }

    public TimeSpan WithinInterval { get; set; }
  }

  public class EventArrivedEventArgs : EventArgs
  {
    internal EventArrivedEventArgs(string eventClass)
    {
      EventClass = eventClass;
    }

    /// <summary>
    /// The event class, e.g. __InstanceCreationEvent.
    /// </summary>
    public string EventClass { get; }
  }

  public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

  public class ManagementEventWatcher
  {
    private readonly WqlEventQuery query;

    public ManagementEventWatcher(WqlEventQuery query)
    {
      this.query = query;
    }

    public event EventArrivedEventHandler EventArrived;

    public void Start()
    {
      SimulatedPnp.Add(this);
    }

    public void Stop()
    {
      SimulatedPnp.Remove(this);
    }

    internal void Deliver(string eventClass)
    {
      // "SELECT * FROM <event class> WHERE ..." receives only events of that class.
      if (query.QueryString.IndexOf("FROM " + eventClass + " ", StringComparison.OrdinalIgnoreCase) >= 0)
      {
        EventArrived?.Invoke(this, new EventArrivedEventArgs(eventClass));
      }
    }
  }

  /// <summary>
  /// Where a simulated device reports that it was plugged in or removed. Events reach the started
  /// watchers in order, on a background task, as WMI delivers them.
  /// </summary>
  public static class SimulatedPnp
  {
    private static readonly List<ManagementEventWatcher> watchers = new List<ManagementEventWatcher>();
    private static Task delivery = Task.CompletedTask;

    public static void DeviceInserted()
    {
      Raise("__InstanceCreationEvent");
    }

    public static void DeviceRemoved()
    {
      Raise("__InstanceDeletionEvent");
    }

    internal static void Add(ManagementEventWatcher watcher)
    {
      lock (watchers)
        watchers.Add(watcher);
    }

    internal static void Remove(ManagementEventWatcher watcher)
    {
      lock (watchers)
        watchers.Remove(watcher);
    }

    private static void Raise(string eventClass)
    {
      lock (watchers)
      {
        var receivers = watchers.ToArray();
        delivery = delivery.ContinueWith(_ =>
        {
          foreach (var watcher in receivers)
            watcher.Deliver(eventClass);
        });
      }
    }
  }
}
