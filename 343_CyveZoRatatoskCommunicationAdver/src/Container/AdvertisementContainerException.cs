/*
 * An exception that can carry an instance's type name besides its message. The name is appended to
 * Message when set, and it is stored as one extra serialization value so it survives
 * formatter-based round trips.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace CyveZo.Ratatosk.Communication.Advertisement.Container
{
    [Serializable]
    public class AdvertisementContainerException : Exception
    {
        public virtual string InstanceTypeName { get; }

        public override string Message
        {
            get
            {
                string s = base.Message;
                // A null or empty type name leaves the base message unchanged, so the
                // parameterless and message-only constructors give plain messages.
                if (!String.IsNullOrEmpty(InstanceTypeName))
                {
                    s += Environment.NewLine + "InstanceTypeName: " + InstanceTypeName;
                }

                return s;
            }
        }

        public AdvertisementContainerException() { }

        public AdvertisementContainerException(string message) : base(message) { }

        public AdvertisementContainerException(string message, string instanceTypeName) : base(message)
        {
            InstanceTypeName = instanceTypeName;
        }

        public AdvertisementContainerException(string message, Exception inner) : base(message, inner) { }

        public AdvertisementContainerException(string message, string instanceTypeName, Exception inner) : base(message, inner)
        {
            InstanceTypeName = instanceTypeName;
        }

        protected AdvertisementContainerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData, since GetString throws a
            // SerializationException when the key is missing.
            this.InstanceTypeName = info.GetString("InstanceTypeName");
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            base.GetObjectData(info, context);
            info.AddValue("InstanceTypeName", this.InstanceTypeName, typeof(string));
        }
    }
}
