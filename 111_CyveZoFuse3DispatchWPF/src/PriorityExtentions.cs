/*
 * Converts dispatcher priorities in both directions between WPF's System.Windows.Threading enum
 * and the library's Interfaces enum, one extension method per direction. WpfDispatcher calls
 * ToWindowsDispatcherPriority before every call into WPF. Each method maps twelve named values to
 * the member of the same name, and sends anything else to Invalid.
 */
using System.Windows.Threading;

namespace CyveZo.Fuse3.Dispatch.WPF
{
    public static class PriorityExtentions
    {
        /// <summary>
        /// Maps by name, not by casting the number, so the two enums need not share numeric values;
        /// for example, WPF Render returns Interfaces Render whatever the underlying integers are.
        /// </summary>
        public static Interfaces.DispatcherPriority ToDispatchDispatcherPriority(this DispatcherPriority priority)
        {
            switch (priority)
            {
                case DispatcherPriority.Invalid :
                    return Interfaces.DispatcherPriority.Invalid;
                case DispatcherPriority.Inactive:
                    return Interfaces.DispatcherPriority.Inactive;
                case DispatcherPriority.SystemIdle:
                    return Interfaces.DispatcherPriority.SystemIdle;
                case DispatcherPriority.ApplicationIdle:
                    return Interfaces.DispatcherPriority.ApplicationIdle;
                case DispatcherPriority.ContextIdle:
                    return Interfaces.DispatcherPriority.ContextIdle;
                case DispatcherPriority.Background:
                    return Interfaces.DispatcherPriority.Background;
                case DispatcherPriority.Input:
                    return Interfaces.DispatcherPriority.Input;
                case DispatcherPriority.Loaded:
                    return Interfaces.DispatcherPriority.Loaded;
                case DispatcherPriority.Render:
                    return Interfaces.DispatcherPriority.Render;
                case DispatcherPriority.DataBind:
                    return Interfaces.DispatcherPriority.DataBind;
                case DispatcherPriority.Normal:
                    return Interfaces.DispatcherPriority.Normal;
                case DispatcherPriority.Send:
                    return Interfaces.DispatcherPriority.Send;
                // A value outside the twelve listed members, such as an integer cast to the enum,
                // gives Invalid rather than an exception.
                default:
                    return Interfaces.DispatcherPriority.Invalid;
            }
        }

        /// <summary>
        /// Mirror of ToDispatchDispatcherPriority, used by WpfDispatcher before each Invoke and
        /// BeginInvoke; for example, Interfaces Background returns WPF Background.
        /// </summary>
        public static DispatcherPriority ToWindowsDispatcherPriority(this Interfaces.DispatcherPriority priority)
        {
            switch (priority)
            {
                case Interfaces.DispatcherPriority.Invalid:
                    return DispatcherPriority.Invalid;
                case Interfaces.DispatcherPriority.Inactive:
                    return DispatcherPriority.Inactive;
                case Interfaces.DispatcherPriority.SystemIdle:
                    return DispatcherPriority.SystemIdle;
                case Interfaces.DispatcherPriority.ApplicationIdle:
                    return DispatcherPriority.ApplicationIdle;
                case Interfaces.DispatcherPriority.ContextIdle:
                    return DispatcherPriority.ContextIdle;
                case Interfaces.DispatcherPriority.Background:
                    return DispatcherPriority.Background;
                case Interfaces.DispatcherPriority.Input:
                    return DispatcherPriority.Input;
                case Interfaces.DispatcherPriority.Loaded:
                    return DispatcherPriority.Loaded;
                case Interfaces.DispatcherPriority.Render:
                    return DispatcherPriority.Render;
                case Interfaces.DispatcherPriority.DataBind:
                    return DispatcherPriority.DataBind;
                case Interfaces.DispatcherPriority.Normal:
                    return DispatcherPriority.Normal;
                case Interfaces.DispatcherPriority.Send:
                    return DispatcherPriority.Send;
                // An unlisted value becomes WPF Invalid, which WPF's Invoke and BeginInvoke
                // reject, so the call fails instead of running the action at some guessed
                // priority.
                default:
                    return DispatcherPriority.Invalid;
            }
        }

    }
}
