/*
 * Builds static lookup tables, each created on first read and cached, that tell the gain-handle
 * controls how the nine reference frequencies map onto 9, 7, 6, 4, 3 or 2 displayed handles.
 * Matrix maps each GainHandleSizes value to a GainHandleData. That object pairs the shared
 * nine-frequency list with one GainHandleMapping. The mapping gives the handle frequencies, the
 * reference frequencies that are interpolated, and the reference frequencies each handle groups.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls {

	internal class NineGainHandleConstants {
		/// <summary>
		/// The nine reference frequencies. This one array is given to every matrix entry and to the
		/// nine-handle mapping, so it must stay unmodified.
		/// </summary>
		private static IEnumerable<double> _9FrequencyHandle = new double[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

		private static Dictionary<double, string> _RowStringIDs;

		private static Dictionary<double, string> _ColumnStringIDs;

		private static Dictionary<GainHandleSizes, GainHandleData> _Matrix;

		/// <summary>
		/// Built on first access and then returned unchanged, so the Add calls run once and their
		/// keys cannot collide with earlier entries.
		/// </summary>
		public static Dictionary<double, string> RowStringIDs {
			get {
				if (_RowStringIDs == null) {
					_RowStringIDs = new Dictionary<double, string>();
					_RowStringIDs.Add(50, "3496");
					_RowStringIDs.Add(65, "3497");
					_RowStringIDs.Add(70, "3498");
					_RowStringIDs.Add(80, "3499");
					_RowStringIDs.Add(90, "3500");
				}
				return _RowStringIDs;
			}
		}

		/// <summary>
		/// Has exactly one key per reference frequency, so looking up any value from the
		/// nine-frequency list succeeds.
		/// </summary>
		public static Dictionary<double, string> ColumnStringIDs {
			get {
				if (_ColumnStringIDs == null) {
					_ColumnStringIDs = new Dictionary<double, string>();
					_ColumnStringIDs.Add(250, "3483");
					_ColumnStringIDs.Add(500, "3488");
					_ColumnStringIDs.Add(750, "3489");
					_ColumnStringIDs.Add(1000, "3491");
					_ColumnStringIDs.Add(1500, "3490");
					_ColumnStringIDs.Add(2000, "3492");
					_ColumnStringIDs.Add(3000, "3493");
					_ColumnStringIDs.Add(4000, "3494");
					_ColumnStringIDs.Add(6000, "3495");
				}
				return _ColumnStringIDs;
			}
		}

		public static Dictionary<GainHandleSizes, GainHandleData> Matrix {
			get {
				if (_Matrix == null) {
					InitializeMatrix();
				}
				return _Matrix;
			}
		}

		/// <summary>
		/// Each mapping's Frequencies lists the frequencies that get their own handle. Interpolated
		/// lists reference frequencies without a handle. Grouping maps a handle frequency to the
		/// reference frequencies it covers.
		/// </summary>
		private static void InitializeMatrix() {
			_Matrix = new Dictionary<GainHandleSizes, GainHandleData>();
			// The nine-handle mapping gives every reference frequency a handle, so Interpolated
			// stays the constructor's empty array and Grouping stays empty.
			GainHandleMapping _Mapping9 = new GainHandleMapping();
			_Mapping9.Frequencies = _9FrequencyHandle;
			GainHandleMapping _Mapping7 = new GainHandleMapping();
			_Mapping7.Frequencies = new double[] { 250, 500, 1000, 2000, 3000, 4000, 6000 };
			_Mapping7.Interpolated = new double[] { 750, 1500 };
			// A frequency may sit in two groups: 750 is covered by both the 500 and the 1000
			// handle here.
			_Mapping7.Grouping.Add(500, new double[] { 500, 750 });
			_Mapping7.Grouping.Add(1000, new double[] { 750, 1000, 1500 });
			_Mapping7.Grouping.Add(2000, new double[] { 1500, 2000 });
			GainHandleMapping _Mapping6 = new GainHandleMapping();
			_Mapping6.Frequencies = new double[] { 250, 500, 1000, 2000, 4000, 6000 };
			_Mapping6.Interpolated = new double[] { 750, 1500, 3000 };
			_Mapping6.Grouping.Add(500, new double[] { 500, 750 });
			_Mapping6.Grouping.Add(1000, new double[] { 750, 1000, 1500 });
			_Mapping6.Grouping.Add(2000, new double[] { 1500, 2000, 3000 });
			GainHandleMapping _Mapping4 = new GainHandleMapping();
			// Not every frequency without a handle is listed as interpolated: 500, 2000 and 4000
			// are only reached through Grouping.
			_Mapping4.Frequencies = new double[] { 250, 1000, 3000, 6000 };
			_Mapping4.Interpolated = new double[] { 750, 1500 };
			_Mapping4.Grouping.Add(250, new double[] { 250, 500, 750 });
			_Mapping4.Grouping.Add(1000, new double[] { 750, 1000, 1500, 2000 });
			_Mapping4.Grouping.Add(3000, new double[] { 3000 });
			_Mapping4.Grouping.Add(6000, new double[] { 4000, 6000 });
			GainHandleMapping _Mapping3 = new GainHandleMapping();
			_Mapping3.Frequencies = new double[] { 250, 1000, 6000 };
			_Mapping3.Interpolated = new double[] { 750, 1500, 2000, 3000 };
			_Mapping3.Grouping.Add(250, new double[] { 250, 500, 750 });
			_Mapping3.Grouping.Add(1000, new double[] { 750, 1000, 1500, 2000, 3000 });
			_Mapping3.Grouping.Add(6000, new double[] { 2000, 3000, 4000, 6000 });
			GainHandleMapping _Mapping2 = new GainHandleMapping();
			_Mapping2.Frequencies = new double[] { 1000, 6000 };
			// With only 1000 and 6000 as handles, the other seven reference frequencies are all
			// interpolated, and each group ends at its handle's frequency.
			_Mapping2.Interpolated = new double[] { 250, 500, 750, 1500, 2000, 3000, 4000 };
			_Mapping2.Grouping.Add(1000, new double[] { 250, 500, 750, 1000 });
			_Mapping2.Grouping.Add(6000, new double[] { 1500, 2000, 3000, 4000, 6000 });
			// Every entry references the same nine-frequency array, so ReferenceFrequencies is
			// identical across sizes and only DisplayGainHandles differs.
			_Matrix.Add(GainHandleSizes.GainHandle9, new GainHandleData(_9FrequencyHandle, _Mapping9));
			_Matrix.Add(GainHandleSizes.GainHandle7, new GainHandleData(_9FrequencyHandle, _Mapping7));
			_Matrix.Add(GainHandleSizes.GainHandle6, new GainHandleData(_9FrequencyHandle, _Mapping6));
			_Matrix.Add(GainHandleSizes.GainHandle4, new GainHandleData(_9FrequencyHandle, _Mapping4));
			_Matrix.Add(GainHandleSizes.GainHandle3, new GainHandleData(_9FrequencyHandle, _Mapping3));
			_Matrix.Add(GainHandleSizes.GainHandle2, new GainHandleData(_9FrequencyHandle, _Mapping2));
		}
	}

	/// <summary>
	/// Its properties have private setters, so the constructor's values are fixed for the object's
	/// life.
	/// </summary>
	internal class GainHandleData {

		public IEnumerable<double> ReferenceFrequencies {
			get;
			private set;
		}

		public GainHandleMapping DisplayGainHandles {
			get;
			private set;
		}

		public GainHandleData(IEnumerable<double> referencedFrequencies, GainHandleMapping displayGainHandles) {
			ReferenceFrequencies = referencedFrequencies;
			DisplayGainHandles = displayGainHandles;
		}
	}

	internal class GainHandleMapping {

		/// <summary>
		/// Keys are handle frequencies, and values are the reference frequencies that handle
		/// covers. Handles without grouped frequencies have no key.
		/// </summary>
		public Dictionary<double, IEnumerable<double>> Grouping {
			get;
			set;
		}

		public IEnumerable<double> Frequencies {
			get;
			set;
		}

		public IEnumerable<double> Interpolated {
			get;
			set;
		}

		/// <summary>
		/// Starts with an empty Interpolated and Grouping so callers can enumerate them without
		/// null checks. Frequencies stays null until it is assigned.
		/// </summary>
		public GainHandleMapping() {
			Interpolated = new double[] { };
			Grouping = new Dictionary<double, IEnumerable<double>>();
		}
	}
}
