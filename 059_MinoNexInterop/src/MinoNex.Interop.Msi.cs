namespace MinoNex.Interop
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Runtime.Serialization;
	using System.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Text;

	/// <summary>
	/// The Msi specific API namespace which has all MSI specific P/Invoke.
	/// </summary>
	public static partial class Msi
	{
		/// <summary>
		/// Class representing the source list.
		/// </summary>
		public static partial class SourceList
		{
			/// <summary>
			/// Enumerate the various disks used for the installation.
			/// </summary>
			/// <param name="code">The product/patch code to query.</param>
			/// <param name="userSid">User Id.</param>
			/// <param name="context">InstallContext for the installation.</param>
			/// <param name="options">Options for the source list.</param>
			/// <returns>Information struct with MediaDisk info.</returns>
			public static IEnumerable<MediaDisk> EnumMediaDisks(string code, string userSid, InstallContext context, SourceListOption options)
			{
				int id;
				Error result = Error.Success;
				int volumeName = DefaultBufferSize;
				StringBuilder volume = new StringBuilder(volumeName);
				int diskPrompt = DefaultBufferSize;
				StringBuilder prompt = new StringBuilder(diskPrompt);
				// Disks are read by index from zero until the native call stops returning Success.
				// Since this is an iterator, nothing runs until the caller starts enumerating, and
				// each disk is read only when the next item is requested.
				for (int index = 0; Error.Success == result; index++)
				{
					// Both length counters must be reset on every pass. The previous call
					// overwrote them with the lengths it returned, and a short count left over
					// from one disk would make the next disk report MoreData.
					volumeName = DefaultBufferSize;
					volume.EnsureCapacity(volumeName);
					diskPrompt = DefaultBufferSize;
					prompt.EnsureCapacity(diskPrompt);
					result = Msi.NativeMethods.MsiSourceListEnumMediaDisks(code, userSid, context, options, index, out id, volume, ref volumeName, prompt, ref diskPrompt);
					// On MoreData the native call has written the length it needs into each
					// counter, not counting the terminating null. The increment adds room for that
					// null before the one retry. For example, a 300-character label comes back as
					// 300 and the capacity becomes 301.
					if (Msi.Error.MoreData == result)
					{
						volume.EnsureCapacity(++volumeName);
						prompt.EnsureCapacity(++diskPrompt);
						result = Msi.NativeMethods.MsiSourceListEnumMediaDisks(code, userSid, context, options, index, out id, volume, ref volumeName, prompt, ref diskPrompt);
					}
					if (Error.Success == result)
					{
						// The counters now hold the actual text lengths, so only that many
						// characters are copied out of each buffer, whatever its capacity.
						yield return new MediaDisk(id, volume.ToString(0, volumeName), prompt.ToString(0, diskPrompt));
					}
				}
				// Any end other than NoMoreItems is raised as an exception after the loop.
				// NoMoreItems is the normal way the enumeration ends, so an empty source list
				// yields nothing and throws nothing.
				if (Error.NoMoreItems != result)
				{
					Msi.Check(result);
				}
			}
		}

		/// <summary>
		/// Install-specific <see cref="MsiHandle"/> that allows you to call on methods related to Install Handles.
		/// </summary>
		[DebuggerNonUserCode()]
		public class Install : MsiHandle
		{
			/// <summary>
			/// Performs an action in the installer.
			/// </summary>
			/// <param name="action">The action to perform. This parameter is case-sensitive.</param>
			public void DoAction(string action)
			{
				Msi.Check(Msi.NativeMethods.MsiDoAction(this.Handle, action));
			}

			/// <summary>
			/// Enumerates the cost of each component in the product configuration.
			/// </summary>
			/// <param name="component">The component identifier.</param>
			/// <param name="state">The install state request.</param>
			/// <returns>Information about the component.</returns>
			public IEnumerable<ComponentCost> EnumComponentCosts(string component, InstallState state)
			{
				Error result = Error.Success;
				int driveBuf = DefaultBufferSize;
				StringBuilder driveBuf2 = new StringBuilder(driveBuf);
				int cost;
				int tempCost;
				// Costs are read by index from zero until the call stops returning Success.
				// NoMoreItems is the normal end of the list.
				for (int index = 0; Error.Success == result; ++index)
				{
					// One character of the capacity is held back for the native terminating null.
					// The count passed in is therefore the number of usable characters.
					driveBuf = driveBuf2.Capacity - 1;
					result = Msi.NativeMethods.MsiEnumComponentCosts(this.Handle, component, index, state, driveBuf2, ref driveBuf, out cost, out tempCost);
					if (Error.MoreData == result)
					{
						// The returned count leaves out the terminator, so one is added before the
						// retry.
						driveBuf2.EnsureCapacity(++driveBuf);
						result = Msi.NativeMethods.MsiEnumComponentCosts(this.Handle, component, index, state, driveBuf2, ref driveBuf, out cost, out tempCost);
					}
					if (Error.Success == result)
					{
						// The drive text is cut to the length the native call reported.
						yield return new ComponentCost(driveBuf2.ToString(0, driveBuf), cost, tempCost);
					}
				}
				if (Error.NoMoreItems != result)
				{
					Msi.Check(result);
				}
			}

			/// <summary>
			/// Lists all the components in the form of a ComponentCost array.
			/// </summary>
			/// <returns>ComponentCost Array.</returns>
			public ComponentCost[] ListComponentCosts()
			{
				// The component is passed as null and the state as Broken. The lazy enumeration is
				// then drained into an array, so every native call happens before this method
				// returns.
				return new List<ComponentCost>(EnumComponentCosts(null, InstallState.Broken)).ToArray();
			}

			/// <summary>
			/// Evaluates a conditional statement typically associated with an action in a sequence table or a control in a dialog box.
			/// </summary>
			/// <param name="condition">String containing the condition expression to evaluate.</param>
			/// <returns>Condition that was evaluated</returns>
			public bool EvaluateCondition(string condition)
			{
				// The native result has four outcomes. Only True maps to true.
				Condition result = Msi.NativeMethods.MsiEvaluateCondition(this.Handle, condition);
				// Error and None are both turned into an InvalidParameter exception, so an empty
				// condition throws here rather than returning false.
				if (Condition.Error == result || Condition.None == result)
				{
					Msi.Check(Error.InvalidParameter);
				}
				return Condition.True == result;
			}

			/// <summary>
			/// Formats fields in the record according to settings specified in the current install session.
			/// </summary>
			/// <param name="record">Instance of Msi.Record.</param>
			/// <returns>Formatted string.</returns>
			public string FormatRecord(Record record)
			{
				// The null check runs before any native call, because record.Handle is read as an
				// argument.
				if (record == null)
					throw new ArgumentNullException("record");
				int length = DefaultBufferSize;
				StringBuilder format = new StringBuilder(length);
				// This uses the same two-call pattern as the getters below. The first call tries
				// the default buffer; MoreData returns the needed length without its null.
				Error result = Msi.NativeMethods.MsiFormatRecord(this.Handle, record.Handle, format, ref length);
				if (Error.MoreData == result)
				{
					// One slot is added for the terminating null that the returned length leaves
					// out.
					format.EnsureCapacity(++length);
					result = Msi.NativeMethods.MsiFormatRecord(this.Handle, record.Handle, format, ref length);
				}
				Msi.Check(result);
				// Only the reported length is copied, so unused capacity never appears in the
				// result.
				return format.ToString(0, length);
			}

			/// <summary>
			/// Gets the handle to the database that is currently open in an installation session.
			/// </summary>
			public Database ActiveDatabase
			{
				get
				{
					// Each read of this property wraps a new handle in a new Database object, so
					// callers own and dispose what they get back.
					return new Database(Msi.NativeMethods.MsiGetActiveDatabase(this.Handle));
				}
			}

			/// <summary>
			/// Gets the current and future states of a component.
			/// </summary>
			/// <param name="component">String identifying the component.</param>
			/// <returns>An Instance of StateInformation with CurrentState and ActionState information.</returns>
			public StateInformation GetComponentState(string component)
			{
				InstallState currState, actionState;
				Msi.Check(Msi.NativeMethods.MsiGetComponentState(this.Handle, component, out currState, out actionState));
				return new StateInformation(currState, actionState);
			}

			/// <summary>
			/// Retrieves the cost of installing a feature or costing a feature's change from the current installed state to the requested state.
			/// </summary>
			/// <param name="feature">The feature identifier.</param>
			/// <param name="costTree">The cost tree.</param>
			/// <param name="state">The install state request.</param>
			/// <returns>Retrieves the cost of the install state.</returns>
			public int GetFeatureCost(string feature, CostTree costTree, InstallState state)
			{
				int cost;
				Msi.Check(Msi.NativeMethods.MsiGetFeatureCost(this.Handle, feature, costTree, state, out cost));
				return cost;
			}

			/// <summary>
			/// Gets the state of a feature.
			/// </summary>
			/// <param name="feature">The feature identifier.</param>
			/// <returns>FeatureInformation containing Title and Help text.</returns>
			public FeatureInformation GetFeatureInfo(string feature)
			{
				FeatureAttribute attributes;
				int titleBuf = DefaultBufferSize;
				StringBuilder titleBuf2 = new StringBuilder(titleBuf);
				int helpBuf = DefaultBufferSize;
				StringBuilder helpBuf2 = new StringBuilder(helpBuf);
				// Title and help share one call, so if either buffer is too small, both are grown
				// and the call is repeated once.
				Error result = Msi.NativeMethods.MsiGetFeatureInfo(this.Handle, feature, out attributes, titleBuf2, ref titleBuf, helpBuf2, ref helpBuf);
				if (result == Error.MoreData)
				{
					// Each count comes back without the terminating null, so both grow by one.
					titleBuf2.EnsureCapacity(++titleBuf);
					helpBuf2.EnsureCapacity(++helpBuf);
					result = Msi.NativeMethods.MsiGetFeatureInfo(this.Handle, feature, out attributes, titleBuf2, ref titleBuf, helpBuf2, ref helpBuf);
				}
				Msi.Check(result);
				// The feature name passed in is stored as given, not read back from the installer.
				return new FeatureInformation(feature, attributes, titleBuf2.ToString(0, titleBuf), helpBuf2.ToString(0, helpBuf));
			}

			/// <summary>
			/// Gets the state of a feature.
			/// </summary>
			/// <param name="feature">The feature identifier.</param>
			/// <returns>An Information class with Current state and Action State properties.</returns>
			public StateInformation GetFeatureState(string feature)
			{
				InstallState currState, actionState;
				Msi.Check(Msi.NativeMethods.MsiGetFeatureState(this.Handle, feature, out currState, out actionState));
				return new StateInformation(currState, actionState);
			}

			/// <summary>
			/// Gets the valid install states of a feature.
			/// </summary>
			/// <param name="feature">The feature identifier.</param>
			/// <returns>Valid install states for the feature.</returns>
			public InstallStateMask GetFeatureValidStates(string feature)
			{
				InstallStateMask installStates;
				Msi.Check(Msi.NativeMethods.MsiGetFeatureValidStates(this.Handle, feature, out installStates));
				return installStates;
			}

			/// <summary>
			/// Gets the product Language.
			/// </summary>
			public short Language
			{
				get
				{
					// The language comes straight from the native call. A zero result is not
					// checked and is returned as is.
					return Msi.NativeMethods.MsiGetLanguage(this.Handle);
				}
			}

			/// <summary>
			/// Gets the value of the internal installer mode flags.
			/// </summary>
			/// <param name="mode">The flag to query.</param>
			/// <returns>The value of the queried mode flag.</returns>
			public bool GetMode(RunMode mode)
			{
				// The flag is returned directly. No error code is checked here.
				return Msi.NativeMethods.MsiGetMode(this.Handle, mode);
			}

			/// <summary>
			/// Gets the value of a read-only product property in the Property table.
			/// </summary>
			/// <param name="property">The property identifier.</param>
			/// <returns>The property value.</returns>
			public string GetProductProperty(string property)
			{
				int buffer = DefaultBufferSize;
				StringBuilder value = new StringBuilder(buffer);
				// This starts with the default buffer and makes one retry on MoreData. Any other
				// failure is raised by Check.
				Error result = Msi.NativeMethods.MsiGetProductProperty(this.Handle, property, value, ref buffer);
				if (Msi.Error.MoreData == result)
				{
					// The returned length leaves out the null terminator, so one is added. For
					// example, a 512-character value becomes a capacity of 513.
					value.EnsureCapacity(++buffer);
					result = Msi.NativeMethods.MsiGetProductProperty(this.Handle, property, value, ref buffer);
				}
				Msi.Check(result);
				return value.ToString(0, buffer);
			}

			/// <summary>
			/// Gets the value of a property in the Property table of the current installation package.
			/// </summary>
			/// <param name="property">The property identifier.</param>
			/// <returns>The property value.</returns>
			public string GetProperty(string property)
			{
				int buffer = DefaultBufferSize;
				StringBuilder buf = new StringBuilder(buffer);
				// This uses the same two-call pattern as GetProductProperty.
				Error result = Msi.NativeMethods.MsiGetProperty(this.Handle, property, buf, ref buffer);
				if (Msi.Error.MoreData == result)
				{
					// One slot is added for the null that the returned length leaves out.
					buf.EnsureCapacity(++buffer);
					result = Msi.NativeMethods.MsiGetProperty(this.Handle, property, buf, ref buffer);
				}
				Msi.Check(result);
				return buf.ToString(0, buffer);
			}

			/// <summary>
			/// Gets the absolute source path for a directory in the Directory table.
			/// </summary>
			/// <param name="directory">The directory identifier.</param>
			/// <returns>The source path.</returns>
			public string GetSourcePath(string directory)
			{
				int buffer = DefaultBufferSize;
				StringBuilder path = new StringBuilder(buffer);
				// This uses the same two-call pattern.
				Error result = Msi.NativeMethods.MsiGetSourcePath(this.Handle, directory, path, ref buffer);
				if (Msi.Error.MoreData == result)
				{
					// One slot is added for the terminating null.
					path.EnsureCapacity(++buffer);
					result = Msi.NativeMethods.MsiGetSourcePath(this.Handle, directory, path, ref buffer);
				}
				Msi.Check(result);
				return path.ToString(0, buffer);
			}

			/// <summary>
			/// Gets the absolute target path for a directory in the Directory table.
			/// </summary>
			/// <param name="directory">The directory identifier.</param>
			/// <returns>The target path.</returns>
			public string GetTargetPath(string directory)
			{
				int buffer = DefaultBufferSize;
				StringBuilder path = new StringBuilder(buffer);
				// This uses the same two-call pattern.
				Error result = Msi.NativeMethods.MsiGetTargetPath(this.Handle, directory, path, ref buffer);
				if (Msi.Error.MoreData == result)
				{
					// One slot is added for the terminating null.
					path.EnsureCapacity(++buffer);
					result = Msi.NativeMethods.MsiGetTargetPath(this.Handle, directory, path, ref buffer);
				}
				Msi.Check(result);
				return path.ToString(0, buffer);
			}


			/// <summary>
			/// Processes a progress message.
			/// </summary>
			/// <param name="messageType">The type of progress message.</param>
			/// <param name="record">Message-specific record that provides the particular values to use in formatting the message contained in the template.</param>
			/// <returns>Any Msi.Id value or Msi.Id.None.</returns>
			public Id ProcessMessage(InstallMessage messageType, Record record)
			{
				// The null check runs before the native call because record.Handle is
				// dereferenced.
				if (record == null)
					throw new ArgumentNullException("record");

				Id result = Msi.NativeMethods.MsiProcessMessage(this.Handle, messageType, record.Handle);
				// Id.Invalid is the only result treated as failure here and is raised as
				// InvalidParameter. Every other Id, including None, is returned to the caller.
				if (Id.Invalid == result)
				{
					Msi.Check(Error.InvalidParameter);
				}
				return result;
			}

            /// <summary>
            /// Send a progress message to the progress bar, resetting its initial state.
            /// </summary>
            /// <param name="totalTicks">The total number of progress ticks for the control to progress.</param>
            /// <param name="fillForward">Determines whether the control fills up or empties during progress.</param>
            /// <param name="executionPhase">Determines if this is an action message or if this is only progress.</param>
            /// <returns>Any Msi.Id value or Msi.Id.None.</returns>
            /// <remarks>
            /// This method sends the InstallMessage.Progress message to the progress bar, which internally fills
            /// the parameters into the Record to be sent in the message.
            /// </remarks>
			public Id ResetProgressBar(int totalTicks, bool fillForward, bool executionPhase)
			{
				// All four progress helpers send the same message type. Field 1 of the record
				// chooses the sub-message: 0 resets, 1 sets the step per action data message, 2
				// advances and 3 extends the end point.
				const int progressBarMessage = (int)InstallMessage.Progress;
                int fieldIndex = 0;
                // Forward fill is encoded as 0 and backward as 1, so the bool is inverted when
                // written to the record.
                int fieldIsInformationOnly = fillForward ? 0 : 1;
                // An execution phase is encoded as 0, and anything else as 1.
                int fieldIsActionPhase = executionPhase ? 0 : 1;
				// The record holds four fields here. For example, with 100 ticks, forward fill and
				// the execution phase, the record is 0, 100, 0, 0.
				return this.ProcessMessage((InstallMessage)progressBarMessage, Record.FromValues(fieldIndex, totalTicks, fieldIsInformationOnly, fieldIsActionPhase));
			}

			/// <summary>
			/// Send a progress message to the progress bar, enabling Records from the Control table to specify the duration of progress.
			/// </summary>
			/// <param name="ticksPerActionDataMessage">The number of progress ticks to expect per action data message.</param>
			/// <returns>Any Msi.Id value or Msi.Id.None.</returns>
			/// <remarks>
			/// This method sends the InstallMessage.Progress message to the progress bar, which internally fills
            /// the parameters into the Record to be sent in the message.
			/// </remarks>
			public Id SetProgressBarAutoStep(int ticksPerActionDataMessage)
			{
				const int progressBarMessage = (int)InstallMessage.Progress;
                int fieldIndex = 1;
                int fieldValuePerTick = ticksPerActionDataMessage;
                // A step of zero writes 0 in the third field, and any other step writes 1. The
                // same number is also sent as the per-tick value.
                int fieldIsInformationOnly = ticksPerActionDataMessage == 0 ? 0 : 1;
				return this.ProcessMessage((InstallMessage)progressBarMessage, Record.FromValues(fieldIndex, fieldValuePerTick, fieldIsInformationOnly));
			}

			/// <summary>
			/// Send a progress message to the progress bar, explicitly controlling the progress.
			/// </summary>
			/// <param name="ticks">The number of ticks to progress the progress bar.</param>
			/// <returns>Any Msi.Id value or Msi.Id.None.</returns>
			/// <remarks>
			/// This method sends the InstallMessage.Progress message to the progress bar, which internally fills
			/// the parameters into the Record to be sent in the message.
			/// </remarks>
			public Id IncrementProgressBar(int ticks)
			{
				const int progressBarMessage = (int)InstallMessage.Progress;
                // Sub-message 2 moves the bar by the given number of ticks.
                int fieldIndex = 2;
                int fieldValue = ticks;
                return this.ProcessMessage((InstallMessage)progressBarMessage, Record.FromValues(fieldIndex, fieldValue));
			}

			/// <summary>
			/// Send a progress message to the progress bar, modifying the progress bar's end point.
			/// </summary>
			/// <param name="ticks">The number ticks by which to extend the progress bar.</param>
			/// <returns>Any Msi.Id value or Msi.Id.None.</returns>
			/// <remarks>
			/// This method sends the InstallMessage.Progress message to the progress bar, which internally fills
			/// the parameters into the Record to be sent in the message.
			/// </remarks>
			public Id AddTicksToProgressBar(int ticks)
			{
				const int progressBarMessage = (int)InstallMessage.Progress;
                // Sub-message 3 adds ticks to the total rather than moving the bar.
                int fieldIndex = 3;
                int fieldValue = ticks;
                return this.ProcessMessage((InstallMessage)progressBarMessage, Record.FromValues(fieldIndex, fieldValue));
			}

			/// <summary>
			/// Populates the sequence table which is an internal table used by the Windows Installer service to track the installation timing.
			/// This function is useful for debugging installation.
			/// </summary>
			/// <param name="table">String containing either execute or sequence.</param>
			public void Sequence(string table)
			{
				// The sequence mode is always None here. The caller picks only the table.
				Msi.Check(Msi.NativeMethods.MsiSequence(this.Handle, table, SequenceMode.None));
			}

			/// <summary>
			/// Sets the state of a component.
			/// </summary>
			/// <param name="component">The component identifier.</param>
			/// <param name="state">The new state to set.</param>
			public void SetComponentState(string component, InstallState state)
			{
				Msi.Check(Msi.NativeMethods.MsiSetComponentState(this.Handle, component, state));
			}

			/// <summary>
			/// Sets the attributes of a feature in a package.
			/// </summary>
			/// <param name="feature">The feature identifier.</param>
			/// <param name="attributes">Attributes to change.</param>
			public void SetFeatureAttributes(string feature, FeatureAttribute attributes)
			{
				Msi.Check(Msi.NativeMethods.MsiSetFeatureAttributes(this.Handle, feature, attributes));
			}

			/// <summary>
			/// Sets the state of a feature.
			/// </summary>
			/// <param name="feature">The feature identifier.</param>
			/// <param name="state">The new state to set.</param>
			public void SetFeatureState(string feature, InstallState state)
			{
				Msi.Check(Msi.NativeMethods.MsiSetFeatureState(this.Handle, feature, state));
			}

			/// <summary>
			/// Sets the Property table's INSTALLLEVEL property value in the current installation package.
			/// </summary>
			/// <param name="installLevel">The new value of the INSTALLLEVEL property.</param>
			public void SetInstallLevel(int installLevel)
			{
				Msi.Check(Msi.NativeMethods.MsiSetInstallLevel(this.Handle, installLevel));
			}

			/// <summary>
			/// Sets the value of an internal installer mode flag.
			/// </summary>
			/// <param name="runMode">The flag to set.</param>
			/// <param name="state">The value to set.</param>
			public void SetMode(RunMode runMode, bool state)
			{
				Msi.Check(Msi.NativeMethods.MsiSetMode(this.Handle, runMode, state));
			}

			/// <summary>
			/// Sets the value of a property in the Property table of the current installation package.
			/// </summary>
			/// <param name="property">The property identifier.</param>
			/// <param name="value">The value to set.</param>
			public void SetProperty(string property, string value)
			{
				Msi.Check(Msi.NativeMethods.MsiSetProperty(this.Handle, property, value));
			}

			/// <summary>
			/// Sets the target path for a directory in the Directory table.
			/// </summary>
			/// <param name="directory">The directory identifier.</param>
			/// <param name="path">The target path to set.</param>
			public void SetTargetPath(string directory, string path)
			{
				Msi.Check(Msi.NativeMethods.MsiSetTargetPath(this.Handle, directory, path));
			}

			/// <summary>
			/// Verifies that there is enough disk space for two simultaneously installed products.
			/// </summary>
			public void VerifyDiskSpace()
			{
				Msi.Check(Msi.NativeMethods.MsiVerifyDiskSpace(this.Handle));
			}

			/// <summary>
			/// Instances are created only inside this assembly, around a handle that is already
			/// open.
			/// </summary>
			internal Install(uint handle)
				: base(handle)
			{}
		}

		/// <summary>
		/// This variant wraps a handle the class does not release.
		/// </summary>
		internal class CAInstall : Install
		{
			internal CAInstall(uint handle) : base(handle) {}
			/// <summary>
			/// The empty override replaces the base disposal, so disposing this wrapper runs no
			/// release logic from this class.
			/// </summary>
			protected override void Dispose(bool disposing)
			{}
		}

		#region Information structures
		/// <summary>
		/// Contains information about the cost of a feature.
		/// </summary>
		/// <seealso cref="Msi.Install.EnumComponentCosts"/>
		public class ComponentCost
		{
			/// <summary>
			/// The drive containing the cost, or an empty string for the total cost.
			/// </summary>
			public readonly string Drive;
			/// <summary>
			/// The total cost of the component in kilobytes.
			/// </summary>
			public readonly int Cost;
			/// <summary>
			/// The temporary cost (space needed for files as they are being installed) of the component in kilobytes.
			/// </summary>
			public readonly int TempCost;
			/// <summary>
			/// Initializes a new instance of the <see cref="ComponentCost"/> class.
			/// </summary>
			public ComponentCost(string drive, int cost, int tempCost)
			{
				Drive = drive;
				Cost = cost;
				TempCost = tempCost;
			}
			/// <summary>
			/// Returns a <see cref="String"/> that represents this <c>ComponentCost</c>.
			/// </summary>
			/// <returns>The <see cref="String"/> representation.</returns>
			public override string ToString()
			{
				// For the total-cost row, Drive is empty, so the text starts with a space.
				return string.Format("{0} {1} ({2})", Drive, Cost, TempCost);
			}
		}

		/// <summary>
		/// Returns detailed information about a feature.
		/// </summary>
		public class FeatureInformation
		{
			/// <summary>
			/// The unique identifier of the feature.
			/// </summary>
			public readonly string Feature;
			/// <summary>
			/// The attributes of the feature.
			/// </summary>
			public readonly FeatureAttribute Attribute;
			/// <summary>
			/// The title of the feature, or <see langword="null"/> if noo title is available.
			/// </summary>
			public readonly string Title;
			/// <summary>
			/// The help text of the feature, or <see langword="null"/> if no help text is available.
			/// </summary>
			public readonly string Help;
			/// <summary>
			/// Initializes a new instance of the <see cref="FeatureInformation"/> class.
			/// </summary>
			public FeatureInformation(string feature, FeatureAttribute attribute, string title, string help)
			{
				Feature = feature;
				Attribute = attribute;
				Title = title;
				Help = help;
			}
		}

		/// <summary>
		/// Represents install state information about a feature or component.
		/// </summary>
		public class StateInformation
		{
			/// <summary>
			/// The currently installed state.
			/// </summary>
			public readonly InstallState CurrentState;
			/// <summary>
			/// The state that the next installation will put the feature or component into.
			/// </summary>
			/// <remarks>This is only valid during installation or uninstallations.</remarks>
			public readonly InstallState ActionState;
			/// <summary>
			/// Initializes a new instance of the <see cref="StateInformation"/> class.
			/// </summary>
			public StateInformation(InstallState currentState, InstallState actionState)
			{
				CurrentState = currentState;
				ActionState = actionState;
			}
		}
		#endregion

		#region MSI handle
		/// <summary>
		/// Database-specific <see cref="MsiHandle"/> that allows you to call on methods related to Database Handles.
		/// </summary>
		[DebuggerNonUserCode()]
		public class Database : MsiHandle, IEquatable<Database>
		{
			/// <summary>
			/// Applies a transform file to an open database.
			/// </summary>
			/// <param name="transformFile">The path to the transform file to apply.</param>
			/// <param name="suppressErrors">Flags used to provide notification that a transform was not applied for certain reasons.</param>
			public void ApplyTransform(string transformFile, TransformError suppressErrors)
			{
				Msi.Check(Msi.NativeMethods.MsiDatabaseApplyTransform(this.Handle, transformFile, suppressErrors));
			}

			/// <summary>
			/// Commits any changes made to a persistently open database.
			/// </summary>
			public void Commit()
			{
				Msi.Check(Msi.NativeMethods.MsiDatabaseCommit(this.Handle));
			}

			/// <summary>
			/// Creates a summary information stream for an existing transform.
			/// </summary>
			/// <param name="referenceDatabase">The handle of a database used as a reference for the validation process.</param>
			/// <param name="transformFile">The path to the transform to create summary information for.</param>
			/// <param name="suppressErrors">Flags to be included in the summary information to notify Windows Installer of errors to be ignored.</param>
			/// <param name="validation">Flags to be included in the summary information to specify which validation steps were used when creating the transform.</param>
			/// <returns>The record that contains one SummaryInformation object for the transform.</returns>
			public Record CreateTransformSummaryInfo(Database referenceDatabase, string transformFile, TransformError suppressErrors, TransformValidation validation)
			{
				if (referenceDatabase == null)
					throw new ArgumentNullException("referenceDatabase");
				// The record is taken from Msi.LastErrorRecord only after Check has passed. It is
				// therefore read after a successful call.
				Msi.Check(Msi.NativeMethods.MsiCreateTransformSummaryInfo(this.Handle, referenceDatabase.Handle, transformFile, suppressErrors, validation));
				return Msi.LastErrorRecord;
			}

            /// <summary>
            /// Writes the information from one table to a text archive file.
            /// </summary>
            /// <param name="tableName">The name of the table in the installation package that you want to export.</param>
            /// <param name="folderPath">The full path to the folder where the file is to be stored.</param>
            /// <param name="fileName">The name of the file where the exported information is stored.</param>
            /// <remarks>
            /// MsiDatabaseExport is similar to executing a SELECT statement in Msi.View that uses no restriction to return
            /// all rows in the specified table. You could perform the same operation by using MsiDatabaseOpenView and by
            /// looping through the Msi.Record returned by MsiViewFetch, but you would have to copy the information to a
            /// storage of your choice.
            /// </remarks>
			public void Export(string tableName, string folderPath, string fileName)
			{
				Msi.Check(Msi.NativeMethods.MsiDatabaseExport(this.Handle, tableName, folderPath, fileName));
			}

			/// <summary>
			/// Generates a transform file by comparing two databases.
			/// </summary>
			/// <param name="referenceDatabase">The handle of a database to compare with this object to generate a transform file.</param>
			/// <param name="transformFile">The path and file name of the transform file to be created.</param>
			public void GenerateTransform(Database referenceDatabase, string transformFile)
			{
				if (referenceDatabase == null)
					throw new ArgumentNullException("referenceDatabase");
				// The last two arguments are always zero.
				Msi.Check(Msi.NativeMethods.MsiDatabaseGenerateTransform(this.Handle, referenceDatabase.Handle, transformFile, 0, 0));
			}

			/// <summary>
			/// Returns a comma-delimited list of primary keys for a table.
			/// </summary>
			/// <param name="tableName">The name of the table to be queried for its primary keys.</param>
			/// <returns>The primary keys for the specified table.</returns>
			/// <remarks>
			/// This function provides a table's primary keys in the proper order. An application may use this function, for
			/// example, to populate the Microsoft Windows® Installer's primary key cache or to create a CREATE TABLE SQL statement.
			/// </remarks>
			public string[] GetPrimaryKeys(string tableName)
			{
				uint result;
				// The native call returns a new record handle, and the using block releases it
				// once the names are copied out.
				Msi.Check(Msi.NativeMethods.MsiDatabaseGetPrimaryKeys(this.Handle, tableName, out result));
				using (Record record = new Record(result))
				{
					// There is one array entry per field. Fields are numbered from 1, so entry i
					// comes from field i + 1.
					string[] primaryKeys = new string[record.FieldCount];
					for (int i = 0; i < primaryKeys.Length; ++i)
					{
						primaryKeys[i] = record.GetString(1+i);
					}
					return primaryKeys;
				}
			}

			/// <summary>
			/// Gets the value of a Property from the Property table of the Installer database.
			/// </summary>
			/// <param name="Property">The property identifier.</param>
			/// <returns>The property value.</returns>
			public string GetProperty(string Property)
			{
                // The property name is bound to the ? marker in the query rather than pasted into
                // it.
                using (View view = OpenView("SELECT `Value` FROM `Property` WHERE `Property` = ?"))
                {
                    view.Execute(Property);
                    // Fetch is called once, so only the first matching row is read. Both the view
                    // and the record are disposed before returning.
                    using (Record record = view.Fetch())
                    {
                        return record.GetString(1);
                    }
                }
			}

			/// <summary>
			/// Imports an exported file into the database as new table.
			/// </summary>
            /// <param name="folderPath">The full path to the folder containing the file to import.
			/// If this folder contains any files with extension .idt that are not described in the _Tables table,
			/// those files are left untouched.</param>
            /// <param name="fileName">The name of the file that will be imported into the database.</param>
            /// <remarks>
            /// This function does not import any file streams. However, if the exported file has foreign file references
            /// (that is, if a file glyph exists in the exported file), this function attempts to import those files.
            /// </remarks>
            public void Import(string folderPath, string fileName)
			{
				Msi.Check(Msi.NativeMethods.MsiDatabaseImport(this.Handle, folderPath, fileName));
			}

			/// <summary>
			/// Determines if a table is persistent.
			/// </summary>
			/// <param name="tableName">The name of the table to check.</param>
			/// <returns>Indiciates whether the table exists and whether it is persistent.</returns>
			public Condition IsTablePersistent(string tableName)
			{
				// Only the Error result throws. True, False and None are returned so the caller
				// can tell a table that is missing from one that is not persistent.
				Condition result = Msi.NativeMethods.MsiDatabaseIsTablePersistent(this.Handle, tableName);
				if (Condition.Error == result)
				{
					Msi.Check(Error.InvalidParameter);
				}
				return result;
			}

			/// <summary>
			/// Merges two databases into one.
			/// </summary>
			/// <param name="mergeDatabase">The open database that contains the table to merge into the database object.</param>
			/// <param name="errorTable">Error table.</param>
			public void Merge(Database mergeDatabase, string errorTable)
			{
				if (mergeDatabase == null)
					throw new ArgumentNullException("mergeDatabase");
				// FunctionFailed is singled out as a MsiMergeException so callers can catch merge
				// failures apart from other installer errors.
				Error result = Msi.NativeMethods.MsiDatabaseMerge(this.Handle, mergeDatabase.Handle, errorTable);
				if (result == Error.FunctionFailed)
					throw new MsiMergeException(result);
				else
					Msi.Check(result);
			}

			/// <summary>
			/// Opens a database and sets it in persist mode.
			/// </summary>
			/// <param name="query">The SQL statement to execute.</param>
			/// <returns>An Instance of <see cref="Msi.View"/>.</returns>
			public View OpenView(string query)
			{
				uint result;
				// The query text goes to Check so that a failing statement appears in the
				// exception message.
				Msi.Check(Msi.NativeMethods.MsiDatabaseOpenView(this.Handle, query, out result), query);
				// The caller owns the returned view and must dispose it.
				return new View(result);
			}

			/// <summary>
			/// Opens a database and returns an <see cref="Msi.Preview"/>.
			/// </summary>
			/// <returns>An Instance of <see cref="Msi.Preview"/>.</returns>
			public Preview EnablePreview()
			{
				uint result;
				Msi.Check(Msi.NativeMethods.MsiEnableUIPreview(this.Handle, out result));
				return new Preview(result);
			}

            /// <summary>
            /// Gets the summary information record with the specified number of maximum updated fields.
            /// </summary>
            /// <param name="updateCount">The maximum number of fields that can have their value set using Set methods
            /// on the returned <see cref="Record"/> instance. Additional attempts to set values after reaching this limit will fail.</param>
            /// <returns>The summary information record.</returns>
            public SummaryInformation GetSummaryInformation(int updateCount)
            {
                uint result;
                // A null path opens the summary stream of this open database. The update count
                // given here is passed on so the wrapper can enforce the same limit.
                Msi.Check(Msi.NativeMethods.MsiGetSummaryInformation(this.Handle, null, updateCount, out result));
                return new SummaryInformation(result, updateCount);
            }

			/// <summary>
			/// Opens a view, executes it, and returns it.
			/// </summary>
			/// <param name="query">The SQL statement to execute.</param>
			/// <returns>An Instance of <see cref="Msi.View"/>.</returns>
			public View OpenExecute(string query)
			{
				// If Execute throws, the view opened here is not disposed by this method.
				View view = this.OpenView(query);
				view.Execute();
				return view;
			}

			/// <summary>
			/// Opens a view, executes it with <see cref="Msi.Record"/> parameters, and returns it.
			/// </summary>
			/// <param name="query">The SQL statement to execute.</param>
			/// <param name="parameters">Contains the parameter values to insert into the query.</param>
			/// <returns>An Instance of <see cref="Msi.View"/>.</returns>
			public View OpenExecute(string query, Record parameters)
			{
				// The same ownership rule as the overload above applies. The caller disposes the
				// returned view.
				View view = this.OpenView(query);
				view.Execute(parameters);
				return view;
			}

			/// <summary>
			/// Gets whether the database is open in read-only mode.
			/// </summary>
			/// <value>Boolean</value>
			/// <remarks>True indicates that database is read-only.</remarks>
			public bool ReadOnly
			{
				get
				{
					// Any state other than ReadWrite counts as read-only.
					return DBState.ReadWrite != this.DatabaseState;
				}
			}

			/// <summary>
			/// Determines whether the specified database is equal to the current database.
			/// </summary>
			/// <param name="other">The specified database to compare with the current database.</param>
			/// <returns>true if the specified object is equal to the current database, false otherwise.</returns>
			public bool Equals(Database other)
			{
				if (other == null)
					throw new ArgumentNullException("other");
				// NOTE: this is the best we can do; the equality should be based on the database schema, not the actual data
				Error result = Msi.NativeMethods.MsiDatabaseGenerateTransform(this.Handle, other.Handle, null, 0, 0);
				// NoData means no differences were found, so the two databases compare as equal.
				// Any other failure is raised, and success means they differ.
				if (result == Error.NoData)
					return true;
				Msi.Check(result);
				return false;
			}

			protected DBState DatabaseState
			{
				get
				{
					// The state is read from the native handle on every call and is not cached.
					return Msi.NativeMethods.MsiGetDatabaseState(this.Handle);
				}
			}

			internal Database(uint handle)
				: base(handle)
			{}
		}

		/// <summary>
		/// Class representing an MsiVersion attribute.
		/// </summary>
		private class MsiVersionAttribute : Attribute
		{
			public Version MsiVersion;

			public MsiVersionAttribute(string msiVersion)
			{
				// The text must parse as a Version. A malformed string throws when the attribute
				// is built.
				this.MsiVersion = new Version(msiVersion);
			}
		}
        #endregion

        #region Information structures
        /// <summary>
        /// Represents certificate information contained in a package.
        /// </summary>
        public class CertificateInformation
        {
            private X509Certificate _certificate;

            /// <summary>
            /// The certificate.
            /// </summary>
            public X509Certificate Certificate
            {
                get { return _certificate; }
                private set { _certificate = value; }
            }

            /// <summary>
            /// The trust status.
            /// </summary>
            public readonly TrustStatus Status;
            /// <summary>
            /// Certificate file hash data.
            /// </summary>
            public byte[] HashData;

            /// <summary>
            /// Initializes a new instance of the <see cref="CertificateInformation"/> class.
            /// </summary>
            public CertificateInformation(X509Certificate certificate, TrustStatus status, byte[] hashData)
            {
                _certificate = certificate;
                Status = status;
                HashData = hashData;
            }
        }

        /// <summary>
        /// Returns information about a component's installation state.
        /// </summary>
        /// <seealso cref="Msi.ProductInstallation.EnumComponents"/>
        public class ComponentInformation
        {
            /// <summary>
            /// The GUID of the product to which the component belongs.
            /// </summary>
            public readonly string ProductCode;
            /// <summary>
            /// The identifier of the feature to which the component belongs.
            /// </summary>
            public readonly string Feature;
            /// <summary>
            /// The GUID of the component.
            /// </summary>
            public readonly string ComponentCode;
            /// <summary>
            /// The full path to the component.
            /// </summary>
            public readonly string ComponentPath;
            /// <summary>
            /// The current installation state of the component.
            /// </summary>
            public readonly InstallState InstallState;
            /// <summary>
            /// Initializes a new instance of the <see cref="ComponentInformation"/> class.
            /// </summary>
            public ComponentInformation(string productCode, string feature, string componentCode, string componentPath, InstallState installState)
            {
                ProductCode = productCode;
                Feature = feature;
                ComponentCode = componentCode;
                ComponentPath = componentPath;
                this.InstallState = installState;
            }
        }

        /// <summary>
        /// Represents all information about a qualified component in a single class.
        /// </summary>
        /// <seealso cref="Msi.ProductInstallation.EnumComponentQualifiers"/>
        public class ComponentQualifier
        {
            /// <summary>
            /// The qualifier string defined for the component.
            /// </summary>
            public readonly string QualifierCode;
            /// <summary>
            /// The application-specific string data defined for the qualified component.
            /// </summary>
            public readonly string ApplicationData;
            /// <summary>
            /// Initializes a new instance of the <see cref="ComponentQualifier"/> class.
            /// </summary>
            public ComponentQualifier(string qualifierCode, string applicationData)
            {
                QualifierCode = qualifierCode;
                ApplicationData = applicationData;
            }
            /// <summary>
            /// Returns a <see cref="String"/> that represents this <c>ComponentQualifier</c>.
            /// </summary>
            /// <returns>The <see cref="String"/> representation.</returns>
            public override string ToString()
            {
                return string.Format("{0}: {1}", QualifierCode, ApplicationData);
            }
        }

        /// <summary>
        /// Represents information about approximate usage of a feature.
        /// </summary>
        public class FeatureUsageInformation
        {
            /// <summary>
            /// The identifier of the feature.
            /// </summary>
            public readonly string Feature;
            /// <summary>
            /// The number of times that the feature has been used.
            /// </summary>
            public readonly int UseCount;
            /// <summary>
            /// The date the feature was last used.
            /// </summary>
            public readonly DateTime DateUsed;
            /// <summary>
            /// Initializes a new instance of the <see cref="FeatureUsageInformation"/> class.
            /// </summary>
            public FeatureUsageInformation(string feature, int useCount, DateTime dateUsed)
            {
                Feature = feature;
                UseCount = useCount;
                DateUsed = dateUsed;
            }
        }

		/// <summary>
		/// Stores the feature and feature parent.
		/// </summary>
		public class FeatureParent
		{
			/// <summary>
			/// The feature identifier associated with the feature parent found in the Feature table of a product.
			/// </summary>
			public readonly string Feature;
			/// <summary>
			/// The identifier of the feature parent as found in the Feature table of a product, or null if there is no parent.
			/// </summary>
			public readonly string Parent;
			/// <summary>
			/// Initializes a new instance of the <see cref="FeatureParent"/> class.
			/// </summary>
			public FeatureParent(string feature, string featureParent)
			{
				Feature = feature;
				Parent = featureParent;
			}
			/// <summary>
			/// Returns a <see cref="String"/> that represents this <c>FeatureParent</c>.
			/// </summary>
			/// <returns>The <see cref="String"/> representation.</returns>
			public override string ToString()
			{
				// The format is chosen by whether Parent is set. A null or empty parent gives just
				// the feature name.
				return string.Format(string.IsNullOrEmpty(Parent) ? "{0}" : "{0} (under {1})", Feature, Parent);
			}
		}

		#region FileHashInfo
		[Msi.MsiVersion("1.5")]
		internal struct FileHashInfo
		{
			public int Size;
			public int Data0;
			public int Data1;
			public int Data2;
			public int Data3;

            public ReadOnlyCollection<int> Data
            {
                get
                {
                    // A new array and collection are built on every read, so callers cannot change
                    // the struct through Data.
                    int[] arrayData = new int[4];
                    arrayData[0] = Data0;
                    arrayData[1] = Data1;
                    arrayData[2] = Data2;
                    arrayData[3] = Data3;
                    return new ReadOnlyCollection<int>(new List<int>(arrayData));
                }
            }
		}

		/// <summary>
		/// FileHashInformation class which returns FileHashInfo
		/// </summary>
		public class FileHashInformation
		{
			public readonly int Size;
			public readonly int Data0;
			public readonly int Data1;
			public readonly int Data2;
			public readonly int Data3;

			private ReadOnlyCollection<int> _data;
			public ReadOnlyCollection<int> Data
			{
				get { return _data; }
				private set { _data = value; }
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="FileHashInformation"/> class.
			/// </summary>
			public FileHashInformation(int size, IList<int> data)
			{
				Size = size;
                // The list given is wrapped, not copied, and must hold exactly four values or an
                // ArgumentException is thrown.
                Data = new ReadOnlyCollection<int>(data);
                if (Data.Count != 4)
                    throw new ArgumentException();
			}
		}
		#endregion

		/// <summary>
		/// Returns file version information.
		/// </summary>
		public class FileVersion
		{
			/// <summary>
			/// File version number.
			/// </summary>
			public readonly string Version;
			/// <summary>
			/// Version-info language string separated by commas.
			/// For example, "080904E4, 041F04E4" would indicate Language 0x0809 (UK English) 
			/// and Language 0x41F (Turkish).
			/// </summary>
			public readonly string Language;
			/// <summary>
			/// Initializes a new instance of the <see cref="FileVersion"/> class.
			/// </summary>
			public FileVersion(string version, string language)
			{
				Version = version;
				Language = language;
			}
		}

		/// <summary>
		/// Class representing source media.
		/// </summary>
		public class MediaDisk
		{
			/// <summary>
			/// Disk id.
			/// </summary>
			public readonly int DiskID;
			/// <summary>
			/// Volume label.
			/// </summary>
			public readonly string VolumeLabel;
			/// <summary>
			/// Disk prompt.
			/// </summary>
			public readonly string DiskPrompt;

			/// <summary>
			/// Initializes a new instance of the <see cref="MediaDisk"/> class.
			/// </summary>
			public MediaDisk(int diskID, string volumeLabel, string diskPrompt)
			{
				DiskID = diskID;
				VolumeLabel = volumeLabel;
				DiskPrompt = diskPrompt;
			}

			/// <summary>
			/// Returns a <see cref="String"/> that represents this <c>MediaDisk</c>.
			/// </summary>
			/// <returns>The <see cref="String"/> representation.</returns>
			public override string ToString()
			{
				// For example, disk 1 with label "VOL1" and prompt "Disk 1" formats as 1: (VOL1)
				// "Disk 1".
				return string.Format("{0}: ({1}) \"{2}\"", DiskID, VolumeLabel, DiskPrompt);
			}
		}

		/// <summary>
		/// Indicates that a patch needs cleanup.
		/// </summary>
		/// <seealso cref="Msi.OrphanedPatches.EnumTargetedPatches"/>
		public class PatchContext
		{
			/// <summary>
			/// The GUID of the patch.
			/// </summary>
			public readonly string PatchCode;
			/// <summary>
			/// The GUID of the target product code.
			/// </summary>
			public readonly string TargetProductCode;
			/// <summary>
			/// The user security identifier associated with the target product instance.
			/// </summary>
			public readonly string TargetUserSid;
			/// <summary>
			/// The InstallContext of the target product.
			/// </summary>
			public readonly InstallContext TargetProductContext;
			/// <summary>
			/// Initializes a new instance of the <see cref="PatchContext"/> class.
			/// </summary>
			public PatchContext(string patchCode, string targetProductCode, InstallContext targetProductContext, string targetUserSid)
			{
				PatchCode = patchCode;
				TargetProductCode = targetProductCode;
				TargetProductContext = targetProductContext;
				TargetUserSid = targetUserSid;
			}
			/// <summary>
			/// Returns a <see cref="String"/> that represents this <c>PatchContext</c>.
			/// </summary>
			/// <returns>The <see cref="String"/> representation.</returns>
			public override string ToString()
			{
				// The user SID is printed before the context, in the reverse of the constructor's
				// parameter order.
				return string.Format("{0}: {1} ({2}, {3})", this.PatchCode, this.TargetProductCode, this.TargetUserSid, this.TargetProductContext);
			}
		}

		/// <summary>
		/// Associates a patch with its transforms.
		/// </summary>
		public class PatchTransforms
		{
			/// <summary>
			/// The patch.
			/// </summary>
			public readonly string Patch;
			/// <summary>
			/// The transforms.
			/// </summary>
			public readonly string Transforms;
			/// <summary>
			/// Initializes a new instance of the <see cref="PatchTransforms"/> class.
			/// </summary>
			public PatchTransforms(string patch, string transforms)
			{
				Patch = patch;
				Transforms = transforms;
			}
			/// <summary>
			/// Returns a <see cref="String"/> that represents this <c>PatchTransforms</c>.
			/// </summary>
			/// <returns>The <see cref="String"/> representation.</returns>
			public override string ToString()
			{
				return string.Format("{0}: {1}", this.Patch, this.Transforms);
			}
		}

		/// <summary>
		/// Returns information about a product that uses a qualified component.
		/// </summary>
		/// <seealso cref="Msi.ProductInstallation.EnumClients"/>
		public class ProductContext
		{
			/// <summary>
			/// The GUID of the client product.
			/// </summary>
			public readonly string ProductCode;
			/// <summary>
			/// The installation context of the client product.
			/// </summary>
			public readonly InstallContext InstalledContext;
			/// <summary>
			/// The user security identifier of the client user.
			/// </summary>
			public readonly string UserSid;
			/// <summary>
			/// Initializes a new instance of the <see cref="ProductContext"/> class.
			/// </summary>
			public ProductContext(string productCode, InstallContext installedContext, string userSid)
			{
				ProductCode = productCode;
				InstalledContext = installedContext;
				UserSid = userSid;
			}
			/// <summary>
			/// Returns a <see cref="String"/> that represents this <c>ProductContext</c>.
			/// </summary>
			/// <returns>The <see cref="String"/> representation.</returns>
			public override string ToString()
			{
				// The user SID is printed before the context here too.
				return string.Format("{0} ({1}, {2})", ProductCode, UserSid, InstalledContext);
			}
		}

		/// <summary>
		/// Contains extended information about a product.
		/// </summary>
		public class ProductInformation
		{
			/// <summary>
			/// The ProductCode property in the Microsoft Windows® Installer Property table identifies the product. 
			/// The ProductCode is a GUID that changes for every product version.
			/// </summary>
			public readonly string ProductCode;
			/// <summary>
			/// The language of the product.
			/// </summary>
			public readonly short LangId;
			/// <summary>
			/// The version string of the installed product.
			/// </summary>
			public readonly int Version;
			/// <summary>
			/// Product name.
			/// </summary>
			public readonly string ProductName;
			/// <summary>
			/// Package name.
			/// </summary>
			public readonly string PackageName;
			/// <summary>
			/// Initializes a new instance of the <see cref="ProductInformation"/> class.
			/// </summary>
			public ProductInformation(string productCode, short langId, int version, string productName, string packageName)
			{
				ProductCode = productCode;
				LangId = langId;
				Version = version;
				ProductName = productName;
				PackageName = packageName;
			}
		}

		/// <summary>
		/// Returns information about the user of an installed product.
		/// </summary>
		public class UserInformation
		{
			/// <summary>
			/// The name of the user who installed the product instance.
			/// </summary>
			public readonly string UserName;
			/// <summary>
			/// The company name
			/// </summary>
			public readonly string OrganizationName;
			/// <summary>
			/// Product key string defined for the installed product instance.
			/// </summary>
			public readonly string Serial;
			/// <summary>
			/// Initializes a new instance of the <see cref="UserInformation"/> class.
			/// </summary>
			public UserInformation(string userName, string organizationName, string serial)
			{
				UserName = userName;
				OrganizationName = organizationName;
				Serial = serial;
			}
		}
		#endregion

		#region Exceptions
		/// <summary>
		/// Represents Windows Installer exceptions.
		/// </summary>
		[Serializable()]
		public class MsiException : Exception
		{
			/// <summary>
			/// Error code.
			/// </summary>
			public readonly Error MsiError;

			private Record _msiErrorRecord;

			/// <summary>
			/// MsiErrorRecord
			/// </summary>
			public Record MsiErrorRecord
			{
				get { return _msiErrorRecord; }
				private set { _msiErrorRecord = value; }
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class.
			/// </summary>
			public MsiException() {
            }

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class with a specified
			/// error message.
			/// </summary>
			/// <param name="message">The message that describes the error.</param>
			public MsiException(string message) : base(message) {
            }

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class with a specified
			/// error message and a reference to the inner exception that is the cause of this
			/// exception.
			/// </summary>
			/// <param name="message">The error message that explains the reason for the exception.</param>
			/// <param name="innerException">The exception that is the cause of the current exception, 
			/// or a null reference if no inner exception is specified.</param>
			public MsiException(string message, Exception innerException) : base(message, innerException) {
            }

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class with a specified
			/// error code.
			/// </summary>
			/// <param name="error">Error code.</param>
			public MsiException(Error error) : this(error, LastErrorRecord) {
            }

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class with a specified
			/// error code and record.
			/// </summary>
			/// <param name="error">Error code.</param>
			/// <param name="errorrecord">MsiErrorRecord.</param>
			public MsiException(Error error, Record errorrecord) : this(error, errorrecord, FormatRecord(errorrecord)) {
            }

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class with a specified
			/// error code, record, and information.
			/// </summary>
			/// <param name="error">Error code.</param>
			/// <param name="errorrecord">MsiErrorRecord.</param>
			/// <param name="info">Information string provided in addition to error code and error record.</param>
			public MsiException(Error error, Record errorrecord, string info) : base(string.Format(string.IsNullOrEmpty(info) ? "{0} (Error.{1})" : "{0} (Error.{1}) \"{2}\"", (uint)error, error, info)) {
				// The record is kept as passed in, which may be the last error record picked up by
				// the one-argument constructor.
				this.MsiErrorRecord = errorrecord;
				this.MsiError = error;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="MsiException"/> class with serialized data.
			/// </summary>
			/// <param name="info">The Microsoft .NET Framework object from which the information for the object 
			/// are to be serialized or deserialized.</param>
			/// <param name="context">The context of Microsoft .NET Framework serialization.</param>
			protected MsiException(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				if (info == null)
					throw new ArgumentNullException("info");
				// Only the error code is restored from serialized data. The error record is not
				// serialized and is null after a round trip.
				this.MsiError = (Error)info.GetInt32("MsiError");
			}

			/// <summary>
			/// Retrieves details of serialized exceptions.
			/// </summary>
			/// <param name="info">The Microsoft .NET Framework object from which the information for the object 
			/// are to be serialized or deserialized.</param>
			/// <param name="context">The context of Microsoft .NET Framework serialization.</param>
			[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				if (info == null)
					throw new ArgumentNullException("info");
				// The code is stored as an int under the key read back by the serialization
				// constructor.
				info.AddValue("MsiError", (int)this.MsiError);
				base.GetObjectData(info, context);
			}
		}

		/// <summary>
		/// Represents database merge exceptions.
		/// </summary>
		[Serializable()]
		public class MsiMergeException : MsiException
		{
            /// <summary>
            /// Initializes a new instance of the <see cref="MsiMergeException"/> class.
            /// </summary>
            public MsiMergeException() {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiMergeException"/> class with a specified
            /// error message.
            /// </summary>
            /// <param name="message">The message that describes the error.</param>
            public MsiMergeException(string message) : base(message) {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiMergeException"/> class with a specified
            /// error message and a reference to the inner exception that is the cause of this
            /// exception.
            /// </summary>
            /// <param name="message">The error message that explains the reason for the exception.</param>
            /// <param name="innerException">The exception that is the cause of the current exception, 
            /// or a null reference if no inner exception is specified.</param>
            public MsiMergeException(string message, Exception innerException) : base(message, innerException) {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiMergeException"/> class with a specified
            /// error code.
            /// </summary>
            /// <param name="error">Error code.</param>
            public MsiMergeException(Error error) : base(error) {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiMergeException"/> class with serialized data.
            /// </summary>
            /// <param name="info">The Microsoft .NET Framework object from which the information for the object 
            /// are to be serialized or deserialized.</param>
            /// <param name="context">The context of Microsoft .NET Framework serialization.</param>
            protected MsiMergeException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                // This adds no fields of its own. The base constructor restores the error code.
                if (info == null)
                    throw new ArgumentNullException("info");
            }

            /// <summary>
            /// Retrieves details of serialized exceptions.
            /// </summary>
            /// <param name="info">The Microsoft .NET Framework object from which the information for the object 
            /// are to be serialized or deserialized.</param>
            /// <param name="context">The context of Microsoft .NET Framework serialization.</param>
            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                if (info == null)
                    throw new ArgumentNullException("info");
                // Everything is delegated to the base so that the MsiError value is written.
                base.GetObjectData(info, context);
            }
		}

        /// <summary>
        /// Represents validation exceptions.
        /// </summary>
        [Serializable()]
        public partial class MsiValidationException : MsiException
        {
            private ReadOnlyCollection<ViewError> _validationError;

            /// <summary>
            /// Collection of validation errors.
            /// </summary>
            public ReadOnlyCollection<ViewError> ValidationError
            {
                get { return _validationError; }
                private set { _validationError = value; }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiValidationException"/> class.
            /// </summary>
            public MsiValidationException()
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiValidationException"/> class with a specified
            /// error message.
            /// </summary>
            /// <param name="message">The message that describes the error.</param>
            public MsiValidationException(string message)
                : base(message)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiValidationException"/> class with a specified
            /// error message and a reference to the inner exception that is the cause of this
            /// exception.
            /// </summary>
            /// <param name="message">The error message that explains the reason for the exception.</param>
            /// <param name="innerException">The exception that is the cause of the current exception, 
            /// or a null reference if no inner exception is specified.</param>
            public MsiValidationException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="MsiValidationException"/> class with a specified
            /// collection of validation errors.
            /// </summary>
            /// <param name="error">Validation errors.</param>
            public MsiValidationException(IEnumerable<ViewError> error)
                : base(Error.InvalidData)
            {
                // The errors are copied into a new list, so later changes to the source sequence
                // do not reach the exception. A null sequence throws here.
                ValidationError = new List<ViewError>(error).AsReadOnly();
            }
        }
		#endregion
	}
}
