using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// 行程檢查器
	/// </summary>
	public static class ProcessChecker
	{
		/// <summary>
		/// Kept in a static field so the mutex stays owned for the life of the process.
		/// </summary>
		private static Mutex _Mutex;

		/// <summary>
		/// 取得是否為唯一行程
		/// </summary>
		/// <returns>倘若為唯一行程為true，否則為false。</returns>
		public static bool IsOnlyProcess()
		{
			var createdNew = false;
			// Only the first call can return true; later calls return false even in the owning
			// process.
			if (_Mutex == null)
			{
				// The name is the assembly's full name, which includes its version, so only copies
				// of the same version block each other.
				_Mutex = new Mutex(false, Application.ResourceAssembly.FullName);
				// A zero timeout means the call does not block; it returns true only if the mutex
				// was acquired, which an abandoned mutex from a crashed copy also is.
				try
				{
					createdNew = _Mutex.WaitOne(0, true);
				}
				catch (AbandonedMutexException)
				{
					createdNew = true;
				}
			}

			return createdNew;
		}

		/// <summary>
		/// 設定活動窗格
		/// </summary>
		public static void SetActiveWindow()
		{
			// Picks the first other process with the same name; its MainWindowHandle may be zero
			// if it has no window.
			foreach (var process in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
			{
				if (process.Id == Process.GetCurrentProcess().Id)
				{
					continue;
				}

				var mainWindowHandle = process.MainWindowHandle;
				NativeMethods.ShowWindow(mainWindowHandle, NativeMethods.SW_SHOW);
				NativeMethods.SetForegroundWindow(mainWindowHandle);
				break;
			}
		}

		/// <summary>
		/// 列舉窗格委派
		/// </summary>
		public delegate bool EnumWindowsProcDel(IntPtr hWnd, int lParam);

		private static class NativeMethods
		{
			public const int SW_SHOW = 1;

			[DllImport("user32.dll", EntryPoint = "ShowWindow")]
			public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

			[DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
			public static extern bool SetForegroundWindow(IntPtr hWnd);

			[DllImport("user32.dll", EntryPoint = "EnumWindows")]
			public static extern bool EnumWindows(EnumWindowsProcDel lpEnumFunc, int lParam);

			[DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
			public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);

			[DllImport("user32.dll", EntryPoint = "GetWindowText")]
			public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
		}
	}
}
