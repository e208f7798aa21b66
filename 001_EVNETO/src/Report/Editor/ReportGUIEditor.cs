/*
 * Lets the user pick a report entity on the active drawing, shows its rows in a modal grid editor,
 * and writes the edited rows back to the drawing or drawings that hold it. When the report is
 * split over several pages, each page's table is read and merged into one grid. On OK, extra pages
 * are created if the rows no longer fit. ReportCommit then deals the rows back out page by page,
 * in fixed-size sets. The lists handleList and tableList are built up in step: first by
 * CreateReportTable, then by the page-adding step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;

using Valrolio.Quavirel.DatabaseServices;

using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.Page;
using EVNETO.DBManager;
using EVNETO.GUI;
using EVNETO.GUI.General;
using EVNETO.ProjectObject;
using IJEApp = EVNETO.Common.IJEApp;
using log4net;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace EVNETO.Report.Editor
{
	/// <summary>
	/// 帳票表示・編集・更新の関連処理
	/// </summary>
	public class ReportGUIEditor
	{
		/// <summary>
		/// 選択した帳票(符号)を元に、帳票(表)を表示、
		/// 更新ボタンが押下されたら、帳票(符号)と帳票(表)を連動して更新する。
		/// </summary>
		[CommandMethod("EditReport", CommandFlags.UsePickSet)]
		public static void EditReport()
		{
			var doc = Application.DocumentManager.MdiActiveDocument;
			var ed = doc.Editor;
			var ijeDb = doc.Database;

			//帳票(符号)を選択させる
			var objId = ObjectId.Null;
			ReportXData xdata = null;
			// The prompt repeats until the picked entity carries report XData. Any non-OK prompt
			// status ends the command without changes.
			while(xdata == null)
			{
				PromptEntityResult per = ed.GetEntity("\n帳票を選択:");
				if(per.Status != PromptStatus.OK)
					return;

				objId   = per.ObjectId;
				xdata   = ReportXData.FromObjectId(objId);
			}

			//帳票を開く
			ReportEditor reportEditor = null;

			// handleList gets one entry per page whose report was found. tableList gets that
			// page's parsed table, and its sizes later fix how many rows each page holds.
			List<IJEObjId> handleList   = new List<IJEObjId>();
			List<DataTable> tableList   = new List<DataTable>();

			DataTable table = null;
			PageNode reportEditPage = null;

			var reportSetRecords        = new List<ReportSetRecord>();
			ProjectTreeManager projManager = IJEApp.SystemManager.Instance.ProjectTreeManager;
			if(xdata != null)
			{
				DBConnection workDb             = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
				reportEditor                    = new IJEReportEditor(xdata, objId, workDb);

				ReportSetUtility reportSetUtil  = new ReportSetUtility(workDb);
				PageNode editPage               = IJEApp.SystemManager.Instance.ProjectTreeManager.GetPageNode(doc);
				// Report-set rows are looked up by the picked entity's handle and the current page
				// id. Any rows found mean the report is split across pages.
				var reportSetRows               = reportSetUtil.GetRow(objId.Handle.ToString(), editPage.Id.Id);

				// Clone copies only the columns, so the merged table starts empty and is filled by
				// CreateReportTable's merge calls.
				table                           = reportEditor.Parse().Clone();

				#region 編集ページ（ijeDb）の帳票を展開

				if(reportSetRows.Any())
				{
					foreach(var row in reportSetRows)
					{
						//帳票情報
						ReportSetRecord record  = ReportSetRecord.FromRow(row);
						long pageNodeId = record.PageNodeId;
						string handle   = record.Handle;

						// A page that cannot be opened or lacks the handle yields null. Its record
						// is then left out of reportSetRecords.
						IJEObjId sepReport = CreateReportTable(projManager, pageNodeId, handle, table, tableList);
						if(sepReport != null)
						{
							handleList.Add(sepReport);
							reportSetRecords.Add(record);
						}
					}
				}
				else
				{
					// With no split pages, the grid edits the picked report's own parsed table.
					table = reportEditor.Parse();
				}
				#endregion

				// The page found here is the parent under which any added pages are created.
				reportEditPage = projManager.GetPage(projManager.CurrentWorkDB.Path, editPage.Id.Id);
			}
			else
			{
				reportEditor     = new ReportEditor(objId);
				table            = reportEditor.Parse();
			}

			//ページ番号順に並び設定
			reportSetRecords     = reportSetRecords.OrderBy(r => r.PageIndex).ToList<ReportSetRecord>();

			int rowPerRep = -1;
			if(tableList.Any())
			{
				// The largest page sets the rows per page. For example, pages of 20, 20 and 5 rows
				// give 20. It stays -1 when no split pages were read.
				rowPerRep = tableList.Max(t => t.Rows.Count);	//最大行数を帳票当たりの行数として採用する
			}

			//GUIによる帳票編集
			int addPageCount = 0;
			using(var form = new FormDataTable(table))
			{
				#region FormDataTable設定
				form.FormBorderStyle   = FormBorderStyle.SizableToolWindow;
				form.Text              = "帳票エディタ";

				// The handler only styles the grid bound to the merged table.
				form.DataSourceChanged += (sender, e) =>
				{
					DataGridView dgv = sender as DataGridView;
					if(dgv == null || dgv.DataSource != (object)table)
						return;

					dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;       //行はセルの内容に合わせる
					dgv.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);    //列はセルの内容に合わせる
					foreach(DataGridViewColumn column in dgv.Columns)
					{
						DataColumn dtc          = table.Columns[column.Name];
						// Header text comes from the report editor rather than the raw column
						// name.
						column.HeaderText       = reportEditor.GetColumnHeaderLabel(dtc);
						column.SortMode         = DataGridViewColumnSortMode.NotSortable;   //列のソートは禁止
						column.DefaultCellStyle.WrapMode     = DataGridViewTriState.True;   //テキスト用セルは折り返し表示
						// The Handles column is matched without regard to case and is kept out of
						// view.
						if(String.Compare(dtc.ColumnName, "Handles", true) == 0)
						{
							column.Visible      = false;
						}
						column.Width           += 10;
					}

					if(dgv.AllowUserToDeleteRows && dgv.Columns.Contains("NO"))
					{
						dgv.Columns["NO"].Visible  = false;
					}
					// Removing the handler before adding it keeps one subscription when the data
					// source is set again.
					dgv.CellPainting       -= FormBase.PaintRowNumber;
					dgv.CellPainting       += FormBase.PaintRowNumber;

					// When the NO column is visible, painted row numbers are dropped again.
					if(dgv.Columns.Contains("NO") && dgv.Columns["NO"].Visible)
					{
						dgv.CellPainting   -= FormBase.PaintRowNumber;
					}
				};

				form.FormClosing       += new FormClosingEventHandler((object sender, FormClosingEventArgs e) =>
				{
					// The page check runs only for an OK close of a split report.
					if(rowPerRep <= 0 || !tableList.Any() || form.DialogResult != DialogResult.OK)
					{
						return;
					}
					int maxCount        = tableList.Count * rowPerRep;//最大行数
					int addCount        = table.Rows.Count - maxCount;
					if(addCount > 0)
					{
						// Using the rows per page worked out above: 2 pages of 20 hold 40 rows. An
						// edited table of 45 rows gives addCount 5 and 1 page; 61 rows gives 21
						// and 2 pages.
						int addPage    = Convert.ToInt32(Math.Ceiling(addCount / (double)rowPerRep));
						var msg         = string.Format("ページ分割されている帳票のため、新たに{0}ページを追加する必要があります。\n続行しますか?", addPage);

						if(MessageBox.Show(form, msg, "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						{
							// Cancelling the close keeps the editor open so the user can trim
							// rows.
							e.Cancel = true;
							return;
						}

						addPageCount    = addPage;
					}
				});
				#endregion
				// Closing any other way leaves every drawing unchanged.
				if(Valrolio.Quavirel.ApplicationServices.Application.ShowModalDialog(form) != DialogResult.OK)
				{
					return;
				}
			}

			//「sepReports」と「table」を元に登録

			if(addPageCount > 0)
			{
				Dictionary<Document, long> addPages     = new Dictionary<Document, long>();
				for(int i = 0; i < addPageCount; i++)
				{
					// New pages are created next to the edited page, under the same parent.
					var newPage                         = IJEApp.SystemManager.Instance.ProjectTreeManager.CreateNewPage(reportEditPage.Id.Parent, "");
					if(newPage == null)
					{
						var msg                         = "帳票の更新をキャンセルしますか？";
						if(MessageBox.Show(msg, "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						{
							return;
						}
						// Stepping i back retries the same page until one is created or the user
						// chooses to cancel.
						i--;
						continue;
					}

					PageNode node                       = WorkDbTool.GetNode(projManager.CurrentWorkDB, newPage.Id) as PageNode;
					addPages.Add(node.GetDocument(), newPage.Id);
				}

				//編集ページを開いて帳票を取得
				var editReportSetter    = reportSetRecords.Last();
				PageNode editSetterNode = WorkDbTool.GetNode(projManager.CurrentWorkDB, editReportSetter.PageNodeId) as PageNode;
				using(DWGFileEditor editDwg = new DWGFileEditor(editSetterNode.GetDwgFullPath()))
				{
					editDwg.Open(false);
					// The template's handle is resolved inside the opened DWG, not the active
					// document.
					ObjectId origId                     = DwgInfoUtils.ToObjectId(editDwg.Db, editReportSetter.Handle);

					ObjectIdCollection oldIds           = new ObjectIdCollection();
					oldIds.Add(origId);

					long newIndex                       = editReportSetter.PageIndex;
					foreach(var dstDoc in addPages.Keys)
					{
						// tableList grows by one table per loop pass, so numbering continues from
						// the end of the page added just before.
						int nextNumber                  = ReportEditor.GetEndNumber(tableList.Last());
						nextNumber++;
						newIndex++;

						IdMapping idMap                 = new IdMapping();
						using(var docLock = dstDoc.LockDocument())
						{
							//図面をブロック参照（イメージブロック）
							editDwg.Db.WblockCloneObjects(oldIds,
								DwgInfoUtils.GetBlockTableRecordId(dstDoc.Database, null, false),
								idMap, DuplicateRecordCloning.Ignore, false);
							// The id map gives the id of the copy in the destination database.
							IdPair eIds                 = idMap.Lookup(origId);
							ObjectId newId              = eIds.Value;

							//帳票(XData)を作成
							ReportXData reportXData     = ReportXData.FromObjectId(newId);

							long pageNodeId             = addPages[dstDoc];
							DBConnection workDb         = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
							// The copy is parsed with the picked report's XData, restarted at the
							// next number, and committed before its own XData is rewritten.
							IJEReportEditor repEditor   = new IJEReportEditor(xdata, newId, workDb);
							DataTable newPageReport     = repEditor.Parse();

							repEditor.SetStartNumber(nextNumber);

							repEditor.Commit();

							// The copy takes the template's report number and the next page index.
							reportXData.Number          = (int)editReportSetter.Number;
							reportXData.Index           = (int)newIndex;
							using(Transaction t         = dstDoc.Database.TransactionManager.StartTransaction())
							{
								Entity ent              = t.GetObject(newId, OpenMode.ForWrite) as Entity;
								ent.XData               = reportXData.ToResultBuffer(dstDoc.Database);
								t.Commit();
							}

							// Adding to both lists makes ReportCommit fill the new page too. Its
							// table also counts toward the rows-per-page maximum there.
							handleList.Add(new IJEObjId(pageNodeId, newId));
							tableList.Add(newPageReport);

							var repairSetUtil           = new ReportSetUtility(workDb);
							// Any existing registration for this number and index is deleted
							// before the new page's row is added.
							repairSetUtil.DeleteReportSetRow(workDb, reportXData.Number, reportXData.Index);
							repairSetUtil.AddNewRow(workDb, reportXData.Number, (int)pageNodeId, newId.Handle.ToString(), reportXData.Index);
						}
					}
				}
			}

			// Split reports are written page by page. ReportCommit may change the active document,
			// so the original one is restored afterwards.
			if(handleList.Any())
			{
				ReportCommit(projManager, handleList, table, tableList);
				Application.DocumentManager.MdiActiveDocument = doc;
				return;
			}

			// The rows' symbols are rebuilt from the edited table; the report's XData keeps them.
			if(reportEditor.Commit() && xdata != null)
				WriteXData(objId, xdata);

			// Regen redraws the single-page report after its commit.
			doc.Editor.Regen();
		}

		/// <summary>
		/// 帳票(符号)のXDataを書き込む
		/// </summary>
		static void WriteXData(ObjectId id, ReportXData xdata)
		{
			// The XData is rebuilt from the ReportXData object and replaces the entity's XData
			// inside one committed transaction.
			using(Transaction tr = id.Database.TransactionManager.StartTransaction())
			{
				Entity ent  = tr.GetObject(id, OpenMode.ForWrite, false, true) as Entity;
				ent.XData   = xdata.ToResultBuffer(id.Database);
				tr.Commit();
			}
		}

		/// <summary>
		/// XDataからページとReportEditorを求める
		/// </summary>
		/// <param name="projManager"></param>
		/// <param name="pageNodeId"></param>
		/// <param name="handle"></param>
		/// <param name="table"></param>
		/// <param name="tableList"></param>
		/// <returns></returns>
		static IJEObjId CreateReportTable(ProjectTreeManager projManager, long pageNodeId, string handle, DataTable table, List<DataTable> tableList)
		{
			// Any failure to look up the node is treated like a missing node: it is logged and
			// null is returned.
			PageNode node = null;
			try
			{
				node = WorkDbTool.GetNode(projManager.CurrentWorkDB, pageNodeId) as PageNode;
			}
			catch(Exception)
			{
			}
			if(node == null)
			{
				IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("ページが開けません（PageNodeが取得できない） : pageId={0}", pageNodeId);
				return null;
			}

			DBConnection workDb     = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;

			IJEObjId sepReport      = null;
			ObjectId id             = ObjectId.Null;
			DataTable sepTable      = null; 
			// An open page is read through its live document under a document lock. Otherwise its
			// DWG is read from disk into a separate database.
			if(node.isOpened())
			{
				Document doc = node.GetDocument();

				if(doc == null)
				{
					return null;
				}
				using(var docLock = doc.LockDocument())
				{
					id = DwgInfoUtils.ToObjectId(doc.Database, handle);
					// A handle missing from the drawing returns null, and nothing is merged.
					if(!id.IsValid)
					{
						return null;
					}
					ReportXData xData       = ReportXData.FromObjectId(id);

					ReportEditor reportEditor   = null;

					// Entities with report XData get the XData-aware editor; others fall back to
					// the plain ReportEditor.
					if(xData != null)
					{
						reportEditor            = new IJEReportEditor(xData, id, workDb);
					}
					else
					{
						reportEditor              = new ReportEditor(id);
					}
					sepTable                    = reportEditor.Parse();

					sepReport                   = new IJEObjId(pageNodeId, handle);
				}
			}
			else
			{
				using(CadDatabase cadDb     = new CadDatabase(false))
				{
					// FileShare.Read lets other readers keep the file open while it is loaded.
					cadDb.ReadDwgFile(node.GetDwgFullPath(), FileShare.Read, false, "");
					id                      = DwgInfoUtils.ToObjectId(cadDb.Database, handle);

					if(!id.IsValid)
					{
						return null;
					}
					ReportXData xData       = ReportXData.FromObjectId(id);

					ReportEditor reportEditor   = null;

					if(xData != null)
					{
						reportEditor              = new IJEReportEditor(xData, id, workDb);
					}
					else
					{
						reportEditor              = new ReportEditor(id);
					}
					sepTable                    = reportEditor.Parse();
					sepReport                   = new IJEObjId(pageNodeId, handle);
				}
			}

			//１つのテーブルに纏める
			if(sepTable != null)
			{
				//ImportRowだと列構成が完全一致せず、Mergeなら拡張可能
				table.Merge(sepTable);
				// Merge appends this page's rows to the shared table. The page's own table is kept
				// so its row count can size the pages.
				tableList.Add(sepTable);
			}

			// The returned id carries the handle string rather than an ObjectId.
			return sepReport;
		}

		/// <summary>
		/// 帳票当たりの最大行数を1セットとして、1セットを1つの帳票として扱う
		/// 1セットごとに符号(XData)を切り替えながら表の内容を各帳票に反映する
		/// </summary>
		/// <param name="projManager"></param>
		/// <param name="sepReports"></param>
		/// <param name="srcTable"></param>
		/// <param name="tableList"></param>
		static private void ReportCommit(ProjectTreeManager projManager, IEnumerable<IJEObjId> sepReports, DataTable srcTable, List<DataTable> tableList)
		{
			//テーブルのページ分割を事前にカウント : メインのテーブルを基準とする
			int rowPerRep           = tableList.Max(t => t.Rows.Count);//最大行数
			// parsedRow is a cursor into srcTable that carries over from one page to the next.
			// Each page takes the next run of rows.
			int parsedRow           = 0;
			DBConnection workDb     = projManager.CurrentWorkDB;

			//Changeイベントを発行
			srcTable.AcceptChanges();

			int rowsCount = 0;

			// Pages are filled in the order of sepReports. A page whose node cannot be found is
			// logged and skipped, and its rows go to the next page.
			foreach(var sepItem in sepReports)
			{
				PageNode node       = WorkDbTool.GetNode(workDb, sepItem.PageNodeId) as PageNode;
				if(node == null)
				{
					IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("ページが開けません（PageNodeが取得できない） : pageId={0}", sepItem.PageNodeId);
					continue;
				}

				#region パースしながらinsert

				using(DWGFileEditor repEditor = new DWGFileEditor(node.GetDwgFullPath()))
				{
					repEditor.Open(true);

					ObjectId repEditorId        = DwgInfoUtils.ToObjectId(repEditor.Db, sepItem.Handle);

					ReportXData xdata           = ReportXData.FromObjectId(repEditorId);
					IJEReportEditor editor      = new IJEReportEditor(xdata, repEditorId, workDb);

					// When a page's report cannot be parsed, it is skipped and its DWG editor is
					// still disposed.
					if(editor.Parse() == null)
					{
						continue;
					}
					int currRowIndex            = editor.Report.Rows.Count;
					// Each page is filled to at least rowPerRep rows. With rowPerRep 20 and 45
					// source rows over pages of 20, 20 and 5, the last page takes rows 40–44 and
					// gains 15 empty rows.
					for(int rowIndex = 0; rowIndex < Math.Max(currRowIndex,rowPerRep); rowIndex++)
					{
						//新たに編集で増えた行に対して
						if(parsedRow >= srcTable.Rows.Count)
						{
							// Once the source rows run out, existing rows are blanked with a fresh
							// row's default values.
							if(rowIndex < currRowIndex)
							{
								editor.Report.Rows[rowIndex].ItemArray = srcTable.NewRow().ItemArray;
							}
							else
							{
								editor.Report.Rows.Add(editor.Report.NewRow());
							}
						}
						else
						{
							// While source rows remain, existing rows are overwritten in place and
							// rows past the page's end are imported.
							if(rowIndex < currRowIndex)
							{
								editor.Report.Rows[rowIndex].ItemArray = srcTable.Rows[parsedRow].ItemArray;
							}
							else
							{
								editor.Report.ImportRow(srcTable.Rows[parsedRow]);
							}
							parsedRow++;
						}
					}
					rowsCount                  += editor.Report.Rows.Count ;
					// The report's XData is rewritten only when the commit succeeds.
					if(editor.Commit())
						WriteXData(repEditorId, xdata);
					// A page open in the editor is made active and redrawn so the change shows.
					if(repEditor.Doc != null)
					{
						Application.DocumentManager.MdiActiveDocument   = repEditor.Doc;
						repEditor.Doc.Editor.Regen();
					}
					repEditor.Close(true);
				}
				#endregion
			}
		}
	}
}
