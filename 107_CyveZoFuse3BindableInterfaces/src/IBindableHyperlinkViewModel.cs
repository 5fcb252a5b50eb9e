/*
 * A span of inlines that also carries a command, its parameter and a navigation Uri.
 */
using System;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableHyperlinkViewModel : IBindableSpanViewModel, IBindableSubscription
    {
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
        Uri NavigateUri { get; set; }
    }
}
