/*
 * Represents a circuit device symbol on a page and reads its terminals and connection points from
 * the block's attribute tags when it is loaded. Connection points are stored as offsets from the
 * symbol's position, so position queries either add the current position back or subtract it from
 * the query value first. SetXData and GetXData carry the terminal, primary, contact-table, contact
 * and location settings in and out of the symbol's XData. AppLoad must run before any terminal or
 * connection point query, because both collections are null until LoadCircuitSymbol builds them.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Symbol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    public class CircuitSymbol : PageSymbol
    {
        /// <summary>
        /// Built by LoadCircuitSymbol and ordered by terminal header key; GetTerminalCount and
        /// GetTerminal throw until the symbol has been loaded.
        /// </summary>
        protected IList<Terminal> _terminals;
        /// <summary>
        /// Holds connection points keyed by index and direction, with positions relative to the
        /// symbol's Position.
        /// </summary>
        protected ConnectionPointCollection _points;

        public CircuitSymbol(string handle, long pageNodeId)
            : base(handle, pageNodeId)
        {
            InitCircuitSymbol();
        }

        public CircuitSymbol(ObjectId objId, long pageNodeId)
            : base(objId, pageNodeId)
        {
            InitCircuitSymbol();
        }

        /// <summary>
        /// Both constructors start as a primary symbol with no contact type; loaded XData can
        /// replace Contact later.
        /// </summary>
        private void InitCircuitSymbol()
        {
            symbolGroupType = SymbolGroupType.Primary;
            Contact = ContactType.NULL;
        }

        public override bool IsCircuitSymbol()
        {
            return true;
        }

        public override bool IsDevice()
        {
            return true;
        }

        public override bool IsWireElement()
        {
            return false;
        }

        public bool IsTerminal { get; protected set; }
        public bool IsPrimaryConfigurable { get; protected set; }
        public ContactType Contact { get; protected set; }

        public string TableHandle { get; set; }
        public LocationInOut LocationBoxInOut { get; set; }
        public string LocationHandle { get; set; }

        //코일/접점 주 시퀀스 초기화
        public bool SetPrimary(bool isPrimary)
        {
            // Symbols that are not configurable, or whose group type is NULL or Group, keep their
            // current group type, and the caller is told by false.
            if (IsPrimaryConfigurable == false || symbolGroupType == SymbolGroupType.NULL || symbolGroupType == SymbolGroupType.Group)
            {
                return false;
            }
            symbolGroupType = isPrimary ? SymbolGroupType.Primary : SymbolGroupType.Normal;
            return true;
        }

        public override bool AppLoad(Transaction tran, Database db)
        {
            if (!base.AppLoad(tran, db))
            {
                return false;
            }

            // Terminals and points are only rebuilt after the base load succeeds; on failure they
            // stay as they were, possibly null.
            LoadCircuitSymbol(tran, db);

            return true;
        }

        protected override void SetXData(PageSymbolXDataIO xData)
        {
            base.SetXData(xData);
            IsTerminal = xData.IsTerminal();
            IsPrimaryConfigurable = xData.IsPrimaryConfigurable();
            TableHandle = xData.GetTableHandle();
            Contact = xData.GetContact();
            LocationBoxInOut = xData.GetLocationInOut();
            LocationHandle = xData.GetLocationHandle();
        }

        public override PageSymbolXDataIO GetXData()
        {
            PageSymbolXDataIO xData = base.GetXData();
            xData.SetTerminal(IsTerminal);
            // A null table handle is stored as an empty string, which HasContactTable treats as
            // having no table.
            xData.SetTableHandle(TableHandle ?? "");
            xData.SetPrimaryConfigurable(IsPrimaryConfigurable);
            xData.SetContact(Contact);
            xData.SetLocationInOut(LocationBoxInOut);
            xData.SetLocationHandle(LocationHandle);
            return xData;
        }

        public bool HasContactTable()
        {
            // A handle made only of whitespace also counts as no contact table.
            return !string.IsNullOrWhiteSpace(TableHandle);
        }

        /********************************************************************************************
         * 터미널 페어 관련
         ********************************************************************************************/
        public int GetTerminalCount()
        {
            return _terminals.Count;
        }

        public int GetConnectionPointCount()
        {
            return _points.GetCount();
        }

        public Terminal GetTerminal(int index)
        {
            return _terminals[index];
        }

        public Terminal GetTerminalAtPoint(Point3d pos)
        {
            if (GetTerminalCount() <= 0)
            {
                return null;
            }

            var indexes = _points.GetAllIndexes();
            foreach (var index in indexes)
            {
                var dirTable = _points.GetAt(index);
                foreach (var p in dirTable.Values)
                {
                    // Stored offsets are turned into absolute points with the current position
                    // before comparing. When a point matches, the result is the first terminal
                    // with the same index. If no terminal has that index, the search goes on
                    // through the remaining points.
                    if (pos.IsEqualTo(p.GetPoint(GetPosition())))
                    {
                        foreach (var l in _terminals)
                        {
                            if (l.Index == index)
                            {
                                return l;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public IDictionary<Direction, ConnectionPoint> GetConnectionPoints(int index)
        {
            return _points.GetAt(index);
        }

        public ConnectionPoint GetConnectionPoint(int index, Direction dir)
        {
            return _points.GetAt(index, dir);
        }

        //기호의 y값과 가장 가까운 좌우 페어 반환
        public ConnectionPointPair GetHorizontalConnectionPoints(double y)
        {
            // The stored pairs are relative, so y becomes an offset first: with Position.Y = 100
            // and y = 105, the nearest pair to offset 5 is returned.
            return _points.GetNearestHorizontalPair(y - Position.Y);
        }

        //기호의 x값과 가장 가까운 상하 페어 반환
        public ConnectionPointPair GetVerticalConnectionPoints(double x)
        {
            return _points.GetNearestVerticalPair(x - Position.X);
        }

        protected virtual void LoadCircuitSymbol(Transaction tran, Database db)
        {
            _terminals = new List<Terminal>();
            _points = new ConnectionPointCollection();
            var terminalTempTable = new SortedDictionary<string, Terminal>();
            foreach (AttributeReference attRef in GetAttributeList(tran, db))
            {
                string attKey = attRef.Tag;

                // Only tags starting with TERMINAL or POINT are considered, and terminal keys are
                // checked before connection point keys.
                if (attKey.StartsWith("TERMINAL") || attKey.StartsWith("POINT"))
                {
                    if (Terminal.IsAttributeKey(attKey))
                    {
                        // The header key is the tag's fixed-length prefix, so the ADDR and DESC
                        // attributes of one terminal fill the same Terminal entry.
                        string HeaderKey = attKey.Substring(0, Terminal.AttributeKeyBaseLength);
                        if (terminalTempTable.ContainsKey(HeaderKey) == false)
                        {
                            // The index comes from the two characters right after "TERMINAL": for
                            // example, "07" there gives index 7. int.Parse throws if those
                            // characters are not digits.
                            int index = int.Parse(attKey.Substring("TERMINAL".Length, 2));
                            terminalTempTable.Add(HeaderKey, new Terminal(index));
                        }

                        if (attKey == $"{HeaderKey}ADDR")
                        {
                            terminalTempTable[HeaderKey].Address = ((DBText)attRef).TextString;
                        }
                        else if (attKey == $"{HeaderKey}DESC")
                        {
                            terminalTempTable[HeaderKey].Description = ((DBText)attRef).TextString;
                        }
                    }
                    else if (ConnectionPoint.IsAttributeKey(attKey))
                    {
                        // The attribute's insertion point is used for default-aligned text,
                        // otherwise its alignment point. Subtracting Position stores it as an
                        // offset.
                        Vector3d relPos = (((DBText)attRef).IsDefaultAlignment ? ((DBText)attRef).Position : ((DBText)attRef).AlignmentPoint) - Position;
                        _points.Append(ConnectionPoint.CreateFromAttribute(attKey, relPos));
                    }
                }
            }

            // Taking the values of the SortedDictionary replaces the empty list with terminals
            // ordered by header key.
            _terminals = terminalTempTable.Values.ToList();
        }

        public Extents3d GetConnectBound(double buffer = 0.0)
        {
            // With a positive buffer the box grows by that amount on each side in X and Y. A
            // buffer of zero or less leaves it unchanged.
            var bd = _points.GetBound(Position);
            if (0 < buffer)
            {
                bd.ExpandBy(new Vector3d(buffer, buffer, 0));
                bd.ExpandBy(new Vector3d(-buffer, -buffer, 0));
            }
            return bd;
        }

        public IList<ConnectionPointPair> GetAllHorizontalPairs()
        {
            return _points.GetAllHorizontalPairs();
        }

        public IList<ConnectionPointPair> GetAllVerticalPairs()
        {
            return _points.GetAllVerticalPairs();
        }

        public IEnumerable<Point3d> GetAllConnectionPoint()
        {
            return _points.GetAllConnectPoint(GetPosition());
        }

        public ICollection<int> GetConnectionPointIndexes()
        {
            return _points.GetAllIndexes();
        }

        public Point3d? GetNearestConnectionPoint(Point3d pos, double dist)
        {
            // dist is an exclusive limit, so a point exactly at dist is not returned. The result
            // is null when no point is closer. On equal distances the earlier point is kept.
            double nearest = dist;
            Point3d? nearestPoint = null;
            var cPoints = _points.GetAllConnectPoint(GetPosition());
            foreach (var cPoint in cPoints)
            {
                double d = pos.DistanceTo(cPoint);
                if (d < nearest)
                {
                    nearestPoint = cPoint;
                    nearest = d;
                }
            }
            return nearestPoint;
        }

    }
}
