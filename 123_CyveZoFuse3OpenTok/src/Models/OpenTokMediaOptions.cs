/*
 * Carries capture settings for audio and video; every setting except FrameRate is nullable, so an
 * unset value stays distinct from a chosen one, and ToString prints all eight as name-value pairs.
 */
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

public class OpenTokMediaOptions
{
    public string? AudioSource { get; set; }
    public bool? EnableStereo { get; set; }
    public bool? DisableAudioProcessing { get; set; }
    public OpenTokFacingMode? FacingMode { get; set; }
    public int FrameRate { get; set; }
    public OpenTokResolution? MaxResolution { get; set; }
    /// <summary>
    /// Qualified with Common, so this can be a different type from MaxResolution, which resolves
    /// inside the Models namespace first.
    /// </summary>
    public Common.OpenTokResolution? Resolution { get; set; }
    public string? VideoSource { get; set; }
    
    public OpenTokMediaOptions()
    {
        // FrameRate is a plain int, so it gets 30 here rather than an unset state; callers
        // assigning it replace this default.
        FrameRate = 30;
    }

    public override string ToString()
    {
        return  $"{nameof(AudioSource)}: {AudioSource} | " +
                $"{nameof(EnableStereo)}: {EnableStereo} | " +
                $"{nameof(DisableAudioProcessing)}: {DisableAudioProcessing} | " +
                $"{nameof(FacingMode)}: {FacingMode} | " +
                $"{nameof(FrameRate)}: {FrameRate} | " +
                $"{nameof(MaxResolution)}: {MaxResolution} | " +
                $"{nameof(Resolution)}: {Resolution} | " +
                $"{nameof(VideoSource)}: {VideoSource}";
    }
}
