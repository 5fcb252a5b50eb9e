using System;

namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// 定義日誌介面抽象，可依據不同日誌工具實做。
	/// </summary>
	public interface ILogger : IDisposable
	{
		/// <summary>
		/// 紀錄資料
		/// </summary>
		/// <param name="format">指定一個格式處理常式。</param>
		/// <param name="data">指定一個資料。</param>
		void LogData(IFormatHandler format, object data);

		/// <summary>
		/// 紀錄除錯資料
		/// </summary>
		/// <param name="format">指定一個格式處理常式。</param>
		/// <param name="data">指定一個資料。</param>
		void LogDebugData(IFormatHandler format, object data);

		/// <summary>
		/// 紀錄資料
		/// </summary>
		/// <param name="message">指定一個訊息</param>
		void LogData(string message);

		/// <summary>
		/// 紀錄除錯資料
		/// </summary>
		/// <param name="message">指定一個訊息</param>
		void LogDebugData(string message);

		/// <summary>
		/// 紀錄弊病資料
		/// </summary>
		/// <param name="format">>指定一個格式處理常式。</param>
		/// <param name="data">指定一個資料。</param>
		void LogDirtyData(IFormatHandler format, object data);

		/// <summary>
		/// 紀錄弊病
		/// </summary>
		/// <param name="message">指定一個訊息</param>
		void LogDirtyData(string message);

		/// <summary>
		/// 紀錄時間研究起始
		/// </summary>
		/// <param name="key">指定一個索引。</param>
		void LogTimeStudyStart(string key);

		/// <summary>
		/// 紀錄時間研究結束
		/// </summary>
		/// <param name="key">指定一個索引。</param>
		/// <param name="message">指定一個訊息。</param>
		void LogTimeStudyEnd(string key, string message);
	}
}
