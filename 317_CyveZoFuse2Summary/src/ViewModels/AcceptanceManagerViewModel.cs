/*
 * Fills a summary report table with adaptation status rows for one ear, using values read from the
 * fitting API handler. The table is first built in the constructor and is rebuilt by
 * InitializeAsync through GenerateTableRows. Initialize registers the runtime strings and
 * subscribes to combined-report preview events. On a preview, the section type is switched to the
 * previewed section's type for one rebuild and then restored, which decides whether the
 * average-use row appears. Dispose removes the subscription and the string registration.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class AcceptanceManagerViewModel : TableSectionViewModel
    {
        internal static class RunTimeStringIDs
        {
            public const string ADAPTATION = "8008";
            public const string AVERAGE_DAILY_USE_HOURS = "9121";
            public const string DURATION_WEEKS_DAYS = "9120";
            public const string ON = "5302";
            public const string OFF = "5952";
            public const string NOT_ENABLED = "8027";
            public const string WEEKS = "9611";
            public const string DAYS = "9612";
        }

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISatisfyHandler _fittingAPISatisfyHandler;
        /// <summary>
        /// Section type used by the row rules. It normally equals _PrintReportSectionType, but
        /// holds the previewed section's type while OnPreviewSection runs.
        /// </summary>
        private SectionType _SectionType;
        /// <summary>
        /// Section type given at construction, kept so OnPreviewSection can restore _SectionType
        /// after a preview rebuild.
        /// </summary>
        private SectionType _PrintReportSectionType;
        private SubscriptionToken _PreviewSectionToken;

        public AcceptanceManagerViewModel(IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType,
            SectionType sectionType,
            EarSide earSide,
            IFittingAPISatisfyHandler fittingAPISatisfyHandler,
            IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _fittingAPISatisfyHandler = fittingAPISatisfyHandler;
            _EventAggregator = eventAggregator;
            _PrintReportSectionType = _SectionType = sectionType;
            // Rows are built here, so the table has content before InitializeAsync runs.
            BuildAcceptanceManagerTable();
        }

        public override void Initialize()
        {
            // The flag makes repeated calls do nothing until Dispose clears it.
            if (!IsInitialized)
            {
                base.Initialize();

                // The filter passes only PreviewSection actions, so other combined-report actions
                // never reach OnPreviewSection. The token is kept so Dispose can unsubscribe.
                _PreviewSectionToken = _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Subscribe(
                    p => OnPreviewSection(p).Await(), p => p.ActionType == CombinedReportActionType.PreviewSection);

                AddStrings(typeof(RunTimeStringIDs));
                IsInitialized = true;
            }
        }

        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();

                await GenerateTableRows();

                IsInitializedAsync = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // The token is null when Initialize never ran or the event was unavailable, and then
            // there is nothing to unsubscribe.
            if (_PreviewSectionToken != null)
            {
                _EventAggregator.GetEvent<CombinedReportSectionEvent>()?.Unsubscribe(_PreviewSectionToken);
                _PreviewSectionToken = null;
            }
            
            RemoveStrings(typeof(RunTimeStringIDs));
            IsInitialized = false;
        }

        protected override Task GenerateTableRows()
        {
            // Rows are rebuilt synchronously, so the returned task is already complete.
            BuildAcceptanceManagerTable();

            return Task.CompletedTask;
        }
        private void BuildAcceptanceManagerTable()
        {
            // With no handler, the existing rows are left as they are, not cleared.
            if (_fittingAPISatisfyHandler != null)
            {
                TableViewModel.TableRows.Clear();

                // There are three cases. Enabled gives an On row, a duration row and possibly an
                // average-use row. Available but not enabled gives a single Off row. Neither
                // leaves the table empty.
                if (_fittingAPISatisfyHandler.IsSatisfyEnabled(EarSide))
                {
                    TableRowViewModel rowSatisfy = new TableRowViewModel()
                    {
                        RowHeader = GetString(RunTimeStringIDs.ADAPTATION),
                        Values = new List<object> { GetString(RunTimeStringIDs.ON) }
                    };

                    TableViewModel.TableRows.Add(rowSatisfy);

                    TableRowViewModel rowSatisfyDuration = new TableRowViewModel()
                    {
                        RowHeader = GetString(RunTimeStringIDs.DURATION_WEEKS_DAYS),
                        Values = new List<object> { new ObjectName(-1, GetSatisfyWeeksAndDays()) }
                    };

                    TableViewModel.TableRows.Add(rowSatisfyDuration);
                    
                    // Average daily use is shown for a combined report unless the section is
                    // Patient, and for any other report type except Patient. For example, a
                    // combined report previewing a Patient section drops this row.
                    if ((this.SectionReportType == SummaryReportType.CombinedReport && _SectionType != SectionType.Patient)
                        || (this.SectionReportType != SummaryReportType.CombinedReport && this.SectionReportType != SummaryReportType.Patient))
                    {
                        TableRowViewModel rowAverage = new TableRowViewModel()
                        {
                            RowHeader = GetString(RunTimeStringIDs.AVERAGE_DAILY_USE_HOURS),
                            Values = new List<object> { new ObjectName(-1, _fittingAPISatisfyHandler.GetSatisfyPerDayHours(EarSide).ToString()) }
                        };

                        TableViewModel.TableRows.Add(rowAverage);
                    }
                }
                else if (_fittingAPISatisfyHandler.IsSatisfyAvailable(EarSide))
                {
                    TableRowViewModel rowSatisfyOff = new TableRowViewModel()
                    {
                        RowHeader = GetString(RunTimeStringIDs.ADAPTATION),
                        Values = new List<object> { GetString(RunTimeStringIDs.OFF) }
                    };

                    TableViewModel.TableRows.Add(rowSatisfyOff);
                }
            }
        }

        private string GetSatisfyWeeksAndDays()
        {
            string satisfyDurationString = string.Empty;
            decimal week;
            decimal days;

            // Days round up: a duration of 100 with DefaultPerDayHours of 8 gives 12.5, so 13
            // days, which splits into 1 week and 6 days. A zero DefaultPerDayHours makes the
            // decimal division throw DivideByZeroException.
            decimal actualSatisfyDuration = _fittingAPISatisfyHandler.GetSatisfyDuration(EarSide);          
            //calculate number of days
            days = Math.Ceiling(actualSatisfyDuration / _fittingAPISatisfyHandler.DefaultPerDayHours);
            //calculate number of weeks
            week = Math.Floor(days / 7);
            //get remaining days
            days = days % 7;
            // The text is the week count, the weeks label, the remaining day count and the days
            // label, separated by single spaces.
            satisfyDurationString = week.ToString() + " " + GetString(RunTimeStringIDs.WEEKS)?.ToString() + " " + days.ToString() + " " + GetString(RunTimeStringIDs.DAYS).ToString();

            return satisfyDurationString;
        }

        private async Task OnPreviewSection(CombinedReportSectionEventData data)
        {
            if(data != null)
            {
                // The previewed section's type only affects the average-use rule in
                // BuildAcceptanceManagerTable.
                _SectionType = data.Section.SectionType;
                if (TableViewModel?.TableRows != null)
                {
                    TableViewModel.TableRows.Clear();
                    await GenerateTableRows();
                }
                // Restored after the awaited rebuild, so later rebuilds use the constructed
                // section type again.
                _SectionType = _PrintReportSectionType;
            }
        }
    }
}
