/*
 * Wraps a frame polyline whose three text values are stored in extended data, and answers
 * geometric questions about that frame. AppLoad loads the entity only after checking its type and
 * version tag. OnAppLoad copies the polyline's vertices into _aryVertex and caches its extents.
 * Every query below reads that vertex list, so it sees an empty frame until OnAppLoad has run.
 * AppSave stamps the version that AppLoad accepts and writes the three values through CreateXData,
 * in the order ParseXData reads them back. The queries find wire segments crossing the frame,
 * circuit symbols linked to it by handle, inside and overlap tests, and orthogonal crossing
 * points.
 */
using System;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 枠線を表現する
    /// </summary>
    public class LocationSymbol : Symbol
    {
        #region XDATA

        /// <summary>
        /// CreateXData writes these three values in this order after the application name, and
        /// ParseXData maps indices 1, 2 and 3 back onto them, so both sides must keep the same
        /// order.
        /// </summary>
        public string Location = "";
        public string SymbolPath = "";
        public string BoundarySymbolType = "";

        #endregion


        /// <summary>
        /// Set only in OnAppLoad from the polyline's geometric extents.
        /// </summary>
        private Extents3d extents { set; get; }
        /// <summary>
        /// Frame vertices in polyline order; edges are each consecutive pair plus a closing edge
        /// from the last vertex back to the first.
        /// </summary>
        private List<Point3d> _aryVertex = new List<Point3d>();
        /// <summary>
        /// X span of the cached extents, e.g. min X 10 and max X 250 give 240.
        /// </summary>
        public double ExtentsWidth
        {
            get
            {
                return extents.MaxPoint.X - extents.MinPoint.X;
            }
        }

        #region コンストラクタ

        public LocationSymbol()
        {
        }

        public LocationSymbol(string handle) : base(handle)
        {
        }

        public LocationSymbol(ObjectId id) : base(id)
        {
        }

        #endregion
        #region オーバーライド

        /// <summary>
        /// AppLoadを実装する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        public override bool AppLoad(Transaction tran, Database db)
        {
            if (!IsValid(db))
            {
                return false;
            }

            DBObject dbObj = GetDBObject(tran, db, OpenMode.ForRead);

            // OnAppLoad casts the entity to Polyline, so loading goes on only after IsThisSymbol
            // accepts it with typeof(Polyline).
            if (!IsThisSymbol(dbObj, typeof(Polyline)))
            {
                return false;
            }

            bool result = false;

            // バージョンを取得
            var version = GetVersion(dbObj);
            // Only the version tag that AppSave writes is loaded. An empty tag or the older listed
            // tag logs an unsupported old drawing, and any other value logs an invalid version; in
            // both cases result stays false.
            switch (version)
            {
                case "":
                case "2015060501":
                    SystemManager.Instance.LOGGER.ErrorFormat("サポート対象外のLocationSymbolのバージョンです（古い図面）[{0}]", version);
                    break;
                case "2015093001":
                    result = InternalAppLoad(dbObj, GetType().Name);
                    break;
                default:
                    SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", (object)version);
                    break;
            }

            return result;
        }

        /// <summary>
        /// パーサを実装する
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // Returns true for every index, so unknown indices are ignored rather than failing the
            // parse; each known index passes the field's current value along with the typed value.
            switch (index)
            {
                //値はXdataにすべて保存されているので、すべて上書き
                case 1:
                    Location = XDataUtility.GetXDataValue(value, Location);
                    break;
                case 2:
                    SymbolPath = XDataUtility.GetXDataValue(value, SymbolPath);
                    break;
                case 3:
                    BoundarySymbolType = XDataUtility.GetXDataValue(value, BoundarySymbolType);
                    break;
                default:
                    break;
            }
            return true;
        }


        /// <summary>
        /// ポリラインは座標を配列に保持する
        /// </summary>
        /// <param name="ent"></param>
        protected override void OnAppLoad(Entity ent)
        {
            Polyline p = ent as Polyline;
            // Clearing first keeps a reload of the same object from appending a second copy of the
            // vertices.
            _aryVertex.Clear();
            for (int i = 0; i < p.NumberOfVertices; i++)
            {
                _aryVertex.Add(p.GetPoint3dAt(i));
            }
            extents = p.GeometricExtents;
        }

        /// <summary>
        /// AppSaveを実装する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        public override bool AppSave(Transaction tran, Database db)
        {
            // Stamping this version before saving makes the next AppLoad take the supported
            // branch.
            CurrentVersion = "2015093001";
            return InternalAppSave(tran, db, CreateXData());
        }

        /// <summary>
        /// XDATAを作成する
        /// </summary>
        /// <returns></returns>
        protected override ResultBuffer CreateXData()
        {
            ResultBuffer rb = new ResultBuffer();
            // The application name is the runtime type name, the same name AppLoad passes to
            // InternalAppLoad.
            XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, GetType().Name);

            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Location);
            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, SymbolPath);
            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, BoundarySymbolType);

            return rb;
        }

        #endregion


        /// <summary>
        /// 同一図面中の回路シンボルを探し交差判定と重なり判定する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <param name="pageId"></param>
        public IEnumerable<Segment> GetCrossingSegments(Transaction tran, Database db, Editor ed, long pageId)
        {
            // フレーム図形の頂点をフレームの交差判定範囲として利用する。
            var ptCollection = new Point3dCollection(_aryVertex.ToArray());
            // The crossing polygon is the frame's own vertices, limited by the lock-layer filter.
            // Anything touching or inside the frame is picked, and a non-OK status yields an empty
            // sequence.
            var filter_lock_layer = DwgInfoUtils.GetLockLayersFilterString(db);
            var filter = new SelectionFilter(filter_lock_layer.ToArray());
            var selectOption = ed.SelectCrossingPolygon(ptCollection, filter);
            if (selectOption.Status != PromptStatus.OK)
            {
                return Enumerable.Empty<Segment>();
            }
            
            var results = new List<Segment>();
            var factory = new PageObjectFactory(tran, db, pageId);
            foreach (ObjectId objId in selectOption.Value.GetObjectIds())
            {
                // Each picked id goes through the page factory, and only Segment results are kept,
                // so other entities inside the frame are dropped.
                var obj = factory.GetWireElement(objId);
                if (obj is Segment s)
                {
                    results.Add(s);
                }
            }

            return results;
        }


        /// <summary>
        /// フレームの各辺と指定した線分が交差または重なるか判定する
        /// </summary>
        /// <param name="line"></param>
        public bool IntersectWithLine(LineSegment3d line)
        {
            // A zero-length input has no direction, so it counts as no contact.
            if (line.Length == 0)
            {
                return false;
            }
            var result = false;

            for (int i = 0; i < _aryVertex.Count; i++)
            {
                LineSegment3d line01 = null;
                // Closing edge: four vertices give edges 0-1, 1-2, 2-3 and 3-0.
                if (i < _aryVertex.Count - 1)
                {
                    line01 = new LineSegment3d(_aryVertex[i], _aryVertex[i + 1]);
                }
                else
                {
                    line01 = new LineSegment3d(_aryVertex[i], _aryVertex[0]);
                }
                // Repeated consecutive vertices form zero-length edges, which are skipped.
                if (line01.Length == 0)
                {
                    continue;
                }
                var pt = line01.IntersectWith(line);
                if (pt != null && pt.Count() > 0)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("交差あり。{0}個", pt.Count());
                    return true;
                }
                // 線が重なっているかどうか
                if (line01.IsOn(line.StartPoint) || line01.IsOn(line.EndPoint))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("重なりあり。始点[{0},{1}] : 終点[{2},{3}]",
                        line.StartPoint.X, line.StartPoint.Y, line.EndPoint.X, line.EndPoint.Y);
                    return true;
                }
            }
            return result;
        }


        /// <summary>
        /// フレームと指定オブジェクトの座標（Point3d）が交差するかどうか判定する
        /// </summary>
        /// <param name="poly"></param>
        public bool IntersectWithPoly(List<Point3d> poly)
        {
            var result = false;

            for (int i = 0; i < poly.Count; i++)
            {
                LineSegment3d line01 = null;
                // The modulo closes the polygon so the last point pairs with the first. A
                // one-point list gives a zero-length segment, which IntersectWithLine rejects, so
                // the result is false.
                line01 = new LineSegment3d(poly[i], poly[(i + 1) % poly.Count]);

                if (IntersectWithLine(line01))
                {
                    return true;
                }
            }

            return result;
        }


        /// <summary>
        /// 指定した座標が内部にあるか判定
        /// </summary>
        /// <param name="ptTarget"></param>
        public bool IsInner(Point3d ptTarget)
        {
            // Fewer than three vertices cannot enclose an area, so no point counts as inside.
            if (_aryVertex.Count < 3)
            {
                return false;
            }

            return MathUtility.IsPointInPolygon(ptTarget, _aryVertex);
        }


        /// <summary>
        /// 指定したオブジェクトが内部にあるか判定
        /// </summary>
        /// <param name="symbol"></param>
        public bool IsInner(LocationSymbol symbol)
        {
            // Testing both directions catches a frame lying wholly inside the other, whose own
            // vertices would all fall outside this one. Any single vertex inside either frame
            // makes them count as overlapping.
            if (IsInner(symbol._aryVertex))
            {
                return true;
            }

            if (symbol.IsInner(this._aryVertex))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 指定した座標が内部にあるか判定
        /// </summary>
        /// <param name="vertexes"></param>
        public bool IsInner(List<Point3d> vertexes)
        {
            // True as soon as any one vertex is inside, so a partial overlap counts; an empty list
            // gives false.
            foreach (var pt in vertexes)
            {
                if (IsInner(pt))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Tests the four box corners, listed counterclockwise from the minimum. It is true if any
        /// corner lies inside, not only when the whole box does. The two built corners use Z 0.
        /// </summary>
        public bool IsInner(Extents3d ext)
        {
            var vertexes = new List<Point3d>();
            vertexes.Add(ext.MinPoint);
            vertexes.Add(new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, 0));
            vertexes.Add(ext.MaxPoint);
            vertexes.Add(new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0));

            return IsInner(vertexes);
        }


        /// <summary>
        /// 回路（回路シンボル、回路結線シンボル）情報を取得する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <param name="pageId"></param>
        public IEnumerable<CircuitSymbol> GetRelatedBoundarySymbols(Transaction tr, Database db, Editor ed, long pageId)
        {
            // 図面の全Entityを対象としたフィルタコンテナを作る
            var filter_lock_layer = DwgInfoUtils.GetLockLayersFilterString(db);

            // 図面の作成を判別する回路シンボル関連のフィルタコンテナを作る
            var filter_customer = new List<TypedValue>
            {
                new TypedValue(-4, "<OR"),
                new TypedValue(1001, typeof(CircuitSymbol).Name),
                new TypedValue(1001, typeof(CircuitWireSymbol).Name),
                new TypedValue(-4, "OR>")
            };

            // 上のコンテナ同士を合体する
            var filter_list = new List<TypedValue>();
            // Wraps the lock-layer conditions and the OR of the two application names in one AND
            // group, so a match must meet both. DXF group -4 carries the grouping operators and
            // 1001 matches the extended-data application name.
            filter_list.Add(new TypedValue(-4, "<AND"));
            filter_list.AddRange(filter_lock_layer);
            filter_list.AddRange(filter_customer);
            filter_list.Add(new TypedValue(-4, "AND>"));

            // 図面内から回路シンボルもしくは回路結線シンボルのIDを取る
            var querrySelectResult = ed.SelectAll(new SelectionFilter(filter_list.ToArray()));

            if (querrySelectResult.Status != PromptStatus.OK)
            {
                return Enumerable.Empty<CircuitSymbol>();
            }

            // IDを使用して図面オブジェクトを取得する
            var results = new List<CircuitSymbol>();
            var factory = new PageObjectFactory(tr, db, pageId);

            foreach (ObjectId objId in querrySelectResult.Value.GetObjectIds())
            {
                // Only CircuitSymbol results are kept. Each must carry a non-blank location handle
                // and a LocationBoxInOut other than None, and that handle must equal this frame's
                // Handle.
                var obj = factory.GetPageSymbol(objId);
                if (obj is CircuitSymbol circuit)
                {
                    if (!string.IsNullOrWhiteSpace(circuit.LocationHandle) && circuit.LocationBoxInOut != LocationInOut.None)
                    {
                        // 回路シンボルもしくは回路結線シンボルの中で、指定した対象の枠線とハンドル名が一致する場合
                        if (circuit.LocationHandle == Handle)
                        {
                            results.Add(circuit);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// 水平・垂直線分が指定したLINE図形と交差している座標を取得する
        /// </summary>
        /// <param name="line"></param>
        public IEnumerable<Point3d> GetOrthoIntersectPoints(LineSegment3d line)
        {
            if (line.Length == 0)
            {
                return Enumerable.Empty<Point3d>();
            }
            var eqov = Tolerance.Global.EqualVector;
            var vec0 = line.EndPoint - line.StartPoint;
            // Only horizontal or vertical input is handled. If both spans exceed the global vector
            // tolerance, the line is diagonal and nothing is returned; e.g. a span of (5, 0)
            // passes while (5, 3) does not.
            if (eqov < Math.Abs(vec0.X) && eqov < Math.Abs(vec0.Y))
            {
                return Enumerable.Empty<Point3d>();
            }
            var pts = new HashSet<Point3d>();
            for (int i = 0; i < _aryVertex.Count; i++)
            {
                var pt0 = _aryVertex[i];
                var pt1 = (i < _aryVertex.Count - 1) ? _aryVertex[i + 1] : _aryVertex[0];
                var v_ln1 = pt1 - pt0;
                // Diagonal frame edges are dropped by the same tolerance test.
                if (eqov < Math.Abs(v_ln1.X) && eqov < Math.Abs(v_ln1.Y))
                {
                    continue;
                }
                var ln1 = new LineSegment3d(pt0, pt1);
                // Parallel edges, collinear ones included, are skipped, so only a horizontal edge
                // crossing a vertical line, or the reverse, remains.
                if (ln1.Length == 0 || ln1.IsParallelTo(line))
                {
                    continue;
                }
                var pt = ln1.IntersectWith(line);
                if (pt == null || pt.Count() == 0)
                {
                    continue;
                }
                else 
                {
                    var pt_s = pt.First();
                    // Points at an end of either segment are excluded, so touching at a corner or
                    // a line end does not count, and the set keeps one copy of each point. E.g. a
                    // vertical line from (5,-1) to (5,11) across a square frame from (0,0) to
                    // (10,10) yields (5,0) and (5,10).
                    if (!ln1.StartPoint.IsEqualTo(pt_s) && 
                        !ln1.EndPoint.IsEqualTo(pt_s) && 
                        !line.StartPoint.IsEqualTo(pt_s) && 
                        !line.EndPoint.IsEqualTo(pt_s) && 
                        !pts.Contains(pt_s))
                    {
                        pts.Add(pt_s);
                    }
                }
            }
            return pts;
        }
    }
}
