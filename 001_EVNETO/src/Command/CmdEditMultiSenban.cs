/*
 * Lets the user bulk-edit the wire-number symbols on the selected drawing pages through one dialog
 * and writes the edits back into each drawing. OnCommand checks the selection and, outside batch
 * mode, saves open pages before calling InternalExecuteCommand. That method fills a table with one
 * row per symbol (CreateSourceDataTable and SetTableData), shows FormEditMultiSenban, then hands
 * the changed rows to UpdateSymbols. UpdateSymbols groups the rows by page and applies them in
 * UpdateSymbolAttributes. Each page is reached either through its open document or by reading its
 * DWG file into a CadDatabase. CalculateSize gives the symbol height both for the dialog's Size
 * column and as the base for rescaling.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.Command
{
    /// <summary>
    /// The command and all its helpers are static apart from OnCommand, so InternalExecuteCommand
    /// can also be called with page ids directly, without the selection handling.
    /// </summary>
    class CmdEditMultiSenban : BaseCommand
    {
        /// <summary>
        /// Column order of the dialog's source table, 12 names. SetTableData fills rows by position
        /// with 11 values, so Format is left as DBNull and the Countup value lands in the Base
        /// slot. Reordering this list changes which value goes into which column.
        /// </summary>
        private static List<string> _colomnTexts = new List<string>()
        {
            ProjectDBDef.DWG_SenbanSymbol.Handle.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.PageNodeId.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.Prefix.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.Number.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.Suffix.ToString(),
            DisplayNameStr,
            ProjectDBDef.DWG_SenbanSymbol.WireName.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.Base.ToString(),
            SizeStr,
            ProjectDBDef.DWG_SenbanSymbol.Kakutei.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.WireNumberType.ToString(),
            ProjectDBDef.DWG_SenbanSymbol.Format.ToString(),
        };

        /// <summary>
        /// Column names used both when building rows and when reading the edited rows back. The
        /// static list above refers to them, which works because they are compile-time constants.
        /// </summary>
        public const string SizeStr = "Size";

        public const string CountUpStr = "CountUp";

        public const string DisplayNameStr = "DisplayName";

        #pragma warning disable 1591
        [CommandMethod("IJE", "EditMultiSenban", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails, the method returns before anything is selected; the finally block
                // still calls Exit.
                if (!Init())
                    return;

                // In batch mode the page selection is taken without the open-file confirmation and
                // save below.
                var ids = Common.IJEApp.SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch, null).ToList();
                if (ids == null || !ids.Any())
                {
                    Common.Interaction.Message.Error("対象の図面を選択してください。");
                    return;
                }

                IEnumerable<long> pageNodeIds;
                if (!IsBatch)
                {
                    // 選択されているものが開いていたら保存するか確認
                    if (!ProjectMenuCommandUtils.ConfirmFileOpened())
                    {
                        Common.IJEApp.SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、一括属性編集処理中断");
                        return;
                    }

                    // 1個ずつ開いて操作するので、図面を開いている場合は一旦保存する
                    var ret = Common.Page.BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                    Common.IJEApp.SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", ret);
                }

                // The selected nodes are reduced to their ids; pages that turn out not to be
                // PageNodes are logged and skipped later, not here.
                pageNodeIds = ids.Select(a => a.Id);
                InternalExecuteCommand(pageNodeIds);
            }
            catch (System.Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("一括属性編集", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "一括属性編集", ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns for no selection or a cancelled
                // confirmation.
                Exit();
            }
        }

        /// <summary>
        /// 属性一括編集ダイアログ表示と入出力を行う
        /// </summary>
        /// <param name="ids">図面ノードIDリスト</param>
        /// <returns>ダイアログがキャンセルされた場合、false</returns>
        public static bool InternalExecuteCommand(IEnumerable<long> ids)
        {
            using (FormEditMultiSenban frm = new FormEditMultiSenban())
            {
                // The whole table is built before the dialog opens, so every selected page is read
                // once up front.
                frm.InputTable = CreateSourceDataTable(ids);
                if (frm.ShowDialog() != System.Windows.Forms.DialogResult.OK || frm.ChangedDataTable == null)
                    return false;

                // 変更後のデータを取り込む
                UpdateSymbols(frm.ChangedDataTable, frm.ClmPageNodeIdName);
            }

            return true;
        }

        /// <summary>
        /// Applies the dialog's edited rows back to the drawings, one page per group;
        /// pageNaodeIdStr names the column that holds each row's page node id.
        /// </summary>
        private static void UpdateSymbols(DataTable changedDataTable, string pageNaodeIdStr)
        {
            // 属性一括編集ダイアログ内の図面番号を開く
            var pageGroups = changedDataTable.AsEnumerable().ToLookup(a => a[pageNaodeIdStr]);
            // Each group holds all edited rows of one page, so each drawing is opened and saved
            // once whatever its number of symbols.
            foreach (var pageGroup in pageGroups)
            {
                // Cells hold strings, because the source table's columns were added untyped; a key
                // that does not parse as a long skips the whole group silently.
                if (!System.Int64.TryParse((string)pageGroup.Key, out var nodeId))
                    continue;

                var pageNode = WorkDbTool.GetNode(Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, nodeId) as PageNode;
                if (pageNode == null)
                {
                    Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("ページが開けません（PageNodeが取得できない） : pageId={0}", nodeId);
                    continue;
                }
                // An open page is edited in its live document; a closed page is edited by loading
                // its DWG file directly.
                if (pageNode.isOpened())
                {
                    var doc = pageNode.GetDocument();
                    if (doc == null)
                        continue;

                    // The document lock is needed to write to a document the editor holds open; it
                    // is held until the save below completes.
                    using (doc.LockDocument())
                    {
                        using (var tr = doc.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                UpdateSymbolAttributes(tr, doc.Database, pageNode.Id.Id, pageGroup, changedDataTable.Columns);
                                tr.Commit();
                            }
                            catch (System.Exception ex)
                            {
                                tr.Abort();
                                Common.IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                            }
                        }
                        // Called whether the transaction committed or was aborted, so a failed
                        // page is still saved, with its unchanged content.
                        DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);
                    }
                }
                else
                {
                    // The false argument to CadDatabase and the read-share mode come straight from
                    // the call; the file is saved back in place below.
                    using (var jwcad = new CadDatabase(false))
                    {
                        jwcad.ReadDwgFile(pageNode.GetDwgFullPath(), System.IO.FileShare.Read, false, "");
                        using (var tr = jwcad.StartTransaction())
                        {
                            try
                            {
                                UpdateSymbolAttributes(tr, jwcad.Database, pageNode.Id.Id, pageGroup, changedDataTable.Columns);
                                tr.Commit();
                            }
                            catch (System.Exception ex)
                            {
                                tr.Abort();
                                Common.IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                            }
                        }
                        // Closed pages also need the project database tables refreshed from the
                        // edited drawing, which SaveAll does for this page's node id.
                        jwcad.Save();

                        // 回線番号関連テーブルの保存
                        var db = Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
                        var pageObjectDBManager = new PageObjectDBManager(db.Path);
                        pageObjectDBManager.SaveAll(jwcad.Database, pageNode.Id.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Finds each row's symbol on the page by handle and applies prefix, number, suffix,
        /// count-up type, fixed flag, wire number type and size. Any exception propagates to the
        /// caller, which aborts the whole page's transaction.
        /// </summary>
        private static void UpdateSymbolAttributes(Transaction tr, Database db, long pageNodeId, IGrouping<object, DataRow> pageGroup, DataColumnCollection cols)
        {
            // 対象図面の回線番号を取得
            var factory = new PageObjectFactory(tr, db, pageNodeId);
            var wes = factory.GetAllWireElements(db);
            // Elements that are not Segments map to null; Distinct leaves at most one null, so the
            // single Remove below clears it.
            var senbans = wes.Select(x => (x as Segment)?.GetWireNoSymbol(tr, db)).Distinct().ToList();

            // 回線番号を更新する
            senbans.Remove(null);
            foreach (var pg in pageGroup)
            {
                // Rows whose handle matches no symbol on this page are ignored.
                var senban = (string)pg[ProjectDBDef.DWG_SenbanSymbol.Handle.ToString()];
                var noSymbol = senbans.FirstOrDefault(x => x.Handle == senban);
                if (noSymbol != null)
                {
                    int no = 0;
                    // A blank or non-numeric Number keeps the symbol's current number, while
                    // Prefix and Suffix are always overwritten, even with empty text.
                    if (!int.TryParse(pg[ProjectDBDef.DWG_SenbanSymbol.Number.ToString()].ToString(), out no))
                        no = noSymbol.Number;

                    noSymbol.Prefix = pg[ProjectDBDef.DWG_SenbanSymbol.Prefix.ToString()].ToString();
                    noSymbol.Number = no;
                    noSymbol.Suffix = pg[ProjectDBDef.DWG_SenbanSymbol.Suffix.ToString()].ToString();

                    // Reads a CountUp column, which must exist in the changed table or the indexer
                    // throws and the page's transaction is aborted. The text is mapped back to its
                    // key by reverse lookup in the dialog's dictionary; unknown text leaves
                    // Countup unchanged.
                    var countUpTypeStr = pg[CountUpStr].ToString();
                    if(FormEditMultiSenban.CountUpDictionary.Values.Contains(countUpTypeStr))
                    {
                        var countUpKey = int.Parse(FormEditMultiSenban.CountUpDictionary.FirstOrDefault(x => x.Value == countUpTypeStr).Key.ToString());
                        noSymbol.Countup = countUpKey;
                    }

                    // Kakutei changes only when the cell parses as a boolean such as "True" or
                    // "false".
                    var kakutei = false;
                    if (bool.TryParse(pg[ProjectDBDef.DWG_SenbanSymbol.Kakutei.ToString()].ToString(), out kakutei))
                        noSymbol.Kakutei = kakutei;

                    // Field<string> turns a DBNull cell into null, so an empty cell clears
                    // WireNumberType.
                    noSymbol.WireNumberType = pg.Field<string>(ProjectDBDef.DWG_SenbanSymbol.WireNumberType.ToString());

                    //サイズ変更----------------
                    double tgtSize = 0;
                    var ent = noSymbol.GetBlockReference(tr, db);

                    // Size is applied only when the cell parses as a number and the symbol has a
                    // block reference.
                    if (double.TryParse(pg[SizeStr].ToString(), out tgtSize) && ent != null)
                    {
                        // Only the elements tied to this symbol are passed on, so CalculateSize
                        // can find their primary segment's orientation.
                        var elements = wes.Where(x => x.GetWireNoSymbolHandle() == noSymbol.Handle);

                        double size = CalculateSize(ent, noSymbol, elements);
                        // A zero target or measured size would give a zero or infinite scale
                        // factor; continue moves to the next row without reaching AppSave.
                        if (tgtSize == 0 || size == 0)
                            continue;

                        var style = noSymbol.GetStyle();
                        // Sizes within 0.0001 count as equal, matching the rounding in
                        // CalculateSize, so an untouched Size cell does not rescale.
                        if (!MathUtility.IsEqualReal(tgtSize, size, 0.0001))
                        {
                            // Scaling is about the block's insertion point. For example, a
                            // measured 2.5 and a target of 5 give a factor of 2.
                            var mtx = Matrix3d.Scaling(tgtSize / size, ent.Position);
                            ent.UpgradeOpen();
                            ent.TransformBy(mtx);
                            ent.DowngradeOpen();
                        }
                    }
                    //最後のSave
                    noSymbol.AppSave(tr, db);
                }
            }
        }

        /// <summary>
        /// Builds a SELECT of the symbol columns from the project work database. Its fields partly
        /// match _colomnTexts but lack DisplayName, Size and Format.
        /// </summary>
        private static DataTable CreateTable(IEnumerable<long> pageIds)
        {
            DataTable datatable = new DataTable();
            // The ids are joined into an IN list; for ids 3 and 7 the clause is " WHERE
            // <PageNodeId> IN (3,7)". With no ids the WHERE is dropped and every row is selected.
            string whereCause = pageIds.Any()
                ? string.Format(" WHERE {0} IN ({1})", ProjectDBDef.DWG_SenbanSymbol.PageNodeId, string.Join(",", pageIds))
                : string.Empty;

            string query = "SELECT" +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.Handle) +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.PageNodeId) +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.Prefix) +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.Number) +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.Suffix) +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.WireName) +
                string.Format(" {0},", ProjectDBDef.DWG_SenbanSymbol.Base) +
                string.Format(" {0}, ", ProjectDBDef.DWG_SenbanSymbol.Kakutei) +
                string.Format(" {0} ", ProjectDBDef.DWG_SenbanSymbol.WireNumberType) +
                string.Format(" FROM {0}", ProjectDBDef.TableNames.DWG_SenbanSymbol) +
                whereCause;

            using (var db = new DBConnection())
            {
                var path = Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
                db.Connect(path, true);
                datatable = db.Execute(query);
            }
            return datatable;
        }

        /// <summary>
        /// Builds the dialog's input by reading every given page. A page that cannot be resolved,
        /// or whose read throws, adds no rows but does not stop the rest.
        /// </summary>
        private static DataTable CreateSourceDataTable(IEnumerable<long> ids)
        {
            DataTable dt = new DataTable();
            foreach (var a in _colomnTexts)
            {
                dt.Columns.Add(a);
            }

            foreach (var nodeId in ids)
            {
                var pageNode = WorkDbTool.GetNode(Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, nodeId) as PageNode;
                if (pageNode == null)
                {
                    Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("ページが開けません（PageNodeが取得できない） : pageId={0}", nodeId);
                    continue;
                }
                // Same open or closed split as UpdateSymbols, but read only.
                if (pageNode.isOpened())
                {
                    var doc = pageNode.GetDocument();
                    if (doc == null)
                        continue;

                    using (doc.LockDocument())
                    using (var tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            SetTableData(tr, doc.Database, nodeId, dt);
                        }
                        catch (System.Exception ex)
                        {
                            Common.IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                        }
                        // Always aborted, since nothing is meant to be written while collecting
                        // data; aborting after a caught exception is the same call.
                        tr.Abort();
                    }
                }
                else
                {
                    using (var jwcad = new CadDatabase(false))
                    {
                        // The DWG file is read directly and never saved, so the file on disk is
                        // left as it is.
                        jwcad.ReadDwgFile(pageNode.GetDwgFullPath(), System.IO.FileShare.Read, false, "");
                        using (var tr = jwcad.StartTransaction())
                        {
                            try
                            {
                                SetTableData(tr, jwcad.Database, nodeId, dt);
                            }
                            catch (System.Exception ex)
                            {
                                Common.IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                            }
                            tr.Abort();
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Adds one row per wire-number symbol found on the page, in the positional order of
        /// _colomnTexts. Symbols without a block reference are skipped and so cannot be edited.
        /// </summary>
        private static void SetTableData(Transaction tr, Database db, long pageNodeId, DataTable table)
        {
            // 対象図面の回線番号を取得
            var factory = new PageObjectFactory(tr, db, pageNodeId);
            var wes = factory.GetAllWireElements(db);
            var senbans = wes.Select(x => (x as Segment)?.GetWireNoSymbol(tr, db)).Distinct().ToList();
            senbans.Remove(null);

            //回線番号リストの情報を取得
            foreach (var no in senbans)
            {
                var ent = no.GetBlockReference(tr, db);

                if (ent == null)
                    continue;

                var elements = wes.Where(x => x.GetWireNoSymbolHandle() == no.Handle);
                var size = CalculateSize(ent, no, elements);

                //展開計算
                string displayName = string.Empty;
                // DisplayName shows Number in the count-up scheme: 0 is octal (10 gives "12"), 1
                // is decimal, 2 is uppercase hex (255 gives "FF"), and 3 is the alphabetic form
                // from WireNoUtils. Any other value leaves it empty.
                switch (no.Countup)
                {
                    case 0:
                        displayName = Convert.ToString(no.Number, 8);
                        break;
                    case 1:
                        int i = no.Number;
                        displayName = i.ToString();
                        break;
                    case 2:
                        displayName = Convert.ToString(no.Number, 16).ToUpper();
                        break;
                    case 3:
                        displayName = WireNoUtils.ConvertAlphabet(no.Number, true);
                        break;
                }
                //返却値設定
                table.Rows.Add(no.Handle, pageNodeId, no.Prefix, no.Number, no.Suffix, displayName, no.WireName, no.Countup, size, no.Kakutei, no.WireNumberType);
            }
        }

        /// <summary>
        /// Measures the symbol's height as its vertical bounding-box extent on a clone turned back
        /// to an unrotated pose, so the live block is never moved.
        /// </summary>
        private static double CalculateSize(BlockReference noRef, WireNoSymbol no, IEnumerable<WireElement> elements)
        {
            // 回転を戻した状態の複製で高さを測る
            var copy = noRef.Clone() as BlockReference;
            // The style's rotation is undone below through its Radian value.
            var style = no.GetStyle();

            // With no elements, or no primary segment among them, the wire counts as vertical.
            bool isVertical = true;
            if (elements != null && elements.Any())
            {
                var primary = elements.OfType<Segment>().FirstOrDefault(x => x.IsWireNoPrimary);
                if (primary != null)
                    isVertical = primary.IsVertical();
            }

            // A vertical wire with StyleRotate 0 gets an extra -90 degree turn; all others get
            // none. The total rotation is this angle minus the style's angle, about the symbol
            // position.
            double angle = (no.StyleRotate == 0 && isVertical) ? -MathUtility.DegreeToRadian(90) : 0;
            copy.TransformBy(Matrix3d.Rotation(angle - style.Radian, new Vector3d(0, 0, 1), no.GetPosition()));

            var bounds = copy.Bounds.Value;
            double height = bounds.MaxPoint.Y - bounds.MinPoint.Y;
            // Rounded to a 0.0001 grid with .NET's default to-even rounding; for example, 2.49997
            // becomes 24999.7 steps, rounds to 25000, and gives 2.5.
            height = Math.Round(height / 0.0001) * 0.0001;

            // The clone is disposed here only when the bounds call succeeds; if Bounds has no
            // value, .Value throws first.
            copy.Dispose();
            return height;
        }
    }
}
