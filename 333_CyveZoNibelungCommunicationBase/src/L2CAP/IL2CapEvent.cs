/*
 * A disposable signal with Set and a timed Wait returning bool, blocking or async.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IL2CapEvent : IDisposable
    {
        void Set();

        bool Wait(TimeSpan timeout);

        Task<bool> WaitAsync(TimeSpan timeout);
    }
}
