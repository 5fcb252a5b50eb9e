/*
 * Plain data for one printed audiogram: its name, category, ear, patient name and creation date.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Print
{
	public class CounselingPrintInfo
	{
		public ObjectName AudiogramName { get; set; }

		public CounselingAudiogramType Type { get; set; }

		public EarSide Side { get; set; }

		public String PatientName { get; set; }

		public DateTime AudiogramCreatedDate { get; set; }
	}
}
