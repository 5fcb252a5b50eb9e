/*
 * Shows the clinic information section. It builds a list from the preference service: the clinic
 * name, address and phone preferences, followed by a logo bitmap. Initialize subscribes once to
 * save events for the clinic information section and reloads the list on every call. On save,
 * CanSave true publishes that a patient section was saved. Otherwise the three text preferences
 * are reset to their last saved values and the list is rebuilt. Dispose removes the strings and
 * the subscription.
 */
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Summary.Events;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.XPlatform.Common;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class ClinicInfoViewModel : SectionContentListViewModel
    {
        #region Resources
        internal static class RunTimeStringIDs
        {
            // Strings from SummaryScreen RunTimeString.properties
            public const string NAME = "3003";
            public const string ADDRESS = "3138";
            public const string PHONE_NUMBER = "9571";
        }
        #endregion Resource

        #region Fields
        private readonly IPreferenceService _PreferenceService;
        private readonly IEventAggregator _EventAggregator;
        #endregion Fields

        #region C'tor
        public ClinicInfoViewModel(IStringServiceManager stringService
            , ICyveZoDialogService cyvezoDialogService
            , IPreferenceService preferenceService
            , IEventAggregator eventAggregator
            , SummaryReportType sectionReportType
            , EarSide earSide) : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _PreferenceService = preferenceService;
            _EventAggregator = eventAggregator;
        }
        #endregion C'tor

        #region Public Members
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));

                // The filter limits the handler to save events for the clinic information section.
                _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Subscribe(OnSaveClinicData, x => x.ReportSectionId == CombinedReportSectionId.ClinicInformation);
                IsInitialized = true;
            }
            // Called on every Initialize, so preference changes made elsewhere appear when the
            // section is shown again.
            LoadPreferences();
        }

        public override void Dispose()
        {
            base.Dispose();
            RemoveStrings(typeof(RunTimeStringIDs));
            _EventAggregator?.GetEvent<CombinedReportSaveEvent>()?.Unsubscribe(OnSaveClinicData);
        }
        #endregion Pbulic Members

        #region Private Members
        private void LoadPreferences()
        {
            // With no preference service the list stays empty. Otherwise it holds exactly four
            // items, in the order name, address, phone, logo.
            ListViewModel items = new ListViewModel();
            if (_PreferenceService != null)
            {
                items.Add(_PreferenceService.GetPreference("ClinicName"));
                items.Add(_PreferenceService.GetPreference("ClinicAddress"));
                items.Add(_PreferenceService.GetPreference("ClinicPhone"));

                // The logo value is either a path to an existing file or, otherwise, treated as
                // Base64 image data; text that is neither leaves the logo empty.
                string logo = _PreferenceService.GetValue<string>("ClinicLogo");
                BitmapSource logoBitmap = null;

                if (!string.IsNullOrEmpty(logo))
                {
                    if (File.Exists(logo))
                    {
                        // The file path is passed straight to the image as its URI.
                        logoBitmap = new BitmapImage(new Uri(logo));
                    }
                    else
                    {
                        try
                        {
                            byte[] logoBytes = Convert.FromBase64String(logo);
                            logoBitmap = (BitmapSource)new ImageSourceConverter().ConvertFrom(logoBytes);
                        }
                        catch (FormatException)
                        {
                            logoBitmap = null;
                        }
                    }
                }
                // The logo is added even when null, so its position in the list does not shift.
                items.Add(logoBitmap);
            }
            ItemsList = items;
         }

        private void OnSaveClinicData(CombinedReportSaveEventData data)
        {
            if(data != null)
            {
                if(data.CanSave)
                {
                    _EventAggregator.GetEvent<CombinedReportHasPatientSectionsEvent>()?.Publish(new CombinedReportHasPatientSectionsEventData(true));
                }
                else
                {
                    // Cancelling discards unsaved edits by copying each preference's last saved
                    // value back into its edit value.
                    Preference name = _PreferenceService.GetPreference("ClinicName");
                    Preference address = _PreferenceService.GetPreference("ClinicAddress");
                    Preference phone = _PreferenceService.GetPreference("ClinicPhone");

                    name.EditValue = name.LastSavedValue;
                    address.EditValue = address.LastSavedValue;
                    phone.EditValue = phone.LastSavedValue;
                    // Rebuilds the list so it shows the restored values.
                    LoadPreferences();
                }
            }
        }
        #endregion Private Members
    }
}
