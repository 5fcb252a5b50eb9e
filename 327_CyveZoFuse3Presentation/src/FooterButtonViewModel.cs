/*
 * Non-generic footer button with an object payload that adds a FooterButtonType property, stored
 * through the base SetProperty helper.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Presentation
{
    public class FooterButtonViewModel : FooterButtonViewModel<object>, IFooterButtonViewModel
    {
        private FooterButtonType _FooterButtonType;
        public FooterButtonType FooterButtonType
        {
            get => _FooterButtonType;
            set => SetProperty(ref _FooterButtonType, value);
        }

        /// <summary>
        /// Outside this assembly, instances come from
        /// PresentationFactory.CreateFooterButtonViewModel.
        /// </summary>
        protected internal FooterButtonViewModel() { }
    }
}
