/*
 * Describes one program by its index, an array of gain offsets, an environment name and its
 * features.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse3.Shared.Common
{
    public class ProgramModel : IProgramModel
    {
        public short ProgramIndex { get; set; }

        public short[] GainOffsets { get; set; }

        public string Environment { get; set; }

        public ICollection<IFeatureModel> Features { get; set; }
    }
}
