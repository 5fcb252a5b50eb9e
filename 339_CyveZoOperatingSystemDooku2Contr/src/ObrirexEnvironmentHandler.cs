/*
 * Mapping handler for the Obrirex brand, loading its environment name-to-id table from
 * configuration when constructed.
 */
using System;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    internal sealed class ObrirexEnvironmentHandler : EnvironmentIdMappingHandler
    {
        internal ObrirexEnvironmentHandler(string platformName) : base(platformName)
        {
            Brand = "Obrirex";
            SetMapping();
        }
    }
}
