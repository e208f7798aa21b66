/*
 * Holds one cable's identity, attributes, terminal handles and segment handles, and stores these
 * records in a SQLite table with one row per page and handle. Reading goes through GetRecords or
 * GetRecord, which build instances from DataRows, with the three collection columns held as JSON
 * text. To write a page, DeleteFromDatabase is called and then UpdateDatabase inserts rows again,
 * because the (PageNodeId, Handle) primary key makes a second insert of the same handle fail.
 * HasSegment, HasTerminal and IsSameValues compare records that are already loaded.
 */
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using static EVNETO.Common.IJEApp.ProjectDBDef;

namespace EVNETO.Command.Cable
{
    public class CableRecord
    {
        // 配線施工図編集で変更される情報以外を保持するクラス

        public IJEObjId EVNETOId
        {
            get
            {
                return _evnetoId;
            }
            // The setter keeps the same _evnetoId object and calls CopyFrom on it instead of
            // replacing the reference.
            private set
            {
                _evnetoId.CopyFrom(value);
            }
        }
        /// <summary>
        /// PageNodeId and Handle read and write through this single object, so they always reflect
        /// the current identity.
        /// </summary>
        private IJEObjId _evnetoId = new IJEObjId();

        public long PageNodeId
        {
            get
            {
                return _evnetoId.PageNodeId;
            }
            set
            {
                _evnetoId.PageNodeId = value;
            }
        }

        public string Handle
        {
            get
            {
                return _evnetoId.Handle;
            }
            set
            {
                _evnetoId.Handle = value;
            }
        }


        /// <summary>
        /// キー:属性のタグ、値:属性の値
        /// </summary>
        public Dictionary<string, string> Attributes { get; private set; } = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// An absent tag gives string.Empty rather than throwing, so every property getter below
        /// returns a string for attributes that were never set.
        /// </summary>
        public string GetAttribute(string attrTag)
        {
            if (Attributes.ContainsKey(attrTag))
            {
                return Attributes[attrTag];
            }
            return string.Empty;
        }
        /// <summary>
        /// Adds the tag or overwrites its existing value; it never throws on a duplicate tag.
        /// </summary>
        public void SetAttribute(string attrTag, string val)
        {
            Attributes[attrTag] = val;
        }

        /// <summary>
        /// Handles only, without a page; HasTerminal and GetSegmentIds pair them with this record's
        /// PageNodeId.
        /// </summary>
        public List<string> TerminalHandles { get; private set; } = new List<string>();
        public List<string> SegmentHandles { get; private set; } = new List<string>();

        // 配線、真支略、添配(配線の付随シンボル)、地中配線(配線の付随シンボル)
        // 明細表生成の上で取り扱う以下３種類以外は配線施工図編集で変更されるため格納しない
        private SymbolGroupType _symbolGroupType = SymbolGroupType.Primary;
        /// <summary>
        /// Only Primary reads as true, so every other group type loaded from the database reads as
        /// false; setting false stores Normal.
        /// </summary>
        public bool IsPrimary
        {
            get { return _symbolGroupType == SymbolGroupType.Primary; }
            set { _symbolGroupType = value ? SymbolGroupType.Primary : SymbolGroupType.Normal; }
        }

        /// <summary>
        /// Each named property is a view over Attributes under a fixed tag, so writing Tag and
        /// calling SetAttribute("TAG", ...) change the same entry.
        /// </summary>
        public string Tag
        {
            get { return GetAttribute("TAG"); }
            set { SetAttribute("TAG", value); }
        }
        public string Location
        {
            get { return GetAttribute("LOCATION"); }
            set { SetAttribute("LOCATION", value); }
        }
        public string Maker
        {
            get { return GetAttribute("MAKER"); }
            set { SetAttribute("MAKER", value); }
        }
        public string CatalogNo
        {
            get { return GetAttribute("CATALOGNO"); }
            set { SetAttribute("CATALOGNO", value); }
        }
        public string WireNumber
        {
            get { return GetAttribute("WIRENUMBER"); }
            set { SetAttribute("WIRENUMBER", value); }
        }
        public string CableColor
        {
            get { return GetAttribute("CABLECOLOR"); }
            set { SetAttribute("CABLECOLOR", value); }
        }
        public string CableLength
        {
            get { return GetAttribute("CABLELENGTH"); }
            set { SetAttribute("CABLELENGTH", value); }
        }
        public string SignalName
        {
            get { return GetAttribute("SIGNALNAME"); }
            set { SetAttribute("SIGNALNAME", value); }
        }
        public string TerminalBlockNo
        {
            get { return GetAttribute("TERMINALBLOCKNO"); }
            set { SetAttribute("TERMINALBLOCKNO", value); }
        }

        /// <summary>
        /// These tags are mixed case; the dictionary made at construction ignores case when it
        /// looks them up.
        /// </summary>
        public string UserDef01
        {
            get { return GetAttribute("userDef01"); }
            set { SetAttribute("userDef01", value); }
        }
        public string UserDef02
        {
            get { return GetAttribute("userDef02"); }
            set { SetAttribute("userDef02", value); }
        }
        public string UserDef03
        {
            get { return GetAttribute("userDef03"); }
            set { SetAttribute("userDef03", value); }
        }
        public string UserDef04
        {
            get { return GetAttribute("userDef04"); }
            set { SetAttribute("userDef04", value); }
        }
        public string UserDef05
        {
            get { return GetAttribute("userDef05"); }
            set { SetAttribute("userDef05", value); }
        }

        /// <summary>
        /// Starts as Primary with empty attributes, terminals and segments.
        /// </summary>
        public CableRecord() { }

        /// <summary>
        /// Column names come from DWG_Cable member names, the same names that CreateCableTable and
        /// UpdateDatabase use.
        /// </summary>
        private CableRecord(DataRow r)
        {
            this.Handle = r.Field<string>(DWG_Cable.Handle.ToString());
            this.PageNodeId = r.Field<long>(DWG_Cable.PageNodeId.ToString());

            // The stored integer is matched against each SymbolGroupType value; if nothing
            // matches, the field keeps its Primary default. For example, a value that is no member
            // of the enum loads as Primary.
            var symbolGroupType = r.Field<long>(DWG_Cable.SymbolGroupType.ToString());
            foreach (SymbolGroupType t in Enum.GetValues(typeof(SymbolGroupType)))
            {
                if (symbolGroupType == (long)t)
                {
                    _symbolGroupType = t;
                    break;
                }
            }

            var attributes = r.Field<string>(DWG_Cable.Attribute.ToString());
            var terminals = r.Field<string>(DWG_Cable.Terminal.ToString());
            var segments = r.Field<string>(DWG_Cable.Segment.ToString());

            // JSON text "null" deserializes to null, and the lines below replace such results with
            // empty collections so callers never see null lists.
            Attributes = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(attributes);
            TerminalHandles = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(terminals);
            SegmentHandles = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(segments);
            if (Attributes == null) { Attributes = new Dictionary<string, string>(); }
            if (TerminalHandles == null) { TerminalHandles = new List<string>(); }
            if (SegmentHandles == null) { SegmentHandles = new List<string>(); }
        }

        /// <summary>
        /// Removes every cable row of one page; the id is formatted straight into the SQL text.
        /// </summary>
        public static void DeleteFromDatabase(EVNETO.Common.SQLite.DBConnection conn, long pageNodeId)
        {
            string query = string.Format("DELETE FROM {0} WHERE {1} = {2}",
                TableNames.DWG_Cable,
                DWG_Cable.PageNodeId,
                pageNodeId);
            SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", query);
            conn.Execute(query);
        }


        /// <summary>
        /// Only inserts and does not update; returns how many rows it inserted. An empty sequence
        /// returns 0 without touching the database. For example, three records with two on page 5
        /// and pageNodeId 5 insert and return 2.
        /// </summary>
        public static int UpdateDatabase(EVNETO.Common.SQLite.DBConnection conn, long pageNodeId, IEnumerable<CableRecord> records)
        {
            if (!records.Any()) { return 0; }

            // The column list covers every DWG_Cable member, so each member needs a parameter of
            // the same name with an @ prefix bound in the loop.
            var columnNames = System.Enum.GetValues(typeof(DWG_Cable)).Cast<DWG_Cable>()
                .Select(en => en.ToString());

            string columnNamesText = string.Join(",", columnNames);
            string columnNamesWithPrefix = string.Join(",", columnNames.Select(f => "@" + f));

            string query = string.Format(
                "INSERT INTO {0} ({1}) VALUES ({2})",
                TableNames.DWG_Cable,
                columnNamesText,
                columnNamesWithPrefix);


            int cnt = 0;
            using (var cmd = conn.Connection.CreateCommand())
            {
                cmd.CommandText = query;

                // Records that belong to another page are skipped silently and are not counted.
                foreach (CableRecord seg in records.Where(cbl => cbl.PageNodeId == pageNodeId))
                {
                    string attributesSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(seg.Attributes);
                    string terminalsSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(seg.TerminalHandles);
                    string segmentsSerialized = Newtonsoft.Json.JsonConvert.SerializeObject(seg.SegmentHandles);

                    cmd.Parameters.AddWithValue(string.Format("@{0}", DWG_Cable.Handle), seg.Handle);
                    cmd.Parameters.AddWithValue(string.Format("@{0}", DWG_Cable.PageNodeId), pageNodeId);
                    // The enum is stored as an integer and read back as long in the DataRow
                    // constructor.
                    cmd.Parameters.AddWithValue(string.Format("@{0}", DWG_Cable.SymbolGroupType), (int)seg._symbolGroupType);
                    cmd.Parameters.AddWithValue(string.Format("@{0}", DWG_Cable.Attribute), attributesSerialized);
                    cmd.Parameters.AddWithValue(string.Format("@{0}", DWG_Cable.Terminal), terminalsSerialized);
                    cmd.Parameters.AddWithValue(string.Format("@{0}", DWG_Cable.Segment), segmentsSerialized);

                    cmd.ExecuteNonQuery();
                    cnt ++;
                }
            }

            return cnt;
        }

        /// <summary>
        /// A negative pageNodeId, which is the default of -1, drops the WHERE clause and loads
        /// every page.
        /// </summary>
        public static List<CableRecord> GetRecords(EVNETO.Common.SQLite.DBConnection conn, long pageNodeId = -1)
        {
            string query = string.Format("SELECT * FROM {0}", TableNames.DWG_Cable) +
                (pageNodeId < 0 ? string.Empty : string.Format(" WHERE {0} = {1}", DWG_Cable.PageNodeId, pageNodeId));

            DataTable table = conn.Execute(query);

            return table
                .AsEnumerable()
                .Select(r => new CableRecord(r))
                .ToList();
        }

        /// <summary>
        /// Returns null for a null row instead of throwing.
        /// </summary>
        internal static CableRecord GetRecord(DataRow row)
        {
            if (row == null) { return null; }
            return new CableRecord(row);
        }

        /// <summary>
        /// The primary key on page and handle allows one row per handle per page; the three TEXT
        /// columns hold JSON.
        /// </summary>
        private static readonly string QueryCreateCableTable =
            string.Format("CREATE TABLE IF NOT EXISTS {0} (", TableNames.DWG_Cable) +
            string.Format("{0} INTEGER NOT NULL, ", DWG_Cable.PageNodeId) +  // 図面を一意に特定できる
            string.Format("{0} TEXT NOT NULL, ", DWG_Cable.Handle) +    // CecDBではNULL許容だが明らかにNULLは入らないのでつけておく
            string.Format("{0} INTEGER, ", DWG_Cable.SymbolGroupType) +
            string.Format("{0} TEXT, ", DWG_Cable.Attribute) +
            string.Format("{0} TEXT, ", DWG_Cable.Terminal) +
            string.Format("{0} TEXT, ", DWG_Cable.Segment) +
            string.Format("PRIMARY KEY ({0}, {1})", DWG_Cable.PageNodeId, DWG_Cable.Handle) + ")";


        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless; a null connection does nothing.
        /// </summary>
        public static void CreateCableTable(EVNETO.Common.SQLite.DBConnection conn)
        {
            if (conn != null)
            {
                conn.Execute(QueryCreateCableTable);
            }
        }

        /// <summary>
        /// Evaluated lazily, so it reflects SegmentHandles and PageNodeId as they are when it is
        /// enumerated.
        /// </summary>
        public IEnumerable<IJEObjId> GetSegmentIds()
        {
            return SegmentHandles.Select(h => new IJEObjId(this.PageNodeId, h));
        }

        /// <summary>
        /// 指定されたIJEObjIdの配線/添配のセグメントをもつかどうかを返す
        /// </summary>
        /// <param name="evnetoId"></param>
        /// <returns></returns>
        public bool HasSegment(IJEObjId evnetoId)
        {
            // 同一図面でなければfalse
            if (this.PageNodeId != evnetoId.PageNodeId) { return false; }

            // The handle comparison is the list's default string equality, which is
            // case-sensitive.
            return this.SegmentHandles.Contains(evnetoId.Handle);
        }

        /// <summary>
        /// 指定された図面とハンドルの配線/添配のセグメントをもつかどうかを返す
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool HasSegment(long pageNodeId, string handle)
        {
            // Wraps the pair into an IJEObjId so both overloads share the same page check.
            return HasSegment(new IJEObjId(pageNodeId, handle));
        }

        /// <summary>
        /// 指定されたIJEObjIdを端子にもつかどうかを返す
        /// </summary>
        /// <param name="evnetoId"></param>
        /// <returns></returns>
        public bool HasTerminal(IJEObjId evnetoId)
        {
            // 同一図面でなければfalse
            if (this.PageNodeId != evnetoId.PageNodeId) { return false; }

            // Matches only the handle, after the page check above.
            return this.TerminalHandles.Contains(evnetoId.Handle);
        }

        /// <summary>
        /// 指定された図面とハンドルを端子にもつかどうかを返す
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool HasTerminal(long pageNodeId, string handle)
        {
            return HasTerminal(new IJEObjId(pageNodeId, handle));
        }

        /// <summary>
        /// Compares group, terminals, segments and the fourteen named attributes; other tags in
        /// Attributes are ignored. Sorting copies ignores order but keeps duplicates, so ["b","a"]
        /// equals ["a","b"] while ["a","a"] does not equal ["a"].
        /// </summary>
        public bool IsSameValues(CableRecord other)
        {
            if (this.IsPrimary != other.IsPrimary) { return false; }

            // 集合が一致するかチェック
            var handlesL = new List<string>();
            var handlesM = new List<string>();

            handlesL.AddRange(this.TerminalHandles);
            handlesM.AddRange(other.TerminalHandles);

            handlesL.Sort();
            handlesM.Sort();

            if (!handlesL.SequenceEqual(handlesM)) { return false; }

            handlesL.Clear();
            handlesM.Clear();

            handlesL.AddRange(this.SegmentHandles);
            handlesM.AddRange(other.SegmentHandles);

            handlesL.Sort();
            handlesM.Sort();

            if (!handlesL.SequenceEqual(handlesM)) { return false; }

            // 属性が一致するかチェック
            return GetValues().SequenceEqual(other.GetValues());
        }

        /// <summary>
        /// The fixed order makes SequenceEqual compare the same attribute at each position; a
        /// missing tag counts as an empty string.
        /// </summary>
        private List<string> GetValues()
        {
            return new List<string>()
            {
                this.Tag,
                this.Location,
                this.Maker,
                this.CatalogNo,
                this.WireNumber,
                this.CableColor,
                this.CableLength,
                this.SignalName,
                this.TerminalBlockNo,
                this.UserDef01,
                this.UserDef02,
                this.UserDef03,
                this.UserDef04,
                this.UserDef05,
            };
        }
    }
}
