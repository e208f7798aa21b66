/*
 * Builds an in-memory model of the circuit-symbol block references and the tagged lines in model
 * space, then follows line connectivity to find which terminals of paired contact symbols are
 * wired together. The constructor runs Collect once, which reads each symbol's tag, location,
 * index, contact type and attribute-defined terminals, then grows each terminal into the set of
 * segments reachable from it. SetTag, SetLocation and SetIndex change only the cached fields that
 * GetPairOf matches on. UpdatePairTerminal uses this cache to find a symbol's pair and the one
 * terminal they share, then swaps two attribute texts on the pair.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
    class CContactHelper
    {
        public Database Database { get; private set; }
        public long PageNodeId { get; private set; } = 0;

        /// <summary>
        /// Filled only by Collect, and only when at least one symbol was found, so it stays empty
        /// for a page with no circuit symbols.
        /// </summary>
        private List<SymbolInfo> _symbols = new List<SymbolInfo>();
        private List<SegmentInfo> _segments = new List<SegmentInfo>();

        public CContactHelper(Database db, long pageNodeId)
        {
            this.Database = db;
            this.PageNodeId = pageNodeId;
            this.Collect();
        }

        /// <summary>
        /// Runs in two read-only transactions that are never committed. The first only sorts object
        /// ids by class and by xdata registered under the CircuitSymbol or Segment type name. The
        /// second builds the info records from those ids.
        /// </summary>
        void Collect()
        {
            if (this.Database == null)
                return;

            List<ObjectId> segSymIds = new List<ObjectId>();
            List<ObjectId> symSymIds = new List<ObjectId>();
            using (Transaction tr = this.Database.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(this.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord space = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId idObj in space)
                {
                    DBObject obj = tr.GetObject(idObj, OpenMode.ForRead);
                    if (idObj.IsObjectClass(typeof(BlockReference)))
                    {
                        if (obj.GetXDataForApplication(typeof(CircuitSymbol).Name) != null)
                        {
                            symSymIds.Add(idObj);
                        }
                        // A block reference is never treated as a segment, even when it has no
                        // CircuitSymbol xdata.
                        continue;
                    }
                    if (idObj.IsObjectClass(typeof(Line)))
                    {
                        if (obj.GetXDataForApplication(typeof(Segment).Name) != null)
                            segSymIds.Add(idObj);
                        continue;
                    }
                }
            }

            List<SymbolInfo> symbols = new List<SymbolInfo>();
            List<SegmentInfo> segments = new List<SegmentInfo>();
            using (Transaction tr = this.Database.TransactionManager.StartTransaction())
            {
                PageObjectFactory fac = new PageObjectFactory(tr, this.Database, this.PageNodeId);

                foreach (ObjectId idSym in symSymIds)
                {
                    // When the factory result is not a CircuitSymbol the cast gives null,
                    // ToSymbolInfo returns null, and the id is skipped.
                    CircuitSymbol symbol = fac.GetPageSymbol(idSym) as CircuitSymbol;
                    SymbolInfo info = this.ToSymbolInfo(tr, symbol, idSym);
                    if (info != null)
                    {
                        symbols.Add(info);
                    }
                }

                foreach (ObjectId idSeg in segSymIds)
                {
                    Line line = tr.GetObject(idSeg, OpenMode.ForRead) as Line;
                    segments.Add(new SegmentInfo
                    {
                        StartPoint = line.StartPoint,
                        EndPoint = line.EndPoint,
                        SegmentId = idSeg,
                    });
                }
            }
            // Without symbols there is nothing to connect, so the segments are dropped too and
            // _segments stays empty.
            if (!symbols.Any())
                return;
            // Every terminal grows its connectivity from the same segments list, so the
            // SegmentInfo instances are shared across symbols and can be compared by reference in
            // GetCommonTerminalNames.
            symbols.ForEach(delegate (SymbolInfo s)
            {
                this.CollectSegments(s, segments);
            });

            this._symbols.AddRange(symbols);
            this._segments.AddRange(segments);
        }
        /// <summary>
        /// Returns null for a null circuit; otherwise copies the identity fields and derives
        /// terminals from attribute pairs. A TERMINALn attribute gets its position from an
        /// attribute whose tag starts with POINT plus n as two digits. For example, TERMINAL3 and
        /// TERMINAL03 both give 3 and look for POINT03, and TERMINAL12 looks for POINT12.
        /// </summary>
        SymbolInfo ToSymbolInfo(Transaction tr, CircuitSymbol circuit, ObjectId symId)
        {
            if (circuit == null)
                return null;

            BlockReference symbol = tr.GetObject(symId, OpenMode.ForRead) as BlockReference;
            SymbolInfo info = new SymbolInfo();
            info.Name = circuit.Tag;
            info.Location = circuit.Location;
            info.SymbolId = symId;
            info.Contact = circuit.Contact;

            // All attributes are loaded first, so a POINT attribute is found whatever its order
            // relative to its TERMINAL attribute.
            List<AttributeReference> attrs = new List<AttributeReference>();
            foreach (ObjectId idAttr in symbol.AttributeCollection)
            {
                AttributeReference attr = tr.GetObject(idAttr, OpenMode.ForRead) as AttributeReference;
                attrs.Add(attr);
            }
            foreach (AttributeReference attr in attrs)
            {
                if (attr.Tag == "INDEX")
                {
                    // The match is exact, and when several INDEX attributes exist the last one
                    // read wins.
                    info.Index = attr.TextString;
                    continue;
                }
                if (attr.Tag.StartsWith("TERMINAL"))
                {
                    string numTxt = attr.Tag.Replace("TERMINAL", string.Empty);
                    int num = 0;
                    // A suffix that is not an integer, such as TERMINALA or a bare TERMINAL, adds
                    // no terminal.
                    if (!int.TryParse(numTxt, out num))
                    {
                        continue;
                    }
                    string termName = "POINT" + num.ToString("D2");
                    AttributeReference termAttr = attrs.FirstOrDefault(delegate (AttributeReference a)
                    {
                        // This is a prefix match, and the first attribute in block order that
                        // matches is used.
                        return a.Tag.StartsWith(termName);
                    });
                    // A terminal with no position attribute is dropped, so it takes part in no
                    // connectivity.
                    if (termAttr == null)
                        continue;
                    info.Terminals.Add(new TerminalInfo
                    {
                        AttrId = attr.ObjectId,
                        Name = attr.Tag,
                        Number = num,
                        Position = termAttr.AlignmentPoint,
                    });
                }
            }

            return info;
        }

        /// <summary>
        /// Does nothing when the id is not cached. The new value changes pairing in GetPairOf but
        /// is not written to the drawing.
        /// </summary>
        public void SetTag(ObjectId idSym, string tag)
        {
            SymbolInfo symbol = this._symbols.FirstOrDefault(delegate (SymbolInfo si)
            {
                return si.SymbolId == idSym;
            });
            if (symbol != null)
            {
                symbol.Name = tag;
            }
        }
        public void SetLocation(ObjectId idSym, string loc)
        {
            SymbolInfo symbol = this._symbols.FirstOrDefault(delegate (SymbolInfo si)
            {
                return si.SymbolId == idSym;
            });
            if(symbol != null)
            {
                symbol.Location = loc;
            }
        }
        public void SetIndex(ObjectId idSym, string index)
        {
            SymbolInfo symbol = this._symbols.FirstOrDefault(delegate (SymbolInfo si)
            {
                return si.SymbolId == idSym;
            });
            if (symbol != null)
            {
                symbol.Index = index;
            }
        }

        /// <summary>
        /// A pair is another cached symbol with the same Name, Location and Index and the
        /// complementary contact type: SA_NO with SB_NC, or XA_XNO with XB_XNC. Any other contact
        /// type gives no pair, and the first match in collection order is returned.
        /// </summary>
        SymbolInfo GetPairOf(ObjectId idSymbol)
        {
            SymbolInfo symbol = this._symbols.FirstOrDefault(delegate (SymbolInfo si)
            {
                return si.SymbolId == idSymbol;
            });
            if(symbol == null)
                return null;
            if (symbol.Contact == ContactType.NULL)
                return null;

            foreach (SymbolInfo other in this._symbols)
            {
                if(other == symbol)
                    continue;
                // String inequality here treats two null values as equal, so symbols with no tag
                // can still pair.
                if (other.Name != symbol.Name)
                    continue;
                if (other.Location != symbol.Location)
                    continue;
                if (other.Index != symbol.Index)
                    continue;

                bool isPair = false;
                switch (symbol.Contact)
                {
                    case ContactType.SA_NO:
                        isPair = (other.Contact == ContactType.SB_NC);
                        break;
                    case ContactType.SB_NC:
                        isPair = (other.Contact == ContactType.SA_NO);
                        break;
                    case ContactType.XA_XNO:
                        isPair = (other.Contact == ContactType.XB_XNC);
                        break;
                    case ContactType.XB_XNC:
                        isPair = (other.Contact == ContactType.XA_XNO);
                        break;
                    default:
                        break;
                }
                if (isPair)
                {
                    return other;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a terminal's name once for each terminal of the pair whose segment set shares a
        /// segment with it. If TERMINAL1 touches the nets of two pair terminals, its name appears
        /// twice. The result is empty when there is no cached symbol or no pair.
        /// </summary>
        public List<string> GetCommonTerminalNames(ObjectId idSymbol)
        {
            List<string> names = new List<string>();
            SymbolInfo symbol = this._symbols.FirstOrDefault(delegate (SymbolInfo si)
            {
                return si.SymbolId == idSymbol;
            });
            SymbolInfo pair = this.GetPairOf(idSymbol);

            if (symbol == null || symbol.Contact == ContactType.NULL || pair == null)
            {
                return names;
            }

            foreach (var term1 in symbol.Terminals)
            {
                foreach (var term2 in pair.Terminals)
                {
                    // SegmentInfo does not override equality, so Intersect compares references.
                    // That works because all terminals were grown from shared instances.
                    if (term1.Segments.Intersect(term2.Segments).Any())
                    {
                        names.Add(term1.Name);
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Reads the given symbol's attributes again as SymbolA. GetPairOf and
        /// GetCommonTerminalNames still look up the cached record with the same id, so pairing uses
        /// cached identity and connectivity, while TermA comes from the freshly read attributes.
        /// </summary>
        public void UpdatePairTerminal(CircuitSymbol circuit)
        {
            if (circuit == null)
                return;

            using(Transaction tr = this.Database.TransactionManager.StartTransaction())
            {
                PageObjectFactory fac = new PageObjectFactory(tr, this.Database, this.PageNodeId);

                ObjectId symId = circuit.GetObjectID(this.Database);
                SymbolInfo SymbolA = this.ToSymbolInfo(tr, circuit, symId);
                if (SymbolA == null)
                    return;
                // The fresh terminals have no segments yet, so they are grown against the cached
                // segments before the intersection below.
                this.CollectSegments(SymbolA, this._segments);

                SymbolInfo SymbolB = this.GetPairOf(SymbolA.SymbolId);
                if (SymbolB == null)
                    return;

                List<string> commonTerminals = this.GetCommonTerminalNames(SymbolA.SymbolId);
                // Exactly one shared terminal name is needed; with zero, or with several, the
                // drawing is left unchanged.
                if (commonTerminals.Count != 1)
                {
                    return;
                }

                TerminalInfo TermA = SymbolA.Terminals.First(delegate (TerminalInfo t)
                {
                    return t.Name == commonTerminals.First();
                });
                foreach (TerminalInfo TermB in SymbolB.Terminals)
                {
                    if (TermA.Segments.Intersect(TermB.Segments).Any())
                    {
                        // Takes the first pair terminal other than the one wired to TermA.
                        TerminalInfo otherB = SymbolB.Terminals.FirstOrDefault(delegate (TerminalInfo t)
                        {
                            return t != TermB;
                        });

                        AttributeReference attrA = tr.GetObject(TermA.AttrId, OpenMode.ForRead) as AttributeReference;
                        AttributeReference attrB = tr.GetObject(TermB.AttrId, OpenMode.ForWrite) as AttributeReference;
                        AttributeReference attrC = tr.GetObject(otherB.AttrId, OpenMode.ForWrite) as AttributeReference;

                        // Swaps only when A's shared terminal text equals the text of B's other
                        // terminal. For example, A shows "13", B's wired terminal shows "21" and
                        // B's other terminal shows "13": after the swap B's wired terminal shows
                        // "13" and the other shows "21". Without a swap the transaction ends
                        // uncommitted and the write-opens are discarded.
                        if (attrA.TextString != attrC.TextString)
                        {
                            break;
                        }
                        string tA = attrC.TextString;
                        string tB = attrB.TextString;
                        attrB.TextString = tA;
                        attrC.TextString = tB;
                        tr.Commit();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Cached snapshot of one symbol. Name holds CircuitSymbol.Tag and is the first field
        /// GetPairOf compares.
        /// </summary>
        private class SymbolInfo
        {
            public ObjectId SymbolId { get; set; }
            public string Name { get; set; }
            public string Location { get; set; }
            public string Index { get; set; }
            public ContactType Contact { get; set; }
            public List<TerminalInfo> Terminals { get; } = new List<TerminalInfo>();

            public SymbolInfo()
            {
            }
        }

        private class TerminalInfo
        {
            public ObjectId AttrId { get; set; }
            public string Name { get; set; }
            public int Number { get; set; }
            public Point3d Position { get; set; }
            /// <summary>
            /// Every segment reachable from the terminal through shared endpoints. It is empty when
            /// no segment touches the terminal position.
            /// </summary>
            public List<SegmentInfo> Segments { get; } = new List<SegmentInfo>();
            public TerminalInfo()
            {
            }
        }

        /// <summary>
        /// Holds only endpoints and an id, and keeps reference equality, which the intersections
        /// depend on.
        /// </summary>
        private class SegmentInfo
        {
            public Point3d StartPoint { get; set; }
            public Point3d EndPoint { get; set; }
            public ObjectId SegmentId { get; set; }

            public SegmentInfo()
            {
            }
        }

        private void CollectSegments(SymbolInfo symbol, IEnumerable<SegmentInfo> allSegments)
        {
            symbol.Terminals.ForEach(delegate (TerminalInfo t)
            {
                this.CollectSegments(t, allSegments);
            });
        }
        /// <summary>
        /// Seeds the set with the first segment that has an endpoint at the terminal position, then
        /// adds, in each pass, every segment that shares an endpoint with one already collected,
        /// until a pass adds nothing. For a terminal at (0,0) with S1 (0,0)-(10,0), S2
        /// (10,0)-(10,5) and S3 (20,0)-(30,0), the seed is S1, the first pass adds S2 and the
        /// second adds nothing, giving {S1,S2}.
        /// </summary>
        private void CollectSegments(TerminalInfo terminal, IEnumerable<SegmentInfo> allSegments)
        {
            // When segments were already collected, seeding is skipped and growth continues from
            // them.
            if (!terminal.Segments.Any())
            {
                SegmentInfo segment = allSegments.FirstOrDefault(delegate (SegmentInfo s)
                {
                    return s.StartPoint.IsEqualTo(terminal.Position) || s.EndPoint.IsEqualTo(terminal.Position);
                });
                if (segment != null)
                {
                    terminal.Segments.Add(segment);
                }
            }

            while (true)
            {
                List<SegmentInfo> segRev = new List<SegmentInfo>();

                foreach (SegmentInfo segmentA in terminal.Segments)
                {
                    foreach (SegmentInfo segmentB in allSegments)
                    {
                        if (terminal.Segments.Contains(segmentB))
                            continue;
                        // Stops a segment that touches several collected segments from being added
                        // twice in the same pass.
                        if (segRev.Contains(segmentB))
                            continue;

                        if (segmentA.StartPoint.IsEqualTo(segmentB.StartPoint)
                            || segmentA.StartPoint.IsEqualTo(segmentB.EndPoint)
                            || segmentA.EndPoint.IsEqualTo(segmentB.StartPoint)
                            || segmentA.EndPoint.IsEqualTo(segmentB.EndPoint))
                            segRev.Add(segmentB);
                    }
                }

                // The loop ends because each pass adds only segments not yet in the set, and the
                // segment list is finite.
                if (!segRev.Any())
                {
                    break;
                }
                terminal.Segments.AddRange(segRev);
            }
        }
    }
}
