/*
 * Writes formatted log text to a per-application file in the temp folder, held open in one static
 * stream shared by all callers. Initialize must run first: it closes any earlier stream, recreates
 * the file empty and reopens it for appending. Until then, ToFile writes nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CyveZo.Fuse.Support
{

    public class Log
    {
        private static FileStream file;
        public static string fileName { get; private set; }
        public static void Initialize(string AppName)
        {
            Dispose();

            string logDir = string.Empty;

            try
            {
                logDir = Path.GetTempPath();

                if (!Directory.Exists(logDir)) 
                    Directory.CreateDirectory(logDir);

                fileName = Path.Combine(logDir, "ApplicationLog_" + AppName + ".txt");
            }
            catch
            {
                // Used when the temp path cannot be read or created.
                fileName = @"C:\ExceptionLogDefault.txt";
            }

            try
            {
                // Deleting and then creating the file means each Initialize starts an empty log.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }

                File.Create(fileName).Close();

                // FileShare.Read lets other readers open the log while this stream holds it for
                // writing.
                file = File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.Read);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Unable To Create Log File " + e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        public static void ToFile(IFormatHandler format, object data)
        {
            try
            {
                if (file != null)
                {
                    // The lock on the shared stream keeps writes from different threads whole, and
                    // any error while formatting or writing is swallowed, so ToFile does not
                    // throw.
                    lock (file)
                    {
                        byte[] temp = Encoding.ASCII.GetBytes(format.Format(data));
                        file.Write(temp, 0, temp.Length);
                        file.Flush();
                    }
                }
            }
            catch
            {

            }
        }

        public static void Dispose()
        {
            if (file != null)
                try
                {
                    file.Close();
                    file.Dispose();
                }
                finally
                {
                    file = null;
                }
        }

    }
}
