using System.Collections.Generic;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// One packet batch on the remote channel: the commands, responses and events sent together.
    /// </summary>
    public class CommandRoot
    {
        public CommandRoot()
        {
        }

        public CommandRoot(CommandOrigin origin, long sequenceNo, IList<CommandBase> commands, IList<ResponseBase> responses, IList<EventBase> events)
        {
            Origin = origin;
            SequenceNo = sequenceNo;
            Commands = commands;
            Responses = responses;
            Events = events;
        }

        public CommandOrigin Origin { get; set; }

        public long SequenceNo { get; set; }

        public IList<CommandBase> Commands { get; set; } = new List<CommandBase>();

        public IList<ResponseBase> Responses { get; set; } = new List<ResponseBase>();

        public IList<EventBase> Events { get; set; } = new List<EventBase>();
    }
}
