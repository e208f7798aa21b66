/*
 * Runs the drawing-frame command. It reads any frame already stored in the drawing through
 * ZuwakuFactory and preloads FormCreateZuwaku with it. On OK it rebuilds the frame in one
 * transaction, deleting the old frame entities first when one existed, so the same command both
 * creates and edits. The view is then zoomed to the paper size.
 */
using System;
using System.IO;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Command.Helper;
using EVNETO.GUI;
using EVNETO.PageObject;

namespace EVNETO.Config
{
    /// <summary>
    /// 図枠作成
    /// </summary>
    public class CmdCreateZuwaku : BaseCommand
    {
        [CommandMethod("IJE", "CreateZuwaku", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) { return; }

                var doc = Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;

                // Stops unless IsStartUp accepts the active document for the Zuwaku drawing kind.
                if (!IsStartUp(doc, "図枠", DrawKind.Zuwaku)) { return; }

                //ビュー準備
                var form = new FormCreateZuwaku();

                //編集
                bool isEdit = false;

                //図枠情報取得
                ZuwakuFactory zf = new ZuwakuFactory();
                ZuwakuInfo zw = zf.Read(doc.Database);

                // A null result means no frame yet, so the form opens empty and nothing is deleted
                // later.
                if (zw != null)
                {

                    form.Zuwaku = zw;
                    SystemManager.Instance.LOGGER.DebugFormat("アドレス線種類={0} ／ 列種類={1} ／ 行種類={2}"
                        , zw.AddressLine, zw.ColNumberFlg, zw.RowNumberFlg);
                    isEdit = true;
                }

                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            if (isEdit)
                            {
                                // Deleting before Create keeps a single frame in the drawing when
                                // editing.
                                zf.DeleteEntity(tr, db, doc.Editor);
                            }

                            zf.Create(tr, db, form.Zuwaku);

                            //ZOOM EXTENTS
                            Point3d max = new Point3d(form.Zuwaku.PaperWidth, form.Zuwaku.PaperHeight, 0);
                            // Zooms to the box from the origin to the paper width and height; for
                            // example, 420 x 297 gives (0,0)-(420,297).
                            ViewUtility.ZoomExt(db, Point3d.Origin, max);

                            tr.Commit();
                        }
                        catch
                        {
                            // Any failure aborts the transaction so nothing is written. The
                            // exception is rethrown so the outer catch logs it as fatal and shows
                            // its message.
                            tr.Abort();
                            throw;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("図枠作成", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "図枠作成", ex.Message);
            }
            finally
            {
                // Exit runs on every path, including the early returns and a cancelled dialog.
                Exit();
            }
        }
    }
}
