namespace CyveZo.Fuse.Support
{
	/// <summary>
	/// 例外重大性
	/// </summary>
	public enum ExceptionSeverity
	{
		/// <summary>
		/// 無關緊要
		/// </summary>
		Negligible = 0,

		/// <summary>
		/// 未處理
		/// </summary>
		Unhandled,

		/// <summary>
		/// 重大
		/// </summary>
		Critical,

		/// <summary>
		/// 中度
		/// </summary>
		Intermediate,

		/// <summary>
		/// 警告
		/// </summary>
		Warning,

	}
}
