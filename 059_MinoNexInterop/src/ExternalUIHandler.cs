using System;

namespace MinoNex.Interop
{
	public static partial class Msi
	{
		/// <summary>
		/// An external user interface for the installer's messages (<see cref="ExternalUI"/>): each
		/// message goes to the handler as <see cref="UIEventArgs"/>; a handled message is answered
		/// as handled (1), any other is left to the installer (0).
		/// </summary>
		public class ExternalUIHandler
		{
			private readonly UIHandler _Handler;

			public ExternalUIHandler(UIHandler handler)
			{
				_Handler = handler;
				RecordDelegate = OnRecord;
				MessageDelegate = OnMessage;
			}

			/// <summary>
			/// The handler this one replaced.
			/// </summary>
			public ExternalUIHandler Previous { get; internal set; }

			internal NativeMethods.InstallUIHandlerRecord RecordDelegate { get; private set; }

			internal NativeMethods.InstallUIHandler MessageDelegate { get; private set; }

			private int OnRecord(IntPtr context, InstallMessage messageType, uint record)
			{
				return Raise(new UIEventArgs { Record = new Record(record) });
			}

			private int OnMessage(IntPtr context, InstallMessage messageType, string message)
			{
				return Raise(new UIEventArgs { Message = message });
			}

			private int Raise(UIEventArgs e)
			{
				_Handler(this, e);
				return e.Handled ? 1 : 0;
			}
		}
	}
}
