/*
 * Lets a button's content be set from a plain value of type T: SetContent wraps the value in a
 * content-control view model and reuses the wrapper once one exists.
 */
namespace CyveZo.Fuse3.Bindable
{
    public class BindableSimpleButtonViewModel<T> :
        BindableButtonViewModel<Interfaces.IBindableContentControlViewModel<T>>,
        Interfaces.IBindableSimpleButtonViewModel<T>
    {
        #region Constructors

        protected internal BindableSimpleButtonViewModel()
        {
        }

        #endregion

        #region PUBLIC

        public void SetContent(T content)
        {
            // Updating the existing wrapper keeps the same object, so anything already holding it
            // sees the new value; a wrapper is created only when Content is null.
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
