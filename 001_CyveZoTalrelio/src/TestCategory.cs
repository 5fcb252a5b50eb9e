/*
 * Defines TestCategory, a Category subclass whose only member is a parameterless constructor that
 * calls the base constructor, so it adds no state or behavior of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomControls.RibbonControl;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Talrelio.ViewModels;
using CyveZo.Talrelio.RibbonMenuHelpers;
using CyveZo.Fuse.UI.ControlPanel;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.UI.Pediatrics;
using CyveZo.Fuse.UI.Counseling;
using CyveZo.Fuse.UI.Satisfy;
using CyveZo.Fuse.UI.FittingControls.Views;
using CyveZo.Fuse.MultiMediaSounds;
using CyveZo.Fuse.Domain;

namespace CyveZo.Talrelio
{
    public class TestCategory : Category
    {
        /// <summary>
        /// All construction work is left to the base Category.
        /// </summary>
        public TestCategory()
            : base()
        { }
    }
}
