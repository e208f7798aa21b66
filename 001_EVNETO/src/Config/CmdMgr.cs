/*
 * Registers the configuration and setup commands of the IJE command group. Each OnCommand follows
 * one pattern: Init must return true or the command stops, the body runs inside try, any exception
 * is logged as Fatal and shown with the command's Japanese title, and Exit runs in finally on
 * every path, early returns included. Most commands only open a settings dialog, and some act
 * afterwards by reloading the spec holder or reapplying the snap grid. The setten form command
 * reads the drawing's existing attributes, lets the user pick some, stacks them below a picked
 * point and marks the drawing as a setten form.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Collections.Generic;

using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.Attribute;
using EVNETO.Common.Interaction;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Config
{
    public class CmdEditDataBase : BaseCommand
    {
        [CommandMethod("IJE", "EditDataBase", CommandFlags.Modeless | CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                // A false Init ends the command here, but the return still passes through finally,
                // so Exit is called even though nothing else ran.
                if (!Init()) return;
                var dlg = new EVNETO.GUI.FormEditDataBase();
                dlg.ShowDialog();
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("DBテーブル直接編集", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "DBテーブル直接編集", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }
    }

    public class CmdCreateSettenForm : BaseCommand
    {
        [CommandMethod("IJE", "CreateSettenForm", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                //接点フォーム作成時に実行
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                // IsStartUp with DrawKind.Setten decides whether this drawing may become a setten
                // form; when it returns false the command ends before reading or changing
                // anything.
                if (!IsStartUp(doc, "接点表属性", DrawKind.Setten))
                {
                    return;
                }

                // Starts empty so that, if reading the drawing fails below, the dialog still
                // receives an empty key list.
                Dictionary<string, AttributeField> mergedAtts = new Dictionary<string, AttributeField>();
                PageSymbolXDataIO pageSymbolXDataIO = new PageSymbolXDataIO("2015071701");

                #region Register Attribute from exist paper community

                // Existing attributes are read in their own transaction, committed before the
                // dialog opens, so no transaction is held while the user works in the form.
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        var AF = new AttributeFactory();
                        mergedAtts = AF.GetExistAttributesInDwg(db, tr);
                        tr.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        // On a read failure the transaction is aborted and the error shown, but
                        // the command goes on with the empty dictionary.
                        tr.Abort();
                        Message.Error(ex);
                    }
                }

                #endregion

                // Only the attribute names (the dictionary keys) are offered, and the attributes
                // to place come back in dlg.InsertAtts.
                EVNETO.GUI.FormCreateSettenForm dlg = new EVNETO.GUI.FormCreateSettenForm(mergedAtts.Keys.ToList());
                if( dlg.ShowDialog() == DialogResult.OK )
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        var editor = doc.Editor;

                        // Placement and dictionary registration share one transaction and one
                        // Commit, so they take effect together.
                        insertAttributes(tr, doc.Database, editor, dlg.InsertAtts);
                            
                        #region Register DWG dictionary

                        // Runs whether or not the point prompt inside insertAttributes was
                        // cancelled, so after an OK dialog the drawing is recorded as a setten
                        // form either way.
                        DwgDictionaryUtils.SaveSettenFormDictionary(tr, db);

                        #endregion

                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("接点フォーム作成", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "接点フォーム作成", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// Asks for a start point and places the chosen attributes in a column going down from it.
        /// Returns false when the point prompt is cancelled, otherwise whatever
        /// AttributeFactory.CreateAttributes returns.
        /// </summary>
        private bool insertAttributes( Transaction tr, Database db,
                                       Editor ed, Dictionary<string, AttributeField> insertAtts )
        {
            #region Get start point

            Point3d wcsPoint;
            // Repeats the prompt until a point is given: a cancel leaves the method at once, and
            // any other non-OK status asks again.
            do
            {
                PromptPointOptions pointOpts = new PromptPointOptions("\n位置指定:");
                PromptPointResult pr = ed.GetPoint(pointOpts);
                if (Misc.IsCancel(pr)) return false;

                if (pr.Status == PromptStatus.OK) wcsPoint = pr.Value;
                else continue;

                break;
            } while (true);
            // The picked point is flattened to Z = 0 and becomes the running insertion point for
            // the column.
            Point3d points = new Point3d(wcsPoint.X, wcsPoint.Y, 0);

            #endregion

            #region Insert Attributes

            // load attribute factory
            AttributeFactory AF = new AttributeFactory();

            var attsList = new List<AttributeField>(insertAtts.Values);
            // Mutates the captured points variable, so each call moves the next line down. Each
            // attribute adds its own X offset to the picked X and takes the running Y. Example:
            // picked (10, 50), first attribute with X 0 and text height 2.5 lands at (10, 50), and
            // the next Y becomes 50 − 2.5 − 0.25 = 47.25.
            Action<AttributeField> setPosAction = (att) =>
            {
                double height = DwgInfoUtils.GetTextHeight(tr, db, att.TextStyle);
                att.Position = new Point3d(att.Position.X + points.X, points.Y, points.Z);
                points = new Point3d(points.X, points.Y - height - 0.25, 0);
            };

            return AF.CreateAttributes(tr, db, attsList, setPosAction, true);

            #endregion
        }
    }

    public class CmdCreateWireDefinition : BaseCommand
    {
        [CommandMethod("IJE", "CreateWireDefinition", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;
                var dlg = new EVNETO.GUI.FormCreateWireDefinition();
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

    public class CmdEditCatalog : BaseCommand
    {
        [CommandMethod("IJE", "EditCatalog", CommandFlags.Modeless | CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;
                // The catalog form gets a null argument and is disposed by the using block when
                // its dialog closes.
                using (EVNETO.Catalog.FormCatalog dlg = new EVNETO.Catalog.FormCatalog(null))
                {
                    dlg.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("カタログ編集", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "カタログ編集", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }
    }

    public class CmdConfigSystem : BaseCommand
    {
        [CommandMethod("IJE", "ConfigSystem", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                {
                    return;
                }

                var dlg = new EVNETO.GUI.FormConfigSystem();
                // The spec holder is reloaded from the database only after OK, and a cancelled
                // dialog leaves the loaded specs as they were.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // reload spec holder
                    ExtendApplication.SpecHolderManager.LoadDb();
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("環境設定 システム", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "環境設定 システム", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }
    }

    public class CmdConfigUser : BaseCommand
    {
        [CommandMethod("IJE", "ConfigUser", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;
                var dlg = new EVNETO.GUI.FormConfigUser();
                // SetSnapGrid runs only after OK, and its returned message is not shown here.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    DwgInfoUtils.SetSnapGrid();
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("環境設定 ユーザ", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "環境設定 ユーザ", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }
    }

    public class CmdConfigSwitch : BaseCommand
    {
        [CommandMethod("IJE", "ConfigSwitch", CommandFlags.Transparent)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = doc.Editor;
                // int.Parse throws on input that is not an integer; the outer catch then logs it
                // as Fatal and the mode is not saved.
                PromptResult pr = ed.GetString("mode:");
                int mode = int.Parse(pr.StringResult);

                // The mode is stored under section ConfigSwitch, key mode, of the user ini file
                // before SetSnapGrid is called, and the text SetSnapGrid returns is echoed to the
                // command line and the log.
                var ini = new Common.Ini.IniFile(Common.Ini.IniFile.FileKind.User);
                ini.SetValue("ConfigSwitch", "mode", mode);
                var msg = DwgInfoUtils.SetSnapGrid();
                ed.WriteMessage(msg);
                SystemManager.Instance.LOGGER.Info(msg);
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("環境設定 モード切替", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "環境設定 モード切替", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }
    }
}
