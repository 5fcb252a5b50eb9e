/*
 * Base for every signal class here: keeps the sender string and the UTC time the object was
 * constructed, and formats both for the derived ToString overrides.
 */
using System;

namespace CyveZo.XPlatform.OpenTok.Signals;

public class BaseSignal
{
    public const string SENDER_APP = "app";

    public const string SENDER_JALLERIX = "jallerix";

    public string Sender { get; }

    public DateTime Timestamp { get; }

    public BaseSignal(string sender)
    {
        this.Sender = sender;
        this.Timestamp = DateTime.UtcNow;
    }

    public override string ToString() => $"{nameof(this.Sender)}: {this.Sender} | {nameof(this.Timestamp)}: {this.Timestamp}";
}
