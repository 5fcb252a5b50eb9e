/*
 * Implements IDateTimeProvider by returning the local system time.
 */
using System;

namespace CyveZo.Nibelung.SMP
{
    internal class DateTimeProvider : IDateTimeProvider
    {
        public DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
