using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.Support
{
    public static class PDFLaunchHelper
    {
        /// <summary>
        /// Any type other than UserGuide or CableGuide returns GENERAL_ERRORS without touching the file
        /// system.
        /// </summary>
        public static PDFOpenReturnCode OpenHelpFile(HelpFileType type)
        {
            string filesPath = string.Empty;
            if (type == HelpFileType.UserGuide)
                filesPath = ConfigMan.Instance.GetAppPreference("UserHelpFilesPath");
            else if (type == HelpFileType.CableGuide)
                filesPath = ConfigMan.Instance.GetAppPreference("CableHelpFilesPath");
            else
                return PDFOpenReturnCode.GENERAL_ERRORS;

            return TryLaunchHelp(filesPath);
        }

        private static PDFOpenReturnCode TryLaunchHelp(string path)
        {
            if ((path == null) || (!Directory.Exists(path)))
                return PDFOpenReturnCode.ERROR_PATH_NOT_FOUND;

            string strCurrentLanguageCode = Session.Instance.Language;
            string strCurrentLanguage = string.Empty;
            if (!string.IsNullOrEmpty(strCurrentLanguageCode))
                strCurrentLanguage = strCurrentLanguageCode;

            string internationalLanguageID = ConfigMan.Instance.GetAppPreference("InternationalLanguageID").Trim(); ;
            // Takes the first file whose full path contains the language code; with an empty
            // language code every path matches, so the first file is taken.
            string fileName = Directory.GetFiles(path).FirstOrDefault(f => f.Contains((strCurrentLanguage)));
            string market = ConfigMan.Instance.GetAppPreference("Market").Trim();

            // Any Market value contained in InternationalLanguageID discards the language match
            // and forces the international file. An empty Market is always contained.
            if (internationalLanguageID.Contains(market)) fileName = string.Empty;

            if (fileName ==null || fileName == string.Empty)
            {
                //If not matched to Market or Language default to International language match
                fileName = Directory.GetFiles(path).FirstOrDefault(f => f.Contains((internationalLanguageID)))?.Trim();
            }

            // Only names containing ".PDF" in any case are launched.
            if ((fileName == null) || (fileName == string.Empty) || !fileName.ToUpper().Contains(".PDF"))
                return PDFOpenReturnCode.ERROR_FILE_NOT_FOUND;

            // Directory.GetFiles returns full paths, and Path.Combine keeps the second argument
            // when it is rooted, so fullPath equals fileName.
            string fullPath = Path.Combine(path, fileName);

            if (!File.Exists(fullPath))
                return PDFOpenReturnCode.ERROR_FILE_NOT_FOUND;
            try
            {
                // Starting a document path relies on shell execution, the .NET Framework default,
                // so Windows opens the PDF with its associated viewer.
                Process process = new Process();
                process.StartInfo.FileName = fullPath;
                process.Start();
                // Close releases only this Process object; the viewer keeps running.
                process.Close();
            }
            catch (Win32Exception exception)
            {
                // Win32 error codes from the failed start are mapped to return codes; an unlisted
                // code becomes GENERAL_ERRORS.
                if (exception.NativeErrorCode == SystemError.ERROR_FILE_NOT_FOUND)
                    return PDFOpenReturnCode.ERROR_FILE_NOT_FOUND;

                if (exception.NativeErrorCode == SystemError.ERROR_PATH_NOT_FOUND)
                    return PDFOpenReturnCode.ERROR_PATH_NOT_FOUND;

                if ((exception.NativeErrorCode == SystemError.ERROR_ACCESS_DENIED1) || (exception.NativeErrorCode == SystemError.ERROR_ACCESS_DENIED2))
                    return PDFOpenReturnCode.ERROR_ACCESS_DENIED;

                if ((exception.NativeErrorCode == SystemError.ERROR_NOT_ENOUGH_MEMORY1) || (exception.NativeErrorCode == SystemError.ERROR_NOT_ENOUGH_MEMORY2))
                    return PDFOpenReturnCode.ERROR_NOT_ENOUGH_MEMORY;

                if (exception.NativeErrorCode == SystemError.ERROR_NO_ASSOCIATION)
                    return PDFOpenReturnCode.ERROR_NO_ASSOCIATION;

                return PDFOpenReturnCode.GENERAL_ERRORS;
            }

            return PDFOpenReturnCode.SUCCESS;
        }
    }

    /// <summary>
    /// Win32 error codes compared against Win32Exception.NativeErrorCode.
    /// </summary>
    public class SystemError
    {
        public const int ERROR_FILE_NOT_FOUND = 2; // The system cannot find the file specified.
        public const int ERROR_PATH_NOT_FOUND = 3; // The system cannot find the path specified.
        public const int ERROR_ACCESS_DENIED1 = 5; // The system cannot open the device or file specified.
        public const int ERROR_ACCESS_DENIED2 = 12; // The system cannot open the device or file specified.

        public const int ERROR_NOT_ENOUGH_MEMORY1 = 8; // There is not enough memory available to complete the requested operation.
        public const int ERROR_NOT_ENOUGH_MEMORY2 = 14; // There is not enough memory available to complete the requested operation.
        public const int ERROR_NO_ASSOCIATION = 1155; // No application is associated with the specified file for this operation.
    }
}
