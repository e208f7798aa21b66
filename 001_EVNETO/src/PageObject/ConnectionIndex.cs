namespace EVNETO.PageObject
{
    /// <summary>
    /// 線分の接続端（ConnectIndex の値）
    /// </summary>
    public enum ConnectionIndex : short
    {
        /// <summary>始点側</summary>
        From = 0,
        /// <summary>終点側</summary>
        To = 1,
    }
}
