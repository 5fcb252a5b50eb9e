/*
 * Command request signal naming a CommandType. RqId starts as Guid.Empty and is settable, and
 * CommandRs carries an RqId of its own, so a reply can be paired with its request.
 */
using System;

namespace CyveZo.XPlatform.OpenTok.Signals;

public class CommandRq : BaseSignal
{
    public Guid RqId { get; set; }

    public CommandType InstructionID { get; set; }

    public CommandRq(string sender, CommandType instructionID)
        : base(sender)
    {
        this.InstructionID = instructionID;
        this.RqId = Guid.Empty;
    }

    public override string ToString() => $"{base.ToString()} | {nameof(this.RqId)}: {this.RqId} | {nameof(this.InstructionID)}: {this.InstructionID}";
}
