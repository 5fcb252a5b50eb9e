/*
 * Gathers all counseling audiograms by category. The constructor first lets the repository add the
 * Normal, Age and Typical collections to this dictionary, then adds one collection for each
 * patient ear. The Is*Available checks ask whether either ear has a curve of the given kind with
 * at least one real intensity. GetCounselingAudiogramType maps an audiogram back to its category.
 * CounselingAudiogram does not override Equals, so the lookup matches by reference.
 */
using System;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.DataAccess;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
	// class that stores all counseling audiograms
	public class CounselingAudiogramsStorage : System.Collections.Generic.Dictionary<CounselingAudiogramType, CounselingAudiogramsCollection>
	{
		#region fields
		/// <summary>
		/// Turns the string IDs below into display names for the patient curves.
		/// </summary>
		private IStringServiceManager _StringManager;
		/// <summary>
		/// String IDs looked up through the string manager to name the patient's AC and in-situ AC
		/// curves.
		/// </summary>
		private string _ACCurve = "5847";
		private string _InSituCurve = "5846";
		#endregion

		#region constructor
		public CounselingAudiogramsStorage(IStringServiceManager stringManager, Audiogram leftAudiogram, Audiogram rightAudiogram)
		{
			if (stringManager == null)
			{
				throw new ArgumentNullException("String manager is null");
			}

			_StringManager = stringManager;

			// The repository enumerates its elements while building each collection, so clearing
			// its query in Dispose leaves the added collections intact.
			using (var repository = new CounselingAudiogramsRepository())
			{
				repository.SetCounselingAudiograms(this);
			}

			// A null ear audiogram yields an empty collection. The key is still added, so indexing
			// by PatientRight or PatientLeft never misses.
			Add(CounselingAudiogramType.PatientRight, CreateCounselingAudiogramsCollectionForPatient(rightAudiogram));

			Add(CounselingAudiogramType.PatientLeft, CreateCounselingAudiogramsCollectionForPatient(leftAudiogram));
		}
		#endregion
		#region methods

		public bool IsACAvailable()
		{
			// An ear that was null has an empty collection and counts as unavailable; the other
			// Is*Available checks behave alike.
			return HasValidPatientCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.AC)
				|| HasValidPatientCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.AC);
		}

		public bool IsInSituACAvailable()
		{
			return HasValidPatientCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.InSituAC)
				|| HasValidPatientCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.InSituAC);
		}

		public bool IsBCAvailable()
		{
			return HasValidPatientCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.BC)
				|| HasValidPatientCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.BC);
		}

		public bool IsUCLAvailable()
		{
			return HasValidPatientCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.UCL)
				|| HasValidPatientCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.UCL);
		}

		public bool IsInsituUCLAvailable()
		{
			return HasValidPatientCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.InSituUCL)
				|| HasValidPatientCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.InSituUCL);
		}

		/// <summary>
		/// Checks run in a fixed order (Typical, Age, PatientLeft, PatientRight, Normal) and the
		/// first match wins. Every key is added in the constructor, so the indexer does not throw.
		/// The result is Undefined when no collection holds the instance.
		/// </summary>
		public CounselingAudiogramType GetCounselingAudiogramType(CounselingAudiogram counselingAudiogram)
		{

			if (this[CounselingAudiogramType.Typical].ContainsValue(counselingAudiogram))
			{
				return CounselingAudiogramType.Typical;
			}

			if (this[CounselingAudiogramType.Age].ContainsValue(counselingAudiogram))
			{
				return CounselingAudiogramType.Age;
			}

			if (this[CounselingAudiogramType.PatientLeft].ContainsValue(counselingAudiogram))
			{
				return CounselingAudiogramType.PatientLeft;
			}

			if (this[CounselingAudiogramType.PatientRight].ContainsValue(counselingAudiogram))
			{
				return CounselingAudiogramType.PatientRight;
			}

			if (this[CounselingAudiogramType.Normal].ContainsValue(counselingAudiogram))
			{
				return CounselingAudiogramType.Normal;
			}

			return CounselingAudiogramType.Undefined;
		}

		#endregion
		#region private
		/// <summary>
		/// ContainsKey guards the empty collection built for a null ear.
		/// </summary>
		private bool HasValidPatientCurve(CounselingAudiogramType type, CounselingAudiogramPatientType patientType)
		{
			var collection = this[type];
			return collection.ContainsKey(patientType) && collection[patientType].HasValidSysCurve();
		}

		private CounselingAudiogramsCollection CreateCounselingAudiogramsCollectionForPatient(CyveZo.Fuse.DomainSupport.Audiogram audiogram)
		{
			CounselingAudiogramsCollection storage = new CounselingAudiogramsCollection();
			if (audiogram == null)
			{
				return storage;
			}

			// Only AC and in-situ AC are named from the ID fields; BC, UCL and in-situ UCL are
			// built without an ID.
			storage.Add(CounselingAudiogramPatientType.AC, new CounselingAudiogram(_ACCurve, audiogram.GetConventionalACCurve(), _StringManager));
			storage.Add(CounselingAudiogramPatientType.InSituAC, new CounselingAudiogram(_InSituCurve, audiogram.GetInSituACCurve(), _StringManager));
			storage.Add(CounselingAudiogramPatientType.BC, new CounselingAudiogram(string.Empty, audiogram.BoneConduction, _StringManager));
			storage.Add(CounselingAudiogramPatientType.UCL, new CounselingAudiogram(string.Empty, audiogram.LoudnessDiscomfort, _StringManager));
			storage.Add(CounselingAudiogramPatientType.InSituUCL, new CounselingAudiogram(string.Empty, GetInsituUCLAsConventionalUCL(audiogram), _StringManager));
			return storage;
		}

		/// <summary>
		/// Wraps the in-situ LDL pairs in a curve typed LDL, so in-situ UCL is handled like a
		/// conventional UCL curve.
		/// </summary>
		private SysCurve GetInsituUCLAsConventionalUCL(Audiogram audiogram)
		{
			var pairs = audiogram.GetInSituLDLCurve().Pairs;
			return new SysCurve(pairs, CurveTypes.LDL);
		}
		#endregion
	}


}
