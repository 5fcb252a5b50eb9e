namespace CyveZo.Fuse2.ProgramStrip.Model
{
    /// <summary>
    /// Tools object holding constants used in Tools dialog
    /// </summary>
    public class ToolsDialog
    {
        #region Constants

        /// <summary>
        /// These values are text-resource keys resolved elsewhere, not display text. Changing one
        /// points the dialog at a different string.
        /// </summary>
        public const string TOOLS = "1984"; // => FUSE_WINDOW_ToolsDialog_Title => "Tools";
        public const string MANAGE_PROGRAMS_TOOL_NAME = "9706"; // FUSE_Mod_MAUI_WINDOW_ManagePrograms_Title
        public const string RECALCULATE_TOOL_NAME = "9707"; // => FUSE_Mod_MAUI_WINDOW_Recalculate_Title => "Recalculate";
        public const string AUTO_RELATE_TOOL_NAME = "9708"; // FUSE_Mod_MAUI_WINDOW_AutoRelate_Title => "AutoRelate"
        public const string PASTE_TOOL_NAME = "9709"; // FUSE_Mod_MAUI_WINDOW_PasteWithoutModifications_Title => "Paste without modifications


        public const string COPY_TOOL_NAME = "9710"; // FUSE_Mod_MAUI_WINDOW_CopyWithoutModifications_Title => "Copy without modifications.
        public const string MANAGE_PROGRAM_NAMES_TOOL_NAME = "9711"; // FUSE_Mod_MAUI_WINDOW_ManageProgramNames_Title => "Manage program names"

        /// <summary>
        /// This is an alias, so the title always uses the same key as the Recalculate tool name.
        /// </summary>
        public const string RecalculateTitle = RECALCULATE_TOOL_NAME; // => FUSE_Mod_MAUI_WINDOW_Recalculate_Title => "Recalculate";
        public const string RecalculateWarningForSatisfy = "8032"; // => FUSE_Mod_LabelRecalculateWarningForSatisfy
        public const string OK = "2197"; // => FUSE_Mod_LabelOKOrOk => "_OK"

        #endregion
    }
}
