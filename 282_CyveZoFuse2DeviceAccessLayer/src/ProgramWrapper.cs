using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// One hearing instrument program of one ear, as DevicePrograms lists it: its properties by
    /// name, its commands, and its place in the program list.
    /// </summary>
    internal class ProgramWrapper : IProgramWrapper
    {
        private readonly DevicePrograms _DevicePrograms;
        private readonly Dictionary<string, PropertyWrapper> _Properties = new Dictionary<string, PropertyWrapper>();

        internal ProgramWrapper(DevicePrograms devicePrograms, HearingInstrumentProgram program, EarSide side, int programIndex, bool isJallerixPresetProgram)
        {
            _DevicePrograms = devicePrograms;
            Program = program;
            Side = side;
            ProgramIndex = programIndex;
            IsJallerixPresetProgram = isJallerixPresetProgram;
        }

        /// <summary>
        /// The wrapped program; null once the program was deleted from the instrument.
        /// </summary>
        internal HearingInstrumentProgram Program { get; set; }

        /// <summary>
        /// True for a program the fitting software placed in one of the preset slots.
        /// </summary>
        internal bool IsJallerixPresetProgram { get; set; }

        public EarSide Side { get; }

        public int ProgramIndex { get; set; }

        /// <summary>
        /// Normal programs sit in the normal presets, accessory programs in the auto presets; any
        /// other mode is no preset type and is refused with an ArgumentException.
        /// </summary>
        public ProgramPresetMode ProgramPresetType
        {
            get
            {
                switch (Program?.PresetType)
                {
                    case PresetType.NormalPreset:
                        return ProgramPresetMode.Normal;
                    case PresetType.AutoPreset:
                        return ProgramPresetMode.AutoProgram;
                    default:
                        return ProgramPresetMode.Offline;
                }
            }
            set
            {
                switch (value)
                {
                    case ProgramPresetMode.Normal:
                        Program.PresetType = PresetType.NormalPreset;
                        break;
                    case ProgramPresetMode.AutoProgram:
                        Program.PresetType = PresetType.AutoPreset;
                        break;
                    case ProgramPresetMode.Offline:
                        Program.PresetType = PresetType.Offline;
                        break;
                    default:
                        throw new ArgumentException($"No preset type for {value}", nameof(value));
                }
            }
        }

        /// <summary>
        /// Empty without a program; a null or empty name is not set.
        /// </summary>
        public string Name
        {
            get { return Program?.Name ?? string.Empty; }
            set
            {
                if (Program != null && !string.IsNullOrEmpty(value))
                {
                    Program.Name = value;
                }
            }
        }

        public void ClearDirty()
        {
            Program?.ClearDirty();
        }

        public bool PropertyExist(string propertyID)
        {
            return Program != null && propertyID != null && Program.Properties.ContainsKey(propertyID);
        }

        /// <summary>
        /// The same wrapper for each call with one name; null when the program has no such property.
        /// </summary>
        public IPropertyWrapper GetProperty(string propertyID)
        {
            if (!PropertyExist(propertyID))
            {
                return null;
            }

            if (!_Properties.TryGetValue(propertyID, out PropertyWrapper property))
            {
                property = new PropertyWrapper(Program.Properties[propertyID], Side);
                _Properties.Add(propertyID, property);
            }

            return property;
        }

        public bool CommandExist(string commandName)
        {
            return Program != null && commandName != null && Program.Commands.ContainsKey(commandName);
        }

        /// <summary>
        /// Runs the command through DevicePrograms, on the instrument of this side.
        /// </summary>
        public Task<object> ExecuteCommandAsync(string commandName, params object[] parameters)
        {
            return _DevicePrograms.ExecuteCommand(Side, Program, commandName, parameters);
        }

        /// <summary>
        /// Runs the command on the program held in memory, without the instrument.
        /// </summary>
        public Task<object> ExecuteCommandOffline(string commandName, params object[] parameters)
        {
            return Task.Run(() => Program.Commands[commandName].Execute(parameters));
        }

        /// <summary>
        /// Writes the brand name into the program's Brand property when it has one that differs.
        /// </summary>
        public void SetBLEDeviceBrandName(string brandName)
        {
            if (Program != null && !string.IsNullOrEmpty(brandName) && Program.Properties.ContainsKey("Brand") &&
                Program.Properties["Brand"].Value?.ToString() != brandName)
            {
                Program.Properties["Brand"].Value = brandName;
            }
        }

        /// <summary>
        /// Detaches the property wrappers from the program before the wrapper is dropped.
        /// </summary>
        internal void Clear()
        {
            foreach (PropertyWrapper property in _Properties.Values)
            {
                property.ClearEventBinding();
            }
            _Properties.Clear();
        }
    }
}
