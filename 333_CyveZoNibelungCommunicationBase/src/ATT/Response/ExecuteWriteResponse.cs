/*
 * Data-free response whose only constructor always sets IsSuccess to true.
 */
namespace CyveZo.Nibelung.Communication.Base.ATT.Response
{
    public class ExecuteWriteResponse : SimpleResponse
    {
        public ExecuteWriteResponse()
            : base(true)
        {
        }
    }
}
