/*
 * Builds the print-section data for a session's paired accessories. The constructor checks its
 * arguments, stores the session, then fills a list of localized accessory names with counts, sets
 * the section and count headers through the inherited string lookup, and decides whether the
 * section shows. The list and headers are computed once at construction, while the left and right
 * flags are read from the session on every access.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Common.Validation;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.Library.StringService;

    public class AccessoriesPrintSectionViewModel : PrintSectionViewModelBase
    {
        #region Member Variables

        private ISession _Session;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #endregion

        #region Constructors

        public AccessoriesPrintSectionViewModel(IStringServiceManager strService, ISession session, bool isSectionVisible)
            : base(strService)
        {
            // Checks both arguments against null before the setup calls below, which all read
            // _Session.
            _Validator.VerifyParamsNonNull(strService, session);

            _Session = session;

            SetPairedAcessories();
            SetAccessoryHeaders();
            SetAccessorySectionVisibility(isSectionVisible);
        }

        #endregion

        #region Properties

        public ObservableCollection<Tuple<ObjectName, int>> PairedAccessories { get; private set; }

        public ObjectName AccessoryCountHeader { get; private set; }

        public bool ShowLeftAccessories
        {
            // Not cached; each read reflects the session's current state.
            get { return _Session.LeftProductActivated; }
        }

        public bool ShowRightAccessories
        {
            get { return _Session.RightProductActivated; }
        }

        #endregion

        #region Private Methods

        private void SetPairedAcessories()
        {
            PairedAccessories = new ObservableCollection<Tuple<ObjectName, int>>();

            // Unpaired accessories are dropped before grouping by Type. For example, two paired
            // remote controls, one paired streamer and one unpaired streamer give two entries:
            // (remote control name, 2) and (streamer name, 1).
            var groupedAccessories = _Session.Accessories
                .Where(a => a.IsPaired)
                .GroupBy(a => (a.Type));

            groupedAccessories.ToList().ForEach(a => PairedAccessories.Add(new Tuple<ObjectName,int>(GetAccessoryString(a.Key), a.Count())));
        }

        /// <summary>
        /// Any type not handled by the switch leaves the name null, so its group still appears in
        /// PairedAccessories but with a null label.
        /// </summary>
        private ObjectName GetAccessoryString(FuseAccessoryType accessoryType)
        {
            ObjectName accessoryName = null;
            switch (accessoryType)
            {
                case FuseAccessoryType.RemoteControl:
                    accessoryName = GetString(LocalStrings.RemoteControl);
                    break;
                case FuseAccessoryType.BTB:
                    accessoryName = GetString(LocalStrings.BluetoothBridge);
                    break;
                case FuseAccessoryType.SAS:
                    accessoryName = GetString(LocalStrings.Streamers);
                    break;
                case FuseAccessoryType.SpouseMicrophone:
                    accessoryName = GetString(LocalStrings.MiniMic);
                    break;
                case FuseAccessoryType.BLE:
                    accessoryName = GetString(LocalStrings.BLE);
                    break;
            }

            return accessoryName;
        }

        private void SetAccessorySectionVisibility(bool isSectionVisible)
        {
            SectionVisibility = Visibility.Collapsed;

            // The section shows only when the caller allows it and at least one accessory is
            // paired. An empty or all-unpaired accessory list keeps it collapsed even if
            // isSectionVisible is true.
            if (_Session.Accessories.Any(a => a.IsPaired) && isSectionVisible)
            {
                SectionVisibility = Visibility.Visible;
            }
        }

        private void SetAccessoryHeaders()
        {
            SectionHeader = GetString(LocalStrings.Accessories);
            AccessoryCountHeader = GetString(LocalStrings.NumberOfAccessories);
        }

        #endregion

        #region String Constants

        /// <summary>
        /// These are keys passed to GetString, not display text.
        /// </summary>
        private static class LocalStrings
        {
            public const string RemoteControl = "3867";
            public const string Streamers = "3866";
            public const string BluetoothBridge = "3868";
            public const string BLE = "3759";
            public const string MiniMic = "6747";
            public const string Accessories = "3758";
            public const string NumberOfAccessories = "8857";
        }

        #endregion
    }
}
