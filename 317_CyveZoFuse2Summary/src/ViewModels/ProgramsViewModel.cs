/*
 * Specializes the programs list section so that each program slot's content is a ProgramViewModel,
 * built from that slot's program and the matching slot's program on the other ear. Each view model
 * created for the left or right ear is kept in a per-side list, so Dispose can dispose it after
 * the base class is disposed. The string IDs in RunTimeStringIDs are registered through the
 * AddStrings override and removed in Dispose.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Class that contains the Programs data
    /// </summary>
    public class ProgramsViewModel : ProgramsListViewModel
    {

        #region [Private]
        
            /// <summary>
            /// Hold each ProgramViewModel this class creates per side; Dispose disposes and clears
            /// them, but the lists themselves stay allocated.
            /// </summary>
            private List<ProgramViewModel> _LeftPrograms;
            private List<ProgramViewModel> _RightPrograms;

            internal static class RunTimeStringIDs
            {
                public const string PROGRAM = "2908";
            }
        #endregion

        #region [Ctor]
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramsViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                 SummaryReportType sectionReportType, EarSide earSide,
                                 IFittingAPIProgramsHandler programs, IFittingAPISatisfyHandler satisfy,
                                 IFittingAPISessionPropertiesHandler sessionProperties,
                                 IFittingAPIFittingRuleHandler fittingRule, IPreferenceService preferenceService, IConfigMan configMan, IFittingAPIFeaturesHandler featuresHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide, programs, satisfy, sessionProperties, fittingRule, preferenceService, configMan, featuresHandler, crosBiCrosHandler, false)
        {
            _LeftPrograms = new List<ProgramViewModel>();
            _RightPrograms = new List<ProgramViewModel>();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Strings are removed after base.Dispose, then child view models are disposed; the
            // lists are cleared, not nulled, so a later Dispose loops over nothing.
            RemoveStrings(typeof(RunTimeStringIDs));
            if (_LeftPrograms != null)
            {
                foreach (ProgramViewModel program in _LeftPrograms)
                {
                    program.Dispose();
                }
                _LeftPrograms.Clear();
            }
            if (_RightPrograms != null)
            {
                foreach (ProgramViewModel program in _RightPrograms)
                {
                    program.Dispose();
                }
                _RightPrograms.Clear();
            }
           
        }

        /// <summary>
        /// Generate Section contents in case of Side Independent Settings
        /// </summary>
        protected override object GenerateSectionContent(IUIProgramSlot uiProgramSlot, IUIProgramSlot uiProgramSlotOtherSide, EarSide earSide)
        {
            // A missing other-side slot passes a null other-side program to the child.
            ProgramViewModel programViewModel = new ProgramViewModel(StringService, CyveZoDialogService, SectionReportType,
                      earSide, uiProgramSlot.UIProgram, uiProgramSlotOtherSide != null ? uiProgramSlotOtherSide.UIProgram : null, Satisfy, SessionProperties,FittingApiFittingRules, PreferenceService,ConfigMan, this.FeaturesHandler);
           
            // A view model for any ear side other than Left or Right is returned without being
            // stored, so this class's Dispose does not reach it.
            if (earSide == EarSide.Left)
            {
                _LeftPrograms.Add(programViewModel);
            }

            if (earSide == EarSide.Right)
            {
                _RightPrograms.Add(programViewModel);
            }

            return programViewModel;
        }


        protected override void AddStrings()
        {
            // Registers this class's PROGRAM string ID; Dispose removes it again with
            // RemoveStrings.
            AddStrings(typeof(RunTimeStringIDs));
        }
        #endregion
    }
}
