/*
 * Lowers the NoiseTracker setting of one ear's current program by one step: it reads the current
 * value through FeaturesHandler, finds the next lower value among those the active product's
 * program offers, and writes it back through FeaturesHandler. If any lookup comes back empty,
 * nothing changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI;

internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
{
    private async Task ApplyNoiseTrackerPerEnvAsync(EarSide side)
    {
        // Without an active product on that side there is no program to search.
        var activeProduct = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;
        if (activeProduct == null)
        {
            return;
        }

        var currentNtValue = FeaturesHandler.GetCurrentProgramFeatureValue(side, "NoiseTracker") as FeatureValue;
        if (currentNtValue == null)
        {
            return;
        }

        string? targetValueId = null;

        // Off and any unlisted value fall to the default case and return, so Off stays Off; for
        // example, Medium becomes Mild.
        switch (currentNtValue.FeatureValueId)
        {
            case "Strong":
                targetValueId = "Medium";
                break;
            case "Medium":
                targetValueId = "Mild";
                break;
            case "Mild":
                targetValueId = "Off";
                break;
            default:
                return;
        }

        if (targetValueId == null)
        {
            return;
        }

        int programIndex = GetCurrentProgramIndex(side);
        var program = activeProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Fuse2.Domain.Program;
        var featureOnProgram = program != null ? program.Features.FirstOrDefault(f => f.FeatureID == "NoiseTracker") : null;
        if (featureOnProgram == null)
        {
            return;
        }

        // The new value must come from the program's own value list, so a program lacking the
        // target step keeps its setting.
        var newNtValue = featureOnProgram.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == targetValueId);
        if (newNtValue == null)
        {
            return;
        }

        await FeaturesHandler.SetFeatureOnCurrentProgram(side, "NoiseTracker", newNtValue, false);
    }
}
