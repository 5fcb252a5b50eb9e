using Prism.Ioc;
using CyveZo.Fuse2.InSitu.Views.Dialogs;

namespace CyveZo.Fuse2.InSitu
{
    /// <summary>
    /// InSituModule's registrations: the menu provider and the dialogs the in-situ
    /// view models open by name; the views' view models take only the start's registrations.
    /// </summary>
    public partial class InSituModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<IInsituMenuProvider, InsituMenuProvider>();
            containerRegistry.RegisterDialog<DialogAudiometryView>("DialogAudiometry");
            containerRegistry.RegisterDialog<DialogAutoFitWarningView>("DialogAutoFitWarning");
            containerRegistry.RegisterDialog<DialogFittingWarningView>("DialogFittingWarning");
            containerRegistry.RegisterDialog<DialogExtendedRangeView>("DialogExtendedRange");
        }
    }
}
