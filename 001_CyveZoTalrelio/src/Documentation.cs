/*
 * Navigation entry that holds a document title and clears it when its managed resources are
 * released.
 */
using Common = CyveZo.Fuse.Domain.Interfaces;
using CustomControls = CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Talrelio
{
	public class Documentation : TalrelioNavObject
	{
		public string DocTitle { get; set; }

		protected override void ReleaseManagedResources()
		{
 			base.ReleaseManagedResources();
			DocTitle = null;
		}
	}
}
