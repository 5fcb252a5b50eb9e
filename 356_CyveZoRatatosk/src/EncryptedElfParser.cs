using System.IO;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A parser for an Elf file encrypted by <see cref="XlfConverter"/> (.xlf).
    /// </summary>
    internal class EncryptedElfParser : ElfParser
    {
        internal EncryptedElfParser(Stream stream, string filepath)
        {
            Filepath = filepath;
            Parse(new XlfConverter().ConvertBack(stream));
        }
    }
}
