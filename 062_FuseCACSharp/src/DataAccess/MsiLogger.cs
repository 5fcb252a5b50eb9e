/*
 * Writes text to the Windows Installer log as Info messages through the session obtained from a
 * custom action handle. Each message gets a fixed prefix.
 */
using static MinoNex.Interop.Msi;
namespace FuseCACSharp.DataAccess
{
    internal class MsiLogger
    {
        private Install _install;

        public MsiLogger(int MsiHandle)
        {
            _install = CustomActionHandle(MsiHandle);
        }

        internal void Write(string text)
        {
            string message_for_log = "FuseCACSharp CA: " + text;
            using (Record record = new Record(1))
            {
                record.SetString(1, message_for_log);
                // Without a session the message is dropped silently, but the record is still
                // disposed by the using block.
                if (_install != null)
                    _install.ProcessMessage(InstallMessage.Info, record);
            }

        }
    }
}
