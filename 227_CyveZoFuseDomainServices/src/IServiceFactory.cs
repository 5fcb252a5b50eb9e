using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using System;
using System.Linq;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Acts as the Factory which "delivers" a device-level or program-level domain service which offers CRUD operations
    /// for some (or all) device's features level
    /// </summary>
    public interface IServiceFactory : IDisposable
    {
        /// <summary>
        /// Provides the current <see cref="ISession"/> for the Device
        /// </summary>
        /// <returns></returns>
        ISession GetSession();

        /// <summary>
        /// Provides the <see cref="DeviceOptionsService"/>, a service to operate on the device at the 
        /// device level such as battery type.
        /// </summary>
        /// <returns></returns>
        IDeviceOptionsService GetDeviceOptionsService();

        /// <summary>
        /// Provides an <see cref="ILedDemoService"/> which enables or disables LED Demos specific to a Device's side.
        /// </summary>
        /// <param name="side">A value of either EarSide.LEFT_EAR or EarSide.RIGHT_EAR</param>
        /// <returns>A new Instance of LedDemoService</returns>
        ILedDemoService GetLedDemoService(EarSide side);

        /// <summary>
        /// Provides the <see cref="MelodyPlayingService" /> for <see cref="EarSide.LEFT_EAR" /> or
        /// <see cref="EarSide.RIGHT_EAR" />
        /// </summary>
        /// <param name="side">The observed side of the device to play melodies on.</param>
        /// <returns>An <see cref="MelodyPlayingService" /> object.</returns>
        IMelodyPlayingService GetMelodyPlayingService(EarSide side);

        /// <summary>
        /// Provides the <see cref="FeatureRetrievalService"/>, a service to retrieve the persistence state
        /// of a features in-store or in-memory.
        /// </summary>
        /// <returns></returns>
        IFeatureRetrievalService GetFeatureRetrievalService();

        /// <summary>
        /// Provides a feature service to perform program specific operation on device features.
        /// </summary>
        /// <returns></returns>
        IFeatureService GetFeatureService(bool tsgService = false, IFeatureRecordingService recordingService = null);

        /// <summary>
        /// Provides the current "stringifier" service which translates features' values from numbers to strings and vice versa
        /// </summary>
        /// <returns>A new instance of the string service manager for the device</returns>
        IStringServiceManager GetStringService();

        /// <summary>
        /// Provides an <see cref="InstrumentProgramService" /> to operate on instrument programs.
        /// </summary>
        /// <returns>An object implementing file the <see cref="IInstrumentProgramService" /> interface.</returns>
        IInstrumentProgramService GetInstrumentProgramService();

        /// <summary>
        /// Provides the ability to reset features.
        /// </summary>
        /// <returns></returns>
        IFeatureResetService GetFeatureResetService();

        /// <summary>
        /// Provides a manager service for the currently active product (device).
        /// </summary>
        /// <returns></returns>
        IActiveProductService GetActiveProductService();

        /// <summary>
        /// Provides a service to interface with the system's Satisfy transaction
        /// </summary>
        /// <returns></returns>
        ISatisfyService GetSatisfyService();

		/// <summary>
		/// Provides the byte string service. Like the other getters here, this is the way callers
		/// reach per-device services; the factory is IDisposable, so a service it hands out should
		/// not be used once the factory has been disposed. The LED demo and melody getters take an
		/// EarSide and build a service bound to that one side, so a caller working on both ears
		/// needs one instance per side. GetFeatureService returns a feature service; passing
		/// tsgService as true or a recording service changes which service is built, and both
		/// arguments may be left at their defaults. GetStringService documents a new instance on
		/// each call.
		/// </summary>
		IByteString GetByteStringService();
    }

}
