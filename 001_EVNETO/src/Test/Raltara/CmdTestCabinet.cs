/*
 * Test commands for the CAD host. TestSave repeatedly reads and re-saves one fixed drawing,
 * CatalogTest rebuilds the catalog tables and opens the catalog dialog, and ProjTest and
 * BoardEditor only prompt. Disabler toggles a CommandDisabler held in a static field. While it is
 * active, a refused command whose name contains BCLOSE schedules an idle-time prompt that asks
 * whether to save, disposes the disabler and posts BCLOSE with the answer.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Catalog;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Test.Raltara
{
	class CmdTestCabinet
	{
		/// <summary>
		/// Null means no disabler is active; DisableTest creates or disposes it, and
		/// Application_Idle disposes it before posting BCLOSE.
		/// </summary>
		static CommandDisabler cmdDisabler;


		[CommandMethod("TestSave")]
		public void TestSave()
		{
			string path = @"C:\project\QUAVIREL Electrical V2\Demo\DEMO_SAMPLE01\001.dwg";
			if (!File.Exists(path)) return;
			System.Diagnostics.Stopwatch sp = new System.Diagnostics.Stopwatch();
			sp.Start();
			// Ten cycles run between Start and Stop; each opens the file into a side database and
			// saves it back over the same path in AC1032 format.
			for (int i = 0; i < 10; i++)
			{
				using (Valrolio.Quavirel.DatabaseServices.Database db = new Valrolio.Quavirel.DatabaseServices.Database(false, true))
				{
					db.ReadDwgFile(path, FileShare.Read, false, "", true);
					using (var dlk = new RedrawDisabler())
					{
						db.SaveAs(path, DwgVersion.AC1032, true);
					}
				}
			}
			sp.Stop();
		}

		[CommandMethod("CatalogTest")]
		public void WipeTest()
		{
			CatalogManager cat = new CatalogManager(SystemManager.Instance.CatalogDBPath);
			cat.RegenerateTables();

			using (var from = new FormCatalog(null))
			{
				from.InitialMaker = "富士電機";
				if (DialogResult.OK == from.ShowDialog())
				{
					var item = from.SelectedItem;
				}
			}
		}

		[CommandMethod("ProjTest")]
		public void ProjTest()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;

			var peo = doc.Editor.GetEntity("\nSelect:");
			if (peo.Status != PromptStatus.OK)
				return;
			using (var trans = doc.Database.TransactionManager.StartTransaction())
			{
				Entity ent = trans.GetObject(peo.ObjectId, OpenMode.ForRead) as Entity;
				if (ent == null) return;
			}
		}

		[CommandMethod("Disabler")]
		public void DisableTest()
		{
			if (cmdDisabler == null)
			{
				cmdDisabler = new CommandDisabler();
				// Allowing Disabler itself lets a second run of the command reach the else branch
				// that disposes it.
				cmdDisabler.AddAllowCommand("Disabler");
				cmdDisabler.AddAllowCommand("LINE");
				cmdDisabler.DisableImpliedSelection = false;
				cmdDisabler.OnCommand += CmdDisabler_OnCommand; ;
			}
			else
			{
				cmdDisabler.Dispose();
				cmdDisabler = null;
			}
		}

		private void CmdDisabler_OnCommand(object sender, string globalCommand, ref bool allowExecute)
		{
			// Only commands the disabler refused are looked at.
			if (allowExecute)
				return;
			if (globalCommand.ToUpper().Contains("BCLOSE"))
			{
				AppIdleManager.Instance.Regist(Application_Idle);
			}
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			// The handler removes itself from Application.Idle on entry, so each scheduling asks
			// the question only once.
			Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= Application_Idle;
			DialogResult rslt = MessageBox.Show("保存しますか?", "確認", MessageBoxButtons.YesNoCancel);
			// Cancel leaves the disabler in place and posts nothing.
			if (rslt == DialogResult.Cancel)
				return;
			if (cmdDisabler != null)
			{
				cmdDisabler.Dispose();
				cmdDisabler = null;
			}
			// Yes posts "S" and No posts "D" as the BCLOSE answer, e.g. (command "BCLOSE" "S").
			string yn = rslt == DialogResult.Yes ? "S" : "D";
			EVNETO.Command.Helper.UnmanagedFunc.acedPostCommand("(command \"BCLOSE\" \"" + yn + "\") ");
		}

		[CommandMethod("BoardEditor")]
		public void BoardEdit()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Valrolio.Quavirel.DatabaseServices.Database db = doc.Database;
			Editor ed = doc.Editor;
			var btr = ed.GetString("\nBlockName:");
			if (btr.Status == PromptStatus.OK)
			{
				ed.WriteMessage(btr.StringResult);
			}
			ed.WriteMessage("aaaaaaaaaa");
		}

	}
}
