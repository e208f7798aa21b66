using EVNETO.ProjectObject;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 線番号スタイル取得インターフェース
    /// </summary>
    public interface StyleLineNumberCreator
    {
        /// <summary>
        /// 現在のスタイル取得
        /// </summary>
        /// <returns></returns>
        StyleLineNumber GetCurrentStyle();

        /// <summary>
        /// 次のスタイル取得
        /// </summary>
        /// <returns></returns>
        StyleLineNumber NextAndGetStyle();
    }
}
