/*
 * Turns a pair of products into a request for the simulation context. BeginSimulation clears the
 * image cache, builds a ParameterCollection from the products and hands it to a freshly resolved
 * ISimulationContext, while BeginChangeFittingType forwards straight to such a context. Building
 * the parameters compares each supplied product with the session's active products and with the
 * connection validator's wrong-product-id result to decide which sides need simulating. It also
 * attaches simulated device information for each supplied side.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Controls.Extended;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using Prism.Ioc;

namespace CyveZo.Fuse2.Simulation
{
    public class SimulationInvoker : ISimulationInvoker
    {
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIConnectionValidation _ConnectionValidator;

        public SimulationInvoker(IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionValidation connectionValidator) 
        {
            _SessionHandler = sessionHandler;
            _ConnectionValidator = connectionValidator;
        }

        /// <summary>
        /// Both products are cast with as, so a value that is not an IProduct is treated like a
        /// missing side. The context is resolved from the container on each call rather than held
        /// as a field. SimulationModule registers it with Register, which in Prism yields a new
        /// instance per resolve.
        /// </summary>
        public Task BeginSimulation<TProduct>( TProduct leftProduct, TProduct rightProduct)
        {
            CyveZoLogger.Instance.Log($"Begin Simulation requested", XPlatform.Logging.Interfaces.Category.Debug);

            //Clear the FadingImageCache so images are reloaded with the correct product pictures.
            FadingImageCache.Cache?.Clear();
            CyveZoLogger.Instance.Log($"FadingImageCache cleared", XPlatform.Logging.Interfaces.Category.Debug);

            ISimulationContext simulationContext = ContainerLocator.Container.Resolve<ISimulationContext>();
            return simulationContext.InitiateSimulation(GetSimulationParameters(leftProduct as IProduct, rightProduct as IProduct));
        }

        public Task BeginChangeFittingType(bool isRequestedFromMenu)
        {
            ISimulationContext simulationContext = ContainerLocator.Container.Resolve<ISimulationContext>();
            return simulationContext.BeginChangeFittingType(isRequestedFromMenu);
        }

        /// <summary>
        /// Product and device-information entries are added for every non-null product, whether or
        /// not that side is simulated. SimulateSide is added only when some side qualified. The
        /// validator takes the right product before the left. Example: with no active product on
        /// the left and a left product supplied, IsNewProduct is true, so SimulateSide becomes
        /// Left.
        /// </summary>
        private ParameterCollection GetSimulationParameters(IProduct leftProduct, IProduct rightProduct) 
        {
            ParameterCollection parameters = new ParameterCollection();
            CyveZoLogger.Instance.Log($"Creating simulation parameters", XPlatform.Logging.Interfaces.Category.Debug);
            
            EarSide simulateSide = EarSide.None;
            EarSide wrongProductIdSide = _ConnectionValidator.WrongProductId(rightProduct, leftProduct, true);
            EarSide activeProductSide = _SessionHandler.GetActiveProductSide();

            if (leftProduct != null)
            {
                CyveZoLogger.Instance.Log($"Left product for simulation is {leftProduct.ProductID}", XPlatform.Logging.Interfaces.Category.Debug);
                if (IsNewProduct(EarSide.Left, wrongProductIdSide, activeProductSide) || IsSameProductDifferentConfiguration(leftProduct, wrongProductIdSide, activeProductSide, EarSide.Left))
                {
                    simulateSide = EarSide.Left;
                }
                parameters.Add("LeftDeviceInformation", GetSimulatedDeviceInformation(EarSide.Left, leftProduct));
                parameters.Add("LeftProduct", leftProduct);
            }

            if (rightProduct != null) 
            {
                CyveZoLogger.Instance.Log($"Right product for simulation is {rightProduct.ProductID}", XPlatform.Logging.Interfaces.Category.Debug);
                if (IsNewProduct(EarSide.Right, wrongProductIdSide, activeProductSide) || IsSameProductDifferentConfiguration(rightProduct, wrongProductIdSide, activeProductSide, EarSide.Right))
                {
                    simulateSide.Include(EarSide.Right);
                }
                parameters.Add("RightDeviceInformation", GetSimulatedDeviceInformation(EarSide.Right, rightProduct));
                parameters.Add("RightProduct", rightProduct);
            }

            if (simulateSide != EarSide.None) 
            {
                parameters.Add("SimulateSide", simulateSide);
            }

            return parameters;
        }

        /// <summary>
        /// A side counts as new when the session has no active product there, or when the validator
        /// flagged its product id as wrong.
        /// </summary>
        private bool IsNewProduct(EarSide side, EarSide wrongProductIdSide, EarSide activeProductSide) 
        {
            return !activeProductSide.ContainsSide(side) || wrongProductIdSide.ContainsSide(side);
        }

        /// <summary>
        /// The &amp;&amp; order matters: GetActiveProduct(side) is dereferenced only after the side
        /// is known to be active and not flagged. The result is true only for an active, correctly
        /// identified side whose requested configuration differs from the configuration stored on
        /// the active product.
        /// </summary>
        private bool IsSameProductDifferentConfiguration(IProduct product, EarSide wrongProductIdSide, EarSide activeProductSide, EarSide side) 
        {
            return activeProductSide.ContainsSide(side) && !wrongProductIdSide.ContainsSide(side) && product.CurrentDeviceConfig != _SessionHandler.GetActiveProduct(side).ProductStore.CurrentDeviceConfig;
        }

        /// <summary>
        /// Returns null for a null product. The serial number is copied from the session only when
        /// the session's product on that side has the same product id. The ?. makes a side with no
        /// session product skip this, leaving SerialNumber unset.
        /// </summary>
        private Connection.Models.SimulatedDeviceInformation GetSimulatedDeviceInformation(EarSide side, IProduct product)
        {
            Connection.Models.SimulatedDeviceInformation deviceInformation = null;
            if (product != null)
            {
                deviceInformation = new Connection.Models.SimulatedDeviceInformation();
                deviceInformation.DeviceName = new XPlatform.Common.StringVersion(product.ProductID);
                deviceInformation.PrivateLabel = product.CustomerCode;
                deviceInformation.ConnectedSide = side;
                deviceInformation.CurrentConfiguration = product.CurrentDeviceConfig;
                if (product.ProductID == _SessionHandler.GetProduct(side)?.ProductID)
                {
                    deviceInformation.SerialNumber = _SessionHandler.GetSerialNumber(side);
                }
            }
            return deviceInformation;
        }
    }
} // namespace
