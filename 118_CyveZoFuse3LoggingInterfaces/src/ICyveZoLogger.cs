/*
 * Extends ILogger with disposal, an ExceptionLogged event, and methods to log an exception or a
 * web message with a class name and a Category.
 */
using System;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.Logging.Interfaces
{
    public interface ICyveZoLogger : ILogger, IDisposable
    {
        event EventHandler<EventArgs<Exception>> ExceptionLogged;

        void LogXPlatformException(Exception ex);
        void WebLog(string message, string className, Category category);
    }
}
