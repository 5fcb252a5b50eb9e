using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.DomainServices.Common;
using CyveZo.Fuse.DomainServices.FeatureServicesImpl;
using CyveZo.Fuse.DomainServices.InstrumentProgramServicesImpl;
using CyveZo.Fuse.DomainServices.UndoRedoImpl;
using CyveZo.Fuse.DomainServices.Repositories;
using CyveZo.Fuse.DomainServices.ActiveProductServicesImpl;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DomainServices.SatisfyServiceImpl;

namespace CyveZo.Fuse.DomainServices.Assembly
{
    /// <summary>
    /// Creates the domain services for one session. Some products are tracked here and disposed
    /// when the factory is disposed; others belong to the caller.
    /// </summary>
    public class ServiceFactoryBasicImpl : IServiceFactory, IDisposable
    {
        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        private readonly IList<IDisposable> _Disposables = new List<IDisposable>(); 

        /// <summary>
        /// ServiceFactoryBasicImpl constructor.
        /// </summary>
        /// <param name="session">The session object that contains all of the transactional data for a fitting</param>
        /// <param name="configMan">The configuration manager binding</param>
        public ServiceFactoryBasicImpl(ISession session, IConfigMan configMan=null)
        {
            this._Validator.VerifyNonNull(session);
            this._Session = session;
            // Uses the shared config manager when none is given.
            this._ConfigMan = configMan ?? ConfigMan.Instance;
        }


        #region IServiceFactory Members
        
        /// <summary>
        /// Gets the session instance used to create services
        /// </summary>
        public ISession GetSession()
        {
            return this._Session;
        }

        /// <summary>
        /// Gets the feature service with the given parameters.
        /// </summary>
        /// <param name="tsgService">If true, will return the TsgFeatureService: otherwise FeatureService</param>
        /// <param name="recordingService">If supplied, the feature service has undo functionality.</param>
        /// <returns>FeatureService instance</returns>
        public IFeatureService GetFeatureService(bool tsgService=false, IFeatureRecordingService recordingService=null)
        {
            var dupFilter = new DuplicateFilter();
            // The TSG variant always gets its own recording service, and recordingService is
            // ignored. The plain variant can take a null recordingService.
            FeatureService featureSvc = tsgService ?
                new TsgFeatureService(this._Session, new FeatureRecordingService(new FeatureLocator(this._Session))) as FeatureService :
                new FeatureService(_Session, recordingService, new FeatureLocator(this._Session, dupFilter));
            // The feature service is disposed with the factory, so callers must not use it after
            // Dispose.
            this._Disposables.Add(featureSvc);
            return featureSvc;
        }

        /// <summary>
        /// Gets the string service manager from the configuration manager
        /// </summary>
        /// <returns>The string service manager</returns>
        public IStringServiceManager GetStringService()
        {
            return this._ConfigMan.StrServiceManager;
        }

        /// <summary>
        /// Gets the service instance used to retrieve information about the instrument programs
        /// </summary>
        /// <returns>The newly created or existing instance of the IInstrumentProgramService object</returns>
        public IInstrumentProgramService GetInstrumentProgramService()
        {
            return new InstrumentProgramService(this._Session);
        }

        /// <summary>
        /// Gets the service instance used to record changes to the session.
        /// </summary>
        /// <typeparam name="T">The type of the action being recorded</typeparam>
        /// <returns>The newly created or exisitng instance of the IFeatureRecordingService object.</returns>
        public IFeatureRecordingService GetUndoRecordingService<T>() where T : class
        {
            // T is not used; every call returns a new recording service.
            return new FeatureRecordingService(new FeatureLocator(this._Session));
        }

        /// <summary>
        /// Gets the service instance used to reset features of a session to default or factory default values.
        /// </summary>
        /// <returns>The newly created or existing instance of the IResetService object</returns>
        public IFeatureResetService GetFeatureResetService()
        {
            // Not tracked; the caller owns the returned service.
            return new FeatureResetService(new FeatureLocator(this._Session));
        }

        /// <summary>
        /// Gets a service instance for retrieving feature information
        /// </summary>
        /// <returns>The retrieval service instance</returns>
        public IFeatureRetrievalService GetFeatureRetrievalService()
        {
            var frs = new FeatureRetrievalService(new FeatureLocator(this._Session), this._Session);
            this._Disposables.Add(frs);
            return frs;
        }

        /// <summary>
        /// Gets a service instance for playing a melody
        /// </summary>
        /// <param name="side">The EarSide for which to provide the melody service</param>
        /// <returns>The melody service instance</returns>
        public IMelodyPlayingService GetMelodyPlayingService(EarSide side)
        {
            var aprep = new ActiveProductRepository(this._Session);
            var cprep = new CurrentProgramRepository(this._Session);
            // Both repositories are disposed with the factory, not with the melody service.
            this._Disposables.Add(aprep);
            this._Disposables.Add(cprep);
            return new MelodyPlayingService(aprep, cprep, new FeatureLocator(this._Session), side);
        }

        /// <summary>
        /// Gets a service instance for demoing a LED
        /// </summary>
        /// <param name="side">The EarSide for which to provide the demo service</param>
        /// <returns>The LED demo service instance</returns>
        public ILedDemoService GetLedDemoService(EarSide side)
        {
            var aprep = new ActiveProductRepository(this._Session);
            var cprep = new CurrentProgramRepository(this._Session);
            this._Disposables.Add(aprep);
            this._Disposables.Add(cprep);
            return new LedDemoService(aprep, cprep, side);
        }

        /// <summary>
        /// Gets a service instance that represents the options available on hearing instrument(s)
        /// </summary>
        /// <returns>The device options service instance</returns>
        public IDeviceOptionsService GetDeviceOptionsService()
        {
            // The repository made here is not tracked by the factory.
            return new DeviceOptionsService(new ActiveProductRepository(this._Session));
        }

        /// <summary>
        /// Gets a service instance that represents the program level setting service
        /// </summary>
        /// <returns>The program level setting feature service instance</returns>
        public IProgramLevelFeatureService GetProgramLevelService()
        {
            return new ProgramLevelFeatureService(this._Session);
        }

        /// <summary>
        /// Gets a service instance that represents the product feature service
        /// </summary>
        /// <returns>The product feature service instance</returns>
        public IProductFeatureService GetProductService()
        {
            return new ProductFeatureService(this._Session);
        }

        /// <summary>
        /// Gets the E2E service
        /// </summary>
        public IE2EService GetE2EService()
        {
            return new E2EService(_Session);
        }

        /// <summary>
        /// Gets the satisfy service. 
        /// </summary>
        public ISatisfyService GetSatisfyService()
        {
            return new SatisfyService(_Session);
        }

        /// <summary>
        /// Gets the active product service.
        /// </summary>
        public IActiveProductService GetActiveProductService()
        {
            return new ActiveProductService(new ActiveProductRepository(_Session));
        }

        /// <summary>
        /// Gets the bytestring service
        /// </summary>
        public IByteString GetByteStringService()
        {
            return new ByteString();
        }

        public void Dispose()
        {
            // Null entries are skipped. The list is not cleared, so a second Dispose disposes each
            // item again.
            foreach (var disp in this._Disposables.Where(disp => disp != null))
            {
                disp.Dispose();
            }
        }

        #endregion
    }
}
