/*
 * Builds the rows of a cable list report from the current work database. Generate loads cable
 * records for the requested page nodes and locations, then loads net records filtered by the
 * remaining conditions. It then walks every cable connection, pairing each to-side symbol of a
 * cable terminal with a from-side net, and adds one CableReportData row wherever at least one side
 * matches a net. GetCableRecords repeats the same cable loading and location filtering as a static
 * helper. ParseCellValue and GetCellValue turn one row into the text of a named column, and
 * FindRecords picks out the rows belonging to one cable.
 */
using EVNETO.Command.Cable;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Report
{
    /// <summary>
    /// The rows are of the private type CableReportData, so callers see them only as object and
    /// must pass them back to FindRecords or ParseCellValue to read them.
    /// </summary>
    public class CableListReportGenerator : ReportGenerator
    {
        public CableListReportGenerator()
        {
        }

        /// <summary>
        /// One report row holds a cable, the wire found for one of its terminals, and the symbols
        /// at either end. Either symbol may be null when only one side matched a net. The terminal
        /// numbers are set after construction and stay null when the symbol's handle matches
        /// neither end of the wire.
        /// </summary>
        class CableReportData
        {
            public CableRecord Cable { get; private set; }
            public WireInfoRecord Wire { get; private set; }
            public PageSymbolRecord FromSymbol { get; private set; }
            public PageSymbolRecord ToSymbol { get; private set; }
            public int? FromTerminalNo { get; set; }
            public int? ToTerminalNo { get; set; }
            public CableReportData( CableRecord cable, PageSymbolRecord from, WireInfoRecord wire, PageSymbolRecord to )
            {
                Cable = cable;
                FromSymbol = from;
                Wire = wire;
                ToSymbol = to;
            }
        }
        /// <summary>
        /// Loads the cable records of the given page nodes and, when a non-empty LocationNo list is
        /// given, keeps only cables whose Location is in it. A null condition loads with the single
        /// node id -1 and applies no location filter. PageNodeId values must be boxed longs and
        /// LocationNo values must be strings, or Cast throws.
        /// </summary>
        internal static List<CableRecord> GetCableRecords(IDictionary<ConditionColumn, IEnumerable<object>> condition)
		{
            var cond = condition?.ToDictionary(x=>x.Key, x=>x.Value);
            if (cond == null)
            {
                cond = new Dictionary<ConditionColumn, IEnumerable<object>>();
            }

            cond.Remove(ConditionColumn.LocationNo);

            string dbPath = EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;

			List<CableRecord> cableList = new List<CableRecord>();

			// When there is no PageNodeId condition, one query is still made, with -1 as the node
			// id.
			var nodeIdList = new List<long> { -1 };
			if (condition != null)
			{
				if (condition.ContainsKey(ConditionColumn.PageNodeId))
				{
					nodeIdList = condition[ConditionColumn.PageNodeId].Cast<long>().ToList();
				}
			}

			// Each node id appends its records to one list, and nothing here removes duplicates
			// across node ids.
			using (var conn = new EVNETO.Common.SQLite.DBConnection(dbPath, true))
			{
				foreach (long nodeId in nodeIdList)
				{
					cableList.AddRange(CableRecord.GetRecords(conn, nodeId));
				}
			}

			if (condition != null)
			{
				if (condition.ContainsKey(ConditionColumn.LocationNo))
				{
					List<string> locations = condition[ConditionColumn.LocationNo].Cast<string>().ToList();
					if (locations.Any())
					{
						// An empty location list means no filter; otherwise a cable is kept only
						// on an exact, case-sensitive match of its Location.
						cableList.RemoveAll(c => !locations.Contains(c.Location));
					}
				}
			}

			return cableList;
		}
		/// <summary>
		/// The condition must not be null, because it is copied without a null check. The copy
		/// drops LocationNo and PageNodeId, which apply only to cables, and the rest filters the
		/// net list. The original dictionary is still read below for those two keys.
		/// </summary>
		public override IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition)
		{
            Dictionary<ConditionColumn, IEnumerable<object>> cond = condition.ToDictionary(x => x.Key, x => x.Value);
            cond.Remove(ConditionColumn.LocationNo);
            cond.Remove(ConditionColumn.PageNodeId);

            string dbPath = EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            
            NetListDataSource ds = new NetListDataSource(dbPath);

            // Nets are sorted by their own ordering before any lookup, so when several nets fit,
            // FirstOrDefault below returns the first one in that order.
            List<CircuitSymbolWirePairRecord> nets = ds.GetRecords(cond).OrderBy(r => r).ToList();

            // Same loading as GetCableRecords: cables of the given page nodes, narrowed by
            // location, decide which connections produce rows.
            List<CableRecord> cablRecords = new List<CableRecord>();
            List<long> nodeIdList = new List<long> { -1 };
            if (condition.ContainsKey(ConditionColumn.PageNodeId))
            {
                nodeIdList = condition[ConditionColumn.PageNodeId].Cast<long>().ToList();
            }
            using (var conn = new EVNETO.Common.SQLite.DBConnection(dbPath, true))
            {
                foreach (long nodeId in nodeIdList)
                {
                    cablRecords.AddRange(CableRecord.GetRecords(conn, nodeId));
                }
            }
            if (condition.ContainsKey(ConditionColumn.LocationNo))
            {
                List<string> locations = condition[ConditionColumn.LocationNo].Cast<string>().ToList();
                if (locations.Any())
                {
                    cablRecords.RemoveAll(c => !locations.Contains(c.Location));
                }
            }

            List<CableReportData> dl = new List<CableReportData>();

            var pbInfo = EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            
            // Connections cover the whole work database, so the loop skips any connection whose
            // cable EVNETOId is not among the loaded cable records.
            var cables = CableConnection.GetConnections(pbInfo);
            foreach (CableConnection cConns in cables)
            {
                CableRecord cable = cConns.Record;

                if (!cablRecords.Any(c => c.EVNETOId == cable.EVNETOId))
                {
                    continue;
                }

                // The page's style decides below how the from side is matched.
                StyleType type = WorkDbTool.GetStyleType(pbInfo, cable.PageNodeId);

                var terminals = cConns.GetCableTerminals().ToList();
                foreach (var terminal in terminals)
                {
                    var froms = cConns.GetFromSymbolsOfTerminal(terminal).ToList();
                    var tos = cConns.GetToSymbolsOfTerminal(terminal).ToList();
                    foreach (var toSym in tos)
                    {
                        // A to-symbol with no wire from this terminal produces no row, even if a
                        // from side could be matched.
                        var toWire = cConns.GetToWire(terminal, toSym);
                        if (toWire == null)
                        {
                            continue;
                        }

                        // netInfo is the net that holds both this wire and this to-symbol.
                        var netInfo = nets.FirstOrDefault(net => toWire.Equals(net.WireInfoRecord.EVNETOId) && toSym.Equals(net.PageSymbol.IJEId));

                        CircuitSymbolWirePairRecord netFrom = null;
                        // When the style does not ignore cable terminals, the terminal itself is
                        // the from symbol: the net must list it as its page symbol, and its wire
                        // must start at the terminal's handle. Otherwise the terminal's first
                        // from-symbol and its wire are used, and a missing from-wire matches
                        // nothing.
                        if (!type.IgnoreCableTerminal)
                        {
                            netFrom = nets.FirstOrDefault(net => terminal.Handle.Equals(net.WireInfoRecord.FromSymbolHandle) && terminal.Equals(net.PageSymbol.IJEId));
                        }
                        else if (froms.Any())
                        {
                            IJEObjId fromSymId = froms.First();
                            
                            var fromWire = cConns.GetFromWire(terminal, fromSymId);
                            netFrom = nets.FirstOrDefault(net => fromSymId.Equals(net.PageSymbol.IJEId)
                                                               && fromWire != null && fromWire.Equals(net.WireInfoRecord.EVNETOId));
                        }

                        // A row needs at least one matched side, and the wire comes from the to
                        // side when both exist. For example, netInfo null with netFrom found gives
                        // a row with ToSymbol null, the from net's wire, and only FromTerminalNo
                        // set.
                        if (netInfo != null || netFrom != null)
                        {
                        PageSymbolRecord from  = netFrom?.PageSymbol;
                        PageSymbolRecord to = netInfo?.PageSymbol;

                        WireInfoRecord wire = netInfo == null ? netFrom.WireInfoRecord : netInfo.WireInfoRecord;

                        var rowData = new CableReportData(cable, from, wire, to);

                        if (netFrom != null)
                        {
                            int? fTermNo = null;
                            // The number depends on which end of the wire the symbol sits at. For
                            // a wire from handle A terminal 2 to handle B terminal 5, symbol A
                            // gives 2 and symbol B gives 5; any other handle leaves it null.
                            if (from.Handle == netFrom.WireInfoRecord.FromSymbolHandle)
                            {
                                fTermNo = netFrom.WireInfoRecord.FromTerminalNo;
                            }
                            else if (from.Handle == netFrom.WireInfoRecord.ToSymbolHandle)
                            {
                                fTermNo = netFrom.WireInfoRecord.ToTerminalNo;
                            }
                            rowData.FromTerminalNo = fTermNo;
                        }

                        if (netInfo != null)
                        {
                            int? tTermNo = null;
                            if (to.Handle == netInfo.WireInfoRecord.FromSymbolHandle)
                            {
                                tTermNo = netInfo.WireInfoRecord.FromTerminalNo;
                            }
                            else if (to.Handle == netInfo.WireInfoRecord.ToSymbolHandle)
                            {
                                tTermNo = netInfo.WireInfoRecord.ToTerminalNo;
                            }
                            rowData.ToTerminalNo = tTermNo;
                        }
                        dl.Add(rowData);
                        }
                    }
                }
            }
            return dl;
        }

        /// <summary>
        /// Lazily yields the rows whose cable lies on the given page node and has the given handle;
        /// objects of other types in records are skipped.
        /// </summary>
        public IEnumerable<object> FindRecords(long pageNodeId, string handle, IEnumerable<object> records)
        {
            foreach (var record in records.OfType<CableReportData>())
            {
                if (record.Cable.PageNodeId == pageNodeId && record.Cable.Handle == handle)
                {
                    yield return record;
                }
            }
        }

        /// <summary>
        /// A null row gives an empty string; any other object goes to GetCellValue.
        /// </summary>
        public override string ParseCellValue(string colName, object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            return this.GetCellValue(colName, obj);
        }

        /// <summary>
        /// obj is expected to be a CableReportData. The column is resolved in this order: Handles
        /// (any case), a cable attribute of that name, a non-empty wire definition value, then
        /// From_/To_ columns ending in TAG or TERMINAL. Any other name gives an empty string, and a
        /// TAG column gives null when that symbol is absent.
        /// </summary>
        protected override string GetCellValue(string colName, object obj)
        {
            var netInfo = obj as CableReportData;

            if (string.Compare(colName, "Handles", true) == 0)
            {
                // Joins the ids of the cable, the wire and whichever end symbols exist, in that
                // order.
                List<IJEObjId> handles = new List<IJEObjId>();
                handles.Add(netInfo.Cable.EVNETOId);
                handles.Add(netInfo.Wire.EVNETOId);
                if (netInfo.FromSymbol != null)
                {
                    handles.Add(netInfo.FromSymbol.IJEId);
                }
                if (netInfo.ToSymbol != null)
                {
                    handles.Add(netInfo.ToSymbol.IJEId);
                }

                return IJEObjId.ConvertToString(handles);
            }
            else if (netInfo.Cable.Attributes.ContainsKey(colName))
            {
                return netInfo.Cable.Attributes[colName];
            }
            else if (!string.IsNullOrEmpty(netInfo.Wire.GetWireDefValue(colName)))
            {
                return netInfo.Wire.GetWireDefValue(colName);
            }

            string res = string.Empty;
            // These prefix and suffix checks are case-sensitive, unlike the Handles check. For
            // example, From_TAG gives the from symbol's tag, and To_TERMINAL gives the to symbol's
            // attribute row for its terminal number.
            if (colName.StartsWith("From_"))
            {
                if (colName.EndsWith("TAG"))
                {
                    res = netInfo.FromSymbol?.Tag;
                }
                else if (colName.EndsWith("TERMINAL"))
                {
                    if (netInfo.FromSymbol != null)
                    {
                        if (netInfo.FromTerminalNo != null)
                        {
                                // A terminal number such as 3 is turned into a key by
                                // Terminal.GetAttributeKey and looked up on the symbol; with no
                                // number the cell stays empty.
                                res = netInfo.FromSymbol.GetAttributeRow(EVNETO.PageObject.Terminal.GetAttributeKey((int)netInfo.FromTerminalNo));
                        }
                    }
                }
            }
            else if (colName.StartsWith("To_"))
            {
                if (colName.EndsWith("TAG"))
                {
                    res = netInfo.ToSymbol?.Tag;
                }
                else if (colName.EndsWith("TERMINAL"))
                {
                    if (netInfo.ToSymbol != null)
                    {
                        if (netInfo.ToTerminalNo != null)
                        {
                                res = netInfo.ToSymbol.GetAttributeRow(EVNETO.PageObject.Terminal.GetAttributeKey((int)netInfo.ToTerminalNo));
                        }
                    }
                }
            }
            return res;
        }
    }
}
