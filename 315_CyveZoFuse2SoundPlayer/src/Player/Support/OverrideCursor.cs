/*
 * Disposable type built from a WPF input cursor, so it can wrap work in a using block; its
 * constructor and Dispose have empty bodies.
 */
using System;
using System.Windows.Input;

namespace CyveZo.Fuse2.SoundPlayer.Player.Support
{
	public class OverrideCursor : IDisposable
	{
		public OverrideCursor(Cursor changeToCursor)
		{
		}

		public void Dispose()
		{
		}
	}
}
