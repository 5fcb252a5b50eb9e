using System;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Assembly;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi;
using System.Runtime.InteropServices;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.RealEarMeasurement;
using CyveZo.Fuse.Library.RealEarMeasurement.Interfaces;

namespace CyveZo.Fuse.Library.RealEarMeasurement
{
    public class AutoREMInitializer : IAutoREMInitializer
    {
        /// <summary>
        /// Default Uncomfortable Level (UCL) Values for REM
        /// </summary>
        private const int DefaultUCL = 110;

        /// <summary>
        /// Gets or sets REM Device Service
        /// </summary>
        public IRemDeviceService REMDeviceSvc { get; set; }

        /// <summary>
        /// Gets or sets REM Host Noah
        /// </summary>
        public IRemHostNoah REMHostNoah { get; set; }

        /// <summary>
        /// Gets lower level Fuse host object for powering Noah operations
        /// </summary>
        public IRemHost RemHost { get; private set; }

        private readonly IConfigMan _ConfigMan;

        /// <summary>
        /// Gets uncomfortable level used by REM
        /// </summary>
        public int UncomfortableLevel
        {
            get
            {
                // REM works in centibels, so the 110 dB default comes out as 1100 here.
                return DecibelCentibelConversion.DecibelToCentibels(DefaultUCL);
            }
        }

        /// <summary>
        /// Initializes a new instance of the AutoRemInitializer class
        /// </summary>
        /// <param name="host">Noah host used for binaries information and retrieval</param>
        public AutoREMInitializer(IRemHost host, IConfigMan configMan)
        {
            // Both dependencies are checked up front so a missing host or config manager fails at
            // construction rather than later inside Initialize.
            if(host == null)
            {
                throw new ArgumentNullException("host");
            }
            if (configMan == null)
            {
                throw new ArgumentNullException("configMan");
            }
            this.RemHost = host;
            _ConfigMan = configMan;
        }

        /// <summary>
        /// Creates a REM bridge object based on properties set to this initializer
        /// </summary>
        /// <returns>Returns a new instance of RemBridge, or null if the REM services are not initialized</returns>
        public RemBridge CreateRemBridge(EarSide earSide, IRemProgram leftRemProgram, IRemProgram rightRemProgram)
        {
            // Neither ear is never a valid target, so this throws instead of returning null as the
            // missing-services case does.
            if (earSide == EarSide.NO_EARS)
            {
                throw new Exception("Ear side cannot be set to no ears");
            }

            if (leftRemProgram == null && rightRemProgram == null)
            {
                throw new Exception("Left rem program and right rem program cannot both be null");
            }

            RemBridge bridge = null;
            // Returns null when Initialize has not yet succeeded in setting both services.
            if (this.REMDeviceSvc != null && this.REMHostNoah != null)
            {
                bridge = new RemBridge(this.REMDeviceSvc, this.REMHostNoah, earSide, leftRemProgram, rightRemProgram);
                // Binaural support is taken from a single bit of the device's measurement type
                // flags, so it is fixed when the bridge is created.
                bridge.IsBinauralSupported = (this.REMDeviceSvc.GetMeasurementTypes() & 4096) != 0;
            }

            return bridge;
        }

        /// <summary>
        /// Initializes REM hosting environment
        /// </summary>
        /// <param name="remDriver">REM driver to initialize</param>
        /// <param name="probe">Probe configuration</param>
        /// <param name="outputType">Output type</param>
        /// <returns>Returns true if host environment is set correctly, otherwise default is false</returns>
        public bool Initialize(RemDriverType remDriver, EarSide side, ProbeConfiguration probe, OutputPort outputType)
        {
            if (side == EarSide.NO_EARS)
            {
                throw new Exception("Ear side cannot be set to no ears");
            }

            // A missing host returns false, while a bad ear side throws.
            IRemHost remHost = this.RemHost;
            if (remHost == null)
            {
                return false;
            }

            // Calibration and wizard paths come from app preferences and go to the assembler
            // without being checked.
            RemFileConfiguration remFileConfig = new RemFileConfiguration();
            remFileConfig.AuricalLeftEarFile = _ConfigMan.GetAppPreference("AuricalPlusLeftCalFile");
            remFileConfig.AuricalRightEarFile = _ConfigMan.GetAppPreference("AuricalPlusRightCalFile");
            remFileConfig.FreeFitWizardConfigPath = _ConfigMan.GetAppPreference("AuricalFreeFitWizardConfigFile");

            try
            {
                PrileNor.IMCClientCtrl clientCtrl = remHost.GetClientControl<PrileNor.IMCClientCtrl>();
                if (clientCtrl != null)
                {
                    RemServiceAssembler assembler = new RemServiceAssembler(remFileConfig, clientCtrl);
                    assembler.Side = side;

                    this.REMDeviceSvc = assembler.GetRemDeviceService(remDriver);
                    if (this.REMDeviceSvc != null)
                    {
                        // Probe and output settings are applied only for the Audioscan driver and
                        // ignored for every other driver.
                        if (remDriver == RemDriverType.Audioscan)
                        {
                            this.REMDeviceSvc.SetProbeConfiguration(probe);
                            this.REMDeviceSvc.SetOutputType(outputType);
                        }
                    }
                    else
                    {
                        // These plain exceptions, like the one for a missing client, are not
                        // COMException, so they escape the catch below and reach the caller.
                        throw new Exception("REM Device Service cannot be null");
                    }

                    RemHostNoahAssembler remHostAssembler = new RemHostNoahAssembler(remHost);
                    // Runs only after the device service is set. If a COM call fails partway,
                    // REMDeviceSvc may already be assigned while REMHostNoah stays unset, which
                    // leaves CreateRemBridge returning null.
                    this.REMHostNoah = remHostAssembler.GetRemHostNoah(remDriver);
                }
                else
                {
                    throw new Exception("Imc client cannot be null");
                }
            }
            catch (COMException ex)
            {
                // Logging the exception and not displaying UI to user at this point.

                ExceptionHandler.HandleException(ex);
                // COM failures are logged and reported as false with no UI, so callers must check
                // the return value.
                return false;
            }


            return true;
        }
    }
}
