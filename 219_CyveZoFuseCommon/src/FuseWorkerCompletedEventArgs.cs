using System;
using System.ComponentModel;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// What a background job of the domain hands back: its status and the error it met.
    /// </summary>
    public class FuseWorkerResult
    {
        public CommunicationStatusMessage Result { get; set; }

        public Exception Error { get; set; }
    }

    /// <summary>
    /// The end of a background job of the domain; Result holds the boxed CommunicationStatusMessage.
    /// </summary>
    public class FuseWorkerCompletedEventArgs : AsyncCompletedEventArgs
    {
        public FuseWorkerCompletedEventArgs(object result, Exception error, bool cancelled) : base(error, cancelled, null)
        {
            Result = result;
        }

        public FuseWorkerCompletedEventArgs(CommunicationStatusMessage result, Exception error = null, bool cancelled = false) : this((object)result, error, cancelled)
        {
        }

        public FuseWorkerCompletedEventArgs(FuseWorkerResult result, bool cancelled) : this(result?.Result, result?.Error, cancelled)
        {
        }

        public object Result { get; }
    }

    /// <summary>
    /// A change of a communication device's status.
    /// </summary>
    public class CommServiceEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A property about to change, with the value it is to take.
    /// </summary>
    public class PropertyChangingEventArgs<T> : PropertyChangingEventArgs
    {
        public PropertyChangingEventArgs(string propertyName, T newValue) : base(propertyName)
        {
            NewValue = newValue;
        }

        public T NewValue { get; }
    }
}
