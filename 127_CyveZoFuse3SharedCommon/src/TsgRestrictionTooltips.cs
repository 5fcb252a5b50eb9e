namespace CyveZo.Fuse3.Shared.Common
{
  public static class TsgRestrictionTooltips
  {
    /// <summary>
    /// Texts without braces pass through string.Format unchanged, so a caller may format every
    /// member the same way.
    /// </summary>
    public const string TSG = "TSG cannot be changed via remote fine tuning. Please change TSG settings in an office visit with the patient present.";
    public const string InitialFit = "Reset to initial fit settings cannot be performed via remote fine tuning. Please reset to initial fit settings in an office visit with the patient present.";
    public const string Reorder = "Cannot Reorder Programs because it may change the order of a TSG program. Please Reorder Programs in an office visit with the patient present.";
    public const string Recalculate = "Cannot Recalculate settings via remote fine tuning. Please recalculate settings in an office visit with the patient present.";
    /// <summary>
    /// Pass one argument through string.Format: a value of "Noise Reduction" yields "Noise
    /// Reduction settings cannot be changed via remote fine tuning...". Shown as is, the literal
    /// {0} would remain in the text.
    /// </summary>
    public const string Feature = "{0} settings cannot be changed via remote fine tuning because TSG is active in this program. Please change these settings in an office visit with the patient present.";
    public const string CopyProgram = "Cannot copy this program because TSG is active in this program. Please copy this program in an office visit with the patient present.";
    public const string PasteProgram = "Cannot paste another\u00A0program into this program because TSG is active in this program. Please paste another\u00A0program into this\u00A0program\u00A0in an office visit with the patient present.";
    public const string DeleteProgram = "Cannot remove this\u00A0program because TSG is active in this program. Please remove this program\u00A0in an office visit with the patient present.";
    public const string DeleteReorder = "Cannot remove this program because it will change the order of a TSG program. Please remove this program in an office visit with the patient present.";
    /// <summary>
    /// {0} appears twice, and string.Format fills both places from the same single argument, so one
    /// feature name serves both sentences.
    /// </summary>
    public const string Autorelate = "Cannot include {0} when\u00A0AutoRelating settings\u00A0because it will change TSG settings on one of the AutoRelated\u00A0programs. Please AutoRelate {0} settings\u00A0in an office visit with the patient present.";
    public const string Wizard = "This solution cannot be applied because it will change TSG settings. Please apply\u00A0this solution\u00A0in an office visit with the patient present.";
    public const string Experience = "Cannot change Experience Level because it will change TSG settings. Please change Experience Level in an office visit with the patient present.";
    public const string ChangeProgram = "Cannot change program because TSG is active in this program. Please change this program\u00A0in an office visit with the patient present.";
    public const string CannotReadFromDB = "Cannot read from Database because TSG is turned on in the hearing aids. Please use this feature in an office visit with the patient present.";
  }
}
