/*
 * Pairs a measurement type with a display name; the constructor rejects a null name, and both
 * values stay fixed afterwards.
 */
using System;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    public class MeasurementMode
    {
        public MeasurementMode(MeasurementType type, ObjectName displayName)
        {
            if (displayName == null)
                throw new ArgumentNullException("displayName");

            this.MeasurementType = type;
            this.DisplayName = displayName;
        }

        public MeasurementType MeasurementType { get; private set; }
        public ObjectName DisplayName { get; private set; }
    }
}
