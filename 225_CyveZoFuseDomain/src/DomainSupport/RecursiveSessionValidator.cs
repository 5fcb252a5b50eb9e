using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using System;

namespace CyveZo.Fuse.Domain.DomainSupport
{
	/// <summary>
	/// This is not a complete validation, this only the simple checks done in all validators.
	/// Can also be used outside a validator for doing explicit checks.
	/// </summary>
	public class RecursiveSessionValidator : IDisposable
	{
		/// <summary>
		/// The current session.
		/// </summary>
		private ISession _Session;

		/// <summary>
		/// Specifies what side this validator operates. Use none for binaural, if set to binaural all objects will need checking for existance.
		/// </summary>
		public EarSide EarSide { get; set; }

		/// <summary>
		/// Initializes a new instance of the RecursiveSessionValidator class.
		/// </summary>
		public RecursiveSessionValidator(ISession session) : this(session, EarSide.NO_EARS) { }

		/// <summary>
		/// Initializes a new instance of the RecursiveSessionValidator class, with specific ear side.
		/// </summary>
		public RecursiveSessionValidator(ISession session, EarSide earSide)
		{
			if (session == null)
			{
				throw new System.ArgumentNullException("Cannot instantiate a session validator with null session.");
			}
			// Both is rejected; None is the binaural validator the one-argument constructor builds,
			// whose per-side checks below throw.
			if (earSide == EarSide.BOTH_EARS)
			{
				throw new System.ArgumentNullException("Cannot instantiate validator for Both Ears");
			}
			_Session = session;
			EarSide = earSide;
		}

		/// <summary>
		/// Determines whether the session is valid. Also specifies if some areas cannot exist (if not returning false);
		/// </summary>
		public bool IsSessionValid() { return (_Session != null); }

		/// <summary>
		/// Determines whether the session Audiograms are valid.
		/// </summary>
		public bool IsAudiogramsValid() { return IsSessionValid() && _Session.Audiograms != null; }

		/// <summary>
		/// Determines whether the audiogram is valid.
		/// </summary>
		public bool IsAudiogramValid() { return IsAudiogramsValid() && _Session.Audiograms.ContainsKey(this.EarSide) && _Session.Audiograms[EarSide] != null; }

		/// <summary>
		/// Determines whether the active product is valid. Will throw an exceptions if ear side is not specified (none).
		/// </summary>
		public bool IsActiveProductValid()
		{
			if (EarSide == EarSide.NO_EARS)
			{
				throw new InvalidOperationException("Cannot check active product with no ear side.");
			}
			// Each check builds on the previous one, so a true result means every object on the
			// chain from the session down exists.
			return IsSessionValid() && _Session.GetActiveProduct(EarSide) != null;
		}

		/// <summary>
		/// Determines whether the all features are valid on the active product. Will throw an exceptions if ear side is not specified (none).
		/// </summary>
		public bool IsAllFeaturesValid()
		{
			if (EarSide == EarSide.NO_EARS)
			{
				throw new InvalidOperationException("Cannot check all features with no ear side.");
			}
			return IsActiveProductValid() && _Session.GetActiveProduct(EarSide).AllFeatures != null;
		}

		/// <summary>
		/// Determines whether the current program is valid. Will throw an exceptions if ear side is not specified (none).
		/// </summary>
		public bool IsCurrentProgramValid()
		{
			if (EarSide == EarSide.NO_EARS)
			{
				throw new InvalidOperationException("Cannot check current program with no ear side.");
			}
			return IsActiveProductValid() && _Session.GetActiveProduct(EarSide).CurrentProgram != null;
		}

		/// <summary>
		/// Determines whether the environment is valid. Will throw an exceptions if ear side is not specified (none).
		/// </summary>
		public bool IsEnvironmentValid()
		{
			if (EarSide == EarSide.NO_EARS)
			{
				throw new InvalidOperationException("Cannot check environment with no ear side.");
			}
			return IsCurrentProgramValid() && _Session.GetActiveProduct(EarSide).CurrentProgram.Environment != null;
		}

		/// <summary>
		/// Determines whether the features on current environment is valid. Will throw an exceptions if ear side is not specified (none).
		/// </summary>
		public bool IsFeaturesValid()
		{
			if (EarSide == EarSide.NO_EARS)
			{
				throw new InvalidOperationException("Cannot check features with no ear side.");
			}
			return IsEnvironmentValid() && _Session.GetActiveProduct(EarSide).CurrentProgram.Environment.Features != null;
		}

		/// <summary>
		/// Cleans up resources and removes references.
		/// </summary>
		public void Dispose()
		{
			// After disposal every Is...Valid check returns false instead of throwing a null
			// reference.
			_Session = null;
		}
	}
}
