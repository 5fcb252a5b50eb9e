using System;

namespace CyveZo.Fuse.UI.ControlPanel.Event_Args
{
	/// <summary>
	/// The program picked on the control panel, by its ID.
	/// </summary>
	public class ProgramSelectedEventArgs : EventArgs
	{
		public string ProgramID { get; private set; }

		public ProgramSelectedEventArgs(string programID)
		{
			ProgramID = programID;
		}
	}
}
