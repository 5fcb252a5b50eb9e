using System;
using System.Collections.Concurrent;
using System.Reflection;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// Logger provides a simple implementation of the Log file output
	/// capability.
	/// 
	/// Logger has a special static property called <c>LogDebugInfo</c>, which defaults to false.
	/// To output debug information, you can turn on LogDebugInfo for certain debuging sessions, or permanently.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Start times of open time studies, by key; created by Initialize, so callers initialize
		/// before touching it.
		/// </summary>
		private static ConcurrentDictionary<string, DateTime> _TimeStudy;

		private static string _AppName;

		private static bool _Initialized;

		/// <summary>
		/// Stops recursion: handling the error can log a message that itself contains "error".
		/// </summary>
		private static bool _HandlingErrData;

		/// <summary>
		///事件
		/// </summary>
		public static event LogHandler Handler;

		/// <summary>
		/// 事件
		/// </summary>
		public static event LogHandler FlagHandler;

		/// <summary>
		/// 事件
		/// </summary>
		public static event EventHandler Initialized;

		/// <summary>
		/// 取得或設定是否除錯紀錄
		/// </summary>
		public static bool LogDebugInfo { get; set; }

		/// <summary>
		/// 啟始
		/// </summary>
		/// <param name="Name">名稱</param>
		public static void Initialize(string Name)
		{
			// Only the first call takes effect; later calls are ignored even with a different
			// name.
			if (_Initialized)
			{
				return;
			}

			// Null or empty falls back to the Brand preference, or to "JALLERIX" if reading it throws.
			if (string.IsNullOrEmpty(Name))
			{
				try
				{
					Name = ConfigMan.Instance.GetAppPreference("Brand");
				}
				catch
				{
					Name = "JALLERIX";
				}
			}

			_TimeStudy = new ConcurrentDictionary<string, DateTime>();
			_AppName = Name;
			Log.Initialize(_AppName);
			// Added once only, because the guard above stops a second subscription.
			Handler += Log.ToFile;

			new TimeStudyFormat();

			// Must be set before the session entry is logged below, or LogData would call
			// Initialize again.
			_Initialized = true;
			var sessionFormat = new SessionFormat();
			// Defaults to debug, so debug logging turns on if reading preferences throws before
			// LogLevel is read.
			var str = "debug";
			try
			{
				sessionFormat.Brand = ConfigMan.Instance.GetAppPreference("Brand");
				sessionFormat.Market = ConfigMan.Instance.GetAppPreference("Market");
				str = ConfigMan.Instance.GetAppPreference("LogLevel");
			}
			catch
			{
			}

			// A null LogLevel leaves LogDebugInfo as it was; any value other than "debug" (any
			// case) turns it off.
			if (str != null)
			{
				LogDebugInfo = str.ToLower() == "debug";
			}

			var name1 = Assembly.GetExecutingAssembly().GetName();
			sessionFormat.PlatformVersion = name1.Name + " " + name1.Version;
			var entryAssembly = Assembly.GetEntryAssembly();
			// GetEntryAssembly can return null, and then no session entry is written.
			if (entryAssembly != null)
			{
				var name2 = entryAssembly.GetName();
				sessionFormat.BrandVersion = name2.Name + " " + name2.Version;
				LogData(sessionFormat, null);
			}

			if (Initialized != null)
			{
				Initialized.Invoke(null, new EventArgs());
			}
		}

		/// <summary>
		/// 紀錄資料
		/// </summary>
		/// <param name="format">格式處理器</param>
		/// <param name="data">資料</param>
		public static void LogData(IFormatHandler format, object data)
		{
			// Before the first Initialize, _AppName is null, so the Brand preference supplies the
			// name.
			if (!_Initialized)
			{
				Initialize(_AppName);
			}

			if (Handler != null)
			{
				Handler.Invoke(format, data);
			}
		}

		/// <summary>
		/// 紀錄除錯資料
		/// </summary>
		/// <param name="format">格式處理器</param>
		/// <param name="data">資料</param>
		public static void LogDebugData(IFormatHandler format, object data)
		{
			if (LogDebugInfo)
			{
				LogData(format, data);
			}
		}

		/// <summary>
		/// 紀錄訊息
		/// </summary>
		/// <param name="message">訊息</param>
		/// <param name="useNlog">是否使用日誌工具</param>
		public static void LogData(string message, bool useNlog = false)
		{
			// Case-insensitive substring match, so "No errors" also raises a critical exception,
			// before the message is written.
			if (message != null && message.ToLower().Contains("error"))
			{
				HandleLogDataWithError(message);
			}

			LogData(new InformationFormat(), message);
		}

		/// <summary>
		/// 紀錄除錯訊息
		/// </summary>
		/// <param name="message">訊息</param>
		/// <param name="useNlog">是否使用日誌工具</param>
		public static void LogDebugData(string message, bool useNlog = false)
		{
			if (LogDebugInfo)
			{
				LogData(message, useNlog);
			}
		}

		/// <summary>
		/// Log方法進入
		/// </summary>
		/// <param name="message">訊息</param>
		public static void NLogMethodStart(string message)
		{
		}

		/// <param name="message">訊息</param>
		public static void NLogMethodEnd(string message)
		{
		}

		/// <param name="state">狀態</param>
		public static void NlogUserWait(string state)
		{
		}

		/// <param name="state">狀態</param>
		public static void NlogUserContinue(string state)
		{
		}

		/// <summary>
		/// 紀錄弊病資料
		/// </summary>
		/// <param name="format">格式處理器</param>
		/// <param name="data">資料</param>
		public static void LogDirtyData(IFormatHandler format, object data)
		{
			if (!_Initialized)
			{
				Initialize(_AppName);
			}

			// Initialize subscribes only Handler, so these entries go nowhere unless a caller
			// subscribes FlagHandler.
			if (FlagHandler != null)
			{
				FlagHandler.Invoke(format, data);
			}
		}

		/// <summary>
		/// 紀錄弊病
		/// </summary>
		/// <param name="message">訊息</param>
		public static void LogDirtyData(string message)
		{
			if (message != null && message.ToLower().Contains("error"))
			{
				HandleLogDataWithError(message);
			}

			LogDirtyData(new InformationFormat(), message);
		}

		/// <summary>
		/// 紀錄時間研究起始
		/// </summary>
		/// <param name="key">索引鍵</param>
		public static void LogTimeStudyStart(string key)
		{
			if (key == null)
			{
				return;
			}

			if (!_Initialized)
			{
				Initialize(_AppName);
			}

			// On a duplicate key, the first start time is kept and the clash is logged.
			if (_TimeStudy.TryAdd(key, DateTime.Now))
			{
				return;
			}

			LogData("The defined key is already in use: " + key);
		}

		/// <summary>
		/// 紀錄時間研究結束
		/// </summary>
		/// <param name="key">索引鍵</param>
		/// <param name="message">訊息</param>
		public static void LogTimeStudyEnd(string key, string message)
		{
			// With a null message, nothing is logged and the start entry stays open.
			if (key == null || message == null)
			{
				return;
			}

			if (!_Initialized)
			{
				Initialize(_AppName);
			}

			DateTime dateTime;
			// Removed so the key can be started again; for example, a start at 10:00:00 and an end
			// at 10:00:02 give a two-second entry.
			if (_TimeStudy.TryRemove(key, out dateTime))
			{
				var timeStudyFormat = new TimeStudyFormat
				{
					Start = dateTime,
					End = DateTime.Now
				};
				LogData(timeStudyFormat, message);
			}
			else
			{
				LogData(
					"The LogTimeStudyFormat should be invoked first before invoking the LogTimeStudyEnd method: " + key);
			}
		}

		/// <summary>
		/// 清理指定項目
		/// </summary>
		public static void Dispose()
		{
			Log.Dispose();
		}

		private static void HandleLogDataWithError(string message)
		{
			if (_HandlingErrData)
			{
				return;
			}

			_HandlingErrData = true;
			ExceptionHandler.HandleException(
				ExceptionFactory.DFuseException($"Unsupported Log Data [{message}]", ExceptionSeverity.Critical, 0));
			_HandlingErrData = false;
		}
	}
}
