/*
 * Picks and builds the parser for one firmware file from its extension. The file is opened as a
 * stream through ResourceManager and handed to the matching parser constructor. The stream is
 * disposed as soon as that constructor returns, so each parser must read everything it needs while
 * it is being built. The abstract members are the parsed results that every parser exposes after
 * construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using CyveZo.Ratatosk.ResourceManaging;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk
{
    internal abstract class FirmwareParser
    {
        public string[] Extensions { get; protected set; }

        public abstract Version ElfVersion { get; }
        public abstract ReadOnlyCollection<VariableSymbol> Variables { get; }
        public abstract ReadOnlyCollection<FunctionSymbol> Functions { get; }
        public abstract System.Collections.Generic.List<CodeSegment> CodeSegments { get; }
        public abstract int EntryPoint { get; }
        public abstract string MachineName { get; }

        internal static FirmwareParser CreateParser(string path, bool isLocalVariablesEnabled)
        {
            var extension = Path.GetExtension(path);
            try
            {
                using (var stream = ResourceManager.GetResourceStream(path))
                {
                    // The match is exact and case-sensitive, so "firmware.ELF" falls to the
                    // default branch. The .elf, .x and .axf extensions share one parser, and only
                    // the ELF and encrypted ELF parsers also receive the path.
                    switch (extension)
                    {
                        case ".clf":
                            return new ClfParser(stream);
                        case ".elf":
                        case ".x":
                        case ".axf":
                            return new ElfParser(stream, path, isLocalVariablesEnabled);
                        case ".strp":
                            return new StripParser(stream);
                        case ".xlf":
                            return new EncryptedElfParser(stream, path);
                        default:
                            throw new ArgumentException("Unsupported extension '" + extension + "'");
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException(
                    string.Format(CultureInfo.CurrentCulture, Resources.ElfFileNotFound, path), ex);
            }
        }
    }
}
