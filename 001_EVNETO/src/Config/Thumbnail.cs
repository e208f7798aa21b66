/*
 * Renders selected entities to a PNG image through the platform's plot engine. CreateThumbnail
 * first freezes every layer whose name contains ATT_. It measures the entities' extents in the
 * current space, pads them by 0.5, and sets their line weight to the 200 entry, recording the old
 * weights in dicEntWeight. A second transaction plots that window to pngPath with the PublishToWeb
 * PNG configuration, then thaws the layers and puts the weights back. The -CreateSymbolSub command
 * performs only that restore step, using whatever dicEntWeight this instance holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.PlottingServices;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace EVNETO.Config
{
    /// <summary>
    /// シンボル登録時にpngを作成する
    /// </summary>
    public class Thumbnail
    {
        [CommandMethod("IJE", "-CreateSymbolSub", CommandFlags.Modal)]
        public void OnSubCommand()
        {
            // Sets the FILEDIA system variable to 1 before restoring.
            Application.SetSystemVariable("FILEDIA", 1);

            Document doc = Application.DocumentManager.MdiActiveDocument;

            using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
            {
                //ATT_～を表示
                VisibleAttribute(tran, doc.Database, false);
                //線の太さを元に戻す
                UndoLineWidht(tran);
                tran.Commit();
            }
        }

        //線の太さ
        private Dictionary<int, LineWeight> dicLineW = new Dictionary<int, LineWeight>
            {
                { -3, LineWeight.ByLayer }
                ,{ -2, LineWeight.ByBlock }
                ,{ -1, LineWeight.ByLwDefault }
                ,{ 0, LineWeight.LineWeight000 }
                ,{ 5, LineWeight.LineWeight005 }
                ,{ 9, LineWeight.LineWeight009 }
                ,{ 13, LineWeight.LineWeight013 }
                ,{ 15, LineWeight.LineWeight015 }
                ,{ 18, LineWeight.LineWeight018 }
                ,{ 20, LineWeight.LineWeight020 }
                ,{ 25, LineWeight.LineWeight025 }
                ,{ 30, LineWeight.LineWeight030 }
                ,{ 35, LineWeight.LineWeight035 }
                ,{ 40, LineWeight.LineWeight040 }
                ,{ 50, LineWeight.LineWeight050 }
                ,{ 53, LineWeight.LineWeight053 }
                ,{ 60, LineWeight.LineWeight060 }
                ,{ 70, LineWeight.LineWeight070 }
                ,{ 80, LineWeight.LineWeight080 }
                ,{ 90, LineWeight.LineWeight090 }
                ,{ 100, LineWeight.LineWeight100 }
                ,{ 106, LineWeight.LineWeight106 }
                ,{ 120, LineWeight.LineWeight120 }
                ,{ 140, LineWeight.LineWeight140 }
                ,{ 158, LineWeight.LineWeight158 }
                ,{ 200, LineWeight.LineWeight200 }
                ,{ 211, LineWeight.LineWeight211 }
            };
        /// <summary>
        /// Holds each entity's line weight from before SetLineWidth changed it, keyed by ObjectId.
        /// SetLineWidth clears and refills it and UndoLineWidht reads it back, so both must run on
        /// the same instance.
        /// </summary>
        private Dictionary<ObjectId, LineWeight> dicEntWeight = new Dictionary<ObjectId, LineWeight>();

        /// <summary>
        /// シンボルのpngを作成
        /// </summary>
        /// <param name="pngPath"></param>
        /// <param name="doc"></param>
        /// <param name="ids"></param>
        public void CreateThumbnail(string pngPath, Document doc, ObjectId[] ids)
        {
            try
            {
                // An existing file at pngPath is deleted first, so the plot writes a fresh image.
                if (File.Exists(pngPath)) { File.Delete(pngPath); }

                Extents3d ext = new Extents3d();

                //矩形の取得
                bool foundExts = false;
                bool foundLw = false;
                using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
                {
                    //ATT_～を非表示
                    VisibleAttribute(tran, doc.Database, true);

                    // The extents cover only accepted entities in the current space record;
                    // GetExtents decides what is skipped.
                    foundExts = GetExtents(tran, ids, out ext,
                        DwgInfoUtils.GetBlockTableRecordId(doc.Database, null, false));
                    if (foundExts)
                    {
                        var minPt = ext.MinPoint;
                        var maxPt = ext.MaxPoint;
                        // Adds 0.5 drawing units on each side; for example, extents (0,0)-(30,5)
                        // become (-0.5,-0.5)-(30.5,5.5).
                        ext.AddPoint(new Point3d(minPt.X - 0.5, minPt.Y - 0.5, 0));
                        ext.AddPoint(new Point3d(maxPt.X + 0.5, maxPt.Y + 0.5, 0));

                        SystemManager.Instance.LOGGER.Debug(ext);

                        //線の太さを変更し、処理途中で元に戻す
                        SetLineWidth(tran, ids, 200);
                        foundLw = true;
                    }

                    // This commit keeps the frozen layers and heavier lines in place, so the plot
                    // in the next transaction sees them.
                    tran.Commit();
                }

                // foundLw is set only together with foundExts, so this branch runs when no usable
                // entity was found.
                if (!foundExts || !foundLw)
                {
                    System.Windows.Forms.MessageBox.Show("矩形の取得に失敗");
                    return;
                }

                using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = tran.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord blockTableRec = tran.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                    Layout layout = tran.GetObject(blockTableRec.LayoutId, OpenMode.ForRead) as Layout;

                    PlotSettings ps = new PlotSettings(layout.ModelType);
                    ps.CopyFrom(layout);

                    PlotSettingsValidator psv = PlotSettingsValidator.Current;
                    // Picks the PNG plot configuration, then searches its media list for the entry
                    // whose localized name is the Super VGA 640 x 480 pixel size. If none matches,
                    // the media copied from the layout stays.
                    psv.SetPlotConfigurationName(ps, "PublishToWeb PNG.pc3", null);
                    foreach (string mediaName in psv.GetCanonicalMediaNameList(ps))
                    {
                        string locName = psv.GetLocaleMediaName(ps, mediaName);
                        if (locName == "Super VGA (640.00 x 480.00 Pixels)")
                        {
                            psv.SetCanonicalMediaName(ps, mediaName);
                            break;
                        }
                    }

                    // Plots exactly the padded extents window, centered and scaled to fit, with
                    // line weights printed so the heavier lines show.
                    psv.SetPlotWindowArea(ps, new Extents2d(new Point2d(ext.MinPoint.X, ext.MinPoint.Y), new Point2d(ext.MaxPoint.X, ext.MaxPoint.Y)));

                    psv.SetPlotType(ps, Valrolio.Quavirel.DatabaseServices.PlotType.Window);
                    psv.SetPlotCentered(ps, true);
                    psv.SetUseStandardScale(ps, true);
                    psv.SetStdScaleType(ps, StdScaleType.ScaleToFit);
                    psv.SetPlotRotation(ps, Valrolio.Quavirel.DatabaseServices.PlotRotation.Degrees000);
                    ps.PrintLineweights = true; ;
                    ps.ShadePlot = PlotSettingsShadePlotType.AsDisplayed;

                    var pinfo = new PlotInfo();
                    pinfo.Layout = layout.ObjectId;
                    pinfo.OverrideSettings = ps;
                    var validator = new PlotInfoValidator();
                    validator.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;
                    // pinfo is validated, with media matching enabled, before the engine receives
                    // it.
                    validator.Validate(pinfo);

                    // The Begin and End calls nest in this order: plot, document, page, graphics.
                    // BeginDocument is given one copy, true and pngPath, so the output goes to
                    // that file.
                    using (PlotEngine engine = PlotFactory.CreatePublishEngine())
                    {
                        engine.BeginPlot(null, null);
                        engine.BeginDocument(pinfo, doc.Name, null, 1, true, pngPath);
                        engine.BeginPage(new PlotPageInfo(), pinfo, true, null);
                        engine.BeginGenerateGraphics(null);
                        engine.EndGenerateGraphics(null);
                        engine.EndPage(null);
                        engine.EndDocument(null);
                        engine.EndPlot(null);
                    }

                    //ATT_～を表示
                    VisibleAttribute(tran, doc.Database, false);

                    //線の太さを元に戻す
                    UndoLineWidht(tran);

                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                // Errors are logged as fatal and shown in a message box; nothing is rethrown to
                // the caller.
                SystemManager.Instance.LOGGER.Fatal(e.Message, e);
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// ATT_で始まるレイヤを表示・非表示切替
        /// </summary>
        /// <param name="tran">Transaction</param>
        /// <param name="db">Database</param>
        /// <param name="isVisible">true:非表示 false:表示</param>
        private void VisibleAttribute(Transaction tran, Database db, bool isVisible)
        {
            // The flag is assigned straight to IsFrozen, so true freezes and false thaws. Matching
            // upper-cases the name and finds ATT_ anywhere in it, so ATT_TEXT and MY_att_x both
            // match.
            LayerTable lt = tran.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            foreach (ObjectId layer in lt)
            {
                LayerTableRecord ltr = tran.GetObject(layer, OpenMode.ForRead) as LayerTableRecord;
                if (ltr.Name.ToUpper().IndexOf("ATT_") >= 0)
                {
                    // Each matching layer is opened for write only while its flag changes, then
                    // returned to read.
                    ltr.UpgradeOpen();
                    ltr.IsFrozen = isVisible;
                    ltr.DowngradeOpen();
                }
            }
        }

        private void SetLineWidth(Transaction tran, IEnumerable<ObjectId> ids, int size)
        {
            // Null or empty ids leave dicEntWeight untouched, so a later undo restores the
            // previously recorded set.
            if (ids != null && ids.Any())
            {
                LineWeight lw = LineWeight.ByLwDefault;
                // An exact key maps directly, for example 200 to LineWeight200. Otherwise the
                // first entry met whose key exceeds size is used, and with no larger key the
                // weight stays ByLwDefault.
                if (dicLineW.ContainsKey(size))
                {
                    lw = dicLineW[size];
                }
                else
                {
                    foreach (var kvp in dicLineW)
                    {
                        if (kvp.Key > size)
                        {
                            lw = kvp.Value;
                            break;
                        }
                    }
                }
                // Only the latest call's entities are remembered. Each id in ids must be distinct,
                // since Add throws on a repeated key.
                dicEntWeight.Clear();
                foreach (var id in ids)
                {
                    Entity ent = tran.GetObject(id, OpenMode.ForRead) as Entity;
                    // Ids that do not open as entities are skipped and not recorded.
                    if (ent != null)
                    {
                        dicEntWeight.Add(ent.ObjectId, ent.LineWeight);
                        ent.UpgradeOpen();
                        ent.LineWeight = lw;
                        ent.DowngradeOpen();
                    }
                }
            }
        }
        //線の太さを元に戻す
        private void UndoLineWidht(Transaction tran)
        {
            // The dictionary is not cleared afterwards, so a second undo writes the same weights
            // again.
            foreach (var kvp in dicEntWeight)
            {
                Entity ent = tran.GetObject(kvp.Key, OpenMode.ForRead) as Entity;
                if (ent != null)
                {
                    ent.UpgradeOpen();
                    ent.LineWeight = kvp.Value;
                    ent.DowngradeOpen();
                }
            }
        }

        /// <summary>
        /// 指定オブジェクトの矩形を取得
        /// </summary>
        /// <param name="tran">Transaction</param>
        /// <param name="objs">図形ID</param>
        /// <param name="ext">矩形</param>
        /// <param name="curSpace">カレントスペース</param>
        private bool GetExtents(Transaction tran, ObjectId[] objs, out Extents3d ext, ObjectId curSpace)
        {
            ext = new Extents3d();
            bool isFirst = true;

            // Skips null ids, non-entities, attribute definitions, viewports and entities whose
            // Visible is false. When curSpace is valid, it also skips entities owned by another
            // block record.
            foreach (var id in objs)
            {
                if (id.IsNull)
                {
                    continue;
                }

                Entity ent = tran.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent == null || ent is AttributeDefinition || ent is Viewport || !ent.Visible)
                {
                    continue;
                }

                if (curSpace.IsValid && ent.BlockId != curSpace)
                {
                    continue;
                }

                // The first accepted entity replaces the default extents outright, and later ones
                // are merged in. An exception from a later entity's GeometricExtents just drops
                // that entity, while one from the first entity propagates.
                if (isFirst)
                {
                    ext = ent.GeometricExtents;
                    isFirst = false;
                }
                else
                {
                    try
                    {
                        ext.AddExtents(ent.GeometricExtents);
                    }
                    catch (System.Exception) { }
                }
            }

            // Returns true when at least one entity was accepted; for example, lines spanning
            // (0,0)-(10,5) and (20,0)-(30,2) give (0,0)-(30,5).
            return !isFirst;
        }
    }
}
