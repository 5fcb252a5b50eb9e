/*
 * Fills a buffer supplied by the caller through NextBytes; implementations are disposable.
 */
using System;
namespace CyveZo.Nibelung.SMP
{
    internal interface IRandom : IDisposable
    {
        void NextBytes(byte[] buffer);
    }
}
