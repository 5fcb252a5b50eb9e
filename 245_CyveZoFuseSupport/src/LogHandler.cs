namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// 日誌處理器
	/// </summary>
	/// <param name="format">格式處理器</param>
	/// <param name="data">資料</param>
	/// <seealso cref="IFormatHandler"/>
	public delegate void LogHandler(IFormatHandler format, object data);
}
