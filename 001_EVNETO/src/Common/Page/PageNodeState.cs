namespace EVNETO.Common.Page
{
    /// <summary>
    /// ページの状態区分（PageSaveOption のビットに対応）
    /// </summary>
    public struct PageNodeState
    {
        /// <summary>DWGファイルのみのページ</summary>
        public const int Dwg = PageSaveOption.SaveFilePage;
        /// <summary>開いている図面（レイヤ）のページ</summary>
        public const int Layer = PageSaveOption.SaveOpenedPage;
        /// <summary>カレント図面（シンボル編集中）のページ</summary>
        public const int Symbol = PageSaveOption.SaveCurrentPage;
    }
}
