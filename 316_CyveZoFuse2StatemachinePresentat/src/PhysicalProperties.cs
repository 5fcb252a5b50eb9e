using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    /// <summary>
    /// Contains the physical properties for the product or the information about what is attached to the product.
    /// </summary>
    public class PhysicalProperties(IFeatureValue dome, IFeatureValue tube, IFeatureValue domeSize)
    {
        /// <summary>
        /// if comparing 2 properties about just dome or dome related info, use this method.
        /// </summary>
        public static bool Compare(PhysicalProperties properties1, PhysicalProperties properties2)
        {
            // Both null counts as the same; exactly one null falls through and stays false.
            bool areTheSame = properties1 == null && properties2 == null;
            if (!areTheSame && properties1 != null && properties2 != null)
            {
                var ventDomeProperty = properties1.Dome as IVentFeatureValue;
                // Dome equality uses the size-aware mapping in CompareFeatureIds, so a missing
                // dome on either side is always unequal.
                areTheSame = CompareFeatureIds(properties1.Dome, properties2.Dome);
                if(areTheSame && ventDomeProperty != null)
                {
                    if(ventDomeProperty.CanSupportTubeSizes)
                    {
                        string tube1Id = properties1.Tube?.FeatureValueId;
                        string tube2Id = properties2.Tube?.FeatureValueId;

                        if(!string.IsNullOrWhiteSpace(tube1Id))
                        {
                            // A trailing R or L marks the ear side, so "T1R" and "T1L" both
                            // compare as "T1" and a left and right tube match.
                            if(tube1Id.EndsWith("R", System.StringComparison.OrdinalIgnoreCase) ||
                                tube1Id.EndsWith("L", System.StringComparison.OrdinalIgnoreCase))
                            {
                                tube1Id = tube1Id.Remove(tube1Id.Length - 1, 1);
                            }
                        }

                        if(!string.IsNullOrWhiteSpace(tube2Id))
                        {
                            if(tube2Id.EndsWith("R", System.StringComparison.OrdinalIgnoreCase) ||
                                tube2Id.EndsWith("L", System.StringComparison.OrdinalIgnoreCase))
                            {
                                tube2Id = tube2Id.Remove(tube2Id.Length - 1, 1);
                            }
                        }

                        // Two missing tube ids compare equal here, since both stay null.
                        areTheSame = tube1Id == tube2Id;
                    }

                    if(areTheSame && ventDomeProperty.CanSupportDomes)
                    {
                        // Dome size is compared only when the dome supports domes; a null size on
                        // either side makes them differ.
                        areTheSame = CompareFeatureIds(properties1.DomeSize, properties2.DomeSize);
                    }
                }
            }

            return areTheSame;
        }

        /// <summary>
        /// Map the featureValueIds since they are declared differently in FVS files.
        /// The featureValueIds have differ from DomeSize. or DomeSize vs X
        /// </summary>
        /// <returns>True/False is the featureValueIds are considered to be the same</returns>
        private static bool CompareFeatureIds(IFeatureValue fv1, IFeatureValue fv2)
        {
            if (fv1 == null || fv2 == null)
            {
                return false;
            }

            switch (fv1.FeatureValueId)
            {
                case "DomeSize.XS":
                    return fv2.FeatureValueId == "DomeSize.XS";
                // Millimetre and letter size ids are treated as aliases: 5MM equals S, 7MM equals
                // M and 10MM equals L, while XS and XL have no alias.
                case "DomeSize.5MM":
                case "DomeSize.S":
                    return fv2.FeatureValueId == "DomeSize.5MM" || fv2.FeatureValueId == "DomeSize.S";
                case "DomeSize.7MM":
                case "DomeSize.M":
                    return fv2.FeatureValueId == "DomeSize.7MM" || fv2.FeatureValueId == "DomeSize.M";
                case "DomeSize.10MM":
                case "DomeSize.L":
                    return fv2.FeatureValueId == "DomeSize.10MM" || fv2.FeatureValueId == "DomeSize.L";
                case "DomeSize.XL":
                    return fv2.FeatureValueId == "DomeSize.XL";
                default:
                    // Ids outside the known dome sizes must match exactly, with case-sensitive
                    // ordinal comparison.
                    return fv1.FeatureValueId == fv2.FeatureValueId;
            }

        
        }

        /// <summary>
        /// Information about the Dome
        /// </summary>
        public IFeatureValue Dome { get; } = dome;

        /// <summary>
        /// Information about the Tube
        /// </summary>
        public IFeatureValue Tube { get; } = tube;

        /// <summary>
        /// Information about the Dome size
        /// </summary>
        public IFeatureValue DomeSize { get; } = domeSize;

        public override string ToString()
        {
            return $"Dome: {Dome} Tube: {Tube} DomeSize: {DomeSize}";
        }
    }
}
