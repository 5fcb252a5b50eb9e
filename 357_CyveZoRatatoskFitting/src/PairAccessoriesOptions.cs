using System;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// How long to pair accessories, over which protocols, and whom to tell of each accessory found.
    /// Every With method returns a changed copy.
    /// </summary>
    public class PairAccessoriesOptions
    {
        public TimeSpan Duration { get; private set; } = TimeSpan.FromSeconds(60);

        public Protocols Protocols { get; private set; } = Protocols.Proximity;

        /// <summary>
        /// Called with each accessory found; pairing goes on while it returns true.
        /// </summary>
        public Func<Accessory, bool> AccessoryDiscoveredCallback { get; private set; }

        public PairAccessoriesOptions WithDuration(TimeSpan duration)
        {
            var result = Clone();
            result.Duration = duration;
            return result;
        }

        public PairAccessoriesOptions WithProtocols(Protocols protocols)
        {
            var result = Clone();
            result.Protocols = protocols;
            return result;
        }

        public PairAccessoriesOptions WithAccessoryDiscoveredCallback(Func<Accessory, bool> accessoryDiscoveredCallback)
        {
            var result = Clone();
            result.AccessoryDiscoveredCallback = accessoryDiscoveredCallback;
            return result;
        }

        private PairAccessoriesOptions Clone()
        {
            return (PairAccessoriesOptions)MemberwiseClone();
        }
    }
}
