using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using CyveZo.Fuse.DomainServices.Repositories;

namespace CyveZo.Fuse.DomainServices.InstrumentProgramServicesImpl
{
	public class InstrumentProgramService : IInstrumentProgramService
	{
		private readonly SessionValidator _SessionValidator;
		private readonly ISession _Session;

		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		
		/// <summary>Creates a new instance of the <see cref="InstrumentProgramService"/> class.</summary>
		/// <param name="session"></param>
		public InstrumentProgramService(ISession session)
		{
			_Validator.VerifyNonNull(session);

			_Session = session;
			_SessionValidator = new SessionValidator(_Session);
		}

		/// <summary>
		/// This method can be used to retrive a specific feature value on the current program of the device.
		/// </summary>
		/// <typeparam name="T">Type of the expected result feature value</typeparam>
		/// <param name="featureId">Id of the feature</param>
		/// <param name="side">Device side</param>
		/// <param name="propertyId">Program id of the feature</param>
		/// <returns>Property value of the feature</returns>
		public T GetPropertyObjectValue<T>(string featureId, EarSide side, string propertyId)
		{
			T value = default(T);
			// Invalid program state or an empty property id returns default(T) instead of
			// throwing.
			if (!_SessionValidator.IsInstrumentProgramValid(side) || string.IsNullOrEmpty(propertyId))
			{
				return value;
			}
			var program = _Session.GetActiveProduct(side).CurrentProgram;
			// Reads the feature from the device for the current program's index, not from the
			// program object itself.
			var result = _Session.GetActiveProduct(side).FrameWorkController.GetFeatureOnProgram(side, program.ProgramIndex, propertyId);

			// A result of a different type is dropped silently and default(T) is returned, so
			// callers cannot tell a mismatch from a missing value.
			if (result != null && result is T)
			{
				value = (T)result;
			}
			return value;
		}
	}
}
