using System;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    using Names;

    public abstract class CommandBase
    {
        /// <summary>
        /// Each instance draws a fresh id by default; the setter lets a received command keep the
        /// id it was sent with.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Identifies the command and thereby what to do in the receiving side.
        /// </summary>
        public CommandName CommandType { get; protected set; }

        protected CommandBase(CommandName commandType)
        {
            CommandType = commandType;
        }

        public override string ToString()
        {
            // An id set back to Guid.Empty prints as unassigned rather than as zeros.
            return Id == Guid.Empty
                ? $"{CommandType}, Id: <unassigned>"
                : $"{CommandType}, Id: {Id}";
        }
    }
}
