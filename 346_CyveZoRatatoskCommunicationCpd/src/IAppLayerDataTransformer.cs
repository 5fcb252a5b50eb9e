using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// Transforms (encrypts or decrypts) the application data written to and read from attributes.
    /// </summary>
    public interface IAppLayerDataTransformer
    {
        byte[] TransformOutgoingData(AttributeHandle handle, byte[] data);

        byte[] TransformIncomingData(AttributeHandle handle, byte[] data);

        byte[] TransformOutgoingData(byte[] data);

        byte[] TransformIncomingData(byte[] data);
    }
}
