/*
 * Exposes the WPF application's main dispatcher as one shared IDispatcher, forwarding every call
 * to a WpfDispatcher built from Application.Current.Dispatcher. Both static properties are set
 * once, in the static constructor, which runs on first use of the type. The private constructor
 * keeps Instance the only object of this class.
 */
using CyveZo.Fuse3.Dispatch.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace CyveZo.Fuse3.Dispatch.WPF
{
    // This Dispatcher can be used in single-window WPF applications.
    public class ApplicationDispatcher : IDispatcher
    {
        public static ApplicationDispatcher Instance { get; }

        public static WpfDispatcher Dispatcher { get; }

        static ApplicationDispatcher()
        {
            Instance = new ApplicationDispatcher();

            // Application.Current must already exist on first use; if it is null, this line throws
            // and the type fails to initialize.
            Dispatcher = new WpfDispatcher(Application.Current.Dispatcher);
        }

        private ApplicationDispatcher() { }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        public void Invoke(Action action, DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(action, dispatcherPriority);
        }

        public Task BeginInvoke(Action action)
        {
            return Dispatcher.BeginInvoke(action);
        }
        public Task BeginInvoke(Action action, DispatcherPriority dispatcherPriority)
        {
            return Dispatcher.BeginInvoke(action, dispatcherPriority);
        }
    }
}
