/*
 * Holds shared dialog state for both sides: noise tracker combo features, dummy programs, per-side
 * change flags and a fitting context. Callers change the active and saved flags only through the
 * setter methods. Saving with true notifies subscribers of the current feature pair.
 */
using System;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.AdvancedFeatures.Models;
public class NoiseTrackerDialogContext
{
    public event EventHandler<EventArgs<SingleSideComboFeature, SingleSideComboFeature>>? NoiseTrackerValueChanged;

    public SingleSideComboFeature? LeftNoiseTrackerFeature { get; set; }
    public SingleSideComboFeature? RightNoiseTrackerFeature { get; set; }

    public IDummyUIProgram RightDummyProgram { get; set; }
    public IDummyUIProgram LeftDummyProgram { get; set; }

    public bool IsActive { get; private set; }

    public bool IsSaved { get; private set; }

    public bool IsValueChangedClassifiersRight { get; set; }

    public bool IsValueChangedClassifiersLeft { get; set; }

    public FittingContext RegionContext { get; set; }

    public void SetIsActive(bool value)
    {
        IsActive = value;
    }

    public void SetIsSaved(bool value)
    {
        IsSaved = value;
        // Passing false only clears the flag and raises no event.
        if (IsSaved)
        {
            // The pair is passed right first, then left, and either feature may still be null.
            NoiseTrackerValueChanged?.Invoke(this, new EventArgs<SingleSideComboFeature, SingleSideComboFeature>(RightNoiseTrackerFeature, LeftNoiseTrackerFeature));
        }
    }
}
