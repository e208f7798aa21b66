namespace EVNETO.Common.Page
{
    /// <summary>
    /// プロジェクト全ページ処理で使用するページ保存区分（PageSaveOption のビットの組合せ）
    /// </summary>
    public struct FlagBitInProject
    {
        /// <summary>
        /// 作画用：ファイル・開いている図面・カレント図面のすべてを保存する
        /// </summary>
        public const int SakugaDenryoku = PageSaveOption.SaveAll;
    }
}
