/*
 * Defines serializable parameter records for showing the module window, describing test signals,
 * probe calibration and system preparation. Display mode, position and subsystem choices are int
 * enums, while ShowModuleEX carries window handles as untyped Objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Privevex.IMC2.DataDefinitions
{
    /// <summary>
    /// ShowMode starts at 1, so default(ShowMode), and therefore the DisplayMode of a default
    /// ShowModule, is 0 and matches no member.
    /// </summary>
    [Serializable]
    public enum ShowMode : int
    {
        FullUI      = 1,
        ReducedUI   = 2,
        BasicUI     = 3,
        NoUI        = 4
    }

    [Serializable]
    public enum ModulePosition : int
    {
        Left    = 0,
        Top     = 1,
        Right   = 2,
        Bottom  = 3
    }

    [Serializable]
    public struct ShowModule
    {
        public ShowMode DisplayMode;
        public Rectangle Size;
    }

    [Serializable]
    public struct ShowModuleEX
    {
        public ShowMode ShowMode;
        public ModulePosition ModulePosition;
        public Object ServerWindowHandle;
        public Object ClientWindowHandle;
    }
 
    [Serializable]
    public class SignalProperties
    {
        public IEnumerable<SignalProperty> Properties;
    }

    /// <summary>
    /// A default SignalProperty has zero level and frequency limits and a null FrequencySpectrum;
    /// the spectrum reuses MeasurementPoint for its points.
    /// </summary>
    [Serializable]
    public struct SignalProperty
    {
        public TSignalType SignalType;
        public string SignalName;
        public int LevelSplMin;
        public int LevelSplMax;
        public int FrequencyMin;
        public int FrequencyMax;
        public IEnumerable<MeasurementPoint> FrequencySpectrum;
        public int RMSValue;
    }

    [Serializable]
    public struct ProbeCalibration
    {
        public ShowMode UIStatus;
        public TSide      Side;
    }

    /// <summary>
    /// Like ShowMode, both prepare-system enums start at 1, so a default PrepareSystem holds an
    /// unnamed zero in each field.
    /// </summary>
    public enum ShowModePrepareSystem : int
    {
        ReducedUI   = 1,
        NoUI        = 2
    }

    public enum SubSystemPrepareSystem : int
    {
        RealEar     = 1,
        Coupler     = 2
    }

    [Serializable]
    public struct PrepareSystem
    {
        public SubSystemPrepareSystem   SubSystem;
        public ShowModePrepareSystem    UIStatus;
    }
}
