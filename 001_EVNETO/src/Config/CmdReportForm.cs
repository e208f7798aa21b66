/*
 * Provides two commands that prepare form drawings. CreateReportForm checks that the drawing may
 * serve as a report form and preselects the category saved in its report form dictionary, or Buhin
 * when none is saved. It then acts on the dialog result: OK builds the whole form, saves its info
 * and zooms to it; Yes only places attribute lines at a picked point; any other result does
 * nothing. CreateAttribute thaws every layer, reads the drawing's existing attributes and hands
 * them to the attribute dialog. Both follow the Init, catch-and-log, Exit-in-finally pattern.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

using EVNETO.Common;
using EVNETO.Common.Utility;
using EVNETO.Common.Attribute;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;

using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Config
{
    public class CmdCreateReportForm : BaseCommand
    {
        [CommandMethod("IJE", "CreateReportForm", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;
                //帳票フォーム作成時に実行
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                if (!IsStartUp(doc, "帳票属性", DrawKind.Form))
                {
                    return;
                }

                var category = ProjectObject.SheetAttribute.Category.Buhin;
                // Reading the saved info lets a later run reopen the dialog on the category chosen
                // last time.
                var info = DwgDictionaryUtils.LoadReportFormDictionary(db);
                if( info != null )
                {
                    category = info.CategoryType;
                }

                var dlg = new EVNETO.GUI.FormCreateForm(category, true);
                var res = dlg.ShowDialog();
                switch( res )
                {
                    case DialogResult.OK:
                        using (Transaction tr = doc.TransactionManager.StartTransaction())
                        {
                            var reportTool = new ReportFormTool();
                            // CreateForm must run before ZoomExt, which uses the extent the tool
                            // recorded while drawing. Saving ReportInfo here is what
                            // LoadReportFormDictionary reads on the next run.
                            reportTool.CreateForm(tr, db, dlg.ReportInfo, false);
                            DwgDictionaryUtils.SaveReportFormDictionary(tr, db, dlg.ReportInfo);
                            ViewUtility.ZoomExt(db, reportTool.Extent.MinPoint, reportTool.Extent.MaxPoint);
                            tr.Commit();
                        }
                        break;
                    case DialogResult.Yes:
                        using (Transaction tr = doc.TransactionManager.StartTransaction())
                        {
                            // This path adds attribute lines only and writes no report form
                            // dictionary; the transaction commits even if the point prompt was
                            // cancelled.
                            this.insertAttributes(tr, doc.Database, doc.Editor, dlg.ReportInfo.AttInfo);
                            tr.Commit();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("帳票フォーム作成", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "帳票フォーム作成", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// Uses the same start-point loop as the setten command, but collects the lines in one
        /// ReportFormAttrLine and creates them in a single Create call, with a 0.5 gap instead of
        /// 0.25. Example: picked (0, 100) and text height 3 put the first line at Y 100 and the
        /// next at 96.5. Returns false only on cancel.
        /// </summary>
        private bool insertAttributes(Transaction tr, Database db,
                                      Editor ed, Dictionary<string, AttributeField> insertAtts)
        {
            #region Get start point

            Point3d wcsPoint;
            do
            {
                PromptPointOptions pointOpts = new PromptPointOptions("\n位置指定:");
                PromptPointResult pr = ed.GetPoint(pointOpts);
                if (Misc.IsCancel(pr)) return false;

                if (pr.Status == PromptStatus.OK) wcsPoint = pr.Value;
                else continue;

                break;
            } while (true);
            Point3d points = new Point3d(wcsPoint.X, wcsPoint.Y, 0);

            #endregion

            var reportForm = new ReportFormAttrLine();
            foreach (AttributeField att in insertAtts.Values)
            {
                double height = DwgInfoUtils.GetTextHeight(tr, db, att.TextStyle);
                var pos = new Point3d(att.Position.X + points.X, points.Y, points.Z);
                reportForm.Add(pos, att.Tag, att.Prompt);
                points = new Point3d(points.X, points.Y - height - 0.5, 0);
            }
            reportForm.Create(tr, db);

            return true;
        }
    }

    public class CmdCreateAttribute : BaseCommand
    {
        [CommandMethod("IJE", "CreateAttribute", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;
                //属性詳細作成時に実行
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                // Get existed att from DB
                Dictionary<string, AttributeField> mergedAtts = null;
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The thaw shares the read's transaction, so it is committed with the
                        // read, or rolled back by the abort below if the read fails.
                        DwgInfoUtils.SetLayerFreezeAll(tr, db, false);
                        var AF = new AttributeFactory();
                        mergedAtts = AF.GetExistAttributesInDwg(db, tr);

                        tr.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        Message.Error(ex.Message);
                        tr.Abort();
                    }
                }

                // ダイアログ表示
                var dlg = new EVNETO.GUI.FormCreateAttribute(mergedAtts);
                dlg.ShowDialog();
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("属性作成", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "属性作成", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }
    }
}
