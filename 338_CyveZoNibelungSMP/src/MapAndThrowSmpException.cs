/*
 * Delegate type that takes an SmpOpcode and a ConnectionHandle and returns nothing.
 */
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP
{
    public delegate void MapAndThrowSmpException(
        SmpOpcode smpOpcode,
        ConnectionHandle connectionHandle);
}
