/*
 * Two editor commands for wire segments on the active page. RefreshNodes runs RefreshAllNodes, and
 * the other command reuses it as its last step. RefreshAllNodes finds every entity that carries
 * extended data under the Segment type name. A WireNodeRenderer first redraws the nodes already on
 * the page and then renders nodes for the handles it found. CreateCrossNode asks the user for two
 * distinct, non-parallel wires and finds one intersection point, moving one curve's end onto it
 * when the wires do not meet. It splits each wire that does not already end there, saves the new
 * pieces and commits, then calls Init and refreshes all nodes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

using EVNETO.Common;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using EVNETO.Command.Helper;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdRefreshNodes : PageCommand
    {
        [CommandMethod("IJE", "RefreshNodes", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // When Init fails the command stops here, but Exit in the finally block still
                // runs.
                if (!Init()) return;

                RefreshAllNodes();

            }
            catch (Exception ex)
            {
                // Any exception is logged as fatal and shown to the user with the command name and
                // the exception message, so the command never throws back to the editor.
                SystemManager.Instance.LOGGER.Fatal("交点再描画", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "交点再描画", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        private void RefreshAllNodes()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var editor = doc.Editor;
            // The filter joins the lock-layer entries from DwgInfoUtils with the
            // registered-application name taken from the Segment type name. Only entities tagged
            // with that extended data are selected.
            var lockLayers = DwgInfoUtils.GetLockLayersFilterString(doc.Database);
            var filterList = new List<TypedValue>();
            filterList.AddRange(lockLayers);
            filterList.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name));
            var filter = new SelectionFilter(filterList.ToArray());
            // SelectAll uses the filter over the whole drawing without prompting the user.
            var selResult = editor.SelectAll(filter);

            //データベースから配線部品を取得して、ノードを再描画する
            var wireNodeRenderer = new WireNodeRenderer(_pageInfo, lockLayers, isSearchNext: true);

            //ページ中のノードを再描画
            var deleteCount = wireNodeRenderer.RefreshNodesInPage(doc);

            //作成されたノードをハンドルリストに保存
            var addCount = 0;
            // RefreshNodesInPage has already run before this check, so when nothing is selected
            // the page is still refreshed and the added count stays 0.
            if (selResult.Status == PromptStatus.OK && 0 < selResult.Value.Count)
            {
                // The renderer takes handles as strings rather than object ids.
                var handles = selResult.Value.GetObjectIds().Select(objId => objId.Handle.ToString());

                //ページ中のノードを再描画
                addCount = wireNodeRenderer.RenderNodes(doc, handles);
            }

            // The log records how many nodes were deleted by the page refresh and how many were
            // added from the selected segments.
            SystemManager.Instance.LOGGER.InfoFormat(@"交点再描画 : 削除={0}、追加={1}", deleteCount, addCount);
        }

        /// <summary>
        /// This command has no Init and Exit wrapper of its own; it calls Init only at the end,
        /// before refreshing the nodes.
        /// </summary>
        [CommandMethod("IJE", "CreateCrossNode", CommandFlags.Modal)]
        public void CreateCrossNode()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var editor = doc.Editor;
            var db = doc.Database;
            var pageNodeId = ProjectUtility.GetPageNodeId(db);
            // A negative page node id means the drawing is not tied to a page, and the command
            // returns silently.
            if (pageNodeId < 0) return;

            //データベースから配線部品を取得して、ノードを再描画する
            var lockLayers = DwgInfoUtils.GetLockLayersFilterString(doc.Database);
            var filterList = new List<TypedValue>();
            filterList.AddRange(lockLayers);
            filterList.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name));
            var filter = new SelectionFilter(filterList.ToArray());

            // It prompts until the pick resolves to a Segment through the factory and returns null
            // only on Cancel. A non-wire pick, or any status other than OK or Cancel, simply asks
            // again.
            Func<string, PageObjectFactory, Segment> executeSelect = (prompt, factory) =>
            {
                while (true)
                {
                    //エンティティ選択
                    var ret = editor.GetEntity(prompt);
                    if (ret.Status == PromptStatus.Cancel) return null;

                    if (ret.Status == PromptStatus.OK)
                    {
                        //選択されたエンティティからオブジェクトを取得
                        var segment = factory.GetWireElement(ret.ObjectId) as Segment;
                        if (segment != null) return segment;
                    }
                }
            };

            // segment1 stays set across retries, so after a rejected second pick only the second
            // wire is asked for again.
            Segment segment1 = null, segment2 = null;

            //アクティブなページノードを取得
            var currentPage = SystemManager.Instance.ProjectTreeManager.CurrentPage();

            // The transaction is committed only when an intersection point is found. Cancelling,
            // or finding no point, disposes it without committing.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The factory is bound to this transaction, so the Segment objects it returns
                // belong to it.
                var factory = new PageObjectFactory(tr, db, pageNodeId);

                while (true)
                {
                    Segment segment;

                    //1本目の配線
                    segment = null;
                    // The first wire is prompted for only once, while segment1 is still unset.
                    if (segment1 == null)
                    {
                        segment = executeSelect("\n配線を選択(1本目):", factory);
                        if (segment == null) return; // Cancel
                        segment1 = segment;
                    }

                    //2本目の配線
                    segment = null;
                    segment = executeSelect("\n配線を選択(2本目):", factory);
                    // Cancelling the second pick leaves the whole command, and nothing is changed.
                    if (segment == null) return; // Cancel

                    // Picking the same wire twice, compared by handle, starts the loop again and
                    // asks for a new second wire.
                    if (segment1.Handle == segment.Handle)
                    {
                        //同一の配線が選択されたら、やり直す
                        continue;
                    }
                    else if (segment1.IsParalle(segment))
                    {
                        // A parallel pair cannot cross, so a message is written and a new second
                        // wire is requested.
                        editor.WriteMessage("\n平行な線が選択されました。");
                        //平行線の場合、やり直す
                        continue;
                    }
                    else
                    {
                        //交点追加を行う。
                        segment2 = segment;
                        break;
                    }
                }

                //線分同士の交点を取得

                var seg1 = tr.GetObject(segment1.GetObjectID(db), OpenMode.ForRead) as Curve;
                // Both wires are reopened as Curve objects for reading, so their geometry can be
                // intersected and their ends moved.
                var seg2 = tr.GetObject(segment2.GetObjectID(db), OpenMode.ForRead) as Curve;

                var intPoints = new Point3dCollection();
                // The first test uses OnBothOperands, so only a point that lies on both wires as
                // drawn counts.
                seg1.IntersectWith(seg2, Intersect.OnBothOperands, intPoints, IntPtr.Zero, IntPtr.Zero);

                Point3d? retPoint = null;

                // Only a single point is accepted; zero points, or several, fall through to the
                // extended tests.
                if (intPoints.Count == 1)
                {
                    //交点あり
                    retPoint = intPoints[0];
                }

                // Next seg1 is extended, and if that gives one point, seg1's nearer end is moved
                // onto it. Example: seg1 runs from (0,0) to (10,0) and seg2 is vertical at x=12.
                // The point is (12,0), which is 2 from the end and 12 from the start, so EndPoint
                // becomes (12,0).
                if (retPoint == null)
                {
                    //同じ位置に別の線分があって交点が取れない場合を考慮して、Extendオプション付きでも交点チェック
                    seg1.IntersectWith(seg2, Intersect.ExtendThis, intPoints, IntPtr.Zero, IntPtr.Zero);

                    if (intPoints.Count == 1)
                    {
                        //交点あり
                        seg1.UpgradeOpen();
                        var crossPoint = intPoints[0];
                        retPoint = crossPoint;

                        //交点と近い方を交点に変える
                        if (seg1.StartPoint.DistanceTo(crossPoint) < seg1.EndPoint.DistanceTo(crossPoint))
                        {
                            seg1.StartPoint = crossPoint;
                        }
                        else
                        {
                            seg1.EndPoint = crossPoint;
                        }
                    }
                }
                // Last, seg2 is extended, and if that gives one point, seg2's nearer end is moved
                // onto it in the same way.
                if (retPoint == null)
                {
                    //どちらかの線の延長線上にある場合を考慮
                    seg1.IntersectWith(seg2, Intersect.ExtendArgument, intPoints, IntPtr.Zero, IntPtr.Zero);

                    if (intPoints.Count == 1)
                    {
                        //交点あり
                        seg2.UpgradeOpen();
                        var crossPoint = intPoints[0];
                        retPoint = crossPoint;

                        //交点と近い方を交点に変える
                        if (seg2.StartPoint.DistanceTo(crossPoint) < seg2.EndPoint.DistanceTo(crossPoint))
                        {
                            seg2.StartPoint = crossPoint;
                        }
                        else
                        {
                            seg2.EndPoint = crossPoint;
                        }
                    }

                }

                // segment1 and segment2 are loaded first, so their From and To points match the
                // curves.
                if (retPoint != null)
                {
                    var crossPoint = retPoint.Value;
                    segment1.AppLoad(tr, db);
                    segment2.AppLoad(tr, db);

                    //線分を交点で切る
                    var resultSegments = new List<Segment>();
                    // A wire whose end already sits on the point is not split, so no zero-length
                    // piece is made. In the (12,0) example seg1 now ends there and only seg2 is
                    // split.
                    if (!MathUtility.IsEqualPoint3d(segment1.GetFromPoint(), crossPoint) && !MathUtility.IsEqualPoint3d(segment1.GetToPoint(), crossPoint))
                    {
                        var ret = segment1.Split(tr, db, editor.CurrentUserCoordinateSystem, crossPoint, true);
                        if (ret != null) resultSegments.AddRange(ret);
                    }

                    if (!MathUtility.IsEqualPoint3d(segment2.GetFromPoint(), crossPoint) && !MathUtility.IsEqualPoint3d(segment2.GetToPoint(), crossPoint))
                    {
                        var ret = segment2.Split(tr, db, editor.CurrentUserCoordinateSystem, crossPoint, true);
                        if (ret != null) resultSegments.AddRange(ret);
                    }

                    //新たに作成された分割配線を初期化
                    resultSegments.ForEach(seg =>
                    {
                        // Every piece returned by Split is saved before the commit.
                        seg.AppSave(tr, db);
                    });

                    tr.Commit();
                }
            }

            // Init must succeed here because RefreshAllNodes depends on page state set up by Init.
            if (Init())
            {
                RefreshAllNodes();
            }

        }

    }
}
