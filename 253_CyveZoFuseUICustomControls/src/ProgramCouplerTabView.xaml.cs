using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The fitting page's program tabs (used by the fit page and the program
    /// dialogs): a tab for each program place with a program, the instruments' programs first, then the
    /// accessory programs; selecting one makes its programs the instruments' current ones between
    /// BeginProgramChange and EndProgramChange. Below them the tools' frame; beside them the accessory pages' buttons.
    /// </summary>
    public partial class ProgramCouplerTabView : UserControl, IDisposable
    {
        private ISession _Session;
        private IFrameWorkController _FrameWorkController;
        private IStringServiceManager _StringServiceManager;
        private bool _IsUpdatingTabs;

        public event EventHandler BeginProgramChange;
        public event EventHandler EndProgramChange;
        public event EventHandler ToolsFrameRefreshHandler;
        public event RoutedEventHandler AccessoryUpdaterClick;
        public event RoutedEventHandler UniteAccessoriesClick;
        public event RoutedEventHandler BlueToothSmartDevicesClick;

        public ProgramCouplerTabView()
        {
            InitializeComponent();
        }

        public ProgramCouplerController ControllerReal { get; private set; }

        public ProgramCouplerController ControllerAccessories { get; private set; }

        public ProgramCoupler SelectedCoupler
        {
            get { return ProgramTabs.SelectedItem as ProgramCoupler; }
        }

        public void Initialize(ISession session, IFrameWorkController frameWorkController, IStringServiceManager strManager)
        {
            if (session == null)
                throw new ArgumentNullException("session", "The program tabs need the session.");
            if (strManager == null)
                throw new ArgumentNullException("strManager", "String Manager cannot be null");

            _Session = session;
            _FrameWorkController = frameWorkController;
            _StringServiceManager = strManager;
            ReleaseControllers();
            ControllerReal = new ProgramCouplerController(session, strManager, ProgramType.Real);
            ControllerAccessories = new ProgramCouplerController(session, strManager, ProgramType.Accessory);
            ControllerReal.CouplerSelected += OnCouplerSelected;
            ControllerAccessories.CouplerSelected += OnCouplerSelected;
            ControllerAccessories.CouplersChanged += OnCouplersChanged;
            UpdateTabs();
        }

        /// <summary>
        /// Couples the instruments' programs again (after a connection, a read or a new product) and shows them.
        /// </summary>
        public void Initialize()
        {
            if (_Session == null)
                return;
            ControllerReal.Refresh();
            ControllerAccessories.Refresh();
            UpdateTabs();
        }

        /// <summary>
        /// The tabs: each place with a program; the one holding the instruments' current program selected.
        /// </summary>
        private void UpdateTabs()
        {
            _IsUpdatingTabs = true;
            try
            {
                List<ProgramCoupler> couplers = ControllerReal.Couplers.Where(c => c.IsActive).ToList();
                if (ControllerAccessories.IsEnabled)
                    couplers.AddRange(ControllerAccessories.Couplers.Where(c => c.IsActive));
                ProgramTabs.ItemsSource = couplers;
                ProgramCoupler current = couplers.FirstOrDefault(IsCurrent);
                foreach (ProgramCoupler coupler in couplers)
                    coupler.IsSelected = coupler == current;
                ProgramTabs.SelectedItem = current;
            }
            finally
            {
                _IsUpdatingTabs = false;
            }
        }

        private bool IsCurrent(ProgramCoupler coupler)
        {
            return IsCurrent(coupler.LeftSlot, EarSide.LEFT_EAR) || IsCurrent(coupler.RightSlot, EarSide.RIGHT_EAR);
        }

        private bool IsCurrent(ProgramSlot slot, EarSide side)
        {
            ActiveProduct product = _Session.GetActiveProduct(side);
            return slot != null && slot.IsActive && product != null && product.CurrentProgram == slot.Program;
        }

        private void OnProgramTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdatingTabs || SelectedCoupler == null)
                return;
            SelectedCoupler.IsSelected = true;
        }

        /// <summary>
        /// A place selected: the other kind's selection cleared, and its programs made the current ones.
        /// </summary>
        private void OnCouplerSelected(object sender, EventArgs e)
        {
            ProgramCoupler coupler = sender as ProgramCoupler;
            if (coupler == null || _IsUpdatingTabs)
                return;

            ProgramCouplerController other = coupler.ProgramType == ProgramType.Accessory ? ControllerReal : ControllerAccessories;
            other.Couplers.ForEach(c => c.IsSelected = false);

            if (BeginProgramChange != null)
                BeginProgramChange(this, EventArgs.Empty);
            try
            {
                SetCurrentProgram(coupler.LeftSlot, EarSide.LEFT_EAR);
                SetCurrentProgram(coupler.RightSlot, EarSide.RIGHT_EAR);
            }
            finally
            {
                if (EndProgramChange != null)
                    EndProgramChange(this, EventArgs.Empty);
            }
            if (ToolsFrameRefreshHandler != null)
                ToolsFrameRefreshHandler(this, EventArgs.Empty);
        }

        private void SetCurrentProgram(ProgramSlot slot, EarSide side)
        {
            ActiveProduct product = _Session.GetActiveProduct(side);
            if (product != null && slot != null && slot.IsActive)
                product.CurrentProgram = slot.Program;
        }

        private void OnCouplersChanged(object sender, EventArgs e)
        {
            if (!_IsUpdatingTabs)
                UpdateTabs();
        }

        private void OnAccessoryUpdaterClick(object sender, RoutedEventArgs e)
        {
            if (AccessoryUpdaterClick != null)
                AccessoryUpdaterClick(this, e);
        }

        private void OnUniteAccessoriesClick(object sender, RoutedEventArgs e)
        {
            if (UniteAccessoriesClick != null)
                UniteAccessoriesClick(this, e);
        }

        private void OnBlueToothSmartDevicesClick(object sender, RoutedEventArgs e)
        {
            if (BlueToothSmartDevicesClick != null)
                BlueToothSmartDevicesClick(this, e);
        }

        private void ReleaseControllers()
        {
            if (ControllerReal != null)
            {
                ControllerReal.CouplerSelected -= OnCouplerSelected;
                ControllerReal.Dispose();
                ControllerReal = null;
            }
            if (ControllerAccessories != null)
            {
                ControllerAccessories.CouplerSelected -= OnCouplerSelected;
                ControllerAccessories.CouplersChanged -= OnCouplersChanged;
                ControllerAccessories.Dispose();
                ControllerAccessories = null;
            }
        }

        public void Dispose()
        {
            ReleaseControllers();
            if (ToolsNavigationFrame != null)
            {
                ToolsNavigationFrame.Dispose();
            }
        }
    }
}
