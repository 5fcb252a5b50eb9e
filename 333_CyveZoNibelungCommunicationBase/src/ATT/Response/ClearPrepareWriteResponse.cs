/*
 * Carries no data, and its only constructor always sets IsSuccess to true.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class ClearPrepareWriteResponse : SimpleResponse
    {
        public ClearPrepareWriteResponse()
            : base(true)
        {
        }
    }
}
