namespace EVNETO.Common.Number
{
    /// <summary>
    /// 番号カウントインターフェース
    /// </summary>
    public interface TextNumberCounter
    {
        /// <summary>
        /// 現在の値取得
        /// </summary>
        /// <returns></returns>
        string GetCurrentValue();

        /// <summary>
        /// 次の値取得
        /// </summary>
        /// <returns></returns>
        string NextAndGetValue();

        /// <summary>
        /// 指定値分カウントアップする
        /// </summary>        
        /// <param name="count">プラスでカウントアップ，マイナスで元に戻します</param>
        /// <returns></returns>
        bool Countup(int count);
    }
}
