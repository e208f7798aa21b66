/*
 * Replaces the drawing frame of the current page. Existing frames are found by their XData
 * application name, the user picks a frame drawing, and that file's plot setting names are read.
 * One transaction then unlocks layers, deletes the old frames, removes same-named plot settings
 * and inserts the new frame. It also stores the chosen path in the user ini file, writes the plot
 * settings and relocks layers before committing. Failures in the delete or insert steps return
 * without committing, and the drawing is saved only after a commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Ini;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// 図枠配置クラス
    /// </summary>
    public class CmdInsertZuwaku : PageCommand
    {
        /// <summary>
        /// function : 図枠配置クラス
        /// </summary>
        [CommandMethod("IJE", "InsertZuwaku", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                {
                    return;
                }

                Document doc = Application.DocumentManager.MdiActiveDocument;

                Database db = doc.Database;
                Editor ed = doc.Editor;

                // 配置された図枠情報を収集して図枠削除群リストに格納

                // 図枠削除群リスト
                List<ObjectId> delZuwaku = new List<ObjectId>();

                // ①シンボルの抽出条件を作成
                // 絞り込みたいオブジェクトの条件を設定し、リスト型で出力する
                TypedValue[] types = new TypedValue[1] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(ZuwakuSymbol).Name) };
                SelectionFilter filter = new SelectionFilter(types);

                // ②モデル空間から抽出条件にあてはまる図形の情報を取得
                PromptSelectionResult selResult = ed.SelectAll(filter);

                // Any other status, such as nothing found, leaves the list empty, and
                // DeleteExistZuwaku then deletes nothing.
                if (selResult.Status == PromptStatus.OK)
                {
                    // ③抽出条件に該当する図形群として、削除する図枠群のリストを生成する                
                    delZuwaku.AddRange(selResult.Value.GetObjectIds());
                }

                IniFile userIni = new IniFile(IniFile.FileKind.User);
                ProfileIO projectIni = new ProfileIO(null);
                ZuwakuFactory factory = new ZuwakuFactory();

                // The dialog starts from the frame folder in the project profile; an empty result
                // stops the command before any change is made.
                string dwgPath = factory.OpenFileDialog(projectIni.pathItem.Zuwaku + "\\*");
                if (string.IsNullOrEmpty(dwgPath))
                {
                    return;
                }

                string errorMsg;
                // A null info stops the command, showing the message that Read placed in errorMsg.
                ZuwakuInfo info = factory.Read(dwgPath, out errorMsg); 
                if (info == null)
                {
                    Common.Interaction.Message.Error(errorMsg);
                    return;
                }

                // 図枠ファイルに定義されている印刷レイアウト設定名称を取得
                List<string> plotNames = DwgDictionaryUtils.GetDwgPlotSettingNames(dwgPath);

                // All changes happen in this one transaction; the returns below leave it
                // uncommitted, so the unlock, the deletions and any partial insertion are not
                // kept.
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    // レイヤロック解除
                    ZuwakuFactory.SetLayerLock(tr, db, false);

                    // 図面挿入されている図枠を削除
                    if (!this.DeleteExistZuwaku(tr, db, delZuwaku))
                    {
                        // Layers are relocked before returning, although the transaction is left
                        // uncommitted.
                        Common.Interaction.Message.Error("既に図面に挿入されている図枠の削除に失敗しました。");
                        ZuwakuFactory.SetLayerLock(tr, db, true);
                        return;
                    }

                    // 図面に定義されている印刷レイアウト設定を削除
                    this.DeleteExistLayout(tr, db, plotNames);

                    // 図枠をブロックに挿入
                    if (!this.InsertZuwaku(tr, db, factory, ed, dwgPath))
                    {
                        //// レイヤロック設定
                        ZuwakuFactory.SetLayerLock(tr, db, true);
                        return;
                    }

                    // ユーザINIファイルに定義ファイル情報更新
                    userIni.SetValue(this.GetType().Name, "DwgPath", dwgPath);

                    // 図面に図枠定義の印刷レイアウト設定を入力する
                    if (!DwgDictionaryUtils.SetPlotSetting(tr, db, plotNames))
                    {
                        // A plot setting failure only warns; the inserted frame is still
                        // committed.
                        Common.Interaction.Message.Error("図枠の挿入に成功しましたが、印刷レイアウト設定の更新に失敗しました。\n" +
                                                         "手動でレイアウト設定を定義してください。");
                    }

                    //// レイヤロック設定
                    ZuwakuFactory.SetLayerLock(tr, db, true);

                    // Committed before the save below, so the save writes the new frame and
                    // settings.
                    tr.Commit();
                }

                // ObjectARXによるUIのロック防止
                DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);

            }
            catch (System.Exception e)
            {
                SystemManager.Instance.LOGGER.Fatal("図枠配置", e);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "図枠配置", e.Message);
            }
            finally
            {
                this.Exit();
            }
        }

        /// <summary>
        /// function: 既に図面に挿入されている図枠を削除する関数
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="delZuwaku"></param>
        private bool DeleteExistZuwaku(Transaction tr, Database db, List<ObjectId> delZuwaku)
        {
            // Returns false on the first exception, after logging it; frames deleted before that
            // point were changed only in the caller's transaction, which the caller then leaves
            // uncommitted.
            try
            {
                if (delZuwaku.Count > 0)
                {
                    foreach (ObjectId objId in delZuwaku)
                    {
                        // XData辞書の出力
                        ZuwakuSymbol zuwaku = new ZuwakuSymbol(objId);

                        // Both the deletion and the AppSave go through the caller's transaction.
                        zuwaku.Delete();
                        zuwaku.AppSave(tr, db);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Error(e);
                return false;
            }
        }

        /// <summary>
        /// function: 図面に定義されている印刷レイアウト設定を削除する関数
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="dwgPlotNames"></param>
        private bool DeleteExistLayout(Transaction tr, Database db, List<string> dwgPlotNames)
        {
            try
            {
                // Null means the frame file gave no plot setting names, so there is nothing to
                // remove and the step counts as a success.
                if (dwgPlotNames == null)
                {
                    return true;
                }

                // Opened for write because matching entries are removed from it.
                Valrolio.Quavirel.DatabaseServices.DBDictionary dic = tr.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForWrite) as Valrolio.Quavirel.DatabaseServices.DBDictionary;
                if (dic != null)
                {
                    //削除対象の印刷設定情報が残っているかを確認
                    foreach (DBDictionaryEntry plotSetting in dic.Cast<DBDictionaryEntry>().ToList())
                    {
                        //既に同名の印刷設定が存在する場合、一度削除しておく
                        if (dwgPlotNames.Contains(plotSetting.Key))
                        {
                            // Iteration runs over a ToList copy, so removing entries here does not
                            // change the collection being enumerated; same-named entries are
                            // cleared before SetPlotSetting writes the frame's settings.
                            dic.Remove(plotSetting.Key);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Error(e);
                return false;
            }
        }

        /// <summary>
        /// function: 図枠をブロックに挿入する関数
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="factory"></param>
        /// <param name="ed"></param>
        /// <param name="zuwakuPath"></param>
        /// <returns></returns>
        private bool InsertZuwaku(Transaction tr, Database db, ZuwakuFactory factory, Editor ed, string zuwakuPath)
        {
            try
            {
                // Inserted with the current UCS and this command's page info; a null result means
                // the frame could not be read.
                ZuwakuSymbol symbol = factory.Insert(tr, db,
                                                     ed.CurrentUserCoordinateSystem,
                                                     this._pageInfo,
                                                     zuwakuPath);
                if (symbol == null)
                {
                    Common.Interaction.Message.Error("図枠の読込に失敗しました。");
                    return false;
                }

                // Zooms to the new frame so that it is in view after the command.
                ViewUtility.ZoomEntity(symbol.GetObjectID(db));

                // レイヤロック設定
                ZuwakuFactory.SetLayerLock(tr, db, true);

                return true;
            }
            catch (Exception e)
            {
                // Exceptions here show a message and return false instead of reaching OnCommand's
                // catch, so the caller relocks layers and returns.
                Common.Interaction.Message.ErrorFormat("図枠の挿入に失敗しました。\n{0}", e.Message);
                return false;
            }
        }
    }
}
