// Stand-in for ZipStorer, the single-file zip library that the inventory tool
// (054_WindowsFormsApplication1, Form1.Helpers.cs: CompressFile, DecompressFile) calls and that is not
// served as a package. It keeps only the calls the tool makes and does the work with
// System.IO.Compression.ZipArchive.
using System.Collections.Generic;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        public enum Compression
        {
            Deflate
        }

        public class ZipFileEntry
        {
            public string FilenameInZip;
        }

        ZipArchive archive;

        public static ZipStorer Create(string filename, string comment)
        {
            return new ZipStorer { archive = new ZipArchive(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create) };
        }

        public static ZipStorer Open(string filename, FileAccess access)
        {
            return new ZipStorer { archive = new ZipArchive(new FileStream(filename, FileMode.Open, access), ZipArchiveMode.Read) };
        }

        public void AddFile(Compression method, string pathname, string filenameInZip, string comment)
        {
            ZipArchiveEntry entry = archive.CreateEntry(filenameInZip, CompressionLevel.Optimal);
            using (Stream target = entry.Open())
            using (Stream source = File.OpenRead(pathname))
            {
                source.CopyTo(target);
            }
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> entries = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                entries.Add(new ZipFileEntry { FilenameInZip = entry.FullName });
            }
            return entries;
        }

        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            using (Stream source = archive.GetEntry(entry.FilenameInZip).Open())
            using (Stream target = File.Create(filename))
            {
                source.CopyTo(target);
            }
            return true;
        }

        public void Close()
        {
            archive.Dispose();
        }
    }
}
