/*
 * Provides two editor commands: one draws jump symbols where a wire line passes over other wire
 * lines, and one flips those symbols. Helpers keep jump segments linked to their neighbours.
 * JumpSymbol repeatedly asks for an upper wire and finds the wire lines that cross it away from
 * their endpoints. It lets the user confirm lower wires from that set, then splits the upper wire
 * at each crossing and bridges each gap with an arc registered as a jump segment. A second
 * transaction, started after the first commits, walks the chain of connected parallel segments and
 * sets each interior jump segment's from and to references. RefreshReferenceHandle does the same
 * relinking for the jump segments it finds among model-space lines and arcs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.PageObject;

namespace EVNETO.Command
{
    /// <summary>
    /// Page command whose methods share the Segment line filter. OnCommand drives the
    /// split-and-bridge flow through SelectUnderLines and CreateJumpSegment. The public static
    /// helpers take every input as a parameter.
    /// </summary>
    class CmdJumpSymbol : PageCommand
    {
        // エンティティ選択時のフィルタ
        private readonly SelectionFilter SegmentLineFilter = new SelectionFilter(new TypedValue[]
        {
            new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(Line)).DxfName),
            new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name)
        });

        /// <summary>
        /// ジャンプシンボル配置コマンド
        /// </summary>
        [CommandMethod("IJE", "JumpSymbol", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // 必要な情報が取得できなかった場合
            if (!Init()) { return; }

            // 処理対象ドキュメントの取得
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // 処理対象データベースの取得
            Database db = doc.Database;

            // コマンドライン処理のインスタンスを取得
            Editor editor = doc.Editor;

            // UCSリセッター
            using (new UCSReseter(editor))
            {
                // 現在のページIDを取得
                long pageNodeId = CurrentPageTransaction.PageNodeId;

                // ジャンプ円の半径を取得
                double jumpSymbolRadius = _pageInfo.StyleType.JumpSymbolRadius;

                // Each pass handles one upper wire. Only Cancel at this prompt, or an unconfirmed
                // lower-wire prompt, leaves the loop; any other non-OK status prompts again.
                while (true)
                {
                    PromptSelectionOptions option = new PromptSelectionOptions();
                    // SingleOnly makes one pick end the prompt, so one upper wire is taken per
                    // pass.
                    option.SingleOnly = true;
                    option.MessageForAdding = "\n上側の配線を選択:";
                    // The shared filter admits only Line entities carrying the Segment extended
                    // data, so arcs, including jump arcs, cannot be picked as the upper wire.
                    PromptSelectionResult psr = editor.GetSelection(option, SegmentLineFilter);

                    if (psr.Status == PromptStatus.Cancel)
                    {
                        // エスケープされた場合
                        break;
                    }
                    else if (psr.Status == PromptStatus.OK)
                    {
                        // 線分情報を取得
                        ObjectId[] ids = psr.Value.GetObjectIds();

                        // An empty result goes back to the prompt rather than ending the command.
                        if (ids == null || ids.Length == 0) { continue; }
                        ObjectId idTop = ids.First();
                        ObjectId[] underLines;

                        // 下側の配線を選択
                        underLines = SelectUnderLines(doc, pageNodeId, idTop);
                        // Null means the lower-wire prompt was not confirmed, which ends the
                        // command. When no crossing wire exists an empty array comes back instead,
                        // so CreateJumpSegment finds no crossing points, discards its transaction
                        // and the loop goes on.
                        if (underLines == null) { break; }
                        CreateJumpSegment(doc, pageNodeId, idTop, underLines, jumpSymbolRadius);
                    }
                }
            }
        }

        /// <summary>
        /// Collects lines crossing the upper wire with a crossing-window selection over its
        /// bounding box and keeps those HasIntersect accepts. It then lets the user pick only among
        /// them through a handle filter.
        /// </summary>
        private ObjectId[] SelectUnderLines(Document doc, long pageNodeId, ObjectId idTop)
        {

            // 処理対象データベースの取得
            Database db = doc.Database;

            // コマンドライン処理のインスタンスを取得
            Editor editor = doc.Editor;

            // 返却用の配線IDリスト
            var emptyRet = new List<ObjectId>();

            // 線分情報を取得
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // This transaction only supplies the upper Line for extents, intersection tests
                // and highlighting, and is never committed.
                Line topLine = tr.GetObject(idTop, OpenMode.ForRead) as Line;

                // 交差選択から上側の配線の線分上に重なる線分を取得
                Extents3d ext = topLine.GeometricExtents;
                List<ObjectId> underLines = null;
                // The box spans the line's extents, so for a diagonal wire it also catches lines
                // near the wire but not on it; the HasIntersect filter drops those.
                var result = editor.SelectCrossingWindow(ext.MinPoint, ext.MaxPoint, SegmentLineFilter);
                if (result.Status == PromptStatus.OK)
                {
                    underLines = result.Value.GetObjectIds()
                        .Where(id => HasIntersect(topLine, id)).ToList();
                    // The upper wire lies inside its own window, so it is removed in case it
                    // passed the filter.
                    underLines.Remove(topLine.ObjectId);
                }

                // Reached both when the window selection fails and when no true crossing remains.
                if (underLines == null || underLines.Count == 0)
                {
                    editor.WriteMessage("\n交差する配線が見つかりません。");
                    return emptyRet.ToArray();
                }

                // 選択セットから下側の配線を取得
                List<TypedValue> typedValues = new List<TypedValue>();
                typedValues.AddRange(SegmentLineFilter.GetFilter());
                // Each candidate becomes a handle condition appended after the Line and app-name
                // conditions, so the second prompt can only add lines found to cross. For example,
                // three candidates give <OR, three handle entries and OR>, while a single
                // candidate needs no grouping.
                var typedValuesIds = underLines.Select(id => new TypedValue((int)DxfCode.Handle, id.Handle)).ToList();
                if (typedValuesIds.Count > 1)
                {
                    typedValuesIds.Insert(0, new TypedValue((int)DxfCode.Operator, "<OR"));
                    typedValuesIds.Add(new TypedValue((int)DxfCode.Operator, "OR>"));
                }
                typedValues.AddRange(typedValuesIds);

                // 基準線をハイライト表示
                topLine.Highlight();
                // No SingleOnly here, so several lower wires can be added and removed before
                // confirming.
                PromptSelectionOptions downOption = new PromptSelectionOptions();
                downOption.MessageForAdding = "\n下側の配線を選択:";
                downOption.MessageForRemoval = "\n下側の配線を除外:";
                PromptSelectionResult psrDown = editor.GetSelection(downOption, new SelectionFilter(typedValues.ToArray()));

                // 基準線のハイライトを解除
                topLine.Unhighlight();

                // Any status other than OK, including Cancel, returns null, which the caller
                // treats as the end of the command.
                if (psrDown.Status != PromptStatus.OK) { return null; }

                return psrDown.Value.GetObjectIds();
            }
        }

        /// <summary>
        /// ジャンプ線分の作成
        /// </summary>
        private ObjectId[] CreateJumpSegment(Document doc, long pageNodeId, ObjectId idTopLine, ObjectId[] underLines, double radius)
        {
            // 処理対象データベースの取得
            Database db = doc.Database;

            // コマンドライン処理のインスタンスを取得
            Editor editor = doc.Editor;

            // 返却用のジャンプシンボル円ID
            var ret = new List<ObjectId>();

            // Collects crossings, splits the upper wire, adds jump arcs and registers jump
            // segments. The transaction is committed only if at least one usable crossing exists.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 基準要素
                Line topLine = tr.GetObject(idTopLine, OpenMode.ForRead) as Line;

                // 交差部分の情報を取得
                List<Point3d> crossPoints = new List<Point3d>();
                foreach (ObjectId id in underLines)
                {
                    Line line = tr.GetObject(id, OpenMode.ForRead) as Line;
                    Point3dCollection intersectionPoints = new Point3dCollection();
                    // OnBothOperands keeps only points lying on both finite lines.
                    topLine.IntersectWith(line, Intersect.OnBothOperands, intersectionPoints, IntPtr.Zero, IntPtr.Zero);
                    if (intersectionPoints.Count == 0) { continue; }
                    foreach (Point3d ip in intersectionPoints)
                    {
                        // Crossings at the upper wire's own endpoints are skipped because no gap
                        // can be cut there. Unlike HasIntersect, the lower wire's endpoints are
                        // not checked here.
                        if (MathUtility.IsEqualPoint3d(ip, topLine.StartPoint) || MathUtility.IsEqualPoint3d(ip, topLine.EndPoint)) { continue; }
                        crossPoints.Add(ip);
                    }
                }

                // With no usable crossing the method returns before Commit, so the transaction is
                // discarded and the drawing is unchanged.
                if (crossPoints.Count == 0) { return underLines.ToArray(); }

                // 交差点を基準線の原点側で近い順に並び替え
                crossPoints.Sort(new Comparison<Point3d>((a, b) =>
                {
                    // Sorting by the upper line's parameter orders crossings from its start toward
                    // its end. The splitting loop relies on this: after each split, the remaining
                    // upper segment starts past the crossing just handled.
                    double paraA = topLine.GetParameterAtPoint(a);
                    double paraB = topLine.GetParameterAtPoint(b);
                    double para = paraA - paraB;
                    if (para < 0) { return -1; }
                    if (para > 0) { return 1; }
                    return 0;
                }));

                // The upper line is loaded as a Segment so it can be shortened in place and hand
                // its wire-number symbol and layer to the new pieces.
                Segment top = new Segment(idTopLine, pageNodeId);
                top.AppLoad(tr, db);

                // 配線構成記号も取得
                WireNoSymbol wireNo = top.GetWireNoSymbol(tr, db);

                // 切り離しの線分を作図
                List<ObjectId> jumpIds = new List<ObjectId>();
                // Receives the pieces in wire order so each jump arc can later be paired with the
                // pieces on either side of its gap.
                List<Segment> segments = new List<Segment>();
                foreach (var crossPoint in crossPoints)
                {
                    // 交差点にジャンプシンボル作成
                    Circle jumpSymbol = new Circle();
                    // This circle only finds where a jump of this radius cuts the upper wire; it
                    // is never added to the database.
                    jumpSymbol.Normal = Vector3d.ZAxis;
                    jumpSymbol.Center = crossPoint;
                    jumpSymbol.Radius = radius;

                    // 基準線と交差している箇所をトリムする
                    Point3dCollection trimPoints = new Point3dCollection();
                    // The circle is centred on a point of the line, so two hits are the gap ends,
                    // one radius either side of the crossing.
                    jumpSymbol.IntersectWith(topLine, Intersect.OnBothOperands, trimPoints, IntPtr.Zero, IntPtr.Zero);

                    // Fewer than two hits occur when the crossing lies within one radius of an end
                    // of the upper wire; such a crossing gets neither a split nor a jump.
                    if (trimPoints.Count == 2)
                    {
                        Point3d p1 = trimPoints[0];
                        Point3d p2 = trimPoints[1];
                        // p1 is made the hit nearer the upper wire's start, so p1 closes the piece
                        // before the gap and p2 opens the piece after it.
                        if (topLine.GetParameterAtPoint(p1) > topLine.GetParameterAtPoint(p2))
                        {
                            p1 = trimPoints[1];
                            p2 = trimPoints[0];
                        }

                        // 配線分割

                        // 始点から交点までの線分を作成
                        Point3d startPoint = top.GetFromPoint();
                        // Both points are read before SetPoints changes the segment, so startPoint
                        // is the start of whatever remains of the upper wire after earlier splits.
                        Point3d endPoint = top.GetToPoint();

                        // 基準線の終点と交点2を結び直して交点2から終点の配線を作成
                        top.SetPoints(tr, db, p2, endPoint);

                        // 作成
                        Segment post = Segment.CreateSegment(tr, db, editor.CurrentUserCoordinateSystem, startPoint, p1, top.PageNodeId);

                        // 配線構成記号引継ぎ
                        post.SetWireNoSymbol(tr, db, wireNo);

                        // レイヤ引継ぎ
                        post.Layer = top.Layer;

                        // 保存
                        post.AppSave(tr, db);

                        // Removing and re-adding top keeps it last, after each new piece in order.
                        // With two crossings the list is post1, post2, top: post1 runs from the
                        // start to the first gap, post2 between the gaps, and top from the second
                        // gap to the end.
                        segments.Remove(top);
                        segments.Add(post);
                        segments.Add(top);

                        // ジャンプ円作成
                        Arc jump = new Arc();
                        // The arc copies the circle's centre, normal and radius, so its ends fall
                        // on p1 and p2.
                        jump.Center = jumpSymbol.Center;
                        jump.Normal = jumpSymbol.Normal;
                        jump.Radius = jumpSymbol.Radius;
                        jump.StartAngle = jumpSymbol.GetParameterAtPoint(p1); // p1から配線方向に円周上を描く
                        jump.EndAngle = jumpSymbol.GetParameterAtPoint(p2);
                        // Layer and colour follow the upper line, but the wire-number symbol's
                        // colour takes precedence when one exists.
                        jump.LayerId = topLine.LayerId;
                        jump.Color = topLine.Color;

                        // 配線構成記号がある場合はその色を使用
                        if (wireNo != null)
                        {
                            jump.Color = wireNo.CadWireColor;
                        }

                        // ジャンプ円が下向きの場合は角度を下から
                        var yUnitVector = new Vector3d(0, -1, 0);
                        // With the Z axis as reference, this is the counterclockwise angle from
                        // straight down to the wire direction p1→p2, in the range 0 to 2π.
                        var angle = yUnitVector.GetAngleTo(p2 - p1, Vector3d.ZAxis);
                        if (angle > 0)
                        {
                            // Angles in (0, π] swap start and end. A horizontal wire drawn left to
                            // right gives π/2, so the counterclockwise arc runs from p2 on the
                            // right to p1 on the left, bulging up. Drawn right to left it gives
                            // 3π/2, so there is no swap, and the arc from p1 on the right also
                            // bulges up.
                            if (MathUtility.IsEqualReal(angle, Math.PI, 0.0001) || angle < Math.PI)
                            {
                                jump.StartAngle = jumpSymbol.GetParameterAtPoint(p2);
                                jump.EndAngle = jumpSymbol.GetParameterAtPoint(p1);
                            }
                        }
                        // Appending to the record that owns the upper line puts the arc in the
                        // same space as the wire.
                        var closeSpace = tr.GetObject(topLine.OwnerId, OpenMode.ForWrite) as BlockTableRecord;
                        ObjectId idJump = closeSpace.AppendEntity(jump);
                        tr.AddNewlyCreatedDBObject(jump, true);
                        // Only arcs actually created are recorded, so once any exists jumpIds is
                        // one shorter than segments.
                        jumpIds.Add(idJump);

                        // The circle was never added to the database, so it is disposed here.
                        jumpSymbol.Dispose();
                    }
                }

                // Jump k bridges segments[k] and segments[k+1], the pieces either side of its gap.
                // With two jumps, jump 0 links post1 and post2, and jump 1 links post2 and top.
                int count = 0;
                foreach (var jumpId in jumpIds)
                {
                    ret.Add(jumpId);

                    var post = segments[count];
                    var pre = segments[count + 1];

                    // Registers the arc as a jump segment between its two neighbouring pieces,
                    // then saves it.
                    Segment jump = Segment.CreateJumpSegment(jumpId, post, pre);
                    jump.AppLoad(tr, db);
                    jump.AppSave(tr, db);
                    count++;
                }

                // The relinking below uses a separate transaction started after this commit, so it
                // reads the saved pieces and arcs.
                tr.Commit();
            }

            // ジャンプ線分の始点と終点を配線に紐づける
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The upper wire is loaded again because the committed transaction changed it.
                Segment top = new Segment(idTopLine, pageNodeId);
                top.AppLoad(tr, db);

                EditorWireCreator wireCreator = new EditorWireCreator(tr, db, editor, pageNodeId, DwgInfoUtils.GetLockLayersFilterString(doc.Database));

                // 参照ハンドル書き換え
                UpdateReferenceHandle(tr, db, new List<Segment>() { top }, wireCreator);

                tr.Commit();
            }

            // Holds the ids of the jump arcs created in this call.
            return ret.ToArray();
        }

        /// <summary>
        /// ジャンプ線分の始点と終点を配線に紐づける
        /// ジャンプ図形をコマンドで描いて最後に確定したときに呼ぶこと
        /// </summary>
        /// <param name="segments"> 更新する線分、ジャンプ線分かどうかは内部でチェックするので渡すのはすべての線分で考える </param>
        public static void UpdateReferenceHandle(Transaction tr, Database db, IEnumerable<Segment> segments, EditorWireCreator wireCreator)
        {
            // Distinct stops a segment passed twice from being processed twice. Each segment's
            // chain is rebuilt, and each interior jump segment gets its from and to set to its two
            // neighbours.
            foreach (var seg in segments.Distinct())
            {
                var wires = GetConnectedWires(seg, wireCreator);
                // A chain shorter than three has no member with neighbours on both sides, and the
                // chain's ends are never relinked.
                if (wires.Count >= 3)
                {
                    for (int i = 1; i < wires.Count - 1; i++)
                    {
                        Segment item = wires[i];
                        if (item.IsJumpSegment)
                        {
                            item.SetFromSegment(wires[i - 1]);
                            item.SetToSegment(wires[i + 1]);
                            item.AppSave(tr, db);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Relinks all the jump segments found on the page in one transaction, using the same
        /// interior-member rule as UpdateReferenceHandle.
        /// </summary>
        public static void RefreshReferenceHandle(long pageNodeId, Document doc)
        {
            Database db = doc.Database;
            Editor editor = doc.Editor;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                List<Segment> jumpSegments = new List<Segment>();
                foreach (Entity ent in DwgInfoUtils.IterateModelSpace(tr, db, true))
                {
                    // Only lines and arcs are tried. A segment is kept only if it loads, is not
                    // flagged deleted and is a jump segment.
                    if (ent is Line || ent is Arc)
                    {
                        Segment seg = new Segment(ent.ObjectId, pageNodeId);
                        if (seg.AppLoad(tr, db) && !seg.IsDeleted && seg.IsJumpSegment)
                        {
                            jumpSegments.Add(seg);
                        }
                    }
                }

                EditorWireCreator wireCreator = new EditorWireCreator(tr, db, editor, pageNodeId, DwgInfoUtils.GetLockLayersFilterString(db));
                List<List<Segment>> connectedListList = new List<List<Segment>>();
                foreach (var jmpSeg in jumpSegments)
                {
                    // A jump segment already in an earlier chain is skipped, so a chain holding
                    // several jumps is processed once.
                    if (connectedListList.SelectMany(x => x).Contains(jmpSeg)) { continue; }
                    connectedListList.Add(GetConnectedWires(jmpSeg, wireCreator));
                }

                foreach (var wires in connectedListList)
                {
                    if (wires.Count >= 3)
                    {
                        for (int i = 1; i < wires.Count - 1; i++)
                        {
                            Segment item = wires[i];
                            if (item.IsJumpSegment)
                            {
                                item.SetFromSegment(wires[i - 1]);
                                item.SetToSegment(wires[i + 1]);
                                item.AppSave(tr, db);
                            }
                        }
                    }
                }

                tr.Commit();
            }
        }


        /// <summary>
        /// 指定の線分が選択線分と線分上で交差しているかを判定
        /// </summary>
        /// <param name="idUnder"> 交差しているかを判定する対象の線分 </param>
        /// <returns> 交差していればtrue </returns>
        private bool HasIntersect(Line topLine, ObjectId idUnder)
        {
            // A missing line or an invalid id returns false, which drops that id from the
            // candidates.
            if (topLine == null || !idUnder.IsValid) { return false; }

            int count = 0;
            // Each call opens its own transaction on the id's database and closes it without
            // committing, since nothing is written.
            using (Transaction tr = idUnder.Database.TransactionManager.StartTransaction())
            {
                Line underLine = tr.GetObject(idUnder, OpenMode.ForRead) as Line;
                if (underLine == null) { return false; }
                Point3dCollection intersectionPoints = new Point3dCollection();
                topLine.IntersectWith(underLine, Intersect.OnBothOperands, intersectionPoints, IntPtr.Zero, IntPtr.Zero);

                foreach (Point3d ip in intersectionPoints)
                {
                    // 端点同士で交差している場合は交差無しとみなす
                    if (MathUtility.IsEqualPoint3d(ip, topLine.StartPoint) || MathUtility.IsEqualPoint3d(ip, topLine.EndPoint)) { continue; }
                    // The lower wire's endpoints are excluded too, so a line that only touches the
                    // upper wire with its end, as at a T-junction, is not offered as a lower wire.
                    if (MathUtility.IsEqualPoint3d(ip, underLine.StartPoint) || MathUtility.IsEqualPoint3d(ip, underLine.EndPoint)) { continue; }
                    count++;
                }
            }

            return count > 0;
        }

        /// <summary>
        /// 指定の線分に接続している配線を、端点側から順にリストにして返す。
        /// </summary>
        public static List<Segment> GetConnectedWires(Segment seg, EditorWireCreator wireCreator)
        {
            // Starts from the segments the wire creator reports for seg's wire, minus seg itself.
            // The walks consume this pool, so a segment joins at most one side.
            var wires = wireCreator.GetWire(seg).OfType<Segment>().ToList();
            wires.Remove(seg);

            // Walks from startPt while exactly one remaining segment has an endpoint there and
            // passes IsParalle against seg, then continues from that segment's other end. A
            // branch, a dead end or a non-parallel piece stops the walk.
            Action<List<Segment>, Point3d> goStart = (connWires, startPt) =>
            {
                while (true)
                {
                    var filterWire = wires.Where(s => MathUtility.IsEqualPoint3d(s.GetFromPoint(), startPt) || MathUtility.IsEqualPoint3d(s.GetToPoint(), startPt));
                    if (filterWire.Count() == 1)
                    {
                        var item = filterWire.First();
                        if (!item.IsParalle(seg)) { break; }
                        connWires.Add(item);
                        wires.Remove(item);
                        // Moves to whichever end of the found segment was not the point just
                        // matched.
                        startPt = MathUtility.IsEqualPoint3d(item.GetFromPoint(), startPt) ? item.GetToPoint() : item.GetFromPoint();
                    }
                    else
                    {
                        break;
                    }
                }
            };

            // Take a wire split into A, J, B, with A at J's from-point and B at its to-point.
            // Walking from the from-point gives [A], walking from the to-point gives [B], and the
            // result is A, J, B.
            List<Segment> startSide = new List<Segment>();
            var startPoint = seg.GetFromPoint();
            goStart(startSide, startPoint);

            List<Segment> endSide = new List<Segment>();
            startPoint = seg.GetToPoint();
            goStart(endSide, startPoint);

            // Reversing the start side makes the list run from the far end of the from side,
            // through seg, to the far end of the to side.
            startSide.Reverse();
            startSide.Add(seg);
            startSide.AddRange(endSide);
            return startSide;
        }

        /// <summary>
        /// Lets the user pick arcs one at a time and flips each to the other side of its wire.
        /// </summary>
        [CommandMethod("IJE", "FlipJumpSymbol", CommandFlags.Modal)]
        public void FlipJumpSymbol()
        {
            // 必要な情報が取得できなかった場合
            if (!Init()) { return; }

            // 処理対象ドキュメントの取得
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // 処理対象データベースの取得
            Database db = doc.Database;

            // コマンドライン処理のインスタンスを取得
            Editor editor = doc.Editor;

            // エンティティ選択
            PromptSelectionOptions option = new PromptSelectionOptions();
            option.SingleOnly = true;
            option.MessageForAdding = "\nジャンプシンボルを選択:";
            // Matches Arc entities with the Segment extended data, so only arcs carrying segment
            // data can be picked.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof(Arc)).DxfName),
                new TypedValue((int) DxfCode.ExtendedDataRegAppName, typeof(Segment).Name)
            });
            // Only Cancel ends the loop; each confirmed pick is flipped in its own committed
            // transaction.
            while (true)
            {
                PromptSelectionResult psr = editor.GetSelection(option, filter);

                if (psr.Status == PromptStatus.Cancel)
                {
                    // エスケープされた場合
                    break;
                }
                else if (psr.Status == PromptStatus.OK)
                {
                    // 線分情報を取得
                    ObjectId[] ids = psr.Value.GetObjectIds();

                    if (ids == null || ids.Length == 0) { continue; }
                    ObjectId id = ids.First();

                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        Arc jump = tr.GetObject(id, OpenMode.ForWrite) as Arc;
                        double start = jump.StartAngle;
                        double end = jump.EndAngle;
                        // Arcs made by JumpSymbol end on a diameter, so swapping the angles of the
                        // counterclockwise arc yields the other half circle and moves the bump to
                        // the opposite side. Flipping twice restores it.
                        jump.StartAngle = end;
                        jump.EndAngle = start;
                        tr.Commit();
                    }
                }
            }
        }
    }
}
