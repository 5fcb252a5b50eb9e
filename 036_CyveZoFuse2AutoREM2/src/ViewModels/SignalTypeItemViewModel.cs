/*
 * Ties the generic value-title item view model to TSignalType, adding no members of its own.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.Fuse2.Controls.Support;

namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class SignalTypeItemViewModel : GenericValueTitleItemViewModel<TSignalType>
    {
    }
}
