/*
 * Extends Prism's navigation content loader so that a navigation contract with no matching view
 * already in the region is resolved through the registered view registry, looked up by region name
 * and contract. The found view is added to the region and returned as the only candidate. If the
 * registry has no such view, an ArgumentException ends the navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;
using Prism.Regions;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
    public class CyveZoContentLoader : RegionNavigationContentLoader
    {
        /// <summary>
        /// Kept so the view registry can be resolved at navigation time rather than when the loader
        /// is constructed.
        /// </summary>
        private readonly IContainerExtension _Container;

        public CyveZoContentLoader(IContainerExtension container) : base(container)
        {
            _Container = container;
        }

        protected override IEnumerable<object> GetCandidatesFromRegion(IRegion region, string candidateNavigationContract)
        {
            IEnumerable<object> candidates = base.GetCandidatesFromRegion(region, candidateNavigationContract);

            // if candidates is empty try and see if the candidateNavigationContract matches a view in the rsViewRegistry that is not already rendered
            if (!candidates.Any())
            {
                // The resolved registry is expected to be a CyveZoViewRegistry.
                var rsViewRegistry = _Container.Resolve<IRegionViewRegistry>() as CyveZoViewRegistry;
                // The registry decides how the region name and contract are matched; a null result
                // means nothing is registered under that pair.
                object? registeredCandidate = rsViewRegistry.GetRegionViewByName(region.Name, candidateNavigationContract);
                if (registeredCandidate == null)
                {
                    throw new ArgumentException("No view of the specified Uri (" + candidateNavigationContract + ") exists for region " + region.Name + ". Please check for spelling errors. The case matters");
                }
                candidates = new List<object>() { registeredCandidate };
                // The view is added to the region here, so the candidate returned to the base
                // loader already belongs to the region.
                region.Add(registeredCandidate);
            }
            return candidates;

        }

        /// <summary>
        /// Ordinal and case-sensitive, so "OrdersView" or its full namespace-qualified type name
        /// match, but "ordersview" does not.
        /// </summary>
        private bool IsCandidateAndTypeInfoMatch(string candidate, object obj)
        {
            Type objectType = obj.GetType();

            return string.Equals(objectType.Name, candidate, StringComparison.Ordinal) ||
                   string.Equals(objectType.FullName, candidate, StringComparison.Ordinal);
        }
    }
}
