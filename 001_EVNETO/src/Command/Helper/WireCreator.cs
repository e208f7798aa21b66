using System;
using System.Collections.Generic;

using EVNETO.PageObject;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 配線取得インターフェース
    /// </summary>
    public interface WireCreator
    {
        /// <summary>
        /// 開始配線要素から配線を探索する
        /// </summary>
        /// <param name="start">開始配線要素</param>
        /// <param name="proc">各配線要素に対する処理</param>
        void SearchWire(WireElement start, Func<WireElement, bool> proc);

        /// <summary>
        /// 開始配線要素から配線を取得する
        /// </summary>
        /// <param name="start">開始配線要素</param>
        /// <returns></returns>
        IList<WireElement> GetWire(WireElement start);
    }
}
