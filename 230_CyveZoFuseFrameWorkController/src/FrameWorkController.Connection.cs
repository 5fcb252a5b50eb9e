using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using AsyncManager = CyveZo.Fuse.Common.AsyncManager;

namespace CyveZo.Fuse.FrameWorkController
{
	/// <Summary>
	/// Class encapsulates the frame work controller
	/// </Summary>
	public partial class FrameWorkController : IFrameWorkController, IDisposable

	{
		#region Member variables

		private int _ConnectTotalSteps = 4;
		private readonly IConfigMan _ConfigMan = ConfigMan.Instance;
		private int _CurrentProgramIndexRight = 1;
		private int _CurrentProgramIndexLeft = 1;
		private Dictionary<int, IRatatoskProgram> _RightPrograms = new Dictionary<int, IRatatoskProgram>();
		private Dictionary<int, IRatatoskProgram> _LeftPrograms = new Dictionary<int, IRatatoskProgram>();
		private bool _CanSynchronizeLeft = true;
		private bool _CanSynchronizeRight = true;
		private Dictionary<double, double> MsgGainClampingCurveFrequencies = new Dictionary<double, double>();
		private List<DFSCachedData> _DFSCachedData = new List<DFSCachedData>();
		private string[] _OldVentValues = new string[] { "No Vent", "Medium Vent", "Large Vent", "No Dome", "Air Dome", "Tulip Dome", "None", "Small Vent","FlexVent Medium","FlexVent Large" };

		private string[] _NewVentValues = new string[]
		{
			"No Vent",
			"No Dome",
			"None",
			"Pressure Vent",
			"Small Vent",
			"Medium Vent",
			"Large Vent",
			"Air Dome",
			"Tulip Dome"
		};

		private readonly int FIRST_NAME_BYTE_COUNT = 42;
		private readonly int FIRST_NAME_LENGTH = 22;
		private string IPhoneUserEnglish = "IPhone User's HAs";
        #endregion

        #region Delegates & events
		/// <summary>
		/// Event used to notify about the progress of async operation
		/// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public event FuseWorkerCompletedEventHandler CloseJALLERIXCompletedHandler;        
		#endregion

		#region Public Methods

		public EarSide ReadDeviceNeededSide { get; set; }

		public bool IsTempProductCreationInProgress
		{
			get { return _IsTempProductCreationInProgress; }
			internal set { _IsTempProductCreationInProgress = value; }
		}

		public bool IsTransferNonBassToBassProducts
		{
			get { return _IsTransferNonBassToBassProducts; }
			internal set { _IsTransferNonBassToBassProducts = value; }
		}

		public Dictionary<int, IRatatoskProgram> RightPrograms
		{
			get { return _RightPrograms; }
		}
		public Dictionary<int, IRatatoskProgram> LeftPrograms
		{
			get { return _LeftPrograms; }
		}

		public IRatatoskProduct InstrumentRight
		{
			get;
			private set;
		}

		public IRatatoskProduct InstrumentLeft
		{
			get;
			private set;
		}

		public IRatatoskProduct InstrumentTempRight
		{
			get; private set;
		}

		public IRatatoskProduct InstrumentTempLeft
		{
			get; private set;
		}

		public DeviceManager DeviceManager { get { return _DeviceManager; } }
		#endregion

		#region Constructor & Destructor
		public FrameWorkController()
			: this(Session.Instance)
		{			
		}

		public FrameWorkController(ISession session)
		{
		 
			this._Session = session;
			this._StringServiceManager = _ConfigMan.StrServiceManager;	
						
			ReadDeviceNeededSide = EarSide.NO_EARS;			

			if (_DeviceManager != null)
			{
				_DeviceManager.RemoveDeviceChangeEventHanlders();
				_DeviceManager = null;
			}
				
			_DeviceManager = new DeviceManager();
			InitializeDeviceManagerMembers();

			
			// SystemEvents is static, so this subscription keeps the controller referenced until
			// it is removed.
			Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
		}

		/// <summary>
		/// The validator is created on first use and then reused for the lifetime of this
		/// controller.
		/// </summary>
		public IConnectionValidation GetConnectionValidation()
		{
			if (_ConnectionValidation == null)
			{
				_ConnectionValidation = new ConnectionValidation(_Session, this);
			}
			return _ConnectionValidation;
		}

		/// <summary>
		/// Initialize Device Manager
		/// </summary>
		private void InitializeDeviceManagerMembers()
		{
			if (_DeviceManager != null && _Session != null)
			{

					if (_Session.Preferences != null && _Session.Preferences.Count == 0)
					{
						this._ConfigMan.LoadPreferenceData();
					}

					this._DeviceManager.SetCommunicationDevice(_Session.CommDevicePreference.Value.ID.ToString());

					if (_Session.FindPreference("DiscoveryTime") != null)
					{
						PreferenceNumber discoveryTime = _Session.FindPreference("DiscoveryTime") as PreferenceNumber;
						this._DeviceManager.DiscoveryTime = (int)discoveryTime.Value;
					}

					this._DeviceManager.UserPLCode = (int)(_Session.UserPLCode);
					this._DeviceManager.IgnorePrivateLabelCheck = _Session.IgnorePrivateLabelCheck;
					if (_Session.FindPreference("WirelessStrengthDetectionRate") != null)
					{
                        DeviceManager.WirelessStrengthDetectionRate = (Int16)(_Session.FindPreference("WirelessStrengthDetectionRate") as PreferenceNumber).Value;
					}
                    if (_Session.FindPreference("WirelessStrengthAverageRate") != null)
					{
                        DeviceManager.WirelessStrengthAverageRate = (Int16)(_Session.FindPreference("WirelessStrengthAverageRate") as PreferenceNumber).Value;
					}
                    if (_Session.FindPreference("WirelessStrengthEnabled") != null)
					{
                        DeviceManager.WirelessStrengthEnabled = (_Session.FindPreference("WirelessStrengthEnabled") as PreferenceBool).Value;
					}
					
					_DeviceManager.WirelessReconnectProcessCompleted += new FuseWorkerCompletedEventHandler(DeviceManager_WirelessReconnectProcessCompleted);
			}
		}
		#endregion

		#region Synchronize


		/// <Summary>
		/// Clear Instrument's program list
		/// </Summary>
		/// <param name="side">The side to clear</param>
		private void ClearInstrumentPrograms(EarSide side)
		{
			if ((side != EarSide.BOTH_EARS) && (side != EarSide.NO_EARS))
			{
				var programs = (side == EarSide.RIGHT_EAR) ? RightPrograms : LeftPrograms;
				if (programs != null)
				{
					foreach (var key in programs.Keys)
					{
						programs[key].Delete();
					}
					programs.Clear();
				}
			}
		}

		/// <summary>
		/// Clear Instrument
		/// </summary>
		/// <param name="side">The side of instrument to clear</param>
		private void ClearInstrument(EarSide side)
		{
			if (side != EarSide.NO_EARS)
			{
				if (side == EarSide.BOTH_EARS)
				{
					ClearInstrument(EarSide.RIGHT_EAR);
					ClearInstrument(EarSide.LEFT_EAR);
				}
				else
				{
					ClearInstrumentPrograms(side);
					if (side == EarSide.RIGHT_EAR)
					{
						ClearInstrumentRight();
					}
					if (side == EarSide.LEFT_EAR)
					{
						ClearInstrumentLeft();
					}
				}
			}
		}

		/// <summary>
		/// Clears the left instrument.
		/// </summary>
		private void ClearInstrumentLeft()
		{
			// The product is disposed before the device manager destroys that side, and the
			// property is set to null last so a repeated call does nothing.
			if (InstrumentLeft != null)
			{
				InstrumentLeft.Dispose();
				DeviceManager.DestroyHI(EarSide.LEFT_EAR);
				InstrumentLeft = null;
			}
		}

		/// <summary>
		/// Clears the right instrument.
		/// </summary>
		private void ClearInstrumentRight()
		{
			if (InstrumentRight != null)
			{
				InstrumentRight.Dispose();
				DeviceManager.DestroyHI(EarSide.RIGHT_EAR);
				InstrumentRight = null;
			}
		}

		#region ADL Calls 
		/// <summary>
		/// The ADL and pairing table are reset only when an instrument exists and its status marks
		/// it never written (FreshInstrument, set on connect for a device without a write date).
		/// </summary>
		private void CheckAndClearInstrument(EarSide side, IRatatoskProduct instrument, InstrumentStatus instrumentStatus)
		{
			
			// In the event the detected device is not a supported device, an empty DFS/ADL
			if ((instrument != null) && instrumentStatus.HasFlag(InstrumentStatus.FreshInstrument))
			{
				instrument.ResetADL();
				DeviceManager.ResetPairingTable(side);				
			}
		}
		#endregion
		#endregion

		#region Connect - Disconnect - Program



		/// <summary>
		/// Connects one side and boots its current program. Success, CommunicationError and
		/// DriverVersionMismatch are the possible results. A side that is already connected on both
		/// the session product and the instrument only gets its program restarted. Progress steps
		/// advance _CurrentConnectStep, which is shared across calls.
		/// </summary>
		private CommunicationStatusMessage ConnectInstrument(EarSide side)
		{
			CommunicationStatusMessage returnCode = CommunicationStatusMessage.Success;

			var activeProduct = _Session.GetActiveProduct(side);
			var instrument = this.GetInstrumentObject(side);
			var instrumentStatus = side == EarSide.RIGHT_EAR ? _Session.RightInstrumentStatus : _Session.LeftInstrumentStatus;

			DetectedDeviceInformation? deviceInfo = DeviceManager.GetDetectedDevice(side);
			bool HasProducArrived = false;

			// verify it this side is already connected
			if (activeProduct != null && instrument != null)
			{
				HasProducArrived = activeProduct.IsConnected && instrument.IsConnected;
			}

			// This is remembered so the finally block can tell whether this call reported any
			// progress at all.
			int initialStep = _CurrentConnectStep;

			Dictionary<int, IRatatoskProgram> programs = side == EarSide.RIGHT_EAR ? this.RightPrograms : this.LeftPrograms;

			string msg = string.Format(GetString("4062").StringValue, GetEarSideString(side));

			try
			{
				// connect if we have an active product that we have not yet connected.
				if (activeProduct != null && instrument != null && deviceInfo != null && !HasProducArrived)
				{
					MarkProgramsPresetMode(side, ProgramPresetMode.Online);

					// verify we are attempting to connect to the right device driver
					StringVersion driverName = activeProduct.CurrentDriver;
					// The connection is only attempted when the product's current driver name
					// matches the instrument's driver name exactly. Otherwise the result is
					// DriverVersionMismatch and no connect is made.
					bool canProceed = driverName.ToString() == instrument.DriverName;

					if (canProceed)
					{
						AsyncManager.UpdateProgress(_CurrentConnectStep++, _ConnectTotalSteps, msg);

						returnCode = instrument.Connect();

						if (returnCode == CommunicationStatusMessage.Success)
						{
							SetConnectionStatus(side, ActiveProductState.Connected);

              //Algorithm package names were changed, but PALPATINE I and PALPATINE II algorithm packages still remain in production devices. Devices does not started in this state,because device missing audiogram
              //Solution: for devices with AlgoPackageID = P2 need new network reboot to properly load algorithm
							if (!activeProduct.IsWireless && activeProduct.ProductStore.AlgoPackage.Contains(_AlgoPackageIdPalpatine2))
							{
								this.DeviceManager.RebootDevices(side, true);
							}
              
							// Detect if we are in a do not Boot since one can exist in mixed case (the other one is sync fine)
							FuseDoNotBootFlag doNotBootFlag = this.DeviceManager.GetDetectedDevice(activeProduct.EarSide).Value.DoNotBootFlag;
							// The do-not-boot flag is re-read from the detected device after
							// Connect, and for the product's own side. A corrupted DFS is cleared,
							// its flag is reset, and the side is reset to default. The program is
							// then not started, because the flag returned by the reset is what
							// decides that further down.
							if (doNotBootFlag.HasFlag(FuseDoNotBootFlag.DfsCalibration))
							{	// Do not boot, need do Reset DFS
								activeProduct.IsDFSCorruptedDataCleared = true;
								instrument.ClearDFS();
								doNotBootFlag = instrument.ResetDoNotBootFlag(FuseDoNotBootFlag.DfsCalibration);

                                //Reset To Default
                                ResetToDefault(activeProduct.EarSide);                                

                               
								
								// An ErrorReset source is kept as it is. Any other source is
								// marked as coming from sync, because the DFS was just rebuilt.
								if (activeProduct.SourceDFS != DFSSource.None)
								{
									activeProduct.SourceDFS = DFSSource.HearingInstrument;
								}

							}
							else
							{	//not need to reset anything by downloading and switching DFS, below are member variable for logic in FuseSyn 
								activeProduct.IsDFSCorruptedDataCleared = false;

								// no changes are needed to do to be able to use the device selected
								if (doNotBootFlag.HasFlag(FuseDoNotBootFlag.IllegalValue))
								{
									// These flags accumulate on a local copy of the session
									// status. They are merged into the session only after
									// accessories and presets have been handled.
									instrumentStatus |= InstrumentStatus.ClientMismatch;
								}

								if (deviceInfo.Value.DateModified == DateTimeOffset.MinValue)
								{
									instrumentStatus |= InstrumentStatus.FreshInstrument;
								}
							}


							// update identification information (for all devices - SR model and HiPro 4.1 - this will remove PRIDs if a DFS exists)
							activeProduct.Options = Convert.ToInt32(GetIdentificationField(side, IdentificationInfo.Options), CultureInfo.InvariantCulture);
							activeProduct.SerialNumber = GetIdentificationField(side, IdentificationInfo.SerialNumber).ToString();
							activeProduct.DeviceName = GetIdentificationField(side, IdentificationInfo.DeviceName).ToString();
							activeProduct.NetworkAddress = GetIdentificationField(side, IdentificationInfo.NetworkAddress).ToString();
							activeProduct.OtherNetworkAddress = GetIdentificationField(side, IdentificationInfo.OtherNetworkAddress).ToString();
							// Sync Internal telephone electronics
							if (activeProduct.HasDeviceOption(DeviceOptions.Telecoil))
							{
								instrument.UpdateTelDFSData();
							}

							// Remove any programs we have as part of a previous connect operation with respect to manual programs
							instrument.RemoveExtraPrograms(ProgramPresetMode.Custom, programs.Values.ToList());

							// remove synchronizing programs
							if (!activeProduct.IsWireless
								|| (activeProduct.AccessoryPrograms != null && activeProduct.AccessoryPrograms.Count() <= 1))
							{
								instrument.RemoveExtraPrograms(ProgramPresetMode.Online, null);
							}

							MarkProgramsPresetMode(side, ProgramPresetMode.Unknown);

							AsyncManager.UpdateProgress(_CurrentConnectStep++, _ConnectTotalSteps, msg);

							// if this is a new device, do not refresh the accessories and let the HIMN process continue
							if (doNotBootFlag == FuseDoNotBootFlag.BootOk && instrumentStatus != InstrumentStatus.OK)
							{
								if (!RefreshAccessories())
								{
									ProcessConnectionProblem(side);
									returnCode = CommunicationStatusMessage.DeviceCommunicationFail;
									return returnCode;
								}
							}

							
							// switch to the first preset if we are not on a valid preset
							if (side == EarSide.RIGHT_EAR && !RightPrograms.Keys.Contains(this._CurrentProgramIndexRight))
							{
								SetCurrentRunningProgram(EarSide.RIGHT_EAR, 1);
							}

							if (side == EarSide.LEFT_EAR && !LeftPrograms.Keys.Contains(this._CurrentProgramIndexLeft))
							{
								SetCurrentRunningProgram(EarSide.LEFT_EAR, 1);
							}

							// save the instrumentStatus for the side we are trying to connect to
							if (side == EarSide.RIGHT_EAR)
							{
								// The status is ORed in, so flags set by earlier connects on this
								// side are never cleared here.
								_Session.RightInstrumentStatus |= instrumentStatus;
							}
							else
							{
								_Session.LeftInstrumentStatus |= instrumentStatus;
							}

							// Boot and calibration read only happen when no do-not-boot flag
							// remains. A device that stays flagged is connected but not started.
							if (doNotBootFlag == FuseDoNotBootFlag.BootOk)
							{
								// Update pocket talker brand name if it is different.
								UpdateBLEBrandNameFromSession(side);

								// Bootup device and prepare device for use
								returnCode = StartProgram(side, (side == EarSide.LEFT_EAR) ? this._CurrentProgramIndexLeft : this._CurrentProgramIndexRight);
								// Update device calibration (using calibration device) if it is not Palpatine 1 or Palpatine 2
								UpdateUICalibrationData(side);
							}
							// device table is cleaned up and mask was set aide
							CheckAndClearInstrument(side, instrument, instrumentStatus);
						}
					}
					else
					{
						// the FS driver version is not a match - reject and shutdown the connection
						returnCode = CommunicationStatusMessage.UnsupportedDeviceVersion;
					}
				}
				else if (HasProducArrived)
				{
					// if the instrument arrived before we were even able to connect, try again
					returnCode = StartProgram(side, (side == EarSide.LEFT_EAR) ? this._CurrentProgramIndexLeft : this._CurrentProgramIndexRight);
				}
            }
			catch (Exception ex)
			{
				ProcessConnectionProblem(side);
				ExceptionHandler.HandleException(ex);
				returnCode = CommunicationStatusMessage.DeviceCommunicationFail;
			}
			finally
			{
				if (returnCode == CommunicationStatusMessage.Success)
				{
					// If no step was reported, the counter is advanced by two so the overall
					// progress still moves forward. For example, starting at 0 of 4, the bar
					// reports step 1 of 4 and the counter ends at 2.
					if (initialStep == _CurrentConnectStep)
					{
						_CurrentConnectStep++;
						AsyncManager.UpdateProgress(_CurrentConnectStep++, _ConnectTotalSteps, GetString("3958"));
					}

					if (instrument != null && deviceInfo != null && !HasProducArrived)
					{
						// This runs only for a fresh connect. A product that had already arrived
						// keeps its current monitors and LED state.
						this.DeviceManager.FittingDongleSetLedStatus(side, FittingDongleStatus.ConnectedHicHip);

						// Removing the handlers before adding them keeps each handler subscribed
						// only once, even after repeated connects or reconnects.
						this.ToggleInstrumentStatusMonitors(side, false);
						this.ToggleInstrumentStatusMonitors(side, true);
						
						instrument.StartCommunicationMonitoring();

						// only Bootup adds audiogram cache. when switching therapeutic and non therapeutic device, 
						// this cache is not removed untill disconnect. Bootup of non therapeutic device calls calculator for insitu,
						// which add insitu to audigram cache when using insitu LL. Later, when switcing to therapeutic device, 
						//  disabled insitu check after comparing audiograms on left and right device ignores disabled 
						// isInSitu status since left audiogram contains new set of insitu values in cache.
						if (_Session != null && _Session.Audiograms[side] != null)
						{
							_Session.ClearAndSetCachedUsingInSituCurves(side, _Session.Audiograms[side].UsingInSituCurves);
						}
					}

					// Assign/switch drivers for One Active Product Scenario
					// This case applies to having On Left, On Right or Both as the ADL Tier.  After connecting to one side
					// and there is another FS client, tell Binaural FS to auto select the other side.
					// NOTE: This check must be placed here so the Session.IsBinaural will now have 2 product mappings!
					if (_Session.IsOneSideConnectedOneSideDisconnected && _Session.ActiveProductLeft != null && _Session.ActiveProductRight != null)
					{
						if (_Session.IsBinaural && _Session.ActiveProductLeft.IsConnected && _Session.ActiveProductRight.IsConnected)
						{
							_Session.IsOneSideConnectedOneSideDisconnected = false;
						}
					}

					// A successful connect clears this side from the set of sides with a lost
					// wired connection.
					if (_WiredConnectionLostSide.ContainsSide(side))
					{
						_WiredConnectionLostSide = _WiredConnectionLostSide.GetFilteredSide(side);
					}
				}
			}
			return returnCode;
		}

		/// <summary>
		/// Both and None are treated as starting from Right. The loop visits the given side and
		/// then its opposite, at most twice. For each side whose instrument exists but is not
		/// connected, it disconnects the product and the instrument and sets the LED to the
		/// disconnected colour. The return value is true if any side needed this.
		/// </summary>
		private bool ProcessConnectionProblem(EarSide side = EarSide.BOTH_EARS)
		{
			if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
			{
				side = EarSide.RIGHT_EAR;
			}

			EarSide opposite = (side == EarSide.RIGHT_EAR) ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
			bool isConnectionPossible = false;

			for (int i = 0; i < 2; i++)
			{
				var activeProduct = _Session.GetActiveProduct(side);
				var instrument = GetInstrumentObject(side);

				// verify that the instrument isn't connected, but we seem to have
				// an active product connected.  this is a problem so we must disconnect
				// both sides from each other.
				if (instrument != null && !instrument.IsConnected)
				{
					isConnectionPossible = true;
					if (activeProduct != null)
					{
						activeProduct.SetConnectionStatus(ActiveProductState.Disconnected);
					}

					instrument.Disconnect();

					DeviceManager.FittingDongleSetLedStatus(side, FittingDongleStatus.NotConnected);
				}

				// The second pass, on the opposite side, ends the loop.
				if (side == opposite)
				{
					break;
				}

				side = opposite;
			}

			return isConnectionPossible;
		}

		/// <Summary>
		/// When we have not started Monitoring the instrument is not connected and the sides have not synced, we must 
		/// fetch the default programs and feed them into the product possiablly changing the welcome screen.
		/// </Summary>
		public void UpdateUICalibrationOfflineDevices(EarSide side)
		{
			if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
			{
				IRatatoskProduct instrumentObj = GetInstrumentObject(side);

				if (instrumentObj != null && !instrumentObj.IsConnected)
				{
					IRatatoskProgram programObj = GetProgramObject(side, (side == EarSide.LEFT_EAR) ? this._CurrentProgramIndexLeft : this._CurrentProgramIndexRight);
					if (programObj != null && programObj.DoesCommandExistOnProgram("FittingSoftwareCalibration.PutBackCachedCalibrationValues"))
					{
						programObj.ExecuteCommandOffline("FittingSoftwareCalibration.PutBackCachedCalibrationValues", null);
					}
				}
			}
		}

		/// <Summary>
		/// Update device calibration (using calibration device)
		/// </Summary>
		private void UpdateUICalibrationOnLineDevices(EarSide side)
		{
			// This acts on one side only. Unlike the offline variant, it does not require the
			// instrument to be disconnected.
			if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
			{
				IRatatoskProduct instrumentObj = GetInstrumentObject(side);

				if (instrumentObj != null)
				{
					IRatatoskProgram programObj = GetProgramObject(side, (side == EarSide.LEFT_EAR) ? this._CurrentProgramIndexLeft : this._CurrentProgramIndexRight);

					if (programObj != null && programObj.DoesCommandExistOnProgram("FittingSoftwareCalibration.ReadUICalibrationFromOnLineDevice"))
					{
						programObj.ExecuteCommand("FittingSoftwareCalibration.ReadUICalibrationFromOnLineDevice", null);
					}
				}
			}
		}
		
		/// <Summary>
		/// Toggle instrument capabilities monitors
		/// </Summary>
		/// <param name="side">Instrument side</param>
		/// <param name="bAdd">Add or remove</param>
		private void ToggleInstrumentStatusMonitors(EarSide side, bool bAdd)
		{
			if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
			{
				IRatatoskProduct instrument = GetInstrumentObject(side);
				if (instrument != null)
				{
					if (bAdd)
					{
						instrument.ConnectionStatus += Instrument_ConnectionStatus;
						instrument.BatteryStatus += Instrument_BatteryStatus;
						instrument.SignalStrengthStatus += Instrument_SignalStrengthStatus;

						// The current strength is pushed right away, so the product does not wait
						// for the first change event.
						SetSignalStrength(side, instrument.SignalStrength);						
					}
					else
					{
						instrument.ConnectionStatus -= Instrument_ConnectionStatus;
						instrument.BatteryStatus -= Instrument_BatteryStatus;
						instrument.SignalStrengthStatus -= Instrument_SignalStrengthStatus;
					}
				}
			}
		}

		/// <summary>
		/// verifies a correct connection state between the sessions sides and the communication sides.
		/// If an inconsistency is deteceted the method will take a corrective action.
		/// </summary>
		public void VerifyConnectionState()
		{
			// The system does not  monitor wireless deivces, it relys of the hearing instruments square waves see WirelessReconnectProcessCompleted.
			if (_Session.IsBinaural)
			{
				if (_Session.ActiveProductRight.IsConnected && !_Session.ActiveProductLeft.IsConnected)
				{
					if (_Session.ActiveProductLeft.State != ActiveProductState.Connected)
					{
						_Session.ActiveProductRight.SetConnectionStatus(ActiveProductState.Disconnected);
						InstrumentRight.Disconnect();
						InstrumentRight.ConnectionStatus -= Instrument_ConnectionStatus;
						InstrumentRight.BatteryStatus -= Instrument_BatteryStatus;
						InstrumentRight.SignalStrengthStatus -= Instrument_SignalStrengthStatus;
					}
				}
				else if (_Session.ActiveProductLeft.IsConnected && !_Session.ActiveProductRight.IsConnected)
				{
					if (_Session.ActiveProductRight.State != ActiveProductState.Connected)
					{
						_Session.ActiveProductLeft.SetConnectionStatus(ActiveProductState.Disconnected);
						InstrumentLeft.Disconnect();
						InstrumentLeft.ConnectionStatus -= Instrument_ConnectionStatus;
						InstrumentLeft.BatteryStatus -= Instrument_BatteryStatus;
						InstrumentLeft.SignalStrengthStatus -= Instrument_SignalStrengthStatus;
					}
				}
			}
			else
			{
				// Right COMM Side but Left Session Side - Monaural Connection.
				EarSide connectedSide = _Session.GetConnectedSide();
				// Make sure Wired Communication ONLY to device sessions take affect so that we don't hurt users asynchronous device communication
				if (connectedSide != EarSide.NO_EARS)
				{
					this._DeviceManager.ClearDevice(connectedSide.GetOppositeSide());  
				}
			}
		}

		/// <summary>
		/// Forece the dongle to leave test mode
		/// </summary>
		public void FittingDongleLeaveTestMode()
		{
			_DeviceManager.FittingDongleLeaveTestMode();
			//Clear the LEDs for the connection side.
			EarSide side = _Session.GetConnectedSide();
			if (side != EarSide.NO_EARS)
			{
				// Check that LEDs are synchronized with App Connections: Double Mono Case.
				// In the case of wired connection, the other sides LEDs should be flagged with Error and this one is Connected
				_DeviceManager.FittingDongleSetLedStatus(side, FittingDongleStatus.ConnectedHicHip);
				// Reset the Opposite Side
				_DeviceManager.FittingDongleSetLedStatus(side.GetOppositeSide(), FittingDongleStatus.NotConnected);
			}
		}

		/// <summary>
		/// When the intrument changes connecitons status, lost connection or reconnect let all subscribers know.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Event arguments</param>
		private void Instrument_ConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e != null)
			{
				ActiveProductState activeProductState = e.IsConnected ? ActiveProductState.Connected : ActiveProductState.Disconnected;
				SetConnectionStatus(e.Side, activeProductState);

				if (!e.IsConnected)
				{
					ToggleInstrumentStatusMonitors(e.Side, false);
					
					HandleLostConnection(e.Side);
				}
			}
		}

		/// <summary>
		/// Work has complete on attempting to send the RecvCommand.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Event arguments</param>

		private void DeviceManager_WirelessReconnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
		{
			if (e != null)
			{
				try
				{
					if ((CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
					{
						EarSide side = EarSide.NO_EARS;

						if (_Session.RightProductActivated && _Session.ActiveProductRight.State != ActiveProductState.Connected
							&& InstrumentRight != null)
						{
							ToggleInstrumentStatusMonitors(EarSide.RIGHT_EAR, false);
							ToggleInstrumentStatusMonitors(EarSide.RIGHT_EAR, true);
							InstrumentRight.StartCommunicationMonitoring();

							side = side.GetCombinedSide(EarSide.RIGHT_EAR);
						}

						if (_Session.LeftProductActivated && _Session.ActiveProductLeft.State != ActiveProductState.Connected
							&& InstrumentLeft != null)
						{
							ToggleInstrumentStatusMonitors(EarSide.LEFT_EAR, false);
							ToggleInstrumentStatusMonitors(EarSide.LEFT_EAR, true);
							InstrumentLeft.StartCommunicationMonitoring();

							side = side.GetCombinedSide(EarSide.LEFT_EAR);
						}

						if (side.ContainsSide(EarSide.RIGHT_EAR))
						{
							ResetWirelessConnectionStatus(EarSide.RIGHT_EAR);
						}

						if (side.ContainsSide(EarSide.LEFT_EAR))
						{
							ResetWirelessConnectionStatus(EarSide.LEFT_EAR);
						}

						// When neither side qualified, the combined side is None.
						this._DeviceManager.FittingDongleSetLedStatus(side, FittingDongleStatus.ConnectedHicHip);

						// When you unplug the right side, you should not be able to re-connect until after you plug in the right side. This is the MONAURAL case
						// Exception: Non Wireless Dongle and HI has been unavailable for a while. The active product state is InstrumentNotFound when we plugin dongle.
						_Session.SetCanConnect();
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex);
				}
			}
		}

		/// <summary>
		/// Only a disconnected product has its wireless status reset and is marked Connected. Its
		/// current program is started in either case.
		/// </summary>
		private void ResetWirelessConnectionStatus(EarSide earSide)
		{
			ActiveProduct activeProduct = _Session.GetActiveProduct(earSide);
			IRatatoskProduct instrument = GetInstrumentObject(earSide);

			if (activeProduct != null && instrument != null)
			{

				// In the disconnect or error reset case all the synchronized data will be synchronized appropriately.
				// The disable / enabled state will still be Reversed.  Here we answer the Hi Mask so the device is not masked.
				if (activeProduct.IsConnected == false)
				{
					instrument.ResetWirelessConnectionStatus();

					SetConnectionStatus(earSide, ActiveProductState.Connected);
				}

				StartProgram(earSide, GetProgramIndex(earSide));
			}
		}

		/// <summary>
		/// Raises the connection lost event.
		/// </summary>
		private void RaiseConnectionLostEvent()
		{
			if (ConnectionLostEvent != null)
			{
				RaiseEvent(ConnectionLostEvent);
			}
		}


		/// <summary>
		/// Processes the lost connection.
		/// Send notification that connection to instrument is lost
		/// </summary>
		/// <param name="earSide">The ear side.</param>
		private void HandleLostConnection(EarSide earSide)
		{
			this.DeviceManager.FittingDongleSetLedStatus(earSide, FittingDongleStatus.RedBlink);

			// Only wired connections should be affected: otherwise, on Monaural wired connections, a left device connection and left device removed then wired HI can not reconnect.
			if (GetInstrumentObject(earSide) != null)
			{
				if (_Session.CommDevicePreference.Value.ID != "FittingDongle:0")
				{
					_WiredConnectionLostSide = _WiredConnectionLostSide.GetCombinedSide(earSide);
				}

				if (ConnectionLostEventOverride != null)
				{
					ConnectionLostEventOverride(earSide);
				}
                else
                    RaiseConnectionLostEvent();
                
			}
		}

		/// <summary>
		/// Instrument_s the battery status.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CyveZo.Fuse.DeviceAccessLayer.BatteryStatusEventArgs"/> instance containing the event data.</param>
		private void Instrument_BatteryStatus(object sender, BatteryStatusEventArgs e)
		{
			if (e != null)
			{
				ActiveProduct activeProduct = _Session.GetActiveProduct(e.Side);
				if (activeProduct != null)
				{
					activeProduct.BatteryLow = e.IsBatteryLow;
				}
			}
		}

		/// <summary>
		/// Instrument_s the signal strength status.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CyveZo.Fuse.DeviceAccessLayer.SignalStrengthEventArgs"/> instance containing the event data.</param>
		private void Instrument_SignalStrengthStatus(object sender, SignalStrengthEventArgs e)
		{
			if (e != null)
			{
				SetSignalStrength(e.Side, e.SignalStrength);
			}
		}

		/// <summary>
		/// Sets the signal strength.
		/// </summary>
		/// <param name="side">The side.</param>
		/// <param name="signalStength">The signal stength.</param>
		private void SetSignalStrength(EarSide side, int signalStength)
		{
			ActiveProduct activeProduct = _Session.GetActiveProduct(side);
			if (activeProduct != null)
			{
				// The instrument reports Ratatosk's normalized strength: 0 weak, 1 medium, 2 strong.
				if (signalStength >= 1 && signalStength <= 2)
				{
					activeProduct.SignalStrength = SignalStrength.StrongSignalStrength;
				}
				else if (signalStength >= 3 && signalStength <= 4)
				{
					activeProduct.SignalStrength = SignalStrength.StrongSignalStrength;
				}
				else
				{
					// Weak (0), or a value below 0 or above 4.
					activeProduct.SignalStrength = SignalStrength.WeakSignalStrength;
				}
			}
		}


		#endregion
	}
}
