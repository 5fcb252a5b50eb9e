using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Communication
{
	/// <summary>
	/// Exception caused by protocol error in fitting dongle communication.
	/// </summary>
	[Serializable]
	[ExcludeFromCodeCoverage]
	public class FittingDongleProtocolException : RatatoskException
	{
		/// <summary>Constructs a new FittingDongleProtocolException</summary>
		public FittingDongleProtocolException() : base("Wrong use of protocol")
		{
		}

		/// <summary>Constructs a new FittingDongleProtocolException with a readable messeage</summary>
		/// <param name="messeage">a readable messeage.</param>
		public FittingDongleProtocolException(string messeage) : base(messeage)
		{
		}

		/// <summary>Constructs a new FittingDongleProtocolException wrapping another exception</summary>
		/// <param name="message">a readable messeage.</param>
		/// <param name="inner">the inner exception.</param>
		public FittingDongleProtocolException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
