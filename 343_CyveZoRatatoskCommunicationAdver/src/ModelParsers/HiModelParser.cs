/*
 * Base for parsers that decode a raw hearing-instrument model byte block into a FittingData
 * object; the subclasses share one named NLog logger.
 */
namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers
{
    using NLog;
    using CyveZo.Ratatosk.Communication.Advertisement.Readers;

    internal abstract class HiModelParser : IHiModelParser
    {
        protected static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        public abstract void Parse(byte[] rawData, ref FittingData outData);
    }
}
