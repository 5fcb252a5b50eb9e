using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.Prism.PrismExtension.Regions.Behaviors
{
    /// <summary>
    /// The behaviors every region gets, in the order they were added; a behavior can be taken off,
    /// and the program's own behaviors are added under their type's name.
    /// </summary>
    public class CyveZoRegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IContainerExtension _Container;
        private readonly List<KeyValuePair<string, Type>> _Behaviors = new List<KeyValuePair<string, Type>>();

        public CyveZoRegionBehaviorFactory(IContainerExtension container)
        {
            _Container = container;
        }

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
            {
                throw new ArgumentException($"{behaviorType} is not a region behavior.", nameof(behaviorType));
            }

            if (!ContainsKey(behaviorKey))
            {
                _Behaviors.Add(new KeyValuePair<string, Type>(behaviorKey, behaviorType));
            }
        }

        /// <summary>
        /// Adds each behavior type under its type name, after those already there.
        /// </summary>
        public void AddBehaviors(params Type[] behaviorTypes)
        {
            foreach (var behaviorType in behaviorTypes)
            {
                AddIfMissing(behaviorType.Name, behaviorType);
            }
        }

        public void RemoveBehavior(string behaviorKey)
        {
            _Behaviors.RemoveAll(x => x.Key == behaviorKey);
        }

        public bool ContainsKey(string behaviorKey) => _Behaviors.Any(x => x.Key == behaviorKey);

        public IRegionBehavior CreateFromKey(string key)
        {
            var behavior = _Behaviors.FirstOrDefault(x => x.Key == key);
            if (behavior.Value == null)
            {
                throw new ArgumentException($"No region behavior has key {key}.", nameof(key));
            }

            return (IRegionBehavior)_Container.Resolve(behavior.Value);
        }

        public IEnumerator<string> GetEnumerator() => _Behaviors.Select(x => x.Key).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
