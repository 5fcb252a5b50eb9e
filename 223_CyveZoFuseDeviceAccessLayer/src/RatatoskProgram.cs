using System;
using System.Linq;
using CyveZo.Ratatosk.Product;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Fuse.Library.StringService;
using System.Globalization;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Wraps one program of one instrument. Device operations run only when the instrument has a
    /// Channel; otherwise they do nothing or return a failure or null value.
    /// </summary>
    public class RatatoskProgram : IRatatoskProgram
    {
        #region Data Members
        RatatoskProduct _FittingInstrument;
        HearingInstrumentProgram _Program;
        #endregion

        #region Ctor

        /// <summary>
        /// Kept private so that every instance is tied to an instrument and a program.
        /// </summary>
        private RatatoskProgram()
        {
        }

        public RatatoskProgram(RatatoskProduct instrumentOnSide)
            : this(instrumentOnSide, ProgramType.SoundProcessing)
        {
        }

        public RatatoskProgram(RatatoskProduct instrumentOnSide, ProgramType type)
        {
            _FittingInstrument = instrumentOnSide;
            // Adds a new program to the instrument's program list rather than wrapping an existing
            // one.
            _Program = _FittingInstrument.InstrumentPrograms.CreateProgram(type);
        }

        public RatatoskProgram(RatatoskProduct instrumentOnSide, int indexOfProgram)
        {
            _FittingInstrument = instrumentOnSide;
            // Wraps a program already on the instrument, selected by its position in Programs.
            _Program = _FittingInstrument.HearingInstrument.Programs.ElementAt(indexOfProgram);
        }

        #endregion



        /// <summary>
        /// Gets the program preset mode on the program
        /// </summary>
        public ProgramPresetMode ProgramPresetType
        {
            get
            {
                ProgramPresetMode mode = ProgramPresetMode.Custom;
                // Directional and any preset type not listed here both map to Custom. Only Omni
                // yields OmniCustom, and only Unknown yields Unknown.
                switch (_Program.PresetType)
                {
                    case CyveZo.Ratatosk.Product.PresetType.Omni:
                        mode = ProgramPresetMode.OmniCustom;
                        break;
                    case CyveZo.Ratatosk.Product.PresetType.Directional:
                        mode = ProgramPresetMode.Custom;
                        break;
                    case CyveZo.Ratatosk.Product.PresetType.Unknown:
                        mode = ProgramPresetMode.Unknown;
                        break;
                    default:
                        break;
                }
                return mode;
            }
        }

        /// <summary>
        /// Gets the underlying instance of the Program
        /// </summary>
        internal CyveZo.Ratatosk.Product.HearingInstrumentProgram Program
        {
            get
            {
                return _Program;
            }
        }

        /// <summary>
        /// Gets or sets the Program name
        /// </summary>
        public string Name
        {
            get
            {
                // A missing program reads as an empty name rather than null.
                if (_Program == null)
                {
                    return string.Empty;
                }
                else
                {
                    return _Program.Name;
                }
            }
            set
            {
                // Null or empty names are ignored without error and the previous name is kept.
                if (_Program != null && !string.IsNullOrEmpty(value))
                {
                    _Program.Name = value;
                }
            }
        }


        #region Methods


        /// <summary>
        /// Reads the program from the instrument
        /// </summary>
        public void Read()
        {
            // Read only performed on instruments
            if (_FittingInstrument.Channel != null)
            {
                RatatoskInstrumentPrograms.Read(_Program, _FittingInstrument.Channel);
                // The comm device is unlocked only after a call made on the channel. The offline
                // path never calls UnlockCommDevice.
                DeviceManager.UnlockCommDevice();
            }
        }


        /// <summary>
        /// Deletes the given program from a user's list of programs
        /// </summary>
        public void Delete()
        {
            // This wrapper still holds the deleted program afterwards, so later calls act on a
            // program that is no longer in the list.
            _FittingInstrument.InstrumentPrograms.DeleteProgram(_Program);
        }

        /// <summary>
        /// Attempts to Start the given program on the instrument
        /// </summary>
        public CommunicationStatusMessage Start()
        {
            // GeneralFailure is returned as is when there is no channel, so an offline instrument
            // always reports failure.
            CommunicationStatusMessage Status = CommunicationStatusMessage.GeneralFailure;
            // Start only valid when instrument is on side
            if (_FittingInstrument.Channel != null)
            {
                Status = this._FittingInstrument.InstrumentPrograms.StartProgram(_Program, _FittingInstrument.Channel);
                DeviceManager.UnlockCommDevice();
            }

            return Status;
        }


        /// <summary>
        /// Synchronizes the program without updating instrument's version number
        /// </summary>
        public void SynchronizeWithoutTimer()
        {       
            // Synchronize only performs on an instrument
            if (_FittingInstrument.Channel != null)
            {
                _FittingInstrument.InstrumentPrograms.SynchronizeWithoutTimer(_Program, _FittingInstrument.Channel, false);
                DeviceManager.UnlockCommDevice();
            }
        }


        /// <summary>
        /// Attempts to send instrument program to device
        /// </summary>
        public void Synchronize()
        {            
            // Synchronization only performs on an instrument
            if (_FittingInstrument.Channel != null)
            {
                _FittingInstrument.InstrumentPrograms.Synchronize(_Program, _FittingInstrument.Channel, false);
                DeviceManager.UnlockCommDevice();
            }
        }


        /// <summary>
        /// Resets the dirty flags on the program
        /// </summary>
        public void ClearDirty()
        {
            this._Program.ClearDirty();
        }

        /// <summary>
        /// Mark the program (and it's componentes) with the preset mode for which it was created
        /// </summary>
        /// <param name="PresetMode">The type of mode to mark the program as having been created in.</param> 
        public void MarkPresetType(CyveZo.Fuse.Common.ProgramPresetMode PresetMode)
        {
            RatatoskInstrumentPrograms.UpdatePresetModeOnProgram(this._Program, PresetMode);
        }


        /// <summary>
        /// Gets the underlying implementation of an IRatatoskProperty
        /// for a given program id string
        /// </summary>
        /// <param name="propertyID">The DFIT based String id of a property</param>
        /// <returns>Returns an instance of a RatatoskProperty</returns>
        public IRatatoskProperty GetPropertyObject(string propertyID)
        {
            if (_Program.Properties.ContainsKey(propertyID))
            {
                return new RatatoskProperty(_Program.Properties[propertyID]);
            }
                
            // A missing property is reported with Critical severity. If the handler returns, the
            // caller gets null and must check for it.
            ExceptionHandler.HandleException(new DFuseException(String.Format(CultureInfo.InvariantCulture, "Property {0} does not exist on program.", propertyID),
                            ExceptionSeverity.Critical, 0));
            return null;
        }


        /// <summary>
        /// Determines if a given Property exists on the Program
        /// </summary>
        /// <param name="PropertyID">The Property identifier to look for</param>
        /// <returns>Returns true if the property exists on the Program, otherwise false.</returns>
        public bool DoesPropertyExistOnProgram(string PropertyID)
        {
            return RatatoskInstrumentPrograms.DoesPropertyExistOnProgram(_Program, PropertyID);
        }

        /// <summary>
        /// Executes a given command on a Ratatosk program and return the results
        /// </summary>
        /// <param name="CommandName">The Dfit Based identifier of the command to execute</param>
        /// <param name="Parameters">The parameters of the command to be used in execution</param>
        /// <returns> Returns the results of the command execution as an object.  This object is based on the type.  Null is returned for commands that do not have return results.</returns> 
        public object ExecuteCommand(string CommandName, params object[] Parameters)
        {
            //only execute commands on an instrument
            if (_FittingInstrument.Channel != null)
            {
                // The command name is logged before it runs, so the log shows a command even when
                // the call fails.
                Logger.LogDebugData("RAT - Executing Command Program: " + CommandName, false);
                object Results = RatatoskInstrumentPrograms.ExecuteCommand(_Program, _FittingInstrument.Channel, CommandName, Parameters);
                DeviceManager.UnlockCommDevice();
                return Results;
            }
            // Without a channel this returns null, the same result as a command that has no return
            // value.
            return null;
        }

        /// <summary>
        /// Executes a given command on a Ratatosk program and return the results
        /// This method will execute a command on the target RatatoskProgram without sending it to the instrument
        /// </summary>
        /// <param name="CommandName">The Dfit Based identifier of the command to execute</param>
        /// <param name="Parameters">The parameters of the command to be used in execution</param>
        /// <returns> Returns the results of the command execution as an object.  This object is based on the type.  Null is returned for commands that do not have return results.</returns>
        public object ExecuteCommandOffline(string CommandName, params object[] Parameters)
        {
            Logger.LogDebugData("RAT - Executing Command Offline Program: " + CommandName, false);
            // A null channel runs the command against the in-memory program only. No device unlock
            // follows, unlike in ExecuteCommand.
            return RatatoskInstrumentPrograms.ExecuteCommand(_Program, null, CommandName, Parameters);
        }


        /// <summary>
        /// Determines if a given Command exists on the Program
        /// </summary>
        /// <param name="CommandName">The Command name to look for</param>
        /// <returns>Returns true if the command exists on the Program, otherwise false.</returns>
        public bool DoesCommandExistOnProgram(string CommandName)
        {
            return _Program.Commands.ContainsKey(CommandName);
        }


        
        #endregion

        public void SetBLEDeviceBrandName(string brandName)
        {
            if (_Program != null)
            {
                // The brand is replaced only when the Brand property exists, the new name is
                // non-empty and the current value is non-null, so a null brand is never filled in.
                if (_Program.Blackboard.Properties.ContainsKey("Brand") && !String.IsNullOrEmpty(brandName) && _Program.Blackboard.Properties["Brand"].Value != null)
                {
                    // The values are compared as strings, and the write is skipped when the name
                    // already matches.
                    if ((_Program.Blackboard.Properties["Brand"].Value).ToString() != brandName)
                    {
                        _Program.Blackboard.Properties["Brand"].Value = brandName;
                    }
                }
            }
        }
    }
}
