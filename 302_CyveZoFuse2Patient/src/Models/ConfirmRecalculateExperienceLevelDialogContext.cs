/*
 * Passes the current and proposed experience levels to a confirmation dialog, together with a
 * callback that restores the original level; the class itself invokes nothing.
 */
using System;

using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.Models
{
    public class ConfirmRecalculateExperienceLevelDialogContext
    {
        public ExperienceLevels OriginalValue { get; set; }
        public ExperienceLevels NewValue { get; set; }
        public Action<ExperienceLevels> ReturnToOriginalValue { get; set; }
    }
}
