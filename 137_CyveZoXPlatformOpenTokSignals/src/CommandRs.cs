/*
 * Reply signal carrying a request's RqId and a CommandStatusCode that reports success, failure, or
 * that no hearing instruments were connected.
 */
using System;

namespace CyveZo.XPlatform.OpenTok.Signals;

public class CommandRs : BaseSignal
{
    public Guid RqId { get; set; }

    public CommandStatusCode StatusCode { get; set; }

    public CommandRs(string sender, Guid rqId, CommandStatusCode statusCode)
        : base(sender)
    {
        this.RqId = rqId;
        this.StatusCode = statusCode;
    }

    public override string ToString() => $"{base.ToString()} | {nameof(this.RqId)}: {this.RqId} | {nameof(this.StatusCode)}: {this.StatusCode}";
}
