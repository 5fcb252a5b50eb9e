/*
 * View model for a quick link entry that holds a header string, a geometry and a command. The
 * constructor wires ActionCommand to the virtual Action method, which does nothing here, so
 * subclasses override Action to give the link its behavior. The region manager is stored and
 * exposed read-only for those subclasses.
 */
using System.Windows;

namespace CyveZo.Fuse2.UICommon
{
    using System.Windows.Input;

    using Prism.Commands;
    using Prism.Regions;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Theme;
    using CyveZo.XPlatform.Common;

    [System.CLSCompliant( false )]
    public class QuickLinkViewModel: BaseViewModel
    {
        #region Attributes

        private readonly IRegionManager _RegionManager;

        #endregion Attributes

        #region Properties
        public IRegionManager RegionManager
        {
            get => _RegionManager;
        }

        private ObjectName _ActionHeader;
        public ObjectName ActionHeader
        {
            get => _ActionHeader;
            // These setters do not call SetProperty, so changes made after a binding has read them
            // raise no change notification.
            set => _ActionHeader = value;
        }

        private Geometries _Geometry;
        public Geometries Geometry
        {
            get => _Geometry;
            set => _Geometry = value;
        }
        
        private ICommand _ActionCommand;
        public ICommand ActionCommand
        {
            get => _ActionCommand;
            set => _ActionCommand = value;
        }
        #endregion Properties

        #region Constructor(s)

        public QuickLinkViewModel()
            : this( null, null )
        { }

        public QuickLinkViewModel( IRegionManager regionManager, IStringServiceManager stringService )
            :base (stringService, null)
        {
            _RegionManager = regionManager;
            
            // Assigning ActionCommand later through its setter replaces this command, and Action
            // is then no longer invoked.
            ActionCommand = new DelegateCommand( Action );
        }
        #endregion Constructor(s)

        #region Methods

        #region Action

        public virtual void Action()
        {
        }

        #endregion Action

        #endregion Methods

    }
}
