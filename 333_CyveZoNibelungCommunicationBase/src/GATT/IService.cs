/*
 * Describes a discovered GATT service: its type, the handle range it spans, the services it
 * includes and its characteristics.
 */
using System;
using System.Diagnostics;

using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.GATT
{
    public interface IService : IGattEntityBase
                                , IEquatable<IService>
    {
        ServiceType ServiceType { get; }

        AttributeHandle StartHandle { get; }

        AttributeHandle ServiceEndHandle { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ServiceCollection IncludedServices { get; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CharacteristicsCollection Characteristics { get; }
    }

    /// <summary>
    /// Unknown is the zero value, so an unset ServiceType reads as Unknown.
    /// </summary>
    public enum ServiceType
    {
        Unknown,
        Primary,
        Secondary,
    }
}
