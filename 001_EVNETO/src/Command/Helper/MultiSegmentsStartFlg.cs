/*
 * Enumerates four starting choices for a multi-segment operation; with no explicit values they
 * number 0 to 3 in declaration order.
 */
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;

using EVNETO.PageObject;
using EVNETO.Common;
using EVNETO.Common.Symbol;

namespace EVNETO.Command.Helper
{
    public enum MultiSegmentsStartFlg
    {
        Horizontal,     //水平
        Vertical,       //垂直
        Symbol,         //機器シンボルより
        Wire            //実線より
    }
}
