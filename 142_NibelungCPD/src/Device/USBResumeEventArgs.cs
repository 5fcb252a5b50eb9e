/*
 * Event data for a USB resume; it carries no values beyond EventArgs.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.CPD.Device
{
    [ExcludeFromCodeCoverage]
    public class USBResumeEventArgs : EventArgs
    {
    }
}
