using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Symbol;
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Common.Utility;
using System.Windows.Forms;
using Valrolio.Quavirel.EditorInput;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// Binds a Segment to one of its two ends (ConnectIndex 0 is the from point, 1 is the to point)
    /// so that MoveConnection can move just that end by a matrix and carry the segment's wire
    /// number and its clone wire numbers along with it.
    /// </summary>
    public class ConnectSegment : ConnectSymbol
    {
        /// <summary>
        /// Segment
        /// </summary>
        public Segment Segment
        {
            get { return (Segment)Symbol; }
            // Besides storing the symbol, the setter caches direction as from point minus to point
            // at that moment; MoveConnection does not refresh it. For example, from (10,0) to
            // (0,0) caches (10,0,0).
            set { Symbol = value; direction = value.GetFromPoint() - value.GetToPoint(); }
        }

        /// <summary>
        /// ベクトル方向
        /// </summary>
        protected Vector3d direction = Vector3d.XAxis;

        /// <summary>
        /// ベクトル方向 取得
        /// </summary>
        /// <returns></returns>
        public Vector3d GetDirection()
        {
            // Returns the vector cached by the Segment setter, or the X axis if no segment was
            // ever assigned.
            return direction;
        }

        /// <summary>
        /// 線番の移動許可
        /// </summary>
        public bool IsMoveWireNo = true;

        /// <summary>
        /// すべてのクローン線番シンボルコレクション
        /// </summary>
        public IEnumerable<WireNoCloneSymbol> AllWireNoCloneSymbols;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConnectSegment()
        {
            // Records Segment as the symbol type this connection wraps.
            Type = typeof(Segment);
        }

        /// <summary>
        /// シンボルの移動に伴う結線移動
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="mat"></param>
        public override void MoveConnection(Transaction tr, Database db, Matrix3d mat)
        {
            Vector3d vectChange = new Vector3d(0, 0, 0);
            Point3d pointWireNo = Point3d.Origin;
            WireNoSymbol wireNoSym = null;
            // Snapshot of the segment's geometry before any end is moved; the wire number lambda
            // maps positions from this line onto the moved one, so it has to be built before
            // SetPoints runs.
            Line orgLine = new Line(Segment.GetFromPoint(), Segment.GetToPoint());

            // 線番の位置に関する処理
            // 処理対象が線番付きの線
            if (Segment.IsWireNoPrimary)
            {
                // A wire number symbol is fetched only when this segment is the primary holder of
                // its wire number; otherwise wireNoSym stays null and only clone wire numbers are
                // considered.
                wireNoSym = Segment.GetWireNoSymbol(tr, db);
                if (wireNoSym != null)
                {
                    pointWireNo = wireNoSym.GetPosition();
                }
            }

            // セグメントの移動に伴う線番（or線番たち）の移動ベクトル取得
            Func<Point3d, Vector3d, Vector3d> getWireNoMoveVector = (Point3d pt, Vector3d defVec) =>
            {
                // A zero-length original line has no usable ratio (the division below would be by
                // zero), so the label simply follows the moved end by the caller's default vector.
                if (MathUtility.IsEqualReal(orgLine.Length, 0.0, 0.0001))
                {
                    // 無効な線であるときは結線の移動ベクトルを設定する
                    return defVec;
                }

                // Projects the label onto the original line without extension and keeps the
                // perpendicular offset, so the label keeps its distance from the wire after the
                // move.
                Point3d ptClosest = orgLine.GetClosestPointTo(pt, false);
                Vector3d vectClosestToPt = pt - ptClosest;

                // Turns the projected parameter into a fraction of the old length and then scales
                // it to the new length. For example, a label at (4,2) over a line from (0,0) to
                // (10,0) sits 4 of 10 along with offset (0,2); if the line becomes (0,0) to (20,0)
                // it lands at 8 along, at (8,2), so the returned vector is (4,0,0).
                double paraPos = orgLine.GetParameterAtPoint(ptClosest);
                paraPos /= orgLine.Length;
                // The new line is read from the segment's current points, which are correct only
                // because the lambda is invoked after SetPoints below; the using block disposes
                // the temporary line.
                using (Line newLine = new Line(Segment.GetFromPoint(), Segment.GetToPoint()))
                {
                    paraPos *= newLine.Length;
                    Point3d ptNext = newLine.GetPointAtParameter(paraPos);
                    Point3d posPtNext = ptNext + vectClosestToPt;

                    return posPtNext - pt;
                }
            };

            Point3d movedPoint = Point3d.Origin;
            // ConnectIndex picks the end to move: 0 moves the from point, 1 moves the to point,
            // and any other value throws before any wire number is touched.
            if (ConnectIndex == 0)
            {
                Point3d fromPt = Segment.GetFromPoint();
                // 接続点が始点位置の場合、セグメントの始点を修正
                movedPoint = Segment.GetFromPoint().TransformBy(mat);
                // Only the from point is passed, so the to point stays where it is.
                Segment.SetPoints(tr, db, movedPoint);
                // The change is measured against the point actually stored after SetPoints rather
                // than movedPoint, so the wire number follows whatever position the segment
                // accepted.
                vectChange = Segment.GetFromPoint() - fromPt;
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("From側の変更 ハンドル={0} [{1},{2}] -> [{3},{4}]",
                                                                 Segment.Handle, fromPt.X, fromPt.Y, movedPoint.X, movedPoint.Y);
            }
            else if (ConnectIndex == 1)
            {
                Point3d endPt = Segment.GetToPoint();
                // 接続点が終点位置の場合、セグメントの終点を修正
                movedPoint = Segment.GetToPoint().TransformBy(mat);
                // A null from point leaves the start in place and moves only the to point.
                Segment.SetPoints(tr, db, null, movedPoint);
                vectChange = Segment.GetToPoint() - endPt;
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("To側の変更 ハンドル={0} [{1},{2}] -> [{3},{4}]",
                                                                 Segment.Handle, endPt.X, endPt.Y, movedPoint.X, movedPoint.Y);
            }
            else
            {
                throw new ArgumentException("接続点インデックスが無効です。");
            }

            // 線番
            if (wireNoSym != null)
            {
                // The vector is always computed, but the label is moved and saved only when
                // IsMoveWireNo allows it.
                Vector3d vectWireNoMove = getWireNoMoveVector(pointWireNo, vectChange);
                if (IsMoveWireNo)
                {
                    wireNoSym.SetPosition(tr, db, pointWireNo + vectWireNoMove);
                    wireNoSym.AppSave(tr, db);
                }
            }

            // クローン線番
            if (IsMoveWireNo && (AllWireNoCloneSymbols != null) && AllWireNoCloneSymbols.Any())
            {
                // Picks only the clones whose target handle is this segment.
                var wireNoClones = AllWireNoCloneSymbols.Where(sym => sym.TargetSegmentHandle == Segment.Handle);
                if (wireNoClones.Any())
                {
                    foreach (var cloneWN in wireNoClones)
                    {
                        // Each clone gets its own vector from its own position, so clones at
                        // different places along the segment shift in proportion to where they
                        // sit.
                        Vector3d vectWireNoMove = getWireNoMoveVector(cloneWN.GetPosition(), vectChange);
                        cloneWN.SetPosition(tr, db, cloneWN.GetPosition() + vectWireNoMove);
                        cloneWN.AppSave(tr, db);
                    }
                }
            }

            if (orgLine != null)
            {
                orgLine.Dispose();
                orgLine = null;
            }

            // The segment is saved last, after its wire number and clones have been repositioned.
            Segment.AppSave(tr, db);
        }

        /// <summary>
        /// Returns the point of the connected end: ConnectIndex 0 gives the from point, any other
        /// value gives the to point.
        /// </summary>
        public Point3d GetConnectIndexPoint()
        {
            if (ConnectIndex == 0)
            {
                return Segment.GetFromPoint();
            }
            else
            {
                return Segment.GetToPoint();
            }
        }

        /// <summary>
        /// Returns the opposite end: ConnectIndex 1 gives the from point, any other value gives the
        /// to point.
        /// </summary>
        public Point3d GetConnectIndexPointRev()
        {
            if (ConnectIndex == 1)
            {
                return Segment.GetFromPoint();
            }
            else
            {
                return Segment.GetToPoint();
            }
        }
    }

    /// <summary>
    /// Connection record for a whole circuit symbol; a move shifts the entire symbol rather than
    /// one end.
    /// </summary>
    public class ConnectCircuitSymbol : ConnectSymbol
    {
        public CircuitSymbol CircuitSymbol
        {
            get { return (CircuitSymbol)Symbol; }
            set { Symbol = value; }
        }

        public ConnectCircuitSymbol()
        {
            Type = typeof(CircuitSymbol);
        }

        /// <summary>
        /// シンボルの移動に伴う結線移動
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="mat"></param>
        public override void MoveConnection(Transaction tr, Database db, Matrix3d mat)
        {
            // The transformed position minus the current one gives the displacement that Move
            // expects.
            Point3d pt = CircuitSymbol.GetPosition().TransformBy(mat);
            CircuitSymbol.Move(tr, db, pt - CircuitSymbol.GetPosition());
            CircuitSymbol.AppSave(tr, db);
        }
    }

    /// <summary>
    /// Holds up to two segments meeting at one point; when a third arrives, Add keeps the two whose
    /// far ends reach farthest from the given point.
    /// </summary>
    class ConnectSegmentPair
    {
        public ConnectSegment Segment1;
        public ConnectSegment Segment2;

        /// <summary>
        /// Union of both segments' bounds; Segment1 and Segment2 must both be set before this is
        /// called.
        /// </summary>
        public Extents3d GetBound()
        {
            Extents3d ext3d = Segment1.Segment.GetBound();
            ext3d.AddExtents(Segment2.Segment.GetBound());
            return ext3d;
        }

        /// <summary>
        /// Fills Segment1 first, then Segment2; only a third and later call reaches the ranking
        /// branch, where conPt is used.
        /// </summary>
        public void Add(Segment seg, bool isFrom, Point3d conPt)
        {
            if (Segment1 == null)
            {
                Segment1 = new ConnectSegment
                {
                    Segment = seg,
                    ConnectIndex = isFrom ? 0 : 1,
                    ConnectPoint = isFrom ? seg.GetFromPoint() : seg.GetToPoint()
                };
            }
            else
            {
                if (Segment2 == null)
                {
                    Segment2 = new ConnectSegment
                    {
                        Segment = seg,
                        ConnectIndex = isFrom ? 0 : 1,
                        ConnectPoint = isFrom ? seg.GetFromPoint() : seg.GetToPoint()
                    };
                }
                else
                {
                    // Each candidate is scored by the distance from conPt to whichever of its
                    // endpoints is farther. For example, with conPt (0,0), a segment from (1,0) to
                    // (5,0) scores 5.
                    List<KeyValuePair<double, ConnectSegment>> aryLenSeg = new List<KeyValuePair<double, ConnectSegment>>();
                    Action<ConnectSegment> addToLenSeg = (ConnectSegment segment) =>
                    {
                        double lengthFrom = conPt.DistanceTo(segment.Segment.GetFromPoint());
                        double lengthTo = conPt.DistanceTo(segment.Segment.GetToPoint());
                        if (lengthFrom > lengthTo)
                        {
                            aryLenSeg.Add(new KeyValuePair<double, ConnectSegment>(lengthFrom, segment));
                        }
                        else
                        {
                            aryLenSeg.Add(new KeyValuePair<double, ConnectSegment>(lengthTo, segment));
                        }
                    };

                    addToLenSeg(Segment1);
                    addToLenSeg(Segment2);
                    addToLenSeg(new ConnectSegment
                                {
                                    Segment = seg,
                                    ConnectIndex = isFrom ? 0 : 1,
                                    ConnectPoint = isFrom ? seg.GetFromPoint() : seg.GetToPoint()
                                });
                    // 長さの降順に並び変える
                    aryLenSeg.Sort((KeyValuePair<double, ConnectSegment> p1, KeyValuePair<double, ConnectSegment> p2) =>
                    {
                        // Sorts in descending order, so the two segments reaching farthest are
                        // kept and the third is dropped; scores 5, 3 and 8 keep the segments
                        // scored 8 and 5.
                        return p2.Key.CompareTo(p1.Key);
                    });
                    Segment1 = aryLenSeg[0].Value;
                    Segment2 = aryLenSeg[1].Value;
                }
            }
        }
    }

    /// <summary>
    /// Move実行クラス
    /// </summary>
    public abstract class MoveExecutor
    {
        /// <summary>
        /// セグメントトリム
        /// </summary>
        protected readonly SegmentTrimTool trimTool;

        /// <summary>
        /// トリムコマンド保持
        /// </summary>
        public SegmentTrimTool TrimTool { get { return trimTool; } }

        /// <summary>
        /// 移動したワイヤ要素群
        /// </summary>
        public IEnumerable<WireElement> ModifiedWireElements { get; protected set; }

        /// <summary>
        /// 接続点探索範囲
        /// </summary>
        protected readonly double areaLength = 5;

        /// <summary>
        /// 線検索されるエリア
        /// </summary>
        protected double ssgetArea = Tolerance.Global.EqualPoint;

        /// <summary>
        /// ShortMode専用移動ベクトル
        /// </summary>
        public Matrix3d PreviewMatrix;

        /// <summary>
        /// 移動シンボルの初期位置
        /// </summary>
        public Point3d PreviewStartPoint;

        /// <summary>
        /// シンボル
        /// </summary>
        public Symbol symbol;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="trimer"></param>
        protected MoveExecutor(SegmentTrimTool trimer)
        {
            // The trim tool is shared with derived executors and is used by MoveCircuitSymbol to
            // find crossing symbols and a snap correction.
            trimTool = trimer;
        }

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        public abstract bool Execute(Transaction tr, Database db, Editor ed);

        /// <summary>
        /// プレビュー
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="mat"></param>
        /// <returns></returns>
        public virtual SamplerStatus MovePreview(Point3d pt, ref Matrix3d mat)
        {
            // 線上を移動するようにする
            if (PreviewStartPoint == pt)
            {
                // Returning NoChange when the cursor has not left the start point avoids building
                // a new matrix and redrawing.
                return SamplerStatus.NoChange;
            }

            // The displacement from the start point to the cursor is both stored in PreviewMatrix
            // and handed back through mat; a start of (10,10) and a cursor at (15,10) give a shift
            // of (5,0,0).
            mat = PreviewMatrix = Matrix3d.Displacement(pt - PreviewStartPoint);
            return SamplerStatus.OK;
        }

        /// <summary>
        /// 移動する結線接続シンボルを変更する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="targets"></param>
        /// <param name="toMatrix"></param>
        public virtual void MoveConnectionSymbol(Transaction tr, Database db, List<ConnectSymbol> targets, Matrix3d toMatrix)
        {
            // Every target is moved by the same matrix.
            foreach (ConnectSymbol con in targets)
            {
                // Symbols already erased, for example by an earlier trim or bridge, are skipped so
                // no deleted object is modified.
                if (con.GetSymbol().IsDeleted)
                {
                    continue;
                }

                con.MoveConnection(tr, db, toMatrix);
            }
        }

        /// <summary>
        /// 回路シンボル移動
        /// </summary>
        /// <param name="toMatrix">移動ベクトル</param>
        protected void MoveCircuitSymbol(Transaction tran, Database db, long pageId, CircuitSymbol circuit, Matrix3d toMatrix)
        {
            // 移動
            Point3d movePoint = circuit.GetPosition().TransformBy(toMatrix);
            // First moves the circuit by the full transform, measured from its current position.
            circuit.Move(tran, db, movePoint - circuit.GetPosition());
            // The connect bound is read after the move, so the crossing search runs at the new
            // location.
            Extents3d connectBound = circuit.GetConnectBound();

            // Finds symbols crossing the moved connect bound, excluding the circuit itself, within
            // areaLength.
            var handles = trimTool.GetCrossPointSymbol(connectBound.MinPoint, connectBound.MaxPoint, circuit.Handle, areaLength);
            ObjectId[] cloneIds = handles.ToArray();
            // A non-null result is an extra correction vector applied on top of the first move;
            // null leaves the circuit where the matrix put it.
            Vector3d? changeVector = trimTool.SearchDestinationSegment(tran, db, pageId, circuit, cloneIds);
            if (changeVector != null)
            {
                // 移動
                circuit.Move(tran, db, changeVector.Value);
            }
            // A single save persists both the main move and any correction.
            circuit.AppSave(tran, db);
        }

        /// <summary>
        /// 連続する配線・線分セグメントを結合する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="cs"></param>
        /// <param name="direction"></param>
        /// <param name="segments"></param>
        /// <returns></returns>
        protected IEnumerable<Segment> BridgeSegments(Transaction tr, Database db, Matrix3d cs, OrderInPage direction, IEnumerable<Segment> segments)
        {
            // Logs the count before and after bridging; both counts enumerate their sequences.
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("セグメント結合 - START : count={0}", segments.Count());
            var segs = Segment.BridgeAll(tr, db, cs, direction, segments);
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("セグメント結合 - END : count={0}", segs.Count());
            return segs;
        }

        /// <summary>
        /// セグメントのループアクション
        /// </summary>
        /// <param name="arySegBefor"></param>
        /// <param name="act"></param>
        /// <returns></returns>
        protected IList<Segment> SegmentLoopAction(KeyValuePair<Segment, bool>[] arySegBefor, Func<KeyValuePair<Segment, bool>, KeyValuePair<Segment, bool>, IList<Segment>> act)
        {
            // Calls act once for each unordered pair (i < j) of live segments, so three segments
            // give three calls, and collects every non-deleted segment that act returns; fewer
            // than two entries give an empty list.
            List<Segment> result = new List<Segment>();

            int count = arySegBefor.Count();
            // The outer loop stops one short because the last element has no later partner.
            for (int i = 0; i < count - 1; i++)
            {
                // Deletion is checked again before each call, so segments erased by earlier act
                // calls are skipped for the rest of the loop.
                if (arySegBefor[i].Key.IsDeleted)
                {
                    // もう無効のオブジェクトなら処理を飛ばす
                    continue;
                }
                for (int j = i + 1; j < count; j++)
                {
                    if (arySegBefor[j].Key.IsDeleted)
                    {
                        // もう無効のオブジェクトなら処理を飛ばす
                        continue;
                    }
                    // act may return null when it has nothing to add.
                    var secs = act(arySegBefor[i], arySegBefor[j]);
                    if (secs != null)
                    {
                        foreach (var seg in secs)
                        {
                            if (seg.IsDeleted)
                            {
                                // もう無効のオブジェクトへの参照なら追加しない
                                continue;
                            }
                            result.Add(seg);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 線番の移動先を求める
        /// </summary>
        /// <param name="style"></param>
        /// <param name="segment"></param>
        /// <param name="pickPoint"></param>
        /// <returns></returns>
        public static Point3d GetWireNoMovePosition(StyleLineNumber style, Segment segment, Point3d pickPoint)
        {
            // By default the label goes at the point on the segment closest to the pick point;
            // style.Position 1 uses the midpoint and 2 uses the nearer endpoint.
            Point3d ptPos = segment.GetClosestPointTo(pickPoint, false);
            switch (style.Position)
            {
                case 1:
                    // 中央
                    ptPos = segment.GetMidPoint();
                    break;
                case 2:
                    // 引出端点
                    Point3d ptFrom = segment.GetFromPoint();
                    Point3d ptTo = segment.GetToPoint();
                    // The comparison is strict, so a pick point exactly midway chooses the to
                    // point.
                    ptPos = (pickPoint - ptFrom).Length < (pickPoint - ptTo).Length ? ptFrom : ptTo;
                    break;
                default:
                    break;
            }
            // The segment's angle decides whether the offset goes along Y (horizontal line) or
            // along X (any other line).
            bool isHorizontalLine = MathUtility.IsHorizontalAngle(segment.GetAngle());
            double variant = 1;
            // 線番表示スタイルの角度設定が縦表示、縦線番で挿入位置の設定が「下」か「中央」ならVariantを-1
            // 下にオフセットする　＝＞　左にオフセットする
            if (style.Rotate == 0 && !isHorizontalLine)
            {
                // variant becomes -1 only when Rotate is 0, the line is not horizontal and AngleV
                // is 270, which flips the X direction of the offset.
                variant = style.AngleV == 270 ? -1 : 1;
            }

            Vector3d offsetVector = new Vector3d(0, 0, 0);
            // Deployment 0 offsets up on a horizontal line and left (scaled by variant) on others,
            // 2 offsets down or right, and any other value adds nothing. For example, a horizontal
            // line with Offset 3, Deployment 0 and base (10,5) gives (10,8).
            switch (style.Deployment)
            {
                case 0:
                    offsetVector = isHorizontalLine ? new Vector3d(0, style.Offset, 0) : new Vector3d(-variant * style.Offset, 0, 0);
                    break;
                case 2:
                    offsetVector = isHorizontalLine ? new Vector3d(0, -style.Offset, 0) : new Vector3d(variant * style.Offset, 0, 0);
                    break;
                default:
                    break;
            }

            return ptPos + offsetVector;
        }

        /// <summary>
        /// 通り抜けによる自動セグメント移動/削除
        /// </summary>
        /// <param name="arySeg"></param>
        /// <param name="circuit"></param>
        /// <returns></returns>
        public IEnumerable<ConnectSegment> ScootMoveSegment(KeyValuePair<Segment, bool>[] arySeg, Vector3d vectSymbol, CircuitSymbol circuit, bool moveWireNo)
        {
            // Because this method uses yield, nothing runs, including the pairing pass, until the
            // result is enumerated, and each new enumeration repeats the work. It pairs collinear
            // segments and yields both members of each pair that meet the conditions below, with
            // ConnectPoint reset to a connection point of the circuit.
            List<ConnectSegmentPair> aryPair = new List<ConnectSegmentPair>();

            Func<KeyValuePair<Segment, bool>, KeyValuePair<Segment, bool>, IList<Segment>> lamb = (seg1, seg2) =>
            {
                // Only collinear segments are paired; the end flags in each pair's Value become
                // ConnectIndex 0 or 1.
                if (seg1.Key.IsSameLine(seg2.Key))
                {
                    // The outer loop of SegmentLoopAction keeps seg1 fixed across consecutive
                    // calls, so later collinear partners of the same seg1 go through Add, which
                    // ranks them by distance from the circuit's connect-bound minimum point.
                    var findPair = aryPair.Find((ConnectSegmentPair con) =>
                    {
                        return con.Segment1.Segment.Handle == seg1.Key.Handle;
                    });
                    if (findPair == null)
                    {
                        aryPair.Add(new ConnectSegmentPair()
                        {
                            Segment1 = new ConnectSegment
                            {
                                Segment = seg1.Key,
                                ConnectIndex = seg1.Value ? 0 : 1,
                                ConnectPoint = seg1.Value ? seg1.Key.GetFromPoint() : seg1.Key.GetToPoint(),
                                IsMoveWireNo = moveWireNo
                            },
                            Segment2 = new ConnectSegment
                            {
                                Segment = seg2.Key,
                                ConnectIndex = seg2.Value ? 0 : 1,
                                ConnectPoint = seg2.Value ? seg2.Key.GetFromPoint() : seg2.Key.GetToPoint(),
                                IsMoveWireNo = moveWireNo
                            }
                        });
                    }
                    else
                    {
                        findPair.Add(seg2.Key, seg2.Value, circuit.GetConnectBound().MinPoint);
                    }
                }
                // Always returns null, so SegmentLoopAction collects nothing; all results are
                // built up in aryPair.
                return null;
            };

            // 隣接するセグメントを探す
            SegmentLoopAction(arySeg, lamb);

            if (aryPair.Count() > 0)
            {
                Point3d ptCon1 = Point3d.Origin;
                Point3d ptCon2 = Point3d.Origin;
                // Returns whichever of pt and ptCon lies closer to the segment's far end, the end
                // opposite ConnectIndex. With a far end at (0,0) and points (3,0) and (5,0), (3,0)
                // wins.
                Func<ConnectSegment, Point3d, Point3d, Point3d> actSetConnect = (ConnectSegment conSym, Point3d pt, Point3d ptCon) =>
                {
                    Point3d ptPoint = (conSym.ConnectIndex == 0 ? conSym.Segment.GetToPoint() : conSym.Segment.GetFromPoint());
                    if (ptCon.DistanceTo(ptPoint) > pt.DistanceTo(ptPoint))
                    {
                        return pt;
                    }
                    return ptCon;
                };
                foreach (var pair in aryPair)
                {
                    // The line runs across the pair's combined bound from minimum to maximum
                    // corner; it gives the direction for the parallel test and the IsOn test for
                    // connection points.
                    LineSegment3d line = new LineSegment3d(pair.GetBound().MinPoint, pair.GetBound().MaxPoint);
                    // ①移動ベクトルが隣接するセグメントの歩と平行であり、
                    if (vectSymbol.IsParallelTo(line.Direction))
                    {
                        Extents3d symb = circuit.GetConnectBound();
                        Extents3d seg = pair.GetBound();
                        // A horizontal pair is skipped unless its X extent covers the circuit's
                        // connect bound; a vertical pair is tested the same way on Y.
                        if (pair.Segment1.Segment.IsHorizontal())
                        {
                            // ②隣接する二つのセグメントが水平であって、かつ水平方向がシンボルからはみ出ていない場合。
                            if ((symb.MinPoint.X < seg.MinPoint.X) || (symb.MaxPoint.X > seg.MaxPoint.X))
                            {
                                continue;
                            }
                        }
                        else if (pair.Segment1.Segment.IsVertical())
                        {
                            // ②隣接する二つのセグメントが垂直であって、かつ垂直方向がシンボルからはみ出ていない場合。
                            if ((symb.MinPoint.Y < seg.MinPoint.Y) || (symb.MaxPoint.Y > seg.MaxPoint.Y))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Pairs that are neither horizontal nor vertical are never yielded.
                            continue;
                        }
                        // ③シンボルの接続点が３点とも隣接する二つのセグメントの線上にある。
                        bool isPrevConPointInitialize = false;
                        // Every connection point lying on the line takes part; the first seeds
                        // both candidates and later ones keep, for each segment, the point nearest
                        // that segment's far end.
                        foreach (var cp in circuit.GetAllConnectionPoint())
                        {
                            if (line.IsOn(cp))
                            {
                                if (!isPrevConPointInitialize)
                                {
                                    ptCon2 = ptCon1 = cp;
                                    isPrevConPointInitialize = true;
                                }
                                else
                                {
                                    ptCon1 = actSetConnect(pair.Segment1, cp, ptCon1);
                                    ptCon2 = actSetConnect(pair.Segment2, cp, ptCon2);
                                }
                            }
                        }
                        // The pair is yielded only when at least one connection point lies on the
                        // line; the flag is reset for each pair, so earlier pairs' points are
                        // never reused.
                        if (isPrevConPointInitialize)
                        {
                            pair.Segment1.ConnectPoint = ptCon1;
                            pair.Segment2.ConnectPoint = ptCon2;
                            yield return pair.Segment1;
                            yield return pair.Segment2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every wire number symbol in the drawing as a candidate, drops the ones still
        /// referenced by a segment or watari symbol, and deletes the unreferenced ones together
        /// with the caller's list. Elements referencing a symbol in aryDelWireNo have that
        /// reference cleared, and watari signal codes are added to outSignalCodes.
        /// </summary>
        public static bool DeleteWireNoSymbol(Transaction tr, Database db, Editor ed, List<WireNoSymbol> aryDelWireNo, ISet<string> outSignalCodes)
        {
            IJEApp.SystemManager.Instance.LOGGER.Info("Start");

            // The current page's id is used to build the factory that resolves wire elements.
            var pageId = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage().Id.Id;

            // 線番が付いている配線要素を探す
            TypedValue[] ttypes = { new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WireNoSymbol).Name) };
            SelectionFilter selectionFilter = new SelectionFilter(ttypes);
            // Selects every entity whose extended data is registered under the WireNoSymbol name;
            // if nothing is found it returns true without deleting anything, including the
            // caller's list.
            PromptSelectionResult psr = ed.SelectAll(selectionFilter);
            if (psr.Status != PromptStatus.OK)
            {
                IJEApp.SystemManager.Instance.LOGGER.Info("End true");
                return true;
            }

            // 線番の一覧取得
            Dictionary<string, WireNoSymbol> dicDelWireNo = new Dictionary<string, WireNoSymbol>();

            PageObjectFactory objFactory = new PageObjectFactory(tr, db, pageId);
            var idwireno = psr.Value.GetObjectIds();
            foreach (var id in idwireno)
            {
                // Only symbols that load are kept; a repeated handle would make Dictionary.Add
                // throw.
                var wireNoSym = new WireNoSymbol(id);
                if (wireNoSym.AppLoad(tr, db))
                {
                    dicDelWireNo.Add(wireNoSym.Handle, wireNoSym);
                }
            }

            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("削除候補の線番数={0}", dicDelWireNo.Count);
            if (dicDelWireNo.Count > 0)
            {
                // An OR filter selects every watari symbol and segment in a single query.
                ttypes = new TypedValue[]{
                new TypedValue((int)DxfCode.Operator, "<OR"),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WatariSymbol).Name),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name),
                new TypedValue((int)DxfCode.Operator, "OR>")
                                 };
                selectionFilter = new SelectionFilter(ttypes);
                psr = ed.SelectAll(selectionFilter);
                if (psr.Status == PromptStatus.OK)
                {
                    // 線番が付いている配線要素の中になければ削除する。
                    var widthwireno = psr.Value.GetObjectIds();
                    foreach (var wid in widthwireno)
                    {
                        // The factory result is null for entities it does not map to a wire
                        // element, and those are skipped.
                        var wireElm = objFactory.GetWireElement(wid);
                        if (wireElm != null)
                        {
                            var wireHandle = wireElm.GetWireNoSymbolHandle();
                            if (wireHandle != null)
                            {
                                // If the referenced symbol is in the caller's list, the link is
                                // cleared; a segment loses its primary flag, otherwise a watari
                                // element's signal code is collected.
                                if (aryDelWireNo.Exists((WireNoSymbol wire) => { return wire.Handle == wireHandle; }))
                                {
                                    wireElm.SetWireNoSymbol(tr, db , null);
                                    // 図面から削除する線番が使用されていた場合
                                    // セグメント
                                    if (!ClearWireNoSegment(tr, db, wireElm))
                                    {
                                        string signalCode = ClearWireNoWatari(tr, db, wireElm);
                                        if (!String.IsNullOrEmpty(signalCode))
                                        {
                                            outSignalCodes.Add(signalCode);
                                        }
                                    }
                                }
                                // Any symbol still referenced by some wire element is dropped from
                                // the candidates.
                                if (dicDelWireNo.ContainsKey(wireHandle))
                                {
                                    dicDelWireNo.Remove(wireHandle);
                                }
                            }
                        }
                    }
                    // The remaining unreferenced symbols are appended to the caller's list; the
                    // same is done in the else branch when no wire elements exist at all.
                    if (dicDelWireNo.Count() > 0)
                    {
                        aryDelWireNo.AddRange(dicDelWireNo.Values);
                    }
                }
                else
                {
                    // 配線要素無し
                    aryDelWireNo.AddRange(dicDelWireNo.Values);
                }
            }

            if (aryDelWireNo != null)
            {
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("削除するの線番数={0}", aryDelWireNo.Count);
                foreach (var wire in aryDelWireNo)
                {
                    // Each symbol is marked deleted and then saved so the deletion is persisted in
                    // the transaction.
                    wire.Delete();
                    wire.AppSave(tr, db);
                }
            }

            IJEApp.SystemManager.Instance.LOGGER.Info("End true");
            return true;
        }

        public static bool DeleteWireNoSymbol(Transaction tr, Database db, Editor ed)
        {
            List<WireNoSymbol> aryDelWireNo = new List<WireNoSymbol>();
            // With an empty list, only unreferenced wire numbers are removed, and the collected
            // signal codes are discarded.
            return DeleteWireNoSymbol(tr, db , ed, aryDelWireNo, new HashSet<string>());
        }

        private static bool ClearWireNoSegment(Transaction tr, Database db, WireElement elm)
        {
            // Returns false for anything other than a Segment, so the caller falls through to the
            // watari path.
            var segment = elm as Segment;
            if (segment == null)
            {
                return false;
            }
            // Clearing the primary flag keeps MoveConnection from looking up this segment's wire
            // number later.
            segment.IsWireNoPrimary = false;
            segment.AppSave(tr, db);
            return true;
        }

        private static string ClearWireNoWatari(Transaction tr, Database db, WireElement elm)
        {
            // Returns null for non-watari elements; otherwise it saves the element and returns its
            // signal code, which the caller adds only when it is non-empty.
            var watari = elm as WatariSymbol;
            if (watari == null)
            {
                return null;
            }
            string signalCode = watari.SignalCode;
            watari.AppSave(tr, db);
            return signalCode;
        }
    }
}
