/*
 * Declares session and diagnostic calls to a device driver: login and logout, the last error code
 * and its text, and system identification strings.
 */
using System.Text;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    public interface IRhDriverWrapper
    {
        bool Login();
        bool Logout();
        byte GetLastErrorCode();
        bool GetErrorString(byte lastError, StringBuilder errorString, int bufferSize);
        bool GetSystemId(StringBuilder name, StringBuilder monitorVersion, StringBuilder programVersion, StringBuilder dspVersion, StringBuilder serialNumber);
    }
}
