/*
 * Models one row of an LED demo tree, with left and right on switches and a play command per side.
 * A parent item, built from a title alone, passes each change of a side's switch down to its
 * Children. A parent child always follows the switch, while a leaf follows only if it has a
 * command id for that side and is forced off otherwise. A leaf copies its parent's current switch
 * state when built, and its play commands pass the side and that side's id to PlayLedDemo.
 */
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Mvvm;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public class LedItemViewModel : BindableBase
    {
        private bool _IsLeftSideOn;
        private bool _IsRightSideOn;
        private ObjectName _Title;

        /// <summary>
        /// True only for items built by the title-only constructor; such children always take the
        /// value passed down.
        /// </summary>
        private bool IsParent { get; set; }

        private string LeftLedPlayCommandId { get; set; }

        private string RightLedPlayCommandId { get; set; }
        
        public ICommand PlayRightSideCommand { get; set; }
        
        public ICommand PlayLeftSideCommand { get; set; }

        private IFittingAPIFeaturesHandler Features { get; set; }

        public bool IsLeftSideConnected { get; set; }
        
        public bool IsRightSideConnected { get; set; }
        
        public bool IsRightSideOn
        {
            get => _IsRightSideOn;
            set
            {
                // The cascade runs only when the value changed, so repeating a value does not
                // reset children. Example: parent right set to true, a leaf without a right id
                // gets false.
                if(SetProperty(ref _IsRightSideOn, value) &&
                   Children?.Any() == true)
                {
                    foreach(LedItemViewModel child in Children)
                    {
                        child.IsRightSideOn = value && (child.IsParent || child.IsRightSideConnected);
                    }
                }
            }
        }
        
        public bool IsLeftSideOn
        {
            get => _IsLeftSideOn;
            set
            {
                if(SetProperty(ref _IsLeftSideOn, value) &&
                   Children?.Any() == true)
                {
                    foreach(LedItemViewModel child in Children)
                    {
                        child.IsLeftSideOn = value && (child.IsParent || child.IsLeftSideConnected);
                    }
                }
            }
        }

        public ObservableCollection<LedItemViewModel> Children { get; set; }

        public ObjectName Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        public LedItemViewModel(ObjectName title)
        {
            Title = title;
            IsParent = true;
            Children = new ObservableCollection<LedItemViewModel>();
        }

        public LedItemViewModel(LedItemViewModel parent, ObjectName title, string leftLedCommandId, string rightLedCommandId, IFittingAPIFeaturesHandler features)
        {
            IsParent = false;
            Title = title;
            Children = new ObservableCollection<LedItemViewModel>();
            LeftLedPlayCommandId = leftLedCommandId;
            RightLedPlayCommandId = rightLedCommandId;

            // A null command id marks that side as having no LED, which keeps its switch off both
            // here and in later cascades.
            IsRightSideConnected = rightLedCommandId != null;
            IsLeftSideConnected = leftLedCommandId != null;

            // Copies the parent's state at creation; this item's Children are still empty, so no
            // cascade runs.
            IsRightSideOn = IsRightSideConnected ? parent.IsRightSideOn : false;
            IsLeftSideOn = IsLeftSideConnected ? parent.IsLeftSideOn : false;

            PlayRightSideCommand = new DelegateCommand(() => OnPlayRightSide().Await());
            PlayLeftSideCommand = new DelegateCommand(() => OnPlayLeftSide().Await());

            // Assigned after the commands are built; the commands read Features only when
            // executed.
            Features = features;
        }

        private Task OnPlayRightSide()
        {
            return Features.PlayLedDemo(EarSide.Right, RightLedPlayCommandId);
        }

        private Task OnPlayLeftSide()
        {
            return Features.PlayLedDemo(EarSide.Left, LeftLedPlayCommandId);
        }
    }
}
