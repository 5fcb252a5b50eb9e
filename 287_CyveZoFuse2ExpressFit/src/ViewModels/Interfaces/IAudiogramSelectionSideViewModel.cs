/*
 * A per-ear audiogram selection view model. It exposes a chart, a combo box of
 * AudiogramOptionViewModel choices, a settable EarSide and a read-only in-situ flag. It also
 * implements ILazyInitializable.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using IBaseViewModel = CyveZo.Fuse3.Presentation.Interfaces.IBaseViewModel;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces
{
    public interface IAudiogramSelectionSideViewModel : IBaseViewModel, IStringServiceViewModel, ILazyInitializable
    {
        IAudiogramChartViewModel AudiogramChartViewModel { get; set; }
        IBindableSimpleComboBoxViewModel<AudiogramOptionViewModel> AudiogramOptionsComboBoxViewModel { get; set; }
        EarSide Side { get; set; }
        bool IsInsituSelected { get; }
    }
}
