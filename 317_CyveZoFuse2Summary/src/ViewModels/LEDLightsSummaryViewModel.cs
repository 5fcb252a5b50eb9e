using System;
using System.Collections.Generic;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// View Model responsible for LED lights section of Summary
/// </summary>
public class LEDLightsSummaryViewModel : ReportSectionBase
{

    /// <summary>
    /// Led light option string for summary display
    /// </summary>
    public ObjectName LedLightOptionValue { get; }

    /// <summary>
    /// LED light pattern option list for summary
    /// </summary>
    public List<LEDLightPatternListModel> LEDLightList { get; set; }

    /// <summary>
    /// Led
    /// </summary>
    /// <param name="stringService"></param>
    /// <param name="cyvezoDialogService"></param>
    /// <param name="sectionReportType"></param>
    /// <param name="ledLightPattern"></param>
    /// <param name="earSide"></param>
    public LEDLightsSummaryViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType,
        LedLightPattern ledLightPattern, EarSide earSide)
        : base(stringService, cyvezoDialogService, sectionReportType, earSide)
    {
        // add the strings
        AddStrings(typeof(RunTimeStringIDs));
        // Any pattern other than ContinuousFeedback, including values added later, is shown as "Flash
        // once"; the option text is resolved once here and does not follow later pattern changes.
        LedLightOptionValue = GetString(ledLightPattern == LedLightPattern.ContinuousFeedback ? RunTimeStringIDs.ContinuousFlash : RunTimeStringIDs.FlashOnce);
        // Must run after AddStrings, since every title and row label below is looked up through
        // GetString.
        CreateLEDLightList();
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        // The list is cleared after the base dispose; LEDLightList is nullable afterwards, so
        // bindings must tolerate null.
        base.Dispose();
        LEDLightList?.Clear();
        LEDLightList = null;
    }
    /// <summary>
    /// Builds the fixed legend of light patterns: four titled groups, in the order startup, program
    /// change, volume, battery. The content does not depend on the chosen pattern or ear side.
    /// </summary>
    private void CreateLEDLightList()
    {
        // define the lists for each list
        var startupSignalList = new List<Tuple<ObjectName, IconTypes>>
        {
            new(GetString(RunTimeStringIDs.NormalStart),IconTypes.LEDNormalStart),
            new(GetString(RunTimeStringIDs.FlightMode),IconTypes.LEDFlightMode),
        };

        // Five rows: programs 1 to 4 plus the FM streamer, each with its own icon. Adding a
        // program means adding both a string ID and an icon type.
        var programsList = new List<Tuple<ObjectName, IconTypes>>
        {
            new(GetString(RunTimeStringIDs.ProgramOne),IconTypes.LEDProgram1 ),
            new(GetString(RunTimeStringIDs.ProgramTwo),IconTypes.LEDProgram2),
            new(GetString(RunTimeStringIDs.ProgramThree),IconTypes.LEDProgram3),
            new(GetString(RunTimeStringIDs.ProgramFour),IconTypes.LEDProgram4),
            new(GetString(RunTimeStringIDs.FMStreamer),IconTypes.LEDStreamer)
        };

        var volumeList = new List<Tuple<ObjectName, IconTypes>>
        {
            new(GetString(RunTimeStringIDs.VolumeUpDown),IconTypes.LEDVolumeUpDown),
            new(GetString(RunTimeStringIDs.VolumeLimit),IconTypes.LEDVolumeLimit)
        };


        // A single-row group; it is still a list so every group binds the same way.
        var batteryList = new List<Tuple<ObjectName, IconTypes>>
        {
            new(GetString(RunTimeStringIDs.LowBattery),IconTypes.LEDLowBattery)
        };
                        
        // add each list to a title
        LEDLightList = new List<LEDLightPatternListModel>
        {
            new ()
            {
                // Group order in this list is the display order in the report.
                LightPatternTitle = GetString(RunTimeStringIDs.StartupSignal),
                LEDLightPatternList = startupSignalList
            },
            new ()
            {
                LightPatternTitle = GetString(RunTimeStringIDs.ChangeProgram),
                LEDLightPatternList = programsList
            },
            new ()
            {
                LightPatternTitle = GetString(RunTimeStringIDs.ChangeVolume),
                LEDLightPatternList = volumeList
            },
            new ()
            {
                LightPatternTitle = GetString(RunTimeStringIDs.Battery),
                LEDLightPatternList = batteryList
            }

        };
    }


    /// <summary>
    /// The values are keys for the string service, not the text itself; the trailing comments give
    /// the expected text. LedLightOptions is registered with the rest through AddStrings even
    /// though this class never reads it.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string LedLightOptions ="11125"; //Led light options
        public const string FlashOnce = "10803"; // Flash once
        public const string ContinuousFlash = "10804"; // Continuous flash
        // Titles
        public const string StartupSignal = "6783"; // Startup signal
        public const string NormalStart = "10794"; // Normal startup
        public const string FlightMode = "10795"; // Flight mode
        public const string ChangeProgram = "5709";// Change program
        public const string ProgramOne = "6786"; // Program 1
        public const string ProgramTwo = "6787"; // Program 2
        public const string ProgramThree = "6788";// Program 3
        public const string ProgramFour = "6789"; // Program 4
        public const string FMStreamer = "6793"; // FM streamer 
        public const string ChangeVolume = "6790"; // Change volume
        public const string VolumeUpDown = "6791"; // Volume up/down
        public const string VolumeLimit = "10796"; // Volume limit
        public const string Battery = "3054";//Battery
        public const string LowBattery = "6792";// Low Battery

    }
}
