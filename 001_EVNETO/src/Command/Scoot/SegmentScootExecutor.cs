/*
 * Moves a selected horizontal or vertical wire segment, together with the symbols gathered with
 * it, across its own direction, and rewires the segments attached to it. Create checks the segment
 * and copies the moving symbols, attached connections and nearby line segments from
 * EditorScootSelector. Drag shows a preview through ape and MovePreview, which keep the last
 * displacement in PreviewMatrix, and Execute applies that matrix. Execute first runs
 * ConnectionJoint, which fills _moveConnecters, snaps or bridges attached ends against other wires
 * and marks duplicates for deletion. Only then does it move connections and segments, merge,
 * split, and delete what was marked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;

using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Command.Scoot
{
    /// <summary>
    /// セグメントのスクートクラス
    /// </summary>
    public class SegmentScootExecutor : ScootExecutor
    {
        /// <summary>
        /// Returns null when segment is null, when it is neither horizontal nor vertical, or when
        /// EditorScootSelector.SearchWire fails, so callers must check the result. Otherwise every
        /// list the executor works on is copied from the selector here. PreviewStartPoint is the
        /// segment's from point, and GetMoveVector measures every displacement from it.
        /// </summary>
        public static SegmentScootExecutor Create(
            Transaction tran, Database db, Editor ed,
            long pageId,
            IEnumerable<TypedValue> filterValues, 
            Segment segment)
        {
            SystemManager.Instance.LOGGER.Info("スクートクラス生成");

            if (null == segment)
            {
                SystemManager.Instance.LOGGER.Fatal("segmentがヌル");
                return null;
            }
            // Horizontality is tested first. IsHorizon later limits movement to Y for a horizontal
            // segment and to X for a vertical one.
            bool isHorizon = false;
            if (segment.IsHorizontal() == true)  isHorizon = true;
            else if (segment.IsVertical() == true) isHorizon = false;
            else
            {
                SystemManager.Instance.LOGGER.Fatal("水平でも垂直でもない");
                return null;
            }


            // The selector is built on the given transaction, database, editor and page, and it
            // must find the wire around the segment before any executor is created.
            var edScootSelector = new EditorScootSelector(tran, db, ed, pageId);
            if (false == edScootSelector.SearchWire(segment))
            {
                return null;
            }

            // The trim tool built from filterValues goes to the base class. moveRangeFlg takes the
            // selector's Y flag for a horizontal segment and its X flag for a vertical one, which
            // matches the single axis along which GetMoveVector lets that segment move.
            return new SegmentScootExecutor(new SegmentTrimTool(filterValues))
            {
                _arySymbol = new List<Common.Symbol.Symbol>(edScootSelector.GetSymbol()),
                _aryConnection = new List<ConnectSymbol>(edScootSelector.GetConnctSymbol()),
                _segmentBound = edScootSelector.GetExtent(),
                PreviewStartPoint = segment.GetFromPoint(),
                IsHorizon = isHorizon,
                _selectBound = segment.GetBound(),
                _aryConnectLineSeg = new List<Segment>(edScootSelector.GetConnectLineSegment()),
                //初回ラバーバンド表示の補正
                moveRangeFlg = isHorizon ?
                edScootSelector.MoveRangeFlgY : edScootSelector.MoveRangeFlgX,

            };
        }

        //接続ライン用セグメントの保管場所
        private List<Segment> _aryConnectLineSeg = new List<Segment>();

        /// <summary>
        /// 移動対象シンボルリスト
        /// </summary>
        public IEnumerable<Common.Symbol.Symbol> TargetSymbols { get { return _arySymbol; } }



        /// <summary>
        /// 移動対象線分
        /// </summary>
        public override IEnumerable<PageSymbol> GetPageSymbol()
        {
            // Lazily yields only the moving symbols that are PageSymbol instances; other symbol
            // types are skipped without error.
            foreach (var dat in _arySymbol)
            {
                var symbol = dat as PageSymbol;
                if (null != symbol)
                {
                    yield return symbol;
                }
            }
        }

        //移動が必要な繋がっている線分
        private List<string> _moveConnecters = new List<string>();

        /// <summary>
        /// 削除対象のセグメント
        /// </summary>
        private List<Segment> _aryDeleteSegmet = new List<Segment>();

        /// <summary>
        /// 結合禁止線分のセグメントリスト
        /// </summary>
        public List<string> PreventMergeSegments { get; private set; } = new List<string>();

        /// <summary>
        /// Being protected, this constructor is reached from Create or from derived classes. Create
        /// fills all remaining state through an object initializer right after it runs.
        /// </summary>
        protected SegmentScootExecutor(SegmentTrimTool trimer) : base(trimer)
        {
        }


        /// <summary>
        /// 動的表示
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="mat"></param>
        /// <returns></returns>
        public override SamplerStatus MovePreview(Point3d pt, ref Matrix3d mat)
        {
            // The displacement is stored in PreviewMatrix as well as in mat, so the last sampled
            // cursor position is what Execute later applies. Always reports OK.
            var moveVec = GetMoveVector(pt);

            PreviewMatrix = mat = Matrix3d.Displacement(moveVec);
            return SamplerStatus.OK;
        }


        /// <summary>
        /// 移動ベクターを取得する
        /// </summary>
        /// <returns></returns>
        public override Vector3d GetMoveVector(Point3d pt)
        {
            // A horizontal segment moves only along Y and a vertical one only along X; the other
            // components stay zero. When the base area check returns false, the value it leaves in
            // determinePos replaces the cursor coordinate. Example: horizontal,
            // PreviewStartPoint.Y = 10, pt.Y = 25. Inside the area the vector is (0,15,0); outside
            // with determinePos = 20 it is (0,10,0).
            double determinePos = 0.0;
            Vector3d moveVec;
            if (IsHorizon)
            {
                if (MoveAreaVirtical(pt, ref determinePos) == false)
                {
                    moveVec = new Vector3d(0, determinePos - PreviewStartPoint.Y, 0);
                }
                else
                {
                    moveVec = new Vector3d(0, pt.Y - PreviewStartPoint.Y, 0);
                }
            }
            else
            {
                if (MoveAreaHorizon(pt, ref determinePos) == false)
                {
                    moveVec = new Vector3d(determinePos - PreviewStartPoint.X, 0, 0);
                }
                else
                {
                    moveVec = new Vector3d(pt.X - PreviewStartPoint.X, 0, 0);
                }
            }

            return moveVec;
        }


        /// <summary>
        /// （コマンド動作中プロンプト）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        public override PromptPointResult Drag(Database db, Editor ed)
        {
            // Every moving symbol is resolved to its object id in db so the editor drags them
            // together. ape is passed as the sampler, so each cursor sample runs MovePreview and
            // updates PreviewMatrix.
            var ids = new List<ObjectId>();
            foreach (var dat in _arySymbol)
            {
                ids.Add(dat.GetObjectID(db));
            }

            var sset = SelectionSet.FromObjectIds(ids.ToArray());

            return ed.Drag(sset, "\n移動先を指定：", ape);
        }



        /// <summary>
        /// スクート実行する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        public override bool Execute(Transaction tr, Database db, Editor ed)
        {
            // Relies on PreviewMatrix from the preceding Drag. An identity matrix means nothing
            // moved, so the method returns true without touching the drawing. The order matters.
            // ConnectionJoint reads pre-move geometry and predicts post-move geometry through
            // PreviewMatrix, so it has to run before any segment is transformed. Deleting the
            // marked segments waits until the end so that earlier steps can still skip them by
            // handle.
            SystemManager.Instance.LOGGER.Info("■セグメントスクート実行■");

            //移動先一致チェック
            if (PreviewMatrix.IsEqualTo(Matrix3d.Identity))
            {
                SystemManager.Instance.LOGGER.Debug("移動無しのため処理しない");
                return true;
            }
            

            // The factory is bound to the current page. ConnectionJoint uses it to read selected
            // wire elements, and the page id is used when new segments are created.
            var page = SystemManager.Instance.ProjectTreeManager.CurrentPage();
            var fact = new PageObjectFactory(tr, db, page.Id.Id);


            //シンボルの結線
            var aryNewSegment = new List<Segment>();
            // Returns only the connections that still need the normal move. Connections snapped to
            // another wire and segments marked for deletion are left out, and any bridging
            // segments created are appended to aryNewSegment.
            var aryConnection = ConnectionJoint(tr, db, ed, fact, page, aryNewSegment);

            //移動 圧縮シンボルの移動
            MoveConnectionSymbol(tr, db, aryConnection, PreviewMatrix);

            //移動したセグメント --> 線取り先の回収
            var aryCompleteSegment = new List<Segment>();
            // The connecting segments that were just moved form the candidate set for merging, for
            // splitting at the moved segments' ends, and for the duplicate check after the loop.
            foreach (var con in aryConnection)
            {
                SystemManager.Instance.LOGGER.DebugFormat("移動シンボル[{0}]({1})", con.GetSymbol().Handle, con.Type.Name);
                var conseg = con as ConnectSegment;
                if (null != conseg)
                {
                    aryCompleteSegment.Add(conseg.Segment);
                }
            }

            var completeExt = new Extents3d();
            bool isStartComplete = true;

            //移動したセグメントの線番処理
            var removedWireNos = new HashSet<WireNoSymbol>();
            //残りの線取リクローンを取得しておく
            var allCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols(tr, db, ed);
            //移動したセグメント --> 既移動の除外リストに追加
            PreventMergeSegments.AddRange(_arySymbol.OfType<Segment>().Select(s => s.Handle));

            // Handles of all moved segments were added to PreventMergeSegments before this loop.
            // The merge search for each segment therefore excludes every moved segment, not only
            // the ones already handled.
            foreach (var sym in _arySymbol)
            {
                var seg = sym as Segment;
                if (null != seg)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("移動セグメント[{0}({1},{2})-({3},{4})]",
                        seg.Handle, seg.GetFromPoint().X, seg.GetFromPoint().Y,
                        seg.GetToPoint().X, seg.GetToPoint().Y);
                    //////// 線番の位置を移動する
                    Point3d beforPoint = seg.GetMidPoint();
                    // The midpoint is read before the transform so the wire number and its clones
                    // can be shifted by exactly the midpoint's displacement. Both calls must
                    // follow the transform because they read the new midpoint.
                    seg.TransFormBy(tr, db, PreviewMatrix);
                    MoveConnectWireNo(tr, db, seg, beforPoint);

                    //////// 線取りの位置を移動する
                    MoveConnectWireNoClones(tr, db, seg, beforPoint, allCloneSymbols);

                    // segmentMerge
                    var currentSeg = seg;
                    // The merger gets the moved connection segments as candidates plus the
                    // distinct exclusion handles. After a merge, currentSeg follows the merged
                    // result and its handles are recorded as one group. Wire-number symbols
                    // dropped by the merge are added to RemoveWireNoSymbols. Without a merge, the
                    // group is just this segment's handle.
                    var segmentMerge = SegmentMerger.SearchAndCreateSegmentMerger(tr, db, ed, page, null, seg, aryCompleteSegment, PreventMergeSegments.Distinct());
                    if (null != segmentMerge &&
                        segmentMerge.IsRequireMerge())
                    {
                        segmentMerge.MergeAll(tr, db);
                        if (null != segmentMerge.CurrentSegment)
                        {
                            currentSeg = segmentMerge.CurrentSegment;
                        }

                        // 結合された線分ハンドルをストック
                        ResultSegmentHandles.Add(segmentMerge.ResultSegments.Select(s => s.Handle).Distinct());

                        // 削除された線番重複更新用情報に取得セグメントの情報を追加
                        RemoveWireNoSymbols.UnionWith(segmentMerge.RemovedPrimaryWireNoSymbols);
                    }
                    else
                    {
                        ResultSegmentHandles.Add(new List<string>() { seg.Handle });
                    }


                    // The first segment sets completeExt from its from point so the extents start
                    // from real geometry rather than an empty box; later segments only widen it.
                    if (isStartComplete)
                    {
                        completeExt.Set(currentSeg.GetFromPoint(), currentSeg.GetFromPoint());
                        completeExt.AddPoint(currentSeg.GetToPoint());
                        isStartComplete = false;
                    }
                    else
                    {
                        completeExt.AddPoint(currentSeg.GetFromPoint());
                        completeExt.AddPoint(currentSeg.GetToPoint());
                    }

                    // Splitting uses currentSeg, so after a merge the merged segment's end points
                    // decide where connection segments are cut. SplitSegment updates
                    // aryCompleteSegment in place.
                    aryNewSegment.AddRange(SplitSegment(tr, db, ed, aryCompleteSegment, currentSeg));
                    
                }
                else
                {
                    // Among non-segment symbols, only CircuitSymbol instances move, by the
                    // difference between their transformed and current positions. A failed save is
                    // logged and the loop continues.
                    var pageSymbol = sym as CircuitSymbol;
                    if (null != pageSymbol)
                    {
                        var newPos = pageSymbol.GetPosition().TransformBy(PreviewMatrix);
                        pageSymbol.Move(tr, db, newPos - pageSymbol.GetPosition());
                        if (false == pageSymbol.AppSave(tr, db))
                        {
                            SystemManager.Instance.LOGGER.FatalFormat("回路シンボルの保存に失敗。ハンドル=[{0}]", pageSymbol.Handle);
                        }
                    }
                }
            }
            
            // 削除セグメントの削除処理
            DuplicateSegment(tr, db, aryCompleteSegment);

            // Deletion runs only after all moves and splits. It covers segments marked by
            // DuplicateSegment just above as well as those marked earlier during ConnectionJoint.
            foreach (var seg in _aryDeleteSegmet)
            {
                seg.Delete();
                seg.AppSave(tr, db);
            }

            // The final connection segments, including pieces appended by splitting, are recorded
            // as one more result group when any exist.
            if (aryCompleteSegment.Any())
            {
                ResultSegmentHandles.Add(aryCompleteSegment.Select(seg => seg.Handle));
            }

            SystemManager.Instance.LOGGER.Info("■セグメントスクート完了■");

            // Returns true once past the identity check; a failed circuit symbol save is only
            // logged.
            return true;
        }


        /// <summary>
        /// 線番シンボルの移動処理
        /// </summary>
        /// <param name="tr"></param>
        protected void MoveConnectWireNo(Transaction tr, Database db, Segment segment, Point3d beforPoint)
        {
            // 線番保持していない
            if (!segment.IsWireNoPrimary) return;

            // Only a segment holding the primary wire number moves it, and only when the symbol is
            // found. Style position 0 keeps the label's offset by adding the midpoint shift: a
            // midpoint of (10,5) before and (10,15) after moves the label by (0,10). Other
            // positions are recomputed from the style and the moved segment by
            // MoveExecutor.GetWireNoMovePosition.
            var wireNo = segment.GetWireNoSymbol(tr, db);
            if (null == wireNo)
            {
                return;
            }

            Point3d pos;
            var style = wireNo.GetStyle();
            if (style.Position == 0)
            {
                pos = wireNo.GetPosition() + (segment.GetMidPoint() - beforPoint);
            }
            else
            {
                pos = MoveExecutor.GetWireNoMovePosition(style, segment, wireNo.GetPosition());
            }
            wireNo.SetPosition(tr, db, pos);
            //////// 線番を保存
            wireNo.AppSave(tr, db);
        }


        /// <summary>
        /// 線取りシンボルの移動処理
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="beforPoint"></param>
        /// <param name="allCloneSymbols"></param>
        protected void MoveConnectWireNoClones(Transaction tr, Database db, Segment segment, Point3d beforPoint, IEnumerable<WireNoCloneSymbol> allCloneSymbols)
        {
            // Unlike MoveConnectWireNo, this does not check IsWireNoPrimary. Every clone whose
            // TargetSegmentHandle equals the segment's handle is repositioned by the same two
            // rules and saved. A null or empty list returns at once.
            if (allCloneSymbols == null || !allCloneSymbols.Any())
            {
                return;
            }

            var cloneSymbols = allCloneSymbols.Where(sym => sym.TargetSegmentHandle == segment.Handle);
            if (!cloneSymbols.Any())
            {
                return;
            }

            foreach (var cloneSym in cloneSymbols)
            {
                Point3d pos;
                var style = cloneSym.GetStyle();
                if (style.Position == 0)
                {
                    pos = cloneSym.GetPosition() + (segment.GetMidPoint() - beforPoint);
                }
                else
                {
                    pos = MoveExecutor.GetWireNoMovePosition(style, segment, cloneSym.GetPosition());
                }
                cloneSym.SetPosition(tr, db, pos);
                // 線番を保存
                cloneSym.AppSave(tr, db);
            }
        }

        /// <summary>
        /// 移動先と交差するセグメントを分割
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="arySegments">分割対象セグメントリスト</param>
        /// <param name="segment">基準セグメント（交点に使う）</param>
        private IList<Segment> SplitSegment(Transaction tr, Database db, Editor ed, List<Segment> arySegments, Segment segment)
        {
            // Cuts every segment in arySegments that has either end point of segment strictly
            // inside it; touching at an end point does not split. Each piece is saved and
            // reloaded, then either replaces the entry with the same handle or is appended.
            // Returns all pieces produced.
            var ary = new List<Segment>();
            Action<Segment, Point3d> split = (seg, pt) =>
            {
                if (!seg.GetFromPoint().IsEqualTo(pt) &&
                    !seg.GetToPoint().IsEqualTo(pt))
                {
                    var rslts = seg.Split(tr, db, ed.CurrentUserCoordinateSystem, pt, true);
                    foreach (var segsp in rslts)
                    {
                        segsp.AppSave(tr, db);
                        segsp.AppLoad(tr, db);

                        // Matching by handle keeps arySegments pointing at the reloaded object for
                        // a piece whose handle is already listed. Pieces with unlisted handles are
                        // appended.
                        var index = arySegments.FindIndex(s => s.Handle == segsp.Handle);
                        if (index >= 0)
                        {
                            arySegments[index] = segsp;
                        }
                        else
                        {
                            arySegments.Add(segsp);
                        }

                        ary.Add(segsp);
                    }
                }
            };

            // Count is read on every pass, so appended pieces are examined too. The entry is read
            // again before the to-point test because the from-point split may have replaced it.
            for (int i = 0; i < arySegments.Count; i++)
            {
                var seg = arySegments[i];

                if (true == seg.IsOn(segment.GetFromPoint()))
                {
                    split(seg, segment.GetFromPoint());
                }
                seg = arySegments[i];
                if (true == seg.IsOn(segment.GetToPoint()))
                {
                    split(seg, segment.GetToPoint());
                }
            }


            return ary;
        }


        // 重複判定
        private void DuplicateSegment(Transaction tr, Database db, List<Segment> arySegments)
        {
            // The predicate treats dst as a duplicate when both its end points lie on src, so dst
            // is covered by src. It moves the wire-number primary state from dst to src and marks
            // dst for deletion; the real delete happens later in Execute. How pairs are chosen and
            // how the two result lists fill is decided by SegmentTrimTool.GetDuplicateSegment.
            var aryDeleteSeg = new List<Segment>();
            var aryResultSeg = new List<Segment>();
            Func<Segment, Segment, bool> func = new Func<Segment, Segment, bool>((src, dst) =>
            {
                LineSegment3d segSrc = src.GetAsLineSegment3d();
                LineSegment3d segDst = dst.GetAsLineSegment3d();

                SystemManager.Instance.LOGGER.DebugFormat("基準側[{0}({1},{2})-({3},{4})] --> 相手側[{5}({6},{7})-({8},{9})]",
                    src.Handle, segSrc.StartPoint.X, segSrc.StartPoint.Y, segSrc.EndPoint.X, segSrc.EndPoint.Y,
                    dst.Handle, segDst.StartPoint.X, segDst.StartPoint.Y, segDst.EndPoint.X, segDst.EndPoint.Y);

                if (true == IsInnerLineSeg(segSrc, segDst))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("重複削除セグメント[{0}]", dst.Handle);

                    SetWireNoPrimary(tr, db, dst, src);

                    AddDeleteSegment(dst);

                    return true;
                }

                return false;
            });
            SegmentTrimTool.GetDuplicateSegment<Segment>(arySegments, ref aryDeleteSeg, ref aryResultSeg, func);


            SystemManager.Instance.LOGGER.DebugFormat("判定セグメント={0}個、削除セグメント={1}個、残りセグメント={2}個",
                arySegments.Count, aryDeleteSeg.Count, aryResultSeg.Count);
        }


        /// <summary>
        /// 圧縮シンボルの移動
        /// </summary>
        /// <param name="targets"></param>
        public override void MoveConnectionSymbol(Transaction tr, Database db, List<ConnectSymbol> targets, Matrix3d toMatrix)
        {
            // Connections whose segment is marked for deletion are skipped. A segment listed in
            // _moveConnecters has both ends following the move, so it is transformed whole and
            // saved. Every other connection goes through MoveConnection with the same matrix.
            foreach (var dat in targets)
            {
                if (true == IsDeleteSegment(dat)) continue;

                SystemManager.Instance.LOGGER.DebugFormat("移動接続シンボル[{0}] --> ({1},{2})", dat.GetSymbol().Handle, dat.ConnectPoint.X, dat.ConnectPoint.Y);

                var segment = dat as ConnectSegment;
                if (segment != null && _moveConnecters.Contains(segment.Segment.Handle))
                {
                    segment.Segment.TransFormBy(tr, db, toMatrix);
                    segment.Segment.AppSave(tr, db);
                }
                else
                {
                    dat.MoveConnection(tr, db, toMatrix);
                }
            }
        }

        /// <summary>
        /// Marks are deduplicated by handle, so a segment marked from several paths appears once
        /// and is deleted once.
        /// </summary>
        private void AddDeleteSegment(Segment seg)
        {
            if (false == _aryDeleteSegmet.Exists(s => s.Handle == seg.Handle))
            {
                _aryDeleteSegmet.Add(seg);
            }
        }

        /// <summary>
        /// The mark is keyed by handle rather than object identity, so a reloaded or newly loaded
        /// Segment with the same handle also counts as marked.
        /// </summary>
        private bool IsDeleteSegment(Segment seg)
        {
            return _aryDeleteSegmet.Exists(s => s.Handle == seg.Handle);
        }
        /// <summary>
        /// Connections that are not segments can never be marked, so they always report false.
        /// </summary>
        private bool IsDeleteSegment(ConnectSymbol con)
        {
            ConnectSegment segment = con as ConnectSegment;
            if (segment != null)
            {
                return IsDeleteSegment(segment.Segment);
            }

            return false; ;
        }

        private ObjectId[] GetSelectSegment(Point3d pos, Editor ed)
        {
            // A single point becomes a zero-size box; the tolerance padding in
            // GetSelectSegmentArea gives it an area.
            Extents3d ext = new Extents3d(new Point3d(pos.X, pos.Y, 0), new Point3d(pos.X, pos.Y, 0));
            return GetSelectSegmentArea(ext, ed);
        }

        private ObjectId[] GetSelectSegmentArea(Extents3d ext, Editor ed)
        {
            // The box is padded by the global equal-point tolerance on X and Y, so the zero-height
            // or zero-width box of a horizontal or vertical segment still forms a crossing window.
            // Example: extents (0,0)-(10,0) with tolerance t become (-t,-t)-(10+t,t). Both corners
            // use the minimum Z, and only LINE entities are selected.
            var toleranceMove = Tolerance.Global.EqualPoint;
            // 選択フィルタ
            var sf = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "LINE") });
            var ext2 = new Extents3d(new Point3d(ext.MinPoint.X - toleranceMove, ext.MinPoint.Y - toleranceMove, ext.MinPoint.Z),
                new Point3d(ext.MaxPoint.X + toleranceMove, ext.MaxPoint.Y + toleranceMove, ext.MinPoint.Z));

            // 矩形範囲で選択
            var sr = ed.SelectCrossingWindow(ext2.MinPoint, ext2.MaxPoint, sf);
            // Returns an empty array, never null, when the selection fails or finds nothing.
            if (PromptStatus.OK == sr.Status && sr.Value.Count > 0)
            {
                SystemManager.Instance.LOGGER.DebugFormat("矩形選択 選択数={0}", sr.Value.Count);
                return sr.Value.GetObjectIds();
            }

            SystemManager.Instance.LOGGER.Debug("矩形選択 選択数=empty");
            return Enumerable.Empty<ObjectId>().ToArray();
        }

        /// <summary>
        /// 線分をLineSegment3から線分２次元に変換
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        private LineSegment3d ConvertSegmentToLineSeg(ConnectSegment con)
        {
            // Predicts where a connecting segment will lie after the move without changing it.
            // Both ends move for a segment in _moveConnecters; otherwise only the end named by
            // ConnectIndex moves. Example: a From connection on (0,0)-(0,-10) with a displacement
            // of (0,5) gives (0,5)-(0,-10).
            Point3d[] pts = new Point3d[2] { Point3d.Origin, Point3d.Origin };
            //座標取得
            if (true == _moveConnecters.Contains(con.Segment.Handle))
            {
                pts[0] = con.Segment.GetFromPoint().TransformBy(PreviewMatrix);
                pts[1] = con.Segment.GetToPoint().TransformBy(PreviewMatrix);
            }
            else if (con.ConnectIndex == (short)ConnectionIndex.From)
            {
                pts[0] = con.Segment.GetFromPoint().TransformBy(PreviewMatrix);
                pts[1] = con.Segment.GetToPoint();
            }
            else
            {
                pts[0] = con.Segment.GetFromPoint();
                pts[1] = con.Segment.GetToPoint().TransformBy(PreviewMatrix);
            }

            return new LineSegment3d(pts[0], pts[1]);
        }

        private bool IsInnerLineSeg(LineSegment3d s1, LineSegment3d s2)
        {
            // True when both end points of s2 lie on s1, meaning s2 is covered by s1. Identical
            // segments are covered in both directions.
            if (true == s1.IsOn(s2.StartPoint) && true == s1.IsOn(s2.EndPoint))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 2線の比較
        /// </summary>
        /// <param name="seg1"></param>
        /// <param name="seg2"></param>
        /// <returns> 1       seg1 に seg2 が包含
        ///           2       seg2 に seg1 が包含
        ///           0       重複しない</returns>
        private int GetInnerSegment(ConnectSegment seg1, ConnectSegment seg2)
        {
            // Compares the predicted post-move lines. The method returns 2 when seg2's line lies
            // on seg1's, 1 when seg1's lies on seg2's, and 0 otherwise. Equal lines return 2
            // because that test runs first.
            LineSegment3d con1 = ConvertSegmentToLineSeg(seg1);
            LineSegment3d con2 = ConvertSegmentToLineSeg(seg2);

            if (true == IsInnerLineSeg(con1, con2))
            {
                return 2;
            }
            else if (true == IsInnerLineSeg(con2, con1))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// 同位置にあるセグメントから１セグメントを残し不要なセグメントを削除
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="aryCon"></param>
        /// <param name="aryConPoint"></param>
        private void DeleteDuplicateSegment(Transaction tr, Database db, List<ConnectSymbol> aryCon, List<Point3d> aryConPoint )
        {
            //同じ位置にあるセグメント
            SystemManager.Instance.LOGGER.DebugFormat("重複セグメント削除 ターゲット数={0}個", aryCon.Count);
            // Works on the predicted post-move lines from ConvertSegmentToLineSeg. A covered dst
            // is marked for deletion, its wire-number primary state passes to src, and src's
            // IsMoveWireNo is cleared. The current end points of every unmarked segment the
            // predicate sees are gathered into a set. That set is appended to aryConPoint, which
            // SelectedIsOnSegment later uses to recognise outer segments.
            var arySetPt = new HashSet<Point3d>();
            var aryDeleteSegSrc = new List<ConnectSymbol>();
            var aryDeleteSegDst = new List<ConnectSymbol>();
            Func<ConnectSymbol, ConnectSymbol, bool> func = new Func<ConnectSymbol, ConnectSymbol, bool>((src, dst) =>
            {
                var cSrc = src as ConnectSegment;
                var cDst = dst as ConnectSegment;

                if (null == cSrc) return false;
                // src's points are recorded before dst is checked, so a src is still collected
                // when its partner is a non-segment or already marked.
                if (true == IsDeleteSegment(cSrc.Segment)) return false;

                arySetPt.Add(cSrc.Segment.GetFromPoint());
                arySetPt.Add(cSrc.Segment.GetToPoint());

                if (null == cDst) return false;
                if (true == IsDeleteSegment(cDst.Segment)) return false;

                arySetPt.Add(cDst.Segment.GetFromPoint());
                arySetPt.Add(cDst.Segment.GetToPoint());

                LineSegment3d segSrc = ConvertSegmentToLineSeg(cSrc);
                LineSegment3d segDst = ConvertSegmentToLineSeg(cDst);

                SystemManager.Instance.LOGGER.DebugFormat("基準側[{0}({1},{2})-({3},{4})] --> 相手側[{5}({6},{7})-({8},{9})]",
                    cSrc.Segment.Handle, segSrc.StartPoint.X, segSrc.StartPoint.Y, segSrc.EndPoint.X, segSrc.EndPoint.Y, 
                    cDst.Segment.Handle, segDst.StartPoint.X, segDst.StartPoint.Y, segDst.EndPoint.X, segDst.EndPoint.Y);

                if (true == IsInnerLineSeg(segSrc, segDst))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("重複削除セグメント[{0}]", cDst.Segment.Handle);

                    SetWireNoPrimary(tr, db, cDst.Segment, cSrc.Segment);

                    cSrc.IsMoveWireNo = false;

                    AddDeleteSegment(cDst.Segment);

                    return true;
                }

                return false;
            });
            SegmentTrimTool.GetDuplicateSegment<ConnectSymbol>(aryCon, ref aryDeleteSegSrc, ref aryDeleteSegDst, func);

            aryConPoint.AddRange(arySetPt.ToArray());

            SystemManager.Instance.LOGGER.DebugFormat("判定セグメント={0}個、削除セグメント={1}個、残りセグメント={2}個",
                aryCon.Count, aryDeleteSegSrc.Count, aryDeleteSegDst.Count);

        }


        /// <summary>
        /// 有効なジャンプセグメントを整備する
        /// </summary>
        private void ArrangeJumpSegments()
        {
            //// 正常なジャンプセグメントのDBを移動対象に追加
           var aryConnectSegment = new List<ConnectSegment>();

            // ジャンプセグメントのみを対象とするLINQ
            var connectJumpLines = _aryConnectLineSeg.Where(x => x.IsJumpSegment);

            // Walks from each connecting segment along the jump segments in _aryConnectLineSeg. A
            // jump is the next step when its from handle (for a From connection) or its to handle
            // equals the current segment's handle. The current segment and the jump then join
            // _moveConnecters, and the segment on the jump's other handle becomes the new current
            // one. Each jump and far segment visited is queued as a new ConnectSegment with the
            // same ConnectIndex.
            foreach (var con in _aryConnection)
            {
                ConnectSegment conseg = con as ConnectSegment;
                // Example: connection A has index From, and jump J has from handle A and to handle
                // B, with B present. A and J go into _moveConnecters, and J and B are queued. No
                // jump starts at B, so the walk stops and B is moved only through MoveConnection.
                while (conseg != null)
                {
                    // A segment already in _moveConnecters ends the walk. Because each segment
                    // that continues is added, a closed chain of jumps cannot repeat.
                    if (_moveConnecters.Contains(conseg.Segment.Handle))
                    {
                        break;
                    }

                    // An original connection whose segment an earlier walk already reached is not
                    // walked again.
                    if ((aryConnectSegment.Any(x => x.Segment.Handle == conseg.Segment.Handle) && _aryConnection.Contains(conseg)))
                    {
                        break;
                    }

                    //// 次のセグメントを探す
                    Segment nxtSeg = connectJumpLines.FirstOrDefault(x =>
                     ((conseg.ConnectIndex == (short)ConnectionIndex.From) ? x.GetFromHandle() : x.GetToHandle()) == conseg.Segment.Handle);
                    if (null == nxtSeg)
                    {
                        break;
                    }

                    if (!_moveConnecters.Contains(conseg.Segment.Handle))
                    {
                        _moveConnecters.Add(conseg.Segment.Handle);
                    }
                    //// 次に接続しているジャンプセグメントを次の基準セグメントとして登録
                    ConnectSegment connectSeg = new ConnectSegment()
                    {
                        Segment = nxtSeg,
                        ConnectIndex = conseg.ConnectIndex,
                        ConnectPoint = ((conseg.ConnectIndex == (short)ConnectionIndex.From) ?
                                        nxtSeg.GetFromPoint() : nxtSeg.GetToPoint()),
                        AllWireNoCloneSymbols = conseg.AllWireNoCloneSymbols
                    };

                    aryConnectSegment.Add(connectSeg);

                    if (!_moveConnecters.Contains(nxtSeg.Handle))
                    {
                        _moveConnecters.Add(nxtSeg.Handle);
                    }

                    //// 基準にしたセグメントとは反対側が移動点
                    string nxtHandle = (conseg.ConnectIndex == (short)ConnectionIndex.From) ?
                        nxtSeg.GetToHandle() : nxtSeg.GetFromHandle();
                    // The far segment must be one of the collected line segments; if it is
                    // missing, the walk stops after the jump segment.
                    Segment nxtSeg2 = _aryConnectLineSeg.FirstOrDefault(x => x.Handle == nxtHandle);

                    if (null == nxtSeg2)
                    {
                        break;
                    }

                    ConnectSegment connectSeg2 = new ConnectSegment()
                    {
                        Segment = nxtSeg2,
                        ConnectIndex = conseg.ConnectIndex,
                        ConnectPoint = ((conseg.ConnectIndex == (short)ConnectionIndex.From) ?
                                        nxtSeg2.GetFromPoint() : nxtSeg2.GetToPoint()),
                        AllWireNoCloneSymbols = conseg.AllWireNoCloneSymbols
                    };

                    aryConnectSegment.Add(connectSeg2);

                    //// 次の基準に変更
                    conseg = connectSeg2;
                }
            }

            // New connections are appended only after all walks finish, so the foreach over
            // _aryConnection never sees the list change while it runs.
            _aryConnection.AddRange(aryConnectSegment);
        }

        /// <summary>
        /// シンボルの結線
        /// </summary>
        /// <returns>結線に参加しているシンボル</returns>
        private List<ConnectSymbol> ConnectionJoint(Transaction tr, Database db, Editor ed, PageObjectFactory factory,
            PageNode page, List<Segment> aryNewSegment)
        {
            //圧縮するシンボルの結線
            SystemManager.Instance.LOGGER.Info("接続点の接続処理");

            //// シンボルの結線　有効なリストと残りリスト
            var aryAcceptSym = new List<ConnectSymbol>();

            // In this first pass, a connecting segment whose opposite end also touches a
            // perpendicular moved segment is listed in _moveConnecters, so it is translated whole
            // instead of stretched. Jump chains are added and duplicates marked before the second
            // pass, because both steps change _aryConnection and the delete marks that the second
            // pass reads.
            foreach (ConnectSymbol con in _aryConnection)
            {
                ConnectSegment conseg = con as ConnectSegment;
                if (conseg == null)
                {
                    continue;
                }

                //// 反対側に接続するセグメントがあるとき、反対側の接続先も圧縮対象とする
                if (true == GetMatchConncectRevPoint(conseg))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("反対側接続 [{0}]({1},{2})", 
                        conseg.Segment.Handle, conseg.GetConnectIndexPointRev().X, conseg.GetConnectIndexPointRev().Y);

                    _moveConnecters.Add(conseg.Segment.Handle);
                }
            }

            // 新規ジャンプセグメント補充に必要な線取り対象用ジャンプセグメントの整備
            ArrangeJumpSegments();


            // aryConPoint receives the end points gathered during the duplicate check and must be
            // filled before SelectedIsOnSegment runs.
            var aryConPoint = new List<Point3d>();
            DeleteDuplicateSegment(tr, db, _aryConnection, aryConPoint);
            
            foreach (var con in _aryConnection)
            {
                // Non-segment connections are accepted without checks. Segments marked for
                // deletion are dropped here, so they are neither snapped nor moved later.
                var conseg = con as ConnectSegment;
                if (null == conseg)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("有効シンボル[{0}]", con.GetSymbol().Handle);
                    aryAcceptSym.Add(con);
                    continue;
                }

                var seg = conseg.Segment;

                if (null == seg || true == IsDeleteSegment(seg))
                {
                    continue;
                }
                //点同士の交点を取る
                if (null != seg)
                {
                    // App処理呼び出し
                    seg.AppLoad(tr, db);

                    SystemManager.Instance.LOGGER.DebugFormat("判定セグメント[{0}]", seg.Handle);

                    //点同士の交点を取る
                    var aryLenConSeg = new List<KeyValuePair<double, List<ConnectSegment>>>();
                    // ptNext, computed next, is where the connected end will be after the move.
                    // aryLenConSeg groups other segments' end points found strictly inside the
                    // swept line by their distance from the current connection point. arySegOuter
                    // collects nearby segments that touch a gathered point instead.
                    var arySegOuter = new List<Segment>();

                    //位置補正用
                    Point3d ptNext = conseg.GetConnectIndexPoint().TransformBy(PreviewMatrix);

                    // 選択矩形範囲で選択
                    SelectedIsOnSegment(tr, db, ed, conseg, factory, aryConPoint, ref aryAcceptSym, ref aryLenConSeg, ref arySegOuter);
                    SystemManager.Instance.LOGGER.DebugFormat("接続セグメント数={0}  /  近傍セグメント数={1}",
                        aryLenConSeg.Count, arySegOuter.Count);

                    //// 交点情報を使って線分を分割
                    //// 隣接していたら繋がりとみなし、交点情報を使って線分の延長処理
                    if (aryLenConSeg.Count > 0)
                    {
                        // When any end point lies in the path, the connection is handled here and
                        // is not added to aryAcceptSym, so Execute does not move it a second time.
                        SystemManager.Instance.LOGGER.DebugFormat("セグメント分割点   セグメント=[{0}]({1})  探査数={2}",
                            seg.Handle, conseg.ConnectIndex, aryLenConSeg.Count);

                        // 昇順でソートして、一番近い座標のセグメントを取得
                        aryLenConSeg.Sort((r1, r2) =>
                        {
                            // Distances that MathUtility.IsEqualRealPoint treats as equal compare
                            // as ties; otherwise the order is ascending. First is therefore the
                            // hit nearest the current connection point, and Last the farthest.
                            if (MathUtility.IsEqualRealPoint(r1.Key, r2.Key)) return 0;
                            return r1.Key.CompareTo(r2.Key);
                        });

                        if (aryLenConSeg.First().Value.Count > 0)
                        {
                            // 分割
                            Vector3d vec = aryLenConSeg.First().Value.First().ConnectPoint - conseg.ConnectPoint;

                            // The connected end moves by the vector to the nearest hit. Example:
                            // the From end's connection point is (0,0), with hits at (0,4) and
                            // (0,7) at distances 4 and 7. vec is (0,4), so the From end moves to
                            // (0,4). If that would leave zero length, the segment is marked for
                            // deletion instead.
                            LineSegment3d transedseg = null;
                            if (conseg.ConnectIndex == (short)ConnectionIndex.From)
                            {
                                transedseg = new LineSegment3d(seg.GetFromPoint() + vec, seg.GetToPoint());
                            }
                            else
                            {
                                transedseg = new LineSegment3d(seg.GetFromPoint(), seg.GetToPoint() + vec);
                            }
                            if (MathUtility.IsEqualRealVector(0.0, transedseg.Length) == false)
                            {
                                conseg.MoveConnection(tr, db, Matrix3d.Displacement(vec));
                            }
                            else
                            {
                                SystemManager.Instance.LOGGER.DebugFormat("長さゼロ削除セグメント[{0}]", seg.Handle);

                                AddDeleteSegment(seg);
                            }

                            // 線分の後退
                            SystemManager.Instance.LOGGER.DebugFormat("補完先座標[{0},{1}]", ptNext.X, ptNext.Y);
                            //// 既存の線分の端点が補完先座標と一致するかをチェック
                            if (false == aryLenConSeg.Exists(r => r.Value.Exists(s =>
                            {
                                // A bridge is built only when no hit segment already has an end
                                // point at ptNext; otherwise nothing is added there.
                                if (false == s.Segment.GetFromPoint().IsEqualTo(ptNext) &&
                                    false == s.Segment.GetToPoint().IsEqualTo(ptNext)) return false;

                                return true;
                            })))
                            {
                                //線分補完
                                aryNewSegment.AddRange(BridgeSegment(tr, db, ed.CurrentUserCoordinateSystem, ptNext, conseg, aryLenConSeg, page.Id.Id));
                            }
                            SystemManager.Instance.LOGGER.Debug("セグメント補完処理完了");
                        }
                    }
                    else
                    {
                        //線分補完
                        
                        if (arySegOuter.Count > 0)
                        {
                            // With no end point in the path, the connection is still accepted for
                            // the normal move, and a bridge toward the nearest outer segment may
                            // be created first.
                            aryNewSegment.AddRange( OuterBridgeSegment(tr, db, ed.CurrentUserCoordinateSystem, ptNext, arySegOuter, conseg, page.Id.Id));
                        }
                        SystemManager.Instance.LOGGER.InfoFormat("有効セグメント[{0}]", seg.Handle);
                        aryAcceptSym.Add(con);
                    }


                }



            }

            SystemManager.Instance.LOGGER.InfoFormat("end 個数={0}", aryAcceptSym.Count);

            return aryAcceptSym;
        }


        /// <summary>
        /// 反対側に接続する先があるか
        /// </summary>
        /// <param name="conseg"></param>
        private bool GetMatchConncectRevPoint(ConnectSegment conseg)
        {
            // True when some moved segment has an end point at the connection's opposite end and
            // is perpendicular to the connecting segment; in that case both ends of the connector
            // touch moved segments. Non-segment symbols are ignored.
            foreach (var symbol in _arySymbol)
            {
                var seg = symbol as Segment;
                if (null == seg) continue;

                if (false == seg.GetFromPoint().IsEqualTo(conseg.GetConnectIndexPointRev()) &&
                    false == seg.GetToPoint().IsEqualTo(conseg.GetConnectIndexPointRev()))
                {
                    continue;
                }

                if (true == seg.IsPerpendicular(conseg.Segment))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 選択矩形の線分を選出
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        private void SelectedIsOnSegment(Transaction tr, Database db, Editor ed, ConnectSegment conseg, PageObjectFactory factory,
            List<Point3d> aryConPoint,
            ref List<ConnectSymbol> aryCon, ref List<KeyValuePair<double, List<ConnectSegment>>> aryLenConSeg, ref List<Segment> arySegOuter)
        {


            // The search box spans the connecting segment and the moved connection point. Example:
            // the From end at (0,0) of (0,0)-(0,-10) moved by (0,5) gives a box of (0,-10)-(0,5),
            // and newline runs between those corners.
            Extents3d ext = new Extents3d(conseg.Segment.GetFromPoint(), conseg.Segment.GetFromPoint());
            ext.AddPoint(conseg.Segment.GetToPoint());
            ext.AddPoint(conseg.GetConnectIndexPoint().TransformBy(PreviewMatrix));

            LineSegment3d newline = new LineSegment3d(ext.MinPoint, ext.MaxPoint);

            SystemManager.Instance.LOGGER.DebugFormat("変更後線分=[{0},{1}] -> [{2},{3}]", 
                newline.StartPoint.X, newline.StartPoint.Y,
                newline.EndPoint.X, newline.EndPoint.Y);

            var ids = GetSelectSegmentArea(ext, ed);
            if (ids == null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("有効セグメント[{0}]", conseg.Segment.Handle);
                aryCon.Add(conseg);
                return;
            }

            SystemManager.Instance.LOGGER.DebugFormat("選択数={0}", ids.Count());

            var ptConnect = conseg.GetConnectIndexPoint();

            foreach (var id in ids) // 選択中から
            {
                //点同士の交点を取る
                if (id.Handle.ToString() == conseg.Segment.Handle) { continue; }  // 自分自身ならスルー
                // Candidates are limited to collected line segments that are neither connections
                // nor moving symbols, all compared by handle string.
                if (_aryConnection.Exists(c => c.GetSymbol().Handle == id.Handle.ToString())) continue; // 接続してるならスルー
                if (_arySymbol.Exists(sym => sym.Handle == id.Handle.ToString())) continue; // 移動対象ならスルー
                if (!_aryConnectLineSeg.Exists(sym => sym.Handle == id.Handle.ToString())) continue;

                var segment = factory.GetWireElement(id) as Segment;

                if (null != segment)
                {
                    bool isConnect = false;

                    // Both end points are tested without short-circuit, so a segment with both
                    // ends in the path is recorded at two distances.
                    if (true == GetIsOnSegment(newline, ptConnect, segment, true, ref aryLenConSeg))
                    {
                        isConnect = true;
                    }
                    if (true == GetIsOnSegment(newline, ptConnect, segment, false, ref aryLenConSeg))
                    {
                        isConnect = true;
                    }
                    // 結線点に対象物が無い
                    if (false == isConnect && false == arySegOuter.Exists(s => s.Handle == segment.Handle))
                    {
                        // A segment with no end in the path becomes an outer candidate only when
                        // one of its end points matches a point gathered in
                        // DeleteDuplicateSegment. Each such segment is listed once.
                        if (aryConPoint.Exists(p => p.IsEqualTo(segment.GetFromPoint()) || p.IsEqualTo(segment.GetToPoint())))
                        {
                            SystemManager.Instance.LOGGER.DebugFormat("接続外セグメント[{0}]", segment.Handle);

                            arySegOuter.Add(segment);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 線分の補完　セグメント間の間に新しくセグメントがない場合
        /// （新しい線分が移動している線分の端点を含まない場合に、
        /// 新しい線分と、移動線分と、繋がっている線分と、移動線分、それぞれの間を結ぶ線分を追加）
        /// </summary>
        /// <param name="ptNext"></param>
        /// <param name="segment"></param>
        private IList<Segment> OuterBridgeSegment(Transaction tr, Database db, Matrix3d ucs, Point3d ptNext, List<Segment> arySegOuter,
            ConnectSegment segment, long pageNodeId)
        {
            //基準座標から近い場所を補正
            var ptModify = arySegOuter.First().GetFromPoint();
            // Picks the outer end point nearest ptNext as ptModify, replacing only on a strictly
            // shorter distance, so ties keep the earlier candidate. modifySeg owns that point and
            // lends its wire number to any new segment. Example: with ptNext (0,10) and outer ends
            // (3,10) and (0,12), the distances are 3 and 2, so ptModify is (0,12).
            var maxLength = ptModify.DistanceTo(ptNext); 
            var modifySeg = arySegOuter.First(); // 最近距離線分
            var dealOuterSegments = new List<Segment>(); // 返却値: 作成されたセグメント

            bool isModifyFrom = true; 
            if (maxLength > arySegOuter.First().GetToPoint().DistanceTo(ptNext))
            {
                ptModify = arySegOuter.First().GetToPoint();
                maxLength = ptModify.DistanceTo(ptNext);
            }

            foreach (var seg in arySegOuter)
            {
                if (maxLength > seg.GetFromPoint().DistanceTo(ptNext))
                {
                    ptModify = seg.GetFromPoint();
                    maxLength = ptModify.DistanceTo(ptNext);
                    modifySeg = seg;
                    isModifyFrom = true;
                }
                if (maxLength > seg.GetToPoint().DistanceTo(ptNext))
                {
                    ptModify = seg.GetToPoint();
                    maxLength = ptModify.DistanceTo(ptNext);
                    modifySeg = seg;
                    isModifyFrom = false;
                }
            }
            SystemManager.Instance.LOGGER.InfoFormat("一番近いセグメント[{0} ({1},{2})-({3},{4})]",
                modifySeg.Handle, modifySeg.GetFromPoint().X, modifySeg.GetFromPoint().Y, modifySeg.GetToPoint().X, modifySeg.GetToPoint().Y);


            // 不要重複セグメントを削除
            var newseg = new LineSegment3d(ptModify, ptNext);
            var connectedSeg = ConvertSegmentToLineSeg(segment);

            // The bridge from ptModify to ptNext is used only when it is parallel or perpendicular
            // to the connection's predicted line; otherwise an empty list returns.
            if (false == newseg.IsParallelTo(connectedSeg) &&
                false == newseg.IsPerpendicularTo(connectedSeg))
            {
                SystemManager.Instance.LOGGER.DebugFormat("平行、または直交でない場合は処理しない");
                return dealOuterSegments; //// 平行でも直交でもない場合は処理しない
            }

            var isAdd = true;
            // Other unmarked connection segments whose predicted line lies on the bridge are
            // absorbed. Their wire-number primary state passes to this connection, this
            // connection's IsMoveWireNo is cleared, and they are marked for deletion. If instead
            // the bridge lies on one of them, no bridge is added and the search stops.
            foreach (var con in _aryConnection)
            {
                var conseg = con as ConnectSegment;
                if (null == conseg) continue;
                if (true == IsDeleteSegment(conseg.Segment)) continue;
                if (conseg.Segment.Handle == segment.Segment.Handle) continue;

                var seg = ConvertSegmentToLineSeg(conseg);

                //// 重複セグメントを利用する場合
                if (true == IsInnerLineSeg(newseg, seg))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("重複削除セグメント[{0}]", conseg.Segment.Handle);

                    SetWireNoPrimary(tr, db, conseg.Segment, segment.Segment);

                    segment.IsMoveWireNo = false;

                    AddDeleteSegment(conseg.Segment);
                }
                else if (true == IsInnerLineSeg(seg, newseg))
                {
                    isAdd = false;
                    break;
                }
            }

            if (true == isAdd)
            {
                SystemManager.Instance.LOGGER.DebugFormat("セグメントの生成");
                var segSeg = segment.Segment.GetAsLineSegment3d();

                // レイアウト調整で発生する属性不整合を解消 2021/01/07
                var newseg2 = ConvertSegmentToLineSeg(segment);
                // There are three outcomes. If the predicted line equals the bridge in either
                // direction, nothing changes. If the connection's current line lies on the bridge,
                // the connection joins _moveConnecters so it moves whole. Otherwise a new segment
                // is created, unless a moved segment will end exactly on the bridge's two points.
                if ((newseg2.StartPoint.IsEqualTo(newseg.StartPoint) && newseg2.EndPoint.IsEqualTo(newseg.EndPoint))
                    || (newseg2.StartPoint.IsEqualTo(newseg.EndPoint) && newseg2.EndPoint.IsEqualTo(newseg.StartPoint)))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("同一点のセグメントのため調整せず[{0}]", segment.Segment.Handle);
                }
                else if (true == IsInnerLineSeg(newseg, segSeg))
                {
                    // 端点を調整
                    KeyValuePair<Point3d, Point3d> pair;
                    if (isModifyFrom)
                    {
                        pair = new KeyValuePair<Point3d, Point3d>(ptModify, ptNext);
                    }
                    else
                    {
                        pair = new KeyValuePair<Point3d, Point3d>(ptNext, ptModify);
                    }

                    SystemManager.Instance.LOGGER.DebugFormat("端点調整セグメント[{0}]({1})", segment.Segment.Handle, isModifyFrom ? "始点側" : "終点側");

                    _moveConnecters.Add(segment.Segment.Handle);
                }
                else
                {
                    // 新しいセグメントを生成
                    foreach (var symbol in _arySymbol)
                    {
                        var seg = symbol as Segment;
                        if (null != seg)
                        {
                            Point3d ptFrom = seg.GetFromPoint().TransformBy(PreviewMatrix);
                            Point3d ptTo = seg.GetToPoint().TransformBy(PreviewMatrix);

                            // Both directions are compared because a moved segment may run either
                            // way between the two points.
                            if (true == ptFrom.IsEqualTo(ptModify) &&
                                true == ptTo.IsEqualTo(ptNext))
                            {
                                isAdd = false;
                            }

                            if (true == ptFrom.IsEqualTo(ptNext) &&
                                true == ptTo.IsEqualTo(ptModify))
                            {
                                isAdd = false;
                            }
                        }
                    }

                    if (true == isAdd)
                    {
                        // The new segment runs from ptModify to ptNext on the given page, takes
                        // modifySeg's wire number, and is saved before being returned.
                        var aryNewSegment = Segment.CreateSegment(tr, db, ucs, ptModify, ptNext, pageNodeId);

                        SetWireNoInfo(tr, db, modifySeg, aryNewSegment);

                        // 新規生成セグメントの保存
                        aryNewSegment.AppSave(tr, db);
                        dealOuterSegments.Add(aryNewSegment);

                        SystemManager.Instance.LOGGER.DebugFormat("新セグメント作成[{0}]", aryNewSegment.Handle);
                    }
                }
            }

            return dealOuterSegments;
        }



        /// <summary>
        /// 線番情報の設定
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="form"></param>
        /// <param name="to"></param>
        private void SetWireNoInfo(Transaction tr, Database db, Segment form, Segment to)
        {
            // Copies the wire-number symbol reference from form to to when form has a handle and
            // the symbol loads. A target marked for deletion is refused with a log entry, and
            // nothing happens when form has no wire number.
            SystemManager.Instance.LOGGER.DebugFormat("線番の設定 セグメント[{0}] ---> セグメント[{1}]", form.Handle, to.Handle);

            if (true == IsDeleteSegment(to))
            {
                SystemManager.Instance.LOGGER.FatalFormat("削除されているセグメントに設定しようとしました。[{0}]", to.Handle);
                return;
            }

            // 線番
            var wireNoHandle = form.GetWireNoSymbolHandle();
            if (!string.IsNullOrEmpty(wireNoHandle))
            {
                var wireNo = new WireNoSymbol(wireNoHandle);
                // The target is saved only when the symbol loads; a failed load leaves the target
                // untouched.
                if (wireNo.AppLoad(tr, db))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("線番の設定 線番[{0}]({1})", wireNo.Handle, wireNo.GetWireNo(null));
                    to.SetWireNoSymbol(tr, db, wireNo);
                    to.AppSave(tr, db);
                }
            }
        }

        /// <summary>
        /// 線番のプライマリの設定
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        private void SetWireNoPrimary(Transaction tr, Database db, Segment from, Segment to)
        {
            // Every caller passes the segment about to be marked for deletion as from and the
            // survivor as to. If from has no wire number, nothing changes. If to has none, it
            // first receives from's symbol and then the primary flag.
            SystemManager.Instance.LOGGER.Info("線番のプライマリの設定");

            if (true == IsDeleteSegment(to))
            {
                SystemManager.Instance.LOGGER.FatalFormat("削除されているセグメントに設定しようとしました。[{0}]", to.Handle);
                return;
            }


            //// 線番（コピー前に存在チェック終わっている）
            var fromWireNoHandle = from.GetWireNoSymbolHandle();
            if (!string.IsNullOrEmpty(fromWireNoHandle))
            {
                var toWireNoHandle = to.GetWireNoSymbolHandle();
                if (!string.IsNullOrEmpty(toWireNoHandle))
                {
                    // When both segments carry the same symbol, only the primary flag is copied.
                    // Different symbols are logged and left as they are.
                    if (fromWireNoHandle == toWireNoHandle)
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("線番の設定 線番[{0}]", toWireNoHandle);
                        to.IsWireNoPrimary = from.IsWireNoPrimary;
                        to.AppSave(tr, db);
                        return;
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.FatalFormat("異なる線番のため、設定できませんでした。From[セグメント:{0} / 線番:{1}] -> To[セグメント:{2} / 線番:{3}]",
                            from.Handle, fromWireNoHandle, to.Handle, toWireNoHandle);
                        return;
                    }
                }
                else
                {
                    SetWireNoInfo(tr, db, from, to);
                    to.IsWireNoPrimary = from.IsWireNoPrimary;
                    to.AppSave(tr, db);
                }
            }
        }

        /// <summary>
        /// 線分の補完
        /// （新しい線分が移動している線分の端点を含まない場合に、
        /// 新しい線分と、移動線分と、繋がっている線分と、移動線分、それぞれの間を結ぶ線分を追加）
        /// </summary>
        /// <param name="ptNext"></param>
        /// <param name="aryLenConSeg"></param>
        private IList<Segment> BridgeSegment(Transaction tr, Database db, Matrix3d ucs, Point3d ptNext, ConnectSegment segment, List<KeyValuePair<double, List<ConnectSegment>>> aryLenConSeg, long pageNodeId)
        {
            // Works on the farthest distance group of hits. If one of its segments passes through
            // ptNext with ptNext not at an end, that segment is split there and the unmarked
            // pieces are returned. Otherwise the group's first connection is used. A single
            // parallel segment has its nearer end extended to ptNext. A single non-parallel
            // segment, or several segments, get a new segment from the connection point to ptNext
            // carrying that segment's wire number.
            SystemManager.Instance.LOGGER.InfoFormat("セグメント補完処理 判定セグメント[{0}]", segment.Segment.Handle);
            //新しい線分が移動しているセグメントの線分の端点を含まない場合に、新しい線分を追加する対処

            var ary = new List<Segment>();

            ConnectSegment conseg = aryLenConSeg.Last().Value.Find(s => {
                if (true == s.Segment.GetFromPoint().IsEqualTo(ptNext)) return false;
                if (true == s.Segment.GetToPoint().IsEqualTo(ptNext)) return false;
                if (false == s.Segment.IsOn(ptNext)) return false;

                return true;
            });


            if (conseg != null)
            {
                ////// セグメント分割
                SystemManager.Instance.LOGGER.DebugFormat("セグメント分割 [{0}]", conseg.Segment.Handle);
                var splits = conseg.Segment.Split(tr, db, ucs, ptNext, true); // 交点がセグメント長に微妙にかかる場合、出来ない場合あり
                foreach (var split in splits)
                {
                    if (false == IsDeleteSegment(split))
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("   分割後[{0}]", split.Handle);
                        split.AppSave(tr, db);
                        ary.Add(split);
                    }
                }
            }
            else
            {
                var conseg1 = aryLenConSeg.Last().Value.First();
                if (aryLenConSeg.Last().Value.Count == 1)
                {
                    if (false == IsDeleteSegment(conseg1.Segment))
                    {
                        ////线加长
                        SystemManager.Instance.LOGGER.DebugFormat("セグメント延長 [{0}]", conseg1.Segment.Handle);

                        //判定值等しくない = 不平行
                        if(conseg1.GetDirection().IsParallelTo(segment.GetDirection()) == false)
                        {
                            SystemManager.Instance.LOGGER.FatalFormat("延長するセグメントが平行でない。[{0}] <--> [{1}]", 
                                segment.Segment.Handle, conseg1.Segment.Handle);

                            var split = Segment.CreateSegment(tr, db, ucs, conseg1.ConnectPoint, ptNext, pageNodeId);

                            SetWireNoInfo(tr, db, conseg1.Segment, split);
                            // 新規生成セグメントの保存
                            split.AppSave(tr, db);

                            SystemManager.Instance.LOGGER.Info("セグメント補完処理 end");

                            return ary;
                        }


                        // Example: ptNext (0,10) and a segment (0,-3)-(0,4). The to end is nearer
                        // (6 against 13), so it becomes (0,10) and the segment becomes
                        // (0,-3)-(0,10). Only the chosen end is passed; the other argument is
                        // null.
                        if (ptNext.DistanceTo(conseg1.Segment.GetFromPoint()) < ptNext.DistanceTo(conseg1.Segment.GetToPoint()))
                        {
                            conseg1.Segment.SetPoints(tr, db, ptNext, null);
                            SystemManager.Instance.LOGGER.DebugFormat("From側の延長 [{0}]({1},{2})", conseg1.Segment.Handle, ptNext.X, ptNext.Y);
                        }
                        else
                        {
                            conseg1.Segment.SetPoints(tr, db, null, ptNext);
                            SystemManager.Instance.LOGGER.DebugFormat("To側の延長 [{0}]({1},{2})", conseg1.Segment.Handle, ptNext.X, ptNext.Y);
                        }

                        var lenght = conseg1.Segment.GetLength();
                        conseg1.Segment.AppSave(tr, db);

                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("セグメント延長 削除されたセグメントなので処理しない[{0}]", conseg1.Segment.Handle);
                    }
                }
                else
                {
                    //// 線分補完　交点が無い場合　（交点が１つの場合の線長処理より前）
                    // 交点ではなく、線分を補完
                    var aryNewSegment = Segment.CreateSegment(tr, db, ucs, conseg1.ConnectPoint, ptNext, pageNodeId);

                    // Several segments share the farthest distance, so instead of stretching one
                    // of them, a new segment links the first one's connection point to ptNext and
                    // takes its wire number.
                    SetWireNoInfo(tr, db, conseg1.Segment, aryNewSegment);

                    // 新規生成セグメントの保存
                    aryNewSegment.AppSave(tr, db);
                    SystemManager.Instance.LOGGER.DebugFormat("セグメント生成 [{0}]({1},{2}) -> ({3},{4})", aryNewSegment.Handle,
                        aryNewSegment.GetFromPoint().X, aryNewSegment.GetFromPoint().Y, aryNewSegment.GetToPoint().X, aryNewSegment.GetToPoint().Y);

                    ary.Add(aryNewSegment);
                }
            }

            SystemManager.Instance.LOGGER.Info("セグメント補完処理 end");


            return ary;
        }

        /// <summary>
        /// 線分の交点を計算
        /// </summary>
        private bool GetIsOnSegment(LineSegment3d line, Point3d ptCon, Segment segment, bool isFrom, ref List<KeyValuePair<double,List<ConnectSegment>>> aryLenConSeg)
        {
            // Records a segment end point that lies on line but not at either of line's ends,
            // grouped by its distance from ptCon. Distances judged equal by
            // MathUtility.IsEqualRealPoint share one group, and the entry stores the tested end
            // point as ConnectPoint. Returns true only for such interior points; a point at one of
            // line's ends returns false and is not recorded.
            Point3d pt = isFrom ? segment.GetFromPoint() : segment.GetToPoint();

            bool isOn = false;
            if (true == line.IsOn(pt))
            {
                isOn = true;

                if (line.StartPoint.IsEqualTo(pt) || line.EndPoint.IsEqualTo(pt))
                {
                    return false;
                }

                var len = ptCon.DistanceTo(pt);

                SystemManager.Instance.LOGGER.DebugFormat("交点   セグメント={0}[{1:f3},{2:f3}]({3}) -> {4:f3}",
                    segment.Handle, pt.X, pt.Y, 0, len);

                if (!aryLenConSeg.Exists(r => MathUtility.IsEqualRealPoint(r.Key, len)))
                {
                    aryLenConSeg.Add(new KeyValuePair<double, List<ConnectSegment>>(len, new List<ConnectSegment>()));
                }
                var pair = aryLenConSeg.Find(r => MathUtility.IsEqualRealPoint(r.Key, len));
                pair.Value.Add(new ConnectSegment()
                {
                    Segment = segment,
                    ConnectIndex = (short)ConnectionIndex.From,
                    ConnectPoint = pt
                });
            }

            return isOn;
        }


        /// <summary>
        /// Sampler callback passed to Editor.Drag; it only forwards to MovePreview, which updates
        /// PreviewMatrix on each sample.
        /// </summary>
        private SamplerStatus ape(Point3d pt, ref Matrix3d mat)
        {
            return MovePreview(pt, ref mat);
        }
    }
}
