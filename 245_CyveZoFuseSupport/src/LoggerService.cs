namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// 記錄器服務
	/// </summary>
	public class LoggerService : ILogger
	{
		/// <summary>
		/// 初始化一個 <see cref="LoggerService"/> 類別的新執行個體。
		/// </summary>
		/// <param name="applicationName">指定應用程式的名稱。</param>
		public LoggerService(string applicationName)
		{
			// Logger.Initialize treats null and empty alike and looks up the Brand preference in
			// both cases.
			if (string.IsNullOrEmpty(applicationName))
			{
				applicationName = string.Empty;
			}

			// The logger is static, so only the first initialization in the process sets the name;
			// later instances share it.
			Logger.Initialize(applicationName);
		}

		/// <summary>
		/// 紀錄資料
		/// </summary>
		/// <param name="format">指定一個格式處理常式。</param>
		/// <param name="data">指定一個資料。</param>
		public void LogData(IFormatHandler format, object data)
		{
			Logger.LogData(format, data);
		}

		/// <summary>
		/// 紀錄除錯資料
		/// </summary>
		/// <param name="format">指定一個格式處理常式。</param>
		/// <param name="data">指定一個資料。</param>
		public void LogDebugData(IFormatHandler format, object data)
		{
			Logger.LogDebugData(format, data);
		}

		/// <summary>
		/// 紀錄資料
		/// </summary>
		/// <param name="message">指定一個訊息</param>
		public void LogData(string message)
		{
			// useNlog is left at its default of false.
			Logger.LogData(message);
		}

		/// <summary>
		/// 紀錄除錯資料
		/// </summary>
		/// <param name="message">指定一個訊息</param>
		public void LogDebugData(string message)
		{
			Logger.LogDebugData(message);
		}

		/// <summary>
		/// 紀錄弊病資料
		/// </summary>
		/// <param name="format">>指定一個格式處理常式。</param>
		/// <param name="data">指定一個資料。</param>
		public void LogDirtyData(IFormatHandler format, object data)
		{
			Logger.LogDirtyData(format, data);
		}

		/// <summary>
		/// 紀錄弊病
		/// </summary>
		/// <param name="message">指定一個訊息</param>
		public void LogDirtyData(string message)
		{
			Logger.LogDirtyData(message);
		}

		/// <summary>
		/// 紀錄時間研究起始
		/// </summary>
		/// <param name="key">指定一個索引。</param>
		public void LogTimeStudyStart(string key)
		{
			Logger.LogTimeStudyStart(key);
		}

		/// <summary>
		/// 紀錄時間研究結束
		/// </summary>
		/// <param name="key">指定一個索引。</param>
		/// <param name="message">指定一個訊息。</param>
		public void LogTimeStudyEnd(string key, string message)
		{
			Logger.LogTimeStudyEnd(key, message);
		}

		/// <summary>
		/// 清理指定項目
		/// </summary>
		public void Dispose()
		{
			// Disposes the shared static log, which affects every instance and every direct Logger
			// caller.
			Logger.Dispose();
		}
	}
}
