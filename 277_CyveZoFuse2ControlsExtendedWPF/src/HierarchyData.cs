using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.Controls.Extended.WPF
	{
	/// <summary>
	/// Attached to an item in a TreeView (and to it's view model).  Provides all the base 
	/// functionality that an item in a TreeView node needs
	/// </summary>
	public class HierarchyData	: Prism.Mvvm.BindableBase
		{

		/// <summary>
		/// These back the notifying properties. SetProperty raises PropertyChanged only when the
		/// value actually changes.
		/// </summary>
		private bool _IsSelected;
		private bool _IsExpanded;

		#region Properties
		/// <summary>
		/// Parent, Children and Level raise no change notification and are not kept consistent with
		/// each other here.
		/// </summary>
		public HierarchyData Parent {get; set;}

		public object Value {get; set;}

		public IEnumerable<HierarchyData> Children { get; set;}


		public int Level { get; set; }

		public bool HasChildren
				{
				get
						{
						if( this.Children == null)
								return false;
						// A null collection counts as having no children. Any reads only the first
						// element, but a lazy sequence is started again on every call.
						return this.Children.Any();
						}
				}

		public bool IsSelected
				{
				get
						{
						return this._IsSelected;
						}

				set
						{
						this.SetProperty(ref this._IsSelected, value);
						}
				}

		public bool IsExpanded
				{
				get
						{
						return this._IsExpanded;
						}

				set
						{
						this.SetProperty(ref this._IsExpanded, value);
						}
				}
		#endregion

		}
	}
