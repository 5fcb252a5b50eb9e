/*
 * Builds the hearing-instrument-care section of a summary report: a list of general care steps,
 * plus one headered, numbered list of steps for each form factor in use on either ear. Initialize
 * and every language change run the same three builders in order, and the last two read the ID
 * tables the first one creates. Texts are resolved through GetString at build time, so rebuilding
 * on a language change is what brings in the new language. Dispose detaches from the language
 * event and disposes the sections it built.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class HearingInstrumentCareViewModel : SectionContentListViewModel
    {
        #region private members...

        /// <summary>
        /// Header string IDs for the ITE, BTE and RIC groups, stored as Item1 of each dictionary
        /// entry.
        /// </summary>
        public const string IN_THE_EAR = "9080";
        public const string BEHIND_THE_EAR = "9085";
        public const string RECEIVER_IN_THE_EAR = "9092";
        private IFittingAPISessionPropertiesHandler _sessionProperties;
        private List<string> _defaultInstructionStepsStringIDs = null;
        /// <summary>
        /// A single list object shared by all four BTE form-factor entries, so a change to it shows
        /// in each of them. Dispose clears it and sets it to null.
        /// </summary>
        private List<string> _BTE_Instructions = new List<string> { "9077", "9078", "9079", "9081", "9082" };
        /// <summary>
        /// Maps a form factor to its section header ID and step IDs; a new dictionary is built on
        /// every call to GenerateInstructionStepStringIDs.
        /// </summary>
        private Dictionary<FormFactor, Tuple<string, List<string>>> _formFactorToInstructionStepsDictionary = null;
        #endregion

        #region public properties...
        private ObservableCollection<HeaderedContentViewModel> _HeaderedInstructionStepSections;
        public ObservableCollection<HeaderedContentViewModel> HeaderedInstructionStepSections
        {
            get { return _HeaderedInstructionStepSections; }
            set { SetProperty(ref _HeaderedInstructionStepSections, value); }
        }
        #endregion

        #region public methods...

        /// <summary>
        /// Initializes a new instance of the <see cref="HearingInstrumentCareViewModel"/> class.
        /// </summary>
        public HearingInstrumentCareViewModel(IStringServiceManager stringService,
                                              ICyveZoDialogService cyvezoDialogService,
                                              SummaryReportType sectionReportType,
                                              EarSide earSide,
                                              IFittingAPISessionPropertiesHandler sessionProperties)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _sessionProperties = sessionProperties;
            // Nothing is built here; the content first appears when Initialize runs or the
            // language changes, and Dispose removes this subscription.
            StringService.AfterLanguageChange += StringServiceManager_AfterLanguageChange;
        }

        private void StringServiceManager_AfterLanguageChange(object sender, EventArgs e)
        {
            GenerateInstructionStepStringIDs();
            GenerateDefaultInstructionSteps();
            this.GenerateInstructionStepHeaderedSections();
        }

        /// <summary>
        /// Initializes the instruction steps
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Calls the language-change handler directly with null arguments so the first build
            // and every rebuild follow the same path.
            StringServiceManager_AfterLanguageChange(null, null);
        }

        /// <summary>
        /// Generates the instruction step string ID's
        /// </summary>
        private void GenerateInstructionStepStringIDs()
        {
            // Replaced on each call, so no ID list survives a language change.
            _defaultInstructionStepsStringIDs = new List<string> { "9064", "9065", "9066", "9067",
                                                                   "9068", "9069", "9070", "9071", "9072" };

            // Starting from a new dictionary each time keeps the Add calls below from meeting keys
            // left by an earlier build.
            _formFactorToInstructionStepsDictionary = new Dictionary<FormFactor, Tuple<string, List<string>>>();

            //ITE
            _formFactorToInstructionStepsDictionary.Add(FormFactor.InTheEar,
                                                        new Tuple<string, List<string>>(IN_THE_EAR,
                                                                                        new List<string> { "9073", "9074", "9075", "9076" }));

            //BTEs
            _formFactorToInstructionStepsDictionary.Add(FormFactor.BehindTheEar,
                                                       new Tuple<string, List<string>>(BEHIND_THE_EAR,
                                                                             _BTE_Instructions));

            // The mini, power and high-power BTE types share the BTE header, so a fitting with a
            // BTE on one ear and a power BTE on the other gets two sections with the same title
            // and steps.
            _formFactorToInstructionStepsDictionary.Add(FormFactor.MiniBehindTheEar,
                                                       new Tuple<string, List<string>>(
                                                           BEHIND_THE_EAR,
                                                           _BTE_Instructions));

            _formFactorToInstructionStepsDictionary.Add(FormFactor.PowerBehindTheEar,
                                                       new Tuple<string, List<string>>(
                                                           BEHIND_THE_EAR,
                                                           _BTE_Instructions));

            _formFactorToInstructionStepsDictionary.Add(FormFactor.HighPowerBehindTheEar,
                                                       new Tuple<string, List<string>>(
                                                           BEHIND_THE_EAR,
                                                           _BTE_Instructions));

            //RICs
            _formFactorToInstructionStepsDictionary.Add(FormFactor.RecieverInTheEar,
                                                       new Tuple<string, List<string>>(
                                                           RECEIVER_IN_THE_EAR,
                                                           new List<string> { "9083", "9084", "9079" }));

            // RIE and the other receiver-in-the-ear types are separate keys with equal contents,
            // each holding its own list.
            _formFactorToInstructionStepsDictionary.Add(FormFactor.RIE,
                                                       new Tuple<string, List<string>>(RECEIVER_IN_THE_EAR,
                                                           new List<string> { "9083", "9084", "9079" }));
            _formFactorToInstructionStepsDictionary.Add(FormFactor.MiniRecieverInTheEar,
                                                        new Tuple<string, List<string>>(RECEIVER_IN_THE_EAR,
                                                            new List<string> { "9083", "9084", "9079" }));

        }

        /// <summary>
        /// Generates the instruction steps from the string ID's and sets it to this ViewModel's ItemsList
        /// </summary>
        private void GenerateDefaultInstructionSteps()
        {
            // Default steps are plain ObjectName entries without step numbers, unlike the
            // form-factor lists from GetStepsListView; the result replaces ItemsList.
            var instructionSetps = new ListViewModel();
            foreach (var instructionStepStringId in _defaultInstructionStepsStringIDs)
            {
                instructionSetps.Add(GetString(instructionStepStringId));
            }

            ItemsList = instructionSetps;
        }

        /// <summary>
        /// Generates the headered instruction step sections
        /// </summary>
        private void GenerateInstructionStepHeaderedSections()
        {
            ObservableCollection<HeaderedContentViewModel> headeredSteps = new ObservableCollection<HeaderedContentViewModel>();
            // With no session the sections become an empty collection rather than null.
            if (_sessionProperties != null)
            {
                // Each form factor is checked against both ears, so one used on both ears still
                // yields a single section.
                foreach (var aidTypeI in _formFactorToInstructionStepsDictionary.Keys)
                {
                    if ((_sessionProperties.GetActiveProduct(EarSide.Left)?.ProductStore?.AidType == aidTypeI) ||
                        (_sessionProperties.GetActiveProduct(EarSide.Right)?.ProductStore?.AidType == aidTypeI))
                    {
                        headeredSteps.Add(GenerateInstructionStepHeaderedSection(aidTypeI));
                    }
                }
            }

            HeaderedInstructionStepSections = headeredSteps;
        }

        /// <summary>
        /// Generates an instruction step headered section using the instruction steps string Ids and  header string Id from formFactorToUse
        /// </summary>
        /// <param name="formFactorToUse">FormFactor to generate for</param>
        /// <returns></returns>
        private HeaderedContentViewModel GenerateInstructionStepHeaderedSection(FormFactor formFactorToUse)
        {
            // A new section model is created each time, and these are the objects Dispose later
            // disposes.
            HeaderedContentViewModel modelToReturn = new HeaderedContentViewModel(StringService,
                                                                                CyveZoDialogService,
                                                                                this.SectionReportType,
                                                                                EarSide);
            modelToReturn.SectionName = GetString(_formFactorToInstructionStepsDictionary[formFactorToUse].Item1);
            modelToReturn.SectionContent = GetStepsListView(_formFactorToInstructionStepsDictionary[formFactorToUse].Item2);
            return modelToReturn;
        }


        /// <summary>
        /// Gets a steps ListViewModel from a list of step string IDs
        /// </summary>
        /// <param name="stepsIDs">Step string IDs</param>
        /// <returns></returns>
        private ListViewModel GetStepsListView(List<string> stepsIDs)
        {
            var stepsListView = new ListViewModel();
            for (int i = 0; i < stepsIDs.Count; i++)
            {
                // Steps are numbered from 1 with the number as a string: the first entry is ("1",
                // text of the first ID).
                stepsListView.Add(new Tuple<string, ObjectName>((i + 1).ToString(), GetString(stepsIDs[i])));
            }
            return stepsListView;
        }
        #endregion

        #region IDispose interface
        /// <summary>
        /// Release any unmanaged resources
        /// </summary>
        public override void Dispose()
        {
            // Detaching first stops a language change from rebuilding the content while it is
            // being torn down.
            StringService.AfterLanguageChange -= StringServiceManager_AfterLanguageChange;
            if (HeaderedInstructionStepSections != null)
            {
                foreach (var headeredInstructionStepI in HeaderedInstructionStepSections)
                {
                    if (headeredInstructionStepI != null)
                    {
                        headeredInstructionStepI.Dispose();
                    }
                }
                HeaderedInstructionStepSections.Clear();
                HeaderedInstructionStepSections = null;
            }

            if (_defaultInstructionStepsStringIDs != null)
            {
                _defaultInstructionStepsStringIDs.Clear();
                _defaultInstructionStepsStringIDs = null;
            }

            if (_formFactorToInstructionStepsDictionary != null)
            {
                _formFactorToInstructionStepsDictionary.Clear();
                _formFactorToInstructionStepsDictionary = null;
            }

            if (_BTE_Instructions != null)
            {
                _BTE_Instructions.Clear();
                _BTE_Instructions = null;
            }

            // Base cleanup runs last, after this class has released what it built.
            base.Dispose();
        }
        #endregion
    }
}
