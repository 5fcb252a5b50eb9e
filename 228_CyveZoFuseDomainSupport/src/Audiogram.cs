using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport.Interfaces;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace CyveZo.Fuse.DomainSupport
{
	/// <summary>
	/// Holds one ear's six curves: air and bone conduction, comfort, discomfort, and the in-situ
	/// air conduction and discomfort curves. The curve objects are created once in the constructor
	/// and never replaced; setters copy or clear their points.
	/// </summary>
	public class Audiogram : DomainBase, IAudiogram
	{
		AudiometerHeadPhones _HeadPhone;

		/// <summary>
		/// Created for being able to initialize an instance of the class. It has no 
		/// functional use.
		/// </summary>
		Audiogram()
			: this(EarSide.NO_EARS, FittingRuleConstants.AudiogramFrequencies)
		{

		}

		/// <summary>
		/// Audiogram Constructor.
		/// </summary>
		/// <param name="side">EarSide value for the constructed Audiogram.</param>
		public Audiogram(EarSide side)
			: this(side, FittingRuleConstants.AudiogramFrequencies)
		{
			
		}

		private DateTime _CreationDate = DateTime.MinValue;
		/// <summary>
		/// Audiogram Constructor.
		/// Sets the passed side and builds the collection of curves with the corresponding 
		/// points using the passed frequencies.
		/// </summary>
		/// <param name="side">EarSide value for the constructed Audiogram.</param>
		/// <param name="frequencies">The frequencies to be used for initializing the 
		/// curves that the constructed audiogram will contain.</param>
		public Audiogram(EarSide side, double[] frequencies)
		{
			// This assignment goes through the property, so a change notification is raised during
			// construction.
			CreationDate = DateTime.MinValue;
			EarSide = side;
			// The indexer throws for any curve type not added here. A new curve type needs a line
			// in this list as well as a case in SetCurve.
			_Curves.Add(new SysCurve(frequencies, CurveTypes.AirConduction));
			_Curves.Add(new SysCurve(frequencies, CurveTypes.BoneConduction));
			_Curves.Add(new SysCurve(frequencies, CurveTypes.LDL));
			_Curves.Add(new SysCurve(frequencies, CurveTypes.MCL));
			// These new curve types are added: In situ and user set selection capabilities.
			_Curves.Add(new SysCurve(frequencies, CurveTypes.InSituAirConduction));
			_Curves.Add(new SysCurve(frequencies, CurveTypes.InSituUCL));
		}

		/// <summary>
		/// Event that notifies when a curve has changed (i.e., has been added, replaced, 
		/// or removed).
		/// </summary>
		public event EventHandler<CurveChangeEventArgs> CurveChanged;

		#region PropertyAndFields
		[DataMember]
		private bool _UsingInSituCurves;
		public EarSide EarSide { get; set; }
		public DateTime CreationDate { 
			get { return _CreationDate; }
			set 
			{ 
				_CreationDate = value; 
				NotifyChange(PropertyNames.CreationDate);
			} 
		}
		public bool UsingHostAudiogram { get; set; }

		/// <summary>
		/// These are the five frequencies used by AddZeroIntensityACCurve and
		/// RemoveZeroIntensityACCurve. They are separate from the frequencies passed to the
		/// constructor.
		/// </summary>
		private double[] _ZeroFreqs = new double[] { 250, 500, 1000, 2000, 4000 };

		/// <summary>
		/// Helper property for giving access to the coresponding Curves in the Curve Collection 
		/// based on the CurveTYpe.
		/// </summary>
		/// <param name="curveType">The curve to be returned.</param>
		/// <returns><c>Curve</c> for the specified <c>curveType</c>.</returns>
		private SysCurve this[CurveTypes curveType]
		{
			get
			{
				SysCurve curve = _Curves.GetCurveByType(curveType);
				if (curve == null)
				{
					throw new ArgumentException("An unsupported curveType has been used with the Audiogram indexer.");
				}
				return curve;
			}
			// The stored curve object is kept and only its points change, so references that
			// callers already hold stay current.
			set
			{
				SysCurve curve = _Curves.GetCurveByType(curveType);
				if (curve == null)
					throw new ArgumentException("An unsupported curveType has been used with the Audiogram indexer.");
				// Okay if value is null because it indicates that the curve should be reset.
				if (value == null)
				{
					curve.Pairs.Clear();
					return;
				}
				curve.CopyPairs(value);
			}
		}

		private CurveCollection _Curves = new CurveCollection();

		public CurveCollection getCurves()
		{
			// Callers get a clone, so changing the returned collection does not touch this
			// audiogram's curves.
			return _Curves == null ? null : _Curves.Clone() as CurveCollection;
		}

		public bool UsingInSituCurves
		{
			get { return _UsingInSituCurves; }
			set 
			{ 
				_UsingInSituCurves = value; 
				// Switching the mode changes which curve the AirConduction and LoudnessDiscomfort
				// getters return. A Refresh is therefore raised for AirConduction, but none is
				// raised for the discomfort curve.
				OnCurveChanged(CurveTypes.AirConduction, CollectionChangeAction.Refresh);
				NotifyChange(PropertyNames.UsingInSituCurves);
				NotifyChange(PropertyNames.AirConduction);
				NotifyChange(PropertyNames.LoudnessDiscomfort);
			}
		}

		/// <summary>
		/// Helper property for giving easy access to the <c>Audiogram'</c>s <c>Curve</c> object for 
		/// the curve type Air Conduction.
		/// </summary>
		[DataMember]
		public SysCurve AirConduction
		{
			// The curve returned depends on UsingInSituCurves. In in-situ mode, setting a
			// conventional-type curve here throws a type mismatch in SetCurve.
			get { return UsingInSituCurves ? this[CurveTypes.InSituAirConduction] : this[CurveTypes.AirConduction]; }
			set
			{
				if (UsingInSituCurves)
					SetCurve(CurveTypes.InSituAirConduction, value);
				else
					SetCurve(CurveTypes.AirConduction, value);
				NotifyChange(PropertyNames.AirConduction);
			}
		}

		/// <summary>
		/// Helper property for giving easy access to the <c>Audiogram'</c>s <c>Curve</c> object for 
		/// the curve type Bone Conduction.
		/// </summary>
		[DataMember]
		public SysCurve BoneConduction
		{
			get { return this[CurveTypes.BoneConduction]; }
			set 
			{ 
				SetCurve(CurveTypes.BoneConduction, value);
				NotifyChange(PropertyNames.BoneConduction);
			}
		}

		/// <summary>
		/// Helper property for giving easy access to the <c>Audiogram'</c>s <c>Curve</c> object for 
		/// the curve type Loudness Discomfort Levels.
		/// </summary>
		[DataMember]
		public SysCurve LoudnessDiscomfort
		{
			get { return UsingInSituCurves ? this[CurveTypes.InSituUCL] : this[CurveTypes.LDL]; }
			set
			{
				// Unlike AirConduction, an in-situ value is used only when its type is also
				// in-situ. Otherwise the value goes to the conventional curve. A null value throws
				// here, because of the value.Type check.
				if (UsingInSituCurves && value.Type == CurveTypes.InSituUCL)
				{
					SetCurve(CurveTypes.InSituUCL, value);
				}
				else
				{
					SetCurve(CurveTypes.LDL, value);
				}
				NotifyChange(PropertyNames.LoudnessDiscomfort);
			}
		}

		/// <summary>
		/// Helper property for giving easy access to the <c>Audiogram'</c>s <c>Curve</c> object for 
		/// the curve type Most Comfortable Levels.
		/// </summary>
		[DataMember]
		public SysCurve MostComfortable
		{
			get { return this[CurveTypes.MCL]; }
			set
			{
				SetCurve(CurveTypes.MCL, value);
				NotifyChange(PropertyNames.MostComfortable);
			}
		}

		/// <summary>
		/// Property for giving access to the objact representing the used headphone model for the specific 
		/// instance of <c>Audiogram</c>.
		/// </summary>
		public AudiometerHeadPhones HeadPhone
		{
			get { return _HeadPhone; }
		}
		#endregion



		#region PublicMethods
		/// <summary>
		/// One-line method for gettint access to the in-situ curve.
		/// </summary>
		/// <returns></returns>
		public SysCurve GetInSituACCurve()
		{
			return this[CurveTypes.InSituAirConduction];
		}

		/// <summary>
		/// Setting the value of in-situ curve.
		/// </summary>
		/// <param name="value"></param>
		public void SetInSituACCurve(SysCurve value)
		{
			// A notification for the AirConduction property is raised only when the in-situ curve
			// is the one that property currently shows.
			SetCurve(CurveTypes.InSituAirConduction, value);
			if (_UsingInSituCurves)
				NotifyChange(PropertyNames.AirConduction);
		}

		/// <summary>
		/// One-line method for getting the conventional curve.
		/// </summary>
		/// <returns></returns>
		public SysCurve GetConventionalACCurve()
		{
			return this[CurveTypes.AirConduction];
		}

		/// <summary>
		/// Setting the value of the conventional curve.
		/// </summary>
		/// <param name="value"></param>
		public void SetConventionalACCurve(SysCurve value)
		{
			SetCurve(CurveTypes.AirConduction, value);
			if (!_UsingInSituCurves)
				NotifyChange(PropertyNames.AirConduction);
		}

		/// <summary>
		/// ONe-line method for getting acces to the in-situ LDL curve.
		/// </summary>
		/// <returns></returns>
		public SysCurve GetInSituLDLCurve()
		{
			return this[CurveTypes.InSituUCL];
		}

		/// <summary>
		/// Setting the value of the in-situ LDL curve.
		/// </summary>
		/// <param name="value"></param>
		public void SetInSituLDLCurve(SysCurve value)
		{
			SetCurve(CurveTypes.InSituUCL, value);
			if (_UsingInSituCurves)
				NotifyChange(PropertyNames.LoudnessDiscomfort);
		}

		/// <summary>
		/// One-line method for getting acces to the conventional LDL curve.
		/// </summary>
		/// <returns></returns>
		public SysCurve GetConventionalLDLCurve()
		{
			return this[CurveTypes.LDL];
		}

		/// <summary>
		/// Setting the value of the coonventional LDL curve.
		/// </summary>
		/// <param name="value"></param>
		public void SetConventionalLDLCurve(SysCurve value)
		{
			SetCurve(CurveTypes.LDL, value);
			if (!_UsingInSituCurves)
				NotifyChange(PropertyNames.LoudnessDiscomfort);
		}

		/// <summary>
		/// Helper method for code refactoring. Uses the <c>curveType</c> to return the associated 
		/// <c>Curve</c> object and updates the incoming value.
		/// </summary>
		/// <param name="curveType">The type of the <c>Curve</c> object, in the <c>Audiogram</c>'s 
		/// collection, to be modified.</param>
		/// <param name="value">The <c>Curve</c> object to be assigned to the specified <c>curveType</c>.
		/// </param>
		/// <remarks>
		/// If the value of the <c>Curve</c> is a <value>null</value> reference being passed then this 
		/// indicates that the specified <c>curveType</c> curve is to be discarded from the Audiogram 
		/// and its points removed.
		/// </remarks>
		private void SetCurve(CurveTypes curveType, SysCurve value)
		{
			// A null value is allowed and clears the curve. A non-null value must carry the exact
			// target type.
			if (value != null && value.Type != curveType)
				throw new ArgumentException(string.Format("CurveType mismatch - was expecting {0} but actual type is set to {1}."
					, curveType.ToString(), value.Type.ToString()));

			switch(curveType)
			{
				case CurveTypes.AirConduction:
				case CurveTypes.BoneConduction:
				case CurveTypes.LDL:
				case CurveTypes.MCL:
				case CurveTypes.InSituAirConduction:
				case CurveTypes.InSituUCL:
					break;
				default:
					throw new ArgumentException(string.Format("Unsupported curve type - the Audiogram class cannot use curves of type {0}."
						, curveType.ToString()));
			}

			// The action must be worked out before the assignment, because it depends on whether
			// the old curve had points.
			CollectionChangeAction action = GetAction(curveType, value);
			this[curveType] = value;
			OnCurveChanged(curveType, action);
		}

		/// <summary>
		/// Helper method for code refactoring. Finds out, based on the newValue and existing stored curve, 
		/// which <c>CollectionChangeAction</c> is a representation bi.
		/// </summary>
		/// <param name="curveType"></param>
		/// <param name="newValue">The new value to be stored to the specified <c>curveType</c> curve.</param>
		/// <returns></returns>
		private CollectionChangeAction GetAction(CurveTypes curveType, SysCurve newValue)
		{
			// The result is Add when the stored curve is empty, Remove when the value is null, and
			// Refresh when the stored curve already has points.
			CollectionChangeAction action = CollectionChangeAction.Add;		// When an existing curve does not exist in Audiogra
			if (newValue == null)
			{
				action = CollectionChangeAction.Remove;					// When the value of a curve is set to null
			}
			else if (this[curveType].Pairs.Count != 0)
			{
				action = CollectionChangeAction.Refresh;				// When an existing curve of the same type contains previously stored data
			}
			return action;
		}

		/// <summary>
		/// Triggers the <c>CurveChanged</c> event.
		/// </summary>
		/// <param name="curveType"></param>
		/// <param name="action"></param>
		private void OnCurveChanged(CurveTypes curveType, CollectionChangeAction action)
		{
			if (CurveChanged != null)
			{
				CurveChanged(this, new CurveChangeEventArgs(curveType, action));
			}
		}

		/// <summary>
		/// Only assigned values are copied, so a later curve selection can still tell which points
		/// were assigned. The in-situ flag is copied straight into the field, so no change events
		/// are raised.
		/// </summary>
		public void CopyAudiogramAssignedValues(Audiogram source)
		{
			// A null source leaves this audiogram unchanged.
			if (source == null) return;
			
			// NOTE:	The Find Best Match algorithm (or whatever its real name) uses the determination of 
			//			whether values are assigned or not as a criteria for figuring out which curve of the 
			//			three will be selected as the user curve once loading an audiogram.
			// This change, enables the process of copying between curves only for the assigned values.
			// Otherwise not assigned audiogram points would be handled as assigned.
			BoneConduction.CopyAssignedValues(source.BoneConduction);
			MostComfortable.CopyAssignedValues(source.MostComfortable);
			// The indexer is used here instead of the AirConduction and LoudnessDiscomfort
			// properties, so that both the conventional and in-situ curves are copied whatever the
			// mode is.
			this[CurveTypes.AirConduction].CopyAssignedValues(source[CurveTypes.AirConduction]);
			this[CurveTypes.InSituAirConduction].CopyAssignedValues(source[CurveTypes.InSituAirConduction]);
			this[CurveTypes.LDL].CopyAssignedValues(source[CurveTypes.LDL]);
			this[CurveTypes.InSituUCL].CopyAssignedValues(source[CurveTypes.InSituUCL]);
			_UsingInSituCurves = source._UsingInSituCurves;
		}

		public void CopyAudiogramValues(Audiogram source)
		{
			if (source == null) return;

			// Unlike CopyAudiogramAssignedValues, this copies all values. Like it, it raises no
			// change events.
			BoneConduction.CopyValues(source.BoneConduction);
			MostComfortable.CopyValues(source.MostComfortable);
			this[CurveTypes.AirConduction].CopyValues(source[CurveTypes.AirConduction]);
			this[CurveTypes.InSituAirConduction].CopyValues(source[CurveTypes.InSituAirConduction]);
			this[CurveTypes.LDL].CopyValues(source[CurveTypes.LDL]);
			this[CurveTypes.InSituUCL].CopyValues(source[CurveTypes.InSituUCL]);
			_UsingInSituCurves = source._UsingInSituCurves;
		}

		public void AddZeroIntensityACCurve()
		{
			// This gives a 0 dB air conduction curve at 250, 500, 1000, 2000 and 4000 Hz.
			SysCurve toneCurve = new SysCurve(_ZeroFreqs, CurveTypes.AirConduction);
			foreach (double frequency in _ZeroFreqs)
				toneCurve[frequency] = 0;

			SetConventionalACCurve(toneCurve);
		}


		public void RemoveZeroIntensityACCurve()
		{
			// This only clears the curve when it is exactly the zero curve with no other data, so
			// a real audiogram is never wiped.
			if (!IsZeroDBAudiogram())
				return;

			// A new curve with no values set replaces the points, leaving the conventional air
			// conduction curve empty.
			SysCurve toneCurve = new SysCurve(_ZeroFreqs, CurveTypes.AirConduction);
			SetConventionalACCurve(toneCurve);
		}

		/// <summary>
		/// Checks if Audiogram has data for at least one frequency.
		/// </summary>
		/// <returns></returns>
		public bool HasACData()
		{
			return GetConventionalACCurve().HasData();
		}

		/// <summary>
		/// Checks if the Audiogram has values for the minimum number of 
		/// frequencies required by the host.
		/// </summary>
		/// <returns></returns>
		public bool HasMinimumPoints()
		{
			SysCurve airConductionCurve = GetConventionalACCurve();
			if (airConductionCurve != null && airConductionCurve.Pairs != null)
			{
				// At least two points with a real number are needed. NaN intensities count as
				// unset; for example, three points with one NaN still pass.
				return airConductionCurve.Pairs.Values
					.Where(x=> !double.IsNaN(x.Intensity)).Count() >= 2;
			}
			return false;
		}

		/// <summary>
		/// Checks whether the any of the curves contain conventional audiogram data.
		/// </summary>
		/// <returns></returns>
		public bool HasConventionalData()
		{
			SysCurve airConductionCurve = GetConventionalACCurve();
			SysCurve loudnessDiscomfortCurve = GetConventionalLDLCurve();
			return BoneConduction.HasData() ||
				MostComfortable.HasData() ||
				airConductionCurve.HasData() ||
				loudnessDiscomfortCurve.HasData();
		}

		/// <summary>
		/// This follows the active mode, so in-situ mode checks the in-situ curve.
		/// </summary>
		public bool HasThreeRequiredACFrequencies()
		{
			return AirConduction.HasRequiredFrequencies();
		}

		public bool IsZeroDBAudiogram()
		{
			SysCurve airConcudtionCurve = GetInSituACCurve();
			SysCurve loudnessDiscomfortInSituCurve = GetInSituLDLCurve();
			SysCurve loudnessDiscomfortCurve = GetConventionalLDLCurve();

			// Any data in another curve means the audiogram is real and not a 0 dB one.
			if ((BoneConduction.HasData()) ||
				(MostComfortable.HasData()) ||
				(airConcudtionCurve.HasData()) ||
				(loudnessDiscomfortCurve.HasData()) ||
				(loudnessDiscomfortInSituCurve.HasData()))
				return false;

			SysCurve airConductionCurve = GetConventionalACCurve();
			// An empty conventional air conduction curve does not count as a 0 dB audiogram.
			if (!airConductionCurve.HasData())
				return false;

			foreach (SysCurvePoint pair in airConductionCurve.Pairs.Values)
			{
				if (pair.Intensity != 0)
					return false;
			}

			return true;
		}

		#endregion

		#region IEquatable implementation
		public bool Equals(Audiogram audiogram)
		{
			// A null audiogram argument throws here.
			if (CreationDate != audiogram.CreationDate) return false;
			if (UsingHostAudiogram != audiogram.UsingHostAudiogram) return false;
			if (!AreCurvesEquals(audiogram)) return false;

			return true;
		}

		public bool AreCurvesEquals(Audiogram audiogram)
		{
			if (EarSide != audiogram.EarSide) return false;
			if (UsingInSituCurves != audiogram.UsingInSituCurves) return false;

			if (!this[CurveTypes.AirConduction].Equals(audiogram[CurveTypes.AirConduction])) return false;
			if (!this[CurveTypes.InSituAirConduction].Equals(audiogram[CurveTypes.InSituAirConduction])) return false;
			if (!this[CurveTypes.LDL].Equals(audiogram[CurveTypes.LDL])) return false;
			if (!this[CurveTypes.InSituUCL].Equals(audiogram[CurveTypes.InSituUCL])) return false;
			if (!this[CurveTypes.BoneConduction].Equals(audiogram[CurveTypes.BoneConduction])) return false;
			if (!this[CurveTypes.MCL].Equals(audiogram[CurveTypes.MCL])) return false;
			
			return true;
		}
		#endregion

		/// <summary>
		/// These names must match the public property names, because they are the strings passed to
		/// NotifyChange.
		/// </summary>
		private static class PropertyNames
		{
			public const string UsingInSituCurves = "UsingInSituCurves";
			public const string AirConduction = "AirConduction";
			public const string BoneConduction = "BoneConduction";
			public const string LoudnessDiscomfort = "LoudnessDiscomfort";
			public const string MostComfortable = "MostComfortable";
			public const string HeadPhone = "HeadPhone";
			public const string CreationDate = "CreationDate";
		}


		/// <summary>
		/// This raises the CreationDate notification again without changing the value.
		/// </summary>
		public void UpdateDates()
		{
			NotifyChange(PropertyNames.CreationDate);
		}
	}
}
