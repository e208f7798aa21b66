/*
 * Abstract base for the commands that create a location box. InnerOnCommand calls Init, resets the
 * shared state and gets the active document and editor. It then reads every location symbol on the
 * page into aryLocArea. After that it runs the subclass callback that collects the outline into
 * aryPoints, and calls CreateLocation when the callback returns true. Finally it erases any
 * preview lines the subclass added through CreatePreviewLine. The IntersectWithLocationBox
 * overloads test new edges or outlines against those existing boxes and the preview lines.
 * CreateLocation asks for the name and symbol settings in a dialog and builds the location symbol.
 * It then places boundary symbols where page segments cross it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Command
{
    public abstract class CmdLocationBase : PageCommand
    {
        /// <summary>
        /// Holds temporary preview lines: each drawn Line's ObjectId paired with its geometry. The
        /// ids are used to erase the lines at the end, and the segments are used for the
        /// self-crossing test.
        /// </summary>
        protected List<KeyValuePair<ObjectId, LineSegment3d>> aryObjctIdLineSeg = new List<KeyValuePair<ObjectId, LineSegment3d>>();
        protected Document doc;
        protected Editor ed;
        /// <summary>
        /// Outline vertices in input order. CreateLocation needs more than two of them.
        /// </summary>
        protected List<Point3d> aryPoints = new List<Point3d>();
        /// <summary>
        /// The location boxes already on the page, loaded before the subclass callback runs.
        /// </summary>
        protected List<EVNETO.PageObject.LocationSymbol> aryLocArea = new List<EVNETO.PageObject.LocationSymbol>();
        protected LocationFactory factory;

        /// <summary>
        /// Called at the start of each run so lists and the factory from an earlier run on this
        /// instance do not carry over.
        /// </summary>
        protected void Initialize()
        {
            this.aryObjctIdLineSeg.Clear();
            this.aryPoints.Clear();
            doc = null;
            ed = null;
            factory = new LocationFactory();
            aryLocArea.Clear();
        }

        /// <summary>
        /// SelectedPoint must fill aryPoints and return true for a location to be created.
        /// Returning false skips creation, but preview lines are still erased.
        /// </summary>
        public void InnerOnCommand(Func<bool> SelectedPoint)
        {
            try
            {
                if (!Init())
                {
                    return;
                }

                Initialize();

                // ドキュメント取得
                doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                ed = doc.Editor;

                // The reseter wraps reading the boxes, point input, creation and the preview
                // cleanup. It is disposed once all of these have finished.
                using (UCSReseter ucsReseter = new UCSReseter(ed))
                {
                    try
                    {
                        // ページ内のロケーションBOXの取得
                        CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                        {
                            aryLocArea.AddRange(factory.GetAllLocationSymbol(tran, db));
                            return true;
                        });

                        if (SelectedPoint())
                        {
                            CreateLocation();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        SystemManager.Instance.LOGGER.Fatal("ロケーション作成", ex);
                        EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}"
                                                , "ロケーション作成", ex.Message);
                    }
                    finally
                    {
                        // 選択状態の解除
                        if (aryObjctIdLineSeg.Count > 0)
                        {
                            // This runs in the finally block, so preview lines are erased even
                            // when input or creation throws. Each entity that cannot be opened as
                            // an Entity is skipped.
                            CurrentPageTransaction.ExecuteThrowOnError((tr, db, pageId) =>
                            {
                                foreach (var obj in aryObjctIdLineSeg)
                                {
                                    var entity = tr.GetObject(obj.Key, OpenMode.ForWrite) as Entity;
                                    if (entity != null)
                                    {
                                        entity.Erase();
                                    }
                                }
                                return true;
                            });
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The outer handler catches failures outside the inner try, such as in Init or
                // while getting the document.
                SystemManager.Instance.LOGGER.Fatal("ロケーション作成", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}"
                                                , "ロケーション作成", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// 最終点→ptの線分とロケーションBOXが交差するかどうかチェック
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        protected bool IntersectWithLocationBox(Point3d pt)
        {
            bool ret = false;

            LineSegment3d RubberLine = null;
            // With no points yet there is no rubber line, and the result stays false.
            if (aryPoints.Count > 0)
            {
                RubberLine = new LineSegment3d(aryPoints.Last(), pt);
            }

            foreach (var loc in aryLocArea)
            {
                if (RubberLine != null && loc.IntersectWithLine(RubberLine))
                {
                    ret = true;
                    break;
                }
            }

            // Self-crossing against earlier preview edges is only checked when no box was hit and
            // the rubber line has a length. Zero-length preview segments are skipped.
            if (!ret && aryObjctIdLineSeg.Count > 0 && RubberLine != null && RubberLine.Length > 0)
            {
                foreach (var obj in aryObjctIdLineSeg)
                {
                    if (0.0 == obj.Value.Length)
                    {
                        continue;
                    }

                    Point3d[] Pts = RubberLine.IntersectWith(obj.Value);
                    if (null != Pts)
                    {
                        // Two or more intersection points count as a crossing.
                        if (Pts.Count() > 1)
                        {
                            ret = true;
                            break;
                        }
                        else if (Pts.Count() == 1)
                        {
                            // A single touch point is allowed when it is the last point, which is
                            // shared with the previous edge, or the first point, which closes the
                            // outline. With points A, B, C, the edge C→A touches A–B only at A and
                            // is accepted.
                            if (!aryPoints.Last().IsEqualTo(Pts[0]))
                            {
                                if (!aryPoints.First().IsEqualTo(Pts[0]))
                                {
                                    ret = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Outline version: true as soon as any existing box reports IntersectWithPoly for the
        /// given points.
        /// </summary>
        protected bool IntersectWithLocationBox(List<Point3d> poly)
        {
            bool ret = false;

            foreach (var loc in aryLocArea)
            {
                if (loc.IntersectWithPoly(poly))
                {
                    return true;
                }
            }

            return ret;
        }

        /// <summary>
        /// ロケーション作成
        /// </summary>
        protected void CreateLocation()
        {
            string locationName = "";
            string symbolPath = "";
            string boundarySymbolType = "";

            // ロケーション入力ダイアログのダイアログ呼び出し
            FormLocation frmLoc = new FormLocation();
            // If the dialog is cancelled, name and symbol fields stay as the empty strings set
            // above.
            if (frmLoc.ShowDialog() == DialogResult.OK)
            {
                locationName = frmLoc.GetLocation();

                // 記号名
                symbolPath = frmLoc.GetSymbolPath();

                // datファイルパス、記号名
                boundarySymbolType = frmLoc.GetBoundarySymbolType();
            }
            else
            {
                // Clearing the points makes the Count > 2 test fail, so loc stays null and the
                // method logs a failure and returns.
                aryPoints.Clear();
            }

            EVNETO.PageObject.LocationSymbol loc = null;
            // ロケーションシンボル作成
            CurrentPageTransaction.ExecuteThrowOnError((tr, db, pageId) =>
            {
                bool allSuccess = false;

                try
                {
                    // At least three vertices are needed to form a box.
                    if (aryPoints.Count > 2)
                    {
                        loc = factory.Create(tr, db, aryPoints, locationName, symbolPath, boundarySymbolType);
                        if (loc != null)
                        {
                            // Passes the page id from _pageInfo, which comes from PageCommand.
                            factory.ChangeSymbolFromLocation(tr, db, this._pageInfo.Id.Id, loc);
                            allSuccess = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // An exception inside creation sets loc to null, so the code after the
                    // transaction treats it as failure. allSuccess stays false and is returned.
                    loc = null;
                    EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                }

                return allSuccess;
            });

            if (loc is null)
            {
                SystemManager.Instance.LOGGER.Error("ロケーションボックス作成失敗");
                return;
            }

            // 境界シンボルを作成
            SystemManager.Instance.LOGGER.InfoFormat("ロケーションボックス境界シンボル作成処理開始 : location={0}", loc.Handle);
            IEnumerable<string> segmentHandles = null;
            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {
                IEnumerable<Segment> segObjs = loc.GetCrossingSegments(tran, db, ed, pageId);
                if (segObjs != null)
                {
                    // Select is deferred, so each Handle is read when the sequence is enumerated:
                    // first at the Any check, then in InsertBoundarySymbols.
                    segmentHandles = segObjs.Select(seg => seg.Handle);
                }
                return true;
            });

            // 交差するセグメントが無い時は処理完了
            if (segmentHandles is null || !segmentHandles.Any())
            {
                SystemManager.Instance.LOGGER.InfoFormat("交差するセグメント無し、境界シンボル配置不要 : location={0}", loc.Handle);
                return;
            }

            // DBロケーションDATパスを取得
            var dbDir = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            // The boundary manager is given only the new box and the symbol type chosen in the
            // dialog.
            LocBoxBoundarySymbolManager boundaryMan = new LocBoxBoundarySymbolManager(this._pageInfo, boundarySymbolType, new List<LocationSymbol> { loc });
            boundaryMan.InsertBoundarySymbols(doc, ed, segmentHandles);
            SystemManager.Instance.LOGGER.InfoFormat("ロケーションボックス境界シンボル作成処理終了 : location={0}", loc.Handle);
        }

        /// <summary>
        /// Draws the newest edge. After a third point it draws from the second point to the third.
        /// With fewer than two points it does nothing.
        /// </summary>
        protected void CreatePreviewLine()
        {
            int count = aryPoints.Count;
            if (count >= 2)
            {
                CreatePreviewLine(aryPoints[count - 2], aryPoints[count - 1]);
            }
        }

        /// <summary>
        /// The using block disposes the Line wrapper once it has been added to the database. Only
        /// its ObjectId and a separate LineSegment3d are kept, for the crossing test and later
        /// erasing.
        /// </summary>
        protected void CreatePreviewLine(Point3d start, Point3d end)
        {
            CurrentPageTransaction.ExecuteThrowOnError((tr, db, pageId) =>
            {
                using (Line line = new Line(start, end))
                {
                    this.aryObjctIdLineSeg.Add(new KeyValuePair<ObjectId, LineSegment3d>(
                        DwgInfoUtils.AddDatabaseEntity(tr, db, line), new LineSegment3d(start, end)));
                }
                return true;
            });
        }
    }
}
