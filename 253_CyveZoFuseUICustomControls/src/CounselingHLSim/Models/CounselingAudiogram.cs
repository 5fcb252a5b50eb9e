/*
 * Pairs a display name, looked up through the string service from a string ID, with a SysCurve.
 * HasValidSysCurve is true as soon as any point has a real intensity, so a curve made only of NaN
 * placeholders counts as invalid.
 */
using System;
using System.Text;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
	public class CounselingAudiogram
	{
		public ObjectName Name { set; get; }
		public SysCurve Curve { set; get; }

		public CounselingAudiogram(string stringID, SysCurve curve, IStringServiceManager stringManager)
		{
			Name = stringManager.GetString(stringID);
			Curve = curve;
		}

		public bool HasValidSysCurve()
		{
			if (Curve == null || Curve.Pairs == null)
			{
				return false;
			}

			foreach (var pair in Curve.Pairs.Values)
			{
				if (!Double.IsNaN(pair.Intensity))
				{
					return true;
				}
			}

			return false;
		}
	}
}
