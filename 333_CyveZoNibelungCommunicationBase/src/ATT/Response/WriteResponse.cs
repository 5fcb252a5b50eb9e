/*
 * Data-free write acknowledgement whose constructor always sets IsSuccess to true.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class WriteResponse : SimpleResponse
    {
        public WriteResponse()
            : base(true)
        {
        }
    }
}
