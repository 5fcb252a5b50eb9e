/*
 * Lets a check box's content be set from a plain value of type T: SetContent wraps the value in a
 * content-control view model, creating the wrapper only on first use.
 */
namespace CyveZo.Fuse3.Bindable
{
    public class BindableSimpleCheckBoxViewModel<T> :
        BindableCheckBoxViewModel<Interfaces.IBindableContentControlViewModel<T>>,
        Interfaces.IBindableSimpleCheckBoxViewModel<T>
    {
        #region Constructors

        protected internal BindableSimpleCheckBoxViewModel()
        {
        }

        #endregion

        #region PUBLIC

        public void SetContent(T content)
        {
            // When a wrapper is already assigned, only its inner Content changes, so references to
            // that wrapper stay valid and observe the update.
            if (this.Content is not null)
            {
                this.Content.Content = content;
            }
            else
            {
                this.Content =
                    new BindableContentControlViewModel<T>
                    {
                        Content = content
                    };
            }
        }

        #endregion
    }
}
