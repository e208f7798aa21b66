/*
 * Plots the current layout of each page selected in the project tree and reports every failed page
 * in a single dialog at the end. An open page is plotted from its live document's Database. A
 * closed page is read from its DWG file into a temporary CadDatabase. PlotLayout turns every
 * problem into a false return, so one failing page is recorded and the loop moves on to the next.
 * For each plot, the layout's device and paper must be available before a one-sheet publish engine
 * sequence runs behind a hidden progress dialog. CmdPrintLayoutBatch runs the same command after
 * setting IsBatch, which is passed to GetSelectedPages.
 */
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.PlottingServices;
using Valrolio.Quavirel.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Valrolio.Quavirel.Internal.AcException;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// Base command for the batch variant below, whose override only sets IsBatch before calling
    /// this OnCommand.
    /// </summary>
    class CmdPrintLayout : BaseCommand
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "PrintLayout", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails the command returns here, but the finally block still calls Exit.
                if (!Init())
                {
                    return;
                }

                // 印刷対象を取得
                var selectedPageIdList = IJEApp.SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch, null).ToList();
                // An empty selection shows an error message and ends the command without plotting
                // anything.
                if (selectedPageIdList is null || !selectedPageIdList.Any())
                {
                    Message.Error("対象の図面を選択してください。");
                    return;
                }

                // Holds the page node ids (Id.Id) of pages whose file read or plot failed, for the
                // dialog shown at the end.
                var failedList = new List<long>();
                foreach (var pageId in selectedPageIdList)
                {
                    // Ids that do not resolve to a PageNode are skipped silently and are not
                    // counted as failures. The same applies to an opened page that has no
                    // document.
                    var pageNode = pageId.GetObject() as ProjectObject.PageNode;
                    if (pageNode == null) { continue; }

                    // 印刷
                    if (pageNode.isOpened())
                    {
                        // An opened page is plotted from its document's in-memory Database, so
                        // that drawing's current state is what gets plotted.
                        var doc = pageNode.GetDocument();
                        if (doc == null) { continue; }

                        // 開いている図面
                        if (!PlotLayout(doc.Database, pageNode.DwgPath))
                        {
                            failedList.Add(pageNode.Id.Id);
                        }
                    }
                    else
                    {
                        // 開いていない図面
                        try
                        {
                            // A closed page is loaded into a CadDatabase that the using block
                            // disposes after the plot. Read errors are caught by the inner catch,
                            // so they count as a failure for this page only and do not end the
                            // command.
                            using (var page = new CadDatabase(false))
                            {
                                page.ReadDwgFile(pageNode.GetDwgFullPath(), FileShare.Read, false, "");
                                if (!PlotLayout(page.Database, pageNode.DwgPath))
                                {
                                    failedList.Add(pageNode.Id.Id);
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("図面の読込に失敗 filename={0}, ex={1}", pageNode.DwgPath, ex);
                            failedList.Add(pageNode.Id.Id);
                        }
                    }
                }

                // 失敗したページ表示
                if (failedList.Any())
                {
                    // Failures are shown together only after every selected page has been
                    // attempted, and no dialog appears when all pages succeed.
                    Helper.ProjectMenuCommandUtils.ShowErrorDialogForPages("次のページの印刷に失敗しました", failedList);
                }

            }
            catch (System.Exception ex)
            {

                IJEApp.SystemManager.Instance.LOGGER.Fatal("レイアウト印刷", ex);
                // This outer handler catches errors outside the per-page handling, such as the
                // page selection step, and ends the whole command.
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "レイアウト印刷", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// レイアウト印刷
        /// </summary>
        /// <param name="acCurDb"></param>
        /// <param name="filename">印刷ログ用ファイル名</param>
        private bool PlotLayout(Database acCurDb, string filename)
        {
            // Any exception inside the plot is logged and turned into false, so the caller only
            // ever sees success or failure.
            try
            {
                // The transaction is only used to read the current layout and is disposed without
                // a commit, so the database is not changed.
                using (var tr = acCurDb.TransactionManager.StartTransaction())
                {
                    var layoutManager = LayoutManager.Current;
                    // Only the database's current layout, as returned by
                    // DwgDictionaryUtils.GetCurrentLayoutId, is plotted, not every layout in the
                    // drawing.
                    var layoutId = DwgDictionaryUtils.GetCurrentLayoutId(tr, acCurDb);
                    var acLayout = tr.GetObject(layoutId, OpenMode.ForRead) as Layout;

                    // The device check fails when the layout's configuration name is "None" or is
                    // not an exact, case-sensitive string match for an entry in GetPlotDeviceList.
                    var validator = PlotSettingsValidator.Current;
                    // そもそも使える印刷機を指定していない場合には印刷していない。
                    if (acLayout.PlotConfigurationName == "None" || !validator.GetPlotDeviceList().Cast<string>().Any(a => a == acLayout.PlotConfigurationName))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("プリンタが見つからない filename={0}, printer={1}", filename, acLayout.PlotConfigurationName);
                        return false;
                    }
                    // The media check requires the layout's CanonicalMediaName to appear exactly
                    // in the list of media names the validator returns for this layout.
                    if (!validator.GetCanonicalMediaNameList(acLayout).Cast<string>().Any(a => a == acLayout.CanonicalMediaName))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("用紙が対応していない filename={0}, medianame={1}", filename, acLayout.CanonicalMediaName);
                        return false;
                    }

                    // No override settings are assigned to the PlotInfo, so the plot uses the
                    // settings stored on the layout it refers to by ObjectId.
                    using (var plotInfo = new PlotInfo())
                    {
                        plotInfo.Layout = acLayout.ObjectId;
                        using (var plotSettings = new PlotSettings(acLayout.ModelType))
                        {
                            using (var pi = new PlotInfoValidator
                            {
                                MediaMatchingPolicy = MatchingPolicy.MatchEnabled
                            })
                            {
                                // Validation must run before plotInfo is handed to the publish
                                // engine in BeginDocument.
                                pi.Validate(plotInfo);
                                // Only one plot may run at a time. If another plot is already in
                                // progress, this page is logged and reported as failed rather than
                                // waiting.
                                if (PlotFactory.ProcessPlotState == ProcessPlotState.NotPlotting)
                                {
                                    using (var plotEngine = PlotFactory.CreatePublishEngine())
                                    {
                                        // A dialog object must still be passed to BeginPlot, so it
                                        // is created for a single sheet and then hidden.
                                        using (var progressDialog = new PlotProgressDialog(false, 1, true))
                                        {
                                            progressDialog.IsVisible = false;
                                            progressDialog.set_PlotMsgString(PlotMessageIndex.LowerPlotProgress, "Plot Progress");
                                            progressDialog.set_PlotMsgString(PlotMessageIndex.CancelJob, "Cancel Job");
                                            progressDialog.set_PlotMsgString(PlotMessageIndex.CancelSheet, "Cancel Sheet");
                                            progressDialog.set_PlotMsgString(PlotMessageIndex.LowerSheetProgress, "Sheet Set Progress");
                                            progressDialog.set_PlotMsgString(PlotMessageIndex.UpperSheetProgress, "Sheet Progress");
                                            progressDialog.LowerPlotProgressRange = 0;
                                            progressDialog.UpperPlotProgressRange = 100;
                                            progressDialog.PlotProgressPos = 0;
                                            // The calls are strictly nested: BeginPlot,
                                            // BeginDocument, BeginPage and BeginGenerateGraphics
                                            // are each closed by their End call in reverse order,
                                            // and the dialog's OnBegin and OnEnd calls bracket
                                            // them the same way.
                                            progressDialog.OnBeginPlot();
                                            plotEngine.BeginPlot(progressDialog, null);
                                            // The filename passed here is the page's DwgPath used
                                            // as the job's document name, with one copy and
                                            // plotToFile false, so output goes to the layout's
                                            // configured device.
                                            plotEngine.BeginDocument(plotInfo, filename, null, 1, false, null);
                                            progressDialog.set_PlotMsgString(PlotMessageIndex.StatusMsgString, "Plotting: " + filename + " - " + acLayout.LayoutName);
                                            progressDialog.OnBeginSheet();
                                            progressDialog.LowerSheetProgressRange = 0;
                                            progressDialog.UpperSheetProgressRange = 100;
                                            progressDialog.SheetProgressPos = 0;
                                            using (var pageInfo = new PlotPageInfo())
                                            {
                                                // The true argument marks this as the last page,
                                                // because each job holds exactly one sheet.
                                                plotEngine.BeginPage(pageInfo, plotInfo, true, null);
                                                plotEngine.BeginGenerateGraphics(null);
                                                plotEngine.EndGenerateGraphics(null);
                                                progressDialog.SheetProgressPos = 100;
                                                plotEngine.EndPage(null);
                                            }
                                            progressDialog.OnEndSheet();
                                            plotEngine.EndDocument(null);
                                            progressDialog.PlotProgressPos = 100;
                                            progressDialog.OnEndPlot();
                                            plotEngine.EndPlot(null);
                                        }
                                    }
                                }
                                else
                                {
                                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("すでに印刷実行中のためスキップ filename={0}", filename);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("印刷で例外発生 filename={0}, ex={1}", filename, ex);
                return false;
            }
            // True is reached only when the whole sequence, up to EndPlot, completed without
            // throwing.
            return true;
        }
    }

    /// <summary>
    /// 一括でのレイアウト印刷
    /// </summary>
    class CmdPrintLayoutBatch : CmdPrintLayout
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "PrintLayoutBatch", CommandFlags.Session)]
        public override void OnCommand()
        {
            // IsBatch is set before base.OnCommand runs, so the base command's call to
            // GetSelectedPages receives true.
            IsBatch = true;
            base.OnCommand();
        }
    }
}
