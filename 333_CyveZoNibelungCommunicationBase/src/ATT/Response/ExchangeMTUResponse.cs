/*
 * Immutable result of an MTU exchange, holding the MTU value the server reported, as returned by
 * IAttController.ExchangeMtuRequest. The value is stored as given, with no range check.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class ExchangeMTUResponse : AttResponseBase
    {
        #region Properties

        public ushort ServerMTU { get; }

        #endregion

        #region Constructors

        public ExchangeMTUResponse(ushort serverMTU)
        {
            ServerMTU = serverMTU;
        }

        #endregion

        #region Overrides

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"ExchangeMTUResponse: [ServerMTU: {ServerMTU}]";
        }

        #endregion
    }
}
