/*
 * Connects a .NET object to a CefSharp page in both directions. InitializeWebBrowser stores the
 * browser and subscribes to its ResolveObject event; when the page asks for an object by name, the
 * subclass's ResolveObjects list decides whether ObjectToBind, or this instance, is registered.
 * CallJavaScript evaluates a page function with arguments and retries failed attempts, and Log
 * forwards messages to the injected logger when OpenTokSettings enables logging. Subclasses supply
 * the function paths and binding names.
 */
using CefSharp;
using CefSharp.Event;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.CefSharp;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.OpenTok
{
    public class WebBrowserBase : IWebBrowserBase
    {
        private IWebBrowser _WebBrowser;
        public ICyveZoLogger Logger { get; }

        public WebBrowserBase(ICyveZoLogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Initializes the JS object binding
        /// </summary>
        /// <param name="webBrowser"></param>
        public void InitializeWebBrowser(IWebBrowser webBrowser)
        {
            // Unhooks the previous browser first, so switching browsers does not leave a handler
            // registering objects in both.
            if (_WebBrowser?.JavascriptObjectRepository != null)
            {
                _WebBrowser.JavascriptObjectRepository.ResolveObject -=
                    JavascriptObjectRepository_ResolveObject;
            }

            _WebBrowser = webBrowser;

            // A null browser is accepted; nothing is subscribed and later script calls return a
            // failed response.
            if (_WebBrowser?.JavascriptObjectRepository != null)
            {
                _WebBrowser.JavascriptObjectRepository.ResolveObject +=
                    JavascriptObjectRepository_ResolveObject;
            }
        }

        /// <summary>
        /// Calls the async JS object methods.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="retryCount"></param>
        /// <param name="args"></param>
        [ExcludeFromCodeCoverage]
        public async Task<JavascriptResponse> 
            CallJavaScript(string script, int retryCount = 3, params object[] args)
        {
            // Starts as a failure so a browser that cannot run scripts yields Success false rather
            // than null.
            JavascriptResponse response = new JavascriptResponse()
            {
                Success = false
            };

            // A null browser or a main frame not yet ready skips every attempt and logs nothing.
            if (_WebBrowser?.CanExecuteJavascriptInMainFrame ?? false)
            {
                Exception lastException = null;
                int counter = 0;

                // The loop runs at least once, so a retryCount of zero or less still makes one
                // attempt; with 3, a page failing twice then succeeding returns on the third try.
                do
                {
                    try
                    {
                        response = await _WebBrowser.EvaluateScriptAsync(script, args)
                                .ConfigureAwait(continueOnCapturedContext: false);

                        // An unsuccessful result that did not throw also counts as a failed
                        // attempt and is retried.
                        if (response?.Success ?? false)
                        {
                            // Clears an exception from an earlier attempt, so a later success logs
                            // no error.
                            lastException = null;
                            break;
                        }

                    }
                    catch (Exception ex)
                    {
                        // The response shown here is from the previous attempt, since the await
                        // that threw never assigned it.
                        Log($"Exception in JavaScript and/or Promise | retryCount={retryCount} {response?.Message} ex={ex}",
                            XPlatform.Logging.Interfaces.Category.Error);

                        lastException = ex;
                    }

                    counter++;
                }
                while (counter < retryCount);

                if (!response.Success)
                {
                    Log($"Exception in JavaScript and/or Promise | {response.Message}", 
                       XPlatform.Logging.Interfaces.Category.Error);
                }

                if (lastException != null)
                {
                    Log($"Exception in JavaScript and/or Promise | {lastException}",
                        XPlatform.Logging.Interfaces.Category.Error);
                }
            }
            return response;
        }

        /// <summary>
        /// Logs stuff.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="category"></param>
        public void Log(string message, Category category = Category.Debug)
        {
            // Needs both the global flag and a non-null Logger; otherwise the message is dropped.
            if(OpenTokSettings.IsLogingEnabled)
                Logger?.Log("OpenTok", message, category);
        }

        /// <summary>
        /// Gets the object to register for the JavaScript binding
        /// </summary>
        /// <returns></returns>
        protected virtual object? ObjectToBind()
        {
            return null;
        }

        protected virtual System.Collections.Generic.IList<string>? ResolveObjects()
        {
            return null;
        }

        private void JavascriptObjectRepository_ResolveObject(object sender,
            JavascriptBindingEventArgs e)
        {
            // A null from the subclass falls back to this instance, so the base binds itself.
            object? objectToBind = ObjectToBind();

            if ( objectToBind == null )
            {
                objectToBind = this;
            }

            System.Collections.Generic.IList<string>? resolvedObjects = ResolveObjects();

            // A null list, the base default, means no name is ever registered even though the
            // handler is attached.
            if (resolvedObjects != null)
            {
                // Both sides are lower-cased, so a binding name matches a request in any casing.
                var name = e.ObjectName.ToLower();

                foreach (string obj in resolvedObjects)
                {
                    if (obj != null)
                    {
                        if (name == obj.ToLower())
                        {
                            // Registers under the name the page asked for, not the list entry, so
                            // the page sees its own casing.
                            e.ObjectRepository.Register(e.ObjectName, objectToBind,
                                BindingOptions.DefaultBinder);
                        }
                    }
                }
            }           
        }
    }
}
