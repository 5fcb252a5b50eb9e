/*
 * Finds a product identifier by reflection: the product assembly is loaded, a type named
 * HearingInstrument is looked up, and its static DetectProductIdentification is called with the
 * channel. Null comes back if either is missing; otherwise the result is tagged with its side and
 * appended to nodes.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.ResourceManaging;
using System.Reflection;

namespace CyveZo.Ratatosk.Communication
{
    public static class CustomHearingInstrumentDetector
    {
        public static IProductIdentifier DetectProductIdentification(Channel channel, Side side, List<IProductIdentifier> nodes)
        {
            // Find the HearingInstrument
            var type = ResourceManager.LoadAssembly("CyveZo.Ratatosk.Product").GetTypes()
                                      .FirstOrDefault(t => t.Name == "HearingInstrument");

            if (type == null)
                return null;

            var staticMethod = type.GetMethod("DetectProductIdentification");
            if (staticMethod == null)
                return null;

            var identifier = (IProductIdentifier)staticMethod.Invoke(null, new object[]{channel});
            // GetSetMethod(true) also returns a non-public setter, so DetectedSide can be written
            // even when its setter is private.
            identifier.GetType().GetProperty("DetectedSide").GetSetMethod(true).Invoke(identifier, new object[]{side});
            nodes.Add(identifier);
            return identifier;
        }
    }
}
