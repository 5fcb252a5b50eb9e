/*
 * Carries the settings the progress dialog's view model reads when it opens: label text, the async
 * action to run, whether to run it on a background task, and progress bar mode.
 */
using CyveZo.Fuse3.Dialogs.Interfaces;
using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Dialogs
{
    /// <summary>
    /// Defaults give an indeterminate bar and safe execution, so exceptions from Action are
    /// swallowed and the dialog still closes.
    /// </summary>
    public class ProgressViewParameter : IProgressViewParameter
    {
        /// <inheritdoc/>
        public ObjectName? Text { get; set; }

        /// <inheritdoc/>
        public Func<Task>? Action { get; set; }

        /// <inheritdoc/>
        public bool IsRunInTask { get; set; }

        /// <inheritdoc/>
        public bool IsIndeterminate { get; set; } = true;

        /// <inheritdoc/>
        public bool IsSafeExecution { get; set; } = true;
    }
}
