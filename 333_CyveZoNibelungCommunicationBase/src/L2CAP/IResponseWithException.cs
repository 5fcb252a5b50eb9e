/*
 * A response that can report an end of data or carry an exception.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IResponseWithException
    {
        bool NoMoreData { get; }
        Exception Exception { get; }
    }
}
