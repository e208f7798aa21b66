/*
 * Finds the first segment on a given page that is marked as primary for a given wire-number symbol
 * handle, searching the supplied wire elements.
 */
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
    public class PageWireUtils
    {
        public static Segment GetPrimarySegment(Transaction tran, Database db, long pageNodeId, IEnumerable<WireElement> elems, string wireNoHandle)
        {
            // Elements are filtered by page and handle before GetSymbol is called, so only
            // matching elements are loaded. LINQ stops at the first primary Segment. The result is
            // null when none match or none load as a Segment.
            return elems
                .Where((elem) => elem.PageNodeId == pageNodeId && elem.GetWireNoSymbolHandle() == wireNoHandle)
                .Select((elem) => elem.GetSymbol(tran, db) as Segment)
                .FirstOrDefault((seg) => seg != null && seg.IsWireNoPrimary);
        }
    }
}
