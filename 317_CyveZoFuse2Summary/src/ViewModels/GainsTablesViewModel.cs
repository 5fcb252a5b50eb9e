/*
 * Builds the gains tables for one ear side of a summary report as GainsTableViewModel children.
 * When satisfy (acceptance) mode is on for the ear side, it creates a current-gains table and a
 * satisfy end-gains table; otherwise it creates only the current-gains table. Both tables are
 * built from the same program and services and differ only in their GainsTableType. Dispose
 * empties the current table's rows, then disposes both tables and drops the references.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using System;
using System.Windows;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Holds the gains tables for one ear side.
    /// When the acceptance manager is on, an end gains table is created as well.
    /// </summary>
    public class GainsTablesViewModel : ReportSectionBase
    {
        #region Fields

        bool _AcceptanceManagerOn;
        private GainsTableViewModel _CurrentGainsTable;
        private GainsTableViewModel _EndGainsTable;
        #endregion

        #region Properties

        /// <summary>
        /// Whether the acceptancemanager is on or not
        /// </summary>
        public Boolean AcceptanceManagerOn
        {
            get => _AcceptanceManagerOn;
            set => SetProperty(ref _AcceptanceManagerOn, value);
        }

        /// <summary>
        /// Current gains table
        /// </summary>
        public GainsTableViewModel CurrentGainsTable
        {
            get => _CurrentGainsTable;
            set => SetProperty(ref _CurrentGainsTable, value);
        }

        /// <summary>
        /// End gains table satisfy only
        /// </summary>
        public GainsTableViewModel EndGainsTable
        {
            get => _EndGainsTable;
            set => SetProperty(ref _EndGainsTable, value);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializer
        /// </summary>
        public GainsTablesViewModel(
            IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType, 
            EarSide earSide,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPISatisfyHandler fittingAPISatisfy,
            IUIProgram uiProgram,
            IPreferenceService preferenceService,
            IConfigMan configMan,
            IFittingAPIFeaturesHandler featuresHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // Must be set before InitializeGainTables, which picks how many tables to build from
            // it; a null satisfy handler means only the current table is created.
            AcceptanceManagerOn = fittingAPISatisfy?.IsSatisfyEnabled(EarSide) ?? false;
            InitializeGainTables(uiProgram, preferenceService, configMan, sessionProperties, fittingAPISatisfy, featuresHandler);
        }
        #endregion

        /// <summary>
        /// Clean memory
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (CurrentGainsTable != null)
            {
                // Rows are cleared only when the content is a TableViewModel; content of another
                // type is left as is, but the table is still disposed below.
                if (CurrentGainsTable.SectionContent != null)
                {
                    var table = CurrentGainsTable.SectionContent as TableViewModel;
                    if (table?.TableRows != null)
                    {
                        // Each row's values are cleared before the row list itself, so nothing
                        // stays reachable through the rows after disposal.
                        foreach (TableRowViewModel r in table.TableRows)
                        {
                            r.Values?.Clear();
                        }
                        table.TableRows?.Clear();
                    }
                }
                CurrentGainsTable.Dispose();

                CurrentGainsTable = null;
            }
            // The end table is disposed without clearing its rows here, and it is null whenever
            // acceptance mode was off, which this check tolerates.
            if (EndGainsTable != null)
            {
                EndGainsTable.Dispose();
                EndGainsTable = null;
            }
        }

        #region Private Methods

        private void InitializeGainTables(
            IUIProgram uiProgram,
            IPreferenceService preferenceService,
            IConfigMan configMan,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPISatisfyHandler fittingAPISatisfy,
            IFittingAPIFeaturesHandler featuresHandler)
        {
            if (AcceptanceManagerOn)
            {
                // In acceptance mode the current and end tables share every argument except the
                // table type.
                CurrentGainsTable = new GainsTableViewModel(
	                StringService,
	                CyveZoDialogService,
	                SectionReportType,
	                EarSide,
	                uiProgram,
	                GainsTableType.CurrentGains,
	                preferenceService,
	                configMan,
	                sessionProperties,
	                fittingAPISatisfy, 
                    featuresHandler);

                EndGainsTable = new GainsTableViewModel(
	                StringService,
	                CyveZoDialogService,
	                SectionReportType,
	                EarSide,
	                uiProgram,
	                GainsTableType.SatisfyEndGains,
	                preferenceService,
	                configMan,
	                sessionProperties,
	                fittingAPISatisfy, 
                    featuresHandler);
            }
            else
            {
                // Outside acceptance mode EndGainsTable is never assigned and stays null.
                CurrentGainsTable = new GainsTableViewModel(
	                StringService,
	                CyveZoDialogService,
	                SectionReportType,
	                EarSide,
	                uiProgram,
	                GainsTableType.CurrentGains,
	                preferenceService,
	                configMan,
	                sessionProperties,
	                fittingAPISatisfy, 
                    featuresHandler);
            }
        }
        #endregion
    }
}
