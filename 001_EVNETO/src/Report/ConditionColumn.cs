/*
 * Names five report condition columns; values 0 to 4 follow declaration order.
 */
using Valrolio.Quavirel.DatabaseServices;

using EVNETO.Common;
using EVNETO.Common.Symbol;
using EVNETO.PageObject;

namespace EVNETO.Report
{
    public enum ConditionColumn
    {
        PageNodeId,
        LocationNo,
        Tag,
        SymbolGroupType,
        IsParent,
    }
}
