// Signal+
extern alias signalplus;
using signalplus::MathNet.Numerics;
using signalplus::MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The default filter has 16 B values, each with magnitude below 1, and an A of {1}, so it
    /// passes the validator below.
    /// </summary>
    [Property("OwnVoicePickupBeamformerCoefficients", typeof(FilterCoefficients), FromConfiguration = true, DefaultValue = @"{0.0168770175077500,-0.0257319854567950,0.0270945948289550,-0.0397767934498580,0.0468400684546120,-0.0714716634023210,0.103654320319365,-0.203657645544078,0.770851469625899,0.425941149840501,-0.158147923896435,0.0788203110282260,0.167090340135456,-0.107492114942985,0.00528490694359500,0.0686556678159750},{1}", IsVisibleOn = "SoundProcessing", CustomSerializerType = typeof(FilterCoefficientsSerializer))]
    public class OwnVoicePickup : BlackboardComponent
    {
        /// <summary>
        /// Bound to the property by its name; it rejects a value by throwing
        /// PropertyValidationException. Only the B coefficients are checked, so A is not validated
        /// here.
        /// </summary>
        [PropertyValidator("OwnVoicePickupBeamformerCoefficients")]
        public static void ValidateBeamformerCoefficients(FilterCoefficients ownVoicePickupBeamformerCoefficients)
        {
            // The length must be exactly 16, so 15 or 17 values are rejected.
            if (ownVoicePickupBeamformerCoefficients.B.Length != 16)
            {
                throw new PropertyValidationException(string.Format("The OwnVoicePickupBeamformerCoefficients shall have a length equal to {0}", 16));
            }

            // Magnitudes are compared strictly, so exactly -1 or 1 is accepted, while -1.2 gives
            // 1.2 and is rejected.
            if (Matlab.abs(ownVoicePickupBeamformerCoefficients.B).Any(s => s > 1))
            {
                throw new PropertyValidationException("The OwnVoicePickupBeamformerCoefficients shall have a shall be in range of -1 to 1");
            }
        }
    }
}
