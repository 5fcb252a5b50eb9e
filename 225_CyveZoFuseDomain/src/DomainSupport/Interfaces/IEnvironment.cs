/*
 * Describes an environment as seen by the domain: its names, identifiers, features, corrections,
 * offset groups and required feature names, plus visibility and availability flags. It also offers
 * equivalence checks against a concrete environment and lookup of features by id.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.Domain.DomainSupport.Interfaces
{
    public interface IEnvironment
    {
        ObjectName Name { get; set; }
        ObjectName Description { get; set; }
        string ID { get; set; }
        long Number { get; }
        Features Features { get; set; }
        short BinauralOnly { get; set; }
        string AlternateEnviromentID { get; set; }
        FactoryGainTypes FactoryGainType { get; set; }
        /// <summary>
        /// Getter only, so callers cannot replace the list, though the returned List stays mutable.
        /// </summary>
        List<Correction> Corrections { get; }
        List<EnvironmentOffsetGroup> EnvironmentOffsetGroups { get; set; }
        List<string> RequiredFeatureNames { get; set; }
        string AutoProgramType { get; set; }
        bool IsAvailable { get; }
        bool IsVisible { get; }
        
        string Suffix { get; set; }
        /// <summary>
        /// Takes the concrete Domain.Environment, not IEnvironment.
        /// </summary>
        bool IsEquivalentTo(Domain.Environment target);
        bool ContainsFeatureWithId(string featureId);
    }
}
