/*
 * An internal enum of three navigation choices; Unknown is 0, so an unset field reads as Unknown.
 */
namespace CyveZo.Talrelio
{
    enum NavigationOption
    {
        Unknown,
        AlwaysConnect,
        AlwaysSimulate
    }
}
