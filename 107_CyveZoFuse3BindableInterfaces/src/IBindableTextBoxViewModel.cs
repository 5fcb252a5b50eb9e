/*
 * Text box contract: line and length limits, text with changed and input command pairs, a
 * shift-enter flag, a nullable focus flag, and a validation function that is read through the
 * property and replaced only by awaiting UpdateTextValidation.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableTextBoxViewModel : IBindableControlViewModel
    {
        int MaxLength { get; set; }
        int MaxLines { get; set; }
        int MinLines { get; set; }
        string Text { get; set; }
        ICommand TextChangedCommand { get; set; }
        object TextChangedCommandParameter { get; set; }
        ICommand TextInputCommand { get; set; }
        object TextInputCommandParameter { get; set; }
        bool IsShiftEnterForNewLineEnable { get; set; }
        Func<string, string> TextValidationFunction { get; }
        Task UpdateTextValidation(Func<string, string> textValidationFunction);
        bool? FocusUpdate { get; set; }
    }
}
