namespace EVNETO.Common.Utility
{
    /// <summary>
    /// 色番号（ACI）
    /// </summary>
    public enum ColorIndex : short
    {
        /// <summary>白（背景によって黒）</summary>
        White = 7,
    }
}
