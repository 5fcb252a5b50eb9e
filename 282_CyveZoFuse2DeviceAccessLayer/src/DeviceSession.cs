/*
 * Keeps one hearing-instrument object per ear and offers operations that read or change its
 * identification data, programs, properties, mute state, fitting block, receiver data, certificate
 * and flex price point. Most operations turn a single EarSide into RightHearingInstrument or
 * LeftHearingInstrument through GetHearingInstrument, which returns null for any other side value,
 * so several public methods split Both into two single-side calls. Work that talks to the device
 * runs as a named DeviceTask.Run job or on Task.Run, while property edits on the in-memory
 * instrument run inline. The per-side fitting block cache and device version are stored next to
 * each instrument and are dropped whenever that instrument is cleared. Instruments come from a
 * driver name, from detected device information or from align and replace. The shared
 * FittingSession and DeviceConfigurationMap are updated as instruments are created or cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.HiPro;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Workflows;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Helpers;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Production;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Ratatosk.Helpers;

// ReSharper disable CheckNamespace
namespace CyveZo.Fuse2.DeviceAccessLayer
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Fuse implementation of <see cref="IDeviceSession"/>
    /// </summary>
    /// <seealso cref="DeviceHandler" />
    /// <seealso cref="IDeviceSession" />
    internal class DeviceSession : DeviceHandler, IDeviceSession
    {
        /// <summary>
        /// Feature value id that falls back to the curve stored under _TulipDome in
        /// GetVentOffsetCurve when the vent correction dictionary has no entry for it.
        /// </summary>
        private const string _ClosedDome = "Closed Dome";
        private const string _TulipDome = "Tulip Dome";
	    /// <summary>
	    /// Key of the instrument-level property that holds streamer names; it is read and written
	    /// only when its value's runtime type name equals _SystemString.
	    /// </summary>
	    private const string _StreamerName = "StreamerName";
		/// <summary>
		/// Compared with Value.GetType().ToString(), so the streamer-name property is handled only
		/// when its value is a string array.
		/// </summary>
		private const string _SystemString = "System.String[]";

        #region fields/properties

        /// <summary>
        /// Right-ear instrument. The create methods, SetHearingInstrument and align and replace set
        /// it, and the clear methods reset it to null, disposing it first unless told not to.
        /// </summary>
        internal HearingInstrument RightHearingInstrument { get; set; }
        internal HearingInstrument LeftHearingInstrument { get; set; }

        /// <summary>
        /// Fitting block bytes from the last successful CreateFittingBlock for each side. They are
        /// dropped together with the instrument, so a block is never paired with a later
        /// instrument.
        /// </summary>
        private byte[] RightFittingBlockCache { get; set; }
        private byte[] LeftFittingBlockCache { get; set; }

        /// <summary>
        /// Brand name per side, read by GetDeviceBrandCache; the internal setter lets other code in
        /// the assembly fill it.
        /// </summary>
        internal string RightDeviceBrandCache { get; set; }
        internal string LeftDeviceBrandCache { get; set; }

        /// <summary>
        /// Gets the version of the HearingInstrument of the left side.
        /// Is NULL in case when the HearingInstrument is not created, e.g. the device is not connected.
        /// </summary>
        /// <value>
        /// The version of the left HearingInstrument.
        /// </value>
        public Version LeftDeviceVersion { get; internal set; }

        /// <summary>
        /// Gets the version of the HearingInstrument of the right side.
        /// Is NULL in case when the HearingInstrument is not created, e.g. the device is not connected.
        /// </summary>
        /// <value>
        /// The version of the right HearingInstrument.
        /// </value>
        public Version RightDeviceVersion { get; internal set; }

        /// <summary>
        /// Translates between DeviceConfiguration values and calibration-setup key strings through
        /// its two indexers. Initialize is called on it each time an instrument is created.
        /// </summary>
        public DeviceConfigurationMap DeviceConfigurationMap { get; private set; }

        /// <summary>
        /// DeviceNameFunction - Function to get Device Name, if this is not set, it will use detectd product name.
        /// </summary>
        public Func<IDeviceInformation, string> DeviceNameFunction { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// The configuration map starts empty here and is initialised from each new instrument
        /// later.
        /// </summary>
        internal DeviceSession(DeviceManager deviceManager)
            : base(deviceManager)
        {
            DeviceConfigurationMap = new DeviceConfigurationMap();
        }

        #endregion

        #region public interface

        /// <summary>
        /// Creates an instrument from a driver id only when the side has none whose Name equals
        /// that id, so a repeated call with the same id keeps the existing instrument and its
        /// state. The new instrument replaces the old one through SetHearingInstrument, which runs
        /// the full ClearHearingInstrument first when clearFittingSessionInstrument is true. Any
        /// failure is logged and rethrown as a critical DFuseException, so callers see that type
        /// and not the original exception.
        /// </summary>
        public async Task CreateHearingInstrument(EarSide side, string deviceId, bool clearFittingSessionInstrument = true, bool disposeDeviceSessionInstrument = true)
        {
            // Only Left or Right is accepted; Both and None throw before any state changes.
            if (!side.IsMonaural())
                throw new CyveZo.Fuse3.Exceptions.DFuseException("Illegal side value used in setting hi", CyveZo.Fuse3.Exceptions.ExceptionSeverity.Critical);

            if (this.ShouldCreateHearingInstrument(side, deviceId))
            {
                CyveZoLogger.Instance.Log("Creating " + deviceId, Category.Debug);
                try
                {
                    var hi = HearingInstrument.CreateHearingInstrument(deviceId);

                    // ConfigureAwait(true) resumes on the caller's context before the
                    // configuration map is initialised.
                    await this.SetHearingInstrument(side, hi, clearFittingSessionInstrument, disposeDeviceSessionInstrument)
                        .ConfigureAwait(true);

                    // The map is initialised from the newest instrument, so it reflects whichever
                    // side was created last.
                    DeviceConfigurationMap.Initialize(hi);
                }
                catch (Exception exception)
                {
                    CyveZoLogger.Instance.LogException(exception);
                    throw new CyveZo.Fuse3.Exceptions.DFuseException("Cannot create HearingInstrument", CyveZo.Fuse3.Exceptions.ExceptionSeverity.Critical);
                }
            }
        }

        /// <summary>
        /// Synchronous clear used by CreateHearingInstrumentFromDetected. Unlike
        /// ClearHearingInstrument it never disconnects the FittingSession, never checks it for null
        /// and never touches detected device information. For each side contained in side it
        /// optionally disposes the instrument. It then drops the instrument, the cached fitting
        /// block and the version, and optionally the FittingSession instrument.
        /// </summary>
        private void DoClearHearingInstrument(EarSide side, bool clearFittingSessionInstrument = true, bool disposeDeviceSessionInstrument = true)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                // When disposeDeviceSessionInstrument is false the object is only detached, so a
                // holder of another reference, such as the FittingSession, can keep using it.
                if (disposeDeviceSessionInstrument)
                {
                    RightHearingInstrument?.Dispose();
                }

                RightHearingInstrument = null;
                RightFittingBlockCache = null;
                RightDeviceVersion = null;

                if (clearFittingSessionInstrument)
                {
                    FittingSession.RightInstrument = null;
                }
            }

            if (side.ContainsSide(EarSide.Left))
            {
                if (disposeDeviceSessionInstrument)
                {
                    LeftHearingInstrument?.Dispose();
                }

                LeftHearingInstrument = null;
                LeftFittingBlockCache = null;
                LeftDeviceVersion = null;

                if (clearFittingSessionInstrument)
                {
                    FittingSession.LeftInstrument = null;
                }
            }

			// Program wrappers for the same side or sides are emptied so they no longer point at
			// the dropped instrument.
			DevicePrograms.ClearProgramCollection(side);
        }

        /// <summary>
        /// Rebuilds one side's instrument from detection results. It clears the side, looks up the
        /// product by detected name and private label, and takes the latest CDI for the detected
        /// major version. If DeviceNameFunction returns a non-blank name, useCDI becomes true and
        /// the instrument is built from the FittingSession node's product identification. Otherwise
        /// it is built from the CDI version text. Example: with no name function and detected major
        /// version 3, the latest CDI for major 3 becomes the driver name.
        /// </summary>
        public void CreateHearingInstrumentFromDetected(EarSide side, bool clearFittingSessionInstrument = true, bool disposeDeviceSessionInstrument = true)
        {
            if (!side.IsMonaural())
                throw new CyveZo.Fuse3.Exceptions.DFuseException("Illegal side value used in setting hi", CyveZo.Fuse3.Exceptions.ExceptionSeverity.Critical);

            // Do ClearHearingInstrument
            this.DoClearHearingInstrument(side, clearFittingSessionInstrument, disposeDeviceSessionInstrument);

            // Null when nothing was detected on that side; every later use is null-conditional and
            // falls back to 0 for the private label and the major version.
            var deviceInformation = DeviceDetect.GetDeviceInformation(side);

            var oemProduct = deviceInformation?.DeviceName.Name;

            var product = ConfigMan?.GetProduct(
                oemProduct,
                deviceInformation?.PrivateLabel ?? 0, false);

            var version = product?.GetLatestCDIForMajorVersion(deviceInformation?.DeviceName.Version.Major ?? 0);

            var useCDI = false;
            // A null function or a blank result leaves deviceName to the CDI fallback below.
            string deviceName = DeviceNameFunction?.Invoke(deviceInformation);

            // If the device name function doesn't provide a device name then use CDI.
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                // With no product or no CDI version found, deviceName stays null at this point.
                deviceName = version?.ToString();
            }
            else
            {
                // A caller-supplied name switches creation to the fitting-network-node path; after
                // that the name only appears in the log line.
                useCDI = true;
            }

            HearingInstrument hi;
            if (useCDI)
            {
                // The product identification comes from the node the FittingSession already holds
                // for this side; any side other than Right reads the left node.
                var fittingNetworkNode = GetFittingNetworkNode(side);
                var productIdItem = ProductIdentificationItem.CreateFrom(fittingNetworkNode);
                hi = HearingInstrument.CreateHearingInstrument(productIdItem);
            }
            else
            {
                hi = HearingInstrument.CreateHearingInstrument(deviceName);
            }

            CyveZoLogger.Instance.Log($"CDI:: Used CDI for {side} instrument {product?.ModelName ?? deviceName}: {version}", Category.Information);

            // Stores the new instrument on the requested side; because the IsMonaural check
            // passed, every non-Right value here is Left.
            if (side == EarSide.Right)
            {
                if (disposeDeviceSessionInstrument)
                {
                    RightHearingInstrument?.Dispose();
                }

                RightHearingInstrument = hi;
            }
            else
            {
                if (disposeDeviceSessionInstrument)
                {
                    LeftHearingInstrument?.Dispose();
                }

                LeftHearingInstrument = hi;
            }

            // The configuration map is initialised from the new instrument, as in
            // CreateHearingInstrument.
            DeviceConfigurationMap.Initialize(hi);
        }

        /// <summary>
        /// Full teardown for each side contained in side. It optionally disposes and drops the
        /// instrument and disconnects the FittingSession on a device task if that side is
        /// connected. It then clears the FittingSession instrument, the fitting block cache and the
        /// version. Program collections are always emptied; detected device information is cleared
        /// only when clearDeviceInfo is true. Exceptions are logged and not rethrown, and one
        /// thrown by the first side skips the rest.
        /// </summary>
        public async Task ClearHearingInstrument(EarSide side, bool clearDeviceInfo = false, bool disposeDeviceSessionInstrument = true)
        {
            try
            {
                // Nothing is cleared for a side while FittingSession is null, not even the local
                // instrument field.
                if (side.ContainsSide(EarSide.Right) && FittingSession != null)
                {
                    if (disposeDeviceSessionInstrument)
                    {
                        RightHearingInstrument?.Dispose();
                    }

                    RightHearingInstrument = null;
                    if (FittingSession.IsRightConnected)
                    {
                        // The disconnect runs as a named device task for the side and is awaited
                        // before the session instrument is cleared.
                        await DeviceTask.Run(() => { FittingSession.Disconnect(CyveZo.Ratatosk.Side.Right); }, "Disconnect",
                            side).ConfigureAwait(false);
                    }

                    FittingSession.RightInstrument = null;
                    RightFittingBlockCache = null;
                    RightDeviceVersion = null;
                }

                if (side.ContainsSide(EarSide.Left) && FittingSession != null)
                {
                    if (disposeDeviceSessionInstrument)
                    {
                        LeftHearingInstrument?.Dispose();
                    }

                    LeftHearingInstrument = null;
                    if (FittingSession.IsLeftConnected)
                    {
                        await DeviceTask.Run(() => { FittingSession.Disconnect(CyveZo.Ratatosk.Side.Left); }, "Disconnect",
                            side).ConfigureAwait(false);
                    }

                    FittingSession.LeftInstrument = null;
                    LeftFittingBlockCache = null;
                    LeftDeviceVersion = null;
                }

				// Runs even when FittingSession is null, so program wrappers are emptied in every
				// case that gets this far.
				DevicePrograms.ClearProgramCollection(side);

                if (clearDeviceInfo)
                {
                    // Detected information is kept unless requested, so a later rebuild from
                    // detection still finds data for this side.
                    await DeviceDetect.ClearDeviceInformation(side).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                CyveZoLogger.Instance.LogException(exception);
            }
        }

        /// <summary>
        /// Returns the cached block of one side. The result is null for Both or None, and null when
        /// no CreateFittingBlock has succeeded since the last clear.
        /// </summary>
        internal byte[] GetFittingBlockCache(EarSide side)
        {
            byte[] data = null;

            if (side.IsMonaural())
            {
                data = side == EarSide.Right
                    ? RightFittingBlockCache
                    : LeftFittingBlockCache;
            }
            return data;
        }

        /// <summary>
        /// Produces the fitting block bytes for one side and caches them. With createFittingBlock
        /// true it writes the info space, then builds the buffer with packed symbols, device info
        /// in the MiniID and cache use. Otherwise it runs the instrument's FittingBlockHandler
        /// write command on a device task to fill a byte list; without that command data stays
        /// null. Receiver data is then logged when detected information exists. The cache is
        /// overwritten only when nothing threw; a failure returns null and keeps the previous
        /// cache.
        /// </summary>
        public async Task<byte[]> CreateFittingBlock(EarSide side, bool createFittingBlock = true, bool writeToFile = false)
        {
            // Set fresh cache.
            byte[] data = null;
            var success = true;

            if (side.IsMonaural())
            {
                try
                {
                    var hi = GetHearingInstrument(side);

                    var fbDataList = new List<byte>();
                    if (hi != null)
                    {
                        if (createFittingBlock)
                        {
                            // Runs before CreateFittingBlockBuffer, so the buffer is built after
                            // the info space for this side has been written.
                            DeviceInfoSpace.WriteInfoSpaceData(side);
                            data = hi.CreateFittingBlockBuffer(
                                Ratatosk.Product.FittingBlockOptions.PackFittingSymbols | 
                                Ratatosk.Product.FittingBlockOptions.AddDeviceInfoToMiniID | 
                                Ratatosk.Product.FittingBlockOptions.UseCache);
                        }
                        else if (hi.Commands.ContainsKey("FittingBlockHandler.WriteFittingBlockToBuffer"))
                        {
                            // The command runs on a device task; its return value is only logged,
                            // so the bytes are taken from the list whatever it reports.
                            await DeviceTask.Run(() =>
                            {
                                var writeResult = hi.Commands["FittingBlockHandler.WriteFittingBlockToBuffer"].Execute(fbDataList, false);
                                CyveZoLogger.Instance.Log($"FittingBlock:: {@"FittingBlockHandler.WriteFittingBlockToBuffer"} command returned: {writeResult}", Category.Debug);
                            }, "FittingBlockCreateBufferCommand", side)
                                .ConfigureAwait(false);

                            // need to check for null 
                            if (fbDataList != null) {
                                // The list is copied after the task completes, so data is an empty
                                // array, not null, when the command added nothing.
                                data = fbDataList.ToArray();
                            }
                        }
                    }

                    // Write the receiver info from FBH to log
                    if (DeviceDetect.GetDeviceInformation(side) is DeviceInformation deviceInfo)
                    {
                        // Used only in the log line; GetDateModified may return the detected date
                        // instead of the instrument's own.
                        var dateModified = GetDateModified(side);
                        var detectableNetworkNode = deviceInfo.FittingNetworkNode;                       

                        // Both blackboard values are read only for logging; each is null when the
                        // key is missing or the value is not ReceiverData.
                        var receiverAuto = GetReceiverData(side, "FittedReceiverData");
                        var receiverFitted = GetReceiverData(side, "AcceptedReceiverData");

                        CyveZoLogger.Instance.Log($"ReceiverData:: Detectable receiver data for {side}: {detectableNetworkNode}{Environment.NewLine}DateModified={dateModified.DateTime} {Environment.NewLine}FittedReceiverData:        Version={receiverAuto?.RomVersion}, SerialNumber={receiverAuto?.SerialNumber}, Side={receiverAuto?.Side}, PowerLevel={receiverAuto?.PowerLevel}, TubeLenght={receiverAuto?.TubeLength} {Environment.NewLine}AcceptedReceiverData: Version={receiverFitted?.RomVersion}, SerialNumber={receiverFitted?.SerialNumber}, Side={receiverFitted?.Side}, PowerLevel={receiverFitted?.PowerLevel}, TubeLenght={receiverFitted?.TubeLength}", Category.Information);
                    }
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    success = false;
                }
                finally
                {
                    // Example: a successful right-side build of 512 bytes makes
                    // RightFittingBlockCache those 512 bytes. A side without an instrument or
                    // command stores null. An exception leaves the old cache untouched.
                    if (success)
                    {
                        if (side == EarSide.Right)
                            RightFittingBlockCache = data;
                        else
                            LeftFittingBlockCache = data;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Loads a fitting block into the side's instrument and rebuilds the program wrappers. The
        /// program list is captured before LoadFromFittingBlock. Wrappers are rebuilt from that
        /// list between marking presets not online and marking them offline. Errors are logged and
        /// not rethrown; Both, None or a missing instrument do nothing.
        /// </summary>
        public void SetFittingBlock(EarSide side, byte[] data)
        {
            if (side.IsMonaural())
            {
                try
                {
                    var hi = GetHearingInstrument(side);
                    if (hi != null)
                    {
                        // ToList captures the program objects before loading, because the wrappers
                        // are rebuilt from this list and not from hi.Programs afterwards.
                        var programs = hi.Programs.ToList();
                        hi.LoadFromFittingBlock(data, true, false);

                        DevicePrograms.MarkProgramsPresetModeOnLine(side, false);
                        DevicePrograms.CreateProgramWrappersFromHearingInstrumentPrograms(side, programs, true);
                        DevicePrograms.MarkProgramsPresetModeOffline(side);
                    }
                }
                catch (Exception e)
                {
                    CyveZoLogger.Instance.LogException(e);
                }
            }
        }

		/// <summary>
		/// Switches analog volume control on the active program's blackboard, only when the flag
		/// key exists. Enabling writes the flag and the sense port only when the flag was off, so
		/// an already enabled control keeps its current port. Disabling clears only the flag and
		/// leaves the port value as it was.
		/// </summary>
		public void UpdateAnalogVCOsParams(EarSide side, bool enableAVC)
		{
			var program = this.GetHearingInstrument(side)?.Program;
			if (program != null && program.Blackboard.Properties.ContainsKey("Os.IsAnalogVolumeControlEnabled"))
			{
				// The value is unboxed directly as bool, so a non-bool value throws
				// InvalidCastException here.
				var isAvcEnabled = (bool)program.Blackboard.Properties["Os.IsAnalogVolumeControlEnabled"].Value;

				if (enableAVC)
				{
					if (!isAvcEnabled)
					{
						program.Blackboard.Properties["Os.IsAnalogVolumeControlEnabled"].Value = true;
						program.Blackboard.Properties["Os.AnalogVolumeControlSensePort"].Value = "Port5";
					}
				}
				else
				{
					if (isAvcEnabled)
					{
						program.Blackboard.Properties["Os.IsAnalogVolumeControlEnabled"].Value = false;
					}
				}
			}
		}

        /// <summary>
        /// Sets the volume up/down short threshold to its minimum value whenever the current value
        /// differs. Nothing is written when the key is missing or the value already matches the
        /// minimum.
        /// </summary>
        public void UpdateVCButtonThresoldOsParams(EarSide side)
        {
            var program = this.GetHearingInstrument(side)?.Program;
            if (program != null && program.Blackboard.Properties.ContainsKey("Os.VolumeUpDownShortThreshold"))
            {
				var fvdCurveThresholdMinimumNotEqValue = program.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].MinimumValue;
				var fvdCurveThresholdNotEqValue = program.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].Value;
				
				if (fvdCurveThresholdMinimumNotEqValue != fvdCurveThresholdNotEqValue)
                {
                    program.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].Value = program.Blackboard.Properties["Os.VolumeUpDownShortThreshold"].MinimumValue;
                }                
            }
        }

        /// <summary>
        /// Returns true if device is BLE else false
        /// </summary>
        /// <param name="side">This is left, right or both.  Singular EarSide value required</param>
        /// <returns></returns>
        public bool IsBLEDevice(EarSide side)
        {
            // An instrument counts as BLE when its storage layout has either radio layout item; a
            // missing instrument, including for Both or None, gives false.
            var result = false;
            var hearingInstrument = this.GetHearingInstrument(side);
            if (hearingInstrument != null)
            {
                result = hearingInstrument.StorageLayout.LayoutItems.ContainsKey("RadioFirmware") ||
                         hearingInstrument.StorageLayout.LayoutItems.ContainsKey("RadioMacLow");
            }
            return result;
        }

        /// <summary>
        /// Sets the device brand name for BLE device
        /// </summary>
        /// <param name="side">This is left, right or both.  Singular EarSide value required</param>
        /// <param name="brandName"></param>
        public void SetBLEDeviceBrandName(EarSide side, string brandName)
        {
            var hearingInstrument = this.GetHearingInstrument(side);
            // Brand is overwritten only when a non-empty name differs from a non-null current
            // value, so an instrument whose Brand is null keeps it.
            if (hearingInstrument != null && !string.IsNullOrEmpty(brandName) && hearingInstrument.HearingInstrumentProperties.ContainsKey("Brand") && hearingInstrument.HearingInstrumentProperties["Brand"].Value != null && hearingInstrument.HearingInstrumentProperties["Brand"].Value.ToString() != brandName)
            {
                    hearingInstrument.HearingInstrumentProperties["Brand"].Value = brandName;
            }
        }

        /// <summary>
        /// Returns string.Empty for Both or None and the cached value, which may be null, for a
        /// single side.
        /// </summary>
        public string GetDeviceBrandCache(EarSide side)
        {
            string devicBrandName = string.Empty;

            if (side.IsMonaural())
            {
                devicBrandName = side == EarSide.Right
                    ? RightDeviceBrandCache
                    : LeftDeviceBrandCache;
            }
            return devicBrandName;
        }

        /// <summary>
        /// Gets the muted state.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public bool GetMutedState(EarSide side)
        {
            // Both and None report unmuted instead of combining the two sides.
            if (!side.IsMonaural())
            {
                return false;
            }
            // The state comes from the flags stored in DevicePrograms, not from the device; a null
            // DevicePrograms reads as false.
            return side == EarSide.Left ? DevicePrograms?.MutedLeft ?? false : DevicePrograms?.MutedRight ?? false;
        }

        /// <summary>
        /// Sets the muted state.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="isMuted">if set to <c>true</c> [is muted].</param>
        /// <param name="forceMute"></param>
        public async Task SetMutedStateAsync(EarSide side, bool isMuted, bool forceMute = false)
        {

            // Left is handled before Right, and each side awaits its own device task, so Both
            // makes two round trips one after the other.
            if (side.ContainsSide(EarSide.Left))
            {
                await ChangeInstrumentMuteState(EarSide.Left, isMuted, forceMute).ConfigureAwait(false);
            }

            if (side.ContainsSide(EarSide.Right))
            {
                await ChangeInstrumentMuteState(EarSide.Right, isMuted, forceMute).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Forwards to IsDooku1PlatformOrLater for the given side.
        /// </summary>
        public bool IsDooku1OrLater(EarSide side)
        {
            return IsDooku1PlatformOrLater(side);
        }

        #endregion

        #region internal interface

        /// <summary>
        /// Changes the state of the instrument mute.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="isMuted">if set to <c>true</c> [is muted].</param>
        /// <param name="forceMute"></param>
        private Task ChangeInstrumentMuteState(EarSide side, bool isMuted, bool forceMute = false)
        {
            // Despite the variable name, a device in DFU mode on any side stops the change for
            // every side, and nothing is recorded.
            var otherSideConnectedInDFU = DeviceConnect.GetConnectedDeviceInDFUModeSide();

            // Do not do anything for connected device in DFU mode
            if (otherSideConnectedInDFU != EarSide.None)
	            return Task.CompletedTask;

            // Runs on a device task. A side the FittingSession reports as disconnected is skipped
            // entirely, so its stored muted flag is not updated either.
            return DeviceTask.Run(() =>
            {
                if ((side == EarSide.Right && FittingSession.IsRightConnected) ||
                    (side == EarSide.Left && FittingSession.IsLeftConnected))
                {
                    // get the channel & hearing instrument
                    var channel = DeviceCommunication.GetChannel(side);
                    // Mute rule: mute when currently unmuted and muting is asked for, or whenever
                    // forceMute is true; unmute only when currently muted and unmuting is asked
                    // for. Example: already muted, isMuted true and forceMute false sends nothing
                    // to the device, yet the stored flag is still set below.
                    var instrument = GetHearingInstrument(side);
                    var program = instrument?.Program;



                    // get the current mute state
                    var isInstrumentMuted = GetMutedState(side);

                    // determine if we need to bring up feedback protection
                    if ((!isInstrumentMuted & isMuted | forceMute))
                        instrument?.Mute(channel);
                    else if (isInstrumentMuted && !isMuted)
                        instrument?.UnMute(channel);

                    // The stored flag is set to isMuted on every connected call, even when no
                    // command went out, and GetMutedState reads this flag next time.
                    DevicePrograms.SetMuted(side, isMuted);
                }
            }, "ChangeInstrumentMuteState", side);
        }

        /// <summary>
        /// Devices are 'mute early volume late' meaning you have to get them stable before you unmute the device.  This method does that.
        /// </summary>
        /// <param name="side"></param>
        public async Task SetMutedStateAfterCalibrationAsync(EarSide side)
        {
            // Both becomes Right then Left; a single side is handled only when DeviceConnect
            // reports it connected, otherwise the call does nothing.
            if (side.IsBinaural())
            {
                await SetMutedStateAfterCalibrationAsync(EarSide.Right).ConfigureAwait(false);
                await SetMutedStateAfterCalibrationAsync(EarSide.Left).ConfigureAwait(false);
            }
            else if (side.IsMonaural() && DeviceConnect.ConnectedSide.ContainsSide(side))
            {
                var program = GetHearingInstrument(side)?.Program;

                // Always runs VolumeControl.SetMuteEnable with the argument true on the side's
                // active program.
                await DevicePrograms.ExecuteCommand(side, program, "VolumeControl.SetMuteEnable", new object[] { true })
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the accessory list from the left instrument's program when left is connected,
        /// otherwise from the right one. With neither side connected the null-conditional chain
        /// makes the result null. The device task waits one second after the command before it
        /// completes. Any exception leaves the empty list created first as the result.
        /// </summary>
        public async Task<IEnumerable<Accessory>> GetAccessoryFromFittingBlock()
        {
            IEnumerable<Accessory> accessories = new List<Accessory>();
            await DeviceTask.Run(async () =>
            {
                try
                {
                    HearingInstrumentProgram hearingInstrumentProgram = null;

                    // Left wins when both sides are connected, so a binaural session reads only
                    // the left fitting block.
                    if (DeviceConnect.IsConnected(EarSide.Left))
                    {
                        hearingInstrumentProgram = LeftHearingInstrument.Program;
                    }
                    else if (DeviceConnect.IsConnected(EarSide.Right))
                    {
                        hearingInstrumentProgram = RightHearingInstrument.Program;
                    }

                   // The cast expects the command to return a sequence of Accessory; any other
                   // type throws InvalidCastException and the empty list is returned.
                   accessories = (IEnumerable<Accessory>)hearingInstrumentProgram?
                   .Commands["WirelessConfiguration.GetAccessoriesFromFittingBlock"]?.Execute();

                    // This delay is to ensure the device is not loaded with burst of messages before CR process finishes.                        
                    await Task.Delay(1000);
                }
                catch (Exception)
                {
                }
            }, "FittingBlockGetAccessoryCommand").ConfigureAwait(false);

            return accessories;
        }

        /// <summary>
        /// Gets the serial number. ()
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public string GetSerialNumber(EarSide side)
        {
            // Empty string, never null, when there is no instrument or its serial number is null.
            var instrument = GetHearingInstrument(side);
            return instrument?.StorageLayout.MiniIdentificationItem.SerialNumber ?? string.Empty;
        }

        /// <summary>
        /// Gets the date modified. ()
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public DateTimeOffset GetDateModified(EarSide side)
        {
            // Returns MinValue when nothing is detected. If the instrument's MiniID serial matches
            // the detected serial, the date from LastFittedID is used, except when the detected
            // date is set and differs by more than two seconds. Then the detected date wins.
            // Without a match, or when the stored date is MinValue, the detected date is returned.
            // Example: stored 10:00:00 and detected 10:00:05 differ by 5 s, so 10:00:05 is
            // returned.
            var dateModified = DateTimeOffset.MinValue;

            var deviceInfo = DeviceDetect.GetDeviceInformation(side);
            if (deviceInfo != null)
            {
                var instrument = GetHearingInstrument(side);
                //first we check the we are "refitting" the detected device - if yes only then do we pick up the Timestamp otherwise we will use the timestamp on the detected device
                if (instrument != null && deviceInfo.SerialNumber == instrument.StorageLayout.MiniIdentificationItem.SerialNumber)
                {
                    // at the first check the instruments fitting dateModified from  LastFittedID 
                    dateModified = GetLastFittedId(side).ToDateTimeOffset();

                    // Signed difference in seconds; Math.Abs makes the two-second tolerance apply
                    // in both directions.
                    var dtmDiffSec = dateModified.Subtract(deviceInfo.DateModified).TotalSeconds;
                    CyveZoLogger.Instance.Log($"DateModified from {side} HI: {dateModified}", Category.Debug);

                    if (deviceInfo.DateModified != DateTimeOffset.MinValue && (Math.Abs(dtmDiffSec) > 2))
                    {
                        dateModified = deviceInfo.DateModified;
                        CyveZoLogger.Instance.Log($"DateModified adjusted from {side} HI: {dateModified}", Category.Debug);
                    }
                }
                else
                {
                    // Logs the date while it is still MinValue; the detected date replaces it just
                    // below.
                    CyveZoLogger.Instance.Log($"DateModified from {side} DeviceInformation: {dateModified}", Category.Debug);
                }

                // at the second check the architecture dependant executed GetDateModified (usually DeviceInformation.DateModified)
                if (dateModified == DateTimeOffset.MinValue)
                {
                    // Reached for a non-matching instrument and whenever the LastFittedID path
                    // left MinValue.
                    dateModified = deviceInfo.DateModified;
                }
            }

            return dateModified;
        }



        /// <summary>
        /// Updates the date modified. ()
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="timestampSave">The timestamp save.</param>
        public void UpdateDateModified(EarSide side, DateTimeOffset? timestampSave)
        {
            // Handle null or empty string
            if (this.DeviceDetect.GetDeviceInformation(side) is DeviceInformation deviceInfo && timestampSave != null)
            {
                // Overwrites the detected date only for a DeviceInformation instance and a
                // non-null timestamp; otherwise nothing happens. GetDateModified then prefers this
                // value when it is more than two seconds from the instrument's date.
                deviceInfo.DateModified = timestampSave.Value;
            }
        }


		public void LogLastFittedID(EarSide side = EarSide.Both, [CallerMemberName] string caller = "")
		{
		}

        /// <summary>
        /// Gets the last fitted id.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public uint GetLastFittedId(EarSide side)
        {
			LogLastFittedID(side,"GetLastFittedId");

            // LastFittedID is a 64-bit property whose upper 32 bits hold the date stamp. The value
            // is unboxed as long, reinterpreted as ulong and shifted right by 32. Example:
            // 0x00000005_0000ABCD gives 5. A missing instrument, program or property gives 0.
            ulong fittingId = 0;

            var hi = GetHearingInstrument(side);
            if (hi?.Program?.Properties?.ContainsKey("LastFittedID") == true)
            {
                // The cast chain needs the boxed value to be a long; a boxed int or ulong throws
                // InvalidCastException.
                fittingId = (ulong)(long)hi.Program.Properties["LastFittedID"].Value;
                fittingId = (fittingId >> 32);
            }

            // After the 32-bit shift the value always fits in 32 bits, so Convert.ToUInt32 cannot
            // overflow.
            return Convert.ToUInt32(fittingId);
        }

        /// <summary>
        /// Sets the last fitted id.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="date">The date.</param>
        public void SetDateModified(EarSide side, DateTimeOffset date, bool throwIfZero = true)
        {
			// Writes the date into the upper 32 bits of LastFittedID and keeps the lower 32 bits
			// already stored. Example: a date converting to 0x5 with stored 0x00000007_0000ABCD
			// gives 0x00000005_0000ABCD. The property is assigned before the zero check, so with
			// throwIfZero an all-zero result is stored first and then the exception is thrown.
			var hi = GetHearingInstrument(side);
			if (hi?.Program?.Properties?.ContainsKey("LastFittedID") == true)
			{
				ulong dateMod = date.ToUInt32();
				ulong fittingIdReserved = (ulong)(long)hi.Program.Properties["LastFittedID"].Value;

				ulong fittingIdReservedMask = 0xFFFFFFFF;

				// The shift binds tighter than the OR and the mask keeps only the lower half, so
				// the old upper date bits are dropped.
				ulong fittingId = dateMod << 32 | (fittingIdReserved & fittingIdReservedMask);
				hi.Program.Properties["LastFittedID"].Value = (long)fittingId;

				if (fittingId == 0 && throwIfZero)
				{
					throw new Exception("Fitting ID can't be Zero");
				}

				LogLastFittedID(side, "SetDateModified");
			}
        }

        public void ResetOtherNetworkAddress(EarSide side)
        {
            var hearingInstrument = GetHearingInstrument(side);
            if (hearingInstrument != null)
            {
				// Both identification items get other-side network address 0. Only the in-memory
				// layout items change; nothing is written to the device in this method.
				hearingInstrument.StorageLayout.MiniIdentificationItem.OtherNetworkAddress = 
					new NetworkAddress(0);
				hearingInstrument.StorageLayout.ProductIdentificationItem.OtherNetworkAddress = 
					new NetworkAddress(0);
			}
        }

		/// <summary>
		/// Runs the E2E removal for Right then Left; the private overload skips a side without an
		/// instrument.
		/// </summary>
		public void RemoveE2E()
		{
			this.RemoveE2E(EarSide.Right);
			this.RemoveE2E(EarSide.Left);
		}

		/// <summary>
		/// Returns the raw bytes of the ADLShadow layout item. The result is null without an
		/// instrument, and any exception while reading is logged and also gives null.
		/// </summary>
		public byte[] GetRawAdlData(EarSide side)
		{
			byte[] result = null;

			try
			{
                var hi = GetHearingInstrument(side);
                if (hi != null)
                {
                    result = hi.StorageLayout.LayoutItems[
                        "ADLShadow"].RawData;
                }
            }
            catch(Exception ex)
            {

                CyveZoLogger.Instance.LogException(ex);

			}

			return result;
		}

        /// <summary>
		/// Commits the satisfy progress.
		/// </summary>
		public async Task RunSatisfyProgressCommand(EarSide side, bool reloadDataLogging, bool commitDataLogging)
		{
            // Runs the Satisfy commit command with the two flags on a device task when the
            // instrument supports it. Otherwise, also without an instrument, an error is logged
            // and the task completes normally.
            var hi = GetHearingInstrument(side);
            if (hi != null && hi.Commands.ContainsKey("Satisfy.CommitSatisfyProgress"))
            {
                await DeviceTask.Run(() =>
                {
                    var result =
                        hi.Commands["Satisfy.CommitSatisfyProgress"].Execute(reloadDataLogging, commitDataLogging);

                    CyveZoLogger.Instance.Log($"Satisfy:: {@"Satisfy.CommitSatisfyProgress"} command returned: {result}",
                        Category.Debug);
                }, "CommitProgressCommand", side).ConfigureAwait(false);
            }
            else
            {
                CyveZoLogger.Instance.Log(
                    $"Command not found: Satisfy.CommitSatisfyProgress",
                    Category.Error);
            }
        }

        /// <summary>
		/// Reloads the satisfy data.
		/// </summary>
		public async Task<object> RunSatisfyReloadCommandAsync(EarSide side)
		{
            // result is assigned inside the device task and read only after the await, so the
            // command's return value, or null when unsupported, is returned.
            object result = null;
            var hi = GetHearingInstrument(side);
            if (hi != null && hi.Commands.ContainsKey("DataLogging.ReloadSatisfy"))
            {
                await DeviceTask.Run(() =>
                {
                    result = hi.Commands["DataLogging.ReloadSatisfy"].Execute();

                    CyveZoLogger.Instance.Log($"Satisfy:: {@"DataLogging.ReloadSatisfy"} command returned: {result}",
                        Category.Debug);
                }, "ReloadSatisfyCommand", side).ConfigureAwait(false);
            }
            else
            {
                CyveZoLogger.Instance.Log(
                    $"Command not found: DataLogging.ReloadSatisfy",
                    Category.Error);
            }

            return result;
        }

        /// <summary>
        /// Updates the mini identification data. ()
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="deviceInfo">The device info.</param>
        /// <param name="brand">The brand.</param>
        /// <param name="options">The options.</param>
        /// <param name="privatelabel">The privatelabel.</param>
        public void UpdateMiniIdentificationDataOffline(EarSide side, IDeviceInformation deviceInfo, string brand = null, short options = 0, short privatelabel = 0)
        {
            // Apply to HI by side
            if (side.IsMonaural() && deviceInfo != null)
            {
                // Fills the in-memory MiniIdentificationItem from detected information without
                // talking to the device. It sets the serial, the BLE identifier parsed from the
                // device name, the side, the options and the private label. A known two-letter
                // brand code picks a fixed BrandInfo; any other or empty code keeps the brand
                // parsed from the device name. Network addresses are copied only when they parse
                // as int.
                var hi = GetHearingInstrument(side);
                if (hi != null)
                {
                    // Create all the data
                    var param = new BleIdentifier(deviceInfo.DeviceName?.ToString());
                    var miniIdentificationItem = hi.StorageLayout.MiniIdentificationItem;
                    miniIdentificationItem.SerialNumber = deviceInfo.SerialNumber;
                    miniIdentificationItem.BleIdentifier = param.ToBleIdentifier();
                    miniIdentificationItem.Side = side.ToSide();
                    miniIdentificationItem.OptionsForDevice = options;
                    miniIdentificationItem.PrivateLabel = privatelabel;

                    if (!string.IsNullOrEmpty(brand))
                    {
                        // Upper-casing with the current culture lets lower-case codes match the
                        // case labels below.
                        brand = brand.ToUpper();
                    }

                    switch (brand)
                    {
                        case "RS":
                            {
                                miniIdentificationItem.BrandInfo = XPlatform.BleIdentifier.Brand.CyveZo;
                            }
                            break;
                        case "BT":
                            {
                                miniIdentificationItem.BrandInfo = XPlatform.BleIdentifier.Brand.Obrirex;
                            }
                            break;
                        case "IN":
                            {
                                miniIdentificationItem.BrandInfo = XPlatform.BleIdentifier.Brand.Fenvora;
                            }
                            break;
                        case "DV":
                            {
                                miniIdentificationItem.BrandInfo = XPlatform.BleIdentifier.Brand.Cytelin;
                            }
                            break;
                        default:
                            // The default case covers null, empty and unknown codes.
                            miniIdentificationItem.BrandInfo = param.Brand;
                            break;
                    }

                    // The configuration is copied unchanged from the detected information.
                    miniIdentificationItem.DeviceConfiguration = deviceInfo.CurrentConfiguration;

                    if (!string.IsNullOrEmpty(deviceInfo.NetworkAddress))
                    {
                        // int.TryParse with default settings takes only decimal integers. Example:
                        // "42" gives address 42, while a hexadecimal or empty string leaves the
                        // old address.
                        if (int.TryParse(deviceInfo.NetworkAddress, out var netAddress))
                        {
                            miniIdentificationItem.NetworkAddress = new NetworkAddress(netAddress);
                        }
                    }

                    if (!string.IsNullOrEmpty(deviceInfo.OtherNetworkAddress))
                    {
                        if (int.TryParse(deviceInfo.OtherNetworkAddress, out var netAddress))
                        {
                            miniIdentificationItem.OtherNetworkAddress = new NetworkAddress(netAddress);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resets the ADL.
        /// </summary>
        public async Task ResetAdl(EarSide side, bool resetBassOnly)
        {
            // No EarSide has been selected return;
            if (side == EarSide.None)
            {
                // None returns at once; Both runs Right then Left, each awaited.
                return;
            }

            if (side == EarSide.Both)
            {
                await ResetAdl(EarSide.Right, resetBassOnly).ConfigureAwait(false);
                await ResetAdl(EarSide.Left, resetBassOnly).ConfigureAwait(false);
                return;
            }

            // Used without a null check, so a side without a main program throws
            // NullReferenceException to the caller.
            var instrumentProgram = this.DevicePrograms.GetMainProgram(side);

            if (!resetBassOnly)
            {
                // Full reset: PersistData is set to true first, then the whole data log is reset
                // through an offline command run.
                var isDP = instrumentProgram.GetProperty("DataLogging.PersistData");
                isDP.Set(true);
                // Write to RAM.
                await instrumentProgram.ExecuteCommandOffline("DataLogging.ResetData").ConfigureAwait(false);
            }
            else
            {
				// Partial reset: the same PersistData step, then the property name is written to
				// PropertyToReset before ResetProperty runs, so the command clears only the Bass3
				// state histogram.
				var isDP = instrumentProgram.GetProperty("DataLogging.PersistData");
				isDP.Set(true);
				var propName = instrumentProgram.GetProperty("DataLogging.PropertyToReset");
                propName.Set("DataLogging.Bass3StateHistogram");

                // Write to RAM.
                await instrumentProgram.ExecuteCommandOffline("DataLogging.ResetProperty").ConfigureAwait(false);
            }
		
		}

        /// <summary>
        /// Looks up a vent correction curve by feature value id in the blackboard dictionary and
        /// converts it into a calculated domain curve at soft input. A missing closed-dome entry
        /// falls back to the tulip-dome curve. The result is null when the instrument, program,
        /// key, entry or curve is missing.
        /// </summary>
        public XPlatform.Curves.DomainCurve GetVentOffsetCurve(EarSide side, string featureValueId)
        {
            XPlatform.Curves.DomainCurve curve = null;

            var hearingInstrument = this.GetHearingInstrument(side);
            if (hearingInstrument != null && hearingInstrument.Program != null && hearingInstrument.Program.Blackboard.Properties.ContainsKey("UIInformation.VentConfigurationVentCorrectionCurveCollection"))
            {
                // as gives null when the value is not a dictionary of that exact type.
                var ventDictionary = hearingInstrument.Program.Blackboard.Properties["UIInformation.VentConfigurationVentCorrectionCurveCollection"].Value as Dictionary<string, Ratatosk.Numeric.Curve>;
                if (ventDictionary != null && ventDictionary.ContainsKey(featureValueId))
                {
                    var ventCurve = ventDictionary[featureValueId];
                    if (ventCurve != null)
                    {
                        curve = DeviceGains.CreateDomainCurveFromRatatoskCurve(ventCurve, XPlatform.Curves.CurveType.Calculated, InputLevel.Soft, true);
                    }
                }
                    // fall back to the tulip dome curve when no closed dome curve is present
                else if (featureValueId == _ClosedDome && ventDictionary.ContainsKey(_TulipDome))
                {
                    var ventCurve = ventDictionary[_TulipDome];
                    if (ventCurve != null)
                    {
                        curve = DeviceGains.CreateDomainCurveFromRatatoskCurve(ventCurve, XPlatform.Curves.CurveType.Calculated, InputLevel.Soft, true);
                    }
                }
            }

            return curve;
        }

        /// <summary>
        /// Two-step lookup. The configuration maps to a calibration-setup key, which lists
        /// calibration names. The coupler type picks one name, containing 2CC or, for the ear
        /// simulator, 711, as the key into the correction-curve dictionary. With no match the key
        /// is None, and a curve comes back only if the dictionary holds a None entry. Both
        /// blackboard keys have to exist, otherwise the result is null.
        /// </summary>
        public XPlatform.Curves.DomainCurve GetCouplerOffsetCurve(EarSide side, DeviceConfiguration configuration, CouplerTypes couplerType)
        {
            XPlatform.Curves.DomainCurve curve = null;

            var hearingInstrument = this.GetHearingInstrument(side);
            if (hearingInstrument != null 
                && hearingInstrument.Program != null 
                && hearingInstrument.Program.Blackboard.Properties.ContainsKey("UIInformation.CorfigConfigurationCorfigCorrectionCurveCollection")
                && hearingInstrument.Program.Blackboard.Properties.ContainsKey("UIInformation.DeviceCalibrationSetupCorfigConfigurationDictionary"))
            {
                var calibrationSetupKeyDictionary = hearingInstrument.Program.Blackboard.Properties["UIInformation.DeviceCalibrationSetupCorfigConfigurationDictionary"].Value as Dictionary<string, List<string>>;
                // Null when the setup key is not in the dictionary; GetKeyForCoupler then falls
                // back to None.
                List<string> calibrationKeys = GetKeysForConfiguration(side, calibrationSetupKeyDictionary, configuration);

                var calibrationKey = GetKeyForCoupler(calibrationKeys, couplerType);
                
                var corfigDictionary = hearingInstrument.Program.Blackboard.Properties["UIInformation.CorfigConfigurationCorfigCorrectionCurveCollection"].Value as Dictionary<string, Ratatosk.Numeric.Curve>;
                if (corfigDictionary != null && corfigDictionary.ContainsKey(calibrationKey))
                {
                    var corfigCurve = corfigDictionary[calibrationKey];
                    if (corfigCurve != null)
                    {
                        curve = DeviceGains.CreateDomainCurveFromRatatoskCurve(corfigCurve, XPlatform.Curves.CurveType.Calculated, InputLevel.Soft, true);
                    }

                    // Logged whenever the key is present, also when the stored curve is null and
                    // curve therefore stays null.
                    CyveZoLogger.Instance.Log($"DeviceConfiguration:: {side} CouplerType={couplerType} DeviceConfiguration={configuration} Calibration={calibrationKey} {Environment.NewLine}CouplerCorfigCurve={corfigCurve} {Environment.NewLine}CouplerOffsetCurve={curve}", Category.Debug);
                }
            }

            return curve;
        }

        /// <summary>
        /// Takes the configuration from the instrument's DeviceCalibrationSetup property, TwoPin by
        /// default, and hands over to GetCouplerOffsetCurve; null without an instrument.
        /// </summary>
        public XPlatform.Curves.DomainCurve GetCurrentConfigCouplerOffsetCurve(EarSide side, CouplerTypes couplerType)
        {
            XPlatform.Curves.DomainCurve curve = null;

            var hearingInstrument = this.GetHearingInstrument(side);
            if (hearingInstrument != null)
            {
                var configuration = GetCurrentDeviceConfiguration(side);

                curve = GetCouplerOffsetCurve(side, configuration, couplerType);
            }

            return curve;
        }

        /// <summary>
        /// Returns null instead of throwing when serialization fails; the exception is logged.
        /// </summary>
        public string SerializeAudiogram(XElement audiogram)
        {
            try
            {
               return Serializer.Serialize(audiogram);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when the string cannot be turned back into an XElement;
        /// the exception is logged.
        /// </summary>
        public XElement DeSerializeAudiogram(string audiogramString)
        {
            try
            {
                return Serializer.Deserialize<XElement>(audiogramString);               
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return null;
        }

        /// <summary>
        /// Writes the same receiver data into the fitted and the accepted blackboard properties,
        /// each only if present, then logs it. No device command is sent, and the returned task has
        /// already completed.
        /// </summary>
        public Task SetDetectableReceiverData(EarSide side, XPlatform.HardwareExtensions.ReceiverData receiverData)
        {
            var hearingInstrument = this.GetHearingInstrument(side);
            var program = hearingInstrument?.Program;
            if (program != null)
            {
                if (program.Blackboard.Properties.ContainsKey("FittedReceiverData"))
                {
                    program.Blackboard.Properties["FittedReceiverData"].Value = receiverData;
                }

                if (program.Blackboard.Properties.ContainsKey("AcceptedReceiverData"))
                {
                    program.Blackboard.Properties["AcceptedReceiverData"].Value = receiverData;
                }
            }

            // Write the receiver info from FBH to log
            if (DeviceDetect.GetDeviceInformation(side) is DeviceInformation deviceInfo)
            {
                var detectableNetworkNode = deviceInfo.FittingNetworkNode;
                var dateModified = GetDateModified(side);

                CyveZoLogger.Instance.Log($"ReceiverData:: Set detectable receiver data for {side}: {detectableNetworkNode}{Environment.NewLine}DateModified={dateModified.DateTime} {Environment.NewLine}FittedReceiverData:    Version={receiverData?.RomVersion}, SerialNumber={receiverData?.SerialNumber}, Side={receiverData?.Side}, PowerLevel={receiverData?.PowerLevel}, TubeLenght={receiverData?.TubeLength} {Environment.NewLine}AcceptedReceiverData: Version={receiverData?.RomVersion}, SerialNumber={receiverData?.SerialNumber}, Side={receiverData?.Side}, PowerLevel={receiverData?.PowerLevel}, TubeLenght={receiverData?.TubeLength}", Category.Information);

            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike SetDetectableReceiverData it sets only the accepted value. It then runs
        /// TransducerModule.AcceptReceiver with the stored muted flag as argument, so the command
        /// sees the mute state kept in DevicePrograms. Without a program nothing happens, not even
        /// logging.
        /// </summary>
        public async Task SetAcceptedDetectableReceiverData(EarSide side, XPlatform.HardwareExtensions.ReceiverData receiverData)
        {
            var hearingInstrument = GetHearingInstrument(side);
            var program = hearingInstrument?.Program;
            if (program != null)
            {
                if (program.Blackboard.Properties.ContainsKey("AcceptedReceiverData"))
                {
                    program.Blackboard.Properties["AcceptedReceiverData"].Value = receiverData;
                }

                await DevicePrograms.ExecuteCommand(side, program, "TransducerModule.AcceptReceiver",
                        new object[] { GetMutedState(side) }).ConfigureAwait(false);

                // Write the receiver info from FBH to log
                if (DeviceDetect.GetDeviceInformation(side) is DeviceInformation deviceInfo)
                {
                    var detectableNetworkNode = deviceInfo.FittingNetworkNode;
                    var dateModified = GetDateModified(side);

                    CyveZoLogger.Instance.Log($"Receiver:: Set accepted receiver data for {side}: {detectableNetworkNode}{Environment.NewLine}DateModified={dateModified.DateTime} {Environment.NewLine}AcceptedReceiverData:    Version={receiverData?.RomVersion}, SerialNumber={receiverData?.SerialNumber}, Side={receiverData?.Side}, PowerLevel={receiverData?.PowerLevel}, TubeLenght={receiverData?.TubeLength} {Environment.NewLine}AcceptedReceiverData: Version={receiverData?.RomVersion}, SerialNumber={receiverData?.SerialNumber}, Side={receiverData?.Side}, PowerLevel={receiverData?.PowerLevel}, TubeLenght={receiverData?.TubeLength}", Category.Information);
                }
            }
        }
        /// <summary>
        /// Enables MFI v2 and its call-control button whenever their keys exist, and own-voice
        /// pickup only when hands-free is supported. It never switches any of them off, so passing
        /// false leaves a previously enabled pickup on.
        /// </summary>
        public void SetMFI2SupportedOn(EarSide side, bool isHandsFreeSupported)
        {
            var hearingInstrument = GetHearingInstrument(side);
            var program = hearingInstrument?.Program;
            if (program != null)
            {
                if (program.Blackboard.Properties.ContainsKey("Os.IsMFIV2Enabled"))
                {
                    program.Blackboard.Properties["Os.IsMFIV2Enabled"].Value = true;
                }

                if (program.Blackboard.Properties.ContainsKey("Os.IsMFIV2CallControlButtonEnabled"))
                {
                    program.Blackboard.Properties["Os.IsMFIV2CallControlButtonEnabled"].Value = true;
                }

                if (isHandsFreeSupported)
                {
                    if (program.Blackboard.Properties.ContainsKey("Os.IsMFIV2OwnVoicePickupEnabled"))
                    {
                        program.Blackboard.Properties["Os.IsMFIV2OwnVoicePickupEnabled"].Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// None returns at once and Both becomes Left then Right; for one side only the main
        /// program's mirror-service flag is set, and a missing property is ignored.
        /// </summary>
        public void EnableE2EMirrorServiceforCROS(EarSide side = EarSide.Both)
        {
            if (side.IsNoEars()) return;

            if (side.IsBinaural()) 
            { 
                EnableE2EMirrorServiceforCROS(EarSide.Left);
                EnableE2EMirrorServiceforCROS(EarSide.Right);
            }
            else
            {
                var program = DevicePrograms.GetMainProgram(side);
                if (program != null)
                {
                    var prop = program.GetProperty("Os.IsMirrorServiceEnabled");
                    prop?.Set(true);
                }
            }
		}
        /// <summary>
        /// Clears mirror service, E2E BLE mode and wireless volume sync on the main program through
        /// DevicePrograms. RemoveE2E instead edits instrument-level properties and the flags of
        /// every program.
        /// </summary>
        public void DisableE2EProperties(EarSide side)
        {
            var program = DevicePrograms.GetMainProgram(side);
            if (program != null)
            {
                var prop = program.GetProperty("Os.IsMirrorServiceEnabled");
                prop?.Set(false);

                prop = program.GetProperty("Os.IsE2EBLEModeEnabled");
                prop?.Set(false);

                prop = program.GetProperty("Os.IsWirelessVolumeSyncEnabled");
                prop?.Set(false);
            }
        }

        /// <summary>
        /// Same effect as EnableBimodalPairing; both call SetBimodalPairing with true.
        /// </summary>
        public void EnableBimodalPairingOnDevice(EarSide side)
        {
           // Enable bimodal pairing on device
            SetBimodalPairing(side, true);
        }

        /// <summary>
        /// Writes the two LED flags into two stores: the active program's blackboard and the
        /// instrument-level properties. Each write happens only when the key exists, and for the
        /// instrument level only when the entry is non-null, so both stores agree afterwards where
        /// both have the keys.
        /// </summary>
        public void SetLEDLightPatternOnDevice(EarSide side, bool ledPlayedEnabled, bool ledPlayedStatusEnabled)
        {
            var instrument = GetHearingInstrument(side);
            if (instrument != null && instrument.Program != null)
            {
                var program = instrument.Program;

                if (program.Blackboard.Properties.ContainsKey("Os.IsLedPlayerEnabled"))
                {
                    program.Blackboard.Properties["Os.IsLedPlayerEnabled"].Value = ledPlayedEnabled;
                }

                if (program.Blackboard.Properties.ContainsKey("Os.IsLedPlayerStatusEnabled"))
                {
                    program.Blackboard.Properties["Os.IsLedPlayerStatusEnabled"].Value = ledPlayedStatusEnabled;
                }

                // need to apply changes to hearing instrument properties
                if (instrument.HearingInstrumentProperties.ContainsKey("Os.IsLedPlayerEnabled") &&
                    instrument.HearingInstrumentProperties["Os.IsLedPlayerEnabled"] != null)
                {
                    instrument.HearingInstrumentProperties["Os.IsLedPlayerEnabled"].Value = ledPlayedEnabled;
                }

                if (instrument.HearingInstrumentProperties.ContainsKey("Os.IsLedPlayerStatusEnabled") &&
                    instrument.HearingInstrumentProperties["Os.IsLedPlayerStatusEnabled"] != null)
                {
                    instrument.HearingInstrumentProperties["Os.IsLedPlayerStatusEnabled"].Value = ledPlayedStatusEnabled;
                }
            }
        }

        /// <summary>
        /// Reads only the instrument-level properties, not the blackboard. Both outputs stay false
        /// when the instrument or a key is missing, and a non-bool value throws on unboxing.
        /// </summary>
        public void GetLEDLightPatternFromDevice(EarSide side, out bool ledPlayedEnabled, out bool ledPlayedStatusEnabled)
        {
            ledPlayedEnabled = ledPlayedStatusEnabled = false;
            var instrument = GetHearingInstrument(side);
            if (instrument != null)
            {
                if (instrument.HearingInstrumentProperties.ContainsKey("Os.IsLedPlayerEnabled") &&
                    instrument.HearingInstrumentProperties["Os.IsLedPlayerEnabled"] != null)
                {
                     ledPlayedEnabled = (bool)instrument.HearingInstrumentProperties["Os.IsLedPlayerEnabled"].Value;
                }

                if (instrument.HearingInstrumentProperties.ContainsKey("Os.IsLedPlayerStatusEnabled") &&
                    instrument.HearingInstrumentProperties["Os.IsLedPlayerStatusEnabled"] != null)
                {
                    ledPlayedStatusEnabled = (bool)instrument.HearingInstrumentProperties["Os.IsLedPlayerStatusEnabled"].Value;
                }
            }
        }

        /// <summary>
        /// Each flag bit maps to one property: CallControlAllowed to Allowed and CallControlEnabled
        /// to Enabled. Example: only CallControlEnabled set writes Allowed false and Enabled true.
        /// </summary>
        public void SetAccelerometerOptionsOnDevice(EarSide side, AccelerometerOptions accelerometerOptions)
        {
            if (side.IsMonaural())
            {
                var program = DevicePrograms.GetMainProgram(side);
                if (program != null)
                {
                    var prop = program.GetProperty("AccelerometerCallControl.Allowed");
                    prop?.Set(accelerometerOptions.HasFlag(AccelerometerOptions.CallControlAllowed));
                    prop = program.GetProperty("AccelerometerCallControl.Enabled");
                    prop?.Set(accelerometerOptions.HasFlag(AccelerometerOptions.CallControlEnabled));
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Get the list of calibrations for the device.
        /// </summary>
        /// <param name="side">Target side of the instrument.</param>
        /// <param name="calibrationSetupKeyDictionary">Dictioary that holds a string key to a list of calibrations</param>
        /// <param name="configuration">Configuration for the product which we use for hte CDI key</param>
        /// <returns></returns>
        private List<string> GetKeysForConfiguration(EarSide side, Dictionary<string, List<string>> calibrationSetupKeyDictionary, DeviceConfiguration configuration)
        {
            // Translates the configuration into a calibration-setup key through
            // DeviceConfigurationMap and returns that key's calibration list. On a miss
            // TryGetValue overwrites the initial empty list with null, so null is returned and a
            // warning is logged. A null dictionary argument throws.
            List<string> calibrationKeys = new List<string>();

            var deviceCalibrationKey = DeviceConfigurationMap[configuration];
            calibrationSetupKeyDictionary.TryGetValue(deviceCalibrationKey, out calibrationKeys);
            if (calibrationKeys != null)
            {
                CyveZoLogger.Instance.Log($"DeviceConfiguration:: {side} DeviceCalibrationSetup={deviceCalibrationKey} contains calibrations={string.Join(", ",calibrationKeys)} for Configuration={configuration}", Category.Debug);
            }
            else
            {
                CyveZoLogger.Instance.Log($"DeviceConfiguration:: {side} CalibrationKeyDictionary does not contain DeviceCalibrationSetup={deviceCalibrationKey} for Configuration={configuration}", Category.Warning);
            }

            return calibrationKeys;
        }

        /// <summary>
        /// Returns the first calibration name that fits the coupler. 2CC is matched
        /// case-insensitively through ToUpper; 711 is matched with a plain Contains. Unknown
        /// coupler types, a null list and no match all give None. Example: ["A711", "2cc_B"] with
        /// _2CC returns "2cc_B".
        /// </summary>
        private string GetKeyForCoupler(List<string> calibrationKeys, CouplerTypes couplerType)
        {
            var calibrationKey = "None";
            switch (couplerType)
            {
                case CouplerTypes._2CC:
                    calibrationKey = calibrationKeys?.Find(k => k.ToUpper().Contains("2CC")) ?? calibrationKey;
                    break;
                case CouplerTypes.EarSimulator:
                    calibrationKey = calibrationKeys?.Find(k => k.Contains("711")) ?? calibrationKey;
                    break;
                default:
                    calibrationKey = "None";
                    break;
            }

            // Only the null-list case is logged; a non-null list with no match falls back to None
            // without a log line.
            if (calibrationKeys == null)
            {
                CyveZoLogger.Instance.Log($"DeviceConfiguration:: calibrationKeys is null for couplerType={couplerType} => default to {calibrationKey}", Category.Warning);
            }

            return calibrationKey;
        }

        /// <summary>
        /// For each requested side, Left before Right, it disconnects on a device task and drops
        /// the FittingSession node and instrument. The local instrument is then switched to
        /// OutOfTheBox mode; it is not disposed or dropped. An exception stops the remaining steps
        /// and is only logged.
        /// </summary>
        internal async Task ClearFittingSession(EarSide side = EarSide.Both)
        {
            try
            {
                if (side.ContainsSide(EarSide.Left))
                {
                    if (FittingSession != null)
                    {
                        await DeviceTask.Run(() => { FittingSession.Disconnect(CyveZo.Ratatosk.Side.Left); }, "Disconnect", EarSide.Left).ConfigureAwait(false);
                        FittingSession.LeftNode = null;
                        FittingSession.LeftInstrument = null;
                    }
                    var instrument = this.DeviceSession.GetHearingInstrument(EarSide.Left);
                    if (instrument != null)
                    {
                        instrument.Mode = HearingInstrumentMode.OutOfTheBox;
                    }
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    if (FittingSession != null)
                    {
                        await DeviceTask.Run(() => { FittingSession.Disconnect(CyveZo.Ratatosk.Side.Right); }, "Disconnect", EarSide.Right).ConfigureAwait(false);
                        FittingSession.RightNode = null;
                        FittingSession.RightInstrument = null;
                    }
                    var instrument = this.DeviceSession.GetHearingInstrument(EarSide.Right);
                    if (instrument != null)
                    {
                        instrument.Mode = HearingInstrumentMode.OutOfTheBox;
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// TwoPin is returned whenever the instrument, the program or a non-empty
        /// DeviceCalibrationSetup string is missing; otherwise the map turns that string into a
        /// configuration.
        /// </summary>
        internal DeviceConfiguration GetCurrentDeviceConfiguration(EarSide side)
        {
            // default
            DeviceConfiguration configuration = DeviceConfiguration.TwoPin;

            var hearingInstrument = GetHearingInstrument(side);
            if (hearingInstrument != null && hearingInstrument.Program != null && hearingInstrument.Program.Properties.ContainsKey("DeviceCalibrationSetup"))
            {
                // as gives null for a non-string value, which then keeps the TwoPin default.
                var deviceCalibrationSetup = hearingInstrument.Program.Properties["DeviceCalibrationSetup"].Value as string;
                if (!string.IsNullOrEmpty(deviceCalibrationSetup))
                {
                    configuration = this.DeviceConfigurationMap[deviceCalibrationSetup];
                }
            }

            return configuration;
        }

        /// <summary>
        /// Returns the field for Right or Left and null for any other side value; most methods here
        /// reach the instruments through this call.
        /// </summary>
        internal HearingInstrument GetHearingInstrument(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            return side == EarSide.Right
                ? RightHearingInstrument
                : LeftHearingInstrument;
        }

        internal EarSide GetHearingInstrumentSide()
        {
            var side = EarSide.None;

            if (RightHearingInstrument != null)
                side.Include(EarSide.Right);

            if (LeftHearingInstrument != null)
                side.Include(EarSide.Left);

            return side;
        }

        /// <summary>
        /// Same rule as GetHearingInstrument but reads the FittingSession instruments, which can
        /// differ from the local fields when only one of them was cleared.
        /// </summary>
        internal HearingInstrument GetFittingSessionHearingInstrument(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            return side == EarSide.Right
                ? FittingSession.RightInstrument
                : FittingSession.LeftInstrument;
        }

        /// <summary>
        /// Gives the side of a device that supports a supplied command
        /// Care is needed when using this, as the device supports a command that doesn't always make sense given the context
        /// </summary>
        /// <param name="commandName"></param>
        /// <returns>Either EarSide.Both, EarSide.Left, EarSide.Right or EarSide.NoSide.  Both member commands are not implemented in firmware and therefore do not perform as expected</returns>
        internal EarSide SideWhichSupportsCommand(string commandName)
        {
            // Checks both instruments first so a command found on both sides reports Both.
            // Otherwise the first side that has it wins. None is returned when neither side has it
            // or FittingSession is null, and the log label is the same for every command.
            var sideSupported = EarSide.None;

            if (FittingSession?.LeftInstrument?.Commands?.ContainsKey(commandName) == true && FittingSession?.RightInstrument?.Commands?.ContainsKey(commandName) == true)
            {
                sideSupported = EarSide.Both;
            }
            else if (FittingSession?.LeftInstrument?.Commands?.ContainsKey(commandName) == true)
            {
                sideSupported = EarSide.Left;
            }
            else if (FittingSession?.RightInstrument?.Commands?.ContainsKey(commandName) == true)
            {
                sideSupported = EarSide.Right;
            }

            CyveZoLogger.Instance.Log($"ShowBatteryLevelAndState: commandName={commandName}, supportedEarSide={sideSupported}", Category.Debug);

            return sideSupported;
        }

        /// <summary>
        /// Replaces the instrument of one side. When one already exists and
        /// clearFittingSessionInstrument is true, the full ClearHearingInstrument runs first, with
        /// disconnect and device info kept. With that flag false the old instrument is simply
        /// overwritten without disposal. Side values other than Right or Left are ignored.
        /// </summary>
        private async Task SetHearingInstrument(EarSide side, HearingInstrument hearingInstrument,
            bool clearFittingSessionInstrument = true, bool disposeDeviceSessionInstrument = true)
        {
            if (side == EarSide.Right)
            {
                if (RightHearingInstrument != null && clearFittingSessionInstrument)
                {
                    await ClearHearingInstrument(EarSide.Right, false, disposeDeviceSessionInstrument).ConfigureAwait(false);
                }

                RightHearingInstrument = hearingInstrument;
            }
            else if (side == EarSide.Left)
            {
                if (LeftHearingInstrument != null && clearFittingSessionInstrument)
                {
                    await ClearHearingInstrument(EarSide.Left, false, disposeDeviceSessionInstrument).ConfigureAwait(false);
                }

                LeftHearingInstrument = hearingInstrument;
            }
        }


        /// <summary>
        /// False only when the side already holds an instrument whose Name equals the id by ordinal
        /// string comparison.
        /// </summary>
        private bool ShouldCreateHearingInstrument(EarSide side, string driverId)
        {
            var createHi = true;

            var instrument = GetHearingInstrument(side);
            if (instrument != null && instrument.Name == driverId)
            {
                createHi = false;
            }

            return createHi;
        }

        /// <summary>
        /// Any side other than Right returns the left node.
        /// </summary>
        private FittingNetworkNode GetFittingNetworkNode(EarSide side)
        {
            return (side == EarSide.Right)
                ? FittingSession.RightNode
                : FittingSession.LeftNode;


        }

		/// <summary>
		/// Clears wireless volume sync and mirror service at instrument level. It then clears the
		/// preset-based VC mirror flag on every program of the instrument. Each is cleared only
		/// when present and non-null.
		/// </summary>
		private void RemoveE2E(EarSide side)
		{
			var hearingInstrument = GetHearingInstrument(side);
			if (hearingInstrument != null)
			{
				if (hearingInstrument.HearingInstrumentProperties.ContainsKey("Os.IsWirelessVolumeSyncEnabled") && hearingInstrument.HearingInstrumentProperties["Os.IsWirelessVolumeSyncEnabled"] != null)
				{
					hearingInstrument.HearingInstrumentProperties["Os.IsWirelessVolumeSyncEnabled"].Value = false;
				}

				if (hearingInstrument.HearingInstrumentProperties.ContainsKey("Os.IsMirrorServiceEnabled") && hearingInstrument.HearingInstrumentProperties["Os.IsMirrorServiceEnabled"] != null)
				{
					hearingInstrument.HearingInstrumentProperties["Os.IsMirrorServiceEnabled"].Value = false;
				}

				foreach (var program in hearingInstrument.Programs)
				{
					if (program.Properties.ContainsKey("MirrorServicePresetBasedVC.Enable") && program.Properties["MirrorServicePresetBasedVC.Enable"] != null)
					{
						program.Properties["MirrorServicePresetBasedVC.Enable"].Value = false;
					}
				}
			}
		}

        public void EnableBimodalPairing(EarSide side)
        {
            SetBimodalPairing(side, true);
        }

        public void DisableBimodalPairing(EarSide side)
        {
            SetBimodalPairing(side, false);
        }

        /// <summary>
        /// Logs the old and new value before writing; nothing is written when the instrument or the
        /// property is missing or null.
        /// </summary>
        private void SetBimodalPairing(EarSide side, bool isSet)
        {
	        var hearingInstrument = GetHearingInstrument(side);

	        if (hearingInstrument != null
	         && hearingInstrument.HearingInstrumentProperties.ContainsKey("E2EBimodalEnable") 
	         && hearingInstrument.HearingInstrumentProperties["E2EBimodalEnable"] != null)
	        {
		        var oldValue = hearingInstrument.HearingInstrumentProperties["E2EBimodalEnable"].Value;
                CyveZoLogger.Instance.Log($"Bimodal:: Hearing Instrument Property - HI E2EBimodalEnable Old Value = {oldValue}, New Value = {isSet}.", Category.Debug);
                hearingInstrument.HearingInstrumentProperties["E2EBimodalEnable"].Value = isSet;
	        }
        }

        /// <summary>
        /// The value is unboxed as bool, so a present property holding a non-bool value throws; any
        /// missing piece gives false.
        /// </summary>
        public bool GetBimodalPairing(EarSide side)
        {
	        var hearingInstrument = GetHearingInstrument(side);

	        return (hearingInstrument != null
	                && hearingInstrument.HearingInstrumentProperties.ContainsKey("E2EBimodalEnable") 
	                && hearingInstrument.HearingInstrumentProperties["E2EBimodalEnable"] != null
	                && (bool)hearingInstrument.HearingInstrumentProperties["E2EBimodalEnable"].Value);
        }

        /// <summary>
        /// Turns the auto-phone preset flag off both at instrument level and on the active
        /// program's blackboard, each only where it exists. Both or None return at once.
        /// </summary>
        public void DefeatureAutoPhone(EarSide side)
        {
            if (!side.IsMonaural())
			{
				return;
			}

			var hearingInstrument = this.GetHearingInstrument(side);

			if (hearingInstrument != null)
			{
				const string autoPhoneEnabled = "Os.IsAutoPhonePresetEnabled";

				// Set device flag to false.
				if (hearingInstrument.HearingInstrumentProperties.ContainsKey(autoPhoneEnabled) && 
                    hearingInstrument.HearingInstrumentProperties[autoPhoneEnabled] != null)
				{
					hearingInstrument.HearingInstrumentProperties[autoPhoneEnabled].Value = false;
				}

                // Set Program flag to false
                var program = hearingInstrument.Program;
                if (program != null && program.Blackboard.Properties.ContainsKey(autoPhoneEnabled))
                {
                    program.Blackboard.Properties[autoPhoneEnabled].Value = false;
                }
            }
		}


        #endregion

        /// <summary>
        /// NOTE - FOR AGGREGATION USE ONLY
        /// </summary>
		public override void Dispose()
		{
		}

        #region Burn

        /// <summary>
        /// Convenience overload whose token is never cancelled; the token source is disposed once
        /// the burn has finished.
        /// </summary>
        public async Task<bool> Burn(EarSide side, string deviceName, string serialNumber = null, short optionsForDevice = 0, short customerCode = 0, bool isFullBurn = true)
        {
            using (var cancellationTokenSource = new CancellationTokenSource())
            {
                return await Burn(side, deviceName, cancellationTokenSource.Token, serialNumber, optionsForDevice, customerCode, isFullBurn).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Burns the identification data into the device.
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="serialNumber"></param>
        /// <param name="optionsForDevice"></param>
        /// <param name="customerCode"></param>
        /// <param name="isFullBurn"></param>
        /// <returns></returns>
        public async Task<bool> Burn(EarSide side, string deviceName, CancellationToken token, string serialNumber = null, short optionsForDevice = 0, short customerCode = 0, bool isFullBurn = true)
        {
	        // Both burns Right then Left, always as full burns whatever isFullBurn says. Left is
	        // skipped when Right fails because of the short-circuit.
	        if (side == EarSide.Both)
	        {
		        var resultRightEar = await Burn(EarSide.Right, deviceName, token, serialNumber, optionsForDevice, customerCode, true).ConfigureAwait(false);
		        return resultRightEar && await Burn(EarSide.Left, deviceName, token, serialNumber, optionsForDevice, customerCode, true).ConfigureAwait(false);
	        }

	        if (side.IsMonaural())
            {
                // Runs on the thread pool. A full burn creates and sets up a fresh instrument from
                // deviceName; a partial burn reuses the session instrument. The do-not-boot flag
                // is set on the channel before the identification items change and is reset in
                // finally. Any exception, cancellation included, turns into false.
                var result = await Task.Run(() =>
                {
                    var isSuccess = true;
                    HearingInstrument hearingInstrument = null;
                    Channel channel = null;

                    try
                    {
                        // Cancellation is checked only before creation and before setup; after
                        // that the token reaches CommitDeviceImage alone.
                        token.ThrowIfCancellationRequested();

                        if (isFullBurn)
                        {
                            hearingInstrument = HearingInstrument.CreateHearingInstrument(deviceName);
                        }
                        else
                        {
                            hearingInstrument = GetHearingInstrument(side);
                        }

	                    token.ThrowIfCancellationRequested();
                        if (isFullBurn)
                        {
                            // Setup builds programs, features and environment but skips pre-fit,
                            // pre-pairing and the feature data log.
                            HearingInstrumentHelper.SetUpProduct(hearingInstrument, new HearingInstrumentHelper.HearingInstrumentSetupConfiguration()
                            {
                                DoCreatePrograms = true,
                                DoFeatureBuilding = true,
                                DoEnvironmentBuilding = true,
                                DoCreateFeatureDataLog = false,
                                FeatureDataLogFileName = @"FeatureDataDump_" + DateTime.Now.ToString("yyyyMMdd_hhmmss", CultureInfo.InvariantCulture) + @".log",
                                PatientName = Environment.UserName.ToUpperInvariant() + @"'s HI",
                                PerformPreFit = false,
                                PerformPrePaired = false
                            });
                        }

						channel = DeviceCommunication.GetChannel(side);
                        // Only a wired channel is booted; for a wireless one the code goes
                        // straight to setting the flag.
                        if (!DeviceCommunication.IsWireless)
                        {
                            channel.Boot(BootType.Normal);
                        }
                        hearingInstrument.SetDoNotBootFlag(channel, true);

                        // isWrite is the negation of isFullBurn. A partial burn writes the
                        // identification items to the device right away; a full burn only updates
                        // them in memory before the image commit.
                        UpdateLayoutItems(hearingInstrument, channel, serialNumber, optionsForDevice, customerCode, !isFullBurn);

                        if (isFullBurn)
                        {
                            var rulesScenarios = Scenario.MfgBurn;

                            StorageLayoutRuleEngine storageLayoutRuleEngine = new StorageLayoutRuleEngine();
                            // The commit uses the rules built from every Scenario flag contained
                            // in MfgBurn, after pruning.
                            storageLayoutRuleEngine.CommitDeviceImage(hearingInstrument, LoadRulesFromScenarios(storageLayoutRuleEngine, hearingInstrument, rulesScenarios), channel, null, token);
                        }
                    }
                    catch (Exception)
                    {
                        isSuccess = false;
                    }
                    finally
                    {
                        try
                        {
                            if (hearingInstrument != null && channel != null)
                            {
                                // The reset is tried only when both objects were obtained, and its
                                // own failure is ignored so it cannot change the result.
                                hearingInstrument.SetDoNotBootFlag(channel, false);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    return isSuccess;
                }).ConfigureAwait(true);

                return result;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Returns the streamer names as strings when the property value is a string array. Both, a
        /// missing instrument or property, any other value type, or an exception all give null.
        /// </summary>
        public string[] GetStreamerDeviceNames(EarSide side)
		{
			if (side.IsBinaural()) 
				return null;

	        string[] currentStreamerNames = null;

			try
			{
				var hearingInstrument = DeviceSession.GetHearingInstrument(side);

				if ((hearingInstrument != null) && hearingInstrument.HearingInstrumentProperties.ContainsKey(_StreamerName))
				{
					var t = hearingInstrument.HearingInstrumentProperties[_StreamerName];
					// Pattern match, non-empty check and equality all together require the runtime
					// type name to be _SystemString.
					if ((t?.Value?.GetType()?.ToString() is String name) && !string.IsNullOrEmpty(name) && name == _SystemString)
					{
						// Each element is turned into a string in a new array, so the result does
						// not share storage with the property value; a null element throws and the
						// catch returns null.
						currentStreamerNames = (t.Value as IEnumerable).Cast<object>().Select(x => x.ToString()).ToArray();
					}
				}
			}
			catch (Exception)
			{
				CyveZoLogger.Instance.Log($"DeviceSession: StreamerName property throws exception for {side}", Category.Warning);
				return null;
			}
			return currentStreamerNames;
		}

		/// <summary>
		/// Writes only when the property already holds a string array, so the stored value's type
		/// never changes. Null names or Both do nothing.
		/// </summary>
		public void WriteStreamerDeviceNames(EarSide side, string[] currenStreamerNames)
		{
			if (side.IsBinaural() || (currenStreamerNames is null)) 
				return;

			var hearingInstrument = DeviceSession.GetHearingInstrument(side);
			if ((hearingInstrument != null) && hearingInstrument.HearingInstrumentProperties.ContainsKey(_StreamerName))
			{
				var t = hearingInstrument.HearingInstrumentProperties[_StreamerName];
				if ((t?.Value?.GetType()?.ToString() is String name) && !string.IsNullOrEmpty(name) && name == _SystemString)
				{
					t.Value = currenStreamerNames;
                }
            }
		}

        /// <summary>
        /// A single side with detected information hands over to the IDeviceInformation overload;
        /// anything else gives false.
        /// </summary>
        public bool IsFlexDevice(EarSide side)
        {
            var result = false;
            if (side.IsMonaural())
            {
                var deviceInfo = this.DeviceDetect.GetDeviceInformation(side);
                if (deviceInfo != null)
                {
                    result = IsFlexDevice(deviceInfo);
                }
            }
            return result;
        }

        /// <summary>
        /// The detection flag alone is not enough: the product also needs at least one configured
        /// flex device for its id and private label. The outcome is logged on each call for
        /// non-null information.
        /// </summary>
        public bool IsFlexDevice(IDeviceInformation deviceInfo)
        {
            var result = false;

            if (deviceInfo != null)
            {
                if (deviceInfo.IsFlexDevice)
                {
                    var productId = deviceInfo.DeviceName?.Name;
                    var flexDevices = ConfigMan.GetFlexDevicesForProductId(productId, deviceInfo.PrivateLabel);
                    if (flexDevices != null && flexDevices.Any())
                    {
                        result = true;
                    }
                }
                CyveZoLogger.Instance.Log("FlexDevice",
                    $"{deviceInfo.ConnectedSide} ProductID={deviceInfo.DeviceName} IsFlexDeviceSupported={result}, deviceInfo.IsFlexDevice={deviceInfo.IsFlexDevice}", Category.Information);
            }

            return result;
        }

        /// <summary>
        /// Compares the price point in the instrument's stored device name with the flex devices
        /// configured for that name. The device counts as alternate when none of them has the same
        /// price point. Example: the stored name gives price point A while the configured entries
        /// list only B and C, so the result is true.
        /// </summary>
        public bool IsAlternatePricePointFlexDevice(EarSide side)
        {
            var result = false;
            if (side.IsMonaural() && IsFlexDevice(side))
            {
                var hearingInstrument = GetHearingInstrument(side);
                if (hearingInstrument != null)
                {
                    var miniIdentificationItem = hearingInstrument.StorageLayout.MiniIdentificationItem;
                    if (miniIdentificationItem != null)
                    {
                        var deviceName = miniIdentificationItem.DeviceNameWithBrandInfo;
                        var devicePricePoint = GetPricePoint(deviceName);
                        if (devicePricePoint != null)
                        {
                            var deviceInfo = DeviceDetect.GetDeviceInformation(side) as DeviceInformation;
                            // The private label comes from the detected fitting network node, or 0
                            // when any link in that chain is missing.
                            var flexDevices = ConfigMan.GetFlexDevicesForProductId(deviceName, deviceInfo?.FittingNetworkNode?.PrivateLabel ?? 0);
                            if (flexDevices != null && flexDevices.Any())
                            {
                                var matchingFlexDevice = flexDevices.FirstOrDefault(p => p.PricePoint == devicePricePoint);
                                if (matchingFlexDevice == null)
                                {
                                    CyveZoLogger.Instance.Log("FlexDevice",
                                        $"{side} is an alternate PP device. Changed during detection from ProductID={deviceName} to ProductID={deviceInfo?.DeviceName?.Name}", Category.Information);
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For a flex device with an active program, parses the given device name into a
        /// BleIdentifier. It then sends that price point together with the side through
        /// BtleConfiguration.ChangePricePoint. Exceptions are logged and rethrown.
        /// </summary>
        public async Task SetPricePointForFlexDevice(EarSide side, IDeviceInformation deviceInfo)
        {
            try
            {
                if (side.IsMonaural() && IsFlexDevice(side))
                {
                    var productId = deviceInfo?.DeviceName;
                    if (productId != null)
                    {
                        var program = GetHearingInstrument(side)?.Program;
                        if (program != null)
                        {
                            var bleIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(productId.ToString());
                            // Awaited without ConfigureAwait, so the log line continues on the
                            // captured context if there is one.
                            await DevicePrograms.ExecuteCommand(side, program, "BtleConfiguration.ChangePricePoint", new object[] { bleIdentifier.PricePoint, side.ToRatatoskSide() });
                            CyveZoLogger.Instance.Log("FlexDevice",
                                $"{side} save PP to device. PricePoint={bleIdentifier.PricePoint}, ProductID={deviceInfo.DeviceName?.Name}", Category.Information);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CyveZoLogger.Instance.LogException(exception);
                throw;
            }

        }
        /// <summary>
        /// Compares the price point parsed from the stored device name with the one parsed from the
        /// currently detected name. The result is true only when both parse and differ. Example:
        /// stored name yields A and detected name yields B, so true; a detected name with fewer
        /// than four segments gives false.
        /// </summary>
        public bool IsPricePointMismatchForFlexDevice(EarSide side)
        {
            var result = false;
            if (side.IsMonaural() && IsFlexDevice(side))
            {
                var hearingInstrument = GetHearingInstrument(side);
                if (hearingInstrument != null)
                {
                    var miniIdentificationItem = hearingInstrument.StorageLayout.MiniIdentificationItem;
                    if (miniIdentificationItem != null)
                    {
                        var deviceName = miniIdentificationItem.DeviceNameWithBrandInfo;
                        var devicePricePoint = GetPricePoint(deviceName);
                        if (devicePricePoint != null)
                        {                            
                            var deviceInfo = this.DeviceDetect.GetDeviceInformation(side) as DeviceInformation;
                            if (deviceInfo != null)
                            {
                                if (deviceInfo.DeviceName?.Name != null)
                                {
                                    var currentPricePoint = GetPricePoint(deviceInfo.DeviceName.Name);
                                    if (currentPricePoint != null)
                                    {
                                        if (currentPricePoint != devicePricePoint)
                                        {
                                            CyveZoLogger.Instance.Log("FlexDevice",
                                                $"{side} has PP mismatch between device ProductId={deviceName} and current ProductId={deviceInfo.DeviceName.Name}", Category.Information);
                                            result = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the product id on dots and converts the third segment into a price point. Null or
        /// ids with fewer than four segments give null. Example: the first sample below splits into
        /// Dooku3, 1/MX+, HP, NR, Fuse, so HP is converted.
        /// </summary>
        private PricePoint? GetPricePoint(string productId)
        {
            PricePoint? pricePoint = null;

            // Product ID examples: 
            // Dooku3.1/MX+.HP.NR.Fuse
            // ReSingSff2.1/VN.NR.T.Fuse
            // ReBecker.6.1/P.NR.S1.Fuse
            if (productId != null)
            {
                var splitId = productId.Split('.');
                if (splitId.Length >= 4)
                {
                    var wirelessPlatformVersion = splitId[0];
                    var customerAreaModelVersion = splitId[1];
                    var pricePointAbbreviation = splitId[2];
                    var hardwareOrFunctionality = splitId[3];

                    // Convert pp abbreviation to enum.
                    pricePoint = PricePointHelper.PricePointAbbreviationToEnum(pricePointAbbreviation);
                }
            }

            return pricePoint;
        }

        /// <summary>
        /// Reports whether a certificate is installed; Both needs Right then Left and stops at the
        /// first false. For one side it reads the RdCertificate layout item from the device. It
        /// returns false when the certificate is null or equals Constants.EmptyCertificate byte for
        /// byte. A missing or differently typed layout item keeps the default true, and any
        /// exception gives false.
        /// </summary>
        public async Task<bool> CheckRDCertificate(EarSide side)
        {
	        if (side == EarSide.Both)
	        {
		        return await CheckRDCertificate(EarSide.Right).ConfigureAwait(false) &&
		               await CheckRDCertificate(EarSide.Left).ConfigureAwait(false);
	        }

	        if (side.IsMonaural())
            {
                var result = await Task<bool>.Run(() =>
                {
                    bool isInstalled = true;
                    try
                    {
                        var hearingInstrument = GetHearingInstrument(side);
                        // The null-conditional chain lets a missing instrument or layout fall
                        // through to the default true.
                        if (hearingInstrument?.StorageLayout?.LayoutItems != null && hearingInstrument.StorageLayout.LayoutItems.ContainsKey("RdCertificate"))
                        {
                            var layoutItem = hearingInstrument.StorageLayout.LayoutItems["RdCertificate"] as CertificateLayoutItem;
                            if (layoutItem != null)
                            {
                                var channel = DeviceCommunication.GetChannel(side);
                                layoutItem.Read(channel);

                                byte[] layoutItemBytes = layoutItem.Certificate?.ToBytes();
                                if (layoutItemBytes == null || layoutItemBytes.SequenceEqual(Constants.EmptyCertificate))
                                    isInstalled = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        isInstalled = false;
                    }

                    return isInstalled;
                }).ConfigureAwait(true);

                return result;
            }

            return false;
        }

        /// <summary>
        /// Writes raw bytes at the NVRAM start address of the RdCertificate layout item. Null or
        /// empty input returns false before anything else, and Both writes Right then Left,
        /// stopping after a failure. A missing layout item still returns true because nothing
        /// threw. A missing instrument throws inside the task and gives false.
        /// </summary>
        public async Task<bool> WriteRDCertificate(EarSide side, byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return false;

	        if (side == EarSide.Both)
	        {
		        return await WriteRDCertificate(EarSide.Right, bytes).ConfigureAwait(false) &&
		               await WriteRDCertificate(EarSide.Left, bytes).ConfigureAwait(false);
	        }

			if (side.IsMonaural())
			{
				var result =
					await Task<bool>.Run(() =>
					{
						bool isSuccess = true;
						try
						{
							var hearingInstrument = GetHearingInstrument(side);
							if (hearingInstrument.StorageLayout.LayoutItems.ContainsKey("RdCertificate"))
							{
								var startAddress = hearingInstrument.StorageLayout.LayoutItems["RdCertificate"].StartAddress;

								var channel = DeviceCommunication.GetChannel(side);
								// The instruction is passed as its enum text with the start
								// address; no read-back follows, so success only means Write did
								// not throw.
								channel.Write(Ratatosk.Communication.CommunicationInstruction.WriteToNvramMemoryAreadRA4mini2.ToString(), startAddress, bytes);
							}
						}
						catch (Exception)
						{
							isSuccess = false;
						}

						return isSuccess;
					}).ConfigureAwait(true);

				return result;
			}
			
			return false;
        }

        /// <summary>
        /// Program wrappers are emptied before the align-and-replace task starts, so they stay
        /// empty while it runs.
        /// </summary>
        public Task UpdateSessionToCurrentMajorFWVersion(EarSide side, StringVersion desiredCDI)
        {
            // Handle DeviceProgramCollection
            DevicePrograms.ClearProgramCollection(side);

            return HandleAlignAndReplacementHearingInstrument(side, desiredCDI);
        }

        /// <summary>
        /// Moves the requested sides' instruments to the desired CDI. Temporary nodes with the
        /// desired CDI name and detected serial are built, and the current instruments go into
        /// FittingSession as sources. AlignAndReplaceHearingInstruments then runs on a device task
        /// and creates the targets through GetAlignAndReplacementHearingInstrument. Afterwards the
        /// old instruments are disposed and the session nodes cleared. A failure is logged and not
        /// rethrown, and the nodes are then left as they are.
        /// </summary>
        private async Task HandleAlignAndReplacementHearingInstrument(EarSide side, StringVersion desiredCDI)
        {
            try
            {
                // A side outside side gets a null node, so only requested sides are aligned.
                var leftNode = side.ContainsSide(EarSide.Left) ? CreateTemporaryNode(EarSide.Left, desiredCDI) : null;
                var rightNode = side.ContainsSide(EarSide.Right) ? CreateTemporaryNode(EarSide.Right, desiredCDI) : null;
                if (leftNode != null)
                {
                    CyveZoLogger.Instance.Log($"AlignAndReplace {EarSide.Left} simulated Instrument", Category.Information);
                }

                if (rightNode != null)
                {
                    CyveZoLogger.Instance.Log($"AlignAndReplace {EarSide.Right} simulated Instrument", Category.Information);
                }

                // Cache production options settings.
                IAlialleRenInstrumentsOptions alignAndReplacementOptions = new AlialleRenInstrumentsOptions();
                // Properties missing in the target are skipped, and program alignment issues are
                // logged and accepted by the handler below.
                alignAndReplacementOptions.DoIgnoreMissingProperties = true;
                alignAndReplacementOptions.AligningProgramsIssueOccured += AligningProgramsIssueOccured;
                alignAndReplacementOptions.HearingInstrumentCreator = GetAlignAndReplacementHearingInstrument;

                // Get the existing instruments to dispose of.
                // Set the new instrument for the fitting session.
                FittingSession.LeftInstrument = side.ContainsSide(EarSide.Left) ? DeviceSession.GetHearingInstrument(EarSide.Left) : null;
                // Sources are the local instruments; a side outside side is set to null in the
                // FittingSession.
                FittingSession.RightInstrument = side.ContainsSide(EarSide.Right) ? DeviceSession.GetHearingInstrument(EarSide.Right) : null;

                if (FittingSession.LeftInstrument != null)
                {
                    CyveZoLogger.Instance.Log($"AlignAndReplace {EarSide.Left} Source Instrument DeviceName={FittingSession.LeftInstrument.DeviceName}", Category.Information);
                }

                if (FittingSession.RightInstrument != null)
                {
                    CyveZoLogger.Instance.Log($"AlignAndReplace {EarSide.Right} Source Instrument DeviceName={FittingSession.RightInstrument.DeviceName}", Category.Information);
                }

                await DeviceTask.Run(() =>
                {
                    // Captured before the call so the source objects can be disposed afterwards,
                    // whatever FittingSession holds by then.
                    var currentLeft = FittingSession.LeftInstrument;
                    var currentRight = FittingSession.RightInstrument;

                    // Perform the align and replace of the instrument.
                    FittingSession.AlignAndReplaceHearingInstruments(
                        leftNode,
                        rightNode,
                      alignAndReplacementOptions);

                    currentLeft?.Dispose();
                    currentRight?.Dispose();
                    CyveZoLogger.Instance.Log($"AlignAndReplace was successful", Category.Information);
                },
                "AlignAndReplaceHearingInstruments").ConfigureAwait(false);

                ClearTemporaryNodeFromFittingSession(side);
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log($">>> AlignAndReplace: Handle simulated HearingInstruments failed.", Category.Debug);
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Creator callback for align and replace. It maps the node side to EarSide, treating
        /// anything not Left as Right. It creates the instrument for the node's device name without
        /// clearing or disposing the old one and returns the new session instrument. The old one is
        /// disposed later by HandleAlignAndReplacementHearingInstrument.
        /// </summary>
        private HearingInstrument GetAlignAndReplacementHearingInstrument(FittingNetworkNode node)
        {
            HearingInstrument hearingInstrument = null;

            var side = node.Side == Side.Left
                ? EarSide.Left
                : EarSide.Right;

            if (side.IsMonaural())
            {
                // The async create is blocked on with Wait, so this runs synchronously on the
                // device task thread; a failure surfaces wrapped in an AggregateException.
                DeviceSession.CreateHearingInstrument(side, node.DeviceName, false, false).Wait();
                hearingInstrument = DeviceSession.GetHearingInstrument(side);
            }

            return hearingInstrument;
        }

        /// <summary>
        /// Always returns true so alignment goes on; details are logged as a warning only when e is
        /// non-null.
        /// </summary>
        private bool AligningProgramsIssueOccured(object sender, AlignProgramsEventArgs e)
        {
            // We will allow realign to continue.
            bool eventHandled = true;
            if (e != null)
            {
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine(">>> AlignAndReplace: Alignining Program issue occurred during align and replace.");
                logBuilder.AppendLine($" AlignProgramsErrorType: {e.AlignProgramsErrorType}");
                logBuilder.AppendLine($" SourceProgram: {e.SourceProgram?.Name}");
                logBuilder.AppendLine($" TargetProgram: {e.TargetProgram?.Name}");
                logBuilder.AppendLine($" SourceProperty: {e.SourceProperty?.Name} = {e.SourceProperty?.Value}");
                logBuilder.AppendLine($" TargetProperty: {e.TargetProperty?.Name} = {e.TargetProperty?.Value}");
                CyveZoLogger.Instance.Log(logBuilder.ToString(), Category.Warning);
            }
            return eventHandled;
        }

        /// <summary>
        /// The node carries only the side, the desired CDI full name and the detected serial, which
        /// is empty when nothing was detected.
        /// </summary>
        private FittingNetworkNode CreateTemporaryNode(EarSide side, StringVersion desiredCDI)
        {
            var deviceInformation = DeviceDetect.GetDeviceInformation(side);
            var serialNr = deviceInformation?.SerialNumber ?? string.Empty;

            var node = new FittingNetworkNode()
            {
                Side = side.ToRatatoskSide(),
                DeviceName = desiredCDI.FullName,
                SerialNumber = serialNr
            };

            return node;
        }

        /// <summary>
        /// Empties the FittingSession nodes of the requested sides after align and replace.
        /// </summary>
        private void ClearTemporaryNodeFromFittingSession(EarSide side)
        {
            if (side.ContainsSide(EarSide.Left))
            {
                FittingSession.LeftNode = null;           
            }
            if (side.ContainsSide(EarSide.Right))
            {
                FittingSession.RightNode = null;
            }
        }

		/// <summary>
		/// Scenario is used as flags: every defined value contained in scenarios adds its rules,
		/// then the engine prunes the combined list. HasFlag is true for a zero-valued member, so
		/// such a member, if defined, always contributes.
		/// </summary>
		private IEnumerable<LayoutItemFilterRule> LoadRulesFromScenarios(StorageLayoutRuleEngine engine, HearingInstrument hearingInstrument, Scenario scenarios)
		{
			var rules = new List<LayoutItemFilterRule>();

			var scenarioValues = new List<Scenario>(Enum.GetValues(typeof(Scenario)) as IEnumerable<Scenario>);
			foreach (var v in scenarioValues)
			{
				if (scenarios.HasFlag(v))
				{
					rules.AddRange(LoadRulesFromScenario(hearingInstrument, v));
				}
			}

			// Setting the rules once would be sufficient, but we addand set them for each scenario independently.
			engine.PruneRules(rules);
			return rules;
		}

		/// <summary>
		/// An XML override file next to the executing assembly replaces the built rules. It is
		/// named from the scenario and the BLE identifier's algorithm package, and each string
		/// element's text becomes one rule. Example: scenario MfgBurn with package X looks for
		/// MfgBurn.X.Override.xml. Without a MiniIdentificationItem or without the file, rules are
		/// built from the scenario for the instrument.
		/// </summary>
		private IEnumerable<LayoutItemFilterRule> LoadRulesFromScenario(HearingInstrument hearingInstrument, Scenario scenario)
		{
			LayoutItemFilterRule[] result = null;

			if (hearingInstrument.StorageLayout.MiniIdentificationItem != null)
			{
				var bleIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(hearingInstrument.StorageLayout.MiniIdentificationItem.BleIdentifier);

				var overrideGMSLFileName = $@"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\{scenario}.{bleIdentifier.AlgoPackage}.Override.xml";

				if (File.Exists(overrideGMSLFileName))
				{
					XDocument overrideRulesDocument = XDocument.Load(overrideGMSLFileName);
					// Select makes the rules lazily, anew each time the sequence is enumerated,
					// while the document is loaded only once here.
					return overrideRulesDocument.Root.Descendants("string").Select(x => new LayoutItemFilterRule(x.Value));
				}
			}

			result = StorageLayoutRuleBuilder.BuildRulesFromScenarios(scenario, hearingInstrument);
			return result;
		}

        /// <summary>
        /// Sets the speech-based fitting flag on the main program; None does nothing and Both
        /// handles Left then Right. The stimulus type is only logged, not stored.
        /// </summary>
        public void SetUseSpeechTargets(EarSide side, bool useSpeechTargets)
        {
            if (side == EarSide.None) return;
            if (side == EarSide.Both)
            {
                this.SetUseSpeechTargets(EarSide.Left, useSpeechTargets);
                this.SetUseSpeechTargets(EarSide.Right, useSpeechTargets);
            }
            else
            {
                var program = DevicePrograms.GetMainProgram(side);
                if (program != null)
                {
                    var propertySpeech = program.GetProperty("SpeechBasedFittingEnable");
                    propertySpeech?.Set(useSpeechTargets);
                    var hearingInstrument = this.GetHearingInstrument(side);
                    var targetMeasurementType = useSpeechTargets ? StimulusTypes.Speech : StimulusTypes.Tone;

                    CyveZoLogger.Instance.Log($"FitToTarget:: Use {targetMeasurementType} Targets for {side} {hearingInstrument}", Category.Information);
                }
            }
        }
        /// <summary>
        /// Returns 0.0 when the main program or the MinimumAllOverGain property is missing;
        /// otherwise the property value cast to int and widened back to double.
        /// </summary>
        public double GetMinimumGainLimit(EarSide side)
        {
            var result = 0.0;
            var program = DevicePrograms.GetMainProgram(side);
            if (program != null)
            {
                var prop = program.GetProperty("MinimumAllOverGain");
                if (prop != null)
                {
                    result = (int)prop.Get();
                }
                var hearingInstrument = this.GetHearingInstrument(side);
                CyveZoLogger.Instance.Log($"Limits:: {side} {hearingInstrument} MinimumGainLimit={result}",
                    Category.Information);
            }
            return result;
        }

		/// <summary>
		/// Do not use channel boot here, as it can induce a false FW delay.
		/// </summary>
		/// <param name="hearingInstrument"></param>
		/// <param name="channel"></param>
		/// <param name="serialNumber"></param>
		/// <param name="optionsForDevice"></param>
		/// <param name="customerCode"></param>
		/// <param name="isWrite"></param>
		private void UpdateLayoutItems(HearingInstrument hearingInstrument, Channel channel, string serialNumber = null, short optionsForDevice = 0, short customerCode = 0, bool isWrite = false)
		{
			// For each identification layout item present, it assigns a fresh random network
			// address, clears the other address, and sets options, private label and the channel
			// side. A supplied serial of exactly ten characters is used; otherwise the serial is
			// read from the device, and a failed read keeps the old serial. Items are written to
			// the device only when isWrite is true.
			if (hearingInstrument != null && channel != null)
			{
				if (hearingInstrument.StorageLayout.LayoutItems.ContainsKey("MiniIdentification"))
				{
					MiniIdentificationItem item = hearingInstrument.StorageLayout.MiniIdentificationItem;
					// Each item gets its address from a separate call, so the two identification
					// items can end up with different random addresses.
					item.NetworkAddress = NetworkAddress.CreateRandomNetWorkAddress();
					item.OtherNetworkAddress = new NetworkAddress(0);
					item.OptionsForDevice = optionsForDevice;
					item.PrivateLabel = customerCode;
					if (!string.IsNullOrWhiteSpace(serialNumber) && (serialNumber.Length == 10))
					{
						item.SerialNumber = serialNumber;
					}
					else
					{
						try
						{
							item.SerialNumber = HearingInstrument.DetectProductIdentification(channel).SerialNumber;
							// Stored back into the parameter, so the ProductIdentification step
							// reuses it only if it has ten characters; otherwise it reads the
							// device again.
							serialNumber = item.SerialNumber;
						}
						catch (Exception)
						{
						}
					}

					item.Side = channel.Side;
					if (isWrite)
					{
						item.Write(channel);
                    }
				}
                if (hearingInstrument.StorageLayout.LayoutItems.ContainsKey("ProductIdentification"))
                {
                    ProductIdentificationItem item = hearingInstrument.StorageLayout.ProductIdentificationItem;
                    item.NetworkAddress = NetworkAddress.CreateRandomNetWorkAddress();
                    item.OtherNetworkAddress = new NetworkAddress(0);
                    item.OptionsForDevice = optionsForDevice;
                    item.PrivateLabel = customerCode;
                    if (!string.IsNullOrWhiteSpace(serialNumber) && (serialNumber.Length == 10))
                    {
                        item.SerialNumber = serialNumber;
                    }
                    else
                    {
                        try
                        {
                            item.SerialNumber = HearingInstrument.DetectProductIdentification(channel).SerialNumber;
                            serialNumber = item.SerialNumber;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    item.Side = channel.Side;
                    if (isWrite)
                    {
                        item.Write(channel);
                    }
                }
            }
		}

        /// <summary>
        /// Returns the blackboard value for featureId when it is ReceiverData, and null for a
        /// missing instrument, program or key or for any other type.
        /// </summary>
        private XPlatform.HardwareExtensions.ReceiverData GetReceiverData(EarSide side, string featureId)
        {
            XPlatform.HardwareExtensions.ReceiverData receiverData = null;
            var hearingInstrument = GetHearingInstrument(side);
            var program = hearingInstrument?.Program;
            if (program != null && program.Blackboard.Properties.ContainsKey(featureId))
            {
                receiverData = program.Blackboard.Properties[featureId].Value as XPlatform.HardwareExtensions.ReceiverData;
            }
            return receiverData;
        }
	}
}
