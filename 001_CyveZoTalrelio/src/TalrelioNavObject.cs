/*
 * Base navigation node for this application. It turns off container objects and watches its own
 * SelectedChild changes. When the selection changes, it moves keyboard focus to its container and
 * then to the new child's container, and asks WPF to re-query command availability.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Forms.Integration;
using System.Windows.Controls;
using TSG = CyveZo.Fuse.UI.TSG;

using CustomControls = CyveZo.Fuse.UI.CustomControls;
using Common = CyveZo.Fuse.Common;
using Noah4 = CyveZo.Fuse.Hosts;
using FittingControls = CyveZo.Fuse.UI.FittingControls;
using Pediatrics = CyveZo.Fuse.UI.Pediatrics;
using Counseling = CyveZo.Fuse.UI.Counseling;
using Window = System.Windows.Window;
using SC = System.Collections;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Counseling;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.Services;
using CyveZo.Fuse.Library.UndoRedo;

namespace CyveZo.Talrelio
{
	public class TalrelioNavObject : NavigationObject
	{
		public TalrelioNavObject()
			: base()
		{
			IsUsingContainerObjects = false;
			PropertyChanged += OnPropertyChanged;
		}

		public TalrelioNavObject(ObjectName name, Object destination, TalrelioNavObject parent, ContentControl container)
			: this()
		{
			Name = name;  
			Destination = destination;
			Parent = parent;
			Container = container;
			ToolTipText = new ObjectName();
			ID = string.Empty;
			Type = string.Empty;
			IsUsingContainerObjects = false;
		}

		public string ImageId { get; set; }

		public override string ToString()
		{
			return Name.StringValue;
		}

		private NavigationObject GetTopParent()
		{
			NavigationObject navObj = null;
			if (this != null)
			{
				for (NavigationObject parent = Parent; parent != null; parent = parent.Parent)
				{
					navObj = parent;
				}
			}
			return navObj;
		}
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "SelectedChild")
			{
				if (Container != null)
				{
					// Focusing this node's container first and the child's second leaves focus on
					// the child's container whenever it has one.
					Container.Focus();
				}
				if (SelectedChild != null && SelectedChild.Container != null)
				{
					SelectedChild.Container.Focus();
				}
				// Makes command bindings re-evaluate CanExecute for the new selection.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		protected override void ReleaseManagedResources()
		{
			base.ReleaseManagedResources();
			// Detaches the self-subscription added in the constructor.
			PropertyChanged -= OnPropertyChanged;
		}
	}
}
