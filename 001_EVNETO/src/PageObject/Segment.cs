/*
 * Models one drawn wire segment on a page. It holds the two endpoints of a Line, Arc or Polyline
 * entity, the page it belongs to, an optional link to a wire-number symbol and, for jump segments,
 * the handles of the segments it jumps between. AppLoad reads the XData that CreateXData writes
 * and then derives the endpoints from the entity; AppSave stamps the current version and writes
 * the XData back. The endpoints stay at their default until AppLoad runs. Trim, Split, Join,
 * Bridge, SetPoints and TransFormBy change the entity and the cached endpoints together, and the
 * static helpers use them to merge collinear pieces and to cut crossing horizontal and vertical
 * wires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Utility;
using EVNETO.Common.Symbol;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 線分を表すクラス
    /// </summary>
    public class Segment : EVNETO.Common.Symbol.Symbol, WireElement, WireElementLink
    {
        #region - Field  -

        /// <summary>
        /// Cached endpoints. Every geometric test in this class reads these fields rather than the
        /// entity, so SetPoints and TransFormBy update them together with the entity.
        /// </summary>
        protected Point3d _fromPoint;                             // 始点位置
        protected Point3d _toPoint;                               // 終点位置
        /// <summary>
        /// Page identifier. The parameterless constructor sets it to -1. It takes part in Equals
        /// and GetHashCode and is passed on to every segment this one creates or loads.
        /// </summary>
        private long _pageNodeId;                                 // 頁ID
        /// <summary>
        /// Handle of the linked wire-number symbol. CreateXData stores it as the first value after
        /// the application name; a null or empty value means no symbol is linked.
        /// </summary>
        private String _wireNoSymbolHandle;                       // 番線シンボルのハンドル(null可)
        /// <summary>
        /// Wire number copied from the linked symbol by LoadSegment or SetWireNoSymbol; it is never
        /// written to XData.
        /// </summary>
        private String _wireNo;                                   // 電線番号(null可)
        /// <summary>
        /// Stored in XData as an Int16 of 1 or 0. Join and Bridge set it when the absorbed segment
        /// was primary for the same symbol handle.
        /// </summary>
        private bool _isWireNoPrimary;                            // 番線記号が主(true)か従(false)か
        /// <summary>
        /// A non-null value here or in _toHandle makes the segment a jump segment, and CreateXData
        /// writes both handles only in that case.
        /// </summary>
        private string _fromHandle;                               // 始点側のセグメントハンドル (ジャンプ線の場合に無効値でなく設定されます)
        private string _toHandle;                                 // 終点側のセグメントハンドル (ジャンプ線の場合に無効値でなく設定されます)

        #endregion

        #region - Method -

        /// <summary>
        /// These accessors and factories let Trim, Split, Join and Bridge work on one axis-neutral
        /// pair of coordinates. The primary coordinate runs along the segment and the secondary one
        /// across it, so a horizontal segment uses X then Y and a vertical one uses Y then X.
        /// </summary>
        private static System.Func<Point3d, double> funcGetPointX = 
            (Point3d point) => { return point.X; };

        private static System.Func<Point3d, double> funcGetPointY =
            (Point3d point) => { return point.Y; };

        /// <summary>
        /// Builds a point from (primary, secondary) with Z fixed at 0, so endpoints rebuilt through
        /// it lose any Z value.
        /// </summary>
        private static System.Func<double, double, Point3d> funcCreatePointXY =
            (double prim, double second) => { return new Point3d(prim, second, 0); };

        /// <summary>
        /// Same as funcCreatePointXY with the roles swapped: the primary value becomes Y and the
        /// secondary X, so (5, 2) gives (2, 5, 0).
        /// </summary>
        private static System.Func<double, double, Point3d> funcCreatePointYX =
            (double prim, double second) => { return new Point3d(second, prim, 0); };

        /// <summary>
        /// Horizontal means the Y change is below the global point tolerance while the X change
        /// exceeds it. A vector within tolerance on both axes is neither horizontal nor vertical.
        /// </summary>
        private static bool IsHorizontal(Vector3d dr)
        {
            return Math.Abs(dr.Y) < Tolerance.Global.EqualPoint &&
                Tolerance.Global.EqualPoint < Math.Abs(dr.X);
        }

        private static bool IsVertical(Vector3d dr)
        {
            return Math.Abs(dr.X) < Tolerance.Global.EqualPoint &&
                Tolerance.Global.EqualPoint < Math.Abs(dr.Y);
        }

        /// <summary>
        /// Two coordinates count as equal when they differ by less than the global point tolerance.
        /// </summary>
        private static bool IsNeighbor(double value1, double value2)
        {
            return Math.Abs(value1 - value2) < Tolerance.Global.EqualPoint;
        }

        /// <summary>
        /// True only when middleValue lies strictly between the other two, in either order. For (0,
        /// 5, 10) the product is -5 * 5 = -25, and for (10, 5, 0) it is 5 * -5 = -25. A middleValue
        /// equal to either end gives 0, so the test fails.
        /// </summary>
        private static bool WithIn(double value1, double middleValue, double value2)
        {
            return (value1 - middleValue) * (value2 - middleValue) < 0;
        }

        /// <summary>
        /// 線分を生成する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="entity">生成する線分エンティティ</param>
        /// <param name="pageNodeId">頁ID</param>
        /// <returns>生成した線分</returns>
        public static Segment CreateSegment(Transaction tran, Database db, Line entity, long pageNodeId)
        {
            // Appends the entity to model space and registers it with the transaction. It then
            // wraps the entity in a Segment by ObjectId and loads it, so the endpoints are read
            // from the new entity.
            BlockTable bt = (BlockTable)(tran.GetObject(db.BlockTableId, OpenMode.ForRead));
            BlockTableRecord btr = (BlockTableRecord)tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            btr.AppendEntity(entity);
            tran.AddNewlyCreatedDBObject(entity, true);

            Segment seg = new Segment(entity.ObjectId, pageNodeId);
            seg.AppLoad(tran, db);
            return seg;
        }

        /// <summary>
        /// Builds a Line from pt1 to pt2 and transforms it by cs before adding it. Callers that
        /// hold coordinates already in cs space therefore pass them through cs.Inverse() first, as
        /// Trim and Split do.
        /// </summary>
        public static Segment CreateSegment(Transaction tran, Database db, Matrix3d cs, Point3d pt1, Point3d pt2, Int64 pageNodeId)
        {
            Segment segment = null;
            using (Line newLine = new Line(pt1, pt2))
            {
                newLine.TransformBy(cs);
                segment = CreateSegment(tran, db, newLine, pageNodeId);
            }
            return segment;
        }

        /// <summary>
        /// ジャンプ線の判定
        /// </summary>
        /// <returns>ジャンプ線ならtrue</returns>
        public bool IsJumpSegment
        {
            // Only the jump handles decide this; the entity type plays no part.
            get { return _fromHandle != null || _toHandle != null; }
        }

        /// <summary>
        /// 始点側のセグメントハンドルを取得する
        /// </summary>
        /// <returns>始点側のセグメントハンドル (ジャンプ線でない場合にはnullか無効値)</returns>
        public string GetFromHandle()
        {
            return _fromHandle;
        }

        /// <summary>
        /// 始点側のセグメントを設定する
        /// </summary>
        /// <param name="seg">始点側のセグメント</param>
        /// <returns>設定がされたらtrue</returns>
        public bool SetFromSegment(Segment seg)
        {
            // ジャンプ線を設定される側か
            if (seg == null || !IsJumpSegment) return false;
            // Refuses to link to another jump segment. Together with the check above, only an
            // existing jump segment can have an end re-pointed, and only at an ordinary segment.
            if (seg.IsJumpSegment) return false;
            // 設定する
            _fromHandle = seg.Handle;
            return true;
        }

        /// <summary>
        /// 始点側のセグメントを取得する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns>始点側のセグメント (ジャンプ線でない／見つからない場合にはnull)</returns>
        public Segment GetFromSegment(Valrolio.Quavirel.DatabaseServices.Transaction tr,  Valrolio.Quavirel.DatabaseServices.Database db)
        {
            return GetConnectSegment(tr, db, true);
        }

        /// <summary>
        /// 終点側のセグメントを取得する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns>終点側のセグメント (ジャンプ線でない／見つからない場合にはnull)</returns>
        public Segment GetToSegment(Valrolio.Quavirel.DatabaseServices.Transaction tr,  Valrolio.Quavirel.DatabaseServices.Database db)
        {
            return GetConnectSegment(tr, db, false);
        }

        private Segment GetConnectSegment(Valrolio.Quavirel.DatabaseServices.Transaction tr,  Valrolio.Quavirel.DatabaseServices.Database db, bool isFrom)
        {
            // Builds a fresh Segment from the stored handle and loads it. When AppLoad reports
            // failure, null is returned instead of a partly loaded object.
            var seg = new Segment((isFrom)?_fromHandle:_toHandle, _pageNodeId);
            if (!seg.AppLoad(tr, db)) seg = null;
            return seg;
        }

        /// <summary>
        /// 終点側のセグメントを取得する
        /// </summary>
        /// <returns>終点側のセグメントハンドル (ジャンプ線でない場合にはnullか無効値)</returns>
        public string GetToHandle()
        {
            return _toHandle;
        }

        /// <summary>
        /// 終点側のセグメントを設定する
        /// </summary>
        /// <param name="seg">終点側のセグメント</param>
        /// <returns>設定がされたらtrue</returns>
        public bool SetToSegment(Segment seg)
        {
            // ジャンプ線を設定される側か
            if (seg == null || !IsJumpSegment) return false;
            if (seg.IsJumpSegment) return false;
            // 設定する
            _toHandle = seg.Handle;
            return true;
        }

        /// <summary>
        /// Vector from start to end; IsHorizontal, IsVertical and IsValid all measure this.
        /// </summary>
        protected Vector3d Delta
        {
            get { return _toPoint - _fromPoint; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Segment()
        {
             InitSegment(-1L);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pageNodeId">頁ID</param>
        public Segment(Int64 pageNodeId)
        {
            InitSegment(pageNodeId);
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="handle">ハンドル</param>
        public Segment(String handle, Int64 pageNodeId)
            : base(handle)
        {
            InitSegment(pageNodeId);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="objId">オブジェクトID</param>
        /// <param name="pageNodeId">頁ID</param>
        public Segment(ObjectId objId, Int64 pageNodeId)
            : base(objId)
        {
            InitSegment(pageNodeId);
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        /// <param name="pageNodeId">頁ID</param>
        private void InitSegment(Int64 pageNodeId)
        {
            // The jump handles are not touched here, so they stay null until XData or
            // CreateJumpSegment sets them.
            _pageNodeId = pageNodeId;
            _wireNoSymbolHandle = null;
            _wireNo = null;
            _isWireNoPrimary = false;
        }

        /// <summary>
        /// 同値性を比較する
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        protected bool Equals(Segment other)
        {
            // Adds the page identifier to the base comparison. Two segments that pass the base
            // test but carry different page identifiers are therefore not equal.
            return base.Equals(other) && this._pageNodeId == other._pageNodeId;
        }

        /// <summary>
        /// 同値性を比較する
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so a subclass instance never equals a Segment through
            // this override, even with the same base data and page.
            if (obj.GetType() != typeof(Segment)) return false;
            return Equals((Segment)obj);
        }

        /// <summary>
        /// ハッシュ情報を取得する
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 spreads the base hash before the page identifier is XORed in;
                // unchecked lets the multiplication wrap on overflow.
                return (base.GetHashCode() * 397) ^ _pageNodeId.GetHashCode();
            }
        }

        /// <summary>
        /// ドキュメント上の選択対象の要素から自身の情報を設定する 継承先はここをオーバライドして独自要素を読み込むコードを記載
        /// </summary>
        /// <param name="obj">ドキュメント上の要素</param>
        protected virtual void LoadSegment(DBObject obj)
        {
            // AppLoad runs this after LoadExtendedData, so _fromHandle and _toHandle already hold
            // their XData values when the jump cases below are chosen. Any entity other than a
            // Line, Arc or Polyline leaves the cached points unchanged.
            Entity entity = obj as Entity;
            if (entity == null) return;
            Database db = obj.Database;
            // Uses its own transaction on the object's database to load the neighbouring segments
            // and the wire-number symbol.
            using (Transaction tran = obj.Database.TransactionManager.StartTransaction())
            {
                if (entity is Line)
                {
                    Line line = entity as Line;
                    _fromPoint = line.StartPoint;
                    _toPoint = line.EndPoint;
                }
                else if (entity is Arc || entity is Polyline)
                {
                    // 線図形の取得
                    var curve = entity as Curve;

                    // ジャンプ線(_fromHandleとし_toHandleが同じ)の線分か
                    var segFrom = new Segment(_fromHandle, _pageNodeId);
                    // A neighbour counts only if its handle is non-empty and it loads. The jump
                    // endpoints are then the points on this curve closest to the neighbour's end
                    // (from side) or to its start (to side).
                    var segTo = new Segment(_toHandle, _pageNodeId);
                    var isLoadedFrom = !string.IsNullOrEmpty(_fromHandle) && segFrom.AppLoad(tran, db);
                    var isLoadedTo = !string.IsNullOrEmpty(_toHandle) && segTo.AppLoad(tran, db);

                    // Both neighbours were found. For example, an arc jumping from a wire that
                    // ends at (10,0) to one that starts at (14,0) gets the arc points nearest
                    // those two positions as its ends.
                    if (isLoadedFrom && isLoadedTo)
                    {
                        // ジャンプ線である　始点終点はジャンプ元、ジャンプ先から決定
                        _fromPoint = curve.GetClosestPointTo(segFrom._toPoint, false);
                        _toPoint = curve.GetClosestPointTo(segTo._fromPoint, false);
                    }
                    else if (!isLoadedFrom && !isLoadedTo)
                    {
                        // 一般図形と扱う
                        _fromPoint = curve.StartPoint;
                        _toPoint = curve.EndPoint;
                    }
                    else if (isLoadedFrom && !isLoadedTo)
                    {
                        // 片側ジャンプ
                        _fromPoint = curve.GetClosestPointTo(segFrom._toPoint, false);
                        // If the curve's own end is also the closest point to the neighbour, both
                        // endpoints coincide. The curve start is then used as the other end so the
                        // segment keeps a length.
                        _toPoint = curve.EndPoint;
                        // ジャンプ先が特定できなかった場合
                        if (MathUtility.IsEqualPoint3d(_fromPoint, _toPoint))
                        {
                            // 一般図形と扱う
                            _toPoint = curve.StartPoint;
                        }
                    }
                    else if (!isLoadedFrom && isLoadedTo)
                    {
                        // 片側ジャンプ
                        _toPoint = curve.GetClosestPointTo(segTo._fromPoint, false);
                        // Mirror of the case above: with only the to-side neighbour loaded, the
                        // start is the curve start, or the curve end if the start coincides with
                        // the jump point.
                        _fromPoint = curve.StartPoint;
                        // ジャンプ先が特定できなかった場合
                        if (MathUtility.IsEqualPoint3d(_fromPoint, _toPoint))
                        {
                            // 一般図形と扱う
                            _fromPoint = curve.EndPoint;
                        }
                    }
                }

                // The wire number is refreshed from the linked symbol on every load. If the symbol
                // is missing or erased, _wireNo keeps its previous value.
                WireNoSymbol wns = GetWireNoSymbol(tran, db);
                if (wns != null)
                {
                    _wireNo = wns.GetWireNo(db);
                }
            }
        }

        /// <summary>
        /// ジャンプ線の生成
        /// </summary>
        /// <param name="idArc">円弧セグメントのオブジェクトID</param>
        /// <param name="from">기준 세그민트</param>
        /// <param name="to">대상 세그민트</param>
        /// <returns>ジャンプ線セグメント (setsegmentを除いた情報のみ)</returns>
        public static Segment CreateJumpSegment(ObjectId idArc, Segment from, Segment to)
        {
            // Both neighbours must exist and be ordinary segments. The result refers to the arc's
            // ObjectId but is neither loaded nor saved here. Its ends are copied from the end of
            // from and the start of to, and it takes over from's wire-number symbol as a
            // non-primary reference.
            if (from == null || to == null) return null;
            if (from.IsJumpSegment || to.IsJumpSegment) return null;

            Segment seg = new Segment(idArc, from._pageNodeId);
            seg._fromHandle = from.Handle;
            seg._toHandle = to.Handle;
            seg._fromPoint = from._toPoint;
            seg._toPoint = to._fromPoint;
            seg._wireNoSymbolHandle = from._wireNoSymbolHandle;
            seg._isWireNoPrimary = false;
            return seg;
        }

        /// <summary>
        /// 自身情報を拡張データから読み込む
        /// </summary>
        /// <param name="obj">拡張情報を含むドキュメント上の選択図形要素</param>
        /// <returns>読み込みの可否</returns>
        private bool LoadExtendedData(DBObject obj)
        {
            // 基本クラスのLoadを実施　読み込みに成功しなければfalseを返す
            return InternalAppLoad(obj, this.GetType().Name);
        }

        /// <summary>
        /// 自身情報のXDataを更新する
        /// </summary>
        /// <param name="index">拡張データのインデックス</param>
        /// <param name="value">拡張データ</param>
        /// <returns>拡張情報の設定可否</returns>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // The indexes follow the order in which CreateXData appends values after the
            // application name: 1 is the symbol handle, 2 the primary flag, and 3 and 4 the jump
            // handles. Unknown indexes are ignored, and every value reports success.
            switch (index)
            {
                case 1:
                    _wireNoSymbolHandle = XDataUtility.GetXDataValue(value, _wireNoSymbolHandle);
                    break;
                case 2:
                    // Any stored integer other than 1 leaves the flag false.
                    _isWireNoPrimary = XDataUtility.GetXDataValue(value, 0) == 1;
                    break;
                case 3:
                    _fromHandle = XDataUtility.GetXDataValue(value, _fromHandle);
                    break;
                case 4:
                    _toHandle = XDataUtility.GetXDataValue(value, _toHandle);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// 拡張データ情報を拡張データに保存する
        /// </summary>
        /// <param name="db">保存先となるDBインスタンス</param>
        /// <returns>保存可否</returns>
        private bool SaveExtendedData(Transaction tran, Database db)
        {
            // 独自情報の取得方法を設定　
            ResultBuffer buff = CreateXData();

            // 基本クラスのDataを書き込む（拡張データの各要素は独自取得方法に依存しない）
            return InternalAppSave(tran, db, buff);
        }

        /// <summary>
        /// The application name is the runtime type name, the same name LoadExtendedData reads
        /// with, so each subclass stores and reads its own XData entry.
        /// </summary>
        protected override ResultBuffer CreateXData()
        {
            var buf = new ResultBuffer();

            // アプリ名
            XDataUtility.Add(buf, DxfCode.ExtendedDataRegAppName, this.GetType().Name);
            XDataUtility.Add(buf, DxfCode.ExtendedDataAsciiString, _wireNoSymbolHandle);
            XDataUtility.Add(buf, DxfCode.ExtendedDataInteger16, (_isWireNoPrimary) ? 1 : 0);
            // Ordinary segments get only three values, so indexes 3 and 4 never occur for them on
            // reload and their jump handles stay null.
            if (IsJumpSegment)
            {
                XDataUtility.Add(buf, DxfCode.ExtendedDataAsciiString, _fromHandle);
                XDataUtility.Add(buf, DxfCode.ExtendedDataAsciiString, _toHandle);
            }

            return buf;
        }

        /// <summary>読み込みを行います。</summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns>読み込み成功可否</returns>
        public override Boolean AppLoad(Transaction tran, Database db)
        {
            // 無効なハンドルですか
            if (!this.IsValid(db))
            {
                return false;
            }

            // ドキュメント上の物理要素を取得し、保存バージョンを取得
            DBObject obj = GetDBObject(tran, db, OpenMode.ForRead);
            // An empty version and 2015060501 share one loader. Any other version is logged, and
            // the load reports failure without reading the entity geometry.
            String version = GetVersion(obj);

            // 読み込みの可否
            bool ret = false;

            // バージョン情報によって読み込み処理を実施
            switch (version)
            {
                case "":
                case "2015060501":
                    // The result comes from the XData read alone. LoadSegment runs even when that
                    // read fails, so the cached points are refreshed either way.
                    ret = LoadExtendedData(obj);
                    LoadSegment(obj);
                    break;
                default:
                    SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 保存を行います。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns>保存成功可否</returns>
        public override Boolean AppSave(Transaction tran, Database db)
        {
            // 保存しようとしているバージョンを現行にする
            CurrentVersion = "2015060501";

            // 無効なら削除して終了
            if (!this.IsValid())
            {
                // A segment whose ends lie within tolerance in both X and Y is deleted, but its
                // XData is still written and the save result is returned. SplitByIntersection and
                // the static Bridge check IsDeleted afterwards to drop such segments.
                Delete();
            }

            return SaveExtendedData(tran, db);
        }

        /// <summary>
        /// 自身が水平かを判定する
        /// </summary>
        /// <returns>Trueか</returns>
        public bool IsHorizontal()
        {
            return IsHorizontal(Delta);
        }

        /// <summary>
        /// 自身が垂直かを判定する
        /// </summary>
        /// <returns>TrueかFalse</returns>
        public bool IsVertical()
        {
            return IsVertical(Delta);
        }

        /// <summary>
        /// 自身が斜め線かを判定する
        /// </summary>
        /// <returns>TrueかFalse</returns>
        public bool IsOblique()
        {
            // A zero-length segment is neither horizontal nor vertical, so it counts as oblique
            // here.
            return !this.IsHorizontal() && !this.IsVertical();
        }

        /// <summary>
        /// 自身が有効か判定
        /// </summary>
        /// <returns>TrueかFalse</returns>
        public virtual bool IsValid()
        {
            // Valid when the ends differ by more than the tolerance in X or in Y; Z is not
            // considered.
            return Tolerance.Global.EqualPoint < Math.Abs(Delta.X) || Tolerance.Global.EqualPoint < Math.Abs(Delta.Y);
        }

        /// <summary>
        /// セグメント情報を線分オブジェクトに変換して取得する
        /// </summary>
        /// <returns>線分オブジェクト</returns>
        public LineSegment3d GetAsLineSegment3d()
        {
            // IsOn, GetMidPoint, IsParalle, IsPerpendicular and the intersection tests all work on
            // this copy of the cached endpoints.
            return new LineSegment3d(_fromPoint, _toPoint);
        }

        #region - XRefの影響を受けるメソッド -

        #region - Trim (始終何れかを削る) -

        /// <summary>
        /// 自身の始終のいずれか選択された点の側を削り、削られなかった片方を取得する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="cs">図枠の座標変換行列</param>
        /// <param name="pos1">始点</param>
        /// <param name="pos2">終点</param>
        /// <param name="baseFrom">始点側を残すか</param>
        /// <returns>生成したセグメント</returns>
        public IList<Segment> Trim(Transaction tran, Database db, Matrix3d cs, Point3d pos1, Point3d pos2, bool baseFrom = true)
        {
            // Removes the stretch between pos1 and pos2 from this segment. pos1 to pos2 must run
            // in the segment's orientation and pos1 must lie on its line. If only one of the two
            // falls strictly inside, the segment is shortened in place. If both do, this keeps one
            // outer piece and a new segment is created for the other.
            System.Func<Point3d, double> funcGetPointPrim = null;
            System.Func<Point3d, double> funcGetPointSecond = null;

            // 引数が垂直状態か
            Vector3d posVec = pos2 - pos1;
            if (IsHorizontal(posVec) && IsHorizontal())
            {
                funcGetPointPrim = funcGetPointX;
                funcGetPointSecond = funcGetPointY;
            }
            else if (IsVertical(posVec) && IsVertical())
            {
                funcGetPointPrim = funcGetPointY;
                funcGetPointSecond = funcGetPointX;
            }
            else
            {
                return null;
            }

            // 同じ水平直下にあるか
            if (!IsNeighbor(funcGetPointSecond(pos1), funcGetPointSecond(_fromPoint)))
            {
                return null;
            }

            // いずれの座標値が存在するか
            bool hasTo = WithIn(funcGetPointPrim(_fromPoint), funcGetPointPrim(pos1), funcGetPointPrim(_toPoint));
            bool hasFrom = WithIn(funcGetPointPrim(_fromPoint), funcGetPointPrim(pos2), funcGetPointPrim(_toPoint));

            // 何方の座標値も存在しなかった
            if (!hasTo && !hasFrom)
            {
                return null;
            }

            // True when the primary coordinate grows from start to end. Comparing it with the
            // order of pos1 and pos2 tells whether the cut runs with or against the segment.
            bool isPlus = funcGetPointPrim(_fromPoint) < funcGetPointPrim(_toPoint);

            // どちらかの位置にその座標がある場合
            if (hasTo != hasFrom)
            {
                // Example: for a segment from x 0 to 10, pos1 at 5 and pos2 at 15 give hasTo only,
                // in the same direction, so SetPoints(null, pos1) leaves 0..5. pos1 at -5 and pos2
                // at 5 give hasFrom only, so SetPoints(pos2, null) leaves 5..10. A cut that runs
                // against the segment swaps the two arguments.
                Point3d? from = hasFrom ? pos2 : (Point3d?)null;
                Point3d? to = hasTo ? pos1 : (Point3d?)null;

                bool isSucceed = false;

                // 位置が小さい / 大きい
                if (funcGetPointPrim(pos1) < funcGetPointPrim(pos2) == isPlus)
                {
                    isSucceed = SetPoints(tran, db, from, to);
                }
                else
                {
                    isSucceed = SetPoints(tran, db, to, from);
                }

                // 失敗したか
                if (!isSucceed) return null;

                return new List<Segment>() { this };
            }

            // 分割線リストを初期化
            IList<Segment> segments = null;

            // 座標値を抽出
            var fromPoint = _fromPoint;
            var toPoint = _toPoint;

            // 位置が小さい / 大きい
            if (funcGetPointPrim(pos1) < funcGetPointPrim(pos2) == isPlus)
            {
                // Example: for a segment from x 0 to 10 with pos1 3 and pos2 7, baseFrom makes
                // this 0..3 and the new segment 7..10. Without baseFrom, this becomes 7..10 and
                // the new segment 0..3. baseFrom only chooses which piece keeps this identity.
                if (baseFrom)
                {
                    if (SetPoints(tran, db, null, pos1))
                    {
                        segments = new List<Segment>();
                        segments.Add(this);
                        // The points go through cs.Inverse() because CreateSegment applies cs
                        // again, so the new Line lands on the same coordinates as pos2 and the old
                        // end.
                        segments.Add(CreateSegment(tran, db, cs, pos2.TransformBy(cs.Inverse()), toPoint.TransformBy(cs.Inverse()), _pageNodeId));
                    }
                }
                else
                {
                    if (SetPoints(tran, db, pos2, null))
                    {
                        segments = new List<Segment>();
                        segments.Add(this);
                        segments.Add(CreateSegment(tran, db, cs, fromPoint.TransformBy(cs.Inverse()), pos1.TransformBy(cs.Inverse()), _pageNodeId));
                    }
                }
            }
            else
            {
                if (baseFrom)
                {
                    if (SetPoints(tran, db, null, pos2))
                    {
                        segments = new List<Segment>();
                        segments.Add(this);
                        segments.Add(CreateSegment(tran, db, cs, pos1.TransformBy(cs.Inverse()), toPoint.TransformBy(cs.Inverse()), _pageNodeId));
                    }
                }
                else
                {
                    if (SetPoints(tran, db, pos1, null))
                    {
                        segments = new List<Segment>();
                        segments.Add(this);
                        segments.Add(CreateSegment(tran, db, cs, fromPoint.TransformBy(cs.Inverse()), pos2.TransformBy(cs.Inverse()), _pageNodeId));
                    }
                }
            }

            // Null when SetPoints failed; in that case no new segment was created.
            return segments;
        }

        /// <summary>
        /// 自身の始終のいずれか選択された点の側を削り、削った結果を取得する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="pos">始点</param>
        /// <param name="remainDir">残す方向</param>
        /// <returns>セグメント分割が行われたらtrue</returns>
        public bool Trim(Transaction tran, Database db, Point3d pos, Direction remainDir)
        {
            // Cuts this segment at pos and keeps the part on the remainDir side. Right for a
            // horizontal segment, or Top for a vertical one, keeps the part with the larger
            // primary coordinate; the other direction keeps the smaller part. The direction must
            // match the segment's orientation, and pos must lie strictly inside on the same line.
            System.Func<Point3d, double> funcGetPointPrim = null;
            System.Func<Point3d, double> funcGetPointSecond = null;

            // 残す方向が右と左で一致するか
            bool isRight = false;
            if (remainDir.IsHorizontal() && IsHorizontal())
            {
                funcGetPointPrim = funcGetPointX;
                funcGetPointSecond = funcGetPointY;
                isRight = remainDir == Direction.Right;
            }
            else if (remainDir.IsVertical() && IsVertical())
            {
                funcGetPointPrim = funcGetPointY;
                funcGetPointSecond = funcGetPointX;
                isRight = remainDir == Direction.Top; ;
            }
            else
            {
                return false;
            }

            // 同じ水平直下にあるか
            if (!IsNeighbor(funcGetPointSecond(pos), funcGetPointSecond(_fromPoint)))
            {
                return false;
            }
            // 座標値が存在するか
            if (!WithIn(funcGetPointPrim(_fromPoint), funcGetPointPrim(pos), funcGetPointPrim(_toPoint)))
            {
                return false;
            }

            bool isPlus = funcGetPointPrim(_fromPoint) < funcGetPointPrim(_toPoint);

            // Example: a segment from x 0 to 10 with Right gives isPlus == isRight, so the start
            // moves to a pos of 4 and 4..10 remains. For the reversed segment 10..0 the end moves
            // instead, leaving 10..4.
            if (isPlus == isRight)
            {
                SetPoints(tran, db, pos, null);
            }
            else
            {
                SetPoints(tran, db, null, pos);
            }

            // The SetPoints result is not checked, so true only means that pos passed the checks
            // above.
            return true;
        }
        #endregion

        #region - Split -
        /// <summary>
        /// 選択された座標で分割を行う
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="cs">図枠の座標変換行列</param>
        /// <param name="pos">分割する座標</param>
        /// <param name="baseFrom">分割を行う基準、始点側を残すか</param>
        /// <returns>分割されたセグメント</returns>
        public IList<Segment> Split(Transaction tran, Database db, Matrix3d cs, Point3d pos, bool baseFrom = true)
        {
            // Divides this horizontal or vertical segment at pos, which must lie on its line and
            // strictly between the ends. An oblique segment, an off-line point or a point on an
            // endpoint gives null. This keeps one piece, a new Line is created for the other, and
            // neither piece's XData is saved here.
            System.Func<Point3d, double> funcGetPointPrim = null;
            System.Func<Point3d, double> funcGetPointSecond = null;
            // ライン状態を取得
            if (this.IsHorizontal())
            {
                funcGetPointPrim = funcGetPointX;
                funcGetPointSecond = funcGetPointY;
            }
            else if (this.IsVertical())
            {
                funcGetPointPrim = funcGetPointY;
                funcGetPointSecond = funcGetPointX;
            }
            else
            {
                return null;
            }

            // 同じ水平直下にあるか
            if (!IsNeighbor(funcGetPointSecond(pos), funcGetPointSecond(_fromPoint)))
            {
                return null;
            }
            // 座標値が存在するか
            if (!WithIn(funcGetPointPrim(_fromPoint), funcGetPointPrim(pos), funcGetPointPrim(_toPoint)))
            {
                return null;
            }

            // 分割線リストを初期化
            IList<Segment> segments = new List<Segment>();

            // Example: a segment from y 0 to 8 split at y 3 with baseFrom keeps this as 0..3 and
            // creates 3..8. With baseFrom false, this becomes 3..8 and the new piece is 0..3.
            if (baseFrom)
            {
                // 座標値を抽出
                var toPoint = _toPoint;

                // 変化点を変更
                if (!SetPoints(tran, db, null, pos)) return null;

                // 新規線分を生成
                Segment seg = CreateSegment(tran, db, cs, pos.TransformBy(cs.Inverse()), toPoint.TransformBy(cs.Inverse()), _pageNodeId);
                
                // 番線記号を設定しなおす。
                var wireNoSymbol = GetWireNoSymbol(tran, db);
                // Copies the symbol link and colour onto the new piece. SetWireNoSymbol leaves the
                // primary flag alone, so only this keeps primacy.
                if (wireNoSymbol != null)
                {
                    seg.SetWireNoSymbol(tran, db, wireNoSymbol);
                }

                // 分割線リストに設定する
                segments.Add(this);
                segments.Add(seg);
            }
            else
            {
                // 座標値を抽出
                var fromPoint = _fromPoint;

                // 変化点を変更
                if (!SetPoints(tran, db, pos, null)) return null;

                // 新規線分を生成
                Segment seg = CreateSegment(tran, db, cs, fromPoint.TransformBy(cs.Inverse()), pos.TransformBy(cs.Inverse()), _pageNodeId);
                
                // 番線記号を設定しなおす。
                var wireNoSymbol = GetWireNoSymbol(tran, db);
                if (wireNoSymbol != null)
                {
                    seg.SetWireNoSymbol(tran, db, wireNoSymbol);
                }

                // 分割線リストに設定する
                segments.Add(this);
                segments.Add(seg);
            }

            return segments;
        }

        #endregion

        #region - Join -

        /// <summary>
        /// 引数の線分を結合する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="dst">結合する線分</param>
        /// <returns>編集された線分リスト</returns>
        public IList<Segment> Join(Transaction tran, Database db, Segment dst)
        {
            // Merges dst into this when both have the same orientation, neither is a jump segment,
            // they share a line and their primary ranges overlap or touch. This takes the union of
            // the two ranges in its own direction, and dst is deleted.
            System.Func<Point3d, double> funcGetPointPrim = null;
            System.Func<Point3d, double> funcGetPointSecond = null;
            System.Func<double, double, Point3d> funcCreatePoint = null;

            // 自身と対象の線分が何れも水平であれば
            if (this.IsHorizontal() && dst.IsHorizontal())
            {
                funcGetPointPrim = funcGetPointX;
                funcGetPointSecond = funcGetPointY;
                funcCreatePoint = funcCreatePointXY;
            }
            // 自身と対象の線分が何れも垂直であれば
            else if (this.IsVertical() && dst.IsVertical())
            {
                funcGetPointPrim = funcGetPointY;
                funcGetPointSecond = funcGetPointX;
                funcCreatePoint = funcCreatePointYX;
            }
            else
            {
                return null;
            }

            // ジャンプ線同志はだめ
            if (IsJumpSegment || dst.IsJumpSegment)
            {
                return null;
            }

            // 同じ平行胆にあるか
            if (!IsNeighbor(funcGetPointSecond(_fromPoint), funcGetPointSecond(dst.GetFromPoint())))
            {
                return null;
            }

            // 対象線分
            var prim1From = funcGetPointPrim(_fromPoint);
            var prim1To = funcGetPointPrim(_toPoint);
            var prim2From = funcGetPointPrim(dst.GetFromPoint());
            var prim2To = funcGetPointPrim(dst.GetToPoint());
            var isPlus1 = prim1From < prim1To;  // 線分1の始点から終点の値が増加傾向にあるか
            var isPlus2 = prim2From < prim2To;  // 線分2の始点から終点の値が増加傾向にあるか

            // 線分1の小さい方と線分2の大きい方
            var primMin1 = (isPlus1) ? prim1From : prim1To;
            var primMax2 = (isPlus2) ? prim2To : prim2From;
            // Disjoint ranges are refused. Equal ends count as touching, so 0..5 and 5..9 still
            // join.
            if (primMax2 < primMin1)
            {
                return null;
            }

            // 線分1の大きい方と線分2の小さい方
            var primMax1 = (isPlus1) ? prim1To : prim1From;
            var primMin2 = (isPlus2) ? prim2From : prim2To;
            if (primMax1 < primMin2)
            {
                return null;
            }

            // 始終がプラスの場合は小さい方
            // 始終がマイナスの場合は大きい方
            var newPrimMin = (primMin1 < primMin2) ? primMin1 : primMin2;

            // 始終がプラスの場合は大きい方
            var newPrimMax = (primMax1 > primMax2) ? primMax1 : primMax2;

            // 副次値の源泉
            var newPointSecond = funcGetPointSecond(_fromPoint);

            // 新しい始終
            var newFrom = funcCreatePoint((isPlus1) ? newPrimMin : newPrimMax, newPointSecond);
            // Example: this 0..5 and dst 8..3 give ranges 0..5 and 3..8, so the union 0..8 is
            // written as 0 to 8 because this runs upward; had this run 5..0, it would become 8..0.
            // The cross coordinate comes from this segment's start, so any offset of dst within
            // tolerance is dropped.
            var newTo = funcCreatePoint((isPlus1) ? newPrimMax : newPrimMin, newPointSecond);

            // 新たにPointを設定する
            if (!SetPoints(tran, db, newFrom, newTo))
            {
                return null;
            }

            // マージ先を削除する
            dst.Delete();

            // 番線情報を設定
            if (dst._isWireNoPrimary && this._wireNoSymbolHandle == dst._wireNoSymbolHandle)
            {
                // This takes primacy only when dst was primary for the same symbol handle;
                // otherwise its own flag is kept.
                this._isWireNoPrimary = true;
            }

            // 編集された線分リストを返す
            IList<Segment> segments = new List<Segment>();
            // dst stays in the list although deleted. The static helpers keep only entries whose
            // save succeeded and whose IsDeleted is false.
            segments.Add(this);
            segments.Add(dst);
            return segments;
        }
        #endregion

        #region - Bridge -

        /// <summary>
        /// 引数の線分を結合する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="pos1">始点</param>
        /// <param name="pos2">終点</param>
        /// <param name="dst">結合する線分</param>
        /// <returns>編集された線分リスト</returns>
        public IList<Segment> Bridge(Transaction tran, Database db, Point3d pos1, Point3d pos2, Segment dst)
        {
            // Works like Join but also merges two collinear segments separated by a gap, provided
            // the span pos1..pos2 covers that gap within tolerance. pos1, pos2 and dst must share
            // this segment's line and orientation.
            System.Func<Point3d, double> funcGetPointPrim = null;
            System.Func<Point3d, double> funcGetPointSecond = null;
            System.Func<double, double, Point3d> funcCreatePoint = null;

            // 引数が垂直状態か
            var posPrim = pos2 - pos1; // プライマリ アップデートの方向
            if (this.IsHorizontal() && dst.IsHorizontal() && IsHorizontal(posPrim))
            {
                funcGetPointPrim = funcGetPointX;
                funcGetPointSecond = funcGetPointY;
                funcCreatePoint = funcCreatePointXY;
            }
            // 自身と対象の線分が何れも垂直であれば
            else if (this.IsVertical() && dst.IsVertical() && IsVertical(posPrim))
            {
                funcGetPointPrim = funcGetPointY;
                funcGetPointSecond = funcGetPointX;
                funcCreatePoint = funcCreatePointYX;
            }
            else return null;

            // 同じ平行胆にあるか
            if (!IsNeighbor(funcGetPointSecond(_fromPoint), funcGetPointSecond(pos1)) ||
                !IsNeighbor(funcGetPointSecond(_fromPoint), funcGetPointSecond(dst.GetFromPoint())))
            {
                return null;
            }

            // 始終の主値を抽出
            var posPrimFrom = funcGetPointPrim(pos1);
            var posPrimTo = funcGetPointPrim(pos2);
            var posPrimMin = (posPrimFrom < posPrimTo) ? posPrimFrom : posPrimTo;
            var posPrimMax = (posPrimFrom < posPrimTo) ? posPrimTo : posPrimFrom;

            // 対象線分
            var prim1From = funcGetPointPrim(_fromPoint);
            var prim1To = funcGetPointPrim(_toPoint);
            var prim2From = funcGetPointPrim(dst.GetFromPoint());
            var prim2To = funcGetPointPrim(dst.GetToPoint());
            var isPlus1 = prim1From < prim1To;  // 線分1の始点から終点の値が増加傾向にあるか
            var isPlus2 = prim2From < prim2To;  // 線分2の始点から終点の値が増加傾向にあるか

            // 始終がプラスの場合は小さい方
            var primMin1 = (isPlus1) ? prim1From : prim1To;
            // 始終がプラスの場合は大きい方
            var primMax1 = (isPlus1) ? prim1To : prim1From;
            // 始終がプラスの場合は小さい方
            var primMin2 = (isPlus2) ? prim2From : prim2To;
            // 始終がプラスの場合は大きい方
            var primMax2 = (isPlus2) ? prim2To : prim2From;

            // 線分1が線分2の手前にある場合、その隙間が指定範囲に収まっているか
            if (primMax1 < primMin2)
            {
                // Example: this 0..5 and dst 8..12 with pos 4..9 pass, since 4 is within 5 plus
                // tolerance and 9 reaches 8 minus tolerance. pos 6..9 fails because it starts past
                // 5. Overlapping or touching ranges skip both gap checks.
                if (primMax1 + Tolerance.Global.EqualPoint < posPrimMin || posPrimMax < primMin2 - Tolerance.Global.EqualPoint)
                {
                    return null;
                }
            }
            // 線分2が線分1の手前にある場合、その隙間が指定範囲に収まっているか
            else if (primMax2 < primMin1)
            {
                if (primMax2 + Tolerance.Global.EqualPoint < posPrimMin || posPrimMax < primMin1 - Tolerance.Global.EqualPoint)
                {
                    return null;
                }
            }

            // 始終がプラスの場合は小さい方
            // 始終がマイナスの場合は大きい方
            var newPrimMin = (primMin1 < primMin2) ? primMin1 : primMin2;

            // 始終がプラスの場合は大きい方
            var newPrimMax = (primMax1 > primMax2) ? primMax1 : primMax2;

            // 副次値の源泉
            var newPointSecond = funcGetPointSecond(_fromPoint);

            // 新しい始終
            var newFrom = funcCreatePoint((isPlus1) ? newPrimMin : newPrimMax, newPointSecond);
            var newTo = funcCreatePoint((isPlus1) ? newPrimMax : newPrimMin, newPointSecond);

            // 新たにPointを設定する
            if (!SetPoints(tran, db, newFrom, newTo))
            {
                return null;
            }

            // マージ先を削除する
            dst.Delete();

            // 番線情報を設定
            if (dst._isWireNoPrimary && dst._wireNoSymbolHandle == _wireNoSymbolHandle)
            {
                _isWireNoPrimary = true;
            }

            // Returns this and the deleted dst, as Join does.
            IList<Segment> segments = new List<Segment>();
            segments.Add(this);
            segments.Add(dst);
            return segments;
        }

        #endregion

        /// <summary>
        /// 新しく始終を指定して変更する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="newFromPoint">新しい始点座標</param>
        /// <param name="newToPoint">新しい終点座標</param>
        /// <returns>新しく始終を指定して変更できたか</returns>
        public bool SetPoints(Transaction tran, Database db, Point3d? newFromPoint, Point3d? newToPoint = null)
        {
            // Updates the entity and the cached endpoints together; a null argument leaves that
            // end unchanged. A null or erased ObjectId, or an entity other than a Line, Arc or
            // Polyline, returns false without touching the fields.
            ObjectId objID = this.GetObjectID(db);
            if (objID.IsNull || objID.IsErased)
            {
                return false;
            }

            using (Entity entity = tran.GetObject(objID, OpenMode.ForRead) as Entity)
            {
                if (entity is Line)
                {
                    Line line = entity as Line;
                    line.UpgradeOpen();
                    if (newFromPoint != null)
                    {
                        line.StartPoint = newFromPoint.Value;
                        // Read back from the line, so the cache holds what the entity stored.
                        _fromPoint = line.StartPoint;
                    }

                    if (newToPoint != null)
                    {
                        line.EndPoint = newToPoint.Value;
                        _toPoint = line.EndPoint;
                    }
                }
                else if (entity is Arc)
                {
                    // For an arc, the fields take the requested points directly. The arc itself is
                    // only moved so its centre sits halfway between the new ends, and its radius
                    // and angles are not set.
                    if (newFromPoint != null)
                    {
                        _fromPoint = newFromPoint.Value;
                    }
                    if (newToPoint != null)
                    {
                        _toPoint = newToPoint.Value;
                    }

                    Arc arc = entity as Arc;
                    arc.UpgradeOpen();
                    // 円弧のセンター設定は中間になるようにしています。
                    Point3d center = _fromPoint + (_toPoint - _fromPoint) * 0.5;
                    // Example: ends at (0,0,0) and (4,0,0) give a centre at (2,0,0).
                    arc.Center = center;

                    // 半径は変更しない前提
                }
                else if (entity is Polyline)
                {
                    Polyline polyline = entity as Polyline;
                    polyline.UpgradeOpen();
                    if (newFromPoint != null)
                    {
                        _fromPoint = newFromPoint.Value;
                    }
                    if (newToPoint != null)
                    {
                        _toPoint = newToPoint.Value;
                    }

                    // Both polyline ends are rewritten from the fields, so an end that was not
                    // changed is written back as it was.
                    polyline.StartPoint = _fromPoint;
                    polyline.EndPoint = _toPoint;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// セグメント座標を変換する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="matrix">座標変換行列</param>
        /// <returns>座標変換ができたら true</returns>
        public bool TransFormBy(Transaction tran, Database db, Matrix3d matrix)
        {
            // Applies the same matrix to the entity and the cached points. For an unsupported
            // entity, or a null or erased id, nothing changes and false is returned.
            ObjectId objID = this.GetObjectID(db);
            if (objID.IsNull || objID.IsErased)
            {
                return false;
            }

            using (Entity entity = tran.GetObject(objID, OpenMode.ForRead) as Entity)
            {
                if (entity is Line || entity is Arc || entity is Polyline)
                {
                    entity.UpgradeOpen();
                    entity.TransformBy(matrix);
                }
                else
                {
                    return false;
                }
            }
            _fromPoint = _fromPoint.TransformBy(matrix);
            _toPoint = _toPoint.TransformBy(matrix);
            return true;
        }
        #endregion

        #region - Interface WireElement Member -

        /// <summary>
        /// A segment acts as its own symbol and as its own single link; it has no signal code and
        /// no circuit symbol at either end.
        /// </summary>
        public Symbol GetSymbol(Transaction tran, Database db)
        {
            return this;
        }

        public String GetSignalCode()
        {
            return null;
        }

        #endregion

        #region - Interface WireElementLink Member -

        public long PageNodeId
        {
            get { return _pageNodeId; }
        }

        public int GetLinkCount()
        {
            return 1; // Segment は常に１つのリンクを持つ
        }

        public WireElementLink GetLink(int index)
        {
            // Only index 0 exists; any other index gives null.
            if (index != 0) return null;

            return this;
        }

        public IEnumerable<WireElementLink> GetLinks()
        {
            return new List<WireElementLink>() { this };
        }

        public void SetWireNo(String wireNo)
        {
		   _wireNo = wireNo;
        }

        /// <summary>
        /// Updates the handle and the cached wire number, then recolours the entity: the symbol's
        /// wire colour when linked, by-layer when unlinked. The XData is not written until AppSave.
        /// </summary>
        public void SetWireNoSymbol(Transaction tr, Database db, WireNoSymbol wireNoSymbol)
        {
            if (wireNoSymbol == null)
            {
                _wireNoSymbolHandle = null;
                this.SetWireNo(null);
            }
            else
            {
                _wireNoSymbolHandle = wireNoSymbol.Handle;
                this.SetWireNo(wireNoSymbol.GetWireNo(db));
            }

            Entity entity = tr.GetObject(this.GetObjectID(db), OpenMode.ForWrite) as Entity;
            if (entity != null)
            {
                if (wireNoSymbol == null)
                {
                    entity.Color = DwgInfoUtils.ColorByLayer;
                }
                else
                {
                    entity.Color = wireNoSymbol.CadWireColor;
                }
            }
        }

        public String GetWireNo()
        {
            return _wireNo;
        }

        public WireNoSymbol GetWireNoSymbol(Transaction tr, Database db)
        {
            // Returns null when there is no handle or the symbol's object is erased. Otherwise
            // each call builds and loads a new symbol object, and the AppLoad result is not
            // checked.
            if (String.IsNullOrEmpty(_wireNoSymbolHandle))
            {
                return null;
            }

            WireNoSymbol wireNoSymbol = new WireNoSymbol(_wireNoSymbolHandle);
            if (wireNoSymbol.GetObjectID(db).IsErased)
            {
                return null;
            }

            wireNoSymbol.AppLoad(tr, db);
            return wireNoSymbol;
        }

        public string GetWireNoSymbolHandle()
        {
            return _wireNoSymbolHandle;
        }

        public Extents3d GetWireBounds()
        {
            // The extents are seeded with the start point and grown by the end, so the box is the
            // same whichever way the segment runs.
            Extents3d ext = new Extents3d(_fromPoint, _fromPoint);
            ext.AddPoint(_toPoint);
            return ext;
        }

        public bool IsWireNoPrimary
        {
            set { _isWireNoPrimary = value; }
            get { return _isWireNoPrimary; }
        }

        public bool IsDivided()
        {
            return false;
        }

        public int GetLinkIndex()
        {
            return 0;
        }

        public Point3d GetFromPoint()
        {
            return _fromPoint;
        }

        public CircuitSymbol GetFromCircuitSymbol(Database db)
        {
            return null;
        }

        public Point3d GetToPoint()
        {
            return _toPoint;
        }

        public CircuitSymbol GetToCircuitSymbol(Database db)
        {
            return null;
        }

        /// <summary>
        /// 文字表現を取得する
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return this.GetType().Name + string.Format("[Handle={0},FromPoint={1},ToPoint={2}]",
                Handle, GetFromPoint(), GetToPoint());
        }

        #endregion

        /// <summary>
        /// 自身の外形を矩形で取得する
        /// </summary>
        /// <returns></returns>
        public Extents3d GetBound()
        {
            // Gives the same box as GetWireBounds, built through Set instead of the constructor.
            Extents3d bound = new Extents3d();

            bound.Set(_fromPoint, _fromPoint);
            bound.AddPoint(_toPoint);

            return bound;
        }

        /// <summary>
        /// 同一直線上にあるか
        /// </summary>
        /// <param name="dst">比較図形</param>
        /// <returns>同一直線上ならtrue</returns>
        public bool IsSameLine(Segment dst)
        {
            // Both segments must share an orientation. Only the cross coordinate of the two start
            // points is then compared, so segments far apart along the same line still match.
            if (this.IsHorizontal() && dst.IsHorizontal())
            {
                return IsNeighbor(_fromPoint.Y, dst.GetFromPoint().Y);
            }
            else if (this.IsVertical() && dst.IsVertical())
            {
                return IsNeighbor(_fromPoint.X, dst.GetFromPoint().X);
            }
            return false;
        }

        public bool IsSameLine(Point3d pt)
        {
            if(this.IsHorizontal())
            {
                // The point only has to lie on the infinite line through the segment, not between
                // its ends. An oblique or zero-length segment never matches.
                return IsNeighbor(_fromPoint.Y, pt.Y) && IsNeighbor(_toPoint.Y, pt.Y);
            }
            else if(this.IsVertical())
            {
                return IsNeighbor(_fromPoint.X, pt.X) && IsNeighbor(_toPoint.X, pt.X);
            }
            return false;
        }

        /// <summary>
        /// クリック位置がセグメントにあるか
        /// </summary>
        /// <param name="pt">座標</param>
        /// <returns>あるか</returns>
        public bool IsOn(Point3d pt)
        {
            LineSegment3d lineSegment = GetAsLineSegment3d();
            return lineSegment.IsOn(pt);
        }

        /// <summary>
        /// セグメントの中途経路を取得する
        /// </summary>
        /// <returns>中途経路</returns>
        public Point3d GetMidPoint()
        {
            LineSegment3d lineSegment = GetAsLineSegment3d();
            return lineSegment.MidPoint;
        }

        /// <summary>
        /// 対象線分との角度を取得する
        /// </summary>
        /// <returns>角度</returns>
        public double GetAngle()
        {
            // Angle of the start-to-end direction measured from the X axis, with Z as the
            // reference axis.
            Vector3d baseDit = Vector3d.XAxis;
            Vector3d lineDir = (_toPoint - _fromPoint);
            return baseDit.GetAngleTo(lineDir.GetNormal(), Vector3d.ZAxis);
        }

        /// <summary>
        /// 線分の最近傍点を取得する
        /// </summary>
        /// <param name="pt">始点又は終点から最近傍点を決定されたい点</param>
        /// <param name="extendLine"></param>
        /// <returns></returns>
        public Point3d GetClosestPointTo(Point3d pt, bool extendLine=false)
        {
            // Builds a temporary Line from the cached ends and disposes of it after the query;
            // extendLine is passed through to its GetClosestPointTo.
            using (Line segLine = new Line())
            {
                segLine.StartPoint = _fromPoint;
                segLine.EndPoint = _toPoint;
                return segLine.GetClosestPointTo(pt, extendLine);
            }
        }

        /// <summary>
        /// 同じ傾きに位置するか
        /// </summary>
        /// <param name="segment">対象セグメント</param>
        /// <returns>同じ傾きならtrue</returns>
        public bool IsParalle(Segment segment)
        {
            LineSegment3d src = GetAsLineSegment3d();
            LineSegment3d dst = segment.GetAsLineSegment3d();
            return src.IsParallelTo(dst);
        }

        /// <summary>
        /// 垂直な方向に位置するか
        /// </summary>
        /// <param name="segment">対象セグメント</param>
        /// <returns>垂直な方向に位置するならtrue</returns>
        public bool IsPerpendicular(Segment segment)
        {
            LineSegment3d src = GetAsLineSegment3d();
            LineSegment3d dst = segment.GetAsLineSegment3d();
            return src.IsPerpendicularTo(dst);
        }

        /// <summary>
        /// セグメントの長さを取得する
        /// </summary>
        /// <returns>セグメントの長さ</returns>
        public double GetLength()
        {
            // Straight distance between the cached ends, also for Arc and Polyline entities.
            return this.GetFromPoint().DistanceTo(this.GetToPoint());
        }

        #endregion

        #region - Static Method -

        /// <summary>
        /// Cuts a horizontal and a vertical segment at their first intersection, gives all
        /// resulting pieces one wire-number symbol and saves them. A segment whose Split fails, for
        /// example because the crossing is at its own endpoint, stays whole in the set. Returns
        /// null for a null or oblique input, two segments of the same orientation, or no
        /// intersection.
        /// </summary>
        public static IEnumerable<Segment> SplitByIntersection(Transaction tran, Database db, Matrix3d cs, OrderInPage order,
            Segment seg1, Segment seg2)
        {
            if (seg1 == null || seg2 == null)
            {
                SystemManager.Instance.LOGGER.WarnFormat("セグメントの一方がnull : segment1={0}, segment2={1}", seg1, seg2);
                return null;
            }

            if (seg1.IsOblique() || seg2.IsOblique()) return null;
            if (seg1.IsHorizontal() == seg2.IsHorizontal()) return null;

            var lineSeg1 = seg1.GetAsLineSegment3d();
            var lineSeg2 = seg2.GetAsLineSegment3d();
            var intersectPoints = lineSeg1.IntersectWith(lineSeg2);

            if (intersectPoints == null || !intersectPoints.Any()) return null;

            var point = intersectPoints[0];
            // Both Split calls use the default baseFrom, so seg1 and seg2 keep their start-side
            // pieces. Example: a horizontal 0..10 at y=0 and a vertical -3..3 at x=4 give four
            // pieces. A vertical 0..3 ends on the crossing, fails to split and leaves three.
            IList<Segment> splitSeg1 = seg1.Split(tran, db, cs, point);
            IList<Segment> splitSeg2 = seg2.Split(tran, db, cs, point);

            List<Segment> failedTargetSegments = new List<Segment>();
            if (splitSeg1 != null && splitSeg1.Any()) failedTargetSegments.AddRange(splitSeg1);
            else failedTargetSegments.Add(seg1);
            if (splitSeg2 != null && splitSeg2.Any()) failedTargetSegments.AddRange(splitSeg2);
            else failedTargetSegments.Add(seg2);

            // Pieces already linked to a wire-number symbol sort first, and the page order decides
            // the rest, so the shared symbol comes from the earliest linked piece.
            failedTargetSegments.Sort((src, dst) =>
            {
                // 番線記号しかない場合振る舞いに多大なる影響を与えてしまう
                var srcHasWireNoSymbol = src.GetWireNoSymbol(tran, db) != null;
                var dstHasWireNoSymbol = dst.GetWireNoSymbol(tran, db) != null;
                if (srcHasWireNoSymbol != dstHasWireNoSymbol) return (srcHasWireNoSymbol) ? -1 : 1;

                return order.CompareOrder(src, dst);
            });

            // If the first piece has no symbol, no piece is relinked; otherwise every piece is
            // linked to that symbol.
            var firstSegment = failedTargetSegments.First();
            var wireNoSymbol = firstSegment.GetWireNoSymbol(tran, db);
            List<Segment> returnSegments = new List<Segment>();
            foreach (var segment in failedTargetSegments)
            {
                if (wireNoSymbol != null)
                    segment.SetWireNoSymbol(tran, db, wireNoSymbol);
                // Only pieces that save and are not deleted are returned. AppSave deletes pieces
                // whose ends are within tolerance on both axes.
                if (segment.AppSave(tran, db) && !segment.IsDeleted)
                    returnSegments.Add(segment);
            }

            return returnSegments;
        }

        /// <summary>
        /// Merges two parallel segments that lie on the same line, judged by the cross coordinate
        /// of their midpoints. It saves the result and returns the surviving segment, or null.
        /// </summary>
        public static Segment Bridge(Transaction tran, Database db, OrderInPage order, 
            Segment seg1, Segment seg2)
        {
            if (seg1 == null || seg2 == null)
            {
                SystemManager.Instance.LOGGER.WarnFormat("セグメントの一方がnull : segment1={0}, segment2={1}", seg1, seg2);
                return null;
            }

            if (seg1.IsOblique() || seg2.IsOblique()) return null;
            if (seg1.IsHorizontal() != seg2.IsHorizontal()) return null;

            var p1 = (seg1.IsHorizontal()) ? seg1.GetMidPoint().Y : seg1.GetMidPoint().X;
            var p2 = (seg2.IsHorizontal()) ? seg2.GetMidPoint().Y : seg2.GetMidPoint().X;
            // 位置が異なることが分かるなら
            if (Tolerance.Global.EqualPoint < Math.Abs(p2 - p1))
            {
                return null;
            }

            var seg1hasWireNo = seg1.GetWireNoSymbol(tran, db) != null;
            var seg2hasWireNo = seg2.GetWireNoSymbol(tran, db) != null;
            // The front segment survives: the only one with a wire-number symbol if exactly one
            // has it; otherwise seg1, unless the page order puts seg2 first.
            var isSeg1Front = (seg1hasWireNo != seg2hasWireNo) ? seg1hasWireNo :
                (order.CompareOrder(seg1, seg2) <= 0);
            var segFront = (isSeg1Front) ? seg1 : seg2;
            var segMajor = (isSeg1Front) ? seg2 : seg1;

            // Each midpoint lies inside its own segment, so the span between the two midpoints
            // always covers any gap, and collinear segments merge whatever their distance.
            // Coinciding midpoints fail the direction test in the instance Bridge and give null.
            IList<Segment> failedTargetSegments = segFront.Bridge(tran, db, segFront.GetMidPoint(), segMajor.GetMidPoint(), segMajor);

            if (failedTargetSegments == null || !failedTargetSegments.Any())
            {
                return null;
            }

            Segment returnSegment = null;
            // The deleted major segment is skipped, so the result is the front segment when its
            // save succeeds.
            foreach (var segment in failedTargetSegments)
            {
                if (segment.AppSave(tran, db) && !segment.IsDeleted)
                    returnSegment = segment;
            }

            return returnSegment;
        }

        /// <summary>
        /// First merges collinear segments within each orientation, then splits every merged
        /// horizontal against every merged vertical it crosses. Oblique and zero-length segments
        /// are passed through unchanged and appended last.
        /// </summary>
        public static IEnumerable<Segment> BridgeAll(Transaction tran, Database db, Matrix3d cs, OrderInPage order, IEnumerable<Segment> segments)
        {
            var horizontals = new List<Segment>();
            var verticals = new List<Segment>();
            var others = new List<Segment>();
            foreach (var segment in segments)
            {
                if (segment.IsHorizontal()) horizontals.Add(segment);
                else if (segment.IsVertical()) verticals.Add(segment);
                else others.Add(segment);
            }

            // Sorting by the cross coordinate makes segments on the same line adjacent, which the
            // pairwise walk in mixFunc relies on.
            horizontals.Sort((src, dst) => { return order.CompareOrderY(src.GetMidPoint().Y, dst.GetMidPoint().Y); });
            verticals.Sort((src, dst) => { return order.CompareOrderX(src.GetMidPoint().X, dst.GetMidPoint().X); });

            // Walks the sorted list with a running seg1. Each successful Bridge replaces seg1 with
            // the merged result, which is then tried against the next element; a failed Bridge
            // emits seg1 and continues from seg2. Example: three segments at y=0 followed by one
            // at y=5 give two results when both merges at y=0 succeed.
            var mixFunc = new System.Func<IEnumerable<Segment>, IEnumerable<Segment>>((inSegments) =>
            {
                int count = inSegments.Count();
                if(count <= 0) return inSegments;

                List<Segment> returnSegments = new List<Segment>();

                int index = 0;
                var seg1 = inSegments.ElementAt(index++);
                while (true)
                {
                    if (count <= index)
                    {
                        returnSegments.Add(seg1);
                        break;
                    }

                    var seg2 = inSegments.ElementAt(index++);
                    var mix = Bridge(tran, db, order, seg1, seg2);
                    if (mix != null)
                    {
                        seg1 = mix;
                    }
                    else
                    {
                        returnSegments.Add(seg1);
                        seg1 = seg2;
                    }
                }
                return returnSegments;
            });

            var nTightHorizontals = mixFunc(horizontals);
            var nTightVicials = mixFunc(verticals);

            var retSegments = new List<Segment>();
            // Splitting is tried only when both orientations are present. Segments that cross
            // nothing of the other orientation go straight to the result.
            if (nTightHorizontals.Any() && nTightVicials.Any())
            {
                // True when IntersectWith reports at least one point against any of the target
                // lines.
                var conflictsFunc = new System.Func<Segment, IEnumerable<LineSegment3d>, bool>((seg, targets) =>
                {
                    var line = seg.GetAsLineSegment3d();
                    foreach (var target in targets)
                    {
                        var intersections = line.IntersectWith(target);
                        if (intersections != null && 0 < intersections.Count()) return true;
                    }
                    return false;
                });

                var trueLineH = nTightHorizontals.Select((seg) => { return seg.GetAsLineSegment3d(); });
                var trueLineV = nTightVicials.Select((seg) => { return seg.GetAsLineSegment3d(); });

                var firstHorizontals = new List<Segment>();
                var firstVerticals = new List<Segment>();
                foreach (var horizonta in nTightHorizontals)
                {
                    if (conflictsFunc(horizonta, trueLineV))
                        firstHorizontals.Add(horizonta);
                    else retSegments.Add(horizonta);
                }
                foreach (var vertical in nTightVicials)
                {
                    if (conflictsFunc(vertical, trueLineH))
                        firstVerticals.Add(vertical);
                    else retSegments.Add(vertical);
                }

                var hList = new List<Segment>(firstHorizontals);
                var vList = new List<Segment>(firstVerticals);
                // The loops re-read Count, so pieces appended during splitting are themselves
                // tested against the other list. The originals are shortened in place and keep
                // their positions.
                for (int i = 0; i < hList.Count; i++)
                {
                    for (int j = 0; j < vList.Count; j++)
                    {
                        var hSeg = hList[i];
                        var vSeg = vList[j];
                        var splitSegments = SplitByIntersection(tran, db, cs, order, hSeg, vSeg);
                        if (splitSegments == null) continue;
                        foreach (var piece in splitSegments)
                        {
                            // The shortened hSeg and vSeg come back in the split result as
                            // themselves; only new pieces are appended.
                            if (ReferenceEquals(piece, hSeg) || ReferenceEquals(piece, vSeg)) continue;
                            if (piece.IsHorizontal()) hList.Add(piece);
                            else vList.Add(piece);
                        }
                    }
                }
                retSegments.AddRange(hList);
                retSegments.AddRange(vList);
            }
            else
            {
                retSegments.AddRange(nTightHorizontals);
                retSegments.AddRange(nTightVicials);
            }

            retSegments.AddRange(others);

            return retSegments;
        }

        #endregion
    }
}
