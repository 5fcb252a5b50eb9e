/*
 * Wraps a queued item, expected to be a command or a response, with its CommandRoot, both owner
 * values and a sender sequence number. Id is not stored but read from the wrapped item each time
 * it is accessed.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.RemoteCommunication.Domain.Utility;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    class DispatchItem
    {
        public object Item { get; }
        public CommandRoot Command { get; }
        /// <summary>
        /// Only this assembly can set this list, and the constructor leaves it null until it is
        /// assigned.
        /// </summary>
        internal IList<ResponseBase> Responses { get; set; }

        public Guid Id
        {
            get
            {
                // Type pattern match: an item that is neither a CommandBase nor a ResponseBase,
                // including null, gives Guid.Empty.
                switch (Item)
                {
                    case CommandBase command:
                        return command.Id;
                    case ResponseBase response:
                        return response.Id;
                    default:
                        return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// The sequence number obtained from the sending device.
        /// </summary>
        public long SequenceNo { get; set; }

        public DispatchOwnerType Owner { get; }

        public MessageOwner MessageOwner { get; }

        public DispatchItem(object item, CommandRoot command, DispatchOwnerType owner, MessageOwner messageOwner)
        {
            Item = item;
            Command = command;
            Owner = owner;
            MessageOwner = messageOwner;
        }

        public override string ToString() =>
            $"{nameof(Item)}: {Item}, {nameof(SequenceNo)}: {SequenceNo}, {nameof(Owner)}: {Owner}, {nameof(MessageOwner)}: {MessageOwner}, {nameof(Id)}: {Id}";
    }
}
