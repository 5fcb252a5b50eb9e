/*
 * Groups property snapshots into one undoable unit. Log queues entries in capture order. Rollback
 * first hands each property's present value to UndoRedo.Record for redo, then restores the
 * snapshots newest first and empties the queue.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse.Library.UndoRedo
{
    internal class Transaction
    {
        Queue<RecordEntry> Records = new Queue<RecordEntry>();


        //#
        //#  Name
        //#

        public string Name { get; set; }

        
        //#
        //#  Entries
        //#

        public ReadOnlyCollection<RecordEntry> Entries 
        { 
            // Copies the queue on every read, so callers can't alter the recorded entries.
            get { return Records.ToList().AsReadOnly(); } 
        }



        //#
        //#  Log
        //#

        public void Log(RecordEntry record)
        {
            // Null records are dropped without error.
            if (record != null) 
            { 
                Records.Enqueue(record); 
            }
        }


        //#
        //#  Rollback
        //#

        public void Rollback()
        {
            //# Record current values for redo
            foreach (var record in Records.ToList())
            {
                // Taken before any Restore, so redo sees the values from before the undo.
                UndoRedo.Record(new RecordEntry(record.DataContext, record.Property));
            }

            //# Restore the saved values
            foreach (var record in Records.Reverse().ToList()) { record.Restore(); }
            // Restoring in reverse lets the oldest snapshot of a property logged twice be written
            // last. Clearing then makes a repeated Rollback do nothing.
            Records.Clear();
        }
    }
}
