/*
 * Carries one drag-and-drop event to a command: the sender, the dropped DragDropData, the caller's
 * own command parameter and an optional Guid.
 */
using System;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public class DragDropCommandParameter
    {
        /// <summary>
        /// Leaves every property at its default, because get-only auto-properties can be set only
        /// in a constructor.
        /// </summary>
        public DragDropCommandParameter()
        {
        }

        public DragDropCommandParameter(object source, DragDropData data, object commandParameter, Guid id = default(Guid))
        {
            this.Source = source;
            this.Data = data;
            this.CommandParameter = commandParameter;
            this.Id = id;
        }

        public object Source { get; }
        public DragDropData Data { get; }
        public object CommandParameter { get; }
        public Guid Id { get; }
    }
}
