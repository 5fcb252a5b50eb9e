/*
 * Builds on BaseViewModel: Initialize runs the base setup, then passes AddStrings the type of a
 * private nested class holding one string constant.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class RecommendedLegendViewModel : BaseViewModel
{
    public RecommendedLegendViewModel(IStringServiceManager stringService) : base(stringService, null)
    {

    }

    public override void Initialize()
    {
        base.Initialize();

        // The nested class is passed as a type rather than as values.
        AddStrings(typeof(RuntimeStrings));
    }

    private static class RuntimeStrings
    {
        public const string Recommended = "10870";
    }
}
