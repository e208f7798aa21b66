namespace EVNETO.Common.Utility
{
    /// <summary>
    /// 名称とその位置（行番号など）の組
    /// </summary>
    /// <typeparam name="TName">名称の型</typeparam>
    /// <typeparam name="TIndex">位置の型</typeparam>
    public class NameIndexPair<TName, TIndex>
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="index">位置</param>
        public NameIndexPair(TName name, TIndex index)
        {
            Name = name;
            Index = index;
        }

        /// <summary>名称</summary>
        public TName Name { get; private set; }

        /// <summary>位置</summary>
        public TIndex Index { get; private set; }
    }
}
