/*
 * Titled list of light pattern entries, each pairing an ObjectName with an IconTypes value. Both
 * properties start null.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse3.IconPack;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.Models
{
   public  class LEDLightPatternListModel
    {
        public ObjectName LightPatternTitle { get; set; }

        public List<Tuple<ObjectName,IconTypes>> LEDLightPatternList { get; set; }

    }
}
