/*
 * Settings object that MessageViewModel reads once when its dialog opens; no property holds logic
 * of its own. A null label leaves out its button or checkbox, and a null delegate is skipped
 * wherever it would run.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Dialogs
{
    public class MessageViewParameter
        : IMessageViewParameter
    {
        public ObjectName? PositiveLabel { get; set; }
        public ObjectName? NeutralLabel { get; set; }
        public ObjectName? NegativeLabel { get; set; }
        public ObjectName? Message { get; set; }
        public ObjectName? DoNotShowLabel { get; set; }
        public bool IsDoNotShow { get; set; }
        public object Thumbnail { get; set; }

        public Func<Task>? PositiveAction { get; set; }
        public Func<Task>? NeutralAction { get; set; }
        public Func<Task>? NegativeAction { get; set; }
        public Func<Task>? CloseAction { get; set; }
        public Func<Task<bool>>? CanCloseFunction { get; set; }

        /// <summary>
        /// Choose which button delegates also run when the dialog closes without a button press, in
        /// positive, neutral, negative order.
        /// </summary>
        public bool IsPositiveActionTriggeredOnCloseAction { get; set; }
        public bool IsNeutralActionTriggeredOnCloseAction { get; set; }
        public bool IsNegativeActionTriggeredOnCloseAction { get; set; }

        /// <summary>
        /// Let a checked do-not-show box count as true only when the matching button is pressed.
        /// </summary>
        public bool IsDoNotShowTriggeredOnPositiveAction { get; set; }
        public bool IsDoNotShowTriggeredOnNeutralAction { get; set; }
        public bool IsDoNotShowTriggeredOnNegativeAction { get; set; }

        public string? AutomationId { get; set; }
    }
}
