/*
 * Builds the coupler and stimulus rows of a dispenser print as title/value pairs for display in a
 * print section. The constructor first decides section visibility from the current program and the
 * Show flags in the print data, then fills SettingValuePairs with up to two rows: the coupler name
 * from the session's coupler type and the stimulus type name from the session. Visibility and row
 * filling are decided separately, so the section can be collapsed yet still hold rows, for example
 * when there is no current program.
 */
using System.Collections.ObjectModel;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// View model for Type of Measurement,Stimulus Type and Coupler section of dispenser print.
    /// </summary>
    public class CouplerAndStimulusPrintSectionViewModel : PrintSectionViewModelBase
    {
        #region Local Constant/Readonly Fields

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        private readonly DispenserPrintData _PrintData;

        private static class LocalStrings
        {
            public const string CouplerTitle = "249";

            public const string StimulusTitle = "308";
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CouplerAndStimulusPrintSectionViewModel" /> class.
        /// </summary>
        /// <param name="printData">The print data.</param>
        /// <param name="currentProgram">The current program.</param>
        /// <param name="strService">string service</param>
        /// <param name="session">The current session.</param>
        /// <exception cref="System.ArgumentNullException">printData, strService and session cannot be null.</exception>
        public CouplerAndStimulusPrintSectionViewModel(
            DispenserPrintData printData,
            Program currentProgram,
            IStringServiceManager strService,
            ISession session)
            : base(strService)
        {
            // These three must be non-null because they are dereferenced below without further
            // checks; currentProgram may be null and then only collapses the section.
            _Validator.VerifyParamsNonNull(printData, strService, session);
            // _PrintData has to be assigned before the visibility helpers run, since both read it.
            _PrintData = printData;

            // Visible needs both a current program with shown program data and at least one of the
            // two rows enabled; otherwise the section is collapsed.
            if (ShouldShowProgramData(currentProgram) && IsAtLeastOneFieldVisible())
            {
                SectionVisibility = Visibility.Visible;
            }
            else
            {
                SectionVisibility = Visibility.Collapsed;
            }

            SettingValuePairs = new ObservableCollection<System.Tuple<ObjectName, ObjectName>>();

            if (printData.CouplerName != null && printData.CouplerName.Show)
            {
                SettingValuePairs.Add(new System.Tuple<ObjectName, ObjectName>(base.GetString(LocalStrings.CouplerTitle), session.CouplerType.Name));
            }

            // Unlike the coupler row, the stimulus row is also skipped when the session has no
            // stimulus type name.
            if (printData.StimulusType != null && printData.StimulusType.Show && session.StimulusTypeName != null)
            {
                SettingValuePairs.Add(new System.Tuple<ObjectName, ObjectName>(base.GetString(LocalStrings.StimulusTitle), new ObjectName(-1, session.StimulusTypeName.ToString())));
            }
        }
        #endregion

        #region Local Private Methods
        /// <summary>
        /// A missing StimulusType or CouplerName entry counts the same as one whose Show is false.
        /// </summary>
        private bool IsAtLeastOneFieldVisible()
        {
            return (_PrintData.StimulusType != null && _PrintData.StimulusType.Show) ||
                (_PrintData.CouplerName != null && _PrintData.CouplerName.Show);
        }
        private bool ShouldShowProgramData(Program currentProgram)
        {
            return currentProgram != null && _PrintData != null && _PrintData.ProgramData != null && _PrintData.ProgramData.Show;
        }
        #endregion
    }
}
