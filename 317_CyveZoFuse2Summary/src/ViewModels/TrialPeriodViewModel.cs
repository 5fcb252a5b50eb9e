/*
 * Shows, as a single table row, the date on which the pin-code trial period ends for one ear side,
 * or an N/A value when no end date applies. Initialize subscribes to save-completed and
 * connection-status events, InitializeAsync builds the row, and either event rebuilds it. The
 * remaining days come from a saved trial timestamp or, failing that, the hearing-instrument
 * timestamp, subtracted from a trial length read from preferences. Dispose removes the registered
 * strings and the event subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using static CyveZo.Fuse2.Summary.ViewModels.TrialPeriodViewModel.RunTimeStringIDs;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class TrialPeriodViewModel : TableSectionViewModel
    {
        /// <summary>
        /// Trial length in days, used when the "PinCodeTrialDays" preference is missing or not an
        /// integer.
        /// </summary>
        private const int TRIAL_PERIOD = 28;

        #region private members
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IPreferenceService _PreferenceService;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        #endregion private members

        #region public methods

        public TrialPeriodViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType,
            EarSide earSide, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPILockUnlockHandler lockUnlockHandler,
                            IPreferenceService preferenceService, IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            AddStrings(typeof(RunTimeStringIDs));
            _SessionProperties = sessionProperties;
            _LockUnlockHandler = lockUnlockHandler;
            _PreferenceService = preferenceService;
            _EventAggregator = eventAggregator;
        }

        public override void Initialize()
        {
            base.Initialize();
            SubscribeToEvents();
        }

        /// <summary>
        /// Rows are built here rather than in Initialize; Initialize only subscribes to the events
        /// that trigger later rebuilds.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await GenerateTableRows();
        }

        #endregion

        #region protected Methods

        /// <summary>
        /// Nothing is done unless the "UsePinCode" preference is true, and in that case any rows
        /// already in the table are left as they are.
        /// </summary>
        protected override Task GenerateTableRows()
        {
            var usePinCode = _PreferenceService.GetValue<bool>("UsePinCode");

            if (usePinCode)
            {
                TableRowViewModel pinCodeExpirationRow = new TableRowViewModel();
                pinCodeExpirationRow.RowHeader = GetString(TRIAL_PERIOD_ENDS_STRING_ID);

                // With no session properties handler the side counts as not connected, which gives
                // N/A.
                var isConnected = _SessionProperties?.GetIsConnected(EarSide) ?? false;

                var currentpinCode = _LockUnlockHandler.GetPinCode(EarSide);
                var pinCodeTrial = _LockUnlockHandler.GetPinCodeTrialPeriod(EarSide);

                // A null or zero pin code, a trial value of 0 or 2, no days left, or no connection
                // all produce N/A instead of a date.
                if (currentpinCode is null or 0 || pinCodeTrial == 0 || pinCodeTrial == 2 || IsPinExpired() || !isConnected)
                {
                    pinCodeExpirationRow.Values = new List<object> { GetString(NA_STRING_ID) };
                }
                else
                {
                    // The end date is now plus the fractional days left, in UTC, formatted with
                    // the current culture's short date; with 28 trial days and a timestamp 10.5
                    // days old, 17.5 days are left, so the date shown is 17.5 days from now.
                    pinCodeExpirationRow.Values = new List<object> 
                    { 
                        new ObjectName(-1, System.DateTime.UtcNow.AddDays(NumberOfDaysLeftOnTrial()).ToShortDateString())
                    };
                }

                // Clearing before adding keeps the table at exactly one row across repeated
                // rebuilds from the event handlers.
                if (TableViewModel.TableRows.Any())
                {
                    TableViewModel.TableRows.Clear();
                }

                TableViewModel.TableRows.Add(pinCodeExpirationRow);
            }

            return Task.CompletedTask;
        }

        #endregion

        #region private methods

        /// <summary>
        /// With no event aggregator the view model still works but is never rebuilt after a save or
        /// a change in connection status.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator is null)
            {
                return;
            }

            _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(HandleSaveCompletedEvent);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatusChanged);
        }

        private void UnsubscribeToEvents()
        {
            if (_EventAggregator is null)
            {
                return;
            }

            _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(HandleSaveCompletedEvent);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatusChanged);

        }

        private void HandleSaveCompletedEvent(System.EventArgs eventArgs)
        {
            GenerateTableRows().Await();
        }

        /// <summary>
        /// Only connection changes that include this view model's side trigger a rebuild.
        /// </summary>
        private void HandleConnectionStatusChanged(EarSide obj)
        {
            if (!obj.ContainsSide(EarSide))
            {
                return;
            }

            GenerateTableRows().Await();
        }

        private bool IsPinExpired()
        {
            return NumberOfDaysLeftOnTrial() <= 0;
        }

        /// <summary>
        /// The saved trial timestamp takes precedence over the hearing-instrument timestamp; if
        /// neither exists the result is 0, which IsPinExpired treats as expired.
        /// </summary>
        private double NumberOfDaysLeftOnTrial()
        {
            var daysLeft = 0d;
            if (_LockUnlockHandler.GetPinCodeTrialSavedTimestamp(EarSide) is { } pinCodeTrialTimestamp)
            {
                daysLeft = NumberOfTrialDays() - System.DateTimeOffset.UtcNow.Subtract(pinCodeTrialTimestamp).TotalDays;
             
            }
            else if (_SessionProperties?.GetHITimestamp(EarSide) is { } hiExportTimeStamp)
            {
                daysLeft = NumberOfTrialDays() - System.DateTimeOffset.UtcNow.Subtract(hiExportTimeStamp).TotalDays;
            }
            
            return daysLeft;
        }

        /// <summary>
        /// The preference value must parse as an integer; otherwise, as when it is absent,
        /// TRIAL_PERIOD is used.
        /// </summary>
        private int NumberOfTrialDays()
        {
            var preference = _PreferenceService.GetPreference("PinCodeTrialDays");

            if (preference is not null && int.TryParse(preference.Value, out var trialDays))
            {
                return trialDays;
            }

            return TRIAL_PERIOD;
        }

        #endregion

        #region IDisposable implementaion
        /// <summary>
        /// Unsubscribing here matches the subscriptions made in Initialize, so the handlers stop
        /// rebuilding rows after disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            RemoveStrings(typeof(RunTimeStringIDs));
            UnsubscribeToEvents();
        }
        #endregion

        internal static class RunTimeStringIDs
        {
            public const string TRIAL_PERIOD_ENDS_STRING_ID = "3104";
            public const string NA_STRING_ID = "2881";
        }
    }
}
