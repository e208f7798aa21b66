using EVNETO.Common.Page;

namespace EVNETO.Common.Constants
{
    /// <summary>
    /// ページ処理対象の区分（PageSaveOption のビットの組合せ）
    /// </summary>
    public static class PageObjectKind
    {
        /// <summary>
        /// ファイルのページと開いている（カレント以外の）ページ
        /// </summary>
        public const int LYLPageAndNonPage = PageSaveOption.SaveFilePage | PageSaveOption.SaveOpenedPage;
    }
}
