/*
 * Builds and maintains the trees of a docked palette that list, for each registered project, the
 * symbols stored in that project's database, grouped by page, by location or by cabinet, and turns
 * context-menu and double-click actions on those nodes into drawing edits. One lazily created
 * instance works with palette, tree-control and error-box objects held in static fields. Each
 * symbol, board and cabinet node carries a SymbolNodeInfo in its Tag, and every action reads it to
 * find the page and handle it works on. Edits either lock the active document and call cabinet
 * routines directly, or queue command strings; afterwards a tree rebuild is scheduled for idle
 * time. BeforeUpdateDB and AfterUpdateDB collect per-project diffs that an idle handler turns into
 * report updates, error-box entries and node rebuilds. Report rows written during the session are
 * reconciled against report-set rows once the application begins to quit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.DatabaseServices.Filters;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Windows;
using EVNETO.Cabinet;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.Page;
using EVNETO.Common.PinList;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Reactor;
using EVNETO.Report.Editor;
using EVNETO.Report.Formatter;

using System.Data;
using System.Windows.Forms;
using Valrolio.Quavirel.Windows.Data;
using DataTable = System.Data.DataTable;

namespace EVNETO.DBManager
{
	/// <summary>
	/// DBツリー操作クラス
	/// </summary>
	internal class DBTreeManager : IDisposable
	{
		/// <summary>
		/// Palette host shared by every caller. ShowWindow creates it and Close disposes it; Close
		/// also clears the control and the error box.
		/// </summary>
		private static Valrolio.Quavirel.Windows.PaletteSet _paletteSet = null;
		/// <summary>
		/// Tree control hosted in the palette. It stays null until ShowWindow fills the palette,
		/// and the tree-updating methods return early while it is null.
		/// </summary>
		private static UserCtrlDBManager _control = null;
		/// <summary>
		/// Error-box page. It is created only by the edition check in ShowWindow, so every user
		/// tests it for null first.
		/// </summary>
		private static UserCtrlErrorBox _errBox = null;
		private static DBTreeManager _instance = null;

		private const string PaletteSetGuid = "5E906561-0CFF-4317-8AA7-43D2849C4EE2";
		/// <summary>
		/// Tab captions. ActivatePalette finds a tab by comparing its Name with these exact
		/// strings, so a caption change here also changes that lookup.
		/// </summary>
		private const string DBManagerPaletteName = "DBマネージャ";
		private const string ErrBoxPaletteName = "エラーボックス";

		/// <summary>
		/// Symbol node colours used by CreateCabinetTree: black for a circuit symbol with no paired
		/// device, and blue for a paired circuit or for a device listed on its own.
		/// </summary>
		private static readonly System.Drawing.Color SymbolNodeForeColorWithoutDevice = System.Drawing.Color.Black;
		private static readonly System.Drawing.Color SymbolNodeForeColorWithDevice = System.Drawing.Color.Blue;
		private static readonly System.Drawing.Color SymbolNodeForeColorOnlyDevice = System.Drawing.Color.Blue;
		/// <summary>
		/// Grey for grouping nodes (projects, pages, locations, faces), so that the nodes that
		/// carry a symbol stand out.
		/// </summary>
		private static readonly System.Drawing.Color GroupNodeForeColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.GrayText);

		/// <summary>
		/// Page rows of Kind 2 whose JogaiFlg is 0, ordered by OrderNo. CreateProject reads the
		/// NodeId, NodeName and OrderNo columns by those literal names and UpdatePageOrder reads
		/// NodeName, so the column constants must name exactly those columns.
		/// </summary>
		public static readonly string QueryPage = "SELECT "
												+ string.Format(
														"{0}, {1}, {2} ",
														ProjectDBDef.CONF_ProjectTree.NodeId,
														ProjectDBDef.CONF_ProjectTree.NodeName,
														ProjectDBDef.CONF_ProjectTree.OrderNo)
												+ string.Format("FROM {0} ", ProjectDBDef.TableNames.CONF_ProjectTree)
												+ string.Format("WHERE {0} = 2 AND {1} = 0 ", ProjectDBDef.CONF_ProjectTree.Kind, ProjectDBDef.CONF_ProjectTree.JogaiFlg)
												+ string.Format("ORDER BY {0}", ProjectDBDef.CONF_ProjectTree.OrderNo);
		/// <summary>
		/// Every symbol row of every page. CreateProject wraps each row in a PageSymbolRecord.
		/// </summary>
		private static readonly string QueryPageSymbol = string.Format("SELECT * FROM {0}", ProjectDBDef.TableNames.DWG_PageSymbol);

		public static readonly string QueryReport = string.Format("Select * From {0}", ProjectDBDef.TableNames.DWG_Report);

		/// <summary>
		/// Report table whose key is page node plus handle, so a block reference appears at most
		/// once per page. UpdateReportTable runs this statement once per database path per process.
		/// </summary>
		private static readonly string QueryCreateReportTable = ""
			+ string.Format("CREATE TABLE IF NOT EXISTS {0} (", ProjectDBDef.TableNames.DWG_Report)
			+ string.Format("{0} INTEGER NOT NULL, ", ProjectDBDef.DWG_Report.PageNodeId)
			+ string.Format("{0} TEXT NOT NULL, ", ProjectDBDef.DWG_Report.Handle)
			+ string.Format("{0} INTEGER NOT NULL, ", ProjectDBDef.DWG_Report.Category)
			+ string.Format("{0} TEXT, ", ProjectDBDef.DWG_Report.FilePath)
			+ string.Format("{0} TEXT, ", ProjectDBDef.DWG_Report.Locations)
			+ string.Format("{0} TEXT, ", ProjectDBDef.DWG_Report.Tags)
			+ string.Format("{0} TEXT, ", ProjectDBDef.DWG_Report.Items)
			+ string.Format("{0} TEXT, ", ProjectDBDef.DWG_Report.Pages)
			+ string.Format("{0} INTEGER, ", ProjectDBDef.DWG_Report.IncOption)
			+ string.Format("PRIMARY KEY ({0}, {1})", ProjectDBDef.DWG_Report.PageNodeId, ProjectDBDef.DWG_Report.Handle)
			+ ")";

		/// <summary>
		/// Column additions that UpdateReportTable applies to an existing report table when
		/// GetFieldNames shows the column is missing.
		/// </summary>
		private static readonly string AddPageColumn = string.Format("ALTER TABLE {0} ADD COLUMN {1} TEXT"
			, ProjectDBDef.TableNames.DWG_Report
			, ProjectDBDef.DWG_Report.Pages);

		private static readonly string AddIncOptionColumn = string.Format("ALTER TABLE {0} ADD COLUMN {1} INTEGER"
			, ProjectDBDef.TableNames.DWG_Report
			, ProjectDBDef.DWG_Report.IncOption);

		/// <summary>
		/// Database paths whose report table has already been created and column-checked in this
		/// process. This list stops the DDL from running on every call.
		/// </summary>
		private static List<string> AlteredDatabasePath_Report = new List<string>();

		/// <summary>
		/// Project databases whose report rows were rewritten. UpdateReportSet visits each of them
		/// when quitting begins.
		/// </summary>
		private static List<string> _savedProjectDBs = new List<string>();
		/// <summary>
		/// Pending per-project snapshots, at most one per path (the match ignores case).
		/// BeforeUpdateDB fills the list and DetectDifferenceOnIdle consumes and clears it.
		/// </summary>
		private List<ProjectDBDiff> _projectDiff = new List<ProjectDBDiff>();

		/// <summary>
		/// Tag payload for symbol, board and cabinet nodes. It names the drawing object by project
		/// database path, page node id and handle, and keeps a back-reference to its node.
		/// </summary>
		private class SymbolNodeInfo
		{
			public IJEObjId IjeId { get; } = new IJEObjId();
			public long PageNodeId { get { return IjeId.PageNodeId; } }
			public string Handle { get { return IjeId.Handle; } }
			public TreeNode TreeNode { get; private set; }
			public string ProjectDBPath { get; private set; }

			private SymbolNodeInfo()
			{
			}

			/// <summary>
			/// Detaches any earlier payload from the node before attaching the new one. The old
			/// object then no longer points at a node that now belongs to another payload.
			/// </summary>
			public static SymbolNodeInfo AddSymbolInfo(TreeNode treeNode, string proj, string dbPath, long page, string handle)
			{
				if (treeNode.Tag != null && treeNode.Tag is SymbolNodeInfo)
				{
					SymbolNodeInfo info = treeNode.Tag as SymbolNodeInfo;
					info.TreeNode = null;
					treeNode.Tag = null;
				}
				SymbolNodeInfo retVal = new SymbolNodeInfo();
				retVal.ProjectDBPath = dbPath;
				retVal.IjeId.PageNodeId = page;
				retVal.IjeId.Handle = handle;
				retVal.TreeNode = treeNode;
				treeNode.Tag = retVal;
				return retVal;
			}
		}

		private ProjectTreeManager ProjectTreeManager
		{
			get { return SystemManager.Instance.ProjectTreeManager; }
		}

		/// <summary>
		/// Climbs to the root and returns its text. The roots of every view are project nodes, so
		/// the result is the project name. A root returns its own text, and null returns null.
		/// </summary>
		private string GetParentProjectName(TreeNode node)
		{
			if (node == null) { return null; }
			string retVal = node.Text;
			for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
			{
				retVal = parent.Text;
			}
			return retVal;
		}

		/// <summary>
		/// Returns the active page only when it belongs to the clicked node's project.
		/// Project-level add commands therefore never act on a drawing from another project.
		/// </summary>
		private IJEPageReactor GetCurrentPage(TreeNode node)
		{
			string projName = GetParentProjectName(node);
			if(string.IsNullOrEmpty(projName)) {return null;}
			IJEPageReactor retVal = IJEPageObjectManager.Current;
			if (retVal == null || retVal.OwnerProjectName != projName) { return null; }
			return retVal;
		}

		/// <summary>
		/// Opens the symbol's page and asks CrossPageTools to focus the symbol by handle. Returns
		/// false when the node has no SymbolNodeInfo or the page is not in the project tree.
		/// </summary>
		private bool FocusToItem(TreeNode node)
		{
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return false; }

			PageNode page = ProjectTreeManager.GetPage(inf.ProjectDBPath, inf.PageNodeId);
			if (page == null) { return false; }
			page.Open();

			CrossPageTools tool = new CrossPageTools();
			tool.FocusPageSymbol(inf.PageNodeId, inf.Handle);
			return true;
		}

		/// <summary>
		/// The node must carry a SymbolNodeInfo, because its database path selects the cabinet
		/// manager.
		/// </summary>
		private CabinetManager GetCabinetManager(TreeNode node)
		{
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			return EVNETO.Cabinet.CabinetManager.GetManager(inf.ProjectDBPath, true);
		}

		private Valrolio.Quavirel.ApplicationServices.Document CurrentDocument
		{
			get { return Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument; }
		}

		/// <summary>
		/// Removing the handler before adding it leaves exactly one subscription, even when several
		/// commands are queued in a row, so one command end triggers one refresh.
		/// </summary>
		private void UpdateTreeOnCommandEnded()
		{
			CurrentDocument.CommandEnded -= new Valrolio.Quavirel.ApplicationServices.CommandEventHandler(UpdateTreeOnCommandEndedHandler);
			CurrentDocument.CommandEnded += new Valrolio.Quavirel.ApplicationServices.CommandEventHandler(UpdateTreeOnCommandEndedHandler);
		}

		/// <summary>
		/// Runs when a queued command ends. It unsubscribes, regenerates cabinets in the sender
		/// document under its lock, and then rebuilds the cabinet trees.
		/// </summary>
		private void UpdateTreeOnCommandEndedHandler(object sender, Valrolio.Quavirel.ApplicationServices.CommandEventArgs e)
		{
			// Returns before unsubscribing, so during in-place editing the handler stays attached
			// and tries again at the next command end.
			if (Misc.IsInRefEdit()) { return; } //インプレイス編集中(=中間ファイル修正中)は何もしない
			
			var doc = sender as Valrolio.Quavirel.ApplicationServices.Document;
			CurrentDocument.CommandEnded -= new Valrolio.Quavirel.ApplicationServices.CommandEventHandler(UpdateTreeOnCommandEndedHandler);
			if (doc != null)
			{
				using (doc.LockDocument())
				{
					EVNETO.Cabinet.CmdCabinet.RegenCabinet();
				}
			}
			ResetCabinetTree();
		}

		/// <summary>
		/// Adds a cabinet to the active page of the clicked project. The work runs under a write
		/// lock because it is started from the palette rather than from a command.
		/// </summary>
		public void AddCabiToProj(TreeNode node)
		{
			IJEPageReactor page = GetCurrentPage(node);
			if (page == null) { return; }

			Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
			if (!IsExecutable(curDoc)) { return; }
			using (curDoc.LockDocument(DocumentLockMode.Write, "AddCabiToProj", "AddCabiToProj", false))
			{
				EVNETO.Cabinet.CmdCabinet.AddCabinet();
			}
			// Queues RegenCabinet and a cabinet-tree rebuild for idle time instead of rebuilding
			// while the lock-based edit is still fresh.
			ResetCabinetTreeOnIdle(true, false);
		}

		public void AddBoardToProj(TreeNode node)
		{
			IJEPageReactor page = GetCurrentPage(node);
			if (page == null) { return; }
			Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
			if (!IsExecutable(curDoc)) { return; }
			using (curDoc.LockDocument(DocumentLockMode.Write, "AddBoardToProj", "AddBoardToProj", false))
			{
				EVNETO.Cabinet.CmdCabinet.AddBoardImpl(null);
			}
			ResetCabinetTreeOnIdle(true, false);
		}

		/// <summary>
		/// Focuses the cabinet's page and finds the cabinet shape whose handle matches the node.
		/// The tree is rebuilt even when no shape matches.
		/// </summary>
		public void AddBoardToCabi(TreeNode node)
		{
			FocusToItem(node);
			CabinetManager cabiMgr = GetCabinetManager(node);
			if (cabiMgr == null) { return; }
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }

			CabinetShape cabi = cabiMgr.CabinetShapes.FirstOrDefault(x => x.Handle == inf.Handle);
			if (cabi != null)
			{
				Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
				if (!IsExecutable(curDoc)) { return; }
				using (curDoc.LockDocument(DocumentLockMode.Write, "AddBoardToCabi", "AddBoardToCabi", false))
				{
					EVNETO.Cabinet.CmdCabinet.AddBoardImpl(cabi);
				}
			}
			ResetCabinetTreeOnIdle(true, false);
		}

		/// <summary>
		/// Opens the cabinet attribute editor for the matching shape. The tree is rebuilt only when
		/// the editor reports a change.
		/// </summary>
		public void EditCabiAttr(TreeNode node)
		{
			FocusToItem(node);
			CabinetManager cabiMgr = GetCabinetManager(node);
			if (cabiMgr == null) { return; }
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }

			CabinetShape cabi = cabiMgr.CabinetShapes.FirstOrDefault(x => x.Handle == inf.Handle);
			if (cabi == null) { return; }

			Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
			if (!IsExecutable(curDoc)) { return; }
			bool ret = false;
			using (curDoc.LockDocument(DocumentLockMode.Write, "EditCabiAttr", "EditCabiAttr", false))
			{
				ret = EVNETO.Cabinet.CmdCabinet.EditCabinet(cabi, cabiMgr);
			}
			if (ret) { ResetCabinetTreeOnIdle(true, false); }
		}

		/// <summary>
		/// Works whether or not the page drawing is open. An open page is made active and edited
		/// under its lock. A closed page is read into a side database, edited, used to refresh the
		/// manager, and saved back.
		/// </summary>
		public void EraseCabinet(TreeNode node)
		{
			CabinetManager cabiMgr = GetCabinetManager(node);
			if (cabiMgr == null) { return; }
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }

			CabinetShape cabi = cabiMgr.CabinetShapes.FirstOrDefault(x => x.Handle == inf.Handle);
			if (cabi == null) { return; }

			string path = ProjectUtility.GetPagePath(cabiMgr.ProjectName, cabi.PageNodeId);
			if (string.IsNullOrEmpty(path)) { return; }
			Valrolio.Quavirel.ApplicationServices.Document openingPage = ProjectUtility.GetOpeningPages(cabiMgr.ProjectName).FirstOrDefault(x => x.Database.Filename == path);

			Valrolio.Quavirel.DatabaseServices.Database db = null;
			if (openingPage == null)
			{
				// Empty database that is not attached to any document; ReadDwgFile then loads the
				// page file into it.
				db = new Database(false, true);
				db.ReadDwgFile(path, FileShare.Read, false, null);
			}
			else
			{
				// Switches to the open page so that the erase and its lock act on that drawing.
				// The in-place-edit check runs after the switch, so its message goes to that
				// page's editor.
				Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = openingPage;
				db = openingPage.Database;
				if (!IsExecutable(openingPage)) { return; }
			}

			bool erasable = false;
			// C# accepts a null resource in using, so a closed page is edited with no document
			// lock.
			using (openingPage == null ? null : openingPage.LockDocument())
			{
				erasable = EVNETO.Cabinet.CmdCabinet.EraseCabinet(cabi, db, cabiMgr);
			}

			if (openingPage == null)
			{
				// Refreshes the cabinet manager from the edited side database before saving, so
				// the later tree rebuild shows the erase.
				cabiMgr.UpdateItems(db);

				// Writes the side database back to the same page path and then releases it.
				DwgInfoUtils.SaveAs(db, path, true);
				db.Dispose();
			}
			ResetCabinetTreeOnIdle(true, false);
		}

		/// <summary>
		/// Focuses the board symbol and closes an in-place edit that belongs to a different board.
		/// It then queues InsertToBoardBlock with -1 and an empty handle as the device arguments,
		/// so no existing device is passed.
		/// </summary>
		public void EditBoard(TreeNode node)
		{
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }
			CabinetManager cabiMgr = EVNETO.Cabinet.CabinetManager.GetManager(inf.ProjectDBPath, false);
			InnerBoard board = cabiMgr.GetBoard(inf.PageNodeId, inf.Handle);
			if (board == null) { return; }

			CrossPageTools tool = new CrossPageTools();
			tool.ProjectDBPath = inf.ProjectDBPath;
			tool.FocusPageSymbol(inf.PageNodeId, inf.Handle);

			CloseRefEdit(node.Text);
			StartBoardEdit(inf.Handle);
		}

		/// <summary>
		/// The trailing space submits the command. SendStringToExecute runs it after this call
		/// returns, so UpdateTreeOnCommandEnded hooks that command's end to refresh the tree.
		/// </summary>
		public void StartBoardEdit(string handle)
		{
			CurrentDocument.SendStringToExecute("InsertToBoardBlock "
				+ string.Format("{0} {1} \"{2}\" ", handle, -1, string.Empty), true, false, false);
			UpdateTreeOnCommandEnded();
		}

		/// <summary>
		/// Queues SaveRefEdit when the open in-place edit is on another board or on a block that
		/// gives no board name. An edit on the same board stays open; the name comparison ignores
		/// case, so an edit on "B1" stays open when "b1" is clicked.
		/// </summary>
		private void CloseRefEdit(string borad)
		{
			string refName = Misc.GetRefEditName();
			if (!string.IsNullOrEmpty(refName))
			{
				string bName = InnerBoard.GetBoardNameFromBlockName(refName);
				if (string.IsNullOrEmpty(bName) || string.Compare(bName, borad, true) != 0)
				{ CurrentDocument.SendStringToExecute("SaveRefEdit ", true, false, false); }
			}
			else if (Misc.IsInRefEdit())
			{
				CurrentDocument.SendStringToExecute("SaveRefEdit ", true, false, false);
			}
		}

		private bool IsExecutable(Valrolio.Quavirel.ApplicationServices.Document curDoc)
		{
			if (Misc.IsInRefEdit())
			{
				curDoc.Editor.WriteMessage("\n** インプレイス編集を終了してから実行して下さい **");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same steps as EditBoard, but the insert command name is appended as a fourth argument.
		/// The LT edition uses InsertSymbol instead of InsertDevice.
		/// </summary>
		public void InsertDeviceToBoard(TreeNode node)
		{
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }
			CabinetManager cabiMgr = EVNETO.Cabinet.CabinetManager.GetManager(inf.ProjectDBPath, false);
			InnerBoard board = cabiMgr.GetBoard(inf.PageNodeId, inf.Handle);
			if (board == null) { return; }

			CrossPageTools tool = new CrossPageTools();
			tool.ProjectDBPath = inf.ProjectDBPath;
			tool.FocusPageSymbol(inf.PageNodeId, inf.Handle);

			CloseRefEdit(node.Text);

			string cmd = "InsertDevice";
			if (AppConstants.AppEdition == AppConstants.eEdition.LT) { cmd = "InsertSymbol"; }
			
			CurrentDocument.SendStringToExecute("InsertToBoardBlock "
				+ string.Format("{0} {1} \"{2}\" {3} ", board.Handle, -1, string.Empty, cmd), true, false, false);
			UpdateTreeOnCommandEnded();
		}

		/// <summary>
		/// Searches the boards of every cabinet shape for a page and handle match, stops at the
		/// first hit, and rebuilds only when the attribute edit reports a change.
		/// </summary>
		public void EditBoardAttr(TreeNode node)
		{
			FocusToItem(node);
			CabinetManager cabiMgr = GetCabinetManager(node);
			if (cabiMgr == null) { return; }
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }

			InnerBoard board = null;
			foreach (CabinetShape cabi in cabiMgr.CabinetShapes)
			{
				board = cabi.FirstOrDefault(b => b.PageNodeId == inf.PageNodeId && b.Handle == inf.Handle);
				if (board != null) { break; }
			}

			if (board != null)
			{
				Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
				if (!IsExecutable(curDoc)) { return; }

				bool ret = false;
				using (curDoc.LockDocument(DocumentLockMode.Write, "EditBoardAttr", "EditBoardAttr", false))
				{
					ret = EVNETO.Cabinet.CmdCabinet.EditBoardImpl(board, curDoc.Database);
				}
				if (ret) { ResetCabinetTreeOnIdle(true, false); }
			}
		}

		/// <summary>
		/// Follows the same open-or-closed page pattern as EraseCabinet, but queues only a tree
		/// rebuild without RegenCabinet. An open page is regenerated after the erase.
		/// </summary>
		public void EraseBoard(TreeNode node)
		{
			CabinetManager cabiMgr = GetCabinetManager(node);
			if (cabiMgr == null) { return; }
			SymbolNodeInfo inf = node.Tag as SymbolNodeInfo;
			if (inf == null) { return; }

			InnerBoard board = cabiMgr.GetBoard(inf.PageNodeId, inf.Handle);
			if (board == null) { return; }

			string path = ProjectUtility.GetPagePath(cabiMgr.ProjectName, board.PageNodeId);
			if (string.IsNullOrEmpty(path)) { return; }
			Valrolio.Quavirel.ApplicationServices.Document openingPage = ProjectUtility.GetOpeningPages(cabiMgr.ProjectName).FirstOrDefault(x => x.Database.Filename == path);

			Valrolio.Quavirel.DatabaseServices.Database db = null;
			if (openingPage == null)
			{
				db = new Database(false, true);
				db.ReadDwgFile(path, FileShare.Read, false, null);
			}
			else
			{
				Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = openingPage;
				db = openingPage.Database;
				if (!IsExecutable(openingPage)) { return; }
			}

			bool erasable = false;
			using (openingPage == null ? null : openingPage.LockDocument())
			{
				erasable = EVNETO.Cabinet.CmdCabinet.EraseBoard(board, db);
			}

			if (openingPage == null)
			{
				DwgInfoUtils.SaveAs(db, path, true);
				db.Dispose();
			}
			else
			{
				//インプレイスエディタで箱を消しても画面上の赤いボードが消えずに木が消える場合があったので
				openingPage.Editor.Regen();
			}
			ResetCabinetTreeOnIdle(false, false);
		}

		/// <summary>
		/// The device node's parent is its board node. Focusing the board's page makes that page
		/// the current document, whose database the transaction then opens to delete the device.
		/// </summary>
		public void EraseDevice(TreeNode node)
		{
			if(node == null || node.Parent == null) { return; }
			SymbolNodeInfo devInf = node.Tag as SymbolNodeInfo;
			SymbolNodeInfo brdInf = node.Parent.Tag as SymbolNodeInfo;

			CrossPageTools tool = new CrossPageTools();
			tool.ProjectDBPath = brdInf.ProjectDBPath;
			tool.FocusPageSymbol(brdInf.PageNodeId, brdInf.Handle);

			CloseRefEdit(node.Parent.Text);

			Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
			if (!IsExecutable(curDoc)) { return; }

			using (curDoc.LockDocument())
			{
				using (Transaction trns = curDoc.Database.TransactionManager.StartTransaction())
				{
					PageObjectFactory factory = new PageObjectFactory(trns, curDoc.Database, devInf.PageNodeId);
					ObjectId id = DwgInfoUtils.ToObjectId(curDoc.Database, devInf.Handle);
					DeviceSymbol sym = factory.GetPageSymbol(id) as DeviceSymbol;
					if (sym != null)
					{
						// Delete marks the symbol and AppSave writes it through the transaction.
						// The commit happens only when the handle resolved to a device symbol.
						sym.Delete();
						sym.AppSave(trns, curDoc.Database);
						trns.Commit();
					}
					// Regenerates and schedules a rebuild even when nothing was deleted.
					curDoc.Editor.Regen();

					ResetCabinetTreeOnIdle(true, false);
				}
			}
		}

		/// <summary>
		/// Passes the device's page id and handle after the board handle, so InsertToBoardBlock
		/// receives an existing device to place into the board's block.
		/// </summary>
		public void InsertDevice(TreeNode node)
		{
			if (node == null || node.Parent == null) { return; }
			SymbolNodeInfo devInf = node.Tag as SymbolNodeInfo;
			SymbolNodeInfo brdInf = node.Parent.Tag as SymbolNodeInfo;
			if(devInf == null || brdInf == null) { return; }

			CabinetManager cabiMgr = GetCabinetManager(node.Parent);
			if(cabiMgr == null) { return; }

			InnerBoard board = cabiMgr.GetBoard(brdInf.PageNodeId, brdInf.Handle);

			CrossPageTools tool = new CrossPageTools();
			tool.ProjectDBPath = brdInf.ProjectDBPath;
			tool.FocusPageSymbol(brdInf.PageNodeId, brdInf.Handle);
			CloseRefEdit(node.Parent.Text);

			CurrentDocument.SendStringToExecute("InsertToBoardBlock "
				+ string.Format("{0} {1} \"{2}\" ",
				brdInf.Handle, devInf.PageNodeId, devInf.Handle), true, false, false);
			UpdateTreeOnCommandEnded();
		}

		/// <summary>
		/// Focuses the board page and opens the attribute dialog for the device. If the dialog does
		/// not return OK, the transaction is disposed without a commit and its changes are dropped.
		/// </summary>
		public void EditDeviceAttr(TreeNode node)
		{
			if (node == null || node.Parent == null) { return; }
			SymbolNodeInfo devInf = node.Tag as SymbolNodeInfo;
			SymbolNodeInfo brdInf = node.Parent.Tag as SymbolNodeInfo;

			CrossPageTools tool = new CrossPageTools();
			tool.ProjectDBPath = brdInf.ProjectDBPath;
			tool.FocusPageSymbol(brdInf.PageNodeId, brdInf.Handle);

			Valrolio.Quavirel.ApplicationServices.Document curDoc = CurrentDocument;
			if (!IsExecutable(curDoc)) { return; }

			using (curDoc.LockDocument())
			{
				using (Transaction trns = curDoc.Database.TransactionManager.StartTransaction())
				{
					PageObjectFactory factory = new PageObjectFactory(trns, curDoc.Database, devInf.PageNodeId);
					DeviceSymbol sym = factory.GetPageSymbol(
						DwgInfoUtils.ToObjectId(curDoc.Database, devInf.Handle)) as DeviceSymbol;
					if (sym != null)
					{
						if (SymbolEditTool.ShowFormEditAttributes(trns, curDoc.Database, sym, false, false) == SymbolEditTool.SymbolEditStatus.OK)
						{ trns.Commit(); }
					}
					ResetCabinetTreeOnIdle(true, false);
				}
			}
		}

		/// <summary>
		/// Cancels every context menu inside the block editor. For a project root, it disables the
		/// menu unless the active document's file is one of that project's drawings, so
		/// project-level commands apply only to the project being edited.
		/// </summary>
		public void cMenu_Opening(object sender, CancelEventArgs e, TreeNode node)
		{
			e.Cancel = Misc.InBlockEditor();
			Valrolio.Quavirel.ApplicationServices.Document doc = CurrentDocument;
			if (e.Cancel && doc != null)
			{
				doc.Editor.WriteMessage("\n ** ブロックエディタ内では編集できません **\n");
				return;
			}

			if (node != null && node.Level == 0)
			{
				bool isCurrentProject = true;
				if (doc == null) { isCurrentProject = false; }
				else
				{
					List<string> projFiles = ProjectUtility.GetProjectDWGFiles(node.Text);
					if (!projFiles.Contains(doc.Database.Filename)) { isCurrentProject = false; }
				}
				ToolStrip menu = sender as ToolStrip;
				if (menu != null) { menu.Enabled = isCurrentProject; }
			}
		}

		/// <summary>
		/// Distinct keeps a project from being rebuilt twice when several diffs share its path.
		/// </summary>
		private void UpdateTreeOnIdle(IEnumerable<string> projectDBPath)
		{
			SystemManager.Instance.LOGGER.Debug("Start");
			foreach (string path in projectDBPath.Distinct())
			{
				UpdateProjectNode(path);
			}
			SystemManager.Instance.LOGGER.Debug("End");
		}

		/// <summary>
		/// Removes the project's nodes from every view and drops its pending diffs, so the idle
		/// diff handler does not touch the removed project.
		/// </summary>
		internal void RemoveProject(ProjectNode projNode)
		{
			if (projNode == null)
				return;
			if (_control != null)
				_control.RemoveProject(projNode.Name);
			_projectDiff.RemoveAll(x => { return x.DBPath == projNode.DBPath; });
		}

		internal void AddProject(ProjectNode proj)
		{
			if (proj  == null)
				return;
			AddProject(proj.Name, proj.DBPath);
		}

		/// <summary>
		/// Builds one project root for each grouping-type and symbol-type pair that has a view, all
		/// from one connection. Nothing happens when the control is missing or the database file
		/// does not exist.
		/// </summary>
		internal void AddProject(string projName, string dbPath)
		{
			if (_control == null || string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
				return;

			using (DBConnection conn = new DBConnection(dbPath, true))
			{
				foreach (UserCtrlDBManager.GroupingType groupType in Enum.GetValues(typeof(UserCtrlDBManager.GroupingType)))
				{
					foreach (UserCtrlDBManager.DisplaySymbolType symbol in Enum.GetValues(typeof(UserCtrlDBManager.DisplaySymbolType)))
					{
						TreeView view = _control.GetTreeView(groupType, symbol);
						if (view != null)
						{
							TreeNode projNode = CreateProject(projName, conn, groupType, symbol);
							view.Nodes.Add(projNode);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only page ids are used, and the project is taken from the first page, so every page
		/// passed must belong to that one project. Report rows are deleted in one transaction,
		/// error-box items are removed, and then the project is rebuilt.
		/// </summary>
		internal void RemovePages(IEnumerable<NodeId> nodes)
		{
			if (nodes == null)
				return;

			IEnumerable<NodeId> pages = nodes.Where(x => x.Type == NodeId.NodeObjectType.Page);
			if (pages == null || !pages.Any())
				return;

			ProjectNode proj = null;
			NodeId parent = pages.First().GetParentProjectId();
			if (parent != null)
				proj = parent.GetObject() as ProjectNode;
			if (proj == null)
				return;

			using (DBConnection conn = new DBConnection(proj.DBPath, true))
			{
				conn.BeginTransaction();
				foreach (NodeId id in pages)
				{
					DeleteReportRecord(conn, id.Id);
				}
				conn.CommitTransaction();
			}
			if (_errBox != null)
			{
				foreach (NodeId id in pages)
				{
					_errBox.RemovePageItem(proj.DBPath, id.Id);
				}
			}

			UpdateProjectNode(proj.DBPath);
		}

		/// <summary>
		/// プロジェクトツリーのノードを更新
		/// </summary>
		/// <param name="projNode">プロジェクトノード</param>
		internal void UpdateProjectNode(ProjectNode projNode)
		{
			if (projNode != null)
				UpdateProjectNode(projNode.DBPath);
		}

		/// <summary>
		/// プロジェクトツリーのノードを更新
		/// </summary>
		/// <param name="dbPath">プロジェクトDBパス</param>
		internal void UpdateProjectNode(string dbPath)
		{
			// Rebuilds the project's subtree in every view while keeping its expanded nodes. The
			// FullPath of each expanded node is recorded before the clear, and new nodes with the
			// same path are expanded. Because matching uses display text, a renamed page loses its
			// expanded state.
			if (string.IsNullOrEmpty(dbPath) || _control == null)
				return;
			ProjectNode projNode = ProjectTreeManager.GetPathProject(dbPath);
			if (projNode == null)
				return;

			using (DBConnection conn = new DBConnection(projNode.DBPath, true))
			{
				foreach (UserCtrlDBManager.GroupingType groupType in Enum.GetValues(typeof(UserCtrlDBManager.GroupingType)))
				{
					foreach (UserCtrlDBManager.DisplaySymbolType symbol in Enum.GetValues(typeof(UserCtrlDBManager.DisplaySymbolType)))
					{
						TreeView view = _control.GetTreeView(groupType, symbol);
						if (view != null)
						{
							TreeNode pNode = GetProjectNode(view, projNode.Name);
							if (pNode != null)
							{ //開いているノードを取得しておいて更新後に開く
								var expanded = pNode.Nodes.GetAllNodes().Where(x => x.IsExpanded).Select(x => x.FullPath).ToList();
								// BeginUpdate and EndUpdate suppress repainting while the subtree
								// is cleared and refilled.
								view.BeginUpdate();
								pNode.Nodes.Clear();

								CreateProject(pNode, conn, groupType, symbol);
								List<TreeNode> allNodes = pNode.Nodes.GetAllNodes();
								foreach (TreeNode n in allNodes.Where(n => expanded.Contains(n.FullPath)))
								{
									if (!n.IsExpanded) { n.Expand(); }
								}
								view.EndUpdate();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches roots by display text. GetProjectNodeByDBPath matches by Tag instead, which
		/// CreateProject sets to the database path.
		/// </summary>
		private TreeNode GetProjectNode(TreeView view, string projName)
		{
			foreach (TreeNode node in view.Nodes)
			{
				if (node.Text == projName)
					return node;
			}
			return null;
		}

		private TreeNode GetProjectNodeByDBPath(TreeView view, string dbPath)
		{
			foreach (TreeNode node in view.Nodes)
			{
				if(node.Tag == null)
				{
					SystemManager.Instance.LOGGER.Warn("ProjectNode has not Tag. NodeText = " + node.Text);
					continue;
				}
				if (node.Tag.ToString() == dbPath)
					return node;
			}
			return null;
		}

		/// <summary>
		/// ページ編集終了時の通知
		/// </summary>
		/// <param name="page">編集ページ</param>
		public void OnPageEditChanged(PageNode page)
		{
			// Only a change of location triggers a rebuild. Other edits, and a null page, return
			// at once.
			if(page == null || page.Location == page.OldLocation) { return; }

			NodeId proj = page.Id.GetParentProjectId();
			if (proj == null)
			{
				SystemManager.Instance.LOGGER.Error("Can not get ProjectId. PageName = " + page.Name);
				return;
			}
			ProjectNode projNode = proj.GetObject() as ProjectNode;
			UpdateProjectNode(projNode);
		}

		/// <summary>
		/// プランニング画面でツリー編集された場合の通報アクション
		/// ページの並べ替えを行う
		/// </summary>
		/// <param name="conn">プロジェクトDBへの接続</param>
		public void UpdatePageOrder(DBConnection conn)
		{
			// Reorders the page nodes in each Page-grouped view to match OrderNo without
			// rebuilding them. For each page name in query order, the first matching child is
			// taken out; the taken children are then appended in that order. Example: children [B,
			// X, A] with query A, B become [X, A, B], because a child with no name in the query
			// stays in front.
			if (_control == null || conn == null) { return; }

			DataTable dt = conn.Execute(QueryPage);
			EnumerableRowCollection<string> erc = dt.AsEnumerable().Select(r => r.Field<string>("NodeName"));

			foreach (UserCtrlDBManager.DisplaySymbolType symbol in Enum.GetValues(typeof(UserCtrlDBManager.DisplaySymbolType)))
			{
				TreeView view = _control.GetTreeView(UserCtrlDBManager.GroupingType.Page, symbol);
				if (view == null)
				{
					SystemManager.Instance.LOGGER.Error("TreeView not found. DBPath = " + conn.Path);
					continue;
				}

				TreeNode pNode = GetProjectNodeByDBPath(view, conn.Path);
				if (pNode == null)
				{
					SystemManager.Instance.LOGGER.Error("ProjectNode not found. DBPath = " + conn.Path);
					continue;
				}

				List<TreeNode> nodes = new List<TreeNode>();
				foreach (string name in erc)
				{
					foreach (TreeNode node in pNode.Nodes)
					{
						if (node.Text == name)
						{
							nodes.Add(node);
							// The loop breaks after Remove, because the collection being
							// enumerated has just changed.
							pNode.Nodes.Remove(node);
							break;
						}
					}
				}
				foreach (TreeNode node in nodes)
				{
					pNode.Nodes.Add(node);
				}
			}
		}

		/// <summary>
		/// プロジェクトツリーの情報を作成して返す
		/// </summary>
		/// <param name="parentType">現在選択されている部位画面のグループ種別</param>
		/// <param name="symbolType">現在選択されている部位画面の図記号種別</param>
		/// <returns></returns>
		internal IEnumerable<TreeNode> CreateProjectTreeNodes(UserCtrlDBManager.GroupingType parentType, UserCtrlDBManager.DisplaySymbolType symbolType)
		{
			// One root per registered project, each read through its own connection, which is
			// disposed right after its root is built.
			List<TreeNode> nodes = new List<TreeNode>();
			IEnumerable<KeyValuePair<string, string>> projs = ProjectTreeManager.GetProjectNameList();
			foreach (KeyValuePair<string, string> projNamePath in projs)
			{
				using (DBConnection conn = new DBConnection(projNamePath.Value, true))
				{
					TreeNode projNode =  CreateProject(projNamePath.Key, conn, parentType, symbolType);
					if(projNode != null) {nodes.Add(projNode);}
				}
			}
			return nodes;
		}

		/// <summary>
		/// プロジェクトツリーの情報を作成して返す
		/// </summary>
		/// <param name="projectName">プロジェクト名</param>
		/// <param name="conn">プロジェクトDBへの接続情報</param>
		/// <param name="parentType">DB(上段)の状態</param>
		/// <param name="symbolType">DB(下段)の状態</param>
		private TreeNode CreateProject(string projectName, DBConnection conn, UserCtrlDBManager.GroupingType parentType, UserCtrlDBManager.DisplaySymbolType symbolType)
		{
			TreeNode projNode = new TreeNode(projectName);
			// GetProjectNodeByDBPath relies on this Tag holding the database path.
			projNode.Tag = conn.Path;
			CreateProject(projNode, conn, parentType, symbolType);
			return projNode;
		}

		/// <summary>
		/// プロジェクトツリーの情報を作成して返す
		/// </summary>
		/// <param name="projNode">プロジェクトツリーのNode</param>
		/// <param name="conn">プロジェクトDBへの接続情報</param>
		/// <param name="parentType">DB(上段)の状態</param>
		/// <param name="symbolType">DB(下段)の状態</param>
		private void CreateProject(TreeNode projNode, DBConnection conn, UserCtrlDBManager.GroupingType parentType, UserCtrlDBManager.DisplaySymbolType symbolType)
		{
			// Cabinet grouping is built from the cabinet manager alone. The Page and Location
			// groupings first create grouping nodes, then attach symbols through one of three
			// builders chosen by symbol type.
			if (parentType == UserCtrlDBManager.GroupingType.Cabinet)
			{
				CreateCabinetTree(projNode, conn);
				return;
			}

			DataTable dtPage = conn.Execute(QueryPage);
			var pageRecords = from r in dtPage.AsEnumerable().OrderBy(row => row["OrderNo"])
						  select new { NodeId = Convert.ToInt32(r["NodeId"]), Name = r["NodeName"].ToString() };
			AddressAreaTableData addressTableData = new AddressAreaTableData(conn);
			DataTable dt = conn.Execute(QueryPageSymbol);
			IEnumerable<PageSymbolRecord> records = (from r in dt.AsEnumerable()
							 select new PageSymbolRecord(r, true)).ToList();
			IEnumerable<IGrouping<string, PageSymbolRecord>> grouped = null;
			Dictionary<long, TreeNode> NodeIdTreeNodeMap = new Dictionary<long, TreeNode>();
			if (parentType == UserCtrlDBManager.GroupingType.Page)
			{
				foreach (var pageRecord in pageRecords)
				{
					// The text is the page node id for now. The builders find a group's node by
					// its path text, and the Page grouping key is PageNodeId.ToString(). Real page
					// names are set at the end.
					TreeNode node = new TreeNode(pageRecord.NodeId.ToString());
					NodeIdTreeNodeMap[pageRecord.NodeId] = node;
					projNode.Nodes.Add(node);
				}
				grouped = records.GroupBy(x => x.PageNodeId.ToString());
			}
			else if (parentType == UserCtrlDBManager.GroupingType.Location)
			{
				List<string> locations = records.Select(x => x.LocationNo).ToList();

				// Location nodes come from cabinet and board locations; null cabinet locations are
				// removed.
				CabinetManager cabiMgr = CabinetManager.GetManager(conn.Path, true);
				locations = cabiMgr.CabinetShapes.Select(x => x.Location).ToList();
				locations.RemoveAll(l => l == null);
				foreach(CabinetShape cabi in cabiMgr.CabinetShapes)
				{
					foreach(InnerBoard board in cabi)
					{
						locations.Add(board.Location);
					}
				}

				// Creates nested nodes for each distinct location in sorted order, with "_" passed
				// as the path separator that FindNodeByPath later uses with the same key.
				foreach (string loc in locations.Distinct().OrderBy(l => l))
				{
					projNode.CreateNodeByPath(loc, "_");
				}
				grouped = records.GroupBy(x => x.LocationNo).OrderBy(x => x.Key);
			}

			// Colouring happens before any symbol node is attached, so only grouping nodes turn
			// grey.
			projNode.ForeColor = GroupNodeForeColor;
			foreach (TreeNode node in projNode.Nodes.GetAllNodes())
			{
				node.ForeColor = GroupNodeForeColor;
			}

			string dbPath = conn.Path;
			switch (symbolType)
			{
				case UserCtrlDBManager.DisplaySymbolType.Circuit:
					CreateGroupedCircuitNodes(projNode, grouped, dbPath, addressTableData);
					break;
				case UserCtrlDBManager.DisplaySymbolType.Device:
					CreateGroupedDeviceNodes(projNode, grouped, dbPath, addressTableData);
					break;
				case UserCtrlDBManager.DisplaySymbolType.TerminalBlock:
					CreateGroupedTBNodes(projNode, grouped, dbPath, addressTableData);
					break;
			}

			// The rename runs only after the builders have located their page nodes by id text.
			if (parentType == UserCtrlDBManager.GroupingType.Page)
			{
				Func<long, string> pageNameFunc = nodeId => 
				{
					var page = pageRecords.FirstOrDefault(r => r.NodeId == nodeId);
					if(page != null) { return page.Name; }
					return null;
				};

				foreach (KeyValuePair<long, TreeNode> pair in NodeIdTreeNodeMap)
				{
					pair.Value.Text = pageNameFunc(pair.Key);
				}
			}
		}

		/// <summary>
		/// Builds project, then cabinet, then face, then board, then symbols. Boards of a dummy
		/// cabinet hang directly under the project. Faces with no boards are left out, boards are
		/// sorted by name within a face, and face order follows FaceStringDict.
		/// </summary>
		private void CreateCabinetTree(TreeNode projNode, DBConnection conn)
		{
			CabinetManager cabiMgr = CabinetManager.GetManager(conn.Path, true);

			projNode.ContextMenuStrip = _control.ContextMenuCabinetProject;
			projNode.ForeColor = GroupNodeForeColor;

			// Pairs each primary circuit symbol of the board with the first device on the board's
			// page for which IsPairSymbol holds. A paired circuit node carries the device's page
			// and handle, so its menu acts on the device. An unpaired circuit keeps its own
			// identity and gets a menu only in the LT edition.
			Action<InnerBoard, TreeNode> createBoardAction = (ib, ibTreeNode) =>
				{
					List<PageSymbolRecord> records = cabiMgr.GetSymbolRecordsFromInnerBoard(ib);
					var circuits = records.Where(x => x.SymbolGroupType == SymbolGroupType.Primary);
					var device = records.Where(x => x.SymbolGroupType == SymbolGroupType.Device && x.PageNodeId == ib.PageNodeId);

					Dictionary<PageSymbolRecord, PageSymbolRecord> relation = circuits.ToDictionary(c => c,
						c => device.FirstOrDefault(d => CabinetManager.IsPairSymbol(c, d)));

					// The keys are every circuit, paired or not. A device gets its own node only
					// when no circuit pairs with it at all. Example: if devices D1 and D2 both
					// pair with circuit C, C points at D1 and D2 gets no node.
					var matched = relation.Keys;
					foreach (PageSymbolRecord record in circuits)
					{
						TreeNode node = new TreeNode(record.Tag + ":" + record.CatalogNo);
						ibTreeNode.Nodes.Add(node);
						PageSymbolRecord dev = relation[record];
						if (dev == null)
						{
							node.ForeColor = SymbolNodeForeColorWithoutDevice;
							if (AppConstants.AppEdition == AppConstants.eEdition.LT)
							{ node.ContextMenuStrip = _control.ContextMenuBoardCircuit; }
							var inf = SymbolNodeInfo.AddSymbolInfo(node, cabiMgr.ProjectName, cabiMgr.DBPath, record.PageNodeId, record.Handle);
						}
						else
						{
							node.ForeColor = SymbolNodeForeColorWithDevice;
							node.ContextMenuStrip = _control.ContextMenuBoardDevice;
							var inf = SymbolNodeInfo.AddSymbolInfo(node, cabiMgr.ProjectName, cabiMgr.DBPath, dev.PageNodeId, dev.Handle);
						}
					}

					foreach (PageSymbolRecord record in device)
					{
						if (!matched.Any(p => CabinetManager.IsPairSymbol(p, record)))
						{
							TreeNode node = new TreeNode(record.Tag + ":" + record.CatalogNo);
							node.ForeColor = SymbolNodeForeColorOnlyDevice;
							ibTreeNode.Nodes.Add(node);
							var inf = SymbolNodeInfo.AddSymbolInfo(node, cabiMgr.ProjectName, cabiMgr.DBPath, record.PageNodeId, record.Handle);
							node.ContextMenuStrip = _control.ContextMenuBoardDevice;
							continue;
						}
					}
				};

			foreach (CabinetShape cabi in cabiMgr.CabinetShapes)
			{
				if (cabi == null) { continue; }
				// Dummy shapes group boards that have no cabinet around them.
				if (cabi.IsDummy)
				{//はこがない
					foreach (InnerBoard board in cabi)
					{
						TreeNode bNode = new TreeNode(board.Name);
						SymbolNodeInfo sInf = SymbolNodeInfo.AddSymbolInfo(bNode, cabiMgr.ProjectName, cabiMgr.DBPath, board.IJEId.PageNodeId, board.IJEId.Handle);
						bNode.ContextMenuStrip = _control.ContextMenuBoard;
						projNode.Nodes.Add(bNode);
						createBoardAction(board, bNode);
					}
				}
				else
				{
					TreeNode cNode = new TreeNode(cabi.Name);
					SymbolNodeInfo sInf = SymbolNodeInfo.AddSymbolInfo(cNode, cabiMgr.ProjectName, cabiMgr.DBPath, cabi.IJEId.PageNodeId, cabi.IJEId.Handle);
					cNode.ContextMenuStrip = _control.ContextMenuCabinet;

					foreach (KeyValuePair<CabinetShape.eFace, string> kv in CabinetShape.FaceStringDict)
					{
						TreeNode fNode = new TreeNode(kv.Value);
						foreach (InnerBoard board in cabi.Where(x => x.Face == kv.Key).OrderBy(b => b.Name))
						{
							TreeNode bNode = new TreeNode(board.Name);
							fNode.Nodes.Add(bNode);
							createBoardAction(board, bNode);
							bNode.ContextMenuStrip = _control.ContextMenuBoard;
							SymbolNodeInfo bInf = SymbolNodeInfo.AddSymbolInfo(bNode, cabiMgr.ProjectName, cabiMgr.DBPath, board.IJEId.PageNodeId, board.IJEId.Handle);
						}
						if (fNode.Nodes.Count > 0)
						{
							fNode.ForeColor = GroupNodeForeColor;
							cNode.Nodes.Add(fNode);
						}
					}
					projNode.Nodes.Add(cNode);
				}
			}
		}

		/// <summary>
		/// 回路記号に対象ノードを追加
		/// </summary>
		/// <param name="projNode">プロジェクトノード</param>
		/// <param name="grouped">追加するシンボルをグループ化したもの(key部位)</param>
		/// <param name="dbPath">プロジェクトDBパス</param>
		/// <param name="addressTableData">アドレスデータ</param>
		private void CreateGroupedCircuitNodes(TreeNode projNode,
			IEnumerable<IGrouping<string, PageSymbolRecord>> grouped, string dbPath, AddressAreaTableData addressTableData)
		{
			// Within each grouping node, circuit symbols (neither device nor terminal) are grouped
			// by tag, location and group number, with a blank group number counted as empty.
			// Groups without a primary parent are listed flat. Groups with several parents list
			// only the parents. With exactly one parent, its contacts become children, and excess
			// contacts are marked red.
			string projName = projNode.Text;
			foreach (IGrouping<string, PageSymbolRecord> group in grouped)
			{
				// Returns null when the key has no node. For example, a symbol whose location
				// matches no cabinet or board location is skipped.
				TreeNode tgtNode = projNode.FindNodeByPath("_", group.Key, true);				
				if (tgtNode == null) { continue; }

				//ここのgroupはタグ+部位+グループ番号でまとめる
				var taged = group
					.Where(x=> x.SymbolGroupType != SymbolGroupType.Device && !x.IsTerminal)
					.GroupBy(x => new {
						x.Tag,
						x.LocationNo,
						GroupNo = string.IsNullOrWhiteSpace(x.GroupNo) ? string.Empty: x.GroupNo
					});
				foreach (var grp in taged)
				{
					var hasParent = grp.Where(x => x.IsParent && x.SymbolGroupType == SymbolGroupType.Primary);
					if(!hasParent.Any())
					{
						CreateSymbolNodes(tgtNode, grp, projName, dbPath);
						continue;
					}

					var bearingList = grp.ToList();
					if(hasParent.Count() > 1)
					{
						CreateSymbolNodes(tgtNode, hasParent, projName, dbPath);
					}
					else
					{
						PageSymbolRecord parent = hasParent.First();

						bearingList.Remove(parent);
						var p = CreateSymbolNode(tgtNode, parent, projName, dbPath);
						// The allowed counts stay 0 when the parent has no group number, so every
						// A or B contact is then marked red.
						int ca = 0;
						int cb = 0;
						if (!string.IsNullOrEmpty(parent.GroupNo))
						{
							// Group numbers that start with MS read the COUNTA2 and COUNTB2
							// attributes instead of COUNTA and COUNTB.
							bool isCircuit3 = parent.GroupNo.StartsWith(PinListItem.GroupType.MS.ToString());
							ca = Convert.ToInt32(parent.GetAttributeAsInt(isCircuit3 ? "COUNTA2" : "COUNTA"));
							cb = Convert.ToInt32(parent.GetAttributeAsInt(isCircuit3 ? "COUNTB2" : "COUNTB"));
						}
						int currA = 0;
						int currB = 0;
						foreach(PageSymbolRecord r in bearingList.OrderBy(x => x.Contact))
						{
							// Counts contacts of each kind in order. Example: with COUNTA 2 and
							// three NO contacts, currA reaches 3 and 2 < 3 turns the third contact
							// red. Contacts of any other type are skipped and get no node.
							bool isMismatchCount = false;
							if(r.Contact == ContactType.SA_NO || r.Contact == ContactType.XA_XNO)
							{
								currA++;
								isMismatchCount = (ca < currA);
							}
							else if(r.Contact == ContactType.SB_NC || r.Contact == ContactType.XB_XNC)
							{
								currB++;
								isMismatchCount = (cb < currB);
							}
							else
							{ continue; }
                            // Node text is the contact name plus a grid address looked up from the
                            // symbol's position and page.
                            string address = addressTableData.QueryAddress(r.X, r.Y, r.PageNodeId);
                            TreeNode node = new TreeNode(r.Contact.ToName() + ":" + address);

                            SymbolNodeInfo.AddSymbolInfo(node, projName, dbPath, r.PageNodeId, r.Handle);

							p.Nodes.Add(node);
							if(isMismatchCount) { node.ForeColor = System.Drawing.Color.Red; }
						}
					}
				}
			}
		}

		/// <summary>
		/// 機器記号に対象ノードを追加
		/// </summary>
		/// <param name="projNode">プロジェクトノード</param>
		/// <param name="grouped">追加するシンボルをグループ化したもの(key部位)</param>
		/// <param name="dbPath">プロジェクトDBパス</param>
		/// <param name="addressTableData">アドレスデータ</param>
		private void CreateGroupedDeviceNodes(TreeNode projNode,
			IEnumerable<IGrouping<string, PageSymbolRecord>> grouped, string dbPath, AddressAreaTableData addressTableData)
		{
			// Lists device symbols flat under their grouping node; groups whose key has no node
			// are skipped.
			string projName = projNode.Text;
			foreach (IGrouping<string, PageSymbolRecord> group in grouped)
			{
				TreeNode tgtNode = null;
				{
					tgtNode = projNode.FindNodeByPath("_", group.Key, true);
				}

				if (tgtNode == null) { continue; }
				var devGroup = group.Where(x => x.SymbolGroupType == SymbolGroupType.Device);
				CreateSymbolNodes(tgtNode, devGroup, projName, dbPath);
			}
		}

		/// <summary>
		/// 端子記号に対象ノードを追加
		/// </summary>
		/// <param name="projNode">プロジェクトノード</param>
		/// <param name="grouped">追加するシンボルをグループ化したもの(key部位)</param>
		/// <param name="dbPath">プロジェクトDBパス</param>
		/// <param name="addressTableData">アドレスデータ</param>
		private void CreateGroupedTBNodes(TreeNode projNode,
			IEnumerable<IGrouping<string, PageSymbolRecord>> grouped, string dbPath, AddressAreaTableData addressTableData)
		{
			// Groups terminal symbols by tag, location, catalog number and maker. Each group gets
			// one child per terminal number per symbol, sorted ascending. A symbol with no numbers
			// gets one "-" node with key -1, which sorts first.
			string projName = projNode.Text;
			foreach (IGrouping<string, PageSymbolRecord> group in grouped)
			{
				TreeNode tgtNode = projNode.FindNodeByPath("_", group.Key, true);
				if (tgtNode == null) { continue; }
				var taged = group.Where(x=> x.IsTerminal).GroupBy(x => new {x.Tag, x.LocationNo, Catalog = x.CatalogNo, x.Maker});

				foreach (var grp in taged)
				{
					TreeNode tagNode = new TreeNode(grp.Key.Tag + ":" + grp.Key.Catalog);
					tgtNode.Nodes.Add(tagNode);
					List<KeyValuePair<int, TreeNode>> nodeKVs = new List<KeyValuePair<int, TreeNode>>();
					int maxTermNo = -1;
					foreach (PageSymbolRecord record in grp)
					{
						List<int> terms = GetTerminalNumbers(record);
						if (!terms.Any()) { terms.Add(-1); }
						string address = addressTableData.QueryAddress(record.X, record.Y, record.PageNodeId);
						foreach (int t in terms)
						{
							TreeNode node = new TreeNode((t > 0 ? t.ToString() : "-") + ":" + address);
							SymbolNodeInfo.AddSymbolInfo(node, projName, dbPath, record.PageNodeId, record.Handle);
							nodeKVs.Add(new KeyValuePair<int, TreeNode>(t, node));
						}
						// Only the first record whose SPEC parses sets the limit. For example,
						// "12p" is upper-cased and loses its "P" to give 12.
						if (maxTermNo < 0)
						{
							string s = record.GetAttributeRow("SPEC");
							if (!string.IsNullOrEmpty(s))
							{
								s = s.ToUpper().Replace("P", "");
								int p = 0;
								if (int.TryParse(s, out p))
								{
									maxTermNo = p;
								}
							}
						}
					}

					nodeKVs.Sort((a,b) => a.Key - b.Key);
					foreach(KeyValuePair<int, TreeNode> kv in nodeKVs)
					{
						int idx = tagNode.Nodes.Add(kv.Value);
						// The limit compares node positions, not terminal numbers. With a limit of
						// 10, the eleventh node and every later one turn red.
						if(maxTermNo > 0 && idx >= maxTermNo)
						{ kv.Value.ForeColor = System.Drawing.Color.Red; }
					}
				}
			}
		}

		/// <summary>
		/// Collects the values of attributes named TERMINAL followed by an integer, ignoring case.
		/// For example, TERMINAL3 = "5" yields 5. Non-numeric values are ignored and duplicates are
		/// removed.
		/// </summary>
		private List<int> GetTerminalNumbers(PageSymbolRecord symbol)
		{
			List<int> nums = new List<int>();
			if(symbol == null) {return nums;}

			foreach(var kv in symbol.GetAllAttributeRows())
			{
				string key = kv.Key.ToUpper();
				if (key.StartsWith("TERMINAL".ToUpper()))
				{
					key = key.Substring("TERMINAL".Length);
					int i = 0;
					if (int.TryParse(key, out i))
					{
						if (int.TryParse(kv.Value, out i))
						{ nums.Add(i); }
					}
				}
			}
			return nums.Distinct().ToList();
		}

		private void CreateSymbolNodes(TreeNode ownerNode, IEnumerable<PageSymbolRecord> items, string projName, string dbPath)
		{
			foreach (PageSymbolRecord item in items)
				CreateSymbolNode(ownerNode, item, projName, dbPath);
		}

		/// <summary>
		/// Node text is tag:catalog, and the payload points at the symbol itself.
		/// </summary>
		private TreeNode CreateSymbolNode(TreeNode ownerNode, PageSymbolRecord item, string projName, string dbPath)
		{
            TreeNode node = new TreeNode(item.Tag + ":" + item.CatalogNo);

            SymbolNodeInfo nodeInfo = SymbolNodeInfo.AddSymbolInfo(node, projName, dbPath, item.PageNodeId, item.Handle);
            ownerNode.Nodes.Add(node);
            return node;
		}

		/// <summary>
		/// ノードをダブルクリックした時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnDoubleClick(object sender, EventArgs e)
		{
			// Does nothing inside the block editor. Otherwise it opens the page, focuses the
			// symbol and expands the node.
			if (Misc.InBlockEditor())
			 { return; }

			TreeView treeView = sender as TreeView;
			if (treeView == null) { return; }
			if (treeView.SelectedNode == null || treeView.SelectedNode.Tag == null) { return; }

			SymbolNodeInfo inf = treeView.SelectedNode.Tag as SymbolNodeInfo;
			if(inf == null) { return; }
			EVNETO.Common.Page.IJEObjId ijeId = inf.IjeId;
			PageNode page = ProjectTreeManager.GetPage(inf.ProjectDBPath, ijeId.PageNodeId);
			if (page == null) { return; }

			page.Open();
			CrossPageTools tool = new CrossPageTools();
			tool.FocusPageSymbol(ijeId.PageNodeId, ijeId.Handle);
            inf.TreeNode.Expand();
		}

		/// <summary>
		/// DBツリーの再描画(アイドル状態の時に処理を実行するイベントハンドラを登録する作法)
		/// </summary>
		public void ResetTree()
		{
			// Schedules a rebuild of every view for idle time, when the control can be refreshed
			// outside the current event.
			AppIdleManager.Instance.Regist(ResetTreeOnIdleHandler);
		}

		private void ResetTreeOnIdleHandler(object sender, EventArgs e)
		{
			// Detaches itself first, so one registration produces one run.
			Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= new EventHandler(ResetTreeOnIdleHandler);

			if (_control != null)
			{
				_control.Focus();
				_control.ResetTree();
			}
		}

		/// <summary>
		/// Rebuilds only the Cabinet-grouped views, immediately.
		/// </summary>
		public void ResetCabinetTree()
		{
			if (_control != null)
			{
				_control.Focus();
				_control.ResetTree(UserCtrlDBManager.GroupingType.Cabinet);
			}
		}

		/// <summary>
		/// DBツリーの盤構成の再描画(アイドル状態の時に処理を実行するイベントハンドラを登録する作法)
		/// </summary>
		public void ResetCabinetTreeOnIdle(bool regenCabinet = true, bool regen = false)
		{
            // Registers the optional RegenCabinet and Regen command handlers first, then the
            // cabinet-tree rebuild. Each handler detaches itself after its run.
            if (regenCabinet) { AppIdleManager.Instance.Regist(RgenCabinetOnIdleHandler); }
            if (regen) { AppIdleManager.Instance.Regist(RgenOnIdleHandler); }
			AppIdleManager.Instance.Regist(ResetCabinetTreeOnIdleHandler);
		}

        private void RgenCabinetOnIdleHandler(object sender, EventArgs e)
        {
            Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= new EventHandler(RgenCabinetOnIdleHandler);
            Valrolio.Quavirel.ApplicationServices.Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null) { doc.SendStringToExecute("RegenCabinet ", true, false, false); }
        }

        private void RgenOnIdleHandler(object sender, EventArgs e)
        {
            Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= new EventHandler(RgenOnIdleHandler);
            Valrolio.Quavirel.ApplicationServices.Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null) { doc.SendStringToExecute("Regen ", true, false, false); }
        }

        private void ResetCabinetTreeOnIdleHandler(object sender, EventArgs e)
		{
			Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= new EventHandler(ResetCabinetTreeOnIdleHandler);

			ResetCabinetTree();     
        }

		/// <summary>
		/// When true, BeforeUpdateDB and AfterUpdateDB do nothing, so database writes made in that
		/// period produce no diffs.
		/// </summary>
		public bool DisableMonitoring { get; set; }

		/// <summary>
		/// Takes a snapshot only for the first write to each path (the match ignores case), so one
		/// diff covers every write until the idle handler runs. The LT edition never monitors.
		/// </summary>
		public void BeforeUpdateDB(DBConnection conn)
		{
			if (DisableMonitoring) { return; }
			if (AppConstants.AppEdition == AppConstants.eEdition.LT) { return; }
			if (!_projectDiff.Any(x => { return string.Compare(x.DBPath, conn.Path, true) == 0; }))
				_projectDiff.Add(new ProjectDBDiff(conn));
		}

		/// <summary>
		/// Schedules diff detection for idle time unless the active document is running QUIT. With
		/// no active document, detection is still scheduled. Errors are logged rather than
		/// rethrown, so the caller's database update is not affected.
		/// </summary>
		public void AfterUpdateDB()
		{
			if (DisableMonitoring) { return; }
			if (AppConstants.AppEdition == AppConstants.eEdition.LT) { return; }
			try
			{
				if (_projectDiff.Any())
				{
					bool isQuiting = false;
					bool isClosing = false;
					bool commandInProgress = true;
					Valrolio.Quavirel.ApplicationServices.Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
					if(doc != null)
					{
						string command = doc.CommandInProgress;
						commandInProgress = !string.IsNullOrEmpty(command);
						if (commandInProgress)
						{
							isQuiting = (command.ToUpper() == "QUIT");
							isClosing = (command.ToUpper() == "CLOSE");
						}
					}

					// QUIT実行中でない場合
					if (!isQuiting)
					{
                        AppIdleManager.Instance.Regist(DetectDifferenceOnIdle);
					}
				}
			}
			catch (Exception ex)
			{
				SystemManager.Instance.LOGGER.Error("DB差分検出イベントハンドラの登録", ex);
			}
		}

		/// <summary>
		/// Computes each project's changes. The first project with a changed symbol triggers one
		/// yes/no prompt about updating reports. Declining skips that project's report update and
		/// brings the error box forward. Later projects in the same run are updated without a
		/// prompt.
		/// </summary>
		private void DetectDifferenceOnIdle(object sender, EventArgs e)
		{
			SystemManager.Instance.LOGGER.Info("アイドル時DB差分検出イベントハンドラ実行");
			Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= new EventHandler(DetectDifferenceOnIdle);
			try
			{
				bool notReq = false;
				foreach (ProjectDBDiff diff in _projectDiff)
				{
					diff.DetectDiff();

					bool ignoreChange = false;
					if(diff.CurrentChangedSymbols != null)
					{
						if(diff.CurrentChangedSymbols.Any(x => x.HasChange) && !notReq)
						{
							notReq = true;
							if(MessageBox.Show("シンボルが変更されました。帳票を更新しますか?", "確認",
								MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
							{ ignoreChange = true; }
						}
					}

					if (!ignoreChange)
					{ ReportUpdator.UpdateAll(diff.CurrentChangedSymbols); ClearErrorBox(diff.DBPath); }
					// The show flag equals ignoreChange, so entries are always added but the error
					// box is surfaced only when the user declined.
					AddItemToErrorBox(diff.DBPath, diff.ChangedSymbols, ignoreChange);
				}

				this.UpdateTreeOnIdle(_projectDiff.Select(x => x.DBPath));
			}
			catch (Exception ex)
			{
				SystemManager.Instance.LOGGER.Error("アイドル時の差分検出処理エラー", ex);
			}
			finally
			{
				// Clearing in finally drops the snapshots even after an error, so later writes
				// start fresh diffs.
				_projectDiff.Clear();
			}
		}

		public void ActivateDBManager()
		{
			ActivatePalette(DBManagerPaletteName);
		}

		public void ActivateErrorBox()
		{
			ActivatePalette(ErrBoxPaletteName);
		}

		/// <summary>
		/// Searches the tabs linearly by name. It does nothing when the palette does not exist or
		/// no tab matches, as with the error box in editions that never create it.
		/// </summary>
		private void ActivatePalette(string name)
		{
			if (_paletteSet != null)
			{
				for (int i = 0; i < _paletteSet.Count; i++)
				{
					string n = string.Empty;
					n = _paletteSet[i].Name;
					if (n.ToString() == name)
					{
						_paletteSet.Activate(i);
						return;
					}
				}
			}
		}

		private DBTreeManager()
		{ }

		/// <summary>
		/// Created on first access, and the same instance is returned afterwards.
		/// </summary>
		public static DBTreeManager Instance
		{
			get
			{
				if (_instance == null) { _instance = new DBTreeManager(); }
				return _instance;
			}
		}

		public void OnReportCreated(ReportFormatter formatter,
			OutputInfo condition, IEnumerable<long> pageIds, int number, int index)
		{
			// Handles only DWG reports whose created block reference is valid and whose document
			// maps to a project page.
			if (formatter == null) { return; }
			if (formatter is DwgReportFormatter)
			{
				DwgReportFormatter dwgReport = formatter as DwgReportFormatter;
				ObjectId blockRefId = dwgReport.CreateBlockRefId;
				if (blockRefId.IsValid == false)
				{ return; }

				Valrolio.Quavirel.ApplicationServices.Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.GetDocument(blockRefId.Database);
				PageNode page = ProjectTreeManager.GetPageNode(doc);
				if (page == null) { return; }

				IEnumerable<ReportRowHandle> handles = null;
				if (formatter.Report != null && formatter.Report.Columns.Contains("Handles"))
				{
					// SelectMany numbers rows after the filter, so rows with an empty Handles cell
					// are not counted. Example: rows [h1, "", h2] give h1 index 0 and h2 index 1.
					handles = formatter.Report.AsEnumerable()
						.Where(r => (r["Handles"] != null) && (r["Handles"].ToString() != string.Empty))
						.SelectMany((x, idx) =>
						{
							IEnumerable<IJEObjId> ids = IJEObjId.ConvertToHandles(x["Handles"].ToString());
							return ids.Select(h => new ReportRowHandle(h, idx));
						});
				}
				if (handles == null) { return; }
				if (!handles.Any()) { return; }

				Database db = blockRefId.Database;
				using (Transaction trans = db.TransactionManager.StartTransaction())
				{
					ReportXData xdata = new ReportXData(blockRefId, condition,
						handles, pageIds.Distinct(), number, index);
					if (xdata.IsValid)
					{
						// Opens the block reference for write with forceOpenOnLockedLayer set, so
						// a block on a locked layer can still receive the XData.
						Entity ent = trans.GetObject(blockRefId, OpenMode.ForWrite, false, true) as Entity;
						ent.XData = xdata.ToResultBuffer(db);
						trans.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Replaces a page's report rows. It loads them, marks each one deleted, adds one row per
		/// ReportXData, and lets Update write the deletions and inserts together. An empty list
		/// therefore just deletes. Errors are logged rather than thrown.
		/// </summary>
		public void UpdateReportTable(DBConnection conn, long pageNodeId, IEnumerable<ReportXData> reports)
		{
			try
			{
				using (DBConnectionAdapter adp = new DBConnectionAdapter(conn))
				{
					if (!AlteredDatabasePath_Report.Contains(conn.Path))
					{
						AlteredDatabasePath_Report.Add(conn.Path);
						adp.ExecuteNonQuery(QueryCreateReportTable);

						// Errors from the column check are swallowed, and the path stays marked as
						// checked.
						try
						{
							List<string> cols = adp.GetFieldNames(ProjectDBDef.TableNames.DWG_Report.ToString());
							if (cols != null)
							{
								bool hasColumn = cols.Any(name => name == ProjectDBDef.DWG_Report.Pages.ToString());
								if (!hasColumn)
									adp.ExecuteNonQuery(AddPageColumn);
								hasColumn = cols.Any(name => name == ProjectDBDef.DWG_Report.IncOption.ToString());
								if (!hasColumn)
									adp.ExecuteNonQuery(AddIncOptionColumn);
							}
						}
						catch (Exception)
						{
						}
					}

					// pageNodeId is a long, so the condition is numeric and needs no quoting.
					string where = string.Format(string.Format(" Where {0} = {1}",
						ProjectDBDef.DWG_Report.PageNodeId, pageNodeId));

					DataTable dt = adp.Execute(QueryReport + where);
					foreach (DataRow row in dt.Rows)
					{
						row.Delete();
					}

					foreach (ReportXData xdata in reports)
					{
						dt.Rows.Add(xdata.AsItemArray());
					}
					adp.Update(dt);
				}
				// Only a successful rewrite records the path for reconciliation on quit.
				if (!_savedProjectDBs.Contains(conn.Path))
					_savedProjectDBs.Add(conn.Path);
			}
			catch (Exception ex)
			{
				SystemManager.Instance.LOGGER.Error("DB帳票テーブル更新エラー", ex);
			}
		}

		public static void OnBeginQuit(System.Object sender, EventArgs e)
		{
			// Detaches itself, then reconciles each recorded project database whose file still
			// exists.
			Valrolio.Quavirel.ApplicationServices.Core.Application.BeginQuit -= new BeginQuitEventHandler(OnBeginQuit);
			UpdateReportSet();
		}

		private static void UpdateReportSet()
		{
			foreach (string path in _savedProjectDBs)
			{
				if (File.Exists(path))
				{
					using (DBConnection conn = new DBConnection(path, true))
					{
						UpdateProjectReportSet(conn);
					}
				}
			}
		}

		/// <summary>
		/// Rows in the report set with no matching report row are misses. The other rows in any set
		/// number that has a miss are candidates for deletion. Candidates are kept when, on their
		/// page, their indexes start at 0 and leave no gap. Deleted candidates lose their drawing
		/// entities, report-set rows and report rows; misses lose only their report-set rows.
		/// </summary>
		private static void UpdateProjectReportSet(DBConnection conn)
		{
			string query = string.Format("SELECT {0}, {1} FROM {2}",
				ProjectDBDef.DWG_Report.PageNodeId, ProjectDBDef.DWG_Report.Handle, ProjectDBDef.TableNames.DWG_Report);
			DataTable dtReport = conn.Execute(query);
			List<IJEObjId> reportInfos = dtReport.AsEnumerable()
				.Select(r => new IJEObjId(r.Field<long>(ProjectDBDef.DWG_Report.PageNodeId), r.Field<string>(ProjectDBDef.DWG_Report.Handle)))
				.ToList();

			ReportSetUtility repSetUtil = new ReportSetUtility(conn);
			DataTable dtReportSet = repSetUtil.GetTable(conn);
			List<ReportSetRecord> records = dtReportSet.AsEnumerable()
				.Select(r => ReportSetRecord.FromRow(r))
				.ToList();

			List<ReportSetRecord> miss = new List<ReportSetRecord>();
			foreach (ReportSetRecord rec in records)
			{
				if (!reportInfos.Any(id => { return id.PageNodeId == rec.PageNodeId && id.Handle == rec.Handle; }))
					miss.Add(rec);
			}

			// インデックスに穴がない限り削除対象から除外する
			List<ReportSetRecord> deletes = new List<ReportSetRecord>();
			foreach (long repSetNumber in miss.Select(x => x.Number).Distinct())
			{
				foreach (ReportSetRecord rec in records.Where(r => r.Number == repSetNumber))
				{
					if (!miss.Contains(rec))
					{
						deletes.Add(rec);
					}
				}
			}

			foreach (var group in deletes.GroupBy(x => x.PageNodeId).ToList())
			{
				long min = group.Min(x => x.PageIndex);
				long max = group.Max(x => x.PageIndex);
				// Example: a set has rows with indexes 0, 1 and 2 on one page and row 2 is
				// missing, so the candidates are 0 and 1. That set starts at 0 with no gap and is
				// kept. If row 1 were missing instead, the candidates 0 and 2 would leave a gap
				// and be deleted.
				if (min == 0)
				{
					bool indexOK = true;
					// Only the indexes strictly between the minimum and the maximum are checked.
					for (long i = min + 1; i < max; i++)
					{
						if(!group.Any(x => x.PageIndex == i))
						{
							indexOK = false;
							break;
						}
					}
					if (indexOK)
					{
						deletes.RemoveAll(x => group.Contains(x));
					}
				}
			}
			
			string name = ProjectUtility.GetProjectNameFromDBPath(conn.Path);
			foreach (var group in deletes.GroupBy(rep => rep.PageNodeId))
			{
				string pagePath = ProjectUtility.GetPagePath(name, group.Key);
				if (!string.IsNullOrEmpty(pagePath) && File.Exists(pagePath))
				{
					bool hasUpdatedDB = false;
					using (DWGFileEditor dwgEd = new DWGFileEditor(pagePath))
					{
						// Opens the page file and erases each candidate entity by handle. Close
						// receives a flag telling it whether anything was erased.
						dwgEd.Open(true);
						using (Transaction trans = dwgEd.StartTransaction())
						{
							foreach (ReportSetRecord rec in group)
							{
								ObjectId id = DwgInfoUtils.ToObjectId(dwgEd.Db, rec.Handle);
								DBObject obj = trans.GetObject(id, OpenMode.ForWrite, false, true);
								if (obj != null)
								{
									obj.Erase();
									hasUpdatedDB = true;
								}
							}
							trans.Commit();
						}
						dwgEd.Close(hasUpdatedDB);
					}
				}
			}
			foreach (ReportSetRecord rec in deletes.Union(miss))
			{
				repSetUtil.DeleteReportSetRow(conn, rec.Number, rec.PageIndex);
			}
			foreach (ReportSetRecord rec in deletes)
			{
				// Single quotes in the handle are doubled so the text literal stays intact.
				string del = string.Format("DELETE FROM {0}", ProjectDBDef.TableNames.DWG_Report)
					+ string.Format(" WHERE {0} = {1} AND {2} = '{3}'"
						, ProjectDBDef.DWG_Report.PageNodeId, rec.PageNodeId
						, ProjectDBDef.DWG_Report.Handle, (rec.Handle ?? string.Empty).Replace("'", "''"));
				conn.Execute(del);
			}
		}

		public void DeleteReportRecord(DBConnection conn, long pageNodeId)
		{
			this.UpdateReportTable(conn, pageNodeId, new List<ReportXData>());
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Hides and disposes the palette, control and error box and nulls their fields, so a later
		/// ShowWindow builds them anew.
		/// </summary>
		public void Close()
		{
			if (_paletteSet != null)
			{
				_paletteSet.Visible = false;
				_paletteSet.Dispose();
				_paletteSet = null;
			}

			if (_control != null)
			{
				_control.Dispose();
				_control = null;
			}

			if (_errBox != null)
			{
				_errBox.Dispose();
				_errBox = null;
			}
		}

		/// <summary>
		/// Creates the palette set once. Tabs are added only while it is empty, so repeated calls
		/// only make it visible again.
		/// </summary>
		public void ShowWindow()
		{
			if (_paletteSet == null)
			{
				System.Guid guid = new System.Guid(PaletteSetGuid);
				_paletteSet = new Valrolio.Quavirel.Windows.PaletteSet(DBManagerPaletteName, guid);
				_paletteSet.Style = PaletteSetStyles.ShowTabbedDocument |
					PaletteSetStyles.ShowAutoHideButton |
					PaletteSetStyles.ShowCloseButton |
					PaletteSetStyles.ShowPropertiesMenu;
				_paletteSet.MinimumSize = new Size(250, 250);
			}

			if (_paletteSet.Count == 0)
			{
				_control = new UserCtrlDBManager(this);
				_paletteSet.Add(DBManagerPaletteName, _control);

				// The error box exists only in the CYRATOR edition, so other editions leave
				// _errBox null.
				if (AppConstants.AppEdition == AppConstants.eEdition.PRO)
				{ _errBox = new UserCtrlErrorBox(); _paletteSet.Add(ErrBoxPaletteName, _errBox); }
			}
			_paletteSet.Visible = true;
		}

		/// <summary>
		/// When show is set, the palette is made visible and the error-box tab is brought forward.
		/// Entries are added only if the error box exists.
		/// </summary>
		public void AddItemToErrorBox(string projDBPath, IEnumerable<ChangedSymbol> projDiff, bool show)
		{
			if (show)
			{
				if (_errBox == null || !_paletteSet.Visible) { ShowWindow(); }
				ActivateErrorBox();
			}

			if (_errBox == null) { return; }
			_errBox.AddItem(projDBPath, projDiff);
		}

		public void ClearErrorBox(string dbPath)
		{
			if (_errBox != null)
			{
				_errBox.Clear(dbPath);
			}
		}
	}
}
