/*
 * Defines a list of measurement types, the per-point status codes, and a measurement type enum
 * whose ten members match TCurveTypeCode 0 to 9 by name and value.
 */
using System;
using System.Collections.Generic;

namespace Privevex.IMC2.DataDefinitions
{
    [Serializable]
    public struct MeasurementTypes
    {
        public IEnumerable<TMeasurementType> MeasTypes;
    }

    /// <summary>
    /// Backed by short rather than int; its zero member, Unknown, is what a new MeasurementPoint
    /// holds.
    /// </summary>
    public enum TPointStatus : short
    {
        Unknown         = 0,
        Normal          = 1,
        AlwaysResponse  = 2,
        NoResponse      = 3,
        NotMeasurable   = 4,
        DidNotTest      = 5,
        CouldNotTest    = 6,
        Other1          = 7,
    }

    public enum TMeasurementType : int
    {
        REUR            = 0,
        REOR            = 1,
        REAR            = 2,
        REUG            = 3,
        REIG            = 4,
        REAG            = 5,
        MPO             = 6,
        Occlusion       = 7,
        RECD_RER        = 8,
        RECD_CR         = 9,
    }
}
