using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;

namespace CyveZo.Fuse2.Summary.Support
{
    /// <summary>
    /// Mail Utility class that allows to create an e-mail file without mailto extension in file name
    /// </summary>
    public static class MailUtility
    {
        /// <summary>
        /// Saves SMTP mail message into file 
        /// </summary>
        /// <param name="message">Mail comnent to be saved</param>
        /// <param name="filename">A name and path for file with email</param>
        /// <param name="addUnsentHeader">Add unsent header to message</param>
        public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
        {
            // Overwrites any existing file at the same path.
            using (FileStream fileStream = File.Open(filename, FileMode.Create))
            {
                // The X-Unsent: 1 header makes mail clients open the saved file as a draft to send
                // rather than a received message.
                if (addUnsentHeader)
                {
                    // The writer is not flushed or disposed; it writes straight to the file
                    // stream, which the mail writer then keeps writing to.
                    BinaryWriter writer = new(fileStream);
                    writer.Write(Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }

                // MailWriter and MailMessage.Send are internal to System.Net.Mail, so they are
                // reached by reflection and depend on those internal signatures; the older and the
                // current runtime's signatures are both looked up.
                Assembly assembly = typeof(SmtpClient).Assembly;
                Type _mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");

                ConstructorInfo _mailWriterConstructor =
                    _mailWriterType.GetConstructor(
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new Type[] { typeof(Stream) },
                    null);

                object writerResult = _mailWriterConstructor != null
                    ? _mailWriterConstructor.Invoke(new object[] { fileStream })
                    : _mailWriterType.GetConstructor(
                        BindingFlags.Instance | BindingFlags.NonPublic,
                        null,
                        new Type[] { typeof(Stream), typeof(bool) },
                        null).Invoke(new object[] { fileStream, true });

                var _sendApi = typeof(MailMessage).GetMethod("Send",
                     BindingFlags.Instance | BindingFlags.NonPublic);

                // The two true arguments are passed to the internal Send parameters after the
                // writer. Where only the generic SendAsync exists, it runs with the synchronous
                // adapter and is waited for.
                if (_sendApi != null)
                {
                    _sendApi.Invoke(message,
                      BindingFlags.Instance | BindingFlags.NonPublic,
                      null,
                      new object[] { writerResult, true, true },
                     null);
                }
                else
                {
                    ((Task)typeof(MailMessage).GetMethod("SendAsync", BindingFlags.Instance | BindingFlags.NonPublic)
                        .MakeGenericMethod(assembly.GetType("System.Net.SyncReadWriteAdapter"))
                        .Invoke(message, new object[] { writerResult, true, true, CancellationToken.None })).GetAwaiter().GetResult();
                }

                var _closedApi = writerResult.GetType().GetMethod("Close", BindingFlags.Instance | BindingFlags.NonPublic);

                // Closing the mail writer writes the end of the message before the file stream is
                // closed.
                _closedApi.Invoke(writerResult, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { }, null);
            }
        }
    }
}
