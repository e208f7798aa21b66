/*
 * Holds the wire elements traced from a start element as WireUnit sets and finds or marks the
 * segment that is primary for wire numbering. WireInfo combines a main unit with sub units and
 * asks them in order: first the main unit, then each sub unit until one succeeds. WireElementInfo
 * pairs an element with its wire-number symbol, which it fetches once when it is built. Marking a
 * segment sets its flag and saves it through AppSave in the caller's transaction.
 */
using EVNETO.PageObject;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
    class WireInfo
    {
        public WireUnit MainWire { get; set; }
        public List<WireUnit> SubWires { get; set; }

        public WireInfo(WireUnit mainWire)
        {
            MainWire = mainWire;
            SubWires = new List<WireUnit>();
        }

        public Segment GetPrimarySegment()
        {
            var segment = MainWire.GetPrimarySegment();
            if (segment != null)
                return segment;

            // FirstOrDefault stops at the first sub unit that has a primary segment and yields
            // null when none does.
            return SubWires.Select(subWire => subWire.GetPrimarySegment()).FirstOrDefault(seg => seg != null);
        }

        public bool SetPrimarySegment(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            if (MainWire.SetPrimarySegment(tran, db))
                return true;

            // Any short-circuits, so only the first unit able to mark a segment is changed.
            return SubWires.Any(subWire => subWire.SetPrimarySegment(tran, db));
        }
    }

    class WireUnit
    {
        public WireElementInfo Start { get; internal set; }
        /// <summary>
        /// A set, so adding the same element twice keeps one copy.
        /// </summary>
        public ISet<WireElement> Wire { get; internal set; }

        private readonly List<WatariSymbol> terminatedSymbols;
        public IEnumerable<WatariSymbol> TerminatedSymbols => terminatedSymbols;

        public WireUnit(WireElementInfo start)
        {
            Start = start;
            Wire = new HashSet<WireElement>();
            terminatedSymbols = new List<WatariSymbol>();
        }

        public void AddWireElement(WireElement elem)
        {
            Wire.Add(elem);
        }

        public void AddTerminatedSymbol(WatariSymbol symbol)
        {
            terminatedSymbols.Add(symbol);
        }

        public bool IsValid()
        {
            // A unit with no wire elements is invalid, even if it has terminated symbols.
            return Wire.Any();
        }

        /// <summary>
        /// True only when the start element is a watari symbol and a terminated symbol shares its
        /// signal code. For example, a start with code "S1" and a terminated symbol with code "S1"
        /// gives true.
        /// </summary>
        public bool IsStartedByWatariLink()
        {
            if (!(Start.Element is WatariSymbol startWatari))
                return false;

            return terminatedSymbols.Any(sym => sym.SignalCode == startWatari.SignalCode);
        }

        public Segment GetPrimarySegment()
        {
            var segments = Wire.Where(elem => elem is Segment segment && segment.IsWireNoPrimary);
            if (!segments.Any())
                return null;

            return (Segment)segments.First();
        }

        /// <summary>
        /// The start element is marked first if it is a segment. Otherwise the first Segment in the
        /// set's enumeration order is marked. This method does not clear flags on other segments.
        /// </summary>
        public bool SetPrimarySegment(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            if (Start.Element is Segment)
            {
                var startSegment = (Segment)Start.Element;
                startSegment.IsWireNoPrimary = true;
                startSegment.AppSave(tran, db);

                return true;
            }

            foreach (var elem in Wire)
            {
                if (elem is Segment)
                {
                    var segment = (Segment)elem;
                    segment.IsWireNoPrimary = true;
                    segment.AppSave(tran, db);

                    return true;
                }
            }

            return false;
        }
    }

    class WireElementInfo
    {
        public WireElement Element { get; internal set; }
        public WireNoSymbol WireNo { get; internal set; }

        public WireElementInfo(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, WireElement elem)
        {
            Element = elem;
            WireNo = elem.GetWireNoSymbol(tran, db);
        }
    }
}
