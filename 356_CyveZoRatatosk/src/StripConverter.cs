/*
 * Writes a firmware as stripped XML that StripParser reads back. The Firmware root holds
 * attributes for the name, processor type, entry point, ELF version and source path, followed by
 * the serialized variables, functions, and code and data blocks.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    internal class StripConverter : FirmwareConverter
    {
        internal StripConverter()
        {
            this.SupportedConversion = FirmwareConversion.Stripped;
        }

        internal override string Convert(Firmware fw, string outPath = null)
        {
            // EntryPoint is written as 0x plus at least five lowercase hex digits, and a missing
            // ElfVersion is written as 0.0.
            XElement xml = new XElement("Firmware",
                new XAttribute("Name", fw.Name),
                new XAttribute("ProcessorType", fw.ProcessorType.ToString()),
                new XAttribute("EntryPoint", "0x" + fw.EntryPoint.ToString("x5")),
                new XAttribute("ElfVersion", (fw.ElfVersion ?? new Version()).ToString()),
                new XAttribute("OriginalPath", fw.Path),
                VariableSymbol.Serialize(fw.Variables),
                FunctionSymbol.Serialize(fw.Functions),
                MemoryBlock.Serialize(fw.GetCodeAndData()));

            // Without outPath, the file goes next to the source with a .strp extension. The full
            // path of the written file is returned.
            string outputFile = GetOutputFilePath(fw.Path, outPath, ".strp");
            xml.Save(outputFile);

            return Path.GetFullPath(outputFile);
        }

    }
}
