/*
 * Keeps a per-region list of view registrations, each pairing a factory delegate with the view
 * type when one is known, and builds views from those factories on demand. Registrations always
 * run on the WPF UI thread when an Application exists, are appended under a lock, and then
 * announced to ContentRegistered subscribers. Every lookup copies a region's list inside the lock
 * and invokes the factories outside it. Type-based factories resolve views through the container,
 * and CreateInstance logs failures and creation time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using CyveZo.Fuse2.UICommon;
using Prism.Common;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    public class CyveZoViewRegistry : IRegionViewRegistry
    {
        private readonly IContainerExtension _Container;
        private ICyveZoLogger _Logger;

        /// <summary>
        /// Region name to registrations in the order they were added. Every read and write goes
        /// through _registeredContentLock.
        /// </summary>
        private readonly ListDictionary<string, RegisteryItem> _registeredContent = new();
        /// <summary>
        /// Subscribers are held through weak references, so subscribing to ContentRegistered does
        /// not keep the subscriber alive.
        /// </summary>
        private readonly WeakDelegatesManager _contentRegisteredListeners = new();
        private readonly object _registeredContentLock = new();

        public CyveZoViewRegistry(IContainerExtension container, ICyveZoLogger logger)
        {
            _Container = container;
            _Logger = logger;
        }

        public event EventHandler<ViewRegisteredEventArgs> ContentRegistered
        {
            add => _contentRegisteredListeners.AddListener(value);
            remove => _contentRegisteredListeners.RemoveListener(value);
        }

        /// <summary>
        /// Invokes every factory of the region on each call, so repeated calls build views again
        /// unless the container hands back a shared instance. An unknown region gives an empty
        /// list.
        /// </summary>
        public IEnumerable<object> GetContents(string regionName)
        {
            var result = new List<object>();

            List<RegisteryItem> registryList = null;
            lock (_registeredContentLock)
            {
                //get a copy of the list in case the list is changed while we loop over it
                if (_registeredContent.ContainsKey(regionName))
                    registryList = _registeredContent[regionName].ToList();
            }

            if (registryList != null)
            {
                foreach (var registeryItem in registryList)
                {
                    // Factories run outside the lock, so slow view creation, or a factory that
                    // registers further views, does not block other threads on the lock.
                    result.Add(registeryItem.ContentDelegate());
                }
            }

            return result;
        }

        public IEnumerable<object> GetContents(string regionName, IEnumerable<Type> contentTypes)
        {
            var result = new List<object>();

            // A null or empty filter yields no views rather than all of them.
            if (contentTypes == null)
                return result;
            if (!contentTypes.Any())
                return result;

            List<RegisteryItem> registryList = null;
            lock (_registeredContentLock)
            {
                //get a copy of the list in case the list is changed while we loop over it
                if (_registeredContent.ContainsKey(regionName))
                    registryList = _registeredContent[regionName].ToList();
            }

            if (registryList != null)
            {
                foreach (RegisteryItem item in registryList)
                {
                    // Registrations without a recorded type have a null Type, so they match only
                    // if contentTypes itself contains null.
                    if (contentTypes.Contains(item.Type))
                        result.Add(item.ContentDelegate());
                }
            }

            return result;
        }

        public IEnumerable<Type> GetContentTypes(string regionName)
        {
            List<Type> returnTypes;
            lock (_registeredContentLock)
            {
                returnTypes = _registeredContent.ContainsKey(regionName)
                    ? _registeredContent[regionName].Select(x => x.Type).ToList()
                    : new List<Type>();
            }

            // Hints are compared ordinally as strings: "01", "02", "10" sort in that order, but
            // "2" sorts after "10". Types without a hint, and null entries from untyped
            // registrations, get "" and so come first. List.Sort is not stable, so types with
            // equal hints may change order.
            returnTypes.Sort(
                (x, y) =>
                    string.Compare(GetViewSortHint(x), GetViewSortHint(y), StringComparison.Ordinal));

            return returnTypes;
        }

        /// <summary>
        ///     Sort the views created by the hint value in the ViewSortHintAttribute
        /// </summary>
        /// <param name="viewType">type to get sort hint from attribute</param>
        /// <returns>string hint used to order view</returns>
        private string GetViewSortHint(Type viewType)
        {
            // Passing true also finds the attribute when it is declared on a base class.
            var attribute = viewType?.GetCustomAttributes(typeof(ViewSortHintAttribute), true).FirstOrDefault() as
                                ViewSortHintAttribute;

            return attribute?.Hint ?? String.Empty;
        }

        public object GetRegionViewByName(string regionName, string viewName)
        {
            object result = null;
            List<RegisteryItem> registryList = null;
            lock (_registeredContentLock)
            {
                //get a copy of the list in case the list is changed while we loop over it
                if (_registeredContent.ContainsKey(regionName))
                    registryList = _registeredContent[regionName].ToList();
            }

            if (registryList != null)
            {
                foreach (RegisteryItem item in registryList)
                {
                    // With no recorded type, the only way to learn the view's type is to build it.
                    // Every untyped entry before the match is instantiated and then discarded.
                    if (item.Type == null)
                    {
                        object instance = item.ContentDelegate();
                        Type itemType = instance.GetType();
                        if (itemType.Name == viewName || itemType.FullName == viewName)
                        {
                            result = instance;
                            break;
                        }
                    }
                    else
                    {
                        // Matches the short or full type name. The first registration in insertion
                        // order wins, and null is returned when nothing matches.
                        if (item.Type.Name == viewName || item.Type.FullName == viewName)
                        {
                            result = item.ContentDelegate();
                            break;
                        }
                    }
                }
            }

            return result;
        }

        public int GetRegionRegisteredItemsCount(string regionName)
        {
            lock (_registeredContentLock)
            {
                return _registeredContent.ContainsKey(regionName) ? _registeredContent[regionName].Count : 0;
            }
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            // When called off the UI thread while an Application exists, the call is posted to the
            // dispatcher and returns at once. The registration only appears once the dispatcher
            // runs it. Without an Application, the ?. yields null, so registration runs on the
            // calling thread.
            if (Application.Current?.Dispatcher.CheckAccess() == false)
            {
                // Execute on UI thread if setting from wrong thread
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() => RegisterViewWithRegion(regionName, viewType)));
                return;
            }

            Func<object> contentDelegate = () => CreateInstance(viewType);

            lock (_registeredContentLock)
            {
                // The list for a region only grows, so registering the same type twice adds two
                // entries and produces two views.
                _registeredContent.Add(regionName, new RegisteryItem() { ContentDelegate = contentDelegate, Type = viewType });
            }
            OnContentRegistered(new CyveZoViewRegisteredEventArgs(regionName, contentDelegate) { ViewType = viewType });
        }

        public void RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            if (Application.Current?.Dispatcher.CheckAccess() == false)
            {
                // Execute on UI thread if setting from wrong thread
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() => RegisterViewWithRegion(regionName, getContentDelegate)));
                return;
            }

            // This is the declared return type of the delegate's method. A lambda typed as
            // Func<object> declares only object, so no type is recorded and lookups build the view.
            Type viewType = getContentDelegate.Method.ReturnType;
            // A method group with a specific return type is recorded as that type. For example, a
            // method returning ShellView gives ShellView here.
            if (viewType == typeof(object))
                viewType = null;

            lock (_registeredContentLock)
            {
                _registeredContent.Add(regionName, new RegisteryItem() { ContentDelegate = getContentDelegate, Type = viewType });
            }
            // Subscribers receive the recorded type, which is null for untyped delegates.
            OnContentRegistered(new CyveZoViewRegisteredEventArgs(regionName, getContentDelegate) { ViewType = viewType });
        }

        /// <summary>
        /// Builds a view through the container and times it with DateTime.Now. It is virtual so a
        /// subclass can change how views are made.
        /// </summary>
        protected virtual object CreateInstance(Type type)
        {
            DateTime start = DateTime.Now;

            object newInst;
            try
            {
                newInst = _Container.Resolve(type);
            }
            catch (Exception e)
            {
                _Logger.Log(e.Message, Category.Exception);
                // Each message along the inner-exception chain is logged as its own entry before
                // rethrowing.
                Exception n = e.InnerException;
                while (n != null)
                {
                    _Logger.Log(n.Message, Category.Exception);
                    n = n.InnerException;
                }
                // A bare throw keeps the original stack trace for callers of the factory.
                throw;
            }
            var done = DateTime.Now.Subtract(start);

            _Logger.Log($"Creating {newInst.GetType().Name} ({done.TotalSeconds.ToString()} Seconds)", Category.Debug);

            return newInst;
        }

        private void OnContentRegistered(ViewRegisteredEventArgs e)
        {
            try
            {
                // Raise invokes the live subscribers dynamically, so an exception thrown by a
                // subscriber arrives wrapped in TargetInvocationException.
                _contentRegisteredListeners.Raise(this, e);
            }
            catch (TargetInvocationException ex)
            {
                Exception exception = ex.InnerException != null
                    ? ex.InnerException.GetRootException()
                    : ex.GetRootException();

                var message = string.Format(CultureInfo.CurrentCulture, "View Registratin",
                    e.RegionName, exception);

                // The subscriber's original exception becomes the inner exception. The
                // registration itself has already been stored by this point.
                throw new ViewRegistrationException(message, ex.InnerException);
            }
        }

        /// <summary>
        /// Type is null when a registration came from a delegate declared only as returning object.
        /// </summary>
        private class RegisteryItem
        {
            public Type Type { get; set; }
            public Func<object> ContentDelegate { get; set; }
        }
    }
}
