using System.ComponentModel.DataAnnotations;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>This type specifies the different available test signal programs</summary>
public enum TestProgramType
{
   // ReSharper disable InconsistentNaming
   // ReSharper disable UnusedMember.Global
   [Display(ShortName = "None")]
   None,

   /// <summary>
   /// Muted is pinned to 1, so the following members count on from it: FullOnGain is 2 and
   /// RefTestGainTCoil is 7. Inserting a member shifts every later value.
   /// </summary>
   [Display(ShortName = "Muted")]
   Muted =1,           // Muted

   [Display(ShortName = "FOG")]
   FullOnGain,          // Full on gain

   [Display(ShortName = "RefGain")]
   RefTestGain,          // Ref test gain

   [Display(ShortName = "FixedDir")]
   FixedDirectional,     // Fixed Directional

   [Display(ShortName = "OmniDir")]
   OmniDirectional,      // Omni directional

   /// <summary>
   /// The T coil variants keep the ShortName of their base program prefixed with T.
   /// </summary>
   [Display(ShortName = "TFOG")]
   FullOnGainTCoil,     // Full on gain T coil

   [Display(ShortName = "TRefGain")]
   RefTestGainTCoil,     // Ref test gain T coil
// ReSharper restore InconsistentNaming
// ReSharper restore UnusedMember.Global
};
