/*
 * Measures named time spans against a single stopwatch that starts when the keeper is built. Add
 * creates a record stamped with the current tick and keeps it in insertion order. Stopping or
 * disposing the record freezes its duration, so a using block can time a scope. A record reads the
 * keeper's clock only while it is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.Core
{
  [ExcludeFromCodeCoverage]
  internal class TimeKeeper
  {
    private readonly List<TimeRecord> _records;
    private readonly Stopwatch _timer;

    public TimeKeeper()
    {
      _records = new List<TimeRecord>();
      _timer = Stopwatch.StartNew();
    }

    public long CurrentTick => _timer.ElapsedTicks;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TimeRecord Add(string name, bool includeInTotal = true)
    {
      var record = new TimeRecord(name, includeInTotal, this);
      _records.Add(record);
      return record;
    }

    public IEnumerable<TimeRecord> IterateResults()
    {
      return _records;
    }

    public override string ToString()
    {
      return new TimeKeeperVisualizer(this).ToString();
    }

    public class TimeRecord : IDisposable
    {
      private TimeKeeper _timeKeeper;
      /// <summary>
      /// Holds the start tick while running; Stop overwrites it with the elapsed tick count, so
      /// Elapsed reads it as a duration once the keeper link is null.
      /// </summary>
      private long _startTick;

      public string Name { get; }

      public bool IncludeInTotal { get; }

      public bool IsRunning => _timeKeeper != null;

      public TimeSpan Elapsed
      {
        get
        {
          if (_timeKeeper != null)
            return ToTimeSpan(_timeKeeper.CurrentTick - _startTick);

          return ToTimeSpan(_startTick);
        }
      }

      internal TimeRecord(string name, bool includeInTotal, TimeKeeper timeKeeper)
      {
        Name = name;
        IncludeInTotal = includeInTotal;
        _timeKeeper = timeKeeper;
        _startTick = timeKeeper.CurrentTick;
      }

      private static TimeSpan ToTimeSpan(long stopwatchTicks)
      {
        // Scales stopwatch ticks to 100 ns TimeSpan ticks: with a frequency of 1,000,000,000,
        // 500,000,000 ticks give 5,000,000 TimeSpan ticks, half a second.
        return new TimeSpan((long)(stopwatchTicks * ((double)TimeSpan.TicksPerSecond / Stopwatch.Frequency)));
      }

      public void Stop()
      {
        // A second call does nothing, so the first duration is kept.
        if (_timeKeeper != null)
        {
          _startTick = _timeKeeper.CurrentTick - _startTick;
          _timeKeeper = null;
        }
      }

      public override string ToString()
      {
        return IsRunning ? $"{Name} - Still running" : $"{Name} : {Elapsed}";
      }

      public void Dispose()
      {
        Stop();
      }
    }
  }
}
