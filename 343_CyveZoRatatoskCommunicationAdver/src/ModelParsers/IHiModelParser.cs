using CyveZo.Ratatosk.Communication.Advertisement.Readers;

namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers
{
    /// <summary>
    /// Parses the model data of a hearing instrument into its fitting data.
    /// </summary>
    internal interface IHiModelParser
    {
        void Parse(byte[] rawData, ref FittingData outData);
    }
}
