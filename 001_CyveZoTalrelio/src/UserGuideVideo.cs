using System;
using CustomControls = CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// Navigation entry for a video guide with its title and length.
	/// </summary>
	public class UserGuideVideo : TalrelioNavObject
	{
		public string VideoTitle { get; set; }
		public TimeSpan VideoLength { get; set; }

		protected override void ReleaseManagedResources()
		{
 			base.ReleaseManagedResources();
			// Only the title is cleared; VideoLength is a value type and needs no release.
			VideoTitle = null;
		}
	}
}
