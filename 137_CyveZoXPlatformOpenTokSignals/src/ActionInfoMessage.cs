/*
 * Signal carrying a status text with a progress value and ear side; the text is either any string
 * or the name of an ActionInfoType.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

using CyveZo.XPlatform.Common;
using Newtonsoft.Json;
using System;

public class ActionInfoMessage : BaseSignal
{
    public string Message { get; }

    public double Progress { get; set; }

    public EarSide EarSide { get; set; }

    /// <summary>
    /// Json.NET builds the object through this constructor, then fills Progress and EarSide through
    /// their setters.
    /// </summary>
    [JsonConstructor]
    public ActionInfoMessage(string sender, string message)
        : base(sender)
    {
        this.Message = message;
    }

    /// <summary>
    /// Stores the enum member's name, e.g. ActionInfoType.SaveFailed gives Message "SaveFailed".
    /// </summary>
    public ActionInfoMessage(string sender, ActionInfoType actionInfo)
        : base(sender)
    {
        this.Message = actionInfo.ToString();
    }

    public override string ToString() => $"{base.ToString()} | {nameof(this.Message)}: {this.Message} | {nameof(EarSide)}: {EarSide} | {nameof(Progress)}: {Progress}";
}
