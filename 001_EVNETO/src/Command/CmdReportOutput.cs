/*
 * Implements the report-output command for the drawing editor. It takes the pages selected in the
 * project tree, asks for output settings in FormOutput, builds a ReportGenerator for the chosen
 * category and generates records filtered by page, location and tag. CSV and Excel output is
 * written in one pass by ReportOutputCsvExcel, and the output file is then opened. For drawing
 * output, OnCommand first splits the records into ReportDataPerDocument chunks, creating new pages
 * when needed. A second loop then formats each chunk into its document inside a transaction,
 * places tables side by side or lets the user drag them, and registers and saves the result. Init,
 * the DBMonitorDisabler and Exit bracket the whole command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Utility;
using EVNETO.DBManager;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Report;
using EVNETO.Report.Formatter;
using System.Linq;
using EVNETO.Command.Helper;
using System.Diagnostics;
using EVNETO.Report.Editor;
using EVNETO.Common.SQLite;
using System.IO;
using static EVNETO.ProjectObject.SheetAttribute;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using IJEApp = EVNETO.Common.IJEApp;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Command
{
    /// <summary>
    /// 帳票出力コマンドクラス
    /// </summary>
    public class CmdReportOutput : BaseCommand
    {
        #region プライベート

        /// <summary>
        /// One queued table: the records to format, the document to format them into, and the
        /// insertion point; Position stays null when no point was calculated and is passed to the
        /// formatter's Output as is.
        /// </summary>
        private class ReportDataPerDocument
        {
            public List<object> Items { get; set; }
            public Document Document { get; set; }
            public Point3d? Position { get; set; }
        }

        /// <summary>
        /// Maps the output type to a formatter and hands it the form path through SetFormat; Csv
        /// and Excel also receive the output file path. Any other type, NewPage included, returns
        /// null, which is why callers turn NewPage into CurrentPage before calling.
        /// </summary>
        private ReportFormatter CreateFormatter(OutputInfo info, ReportFormInfo repInfo)
        {
            ReportFormatter formatter = null;

            switch (info.TypeOutput)
            {
                case Output.CurrentPage:
                    formatter = new DwgReportFormatter(info.TypeCategory, repInfo);
                    formatter.SetFormat(info.FormPath);
                    break;

                case Output.Csv:
                    formatter = new CsvReportFormatter(info.TypeCategory, repInfo, info.OutputPath);
                    formatter.SetFormat(info.FormPath);
                    break;
                case Output.Excel:
                    formatter = new ExcelReportFormatter(info.TypeCategory, repInfo, info.OutputPath);
                    formatter.SetFormat(info.FormPath);
                    break;
            }

            return formatter;
        }

        /// <summary>
        /// 帳票生成オブジェクトの作成
        /// </summary>
        /// <param name="category">帳票区分</param>
        /// <returns></returns>
        private ReportGenerator CreateReportGenerator(Category category)
        {
            // Returns null for any category not listed here; OnCommand checks for that and reports
            // the category as unsupported.
            ReportGenerator generator = null;

            switch (category)
            {
                case Category.Buhin:
                    generator = new PartsListReportGenerator();
                    break;

                case Category.BuhinShukei:
                    generator = new PartsAggregateReportGenerator();
                    break;

                case Category.NetList:
                    generator = new NetListReportGenerator();
                    break;

                case Category.Mokuji:
                    generator = new MokujiReportGenerator();
                    break;

                case Category.Tanshidai:
                    generator = new TanshidaiReportGenerator();
                    break;

                case Category.DeviceList:
                    generator = new DeviceListReportGenerator();
                    break;

                case Category.CableList:
                    generator = new CableListReportGenerator();
                    break;
            }
            return generator;
        }
        
        /// <summary>
        /// 図面を指定位置に移動させる
        /// </summary>
        /// <param name="doc">図面データを含んだドキュメントオブジェクト</param>
        /// <param name="id">図面ブロック参照ID</param>
        /// <param name="info">帳票出力パラメータ</param>
        /// <returns></returns>
        private bool MoveReportDwg(Document doc, ObjectId id, OutputInfo info)
        {
            // Base point the drag is measured from: the lower-left corner of the table just
            // created.
            Point3d ptStart = new Point3d();
            bool ret = false;

            // ブロック参照を選択
            ObjectId[] arId = { id };
            // Editor.Drag needs a selection set, so the single block reference is wrapped in one
            // to be previewed while moving.
            SelectionSet ss = SelectionSet.FromObjectIds(arId);

            // ブロック参照の左下点を原点に移動させる
            ptStart = new Point3d(0, 0, 0);
            // This first transaction only reads geometry to compute ptStart and is never
            // committed.
            using (Transaction tr1 = doc.TransactionManager.StartTransaction())
            {
                try
                {
                    ViewUtility.ZoomExt(doc.Database);

                    Entity ent = tr1.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent != null)
                    {
                        if (ent is BlockReference)
                        {
                            BlockReference breRef = ent as BlockReference;
                            BlockTableRecord btrTmp = tr1.GetObject(breRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                            // Fallback extents if the block definition has no polyline; the loop
                            // keeps the extents of the last polyline it meets, not a union of all
                            // of them.
                            Extents3d ext = new Extents3d(new Point3d(0, 0, 0), new Point3d(1, 1, 1));
                            foreach (ObjectId objId in btrTmp)
                            {
                                Entity en = tr1.GetObject(objId, OpenMode.ForRead) as Entity;
                                if (en == null) continue;

                                Polyline pl = en as Polyline;
                                if (pl != null)
                                {
                                    ext = pl.GeometricExtents;
                                }
                            }

                            //BlockReference.Positionの取得とUCSの取得方法が違うため差異が生じる
                            //固定値は0,0,0のはずなので強引に差分を取る
                            Vector3d sa = breRef.Position - Point3d.Origin;
                            // Shifts the polyline corner, taken in block-definition coordinates,
                            // by the insertion point; e.g. a corner at (0,0) in a block inserted
                            // at (100,50) gives ptStart (100,50).
                            ptStart = ext.MinPoint + sa;
                        }
                        else
                        {
                            // Any other entity uses the lower-left corner of its own extents.
                            ptStart = ent.GeometricExtents.MinPoint;
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }

            // Holds the last displacement produced by the sampler below, so the same move can be
            // applied for real once the drag ends.
            Matrix3d matrix = Matrix3d.Identity;

            // The sampler runs as the cursor moves, and mat is the preview transform; e.g. cursor
            // (120,60) with ptStart (100,50) gives a displacement of (20,10). NoChange is returned
            // while the cursor sits on the base point.
            PromptPointResult res = doc.Editor.Drag(
                ss,							// SelectionSet
                "\n配置先を指定:",			// メッセージ
                delegate (Point3d pt, ref Matrix3d mat)
                {
                    if (pt == ptStart)
                        return SamplerStatus.NoChange;

                    matrix = Matrix3d.Displacement(pt - ptStart);
                    mat = matrix;

                    return SamplerStatus.OK;
                }
            );

            //移動中のブロックを確定
            using (Transaction tr2 = doc.TransactionManager.StartTransaction())
            {
                try
                {
                    // Opened for write because the block is either moved or erased here.
                    Entity ent = tr2.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (ent != null)
                    {
                        // An accepted drag applies the final displacement and makes the method
                        // return true; a cancelled one leaves ret false.
                        if (res.Status == PromptStatus.OK)
                        {
                            ent.TransformBy(matrix);
                            ret = true;
                        }
                        else
                        {
                            //配置を中止した場合はDWGを削除
                            ent.Erase();
                        }
                    }
                    // Committed in both branches, so an erase on cancel is kept as well.
                    tr2.Commit();
                }
                catch
                {
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads a DWG into a side database and returns the height of the last polyline in its
        /// model space. Returns -1 when model space cannot be found, and 1 from the fallback
        /// extents when no polyline exists.
        /// </summary>
        private double GetRowSizeFromDWG(String dwgFilePath)
        {
            Extents3d ext = new Extents3d(new Point3d(0, 0, 0), new Point3d(1, 1, 1));

            using (Database dbTmp = new Database(false, true))
            {
                // Opens the file for reading with code-page conversion allowed and no password.
                dbTmp.ReadDwgFile(dwgFilePath, FileShare.Read, true, null);

                ObjectId idTmpMsp = DwgInfoUtils.GetBlockTableRecordId(dbTmp, BlockTableRecord.ModelSpace, true);
                if (!idTmpMsp.IsValid) return -1;

                using (Transaction tr = dbTmp.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btrMsptmp = tr.GetObject(idTmpMsp, OpenMode.ForRead) as BlockTableRecord;
                    if (btrMsptmp == null) return -1;

                    foreach (ObjectId objId in btrMsptmp)
                    {
                        Entity sampleEnt = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                        if (sampleEnt == null) continue;

                        Polyline pl = sampleEnt as Polyline;
                        if (pl != null)
                        {
                            ext = pl.GeometricExtents;
                        }
                    }

                }
            }

            return ext.MaxPoint.Y - ext.MinPoint.Y;
        }

        #endregion プライベート

        #region パブリック

        /// <summary>
        /// コマンド実行処理
        /// </summary>
        [CommandMethod("IJE", "ReportOutput", CommandFlags.Redraw)]
        public override void OnCommand()
        {
            DBMonitorDisabler disabler = null;
            // Every return inside this try passes through finally, so Exit runs even when Init
            // fails and disabler is still null.
            try
            {
                //初期化
                if (false == Init()) return;
                // Created only after Init succeeds; it is disposed in finally.
                disabler = new DBMonitorDisabler();

                //プロジェクトツリーのViewから選択されているページIDを取得
                List<long> lstPgId = new List<long>();
                // Only the numeric ids of the selected nodes are kept; they become the page filter
                // and are later passed to OnReportCreated.
                foreach (NodeId id in IJEApp.SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch, null))
                {
                    lstPgId.Add(id.Id);
                }

                //ページが一つも選択されていない場合はメッセージを出す
                if (lstPgId.Count <= 0)
                {
                    Message.Error("1つ以上のページを選択して下さい。");
                    return;
                }

                //帳票出力パラメータウィンドウ表示
                FormOutput frm = new FormOutput(lstPgId);
                // Cancelling the dialog ends the command with nothing generated.
                if (DialogResult.OK != frm.ShowDialog()) return;

                //帳票出力パラメータプロパティ取得
                OutputInfo info = frm.GetInfo();
                ReportFormInfo repInfo = frm.GetReportInfo();


                //帳票生成オブジェクトの作成
                ReportGenerator generator = CreateReportGenerator(info.TypeCategory);
                // Guards against categories CreateReportGenerator does not handle.
                if (null == generator)
                {
                    Message.Error("選択された帳票には対応しておりません。");
                    return;
                }

                //オプションの設定
                generator.IncludeOptions = info.IncludeOptions;

                //帳票生成
                Dictionary<ConditionColumn, IEnumerable<object>> conditions = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.PageNodeId, lstPgId.Cast<object>() },
                    { ConditionColumn.LocationNo, info.Locations },
                    { ConditionColumn.Tag, info.Tags },
                };

                // Copied to a List because the records are padded and cut into chunks below.
                List<object> records = generator.Generate(conditions).ToList();

                //CSV,Excelの場合以下で処理はおわり
                if (info.TypeOutput == Output.Csv
                    || info.TypeOutput == Output.Excel)
                {
                    // File output is done in a single pass, so the chunking below only applies to
                    // drawing output.
                    ReportOutputCsvExcel(info, repInfo, records, generator, lstPgId);
                    return;
                }


                //以下、DWG帳票出力の場合


                List<ReportDataPerDocument> lstRepDoc = new List<ReportDataPerDocument>();

                // Fixed-row splitting needs the record count to be a multiple of the row count, so
                // that every table comes out full.
                if (info.TableDivideSetting.DivideTable == true //表を分割
                    && info.TableDivideSetting.RowNumFix == true   //行数指定
                    && info.TableDivideSetting.FixedRowCount > 0)   //行数が設定されている
                {

                    //空白行を入れる
                    int setBlank = records.Count % info.TableDivideSetting.FixedRowCount;
                    // e.g. 23 records with 10 rows per table: 23 % 10 = 3, so 10 - 3 = 7 blank
                    // rows are added, giving 30 records.
                    if (setBlank > 0)
                    {
                        setBlank = info.TableDivideSetting.FixedRowCount - setBlank;
                    }
                    for (int i = 0; i < setBlank; i++)
                    {
                        // A null record stands for a blank row and is passed to the formatter like
                        // any other item.
                        records.Add(null);
                    }

                    //別ページ名で表を別ページへ分割
                    if (info.TypeOutput == Output.CurrentPage &&
                         info.TableDivideSetting.DivideToSame == false)
                    {
                        //先頭の1個を最初のドキュメントで出力する
                        ReportDataPerDocument repDatas = new ReportDataPerDocument()
                        {
                            Document = Application.DocumentManager.MdiActiveDocument,
                            Items = records.Take(info.TableDivideSetting.FixedRowCount).ToList(),
                            Position = null
                        };

                        // The first full table always goes into the document that is active now,
                        // with no fixed position.
                        lstRepDoc.Add(repDatas);

                        if (records.Any())
                        {
                            // After padding the count is a multiple of the row count, so this
                            // removes exactly one full table.
                            records.RemoveRange(0, info.TableDivideSetting.FixedRowCount);
                        }

                        //残りがまだある場合は、ページ図面を作成して出力位置を調べておく
                        if (records.Any())
                        {
                            //モノクロは元図面出力のみ対応。新規ページを作ろうとすると落ちる不具合に対応
                            if (IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage() == null)
                            {
                                // Further tables need new pages, which can only be created when a
                                // page drawing is current, so the command stops here.
                                Message.Error("帳票が分割されるため、この図面に挿入することができません。\n" +
                                            "ページ図面をカレントにしてください。");
                                return;
                            }
                            // Declining leaves only the first queued table unformatted as well,
                            // because return skips the output loop.
                            if(Message.YesNo("行数が指定されているため新規ページを作成する必要があります。\n" +
                                            "続行しますか?") == DialogResult.No)
                            {
                                return;
                            }
                            else
                            {
                                // Switching to NewPage makes the loop below create a page for each
                                // remaining table.
                                info.TypeOutput = Output.NewPage;
                            }
                           
                        }



                    }
                }


                // Insertion point for the chunk being queued; it stays null when no page frame is
                // found.
                Point3d? startPos = null;
                // Number of chunks queued so far; it is checked against the tables-per-page limit.
                int repCount = 0;

                //新規ページへ反映 繰り返し
                NodeId pageNodeItr = null;
                // Set only when later pages are created through CreateAutoNewPage; a non-null
                // value makes the generator be rebuilt before formatting.
                NodeId newPageNode = null;
                // Counts pages created and feeds the numeric or alphabetic page-name suffix.
                int pageCounter = 0;

                // Each pass takes one chunk off the front of records until none remain.
                while (records.Any()) //挿入するデータがある限りループする
                {
                    // Pages are created here only in NewPage mode; other modes reuse the active
                    // document.
                    if (info.TypeOutput == Output.NewPage)
                    {
                        //次位置に出力するだろうと思われるかどうか
                        bool nextDoc = true;

                        //先にチェックする理由は、図面出力には改ページ位置を割り出す計算が含まれているため、無駄に高速化できる
                        if (info.TableDivideSetting.DivideToSame == true && 0 < pageCounter)
                        {
                            //近似行挿入 表が別ページになってしまうのを防止する。
                            nextDoc = false;

                        }

                        // Overrides the above once the per-page table limit is hit; e.g. with a
                        // limit of 3, a new page is made when repCount is 3, 6 and so on.
                        if (info.TableDivideSetting.DivideTable == true                     //表を分割
                            && info.TableDivideSetting.RowNumFix == true                //行数指定
                            && info.TableDivideSetting.DivideToSame == true             //近似行挿入
                            && info.TableDivideSetting.LimTableInPage == true           //ページ毎に表数指定
                            && info.TableDivideSetting.NumLimTableInPage > 0            //そのページ毎に表数が1以上
                            && repCount > 0 && repCount % info.TableDivideSetting.NumLimTableInPage == 0)   //そのページ毎に表数に達しているとき)
                        {
                            nextDoc = true;
                        }

                        if (nextDoc == true)
                        {
                            // Parent node for new pages, as chosen in the dialog.
                            long nodeId = frm.NewPageParentId;
                            NodeId nodeIdItrTmp = IJEApp.SystemManager.Instance.ProjectTreeManager.GetCurrentProjectNodeIds().FirstOrDefault(nd => nd.Id == nodeId);

                            // The first page, or every page when names are not sequential, is made
                            // with CreateNewPage; later sequential pages go through the else
                            // branch.
                            if (pageNodeItr == null || info.TableDivideSetting.PageNameSeq == false)
                            {
                                //ページの作成
                                string tailName = string.Empty;
                                if (info.TableDivideSetting.DivideTable == true             //表を分割
                                    && info.TableDivideSetting.RowNumFix == true)       //行数指定
                                {
                                    if (info.TableDivideSetting.DivideToSame == false       //別ページ名
                                        || info.TableDivideSetting.LimTableInPage == true)  //すでにある場合は他ページ
                                    {
                                        if (info.TableDivideSetting.PageNameSeq == true)        //ページ連番
                                        {
                                            // The suffix is only used for separate pages or
                                            // limited tables per page with sequential naming;
                                            // otherwise it stays empty.
                                            tailName = GetTail(info.TableDivideSetting, pageCounter);
                                        }
                                    }
                                }

                                // A null result ends the command silently, and nothing queued so
                                // far is formatted.
                                pageNodeItr = IJEApp.SystemManager.Instance.ProjectTreeManager.CreateNewPage(nodeIdItrTmp, tailName);
                                if (pageNodeItr == null)
                                {
                                    return;
                                }

                                pageCounter++;
                            }
                            else
                            {
                                //連番でページを作るときは、同名ページを作るチャンスがあるので、面倒くさい
                                string tailforCheckTmp = string.Empty; //ゼロデフォルト
                                string tailName = string.Empty;  //ゼロ初期値
                                if (info.TableDivideSetting.DivideTable == true             //表を分割
                                    && info.TableDivideSetting.RowNumFix == true)       //行数指定
                                {
                                    if (info.TableDivideSetting.DivideToSame == false       //別ページ名
                                        || info.TableDivideSetting.LimTableInPage == true)  //すでにある場合は他ページ
                                    {
                                        if (info.TableDivideSetting.PageNameSeq == true)        //ページ連番
                                        {
                                            // Passes the suffix for index 0 as well as the current
                                            // one, together with the first created page, to
                                            // CreateAutoNewPage.
                                            tailforCheckTmp = GetTail(info.TableDivideSetting, 0);
                                            tailName = GetTail(info.TableDivideSetting, pageCounter);
                                        }
                                    }
                                }

                                // A null result also ends the command without output.
                                newPageNode = IJEApp.SystemManager.Instance.ProjectTreeManager.CreateAutoNewPage(nodeIdItrTmp, pageNodeItr, tailforCheckTmp, tailName);
                                if (newPageNode == null)
                                {
                                    return;
                                }

                                pageCounter++;
                            }
                        }
                    }

                    //出力が分割されているとき行数に変更があったかどうか

                    int fixedCount = -1;
                    // The rows per chunk are worked out from the page only when table splitting is
                    // on; otherwise fixedCount stays -1.
                    if (info.TableDivideSetting.DivideTable == true)            //表を分割
                    {
                        // Default row height, used when nothing better can be read.
                        double rowHeight = 5;
                        Document doc = Application.DocumentManager.MdiActiveDocument;
                        Database currentDatabase = doc.Database;
                        Editor ed = doc.Editor;
                        bool isUpper = false;

                        // ２行分からすでに入っている表分が何行なのかを取得する。
                        if (repInfo == null)
                        {
                            //入力画面で指定した以外の図面を指定した。
                            SheetAttribute.Direction direct = SheetAttribute.Direction.Lower;
                            // Reads row height and growth direction from the form DWG itself.
                            GetReportFormInfo(info.FormPath, out rowHeight, out direct);
                            isUpper = direct == SheetAttribute.Direction.Upper;
                        }
                        else
                        {
                            // Otherwise a row is taken as twice the tallest text style height of
                            // the current drawing.
                            rowHeight = DwgInfoUtils.GetStringStyleMaxHeight(currentDatabase) * 2;
                            isUpper = repInfo.Direction == SheetAttribute.Direction.Upper;
                        }

                        double pageSize = 0;
                        // Also returns the usable page height; that height stays 1000 when no page
                        // frame is found.
                        startPos = CalculateReportPosition(currentDatabase, rowHeight, isUpper, out pageSize);

                        // Side-by-side placement needs a position to shift from, so the origin is
                        // used when no frame exists.
                        if (!startPos.HasValue && info.TableDivideSetting.DivideToSame == true)    //近似行挿入
                        {
                            startPos = new Point3d();
                        }

                        //ページを超えているかどうかは自動でやってくれないので自力でやる
                        double pageMargin = rowHeight * 2;     //すでに埋まっている表のを除いて、いくら余白を作っておくか
                        // e.g. page height 270 and row height 10: a margin of 20 is taken from
                        // each side, (270 - 40) / 10 = 23, minus 1 gives 22 rows; never less than
                        // 1.
                        fixedCount = Math.Max(1, (int)((pageSize - (pageMargin * 2)) / rowHeight) - 1);

                        //指定行数があるなら、「今回は」上書きする。
                        if (info.TableDivideSetting.FixedRowCount > 0)
                        {
                            // A configured fixed row count always wins over the computed fit.
                            fixedCount = info.TableDivideSetting.FixedRowCount;
                        }

                    }

                    //帳票出力
                    List<object> task = new List<object>();
                    // A fixedCount of -1 (no splitting) puts all remaining records in one chunk.
                    if (records.Count <= fixedCount || fixedCount == -1)
                    {
                        task.AddRange(records);
                        records.Clear();
                    }
                    else
                    {
                        task.AddRange(records.Take(fixedCount));
                        records.RemoveRange(0, fixedCount);
                    }

                    // The document is read from MdiActiveDocument after any page creation in this
                    // pass.
                    ReportDataPerDocument repDatas = new ReportDataPerDocument()
                    {
                        Document = Application.DocumentManager.MdiActiveDocument,
                        Items = task,
                        Position = startPos
                    };

                    lstRepDoc.Add(repDatas);
                    repCount++;
                } //レコードがある限り


                //帳票生成オブジェクトの作成
                if(newPageNode != null)
                {
                    // Replaces the generator used for generating records with a fresh one carrying
                    // the same options before any formatting starts.
                    generator = CreateReportGenerator(info.TypeCategory);
                    generator.IncludeOptions = info.IncludeOptions;
                }

                // Running row number across tables; e.g. chunks of 10, 10 and 3 rows start at 1,
                // 11 and 21.
                int startnumber = 1;
                // Incremented once per table when there are several, so the first table gets 0.
                int grpId = -1;
                // Database group key shared by all tables of this run; it is assigned while the
                // first table is recorded.
                int grpSqlRowId = 0;
                // Right edge of the previously formatted table, used to place the next one beside
                // it.
                double? endMaxX = null;
                // Reused here to count formatted tables, not pages.
                pageCounter = 0;
                foreach (ReportDataPerDocument repDatas in lstRepDoc)
                {
                    Document docAct = repDatas.Document;
                    // Each chunk is activated before formatting, so the editor and UCS used below
                    // belong to that document.
                    Application.DocumentManager.MdiActiveDocument = docAct;

                    List<object> task = repDatas.Items;
                    startPos = repDatas.Position;
                    Database currentDatabase = docAct.Database;
                    Editor ed = docAct.Editor;
                    ReportFormatter formatter = null;

                    using (new UCSReseter(docAct.Editor))
                    {
                        if (info.TypeOutput == Output.NewPage)
                        {
                            // CreateFormatter has no NewPage case; info is changed for good, so it
                            // also reads CurrentPage in later passes and in OnReportCreated.
                            info.TypeOutput = Output.CurrentPage;
                        }

                        formatter = CreateFormatter(info, repInfo);
                        formatter.StartNumber = startnumber;
                        startnumber += task.Count();


                        using (Transaction tr = currentDatabase.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                //近似行挿入
                                if (info.TableDivideSetting.DivideToSame == true && endMaxX != null && startPos != null)
                                {
                                    //指定した行数で改ページするよ
                                    if (info.TableDivideSetting.LimTableInPage == false
                                         || (info.TableDivideSetting.NumLimTableInPage > 0
                                            && 0 < pageCounter && pageCounter % info.TableDivideSetting.NumLimTableInPage != 0))   //そのページ毎に表数に達しているとき)
                                    {
                                        // Places the table 5 units right of the previous one at
                                        // the same height; e.g. endMaxX 150 gives X 155. With a
                                        // limit of 2, pageCounter 1 moves beside, while 2 keeps
                                        // the computed start.
                                        startPos = new Point3d(endMaxX.Value + 5, startPos.Value.Y, startPos.Value.Z);
                                    }
                                }

                                //帳票取り込み
                                formatter.GetCellValue
                                                    = new ReportFormatter.GetCellValueHandler(generator.ParseCellValue);

                                // The formatter gets cell values through the generator's
                                // ParseCellValue. A false result aborts the transaction and the
                                // return ends the whole command, leaving later tables unformatted.
                                if (true == formatter.Output(tr, currentDatabase, ed.CurrentUserCoordinateSystem, task, startPos))
                                {
                                    DwgReportFormatter dwgFormatter = formatter as DwgReportFormatter;
                                    if (dwgFormatter != null)
                                    {
                                        BlockReference br = tr.GetObject(dwgFormatter.CreateBlockRefId, OpenMode.ForRead) as BlockReference;
                                        // Remembered for side-by-side placement of the next table.
                                        endMaxX = br.GeometricExtents.MaxPoint.X;
                                    }

                                    tr.Commit();
                                }
                                else
                                {
                                    Message.Error("帳票の作成に失敗しました。");
                                    tr.Abort();
                                    return;
                                }
                            }
                            catch
                            {
                                // Aborted before rethrowing, so a failed table leaves nothing
                                // behind; the outer catch logs and reports the error.
                                tr.Abort();
                                throw;
                            }
                        }
                    }

                    pageCounter++;

                    //ページ図面に出力いたとき、
                    //一つのドキュメントで複数の図面を作ってしまっているので、
                    //１ドキュメントに１つだけになるように調整する

                    bool separate = false;

                    // With several tables, each one is recorded as a row of one group in the
                    // project's work database.
                    if (lstRepDoc.Count > 1)
                    {
                        grpId++;

                        string olddocName = Application.DocumentManager.MdiActiveDocument.Name;
                        // If no work database is found for the document, nothing is recorded,
                        // separate stays false, and the table is neither registered nor saved.
                        string targetdb = FileUtility.SearchWorkDbPath(olddocName);

                        if (string.IsNullOrEmpty(targetdb) == false)
                        {

                            using (DBConnection cnn = new DBConnection(targetdb, true))
                            {
                                ReportSetUtility rptSet = new ReportSetUtility(cnn);
                                if (grpId == 0)
                                {
                                    // Allocated once, one above the current maximum, so every
                                    // table of this run shares the same group key.
                                    grpSqlRowId = rptSet.GetNumMax(cnn) + 1;
                                }

                                PageNode page = IJEApp.SystemManager.Instance.ProjectTreeManager.GetPageNode(docAct);
                                DwgReportFormatter form = formatter as DwgReportFormatter;
                                // Stores the page id, the handle of the inserted block and the
                                // table's order in the group.
                                rptSet.AddNewRow(cnn, grpSqlRowId, (int)page.Id.Id, form.CreateBlockRefId.Handle.ToString(), grpId);
                            }

                            separate = true;
                        }
                    }
                    else
                    {
                        DwgReportFormatter dwgFormatter = formatter as DwgReportFormatter;
                        // Split tables already have a calculated position, so no drag is asked
                        // for.
                        if (info.TableDivideSetting.DivideTable)  //表の分割
                        {

                            //別ページ名なら相対位置に挿入できてるだろう・・・
                            separate = true;
                        }
                        else
                        {
                            using (new UCSReseter(docAct.Editor))
                            {
                                // A single unsplit table is dragged into place by the user;
                                // cancelling erases it and skips registration.
                                separate = MoveReportDwg(docAct, dwgFormatter.CreateBlockRefId, info);
                            }
                        }

                    } //別ページに出力した場合

                    //作成結果を保存する
                    if (separate == true)
                    {
                        // Registers the created report against the selected pages and the group
                        // ids.
                        DBTreeManager.Instance.OnReportCreated(formatter, info, lstPgId, grpSqlRowId, grpId);

                        //一時ファイルの場合は保存しない
                        if (string.IsNullOrEmpty(ProjectUtility.GetDWGOwnerProject(docAct)) == false)
                        {
                            // Documents with no owning project are treated as temporary files and
                            // not saved.
                            DwgInfoUtils.SaveWithoutUpdateWindow(docAct.Database);
                        }
                    }

                }//ドキュメントが複数ある場合

            }
            catch (System.Exception ex)
            {
                // Any exception from the steps above is logged and shown, and the command then
                // ends through finally.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("帳票出力", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "帳票出力", ex.Message });
            }
            finally
            {
                if (disabler != null)
                {
                    disabler.Dispose();
                }
                Exit();
            }
        }
        #endregion パブリック

        #region 帳票CSV,エクセル出力処理
        // 帳票出力呼び出し(CSV、Excel)
        private void ReportOutputCsvExcel(OutputInfo info, ReportFormInfo repinfo, List<object> records, ReportGenerator generator, List<long> aryPageId)
        {
            // Returns silently unless the output is a file type and there are records, a generator
            // and at least one page.
            if (info == null || info.TypeOutput == Output.NewPage
                || info.TypeOutput == Output.CurrentPage
                || records == null || !records.Any() || generator == null || aryPageId == null || !aryPageId.Any())
            {
                return;
            }

            //印字番号
            int startnumber = 1;

            //印字位置
            int grpId = -1;
            // -1 and 0 mark a report that is not part of a group when passed to OnReportCreated.
            int grpSqlRowId = 0;

            //出力位置管理
            Document docAct = Application.DocumentManager.MdiActiveDocument;
            // The whole record list is formatted as one table.
            List<object> task = records;
            Point3d? startPos = null;
            Database currentDatabase = docAct.Database;
            Editor ed = docAct.Editor;
            ReportFormatter formatter = null;

            using (new UCSReseter(docAct.Editor))
            {
                if (info.TypeOutput == Output.NewPage)
                {
                    info.TypeOutput = Output.CurrentPage;
                }

                // The formatter writes to the file path from the dialog.
                formatter = CreateFormatter(info, repinfo);
                formatter.StartNumber = startnumber;
                startnumber += task.Count();


                using (Transaction tr = currentDatabase.TransactionManager.StartTransaction())
                {
                    try
                    {
                        //帳票取り込み
                        formatter.GetCellValue
                                            = new ReportFormatter.GetCellValueHandler(generator.ParseCellValue);

                        // The formatter still gets a transaction on the active drawing's database.
                        if (true == formatter.Output(tr, currentDatabase, ed.CurrentUserCoordinateSystem, task, startPos))
                        {
                            DwgReportFormatter dwgFormatter = formatter as DwgReportFormatter;
                            if (dwgFormatter != null)
                            {
                                BlockReference br = tr.GetObject(dwgFormatter.CreateBlockRefId, OpenMode.ForRead) as BlockReference;
                            }

                            // On success the output file is opened with the shell, then
                            // registered, then the drawing is saved.
                            tr.Commit();
                        }
                        else
                        {
                            // Failure returns before the file is opened or registered.
                            Message.Error("帳票の作成に失敗しました。");
                            tr.Abort();
                            return;
                        }
                    }
                    catch
                    {
                        tr.Abort();
                        throw;
                    }
                }
            }

            // ファイルオープン
            Process.Start(info.OutputPath);

            //リンクテーブルに登録　インデクス化
            DBTreeManager.Instance.OnReportCreated(formatter, info, aryPageId, grpSqlRowId, grpId);

            // 一時ファイルの場合は保存しない
            if (string.IsNullOrEmpty(ProjectUtility.GetDWGOwnerProject(docAct)) == false)
            {
                // As in drawing output, documents with no owning project are not saved.
                DwgInfoUtils.SaveWithoutUpdateWindow(docAct.Database);
            }
        }
        #endregion

        #region ヘルパー
        /// <summary>
        /// Reads the form DWG: the growth direction comes from its report-form dictionary (Lower if
        /// none), and the row height is the height of the last polyline in model space.
        /// </summary>
        private void GetReportFormInfo(string reportFormatPath, out double rowHeight, out SheetAttribute.Direction direction)
        {
            rowHeight = 5;
            direction = SheetAttribute.Direction.Lower;

            using (DWGFileEditor fedit = new DWGFileEditor(reportFormatPath))
            {
                // The form file is opened through DWGFileEditor, and its database is used as
                // fedit.Db.
                fedit.Open(false);
                Database dbTemp = fedit.Db;

                //辞書もってんね
                EVNETO.PageObject.ReportFormInfo info = DwgDictionaryUtils.LoadReportFormDictionary(dbTemp);

                if (info != null)
                {
                    direction = info.Direction;
                }

                // 帳票フォームの２行ごとに
                Extents3d ext1 = new Extents3d(new Point3d(0, 0, 0), new Point3d(1, rowHeight, 1));
                ObjectId idTmpMsp = DwgInfoUtils.GetBlockTableRecordId(dbTemp, BlockTableRecord.ModelSpace, true);
                // Returns with the default height of 5 when model space cannot be found.
                if (!idTmpMsp.IsValid) return;

                using (Transaction tr = dbTemp.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btrMsptmp = tr.GetObject(idTmpMsp, OpenMode.ForRead) as BlockTableRecord;
                    if (btrMsptmp == null) return;

                    foreach (ObjectId objId in btrMsptmp)
                    {
                        Entity sampleEnt = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                        if (sampleEnt == null) continue;

                        Polyline pl = sampleEnt as Polyline;
                        if (pl != null)
                        {
                            ext1 = pl.GeometricExtents;
                        }
                    }
                }

                // With no polyline the fallback extents 0 to 5 give a height of 5.
                rowHeight = ext1.MaxPoint.Y - ext1.MinPoint.Y;
            }
        }

        /// <summary>
        /// Direction stored in the form DWG's report-form dictionary, or Lower when it has none.
        /// </summary>
        private SheetAttribute.Direction GetDirectionFromFile(string reportFormatPath)
        {
            using (DWGFileEditor fedit = new DWGFileEditor(reportFormatPath))
            {
                fedit.Open(false);
                Database dbTemp = fedit.Db;

                EVNETO.PageObject.ReportFormInfo info = DwgDictionaryUtils.LoadReportFormDictionary(dbTemp);
                if (info == null)
                {
                    return SheetAttribute.Direction.Lower;
                }
                return info.Direction;
            }
        }

        /// <summary>
        /// 帳票行の高さを取得する
        /// </summary>
        /// <param name="reportFormatPath">指定フォームを使うとき、指定フォームから取るよ</param>
        /// <returns></returns>
        private double GetRowHeight(Database db, string reportFormatPath)
        {
            // A given form path makes GetRowSizeFromDWG decide, which can return -1 or 1; without
            // one, a row is twice the tallest text style height.
            double ret = 5;

            //ページ図面に存在する帳票図 もしくは、出力手段で指定した帳票図　どちらかを基準とする。
            if (string.IsNullOrEmpty(reportFormatPath) == false)
            {
                ret = GetRowSizeFromDWG(reportFormatPath);

            }
            else
            {
                ret = DwgInfoUtils.GetStringStyleMaxHeight(db) * 2;
            }

            return ret;
        }

        /// <summary>
        /// 挿入位置の計算(分割用)
        /// </summary>
        /// <param name="db">対象図面データベース</param>
        /// <param name="rowHeight">行の高さ</param>
        /// <param name="bottomToTop">下から配置するかどうか</param>
        /// <param name="pageSize">ページの有効高さ</param>
        /// <returns></returns>
        private Point3d? CalculateReportPosition(Database db, double rowHeight, bool bottomToTop, out double pageSize)
        {
            // The default page height stays in place whenever null is returned.
            pageSize = 1000;
            if (db == null)
            {
                return null;
            }

            //ページ図面0を検索する
            string xDataPgZuwakuName = typeof(ZuwakuSymbol).Name;
            ObjectId idMsp = DwgInfoUtils.GetBlockTableRecordId(db, null, false);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                //modelspace取得
                BlockTableRecord blkRecMsp
            = tr.GetObject(idMsp, OpenMode.ForRead) as BlockTableRecord;

                //指定したページ図面Xdataの付いた物体を探す
                ObjectId zuwakuObjId = ObjectId.Null;

                // Stops at the first model-space entity carrying the frame symbol's XData.
                foreach (ObjectId objId in blkRecMsp)
                {
                    // Erased objects are also opened here, so they are checked for the XData too.
                    Entity ent
                        = tr.GetObject(objId, OpenMode.ForRead, false, true) as Entity;

                    //XDATA有り
                    if (EVNETO.Common.Utility.XDataUtility.HasXData(ent, xDataPgZuwakuName))
                    {
                        zuwakuObjId = objId;
                        break;
                    }
                }

                //ページ図面オブジェクト
                ZuwakuSymbol zuwakuSym = new ZuwakuSymbol(zuwakuObjId);

                //ページ図面Xdataの内容を取得する。
                if (zuwakuObjId.IsValid == false || !zuwakuSym.AppLoad(tr, db))
                {
                    // Without a frame, or if its data does not load, the caller gets no position.
                    return null;
                }

                ZuwakuInfo inf = zuwakuSym.Info;
                // e.g. paper height 297 with margins of 10 top and bottom gives 277.
                pageSize = inf.PaperHeight - inf.MarginBottom - inf.MarginTop;

                //一行分足す
                rowHeight = rowHeight * 2;

                // rowHeight was doubled just above, only inside this method. e.g. MarginBottom 10,
                // page height 277 and row height 10 give Y = 20 from the bottom, or 10 + 277 - 10
                // = 277 from the top.
                double basePoint = 0;
                if (bottomToTop)
                {
                    //下からなら追加する
                    basePoint = inf.MarginBottom + rowHeight;
                }
                else
                {
                    //上からなら引く
                    basePoint = inf.MarginBottom + pageSize - rowHeight;
                }

                // X is the doubled row height, giving a small left offset.
                return new Point3d(rowHeight, basePoint, 0);    //余白だから・・・　行の高さだから・・・。適当にずらす
            }
        }

        /// <summary>
        /// Builds the page-name suffix for a given offset; returns null when sequential naming is
        /// off.
        /// </summary>
        private string GetTail(TableDivideSettingInfo tableDivide, int increment)
        {
            string wk = string.Empty;
            if (tableDivide == null || tableDivide.PageNameSeq == false)
            {
                return null;    //あってないような条件だが・・・　キチンと処理したいので
            }

            // e.g. StartNum 1, increment 2 and NumDigit 3 give "003".
            if (tableDivide.NumberSeq == true)   //番号
            {
                //指定ゼロ列部
                wk = (tableDivide.StartNum + increment).ToString().PadLeft(tableDivide.NumDigit, '0');
            }
            else//アルファベット
            {
                string tmp = tableDivide.StartAlphabet;
                // An empty start letter gives no suffix.
                if (tmp.Equals(string.Empty)) return null;      //あってないような条件
                //大文字か小文字かどちらか。1文字だけ見て判断したい。
                bool isUpper = false;

                foreach (char ch in tmp)
                {
                    // Only the first character decides upper or lower case.
                    isUpper = Char.IsUpper(ch);
                    break;
                }

                //大文字を０として変換テーブルにとおして差分を加えて、
                int itr = WireNoUtils.ConvertAlphabet(tmp);
                // The start letter is converted to a number, shifted by the offset, then converted
                // back in the chosen case.
                itr += increment;

                //変換テーブルから抜き取る
                wk = WireNoUtils.ConvertAlphabet(itr, isUpper);
            }

            return wk;
        }
        #endregion
    }
}
