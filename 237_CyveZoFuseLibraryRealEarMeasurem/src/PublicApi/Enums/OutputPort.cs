namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    /*
 * 0 (Internal speaker) / 1 (External speaker) / 2 (Line output left) / 3 (Line output right)
 * 
 * Default is 1. Only if stimulus type is either 2 (internal FFT stim.) or 3 (user defined node stimulus), 
 * this setting is used. When stim type is 0 (Sweep sine) or 1 (White noise), this setting is overruled). 
 * Not applicable to Auricaln F.F. Auricaln only defines Auricaln internal speaker.
 */
    public enum OutputPort : int
    {
        InternalSpeaker = 0,
        ExternalSpeaker = 1,
        LineOutputLeft = 2,
        LineOutputRight = 3
    }
}
