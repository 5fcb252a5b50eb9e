/*
 * Shared constants, where UndefInt equals the -32767 used by the NU enum members.
 */
namespace CyveZo.Fuse2.Noah4Host
{
    static class T200Constants_REM
    {
        public const int UndefInt = -32767;

        public const short TdB10 = 10;
    }
}
