/*
 * Window show commands with Win32 ShowWindow values; aliases share values, such as SW_NORMAL with
 * SW_SHOWNORMAL at 1, SW_MAXIMIZE at 3 and SW_MAX at 11.
 */
namespace CyveZo.Fuse2.UICommon
{
    public enum ShowState
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        /// <summary>
        /// With duplicate values, ToString on 1 may give either name, so compare by value, not by
        /// name text.
        /// </summary>
        SW_NORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_MAXIMIZE = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10,
        SW_FORCEMINIMIZE = 11,
        SW_MAX = 11
    }
}
