namespace CyveZo.Fuse.DeviceAccessLayer
{
    using CyveZo.Fuse.Common;

	/// <summary>
	/// Contract for one program on a hearing instrument. Set properties stay local until
	/// Synchronize or SynchronizeWithoutTimer saves them, and ClearDirty drops the record of what
	/// changed. ExecuteCommand runs online against the current device, while ExecuteCommandOffline
	/// runs on the main program thread. Callers can check DoesPropertyExistOnProgram and
	/// DoesCommandExistOnProgram before asking for a property object or running a command, because
	/// not every program carries every property or command.
	/// </summary>
	public interface IRatatoskProgram
    {
        /// <summary>
        /// Gets the program preset type.
        /// </summary>
        /// <value>The program preset type.</value>
        ProgramPresetMode ProgramPresetType { get; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }

        /// <summary>
        /// Reads all the properties of the program.
        /// </summary>
        void Read();

        /// <summary>
        /// Deletes the program.
        /// </summary>
        void Delete();

        /// <summary>
        /// Starts the predefined program.
        /// </summary>
        /// <returns>A <see cref="CommunicationStatusMessage"/> status message</returns>
        CommunicationStatusMessage Start();

        /// <summary>
        /// Saves the all properties on the program.
        /// </summary>
        void Synchronize();

        /// <summary>
        /// Saves all properties on the program without writing the set properties to the device.
        /// The set properties will be written when entering the fitting screen.
        /// </summary>
        void SynchronizeWithoutTimer();

        /// <summary>
        /// Marks the preset type.
        /// </summary>
        /// <param name="PresetMode">The preset mode.</param>
        void MarkPresetType(ProgramPresetMode PresetMode);

        /// <summary>
        /// Clears the dirty flags
        /// </summary>
        void ClearDirty();

        /// <summary>
        /// Gets the property object.
        /// </summary>
        /// <param name="PropertyID">The property ID.</param>
        /// <returns>An IRatatoskProperty object</returns>
        IRatatoskProperty GetPropertyObject(string PropertyID);

        /// <summary>
        /// Does the property exist.
        /// </summary>
        /// <param name="PropertyID">The property ID.</param>
        /// <returns>A boolean value indicating wether or not the property exists.</returns>
        bool DoesPropertyExistOnProgram(string PropertyID);

        /// <summary>
        /// Executes a command online on the current device
        /// </summary>
        /// <param name="Command">The command name</param>
        /// <param name="Parameters">The command parameters</param>
        /// <returns>Command result</returns>
        object ExecuteCommand(string Command, params object[] Parameters);

        /// <summary>
        /// Executes a command offline running in the main program thread
        /// </summary>
        /// <param name="Command">The command name</param>
        /// <param name="Parameters">The command parameters</param>
        /// <returns>Command result</returns>
        object ExecuteCommandOffline(string Command, params object[] Parameters);

        /// <summary>
        /// Does the command exist on the program.
        /// </summary>
        /// <param name="CommandName">Name of the command.</param>
        /// <returns>A boolean value indicating wether or not the command exists.</returns>
        bool DoesCommandExistOnProgram(string CommandName);

        /// <summary>
        /// Sets the BLE-Device Brand name.
        /// </summary>
        /// <param name="brandName">The brand name.</param>
        void SetBLEDeviceBrandName(string brandName);
    }
}
