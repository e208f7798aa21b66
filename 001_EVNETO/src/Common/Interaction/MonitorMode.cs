/*
 * Enum of three monitoring judgements (empty space, symbol or wire), numbered 0 to 2 in
 * declaration order.
 */
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace EVNETO.Common.Interaction
{
    public enum MonitorMode
    {
        /// <summary>
        /// 空きスペース判定
        /// </summary>
        EmptySpace,
        /// <summary>
        /// シンボル判定
        /// </summary>
        Symbol,
        /// <summary>
        /// 配線判定
        /// </summary>
        Wire
    }
}
