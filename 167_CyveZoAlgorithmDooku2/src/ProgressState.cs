using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// 進捗ステータス
    /// </summary>
    public enum ProgressState
    {
        /// <summary>
        /// まだ始まっていない
        /// </summary>
        Stopped,

        /// <summary>
        /// 始まった
        /// </summary>
        Started,

        /// <summary>
        /// もう少しで終わる
        /// </summary>
        AlmostFinish,

        /// <summary>
        /// 終わっている
        /// </summary>
        Finish
    }
}
