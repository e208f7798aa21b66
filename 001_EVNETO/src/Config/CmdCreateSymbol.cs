/*
 * Runs the symbol-creation command. One transaction gathers the drawing's existing attributes,
 * layer names, text style names and stored page-symbol data, and pulls block definitions from
 * Template.dwg under the application folder. These go to FormCreateSymbol. Depending on the form's
 * result, a second transaction either saves the form's XData to the page-symbol dictionary and
 * places attributes, or only places attributes. Placement goes through three insertAttributes
 * overloads: picked point, then current space record, then AttributeFactory.CreateAttributes. A
 * callback passed to CreateAttributes stacks each attribute below the previous one.
 */
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.GUI;
using EVNETO.PageObject;
using Exception = System.Exception;

namespace EVNETO.Config
{
    public class CmdCreateSymbol : BaseCommand
    {
        [CommandMethod("IJE", "CreateSymbol", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // Init must succeed before anything else. Returning here still runs Exit in the
                // finally block, as every other exit path does.
                if (!Init())
                {
                    return;
                }

                var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;

                // Stops when IsStartUp rejects the active document for the Symbol drawing kind;
                // the string is the label passed along with it.
                if (!IsStartUp(doc, "シンボル属性", DrawKind.Symbol)) { return; }

                // These defaults stay in place if the read transaction fails, so the form still
                // opens with empty lists and a new PageSymbolXDataIO.
                var existAtts = new Dictionary<string, AttributeField>();
                IList<string> layerNames = new List<string>();
                IList<string> textStyleNames = new List<string>();
                PageSymbolXDataIO psx = new PageSymbolXDataIO("2015071701");

                using (var tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DwgInfoUtils.SetLayerFreezeAll(tr, db, false);

                        var af = new AttributeFactory();
                        existAtts = af.GetExistAttributesInDwg(db, tr);
                        layerNames = DwgInfoUtils.GetLayerNames(tr, db);
                        textStyleNames = DwgInfoUtils.GetTextStyleNames(tr, db);
                        DwgInfoUtils.ReadBlockFormDwg(tr, db, System.IO.Path.Combine(SystemManager.Instance.AppDir, "Template\\DWG", "Template.dwg"));
                        psx = DwgDictionaryUtils.LoadPageSymbolDictionary(db);
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading aborts the transaction and reports the error.
                        // The command then still shows the form with whatever was gathered.
                        tr.Abort();
                        Message.Error(ex);
                    }
                }

                FormCreateSymbol form = new FormCreateSymbol(layerNames, textStyleNames, existAtts, psx);

                form.ShowDialog();

                // Results other than the two handled cases do nothing.
                switch (form.Result)
                {
                    case FormCreateSymbol.FormResult.InsertAttribute:

                        using (var tr = doc.TransactionManager.StartTransaction())
                        {
                            bool isCommit = false;
                            try
                            {
                                // Commit needs both steps to succeed. Because &= on bool always
                                // evaluates its right side, the user is still asked for a point
                                // even when the save returned false, but the transaction is then
                                // aborted.
                                isCommit = DwgDictionaryUtils.SavePageSymbolDictionary(tr, doc.Database, form.InsertXDatas);

                                var ed = doc.Editor;

                                isCommit &= insertAttributes(tr, doc.Database, ed, form.InsertAtts);
                            }
                            finally
                            {
                                // isCommit stays false if either call throws, so the transaction
                                // aborts and the exception reaches the outer catch.
                                if (isCommit)
                                {
                                    tr.Commit();
                                }
                                else
                                {
                                    tr.Abort();
                                }
                            }
                            break;
                        }
                    case FormCreateSymbol.FormResult.InsertPoint:

                        using (var tr = doc.TransactionManager.StartTransaction())
                        {
                            bool isCommit = false;
                            try
                            {
                                var ed = doc.Editor;
                                // Unlike the InsertAttribute case, this path writes no dictionary
                                // data and commits on the placement result alone.
                                isCommit = insertAttributes(tr, doc.Database, ed, form.InsertAtts);
                            }
                            finally
                            {
                                if (isCommit)
                                {
                                    tr.Commit();
                                }
                                else
                                {
                                    tr.Abort();
                                }
                            }
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the command is logged as fatal and shown to the user with its
                // message.
                SystemManager.Instance.LOGGER.Fatal("シンボル作成", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "シンボル作成", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// 属性を複写処理
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="ed">エディタ</param>
        /// <param name="insertAtts">挿入する属性IDリスト</param>
        /// <returns>true:Commit</returns>
        public static bool insertAttributes(Transaction tr, Database db, Editor ed, IEnumerable<AttributeField> insertAtts)
        {
            var prompt = false;
            PromptPointResult ppr;
            // Asks again until a point comes back with OK. A cancel ends the method with false so
            // the caller aborts, and any other non-OK status simply prompts again.
            do
            {
                PromptPointOptions ppo = new PromptPointOptions("\n位置指定:");
                ppr = ed.GetPoint(ppo);
                if (Misc.IsCancel(ppr)) { return false; }
            } while (ppr.Status != PromptStatus.OK);

            Point3d pos = ppr.Value;
            // The picked point is flattened to Z = 0 before placement.
            Point3d newPos = new Point3d(pos.X, pos.Y, 0);

            return insertAttributes(tr, db, newPos, insertAtts);
        }

        /// <summary>
        /// 指定された位置に属性を複写する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="pos">カレントスペース上に複写する位置</param>
        /// <param name="insertAtts">複写する属性ID</param>
        public static bool insertAttributes(Transaction tr, Database db, Point3d pos, IEnumerable<AttributeField> insertAtts)
        {
            // The record id comes from DwgInfoUtils with null and false, and is opened for write
            // so attributes can be appended to it.
            ObjectId curId = DwgInfoUtils.GetBlockTableRecordId(db, null, false);
            BlockTableRecord cur = tr.GetObject(curId, OpenMode.ForWrite) as BlockTableRecord;

            return insertAttributes(tr, db, cur, pos, insertAtts);
        }

        public static bool insertAttributes(Transaction tr, Database db, BlockTableRecord rec, Point3d pos, IEnumerable<AttributeField> insertAtts)
        {
            AttributeFactory af = new AttributeFactory();
            // The callback closes over pos and changes it. Each call places the attribute it
            // receives at the current pos, then moves pos down for the next one.
            Action<AttributeField> posAfterAct = new Action<AttributeField>(att =>
            {
                //非表示で追加する場合はテキストスタイルに設定している文字高さを設定する
                double hgt;
                // A missing or zero height falls back to the text style's height, and the chosen
                // height is written back to the attribute.
                if (!att.Height.HasValue || att.Height.Value == 0)
                {
                    hgt = DwgInfoUtils.GetTextHeight(tr, db, att.TextStyle);
                }
                else
                {
                    hgt = (double)att.Height.Value;
                }
                att.Height = hgt;

                //Yの値
                Point3d pt = att.Position;

                // The attribute's own Y is used as a spacing multiplier. If Y is within the global
                // point tolerance of zero, 1 is used instead.
                double y = (Math.Abs(pt.Y) < Tolerance.Global.EqualPoint) ? 1 : pt.Y;

                // X keeps the attribute's offset added to pos.X, while Y and Z come from pos.
                att.Position = new Point3d(pt.X + pos.X, pos.Y, pos.Z);

                //属性間隔
                pos = new Point3d(pos.X, pos.Y - (hgt + 0.25) * y, 0);
            });

            // Callers use this bool result to decide between commit and abort.
            return af.CreateAttributes(tr, db, rec, insertAtts, posAfterAct, true);
        }
    }
}
