/*
 * View model for a dialog that copies the "Title" dialog parameter into its Title, then passes all
 * parameters to the optional DialogOpened callback before the base handling runs.
 */
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Presentation;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.WebHost
{
    public class PartialWebComponentViewModel : BaseViewModel
    {
        public Action<IDialogParameters> DialogOpened { get; set; }

        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            Title = parameters.GetValue<string>("Title");

            DialogOpened?.Invoke(parameters);

            return base.OnDialogOpened(parameters);
        }
    }
}
