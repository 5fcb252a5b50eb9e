/*
 * Derives the AFGC model-data properties from the selected shadow mode and the input mode. Three
 * static transformations look up the DfsMode entry whose Name matches the shadow mode and copy its
 * AfgcEnable or AfgcMode flag. The feedback reference gain recipe is derived from the input mode
 * alone. The loop-gain recipe string produced here, "Enable" or "Disable", is what
 * AfgcFixedDfsParamEncoder checks before computing any gains.
 */
using System;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{    
    [Property("AfgcHeadroomBound", typeof(int), FromConfiguration = true, IsShared = true, DefaultValue = 14, MinValue = 0, MaxValue = 30, Description = "Maximum headroom expected from the feedback canceler")]

    [ModelDataProperties(
        "AfgcFeedbackReferenceGainRecipe",
        "AfgcEnable",
        "AfgcModeRecipe",
        "AfgcLoopGainRecipe"
        )]
    
    public class Afgc : BlackboardComponent
    {
        [PropertyTransformation]
        public static void SetActualAfgcFeedbackReferenceGainRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, string inputMode, out string afgcFeedbackReferenceGainRecipe)
        {
            var mode = DfsEnableMode.CheckInputMode(inputMode);
            if (mode == DfsEnableMode.InputType.None)
            {
                // An input mode that CheckInputMode reports as None falls back to Microphone, so
                // the recipe string is never "None".
                mode = DfsEnableMode.InputType.Microphone;
            }
            afgcFeedbackReferenceGainRecipe = mode.ToString();
        }

        [PropertyTransformation]
        public static void SetActualAfgcEnableRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out bool afgcEnable)
        {         
            // Single throws unless exactly one entry has this name; the same lookup is repeated in
            // the next two methods.
            afgcEnable = dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfgcEnable;
        }

        [PropertyTransformation]
        public static void SetActualAfgcModeRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out string afgcModeRecipe)
        {               
            afgcModeRecipe = dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfgcMode;
        }        

        [PropertyTransformation]
        public static void SetAfgcFixedDfsParamEncoder(string afxdfsShadowMode, DfsMode[] dfsModes, out string afgcLoopGainRecipe)
        {    
            afgcLoopGainRecipe = dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfgcEnable ? "Enable" : "Disable";
        }      
    }
}
