using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.UICommon;
using Unity;

namespace CyveZo.Fuse2.Theming.ViewModels.Support
{
    /// <summary>
    /// A theming page's view model: it takes the tool's shared context, whose save, load and
    /// user-mode commands run its own Save, Load and UserMode.
    /// </summary>
    public class RegionContextBaseViewModel : BaseViewModel
    {
        private readonly ICommand _SaveCommand;
        private readonly ICommand _LoadCommand;
        private readonly ICommand _UserModeCommand;
        private ThemingContext _RegionContext;

        public RegionContextBaseViewModel()
        {
            _SaveCommand = new DelegateCommand<string>(p => _ = Save(p));
            _LoadCommand = new DelegateCommand<string>(p => _ = Load(p));
            _UserModeCommand = new DelegateCommand<UserModes?>(UserMode);
        }

        /// <summary>
        /// The context the theming tool shares with its pages (one for the tool).
        /// </summary>
        [Dependency]
        public ThemingContext RegionContext
        {
            get { return _RegionContext; }
            set
            {
                if (SetProperty(ref _RegionContext, value) && value != null)
                {
                    value.RegisterSaveCommand(_SaveCommand);
                    value.RegisterLoadCommand(_LoadCommand);
                    value.RegisterUserCommand(_UserModeCommand);
                }
            }
        }

        public virtual Task Save(string path)
        {
            return Task.CompletedTask;
        }

        public virtual Task Load(string path)
        {
            return Task.CompletedTask;
        }

        public virtual void UserMode(UserModes? userMode)
        {
        }

        /// <summary>
        /// Shows each resource whose user mode is at or below the given one; a list is visible
        /// when any of its resources is (one flag a list, in order).
        /// </summary>
        protected bool[] SetVisibilityOnLists<T>(UserModes userMode, params IEnumerable<ResourceViewModel<T>>[] lists)
        {
            var out_visibilities = new bool[lists.Length];

            for (int i = 0; i < lists.Length; i++)
            {
                foreach (var viewModel in lists[i] ?? Enumerable.Empty<ResourceViewModel<T>>())
                {
                    if (viewModel != null)
                    {
                        viewModel.IsVisible = viewModel.UserMode <= userMode;
                        out_visibilities[i] |= viewModel.IsVisible;
                    }
                }
            }

            return out_visibilities;
        }

        protected bool SetVisibilityOnList<T>(UserModes userMode, IEnumerable<ResourceViewModel<T>> list)
        {
            return SetVisibilityOnLists(userMode, list)[0];
        }
    }
}
