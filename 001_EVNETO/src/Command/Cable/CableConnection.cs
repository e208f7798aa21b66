/*
 * Builds, for every cable record in the database, a map of which symbols its wires reach on either
 * side of the cable's terminals, and answers lookups on that map. GetConnections loads cables and
 * all wire rows, picks each cable's segment wires and finds the terminal symbols they touch. It
 * then follows wires outward by shared endpoints (IsConnect) or, failing that, by signal code.
 * Each traced route ends in a symbol, which is stored with the route's last wire and its start
 * terminal: on the to side for routes from segment wires, on the from side for routes from wires
 * attached at the terminal. One working wire list is shared across all cables, so a wire consumed
 * while tracing one cable is not available to later ones.
 */
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace EVNETO.Command.Cable
{
    /// <summary>
    /// Instances are built by GetConnections; the lookup methods only read the two private lists
    /// filled there.
    /// </summary>
    public class CableConnection
    {
        #region プロパティ

        /// <summary>
        /// The setter ignores null and copies into the existing _cableId instead of replacing the
        /// reference, so the object this getter returns stays the same.
        /// </summary>
        [Browsable(false)]
        public IJEObjId CableHandle { get { return this._cableId; } set { if (value == null) { return; } this._cableId.CopyFrom(value); } }

        public CableRecord Record { get; set; }

        [Browsable(true)]
        [DisplayName("ケーブル")]
        public string CableName { get; set; }

        /// <summary>
        /// Distinct symbol ids over all from-side entries; the query is deferred, so it reflects
        /// the list at the time it is enumerated.
        /// </summary>
        [Browsable(false)]
        public IEnumerable<IJEObjId> FromSymbols { get { return this._fromSymbolWithWire.Select(sw => sw.SymbolId).Distinct(); } }

        [Browsable(false)]
        public IEnumerable<IJEObjId> ToSymbols { get { return this._toSymbolWithWire.Select(sw => sw.SymbolId).Distinct(); } }

        #endregion

        #region メソッド

        /// <summary>
        /// Searches from-side entries before to-side ones and returns the wire of the first entry
        /// whose symbol equals symId, or null when none does; a symbol on both sides yields its
        /// from-side wire.
        /// </summary>
        public IJEObjId GetWireOfSymbol(IJEObjId symId)
        {
            List<SymbolWithWireOfCable> list = new List<SymbolWithWireOfCable>();
            list.AddRange(this._fromSymbolWithWire);
            list.AddRange(this._toSymbolWithWire);
            SymbolWithWireOfCable found = list.FirstOrDefault(sw => sw.SymbolId != null && sw.SymbolId.Equals(symId));

            if(found != null)
            {
                return found.WireId;
            }
            else
            {
                return null;
            }
        }

        public IEnumerable<IJEObjId> GetCableTerminals()
        {
            List<SymbolWithWireOfCable> list = new List<SymbolWithWireOfCable>();
            list.AddRange(this._fromSymbolWithWire);
            list.AddRange(this._toSymbolWithWire);

            // Distinct runs before null removal, so several entries without a terminal collapse
            // into one null that RemoveAll then drops.
            List<IJEObjId> addes = list.Select(sw => sw.CableTermial).Distinct().ToList();
            addes.RemoveAll(sw => sw == null);
            return addes;
        }

        /// <summary>
        /// Empty for a null terminal; otherwise a deferred query over to-side entries that started
        /// at this terminal, with no Distinct, so a symbol reached by several routes can repeat.
        /// </summary>
        public IEnumerable<IJEObjId> GetToSymbolsOfTerminal(IJEObjId cableTerminal)
        {
            if (cableTerminal == null)
            {
                return Enumerable.Empty<IJEObjId>();
            }

            return this._toSymbolWithWire.Where(sw => cableTerminal.Equals(sw.CableTermial)).Select( sw => sw.SymbolId );
        }

        /// <summary>
        /// Null when either argument is null or no to-side entry pairs this terminal with this
        /// symbol; with several matches the first one added wins.
        /// </summary>
        public IJEObjId GetToWire(IJEObjId cableTerminal, IJEObjId symbol)
        {
            if (cableTerminal == null || symbol == null)
            {
                return null;
            }

            SymbolWithWireOfCable found = this._toSymbolWithWire.FirstOrDefault(sw => cableTerminal.Equals(sw.CableTermial) && symbol.Equals(sw.SymbolId));

            if (found == null)
            {
                return null;
            }

            return found.WireId;
        }

        /// <summary>
        /// Mirror of GetToSymbolsOfTerminal over the from-side entries.
        /// </summary>
        public IEnumerable<IJEObjId> GetFromSymbolsOfTerminal(IJEObjId cableTerminal)
        {
            if (cableTerminal == null)
            {
                return Enumerable.Empty<IJEObjId>();
            }

            return this._fromSymbolWithWire.Where(sw => cableTerminal.Equals(sw.CableTermial)).Select(sw => sw.SymbolId);
        }

        /// <summary>
        /// Mirror of GetToWire over the from-side entries, with the same null results.
        /// </summary>
        public IJEObjId GetFromWire(IJEObjId cableTerminal, IJEObjId symbol)
        {
            if (cableTerminal == null || symbol == null)
            {
                return null;
            }

            SymbolWithWireOfCable found = this._fromSymbolWithWire.FirstOrDefault(sw => cableTerminal.Equals(sw.CableTermial) && symbol.Equals(sw.SymbolId));

            if (found == null)
            {
                return null;
            }

            return found.WireId;
        }

        /// <summary>
        /// Returns the name set from the record's Tag by GetConnections.
        /// </summary>
        public override string ToString()
        {
            return this.CableName;
        }

        #endregion

        #region ローカル静的メソッド

        /// <summary>
        /// True when both wires are on the same page and cur's start point coincides with either
        /// end of w, compared by MathUtility.IsEqualPoint3d. Example: cur starting at (0,0) and w
        /// running from (5,0) to (0,0) match through w's end point.
        /// </summary>
        public static bool IsConnectFrom(WireInfoRecord cur, WireInfoRecord w)
        {
            if (cur == null || w == null)
            {
                return false;
            }

            if (cur.PageNodeId != w.PageNodeId)
            {
                return false;
            }

            if (MathUtility.IsEqualPoint3d(cur.FromPoint, w.FromPoint))
            {
                return true;
            }
            if (w.ToPoint.HasValue)
            {
                if(MathUtility.IsEqualPoint3d(cur.FromPoint, w.ToPoint.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as IsConnectFrom but for cur's end point; a cur without an end point never
        /// connects this way.
        /// </summary>
        public static bool IsConnectTo(WireInfoRecord cur, WireInfoRecord w)
        {
            if (cur == null || w == null)
            {
                return false;
            }

            if (cur.PageNodeId != w.PageNodeId)
            {
                return false;
            }

            if (!cur.ToPoint.HasValue)
            {
                return false;
            }

            if (MathUtility.IsEqualPoint3d(cur.ToPoint.Value, w.FromPoint))
            {
                return true;
            }
            if (w.ToPoint.HasValue)
            {
                if (MathUtility.IsEqualPoint3d(cur.ToPoint.Value, w.ToPoint.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Contact at any pair of ends; the tracing loops in GetConnections use it to find the
        /// wires that continue a route.
        /// </summary>
        public static bool IsConnect(WireInfoRecord cur, WireInfoRecord w)
        {
            return IsConnectFrom(cur, w) || IsConnectTo(cur, w);
        }

        /// <summary>
        /// Result of one traced route: the symbol reached, the wire that reached it, and the cable
        /// terminal the route began at, which may be null.
        /// </summary>
        private class SymbolWithWireOfCable
        {
            public IJEObjId SymbolId { get; private set; }
            public IJEObjId WireId { get; private set; }

            public IJEObjId CableTermial { get; private set; }

            public SymbolWithWireOfCable(IJEObjId symId, IJEObjId wireId, IJEObjId cableTerminal)
            {
                this.SymbolId = symId;
                this.WireId = wireId;
                this.CableTermial = cableTerminal;
            }
        }

        /// <summary>
        /// The start terminal is the one on the first wire's page whose handle is that wire's from
        /// symbol, else its to symbol. The end symbol is the last wire's from symbol unless it is
        /// empty or is itself a terminal, in which case the to symbol is tried the same way; null
        /// when neither qualifies. The route must be non-empty, since First throws otherwise.
        /// </summary>
        static SymbolWithWireOfCable GetSymbolIds(List<WireInfoRecord> route, IEnumerable<IJEObjId> cableTerminalIds)
        {
            WireInfoRecord startWire = route.First();
            IJEObjId terminal = cableTerminalIds.FirstOrDefault(cs => startWire.PageNodeId == cs.PageNodeId && startWire.FromSymbolHandle == cs.Handle );

            if(terminal == null)
            {
                terminal = cableTerminalIds.FirstOrDefault(cs => startWire.PageNodeId == cs.PageNodeId && startWire.ToSymbolHandle == cs.Handle);
            }

            string symbolHandle = route.Last().FromSymbolHandle;
            // Both candidates are paired with the last wire's id on the last wire's page.
            string wireHandle = route.Last().Handle;
            long pageNodeId = route.Last().PageNodeId;
            if (!string.IsNullOrEmpty(symbolHandle))
            {
                IJEObjId idSym = new IJEObjId(pageNodeId, symbolHandle);
                if (!cableTerminalIds.Any(id => id.Equals(idSym)))
                {
                    return new SymbolWithWireOfCable(idSym, new IJEObjId(pageNodeId, wireHandle), terminal);
                }
            }
            symbolHandle = route.Last().ToSymbolHandle;
            pageNodeId = route.Last().PageNodeId;
            if (!string.IsNullOrEmpty(symbolHandle))
            {
                IJEObjId idSym = new IJEObjId(pageNodeId, symbolHandle);

                if (!cableTerminalIds.Any(id => id.Equals(idSym)))
                {
                    return new SymbolWithWireOfCable(idSym, new IJEObjId(pageNodeId, wireHandle), terminal);
                }
            }

            return null;
        }

        /// <summary>
        /// Wires are removed from allWires as each cable traces them, so cables that come earlier
        /// in the order GetRecords returns claim shared wires first.
        /// </summary>
        public static List<CableConnection> GetConnections(DBConnection conn)
        {
            List<CableRecord> cables = CableRecord.GetRecords(conn, -1);
            List<WireInfoRecord> allWires = new List<WireInfoRecord>();
            // Any INNER JOIN in the query becomes LEFT JOIN, so wire rows without a matching
            // joined row are still loaded.
            DataTable dataTable = conn.Execute(WireInfoRecord.QueryWireInfo.Replace("INNER JOIN", "LEFT JOIN"));
            allWires.AddRange(dataTable.AsEnumerable().Select(r => new WireInfoRecord(r)));

            List<WireInfoRecord> originAllWires = new List<WireInfoRecord>();
            originAllWires.AddRange(allWires);

            List<CableConnection> connections = new List<CableConnection>();

            // No cables gives an empty list.
            if (!cables.Any())
            {
                return connections;
            }

            foreach (CableRecord cable in cables)
            {
                CableConnection connection = new CableConnection();
                connection.Record = cable;
                // Goes through the setter, so a null EVNETOId leaves the default id in place.
                connection.CableHandle = cable.EVNETOId;

                connection.CableName = cable.Tag;

                // Segment wires are matched by handle on the cable's own page only.
                List<WireInfoRecord> toWires = allWires.Where(w => w.PageNodeId == cable.PageNodeId && cable.SegmentHandles.Contains(w.Handle)).ToList();

                // Drops wires whose two ends name the same non-empty symbol before any tracing.
                allWires.RemoveAll(w => !string.IsNullOrEmpty(w.FromSymbolHandle) && w.FromSymbolHandle == w.ToSymbolHandle);

                // 配線が記号未接続のため直接ハンドル一致で検出
                allWires.RemoveAll(w => toWires.Contains(w));

                List<IJEObjId> terminals = new List<IJEObjId>();

                // A segment wire contributes one terminal: its from symbol if that is among the
                // cable's terminal handles, otherwise its to symbol; a wire touching neither is
                // skipped. A terminal touched by several segments is added once per segment.
                foreach (WireInfoRecord w in toWires)
                {
                    string foundTermHandle = null;

                    if (cable.TerminalHandles.Contains(w.FromSymbolHandle))
                    {
                        foundTermHandle = w.FromSymbolHandle;
                    }
                    else if (cable.TerminalHandles.Contains(w.ToSymbolHandle))
                    {
                        foundTermHandle = w.ToSymbolHandle;
                    }
                    else
                    {
                        continue;
                    }
                    terminals.Add(new IJEObjId(w.PageNodeId, foundTermHandle));
                }

                // Handles only, without page; used to tell a cable terminal apart from the symbols
                // routes reach.
                List<string> cableSymbols = terminals.Select(s => s.Handle).ToList();

                // ケーブルからくる
                foreach (WireInfoRecord toWire in toWires)
                {
                    string terminalHandle = null;

                    // Same precedence as above, from symbol before to symbol.
                    if (cableSymbols.Contains(toWire.FromSymbolHandle))
                    {
                        terminalHandle = toWire.FromSymbolHandle;
                    }
                    else if (cableSymbols.Contains(toWire.ToSymbolHandle))
                    {
                        terminalHandle = toWire.ToSymbolHandle;
                    }
                    else
                    {
                        continue;
                    }

                    // Wires attached at the terminal: those ending on it, or only when none do,
                    // those starting from it. They seed the from-side routes and are removed
                    // before the to-side trace so it cannot walk into them.
                    List<WireInfoRecord> fromFires = allWires.Where(w => w.PageNodeId == cable.PageNodeId && w.ToSymbolHandle == terminalHandle).ToList();

                    if (!fromFires.Any())
                    {
                        // ケーブルから枝出しされたケース
                        fromFires = allWires.Where(w => w.PageNodeId == cable.PageNodeId && w.FromSymbolHandle == terminalHandle).ToList();
                    }

                    // 引出し線をいったん削っておく
                    allWires.RemoveAll(w => fromFires.Contains(w));

                    // first is the main route; routes starts with it and gains branch copies
                    // below.
                    List<WireInfoRecord> first = new List<WireInfoRecord>();
                    first.Add(toWire);
                    List<List<WireInfoRecord>> routes = new List<List<WireInfoRecord>>();
                    routes.Add(first);

                    // Extends the main route from its last wire. Every wire taken is removed from
                    // allWires, so each pass either consumes at least one wire from a finite list
                    // or breaks, which ends the loop.
                    while (true)
                    {
                        WireInfoRecord lastWire = first.Last();

                        List<WireInfoRecord> nextWires = allWires.Where(w => CableConnection.IsConnect(lastWire, w)).ToList();
                        if (!nextWires.Any())
                        {
                            // Used when nothing touches geometrically: a last wire with no from
                            // symbol but a signal code jumps to every remaining wire with that
                            // code, on any page.
                            if(string.IsNullOrEmpty(lastWire.FromSymbolHandle) && !string.IsNullOrEmpty(lastWire.SignalCode))
                            {
                                // 枝線で接続されていない

                                nextWires.AddRange(allWires.Where(w => w.SignalCode == lastWire.SignalCode));
                                if (!nextWires.Any())
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        allWires.RemoveAll(w => nextWires.Contains(w));

                        // The first new wire extends the main route; each other one starts a
                        // branch that copies the route as it was before this step plus that wire.
                        // Branches are not extended further. Example: main [A] with next wires B
                        // and C gives main [A,B] and branch [A,C]; the next pass continues only
                        // from B.
                        List<WireInfoRecord> baseLast = new List<WireInfoRecord>(first);
                        for(int i=0; i < nextWires.Count; i++)
                        {
                            WireInfoRecord addW = nextWires.ElementAt(i);
                            if(i == 0)
                            {
                                first.Add(addW);
                            }
                            else
                            {
                                List<WireInfoRecord> next = new List<WireInfoRecord>(baseLast);
                                next.Add( addW );
                                routes.Add(next);
                            }
                        }
                    }

                    List<string> newSymbolHandles = routes.Select(r => r.Last().FromSymbolHandle).Distinct().ToList();
                    newSymbolHandles.AddRange(routes.Select(r => r.Last().ToSymbolHandle).Distinct());

                    // 空白と自記号
                    newSymbolHandles.RemoveAll(s => string.IsNullOrEmpty(s));
                    newSymbolHandles.RemoveAll(s => cableSymbols.Contains(s));

                    // Each route, main or branch, yields at most one to-side entry through
                    // GetSymbolIds.
                    foreach(List<WireInfoRecord> route in routes)
                    {
                        WireInfoRecord startWire = route.First();
                        IJEObjId terminal = terminals.FirstOrDefault(cs => startWire.PageNodeId == cs.PageNodeId && startWire.FromSymbolHandle == cs.Handle);

                        if (terminal == null)
                        {
                            terminal = terminals.FirstOrDefault(cs => startWire.PageNodeId == cs.PageNodeId && startWire.ToSymbolHandle == cs.Handle);
                        }
                        SymbolWithWireOfCable wc = GetSymbolIds(route, terminals);

                        if (wc != null)
                        {
                            connection._toSymbolWithWire.Add(wc);
                        }
                    }

                    // Each wire attached at the terminal is traced the same way, with the same
                    // fallback and branching, and its routes go to the from side.
                    foreach (WireInfoRecord frW in fromFires)
                    {
                        List<WireInfoRecord> first2 = new List<WireInfoRecord>();
                        first2.Add(frW);
                        List<List<WireInfoRecord>> routes2 = new List<List<WireInfoRecord>>();
                        routes2.Add(first2);

                        while (true)
                        {
                            WireInfoRecord lastWire = first2.Last();

                            List<WireInfoRecord> prevWires = allWires.Where(w => CableConnection.IsConnect(lastWire, w)).ToList();
                            if (!prevWires.Any())
                            {
                                if (string.IsNullOrEmpty(lastWire.FromSymbolHandle) && !string.IsNullOrEmpty(lastWire.SignalCode))
                                {
                                    // 枝線で接続されていない

                                    prevWires.AddRange(allWires.Where(w => w.SignalCode == lastWire.SignalCode));
                                    if (!prevWires.Any())
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }

                            allWires.RemoveAll(w => prevWires.Contains(w));

                            List<WireInfoRecord> baseLast2 = new List<WireInfoRecord>(first2);
                            for (int i = 0; i < prevWires.Count; i++)
                            {
                                WireInfoRecord addW = prevWires.ElementAt(i);
                                if (i == 0)
                                {
                                    first2.Add(addW);
                                }
                                else
                                {
                                    List<WireInfoRecord> next = new List<WireInfoRecord>(baseLast2);
                                    next.Add(addW);
                                    routes2.Add(next);
                                }
                            }
                        }

                        List<string> newSymbolHandles2 = routes2.Select(r => r.Last().FromSymbolHandle).Distinct().ToList();
                        newSymbolHandles2.AddRange(routes2.Select(r => r.Last().ToSymbolHandle).Distinct());

                        // 空白と自記号
                        newSymbolHandles2.RemoveAll(s => string.IsNullOrEmpty(s));
                        newSymbolHandles2.RemoveAll(s => cableSymbols.Contains(s));

                        foreach (List<WireInfoRecord> route in routes2)
                        {
                            WireInfoRecord startWire = route.First();
                            IJEObjId terminal = terminals.FirstOrDefault(cs => startWire.PageNodeId == cs.PageNodeId && startWire.ToSymbolHandle == cs.Handle);

                            if (terminal == null)
                            {
                                terminal = terminals.FirstOrDefault(cs => startWire.PageNodeId == cs.PageNodeId && startWire.FromSymbolHandle == cs.Handle);
                            }
                            // A null result, when the route's end reaches no symbol other than a
                            // terminal, adds nothing.
                            SymbolWithWireOfCable wc2 = GetSymbolIds(route, terminals);

                            if (wc2 != null)
                            {
                                connection._fromSymbolWithWire.Add(wc2);
                            }
                        }
                    }

                    // Reached once per segment wire that found a terminal, so a cable whose
                    // segments touch no terminal is left out of the result.
                    if(!connections.Any(cn => cn.CableHandle == cable.EVNETOId))
                    {
                        connections.Add(connection);
                    }
                }
            }

            return connections;
        }

        #endregion

        #region ローカル変数

        /// <summary>
        /// Filled by GetConnections: from-side entries come from wires attached at terminals,
        /// to-side entries from the cable's segment wires.
        /// </summary>
        List<SymbolWithWireOfCable> _fromSymbolWithWire = new List<SymbolWithWireOfCable>();
        List<SymbolWithWireOfCable> _toSymbolWithWire = new List<SymbolWithWireOfCable>();

        public List<CableConnection> OtherCablesFrom { get; } = new List<CableConnection>();

        public List<CableConnection> OtherCablesTo { get; } = new List<CableConnection>();

        /// <summary>
        /// Starts as a default id and is overwritten through the CableHandle setter.
        /// </summary>
        IJEObjId _cableId = new IJEObjId();

        #endregion
    }
}
