/*
 * ATT layer that teaches the base layer two extra ATT error codes when it is built. Each code gets
 * display text in AttErrorCodeMapper and a handler that throws a dedicated exception.
 */
using NLog;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    internal class JalvivikAttLayer : AttLayer, IJalvivikAttLayer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public JalvivikAttLayer(IHciEvents hciEvents, IL2CapLayer l2CapLayer, IConnectionList connectionList, CyveZo.Nibelung.NibelungOptions options, IGattServer gattServer, IWaitForL2CapResponseFactory l2CapResponseFactory, IDataLoadBalancer loadBalancer)
            : base(hciEvents, l2CapLayer, connectionList, options, gattServer, l2CapResponseFactory, loadBalancer)
        {
            Logger.Debug("Instantiating {0}() begin", GetType().Name);

            AttErrorCodeMapper.AddErrorCode(AttErrorCode.NeedAuthentication, "Need Authentication");
            // The handler throws instead of returning, so the error reaches callers as an
            // AttGnNeedAuthenticationException built from the three values the base passes in.
            AddAttErrorException(AttErrorCode.NeedAuthentication, (o, a, c) => { throw new AttGnNeedAuthenticationException(o, a, c); });

            AttErrorCodeMapper.AddErrorCode(AttErrorCode.ResourceBusy, "Resource is busy");
            // Busy replies likewise surface as AttGnResourceBusyException.
            AddAttErrorException(AttErrorCode.ResourceBusy, (o, a, c) => { throw new AttGnResourceBusyException(o, a, c); });
        }
    }
}
