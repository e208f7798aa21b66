/*
 * Exposes one wire element rebuilt from query rows that share a handle, one row per link, for
 * reading without opening the drawing. Per-element values (page, signal code, wire number and its
 * symbol handle, optional from/to handles) come from the first row. Link geometry comes from each
 * row's FromX/FromY/ToX/ToY. Editing is not possible on this object: the setters throw, and
 * GetSymbol resolves the handle through PageObjectFactory to the drawing's element for that.
 * Equality and hashing use page, handle and signal code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common.Utility;
using EVNETO.Common.Symbol;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// DBのレコードから構築した結線要素
    /// </summary>
    public class DBWireElement : WireElement
    {
        /// <summary>
        /// ハンドル単位のレコード群
        /// </summary>
        private readonly IGrouping<string, DataRow> _records;
        private readonly long _pageNodeId;
        private readonly string _signalCode;
        private readonly string _wireNo;
        private readonly string _wireNoHandle;

        public string FromHandle { get; private set; }

        public string ToHandle { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="recs">ハンドル単位のレコード群</param>
        public DBWireElement(IGrouping<string, DataRow> recs)
        {
            _records = recs;

            // A group from GroupBy has at least one row, so First succeeds. The per-element fields
            // assume every row in the group carries the same values.
            var first = _records.First();
            _pageNodeId = first.Field<long>("PageNodeId");
            // The signal code is read by column position 3, not by name, so the source query must
            // put it fourth.
            _signalCode = first.Field<string>(3);
            _wireNo = first.Field<string>("WireNo");
            _wireNoHandle = first.Field<string>("WireNoHandle");

            // FromHandle and ToHandle are optional columns and stay null when the query does not
            // return them.
            if (first.Table.Columns.Contains("FromHandle"))
            {
                FromHandle = first.Field<string>("FromHandle");
            }
            if (first.Table.Columns.Contains("ToHandle"))
            {
                ToHandle = first.Field<string>("ToHandle");
            }
        }

        /// <summary>
        /// 図面上のシンボルを取得する
        /// </summary>
        public Symbol GetSymbol(Transaction tran, Database db)
        {
            // A new factory is built for the element's page on each call.
            var factory = new PageObjectFactory(tran, db, _pageNodeId);
            return factory.GetWireElement(DwgInfoUtils.ToObjectId(db, Handle)) as Symbol;
        }

        public string Handle
        {
            get { return _records.Key; }
        }

        public long PageNodeId
        {
            get { return _pageNodeId; }
        }

        public string GetSignalCode()
        {
            return _signalCode;
        }

        public int GetLinkCount()
        {
            // Count() walks the group on each call.
            return _records.Count();
        }

        public WireElementLink GetLink(int index)
        {
            // An out-of-range index returns null rather than throwing.
            if (index < 0 || _records.Count() <= index)
            {
                return null;
            }
            // ElementAt walks the group to the index, so positions match the row order that
            // GetLinks yields.
            return CreateLink(index, _records.ElementAt(index));
        }

        public IEnumerable<WireElementLink> GetLinks()
        {
            // Indices run 0 to n-1 in row order, the same numbering GetLink(index) uses.
            int index = 0;
            foreach (var row in _records)
            {
                yield return CreateLink(index++, row);
            }
        }

        public void SetWireNo(string wireNo)
        {
            // Changing the wire number needs the drawing-backed element from GetSymbol, so this
            // always throws.
            throw new NotSupportedException("GetSymbol()で取得したインスタンスに対してこのメソッドを実行してください");
        }

        public string GetWireNo()
        {
            return _wireNo;
        }

        public void SetWireNoSymbol(Transaction tr, Database db, WireNoSymbol wireNoSymbol)
        {
            throw new NotSupportedException("GetSymbol()で取得したインスタンスに対してこのメソッドを実行してください");
        }

        /// <summary>
        /// 全リンクの端点を包含する範囲を返す
        /// </summary>
        public Extents3d GetWireBounds()
        {
            int count = GetLinkCount();
            if (count == 0)
            {
                // With no links this returns a default Extents3d instead of real bounds.
                return default(Extents3d);
            }

            var firstLink = GetLink(0);
            // The box starts as a single point at the first FromPoint and grows with each
            // endpoint. Links (0,0)→(5,2) and (3,-1)→(4,4) give min (0,-1) and max (5,4).
            var bounds = new Extents3d(firstLink.GetFromPoint(), firstLink.GetFromPoint());
            bounds.AddPoint(firstLink.GetToPoint());

            for (int i = 1; i < count; i++)
            {
                var link = GetLink(i);
                bounds.AddPoint(link.GetFromPoint());
                bounds.AddPoint(link.GetToPoint());
            }
            return bounds;
        }

        public WireNoSymbol GetWireNoSymbol(Transaction tr, Database db)
        {
            // Returns null when there is no wire-number handle or when that symbol fails to load.
            var symbol = !string.IsNullOrEmpty(_wireNoHandle) ? new WireNoSymbol(_wireNoHandle) : null;
            if (symbol == null)
            {
                return null;
            }
            if (!symbol.AppLoad(tr, db))
            {
                return null;
            }
            return symbol;
        }

        public string GetWireNoSymbolHandle()
        {
            return _wireNoHandle;
        }

        /// <summary>
        /// Wire number and link geometry are not compared, only page, handle and signal code.
        /// </summary>
        public bool Equals(DBWireElement other)
        {
            return other != null
                && _pageNodeId == other._pageNodeId
                && Handle == other.Handle
                && _signalCode == other._signalCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals(obj as DBWireElement);
        }

        /// <summary>
        /// The hash uses the same three fields as Equals, combined with a multiplier of 31, so
        /// equal elements hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = _pageNodeId.GetHashCode();
            hash = 31 * hash + (_records.Key != null ? _records.Key.GetHashCode() : 0);
            hash = 31 * hash + (_signalCode != null ? _signalCode.GetHashCode() : 0);
            return hash;
        }

        private WireElementLink CreateLink(int index, DataRow row)
        {
            // Rows hold only X and Y, so both points get Z = 0. Field<double> requires the columns
            // to be typed double.
            var fromX = row.Field<double>("FromX");
            var fromY = row.Field<double>("FromY");
            var toX = row.Field<double>("ToX");
            var toY = row.Field<double>("ToY");

            return new WireElementLinkImpl(new Point3d(fromX, fromY, 0.0), new Point3d(toX, toY, 0.0), index);
        }
    }
}
