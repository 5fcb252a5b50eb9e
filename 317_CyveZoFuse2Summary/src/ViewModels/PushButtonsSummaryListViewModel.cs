/*
 * Builds the push-button rows of a summary report section for one ear side. The constructor
 * registers the string IDs below, reads the press-type-to-event mapping from the session
 * properties handler and fills PushButtonList immediately. Each row is built by walking every
 * ButtonPressTypes value and looking it up in that mapping. GetButtonEventName turns the mapped
 * event into a localized label, and GetPressTypeName does the same for the press type. Dispose
 * empties the mapping and disposes and releases the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using static CyveZo.Fuse2.Summary.ViewModels.PushButtonsSummaryListViewModel.RunTimeStringIDs;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class PushButtonsSummaryListViewModel: ReportSectionBase
    {
        #region members
        /// <summary>
        /// Maps a press type to a pair: a number shown in the second column, and the button event
        /// assigned to that press.
        /// </summary>
        private readonly Dictionary<ButtonPressTypes, System.Tuple<int,ButtonEvents>> _PushButtonEvents;
        private readonly EarSide _EarSide;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        #endregion

        public ObservableCollection<Tuple<ObjectName, string, ObjectName>> PushButtonList { get; set; }
        public PushButtonsSummaryListViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, 
            EarSide earSide, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPICrosBiCrosHandler crosBiCrosHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            AddStrings(typeof(RunTimeStringIDs));

            _EarSide = earSide;
            // The mapping is read once, here, and the list is built from it only in this
            // constructor, so a later change in the session is not reflected in this instance.
            _PushButtonEvents = sessionPropertiesHandler.GetButtonEventMappings(earSide);
            _CrosBiCrosHandler = crosBiCrosHandler;

            // Runs after the fields are set, because building the list reads _PushButtonEvents and
            // _CrosBiCrosHandler.
            CreatePushButtonList();
        }

        private void CreatePushButtonList()
        {
            PushButtonList = new ObservableCollection<System.Tuple<ObjectName, string, ObjectName>>();

            // Every enum value is visited in declaration order, so rows appear in that order, and
            // a press type missing from the mapping yields no row.
            IEnumerable<ButtonPressTypes> pressTypes = System.Enum.GetValues(typeof(ButtonPressTypes)).Cast<ButtonPressTypes>();
            foreach (ButtonPressTypes pressType in pressTypes)
            {
                var eventKVP = GetButtonEventName(_PushButtonEvents, pressType);
                var pressTypeName = GetPressTypeName(pressType);
                // GetButtonEventName always returns a tuple, so this test in effect keeps only
                // press types that are mapped and whose event has a label in its switch; unmatched
                // events leave the label null and are skipped.
                if (eventKVP != null && eventKVP.Item2 != null)
                {
                    // Row layout is (event label, number, press-type label); a number of zero or
                    // below, including the int.MinValue default, shows as empty, so ShortPush
                    // mapped to (2, ProgramChange) gives (ProgramShift text, "2", ShortPush text),
                    // while (0, Mute) gives (Mute text, "", ShortPush text).
                    PushButtonList.Add(new System.Tuple<ObjectName, string, ObjectName>(eventKVP?.Item2,
                                                                        eventKVP != null && eventKVP.Item1 <= 0 ? string.Empty : eventKVP.Item1.ToString(), pressTypeName));
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Clears the dictionary obtained from the session properties handler in the
            // constructor.
            _PushButtonEvents?.Clear();

            if (PushButtonList != null)
            {
                PushButtonList.DisposeList();
                // Setting the list to null makes a second Dispose call skip this block.
                PushButtonList = null;
            }
        }

        #region private methods

        /// <summary>
        /// Press types without a case here return null, and such a row then carries a null
        /// press-type label.
        /// </summary>
        private ObjectName GetPressTypeName(ButtonPressTypes pressType)
        {
            ObjectName ObjectNameToReturn = null;

            switch(pressType)
            {
                case ButtonPressTypes.ShortPush:
                    ObjectNameToReturn = GetString(ShortPush);
                    break;
                case ButtonPressTypes.LongPush:
                    ObjectNameToReturn = GetString(LongPush);
                    break;
                case ButtonPressTypes.ShortPressUp:
                    ObjectNameToReturn = GetString(ShortPressUp);
                    break;
                case ButtonPressTypes.ShortPressDown:
                    ObjectNameToReturn = GetString(ShortPressDown);
                    break;
                case ButtonPressTypes.LongPressUp:
                    ObjectNameToReturn = GetString(LongPressUp);
                    break;
                case ButtonPressTypes.LongPressDown:
                    ObjectNameToReturn = GetString(LongPressDown);
                    break;
                case ButtonPressTypes.HIVC:
                    ObjectNameToReturn = GetString(VolumeControl);
                    break;
            }

            return ObjectNameToReturn;
        }

        /// <summary>
        /// When the press type is not mapped, or the dictionary is null, the result is
        /// (int.MinValue, null).
        /// </summary>
        private Tuple<int, ObjectName> GetButtonEventName(Dictionary<ButtonPressTypes, System.Tuple<int, ButtonEvents>> pushButtonEvents, ButtonPressTypes pressType)
        {
            int value = int.MinValue;
            ObjectName property = null;

            if (pushButtonEvents != null && pushButtonEvents.TryGetValue(pressType, out var buttonEvent))
            {
                value = buttonEvent.Item1;
                switch (buttonEvent.Item2)
                {
                    case ButtonEvents.EventNone:
                        property = GetString(None);
                        break;
                    case ButtonEvents.ProgramChange:
                        property = GetString(ProgramShift);
                        break;
                    case ButtonEvents.StreamerActivation:
                        property = GetString(Streamer);
                        break;
                    case ButtonEvents.CrosVolumeUp:
                        // On the side where IsTxSide is true the CROS label is used; on the other
                        // side the same event reads as an ordinary volume-up.
                        property = _CrosBiCrosHandler.IsTxSide(EarSide) ? GetString(CrosUp) : GetString(VolumeUp);
                        break;
                    case ButtonEvents.CrosVolumeDown:
                        property = _CrosBiCrosHandler.IsTxSide(EarSide) ? GetString(CrosDown) : GetString(VolumeDown);
                        break;
                    case ButtonEvents.VolumeUp:
                        // The label for VolumeUp depends on the press direction: ShortPressDown or
                        // LongPressDown mapped to VolumeUp shows the VolumeDown text, up presses
                        // show VolumeUp, and any other press type, such as ShortPush, shows
                        // VolumeChange.
                        switch(pressType)
                        {
                            case ButtonPressTypes.ShortPressDown:
                            case ButtonPressTypes.LongPressDown:
                                property = GetString(VolumeDown);
                                break;
                            case ButtonPressTypes.ShortPressUp:
                            case ButtonPressTypes.LongPressUp:
                                property = GetString(VolumeUp);
                                break;
                            default: 
                                property = GetString(VolumeChange);
                                break;
                        }
                        break;
                    case ButtonEvents.Mute:
                        property = GetString(Mute);
                        break;
                    case ButtonEvents.VolumeDown:
                        // The VolumeDown event is labelled as a minimum setting, either
                        // MinimumCros or MinVolume depending on the side.
                        property = _CrosBiCrosHandler.IsTxSide(EarSide) ? GetString(MinimumCros) : GetString(MinVolume);
                        break;
                    case ButtonEvents.VoiceCommandActivation:
                        property = GetString(VoiceCommandActivation);
                        break;
                        
                } // end switch
            }

            return new Tuple<int, ObjectName>(value, property);
        }

        #endregion
        /// <summary>
        /// String IDs registered with the string service by AddStrings in the constructor and
        /// resolved through GetString.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string RIGHT = "7618";
            public const string LEFT = "7619";
            public const string PROGRAM = "2908";
            public const string ShortPush = "5712";
            public const string LongPush  = "5713";
            public const string ShortPressUp = "5715";
            public const string LongPressUp = "5716";
            public const string ShortPressDown = "5779";
            public const string LongPressDown = "5780";
            public const string VolumeControl = "8653";
            public const string None = "2861";
            public const string Streamer = "5710";
            public const string ProgramShift = "5709";
            public const string VolumeUp = "8726";
            public const string VolumeDown = "8727";
            public const string VolumeChange = "5714";
            public const string Mute = "8411";
            public const string MinVolume = "8410";
            public const string VoiceCommandActivation = "10487";
            public const string CrosUp = "11005";
            public const string CrosDown = "11006";
            public const string MinimumCros = "11094";
        }
    }
}
