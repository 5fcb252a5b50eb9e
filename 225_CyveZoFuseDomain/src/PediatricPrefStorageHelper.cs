/*
 * Reads and writes a PediatricPrefStorage object as XML with DataContractSerializer, at a file
 * path the caller supplies. LoadStorage returns null when the path is empty, the file is missing
 * or reading fails. StorePreferences writes nothing for a null object and creates or overwrites
 * the file otherwise. Both methods report exceptions through ExceptionHandler instead of throwing
 * them. They share no state.
 */
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.Domain
{
    public static class PediatricPrefStorageHelper
    {
        static PediatricPrefStorageHelper()
        {
        }

        /// <summary>
        /// Loads the Ped - storage from the file system given by the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        internal static PediatricPrefStorage LoadStorage(string fileName)
        {
            // An empty path, a missing file and a failed read all give the same null result, so
            // callers cannot tell them apart.
            if (String.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }

            PediatricPrefStorage result = null;

            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(PediatricPrefStorage));
                using (FileStream fs = File.OpenRead(fileName))
                {
                    // Default-constructed quotas apply the reader's standard size limits, and a
                    // document that exceeds one raises an exception that ends in the catch below.
                    using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                    {
                        // Passing true makes ReadObject check that the root element matches the
                        // PediatricPrefStorage contract, so a file for a different type throws
                        // instead of loading.
                        result = (PediatricPrefStorage)serializer.ReadObject(reader, true);  
                    }
                }
            }
            catch (Exception e)
            {
                // Resetting to null means a caller never gets a partly built object after a
                // failure.
                result = null;
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Stores the Xml representation of the Ped - storage to the file named by fileName.
        /// </summary>
        /// <param name="prefStorage">The HI preferences.</param>
        /// <param name="fileName">Name of the file.</param>
        internal static void StorePreferences(PediatricPrefStorage prefStorage, string fileName)
        {
            // With no object to save, the existing file, if any, is left as it was.
            if (prefStorage == null)
            {
                return;
            }

            DataContractSerializer serializer = null;

            try
            {
                serializer = new DataContractSerializer(typeof(PediatricPrefStorage));
                if (serializer != null)
                {
                    // FileMode.Create truncates an existing file or creates a new one, and an
                    // invalid or null path throws here and goes to the catch.
                    using (FileStream fs = new FileStream(fileName, FileMode.Create))
                    {
                        serializer.WriteObject(fs, prefStorage);
                    }
                }
                
            }
            catch (Exception e)
            {
                // The exception is swallowed after handling, so the caller gets no sign that the
                // save failed.
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                serializer = null;
            }
        }

    }
}
