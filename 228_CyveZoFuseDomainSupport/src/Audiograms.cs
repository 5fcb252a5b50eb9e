using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using System.ComponentModel;

namespace CyveZo.Fuse.DomainSupport
{
	/// <summary>
	/// Holds at most one audiogram per ear and forwards each ear's curve changes as
	/// AudiogramChanged events.
	/// </summary>
	public class Audiograms
	{
		#region Events
		public event EventHandler<AudiogramChangeEventArgs> AudiogramChanged;
		#endregion

		#region BackingFields
		Audiogram _LeftAudiogram;
		Audiogram _RightAudiogram;
		#endregion

		#region Indexer
		/// <summary>
		/// Indexer for getting or setting <c>Audiogram</c> objects.
		/// </summary>
		/// <param name="side">EarSide of the audiogram to get or set.</param>
		/// <returns></returns>
		public Audiogram this[EarSide side]
		{
			get
			{
				switch (side)
				{
					case EarSide.LEFT_EAR:
						return _LeftAudiogram;
					case EarSide.RIGHT_EAR:
						return _RightAudiogram;
					default:
						// Every side other than Left and Right gives null here. The setter ignores
						// such sides.
						return null;		// Not expected to reach this code value for EarSide.BOTH_EARS.
				}
			}
			set
			{
				if (side != EarSide.LEFT_EAR && side != EarSide.RIGHT_EAR)
					return;

				if (side == EarSide.LEFT_EAR)
				{
					// The handler is moved from the old audiogram to the new one, so a replaced
					// audiogram no longer raises events through this collection.
					if (_LeftAudiogram != null)
						_LeftAudiogram.CurveChanged -= LeftAudiogramCurveChanged;

					_LeftAudiogram = value;

					if (_LeftAudiogram != null)
						_LeftAudiogram.CurveChanged += LeftAudiogramCurveChanged;
				}

				if (side == EarSide.RIGHT_EAR)
				{
					if (_RightAudiogram != null)
						_RightAudiogram.CurveChanged -= RightAudiogramCurveChanged;

					_RightAudiogram = value;

					if (_RightAudiogram != null)
						_RightAudiogram.CurveChanged += RightAudiogramCurveChanged;
				}

				// Setting null is reported as Remove even if the slot was already empty. A value
				// is always reported as Add, even when it replaces another audiogram.
				if (value != null)
					OnAudiogramChanged(side, CollectionChangeAction.Add, CurveTypes.Undefined);
				else
					OnAudiogramChanged(side, CollectionChangeAction.Remove, CurveTypes.Undefined);
			}
		}
		#endregion

		#region PublicMethods
		/// <summary>
		/// The result is between 0 and 2: one for each ear that has an audiogram.
		/// </summary>
		public int Count
		{
			get { return 0
				+ (_LeftAudiogram != null ? 1 : 0)
				+ (_RightAudiogram != null ? 1 : 0); }
		}

		/// <summary>
		/// Method complying with the API of System.Collections.Generic.Dictionary<TKey, TValue>.
		/// </summary>
		/// <param name="key">Key of Audiogram to be checked.</param>
		/// <returns></returns>
		public bool ContainsKey(EarSide key)
		{
			return (key == EarSide.LEFT_EAR || key == EarSide.RIGHT_EAR) &&
				this[key] != null;
		}

		/// <summary>
		/// Adds a new <c>Audiogram</c> object based on the passed EarSide. Providing 
		/// the method with a null reference for <c>Audiogram</c> has the same meaning as 
		/// calling the Remove method to remove the object of the indicated EarSlide.
		/// </summary>
		/// <param name="side">EarSide of the audiogram to be added.</param>
		/// <param name="audiogram">The <c>Audiogram</c> object to be added.</param>
		public void Add(EarSide side, Audiogram audiogram)
		{
			this[side] = audiogram;
		}

		/// <summary>
		/// Removes the <c>Audiogram</c> object from the collection based on the passed EarSide.
		/// </summary>
		/// <param name="side">EarSide of the audiogram to be removed.</param>
		public void Remove(EarSide side)
		{
			this[side] = null;
		}

		/// <summary>
		/// Helper method which raises the AudiogramChanged event on the main thread.
		/// </summary>
		/// <param name="side">The EarSide that has changed.</param>
		/// <param name="action">The reason the change event was raised.</param>
		/// <param name="curveType">Not used unless action indicates rafresh.</param>
		private void OnAudiogramChanged(
			EarSide side
			, CollectionChangeAction action
			, CurveTypes curveType)
		{
			// When called from another thread, the call is marshalled to the main thread and
			// blocks until done, so handlers always run on the main thread. With no main thread
			// registered, the event is raised on the calling thread.
			if (ThreadManager.MainThread != null &&
				!ThreadManager.MainThread.CheckAccess())
			{
				ThreadManager.MainThread.Invoke(
					new Action<EarSide, CollectionChangeAction, CurveTypes>(OnAudiogramChanged),
					new object[] { side, action, curveType }
				);
				return;
			}

			if (AudiogramChanged != null)
			{
				AudiogramChanged(this,
					new AudiogramChangeEventArgs(side, action, curveType)
				);
			}
		}
		#endregion

		public void UpdateDates()
		{
			if (_LeftAudiogram != null)
			{
				_LeftAudiogram.UpdateDates();
			}
			if (_RightAudiogram != null)
			{
				_RightAudiogram.UpdateDates();
			}
		}

		#region EventListeners
		/// <summary>
		/// Every curve change from an ear is reported as Refresh for that ear, whatever the curve's
		/// own action was.
		/// </summary>
		void LeftAudiogramCurveChanged(object sender, CurveChangeEventArgs e)
		{
			OnAudiogramChanged(EarSide.LEFT_EAR, CollectionChangeAction.Refresh, e.CurveType);
		}

		void RightAudiogramCurveChanged(object sender, CurveChangeEventArgs e)
		{
			OnAudiogramChanged(EarSide.RIGHT_EAR, CollectionChangeAction.Refresh, e.CurveType);
		}
		#endregion
	}
}
