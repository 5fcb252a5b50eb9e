namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// 格式處理器介面
	/// </summary>
	public interface IFormatHandler
	{
		/// <summary>
		/// 格式
		/// </summary>
		/// <param name="data">資料</param>
		/// <returns>字串</returns>
		string Format(object data);
	}
}
