/*
 * Turns an ADLPropertiesBase into bytes and back, and exposes the validity status and a debug
 * dictionary.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesSerialization
    {
        byte[] Serialization(ADLPropertiesBase adlPropertiesDooku2);
        ADLPropertiesBase? DeSerialization(byte[] rawData);
        ValidStatus Valid { get; }

        Dictionary<string, object?>? DebugDataLogging { get; }
    }
}
