/*
 * Places title-block attribute text in the drawing. SetDefaultSetting builds the list of default
 * attribute infos and fills each one from any attribute definition in the drawing that has the
 * same tag. That list and the drawing's text style names go to a dialog. On OK, the edited infos
 * are created at the bottom-right corner of the drawing extents, with infos that lack a definition
 * put on the Zuwaku layer. This happens inside a transaction that is committed only when creation
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// 表題欄属性設定クラス
    /// </summary>
    class CmdInsertTitleBlock : BaseCommand
    {
        /// <summary>
        /// 表題欄属性を配置するレイヤ名
        /// </summary>
        private const string LayerZuwaku = "Zuwaku";

        /// <summary>
        /// function：終了処理 
        /// </summary>
        private void OnExit()
        {
            this.Exit();
        }

        /// <summary>
        /// 表題欄挿入設定を既定値で構築する。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <param name="setting"></param>
        private void SetDefaultSetting(Transaction tr, Database db, Editor ed, TitleBlockSetting setting)
        {
            TitleBlockFactory factory = new TitleBlockFactory();
            // Attribute definitions already present in the drawing; each default info below takes
            // its values from the definition with the same Tag.
            var insertAttr = factory.GetAttrDefAll(tr, db, ed);

            // Cleared first so that calling this again does not duplicate entries.
            setting.InfoList.Clear();

            Action<TitleBlockInfo> createInfo = (info) =>
              {
                  // Find returns the first match, so if two definitions share a tag, only the
                  // first is used.
                  var insertInfo = insertAttr.Find(dat => dat.Tag == info.Tag);
                  if (insertInfo != null)
                  {
                      // IsCreate marks an info backed by an existing definition; OnCommand moves
                      // only infos without it onto the Zuwaku layer.
                      info.IsCreate = true;
                      info.IsDisplay = insertInfo.IsDisplay;
                      info.IsInsert = insertInfo.IsInsert;
                      info.Prompt = insertInfo.Prompt;
                      info.TextString = insertInfo.TextString;
                      info.Layer = insertInfo.Layer;
                      info.TextStyle = insertInfo.TextStyle;
                      info.Position = insertInfo.Position;
                      info.Justify = insertInfo.Justify;
                      info.Height = insertInfo.Height;
                  }

                  // Infos with no matching definition are still added with their factory values,
                  // so the list holds every default in the order project, page, then creation-date
                  // items.
                  setting.InfoList.Add(info);
              };

            // 物件
            foreach (var info in factory.GetProjectAttrDefault())
            {
                createInfo(info);
            }

            // 図面
            foreach (var info in factory.GetPageAttrDefault())
            {
                createInfo(info);
            }

            // 作成日
            foreach (var info in factory.GetBaseSetNames())
            {
                createInfo(info);
            }
        }

        /// <summary>
        /// function：表題欄属性設定クラス
        /// </summary>
        [CommandMethod("IJE", "InsertTitleBlock", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // 初期化処理
                if (!Init())
                {
                    return;
                }

                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                if (!IsStartUp(doc, "表題欄属性", DrawKind.Zuwaku))
                {
                    return;
                }

                TitleBlockSetting setting = new TitleBlockSetting();

                // 現在ファイルのテキストスタイルを取得し
                // 表題欄挿入用のフォームに渡し、選択できるようにする
                List<string> styles = new List<string>();
                // Defaults and style names are read in one transaction; on failure it is aborted
                // and the exception is rethrown to the outer catch.
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        this.SetDefaultSetting(tr, db, doc.Editor, setting);

                        styles.AddRange(DwgInfoUtils.GetTextStyleNames(tr, doc.Database));
                        tr.Commit();
                    }
                    catch
                    {
                        tr.Abort();
                        throw;
                    }
                }

                // Empty only when the factory supplies no default infos at all, since every
                // default is added whether or not a definition matched.
                if (setting.InfoList.Count == 0)
                {
                    throw new Exception(string.Format("{0}データがありません。\n{1}",
                        "属性", "属性作成コマンドで属性を作成後、本機能を実行して下さい。"));
                }

                // ダイアログ表示
                FormCreateHyodairan frm = new FormCreateHyodairan(setting, styles);
                // Any result other than OK ends the command with nothing changed.
                DialogResult result = frm.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // 変更された設定値取得
                    TitleBlockSetting settingNew = frm.Setting;

                    if (settingNew.InfoList.Count > 0)
                    {
                        // 図面最大X値の右下に配置
                        Extents3d? ext = DwgInfoUtils.GetEntityExtentsAll(db);
                        if (!ext.HasValue)
                        {
                            ext = new Extents3d();
                            ext.Value.AddPoint(Point3d.Origin);
                        }

                        // The base point takes the maximum X and the minimum Y of the extents;
                        // e.g. extents (0,0)-(420,297) give (420,0,0).
                        double x = ext.Value.MaxPoint.X;
                        Point3d base_pos = new Point3d(x, ext.Value.MinPoint.Y, 0);

                        foreach (TitleBlockInfo info in settingNew.InfoList)
                        {
                            // Infos to insert that have no existing definition go on the Zuwaku
                            // layer; matched infos keep the layer copied from their definition.
                            if (info.IsInsert && !info.IsCreate)
                            {
                                info.Layer = LayerZuwaku;
                            }
                        }
                        using (Transaction tr = doc.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // Created before factory.Create so that the layer assigned above
                                // exists when the attributes are added.
                                DwgInfoUtils.CreateLayer(tr, db, LayerZuwaku);
                                //レイヤの作成

                                TitleBlockFactory factory = new TitleBlockFactory();
                                bool b = factory.Create(tr, db, settingNew, base_pos);
                                // When Create returns false, the transaction is left uncommitted
                                // and only a log entry is written; the user sees no message.
                                if (b)
                                {
                                    tr.Commit();
                                }
                                else
                                {
                                    SystemManager.Instance.LOGGER.Error("属性文字の作成に失敗");
                                }
                            }
                            catch
                            {
                                // Rethrown to the outer catch, which logs it and shows the error
                                // dialog.
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Fatal("表題欄属性設定", e);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "表題欄属性設定", e.Message);
            }
            finally
            {
                this.OnExit();
            }
        }
    }
}
