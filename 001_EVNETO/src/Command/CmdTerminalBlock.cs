/*
 * Writes terminal block attributes to terminal symbols that are picked one by one, numbering them
 * in sequence. Before the picking loop, GetTerminalBlockNames gathers the project's terminal
 * symbols, reading them from the database for pages without a document and from the drawing for
 * pages with one. It groups them by tag, location, maker and catalog number and gives each group a
 * next number one above its highest existing one. The user picks a group in the dialog. Each
 * picked symbol then gets that group's values in its own transaction, and the number rises after
 * every commit until the prompt is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;
using System.Windows.Forms;

using EVNETO.GUI;
using EVNETO.Common;
using EVNETO.ProjectObject;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Common.Interaction;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// 端子記号設定（区割NOを自動連番形式にするためのコマンド）
    /// </summary>
    class CmdTerminalBlock : EVNETO.Common.Page.PageCommand
    {
        #region コマンド実行

        [CommandMethod("IJE", "SetTerminalBlock", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // Init runs before the try block, so a false result returns without reaching the Exit
            // in finally.
            if (!Init()) { return; }
            try
            {

            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // エリア全体からシンボルを取得する
            FormTerminalBlock.TerminalInfo info = null;
            bool flag1st = false;
            using (FormTerminalBlock blockNo = new FormTerminalBlock(GetTerminalBlockNames()))
            {
                // ダイアログを開く
                if (Valrolio.Quavirel.ApplicationServices.Application.ShowModalDialog(blockNo) != DialogResult.OK) { return; }
                // The chosen group's values are read before the dialog is disposed; info is then
                // changed in place as numbers are used.
                info = blockNo.Info;
                flag1st = blockNo.Show1stTag;
            }

            Editor ed = doc.Editor;
            long pageNodeId = this.CurrentPageTransaction.PageNodeId;
            // Loops until the prompt is cancelled; any other non-OK status simply prompts again.
            while (true) 
            {
                    PromptEntityOptions peo = new PromptEntityOptions("\n端子シンボルを選択:");

                    PromptEntityResult rep = ed.GetEntity(peo);
                    if (rep.Status == PromptStatus.Cancel) { return; }

                    if (rep.Status == PromptStatus.OK)
                    {
                        ObjectId blockId = rep.ObjectId;


                        using (Transaction tran = db.TransactionManager.StartTransaction())
                        {
                            EVNETO.PageObject.PageObjectFactory factory = new EVNETO.PageObject.PageObjectFactory(tran, doc.Database, pageNodeId);
                            CircuitSymbol sym = factory.GetPageSymbol(blockId) as CircuitSymbol;
                            // Selections that are not circuit symbols, or are not terminals, are
                            // skipped; the continue leaves the using block, so the transaction is
                            // disposed without Commit and nothing is written.
                            if ((sym == null) || (sym.IsTerminal == false))
                            {
                                //  ダメなケース
                                continue;
                            }

                            BlockReference blkRef = tran.GetObject(blockId, OpenMode.ForRead) as BlockReference;
                            if (blkRef == null) { continue; }

                            // 属性を書き換え
                            List<AttributeReference> attrDone = new List<AttributeReference>();
                            bool isFirstNumber = true;
                            // Tags are matched case-insensitively: TAG, LOCATION, MAKER and
                            // CATALOGNO take the group's values, and attributes matched by no
                            // branch keep their text.
                            foreach (ObjectId attrId in blkRef.AttributeCollection)
                            {
                                AttributeReference attr = tran.GetObject(attrId, OpenMode.ForWrite) as AttributeReference;
                                string tag = attr.Tag;
                                if (String.Compare(tag, "TAG", true) == 0)
                                {
                                    attr.TextString = info.Tag;
                                    attr.Invisible = !flag1st;
                                    // flag1st is declared outside the picking loop, so once
                                    // cleared it stays cleared for the rest of the command. With
                                    // the option checked, only the first TAG written, on the first
                                    // symbol picked, is visible and every later one is hidden;
                                    // unchecked, all are hidden.
                                    flag1st = false; // 先頭以外は非表示
                                }
                                else if (String.Compare(tag, "LOCATION", true) == 0)
                                {
                                    attr.TextString = info.Location;
                                }
                                else if (String.Compare(tag, "MAKER", true) == 0)
                                {
                                    attr.TextString = info.Maker;
                                }
                                else if (String.Compare(tag, "CATALOGNO", true) == 0)
                                {
                                    attr.TextString = info.CatalogNo;
                                }
                                else if (tag.ToUpper().StartsWith("TERMINAL".ToUpper()))
                                {
                                    // Only tags of the form TERMINAL plus an integer get a number.
                                    // TERMINAL1 gives "1" and is renumbered, while TERMINAL alone
                                    // leaves an empty suffix and TERMINALA fails to parse, so both
                                    // keep their text. Every matching attribute on one symbol gets
                                    // the same NextNumber, and only the first is left visible.
                                    string numTag = tag.Substring("TERMINAL".Length);
                                    int number = 0;
                                    if (int.TryParse(numTag, out number))
                                    {
                                        attr.TextString = info.NextNumber.ToString();
                                        attr.Invisible = !isFirstNumber;
                                        isFirstNumber = false;
                                    }
                                }
                            }

                            // The symbol's own save runs inside the same transaction before
                            // Commit, so it is committed together with the attribute edits.
                            sym.AppSave(tran, db);
                            // NextNumber is raised only after a commit. For example, starting at
                            // 6, the first accepted symbol gets 6 and the next gets 7, while
                            // skipped selections use no number.
                            tran.Commit();

                            // 区割をインクリメント
                            info.NextNumber++;
                        }
                    }
            }
            }
            finally
            {
                Exit();
            }
        }


        /// <summary>
        /// プロジェクト内の端子記号の情報を取得する
        /// </summary>
        /// <returns></returns>
        private List<FormTerminalBlock.TerminalInfo> GetTerminalBlockNames()
        {
            List<FormTerminalBlock.TerminalInfo> result = new List<FormTerminalBlock.TerminalInfo>();

            // プロジェクトノードを取得する
            ProjectNode projNode = IJEApp.SystemManager.Instance.ProjectTreeManager.GetProjectNode(this._pageInfo);

            DBConnection db = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            string sqlStr = "SELECT SavePath, NodeId FROM CONF_StylePage";

            var drTable = db.Execute(sqlStr);
            var pageSet = drTable.AsEnumerable().Select(r => new
            {
                Path = projNode.GetFileFullPath(r.Field<string>("SavePath")),
                NodeId = r.Field<long>("NodeId")
            });


            // Each configured page is split by whether DwgInfoUtils.GetDocument returns a document
            // for its full path. Pages without one are read from the DWG_PageSymbol table, and
            // pages with one are read from that document's database.
            List<long> nonExistPageIds = new List<long>();
            Dictionary<long, Document> dicDocs = new Dictionary<long, Document>();
            foreach (var pageInfo in pageSet)
            {
                Document doc = DwgInfoUtils.GetDocument(pageInfo.Path);
                if (doc == null)
                {
                    nonExistPageIds.Add(pageInfo.NodeId);
                }
                else
                {
                    dicDocs[pageInfo.NodeId] = doc;
                }
            }
            // The page ids are joined into a comma list for the SQL IN clause; for example, pages
            // 4 and 9 give "4,9".
            string pageIdStr = string.Join(",", nonExistPageIds.Select(x => x.ToString()));

            // Selects stored symbol rows flagged as terminals (IsTerminal = 1) that belong to
            // those pages.
            string selectPageSymSql = String.Format("SELECT * FROM {0} WHERE {1} = 1 AND {2} IN ({3})",
                                                    IJEApp.ProjectDBDef.TableNames.DWG_PageSymbol,
                                                    IJEApp.ProjectDBDef.DWG_PageSymbol.IsTerminal,
                                                    IJEApp.ProjectDBDef.DWG_PageSymbol.PageNodeId,
                                                    pageIdStr);
            var drResults = db.Execute(selectPageSymSql);

            List<PageSymbolRecord> resultList = new List<PageSymbolRecord>();
            foreach (DataRow row in drResults.Rows)
            {
                // SymbolRecord取得
                PageSymbolRecord record = new PageSymbolRecord(row, true);
                resultList.Add(record);
            }

            //
            // オープン中の図面からは端子記号を図面から取得する
            //
            foreach (var group in dicDocs)
            {
                Document doc = group.Value;
                using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
                {
                    EVNETO.PageObject.PageObjectFactory factory = new EVNETO.PageObject.PageObjectFactory(tran, doc.Database, group.Key);

                    // 端子記号を取得
                    IList<CircuitSymbol> pageSymList = factory.GetAllSymbols<CircuitSymbol>(doc.Database);
                    // Circuit symbols and circuit wire symbols are both read from the drawing,
                    // keeping only terminals. They are converted to the same record type as the
                    // database rows, so both sources group together.
                    resultList.AddRange(pageSymList.Where(x => x.IsTerminal)
                                                   .Select(x => new PageSymbolRecord(x, doc.Database)));

                    IList<CircuitWireSymbol> pageWireSymList = factory.GetAllSymbols<CircuitWireSymbol>(doc.Database);
                    resultList.AddRange(pageWireSymList.Where(x => x.IsTerminal)
                                                        .Select(x => new PageSymbolRecord(x, doc.Database)));
                }
            }

            // 記号名・設置場所・メーカー名・型番でグループ化
            var results = resultList.GroupBy(x => new
            {
                x.Tag,
                Location = x.LocationNo,
                x.Maker,
                x.CatalogNo
            });

            foreach (var group in results)
            {
                FormTerminalBlock.TerminalInfo info = new FormTerminalBlock.TerminalInfo();

                // 記号名
                info.Tag = group.Key.Tag;

                // 設置場所
                info.Location = group.Key.Location;

                // メーカー名
                info.Maker = group.Key.Maker;

                // 型番
                info.CatalogNo = group.Key.CatalogNo;

                // 次の「番号」を確認
                List<int> numberLis = new List<int>();
                foreach(var item in group)
                {
                    foreach(var flotValue in item.GetAllAttributeRows())
                    {
                        // Numbers in use are collected from every attribute whose key starts with
                        // TERMINAL, ignoring case, and whose value parses as an integer;
                        // non-numeric values are ignored.
                        if (flotValue.Key.ToUpper().StartsWith("TERMINAL".ToUpper()))
                        {
                            int number = 0;
                            if (int.TryParse(flotValue.Value, out number))
                            {
                                numberLis.Add(number);
                            }
                        }
                    }
                }
                //  最大番号より１大きい番号を開始番号とすることにした
                if(numberLis.Any() == false)
                {
                    numberLis.Add(0);
                }
                // The next number is one above the largest in use. Values 3, 5 and 5 give 6, and a
                // group with no numeric value gets the seeded 0 and so starts at 1.
                info.NextNumber = numberLis.Distinct().Max() + 1;

                result.Add(info);
            }

            return result;
        }

        #endregion
    }
}
