/*
 * Declares a single member, Now, which returns a DateTime.
 */
using System;
namespace CyveZo.Nibelung.SMP
{
    internal interface IDateTimeProvider
    {
        DateTime Now();
    }
}
