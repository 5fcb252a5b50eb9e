/*
 * Signal holding free chat text; unlike ActionInfoMessage, its Message can be reassigned after
 * construction.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

public class ChatMessage : BaseSignal
{
    public string Message { get; set; }

    public ChatMessage(string sender, string message)
        : base(sender)
    {
        this.Message = message;
    }

    public override string ToString() => $"{base.ToString()} | {nameof(this.Message)}: {this.Message}";
}
