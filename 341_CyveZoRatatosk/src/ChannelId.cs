using System;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Uniquely identifies a &lt;company&gt; communication channel instance. 
    /// </summary>
    [Serializable]
    public class ChannelId : IComparable<ChannelId>, IComparable
    {
        /// <summary>
        /// Instantiate a communication channel id with the given name.
        /// </summary>
        public ChannelId(string channelName)
        {
            // Null is rejected up front so the IndexOf below cannot throw a less specific
            // exception.
            if (channelName == null)
                throw new ArgumentNullException("channelName");


            // The first '/' splits device part from side, so a device name containing '/' cannot
            // be round-tripped through this constructor.
            int slashIndex = channelName.IndexOf('/');
            if (slashIndex == -1)
                throw new ArgumentException(Resources.ChannelNameInvalid, "channelName");

            DeviceId = new CommunicationDeviceId(channelName.Substring(0, slashIndex));
            // Enum.Parse is case-sensitive here and throws ArgumentException when the text after
            // '/' is not a Side member name; a numeric string would also parse.
            Side = (Side) Enum.Parse(typeof (Side), channelName.Substring(slashIndex + 1));

            // Name must be computed after DeviceId and Side are set, since it is built from both.
            ComputeName();
        }

        /// <summary>
        /// Instantiate a <company> communication channel id with the given device name and side (instance name is set to empty string).
        /// </summary>
        public ChannelId(string deviceName, Side side)
        {
            // Goes through the single-string device constructor, so a ':' in deviceName still
            // splits off an instance name.
            DeviceId = new CommunicationDeviceId(deviceName);
            Side = side;
            ComputeName();
        }

        /// <summary>
        /// Instantiate a <company> communication channel id with the given device name, instance name and side.
        /// </summary>
        public ChannelId(string deviceName, string instanceName, Side side)
        {
            DeviceId = new CommunicationDeviceId(deviceName, instanceName);
            Side = side;
            ComputeName();
        }

        /// <summary>
        /// Instantiate a <company> communication channel id with the given <see cref="CommunicationDeviceId"/> and side.
        /// </summary>
        public ChannelId(CommunicationDeviceId deviceId, Side side)
        {
            // Null is checked because ComputeName dereferences DeviceId.
            if (deviceId == null)
                throw new ArgumentNullException("deviceId");

            DeviceId = deviceId;
            Side = side;
            ComputeName();
        }

        /// <summary>
        /// The side which the communication channel is connected to.
        /// </summary>
        public Side Side { get; private set; }

        /// <summary>
        /// The name of the communication channel, equal to the name of the associated <see cref="CommunicationDeviceId">device name</see>,
        /// concatenated with the communication channel's <see cref="Side"/> (device name/side).
        /// </summary>
        public string Name { get; private set; }



        /// <summary>
        /// The communication device id that the channel is associated with.
        /// </summary>
        public CommunicationDeviceId DeviceId { get; private set; }

        /// <summary>
        /// Equality is decided by Name alone, so ids built by different constructors that yield the
        /// same "device/side" text are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            var otherChannelId = obj as ChannelId;
            if (otherChannelId == null)
                return false;

            return (string.Compare(Name, otherChannelId.Name, StringComparison.Ordinal) == 0);
        }

        /// <summary>
        /// Equals is ordinal while the hash uses the invariant culture comparer; names equal
        /// ordinally always hash alike, so the Equals/GetHashCode contract holds.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.InvariantCulture.GetHashCode(Name); 
        }

        public override string ToString()
        {
            return $"{nameof(DeviceId)}: {DeviceId}, {nameof(Name)}: {Name}, {nameof(Side)}: {Side}";
        }

        internal string ToShortString(){ return "[" + Name + "]"; }

        /// <summary>
        /// Compares the <see cref="Name">name</see> of this object with the <see cref="Name">name</see> of another <see cref="ChannelId"/> object by performing an
        /// ordinal comparison.
        /// </summary>
        /// <param name="other">The <see cref="ChannelId"/> object to compare against this objects name.</param>
        /// <returns></returns>
        public int CompareTo(ChannelId other)
        {
            // A null other sorts before every instance, matching the non-generic overload.
            if (null == other)
                return 1;

            return string.Compare(Name, other.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Compares the <see cref="Name">name</see> of this object with the <see cref="Name">name</see> of another <see cref="ChannelId"/> object by performing an
        /// ordinal comparison.
        /// </summary>
        /// <param name="obj">The <see cref="ChannelId"/> object to compare against this objects name. A null value compares as smaller.</param>
        /// <exception cref="InvalidOperationException">If obj is not a <see cref="ChannelId"/>.</exception>
        public int CompareTo(object obj)
        {
            if (null == obj)
                return 1;

            var otherChannelId = obj as ChannelId;
            // A non-ChannelId argument raises InvalidOperationException, not the ArgumentException
            // the device id class uses.
            if (null == otherChannelId)
                throw new InvalidOperationException(Resources.ObjectMustBeChannelId);

            return CompareTo(otherChannelId);
        }

        public static bool operator ==(ChannelId left, ChannelId right)
        {
            // Covers both-null as equal before the null checks below.
            if (ReferenceEquals(left, right))
                return true;

            // The null comparisons here resolve to this same operator, but ReferenceEquals above
            // already returned for identical references, so they end without recursing.
            if(null == left || null == right)
                return false;

            return (left.Name == right.Name);
        }

        public static bool operator !=(ChannelId left, ChannelId right)
        {
            return !(left == right);
        }

        public static bool operator <(ChannelId left, ChannelId right)
        {
            // Only left is checked; a null right is handled by CompareTo and makes left the
            // greater.
            if (left == null)
                throw new ArgumentNullException("left cannot be null");
            return left.CompareTo(right) < 0;
        }

        public static bool operator >(ChannelId left, ChannelId right)
        {
            if (left == null)
                throw new ArgumentNullException("left cannot be null");
            return left.CompareTo(right) > 0;
        }

        /// <summary>
        /// Computes the names from the associated device name and side.
        /// </summary>
        private void ComputeName()
        {
            // Example: device "Box:USB" with Side Left gives "Box:USB/Left", the form the
            // single-string constructor parses back.
            Name = DeviceId.Name + "/" + Side;
        }
    }
}
