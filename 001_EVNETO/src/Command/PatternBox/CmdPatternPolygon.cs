/*
 * Registers a pattern from entities that the user encloses in one or more picked polygons.
 * OnCommand repeatedly calls GetFramePolyton, which collects points with a rubber-band preview and
 * reports whether the user closed a region, finished, or cancelled. Each region of three or more
 * points selects the entities inside it, draws a frame through CmdPatternBox and highlights those
 * entities. Entity IDs gather in orgEntIdColl and frame IDs in tmpEntIdColl across iterations.
 * Both go to RegisterPattern when the user finishes, and to DeletePatternFrame in the finally
 * block on every exit path.
 */
using EVNETO.Common.Utility;
using System.Collections.Generic;
using System.Linq;
using ICad = Valrolio.Quavirel;
using IcadApp = Valrolio.Quavirel.ApplicationServices;
using IcadDb = Valrolio.Quavirel.DatabaseServices;
using IcadEd = Valrolio.Quavirel.EditorInput;
using IcadGe = Valrolio.Quavirel.Geometry;
using IcadCore = Valrolio.Quavirel.ApplicationServices.Core;
using IcadRun = Valrolio.Quavirel.Runtime;
using BaseCommand = EVNETO.Common.BaseCommand;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;

namespace EVNETO.Command.PatternBox
{
    class CmdPatternPolygon : BaseCommand
    {
        [IcadRun.CommandMethod("IJE",
        "PatternPolygon",
        IcadRun.CommandFlags.NoBlockEditor | IcadRun.CommandFlags.NoPaperSpace)]
        public override void OnCommand()
        {
            // 使い方
            // パターン登録を行う
            // 途中でパターン領域を設定する

            IcadApp.Document doc = IcadCore.Application.DocumentManager.MdiActiveDocument;
            // Gathers the IDs of entities selected across all regions, each kept once; these form
            // the pattern content and are also passed to DeletePatternFrame on exit.
            IcadDb.ObjectIdCollection orgEntIdColl = new IcadDb.ObjectIdCollection();
            // Gathers the IDs of the frames drawn for each region, so they can be registered with
            // the pattern and removed in the finally block.
            IcadDb.ObjectIdCollection tmpEntIdColl = new IcadDb.ObjectIdCollection();
            UCSReseter reseter = new UCSReseter(doc.Editor);

            try
            {
                // Returning here still runs the finally block, so frame deletion, regen and Exit
                // happen even when setup fails.
                if (!Init())
                {
                    return;
                }
                if (!CmdPatternBox.PreCheck())
                {
                    return;
                }
                while (true)
                {
                    // 中止されるまで、パターン登録を行う
                    IcadGe.Point3dCollection framePolygon = new IcadGe.Point3dCollection();
                    // GetFramePolyton returns Cancel to abort the command, OK for Enter before any
                    // point (finish and register), or None when a region was closed with Enter
                    // after one or more points.
                    IcadEd.PromptPointResult pPtRes = GetFramePolyton(doc, ref framePolygon);
                    if (pPtRes.Status == IcadEd.PromptStatus.Cancel)
                    {
                        return;
                    }

                    // Fewer than three points cannot bound an area. This also skips the empty
                    // polygon that comes with OK, which then falls through to the break below.
                    if (framePolygon.Count >= 3)
                    {
                        var entList = new List<IcadDb.ObjectId>();
                        // 対象エンティティ取得
                        IcadEd.PromptSelectionResult tmpEntRes = doc.Editor.SelectWindowPolygon(framePolygon);
                        // A failed or empty selection drops this region and prompts for the next
                        // one, and no frame is drawn.
                        if (tmpEntRes.Status != IcadEd.PromptStatus.OK)
                        {
                            continue;
                        }
                        if (tmpEntRes.Value.Count == 0)
                        {
                            // 未選択
                            continue;
                        }
                        entList = tmpEntRes.Value.GetObjectIds().ToList();


                        // エンティティを含む矩形の描写
                        IcadDb.ObjectId entFrameId = CmdPatternBox.CreatePatternFrame(doc, framePolygon);
                        // A null ID means no frame was made, so the region is dropped and its
                        // entities are neither highlighted nor recorded.
                        if (entFrameId.IsNull)
                        {
                            continue;
                        }
                        tmpEntIdColl.Add(entFrameId);


                        // 選択エンティティの表示を切り替え
                        using (IcadDb.Transaction tr = doc.Database.TransactionManager.StartTransaction())
                        {
                            foreach (var id in entList)
                            {
                                IcadDb.Entity ent = tr.GetObject(id, IcadDb.OpenMode.ForRead, false, true) as IcadDb.Entity;
                                ent.Highlight();
                                // The same entity can fall inside several regions, and this check
                                // keeps each ID only once.
                                if (!orgEntIdColl.Contains(id))
                                {
                                    orgEntIdColl.Add(id);
                                }
                            }

                            // Shows the highlight on screen while the user picks the next region.
                            doc.TransactionManager.FlushGraphics();
                        }
                    }
                    // Only OK ends the loop; after a closed region (None) the loop asks for
                    // another polygon.
                    if (pPtRes.Status == IcadEd.PromptStatus.OK)
                    {
                        break;
                    }

                }
                // パターンの登録
                CmdPatternBox.RegisterPattern(orgEntIdColl, tmpEntIdColl);

                return;
            }
            catch (System.Exception ex)
            {
                // Any exception from selection, framing or registration is logged and shown to the
                // user, and the finally block still removes the frames.
                SystemManager.Instance.LOGGER.Fatal("パターンポリゴン", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "パターンポリゴン", ex.Message);
            }
            finally
            {
                // 矩形を削除
                CmdPatternBox.DeletePatternFrame(doc, orgEntIdColl, tmpEntIdColl);
                doc.Editor.Regen();

                Exit();
                reseter.Dispose();
            }
        }

        /// <summary>
        /// フレーム用ポリゴンの取得
        /// </summary>
        /// <param name="acDoc">ドキュメント</param>
        /// <param name="polygon">ポリゴン格納領域</param>
        /// <returns>点取得情報</returns>
        protected IcadEd.PromptPointResult GetFramePolyton(IcadApp.Document acDoc,
                                                           ref IcadGe.Point3dCollection polygon)
        {
            // Points for the current polygon. The monitor lambda captures this variable, so it
            // sees the new collection after a cancel resets it.
            IcadGe.Point3dCollection tmpPolygon = new IcadGe.Point3dCollection();
            IcadEd.PromptPointResult ptResPoint;
            // Counts the points picked so far; it picks the prompt text and decides whether Enter
            // or cancel ends the command or only the current polygon.
            int idx = 0;
            while (true)
            {
                IcadEd.PromptPointOptions ptPoint = null;
                if (idx > 0)
                {
                    ptPoint = new IcadEd.PromptPointOptions(string.Format("\n{0}点目を指示[Enterまたは右クリックで範囲確定]:", idx + 1));
                }
                else
                {
                    ptPoint = new IcadEd.PromptPointOptions(string.Format("\n{0}点目を指示[Enterまたは右クリックで登録確定]:", idx + 1));
                }
                // Lets Enter or right-click return status None instead of demanding a point.
                ptPoint.AllowNone = true;
                IcadEd.PointMonitorEventHandler pntMnt = (sender, e) =>
                    {
                        // 線分の描写用のデリゲート
                        if (tmpPolygon.Count > 0)
                        {
                            // 配置ポリゴンの再生成
                            IcadGe.Point3dCollection mntPolygon = new IcadGe.Point3dCollection();
                            foreach (IcadGe.Point3d pt in tmpPolygon)
                            {
                                mntPolygon.Add(pt);
                            }
                            // The preview is the picked points, then the cursor (the computed
                            // point when one exists), then the first point again to close it; with
                            // A and B picked and the cursor at C it draws A-B-C-A, and with only A
                            // it draws A-C-A.
                            mntPolygon.Add(e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint);
                            mntPolygon.Add(mntPolygon[0]);
                            e.Context.DrawContext.Geometry.Polyline(mntPolygon, IcadGe.Vector3d.ZAxis, System.IntPtr.Zero);
                        }
                    };
                // The handler is attached only for this GetPoint and detached right after it, so
                // each prompt has one preview handler.
                acDoc.Editor.PointMonitor += pntMnt;
                ptResPoint = acDoc.Editor.GetPoint(ptPoint);
                acDoc.Editor.PointMonitor -= pntMnt;
                if (ptResPoint.Status == IcadEd.PromptStatus.OK)
                {
                    tmpPolygon.Add(ptResPoint.Value);
                    idx++;
                }
                else
                {
                    // EnterかEscか判断する
                    if (ptResPoint.Status == IcadEd.PromptStatus.None)
                    {
                        // 点が未指示なら登録確定、指示済みなら範囲確定
                        if (idx == 0)
                        {
                            // 登録確定処理
                            ptResPoint.Status = IcadEd.PromptStatus.OK;
                            // Enter before any point is reported as OK, so the caller leaves its
                            // loop and registers, with the polygon left empty.
                            break;
                        }
                        // 範囲確定処理
                        break;
                    }
                    else
                    {
                        // キャンセルが押されたら処理を止める（選択を初期化する）
                        if (idx == 0)
                        {
                            // Cancel, or any status other than OK and None, with no points picked
                            // aborts the whole command.
                            ptResPoint.Status = IcadEd.PromptStatus.Cancel;
                            return ptResPoint;
                        }
                        else
                        {
                            // Cancel after some points only discards them and restarts the current
                            // polygon from its first point.
                            idx = 0;
                            tmpPolygon = new IcadGe.Point3dCollection();
                        }
                    }
                }
            }
            // Reached only through Enter; the caller gets the points with status OK (no points) or
            // None (one or more points).
            polygon = tmpPolygon;
            return ptResPoint;
        }

    }
}
