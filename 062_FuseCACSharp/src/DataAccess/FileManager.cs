/*
 * Decrypts and reads market package files, and copies a market's files and directories to where
 * they belong, logging each step through the shared Logger. A market file is read whole,
 * DES-decrypted with the class key and parsed as XML. Its Version element becomes a
 * "Major.Minor.DataVersion" string, and IsMktVersionAllowed compares two such strings. PerformCopy
 * walks the Files and Directories lists of the Market given at construction and counts each item
 * whose copy fails instead of stopping. Static helpers register copied COM servers through
 * separate processes and clear attributes before deleting a directory tree, and Logger.Instance
 * must already be set up because nearly every method writes to it.
 */
using Business = FuseCACSharp.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Xml.Linq;

namespace FuseCACSharp.DataAccess
{
    internal class FileManager
    {
        /// <summary>
        /// Market whose Files and Directories lists PerformCopy walks; it is set once, in the
        /// constructor.
        /// </summary>
        private Market _market;
        /// <summary>
        /// DecryptFileToByteArray passes this key for every market file, and its ASCII bytes become
        /// both the DES key and the IV. DES takes an 8-byte key, so the key must be exactly eight
        /// ASCII characters or assigning DES.Key throws.
        /// </summary>
        private const string DESKey = "CHANGEME";
        /// <summary>
        /// Name of the XML element whose three attributes, named by the constants below,
        /// GetMarketVersion joins into a version string.
        /// </summary>
        private const string XML_VERSION_TAG = "Version";
        private const string XML_MAJOR = "Major";
        private const string XML_MINOR = "Minor";
        private const string XML_DATA_VERSION = "DataVersion";

        internal FileManager(Market market)
        {
            this._market = market;
        }

        /// <summary>
        /// Reads the whole file into an array sized from the file's length when it is opened.
        /// </summary>
        private static byte[] ReadFileToByteArray(string inputFilename)
        {
            using (FileStream fsInput = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
            {
                var data = new byte[fsInput.Length];
                var bytesToRead = (int)fsInput.Length;
                var bytesRead = 0;

                // A loop is needed because one Read call can return fewer bytes than asked. If the
                // stream ends early (n == 0), the rest of the array stays zero-filled and is still
                // returned at full length.
                while (bytesToRead > 0)
                {
                    // Read may return anything from 0 to numBytesToRead.
                    int n = fsInput.Read(data, bytesRead, bytesToRead);
                    if (n == 0)
                        break;
                    bytesRead += n;
                    bytesToRead -= n;
                }
                return data;
            }
        }

        /// <summary>
        /// Copies input to output in 4096-byte chunks, starting at each stream's current position,
        /// until Read returns 0. Neither stream is flushed, rewound or closed here.
        /// </summary>
        private static void CopyStream(Stream input, Stream output)
        {
            var buffer = new byte[4096];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Decrypts a whole buffer in memory. Null or empty input returns null; otherwise the
        /// result is the plaintext with its PKCS7 padding removed. A wrong key, or data whose
        /// length is not a multiple of 8 bytes, makes the crypto stream throw, and the exception
        /// passes to the caller.
        /// </summary>
        private static byte[] DESDecryptByteArray(byte[] data, string key)
        {
            if (data == null || data.Length == 0)
                return null;


            using (MemoryStream originalStream = new MemoryStream(data))
            {
                using (DESCryptoServiceProvider DES = new DESCryptoServiceProvider())
                {

                    // Padding, mode and key must match how the market files were encrypted; a
                    // mismatch shows up as an exception when the last block is read.
                    DES.Padding = PaddingMode.PKCS7;
                    DES.Mode = CipherMode.ECB;

                    DES.Key = ASCIIEncoding.ASCII.GetBytes(key);
                    DES.IV = ASCIIEncoding.ASCII.GetBytes(key);

                    ICryptoTransform desencrypt = DES.CreateDecryptor(DES.Key, DES.IV);

                    using (CryptoStream cryptostreamDecr = new CryptoStream(originalStream, desencrypt, CryptoStreamMode.Read))
                    {
                        using (MemoryStream decryptedStream = new MemoryStream())
                        {
                            // CopyTo reads the crypto stream to its end, and the final block is
                            // unpadded at that point. ToArray below still returns the bytes after
                            // the MemoryStream is closed.
                            cryptostreamDecr.CopyTo(decryptedStream);
                            cryptostreamDecr.Close();
                            decryptedStream.Close();

                            byte[] decrypteddata = decryptedStream.ToArray(); ;
                            return decrypteddata;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException when the path does not exist. An empty file decrypts to null.
        /// </summary>
        private static byte[] DecryptFileToByteArray(string InputFilename)
        {

            if (!File.Exists(InputFilename))
                throw new ArgumentException("File not found: " + InputFilename);

            var data = ReadFileToByteArray(InputFilename);
            return DESDecryptByteArray(data, DESKey);
        }

        /// <summary>
        /// Builds "Major.Minor.DataVersion" from the attributes of the Version child; for example,
        /// &lt;Version Major="3" Minor="2" DataVersion="7"/&gt; gives "3.2.7". A missing element or
        /// any missing attribute gives an empty string. Any exception, including one from a null
        /// element, is logged and also gives an empty string.
        /// </summary>
        internal string GetMarketVersion (XElement marketFile)
        {
            string marketVersion = string.Empty;
            try
            {
                Logger.Instance().Write("GetMarketVersion...");

                XElement Version = marketFile.Element(XML_VERSION_TAG);
                if (Version == null)
                {
                    Logger.Instance().Write("Version Element is null...");
                    return marketVersion;
                }
                var MajorAttr = Version.Attribute(XML_MAJOR);
                var MinorAttr = Version.Attribute(XML_MINOR);
                var DataVersionAttr = Version.Attribute(XML_DATA_VERSION);

                if (MajorAttr != null && MinorAttr != null && DataVersionAttr != null)
                {
                    marketVersion = MajorAttr.Value + "." + MinorAttr.Value + "." + DataVersionAttr.Value;
                }

            }
            catch (Exception ex)
            {
                Logger.Instance().Write(ex.Message);
            }

            return marketVersion;
        }
        /// <summary>
        /// Decrypts the file, parses the bytes as XML and hands the result to the XElement
        /// overload. A missing file returns an empty string without logging. Decryption and parse
        /// errors are logged and also return empty; this includes an empty file, whose null bytes
        /// make the MemoryStream constructor throw.
        /// </summary>
        internal string GetMarketVersion(string marketFile)
        {
            string marketVersion = string.Empty;

            if (File.Exists(marketFile))
            {
                try
                {
                    Logger.Instance().Write("Loading marketFile...");

                    XElement mktFile = XElement.Load(new MemoryStream(DecryptFileToByteArray(marketFile)));
                    marketVersion = GetMarketVersion(mktFile);
                }
                catch (Exception ex)
                {
                    Logger.Instance().Write(ex.Message);
                }
            }

            return marketVersion;
        }
        /// <summary>
        /// Returns -1 when either path is null or empty; otherwise it returns the number of failed
        /// items. Every file and directory is tried whatever happened to earlier ones. Each copy's
        /// source and target come from the TargetFile's Name, DestPath and Dest.
        /// </summary>
        internal int PerformCopy(string targetMarketFilePath, string sourceMarketFilePath)
        {
            int errors = 0;

            Logger.Instance().Write("Copying files...");

            if (string.IsNullOrEmpty(targetMarketFilePath) || string.IsNullOrEmpty(sourceMarketFilePath))
                return -1;
            // Files are copied first, then directories, so a directory copy can overwrite a file
            // copied just before to the same place.
            foreach (Business.TargetFile file in _market.Files)
            { 
                if (!CopyFile(file))
                    errors++;
            }

            Logger.Instance().Write("Recursively copying directories...");
            foreach (Business.TargetFile dir in _market.Directories)
            {
                if(!CopyDirectory(dir))
                    errors++;
            }

            Logger.Instance().Write("Copying complete, but with " + errors + " failures.");
            return errors;
        }
        /// <summary>
        /// Returns true when the target version is less than or equal to the source, comparing
        /// major, then minor, then patch. Example: source "2.1.0" with target "2.0.5" has equal
        /// majors and target minor 0 &lt; 1, so true; target "2.1.1" fails the patch test, so
        /// false. Both strings must be non-null, and anything other than exactly three
        /// dot-separated parts is logged and gives false.
        /// </summary>
        private bool IsMktVersionAllowed(string sourceMarketVersion, string targetMarketVersion)
        {
            bool iRet = false;
            string[] SourceVer, TargetVer;

            SourceVer = sourceMarketVersion.Split('.');
            TargetVer = targetMarketVersion.Split('.');

            if (SourceVer.Length != 3 || TargetVer.Length != 3)
            {
                Logger.Instance().Write("Invalid or corrupt market file versions");
            }
            else
            {
                int TMajor, TMinor, TPatch, SMajor, SMinor, SPatch;

                // A part that is not a number counts as 0, so "1.x.3" compares like "1.0.3".
                if (!int.TryParse(TargetVer[0], out TMajor))
                {
                    TMajor = 0;
                }
                if (!int.TryParse(TargetVer[1], out TMinor))
                {
                    TMinor = 0;
                }
                if (!int.TryParse(TargetVer[2], out TPatch))
                {
                    TPatch = 0;
                }
                if (!int.TryParse(SourceVer[0], out SMajor))
                {
                    SMajor = 0;
                }
                if (!int.TryParse(SourceVer[1], out SMinor))
                {
                    SMinor = 0;
                }
                if (!int.TryParse(SourceVer[2], out SPatch))
                {
                    SPatch = 0;
                }

                if (TMajor < SMajor)
                {
                    iRet = true;
                }
                else if (TMajor == SMajor && TMinor < SMinor)
                {
                    iRet = true;
                }
                else if (TMajor == SMajor && TMinor == SMinor && TPatch <= SPatch)
                {
                    iRet = true;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Runs regsvr32 silently on the copied file at DestPath\Dest and waits for it to exit; the
        /// path is quoted so spaces in it survive. Only a failure to start the process reaches the
        /// catch. The exit code is not read, so the success line means only that the process ended.
        /// </summary>
        internal static void RegisterDll(Business.TargetFile file)
        {
            try
            {
                string param = "/s \"" + Path.Combine(file.DestPath, file.Dest) + "\"";
                Process process = new Process();
                process.StartInfo.FileName = "regsvr32.exe";
                process.StartInfo.Arguments = param;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;

                process.Start();
                process.WaitForExit();
                process.Close();
                Logger.Instance().Write(Path.Combine(file.DestPath, file.Dest) + "regsvr32 registration succesfull");
            }
            catch (Exception ex)
            {
                Logger.Instance().Write(ex.Message);
                Logger.Instance().Write(Path.Combine(file.DestPath, file.Dest) + "regsvr32 registration failed");
            }
        }

        /// <summary>
        /// Starts the copied executable itself with /REGSERVER and waits for it to exit. As in
        /// RegisterDll, only launch failures are logged as failed.
        /// </summary>
        internal static void RegisterExe(Business.TargetFile file)
        {

            try
            {
                Process process = new Process();

                process.StartInfo.FileName = Path.Combine(file.DestPath, file.Dest);
                process.StartInfo.Arguments = " /REGSERVER";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = true;

                process.Start();
                process.WaitForExit();
                process.Close();

                Logger.Instance().Write(Path.Combine(file.DestPath, file.Dest) + "regserver registration succesfull");

            }
            catch (Exception ex)
            {
                Logger.Instance().Write(ex.Message);

                Logger.Instance().Write(Path.Combine(file.DestPath, file.Dest) + "regserver registration failed");
            }

        }

        /// <summary>
        /// Attributes across the whole tree are cleared first because a recursive Delete fails on
        /// read-only files. A path that does not exist is left alone.
        /// </summary>
        internal static void DeleteDirectory(string path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
            {
                setAttributesNormal(dir);

                dir.Delete(true);
            }
        }

        /// <summary>
        /// Works depth-first: sets Normal on the directory and its files, then recurses into each
        /// subdirectory.
        /// </summary>
        internal static void setAttributesNormal(DirectoryInfo dir)
        {
            dir.Attributes = FileAttributes.Normal;
            foreach (FileInfo file in dir.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                setAttributesNormal(subDir);
            }
        }

        /// <summary>
        /// Copies file.Name to DestPath\Dest, creating the destination folder if needed and
        /// overwriting any existing file. Returns false when the source is missing or any step
        /// throws; errors are logged, not propagated.
        /// </summary>
        internal static bool CopyFile(Business.TargetFile file)
        {
            try
            {
                if(!File.Exists(file.Name))
                {
                    Logger.Instance().Write("\t" + file.Name + " (does not exist).");
                    return false;
                }

                FileInfo info = new FileInfo(Path.Combine(file.DestPath, file.Dest));

                if (!Directory.Exists(info.DirectoryName))
                    Directory.CreateDirectory(info.DirectoryName);
                // File.Copy with overwrite throws on a read-only target, so the flag is cleared
                // first.
                if ((info.Exists) && (info.IsReadOnly))
                    info.IsReadOnly = false;
                System.IO.File.Copy(file.Name, info.FullName, true);
                Logger.Instance().Write("\tSuccessfully copied " + info.FullName);
            }
            catch
            {
                Logger.Instance().Write("Problem copying " + file.Name + ".  Skipping.");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Copies directory.Name recursively into DestPath\Dest. Returns false for a missing source
        /// or for any exception RecursiveCopy lets out.
        /// </summary>
        private static bool CopyDirectory(Business.TargetFile directory)
        {
            try
            {
                if (!Directory.Exists(directory.Name))
                {
                    Logger.Instance().Write("\t" + directory.Name + " (does not exist).");
                    return false;
                }

                FileManager.RecursiveCopy(directory.Name, Path.Combine(directory.DestPath, directory.Dest));
                Logger.Instance().Write("\tSuccessfully recursively copied " + directory.Name + " ==> " + Path.Combine(directory.DestPath, directory.Dest));
            }
            catch
            {
                Logger.Instance().Write("Problem copying " + directory.Name + ".  Skipping.");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Creates the destination, copies the files at this level with overwrite, then recurses
        /// into each subdirectory under the same name. On failure each level logs and rethrows, so
        /// an error three folders deep writes three "Problem copying" lines here plus one from
        /// CopyDirectory. Files already copied stay in place.
        /// </summary>
        private static void RecursiveCopy(string source, string destination)
        {
            try
            {
                if (!Directory.Exists(destination))
                {
                    Directory.CreateDirectory(destination);
                }

                // To copy all the files in one directory to another directory.
                // Get the files in the source directory and copy to the destination directory.

                string[] files = Directory.GetFiles(source);
                foreach (string file in files)
                {
                    string name = Path.Combine(destination, Path.GetFileName(file));
                    System.IO.File.Copy(file, name, true);
                    Logger.Instance().Write("\t\tSuccessfully copied " + file + " ==> " + name);
                }

                // Copy each subdirectory using recursion. 
                string[] directories = Directory.GetDirectories(source);
                foreach (string directory in directories)
                {
                    string name = Path.Combine(destination, Path.GetFileName(directory));
                    RecursiveCopy(directory, name);
                }
            }
            catch
            {
                Logger.Instance().Write("Problem copying " + source + " to " + destination + ".  Skipping.");
                throw;
            }
        }
    }
}
