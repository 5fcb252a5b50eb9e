/*
 * Wraps an injected IImcWrapper so that each request to the IMC server becomes one awaitable call.
 * Each public method builds an IMCServerCommand with its own CommandID and puts its argument
 * either in Info as an integer or in Data as an object. All of them then go through SendCommand,
 * which awaits the wrapper and logs any exception. The caller gets back the answered command, or
 * its own command with Result preset to 8. Deriving from MarshalByRefObject lets other application
 * domains call an instance through a proxy rather than a copy.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    using Privevex.IMC2.DataDefinitions;
    using CyveZo.Fuse2.Noah4Host;
    using CyveZo.Fuse2.Hosts.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.XPlatform.Logging.Interfaces;
    using SharedLib.Models;
    using CyveZo.Fuse.UI.Support;
    using MeasurementConditions = Privevex.IMC2.DataDefinitions.MeasurementConditions;


    public class ImcApi : MarshalByRefObject
    {
        /// <summary>
        /// Used on every command; the constructor rejects a null wrapper.
        /// </summary>
        private IImcWrapper _ImcWrapper;
        /// <summary>
        /// May be null; SendCommand only logs when a logger was given.
        /// </summary>
        private ILogger _Logger;
        public ImcApi(IImcWrapper imcWrapper, ILogger logger)
        {
            if (imcWrapper.IsNull())
            {
                throw new ArgumentNullException("imcServer parameter cannot be null");
            }

            _ImcWrapper = imcWrapper;
            _Logger = logger;
        }

        /// <summary>
        /// The enum value is cast to int and sent in Info, so the server sees the enum's numeric
        /// value.
        /// </summary>
        public Task<IMCServerCommand> SetProtocolNumber(IMC2CmdParamProtocolNo protocolNumber)
        {
            var command = new IMCServerCommand()
            {
                CommandID = 1,
                Info = (int)protocolNumber
            };

            return SendCommand(command);
        }

        /// <summary>
        /// The ShowModuleEX object travels in Data as is, with Info left at its default.
        /// </summary>
        public Task<IMCServerCommand> ShowModule(ShowModuleEX showModuleEx)
        {
            var command = new IMCServerCommand()
            {
                CommandID = 2,
                Data = showModuleEx
            };

            return SendCommand(command);
        }
        /// <summary>
        /// Commands that carry no argument set only CommandID and leave Info and Data at their
        /// defaults.
        /// </summary>
        public Task<IMCServerCommand> GetSignals()
        {
            var command = new IMCServerCommand
            {
                CommandID = 17
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> GetCouplerCodes()
        {
            var command = new IMCServerCommand
            {
                CommandID = 20
            };

            return SendCommand(command);
        }

        public Task<IMCServerCommand> GetMeasurementTypes()
        {
            var command = new IMCServerCommand
            {
                CommandID = 21
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> GetUnAverageData()
        {
            var command = new IMCServerCommand
            {
                CommandID = 22
            };

            return SendCommand(command);
        }

        /// <summary>
        /// The TargetConditions object goes in Data.
        /// </summary>
        public Task<IMCServerCommand> GetTargetCuve(TargetConditions targetConditions)
        {
            var command = new IMCServerCommand
            {
                CommandID = 23,
                Data = targetConditions
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> SetMaxSoundLevel(SoundLevel soundLevel)
        {
            var command = new IMCServerCommand
            {
                CommandID = 32,
                Data = soundLevel
            };

            return SendCommand(command);
        }
        /// <summary>
        /// Takes the IMC2 MeasurementConditions type, through the alias at the top of the file.
        /// </summary>
        public Task<IMCServerCommand> SetMeasurementConditions(MeasurementConditions measurementConditions)
        {
            var command = new IMCServerCommand
            {
                CommandID = 33,
                Data = measurementConditions
            };

            return SendCommand(command);
        }

        /// <summary>
        /// The comment text goes in Data as a plain string.
        /// </summary>
        public Task<IMCServerCommand> SetComment(string text)
        {
            var command = new IMCServerCommand
            {
                CommandID = 60,
                Data = text
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> SetMeasurementMode(TMeasurementCalibrationMode measurementMode)
        {
            var command = new IMCServerCommand
            {
                CommandID = 61,
                Info = (int)measurementMode
            };

            return SendCommand(command);
        }
        /// <summary>
        /// Info holds the inverse of the flag: true sends 0 and false sends 1.
        /// </summary>
        public Task<IMCServerCommand> SetPerformInSituCalibration(bool doPerformInSituCalibration)
        {
            var command = new IMCServerCommand
            {
                CommandID = 62,
                Info = (!doPerformInSituCalibration ? 1 : 0)
            };

            return SendCommand(command);
        }
        /// <summary>
        /// Same encoding as SetPerformInSituCalibration: true sends Info 0 and false sends Info 1.
        /// </summary>
        public Task<IMCServerCommand> SetSuppressInSituCalibration(bool doSuppressInSituCalibration)
        {
            var command = new IMCServerCommand
            {
                CommandID = 63,
                Info = (!doSuppressInSituCalibration ? 1 : 0)
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> PrepareSystem(PrepareSystem ps)
        {
            var command = new IMCServerCommand
            {
                CommandID = 64,
                Data = ps
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> SetTargetCurve(TargetCurve targetCurve)
        {
            var command = new IMCServerCommand
            {
                CommandID = 38,
                Data = targetCurve
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> ClearCurve(ClearCurves clearCurves)
        {
            var command = new IMCServerCommand
            {
                CommandID = 39,
                Data = clearCurves
            };

            return SendCommand(command);
        }
        /// <summary>
        /// The TSide value is cast to int in Info; ImcUtility.ToTSide maps an EarSide to it.
        /// </summary>
        public Task<IMCServerCommand> ShowSide(TSide side)
        {
            var command = new IMCServerCommand
            {
                CommandID = 40,
                Info = (int)side
            };

            return SendCommand(command);
        }
        public Task<IMCServerCommand> PerformProbeTubeCalibration(ProbeCalibration probeTubeCalibration)
        {
            var command = new IMCServerCommand()
            {
                CommandID = 48,
                Data = probeTubeCalibration
            };

            return SendCommand(command);
        }
        /// <summary>
        /// curveIndex is passed through unchanged in Info, with no range check here.
        /// </summary>
        public Task<IMCServerCommand> StartMeasurement(int curveIndex)
        {
            var command = new IMCServerCommand()
            {
                CommandID = 49,
                Info = curveIndex
            };

            return SendCommand(command);
        }

        /// <summary>
        /// The stop type's numeric enum value goes in Info.
        /// </summary>
        public Task<IMCServerCommand> StopMeasurement(Common.StopMeasurementType stopType)
        {
            var command = new IMCServerCommand()
            {
                CommandID = 50,
                Info = (int)stopType
            };

            return SendCommand(command);
        }

        public Task<IMCServerCommand> StoreData()
        {
            var command = new IMCServerCommand()
            {
                CommandID = 51
            };

            return SendCommand(command);
        }
        /// <summary>
        /// Caller's command is mutated, so after any call its Result is at least 8 until the server
        /// answer replaces the whole object.
        /// </summary>
        private async Task<IMCServerCommand> SendCommand(IMCServerCommand command)
        {
            // Preset so that a thrown exception still returns the command with Result 8 rather
            // than whatever the caller left there.
            command.Result = 8;

            try
            {
                // If the wrapper is null or hands back no task, the ?? substitutes a copy of the
                // command with Result 8, so the await never meets a null task.
                command = await (_ImcWrapper?.IMCCommand(command) ?? Task.FromResult(new IMCServerCommand()
                {
                    CommandID = command.CommandID,
                    Info = command.Info,
                    Data = command.Data,
                    Result = 8,
                    DataJson = command.DataJson,
                    UniqueID = command.UniqueID
                }));
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, and the method returns the command as
                // it stood before the call.
                _Logger?.LogException(ex);
            }

            return command;
        }
    }
}
