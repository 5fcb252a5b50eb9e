/*
 * A dictionary keyed by any enum value, so each category can use its own subtype enum.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    public class CounselingAudiogramsCollection : Dictionary<Enum, CounselingAudiogram>
    {
    }
}
