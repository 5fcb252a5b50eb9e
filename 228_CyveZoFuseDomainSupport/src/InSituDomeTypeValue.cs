using System.Collections.Generic;
using CyveZo.Fuse.Common;
namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// Not a DomainBase, so it has no change tracking or Clone support.
    /// </summary>
    public class InSituDomeTypeValue
    {
        /// <summary>
        /// Specific ear mold employed for FM2 CICs.
        /// </summary>
        public ObjectName Name { get; set; }
        /// <summary>
        /// Generic ear mold types that cars select when confirming the audiogram.
        /// CICs will show up under their corresponding generic types. 
        /// </summary>
        public ObjectName Description { get; set; }
       
        /// <summary>
        /// May be any sequence, including a lazy one re-evaluated on each enumeration.
        /// </summary>
        public IEnumerable<double> Frequencies { get; set; }
        
        public bool IsRecommended { get; set; }

        public string VentImagePath { get; set; }
       
    }
}
