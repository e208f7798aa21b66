/*
 * Entry point the host calls when it loads and unloads the add-in. Initialize checks the install
 * prefix against this edition before it starts the system manager and subscribes document events;
 * on a mismatch it stops early. It also queues start-up commands. Each created document gets save
 * hooks: before a save, the report-form layout is written into the drawing; after a save, the
 * page's objects are written into the project's work database. Activating a document moves the
 * single window-message listener onto that document's window and schedules a project-tree page
 * selection for the next idle.
 */
using EVNETO.Command.PatternBox;
using EVNETO.Command.FreeSymbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.DBManager;
using EVNETO.Reactor;
using EVNETO.Command.Helper;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Exception = System.Exception;
namespace EVNETO.Common.IJEApp
{
	/// <summary>
	/// QUAVIREL Manageから出力されるDMD/DLL化されたアプリケーションに必ず実装する必要がある拡張アプリケーションのエントリポイントです。
	/// </summary>
	public class ExtendApplication : IExtensionApplication
	{
		#region プロパティ
		/// <summary>
		/// Created lazily. LoadDb runs only on the first read, and every later read returns the
		/// same loaded instance.
		/// </summary>
		public static SpecHolderManager SpecHolderManager
		{
			get
			{
				if ( _specHolderManager == null )
				{
					_specHolderManager = new SpecHolderManager();
					_specHolderManager.LoadDb();
				}

				return _specHolderManager;
			}
		}

		public static SpecHolderMarkManager SpecHolderMarkManager
		{
			get
			{
				// Reads through the property above, so the first read of this value also creates
				// and loads the manager.
				return SpecHolderManager?.SpecHolderMarkManager;
			}
		}

		private static SpecHolderManager _specHolderManager;
		/// <summary>
		/// One listener is shared by all documents. It is attached to at most one window at a time
		/// and is rebound on each activation.
		/// </summary>
		private static WinMessageListener WinMessageListener { get; set; }

		#endregion

		/// <summary>
		/// 拡張アプリケーションの初期化
		/// </summary>
		public void Initialize()
		{
			SystemManager system = SystemManager.Instance;
			// 電気バージョンのチェック
			var acadPrefix = Application.GetSystemVariable( "ACADPREFIX" );
			// "PROGRAM" is removed so that a folder such as "C:\PROGRAM FILES\..." cannot satisfy
			// the "PRO" test below by itself. Example: "C:\PROGRAM FILES\X ELECTRICAL\" becomes
			// "C:\ FILES\X ELECTRICAL\", which contains "ELECTRICAL" but not "PRO".
			var type = acadPrefix.ToString().ToUpper().Replace( "PROGRAM", "" );
			var ijeType = AppConstants.AppEdition == AppConstants.eEdition.PRO ? "PRO" : "";

			if ( type.Contains( "ELECTRICAL" ) && type.Contains( ijeType ) )
			{
				system.Initialize();
			}
			else
			{
				// Returns before any event subscription, queued command or tolerance setting, so
				// on a mismatch the add-in stays passive.
				system.UnRegistInitialize();
				return;
			}

			Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
			Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
			Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;

			var doc = Application.DocumentManager.MdiActiveDocument;
			if ( doc != null )
			{
				var ed = doc.Editor;
				var msg = "QUAVIREL Electrical";
				ed.WriteMessage( msg );
				// Queued strings run after Initialize returns, in the order they were queued.
				doc.SendStringToExecute( "ProjectTreeManager ", false, false, false );

				if ( system.OpenConfigSystem )
				{
					doc.SendStringToExecute( "ConfigSystem ", false, false, false );
				}

				// CMDECHO is saved and set to 0 so the pan and zoom that follow run without echo.
				// The restore is queued after them, so the original value returns once they
				// finish.
				var VALUE_OF_CMDECHO = Application.GetSystemVariable( "CMDECHO" );
				Application.SetSystemVariable( "CMDECHO", 0 );
				doc.SendStringToExecute( "(command \"-PAN\" \"0,0\" \"1,0\")(princ) ", false, false, false );
				doc.SendStringToExecute( "(command \"zoom\" \"c\" \"0,0\" \"500\")(princ) ", true, true, false );
				doc.SendStringToExecute( string.Format( "CMDECHO {0} ", VALUE_OF_CMDECHO ), false, false, false );
				doc.SendStringToExecute( "EleVersionPrompt ", true, true, true );
			}
			// Sets the process-wide tolerance used by later geometry comparisons in this session.
			Tolerance.Global = new Tolerance( 0.0001, 0.0001 );
			system.IsRegenerateTables = true;
			// [アップグレード処理補助機能]に必要なDBバージョンの管理情報を生成する。
			// 参考 PRDdev-1211
			ProjectDBDiff.OnInitialize();
			// IntPtr.Zero leaves the listener unattached until the first DocumentActivated assigns
			// a window.
			WinMessageListener = new WinMessageListener( IntPtr.Zero );
			IJEPageObjectManager.CreateInstance();
			AutoUCSManager.CreateInstance();
			Application.BeginQuit += new BeginQuitEventHandler( DBTreeManager.OnBeginQuit );
			Application.DocumentManager.DocumentCreated += CmdConnectPoint.OnDocumentCreated;
		}

		/// <summary>
		/// 拡張アプリケーションの終了
		/// </summary>
		public void Terminate()
		{
			// 終了時のハンドルを解除
			IJEPageObjectManager.Terminate();
			// Removes the three handlers that Initialize added.
			Application.DocumentManager.DocumentCreated -= DocumentManager_DocumentCreated;
			Application.DocumentManager.DocumentToBeDestroyed -= DocumentManager_DocumentToBeDestroyed;
			Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;

			if ( WinMessageListener != null )
			{
				WinMessageListener.Dispose();
			}
			// The context menu extensions are detached before the system manager that owns them is
			// disposed.
			SystemManager.Instance.ContextMenu.Detach();
			SystemManager.Instance.Dispose();
		}

		#region プライベートメソッド

		/// <summary>
		/// Attaches the same two save hooks as DocumentCreated, but only to the active document
		/// whose name, compared in upper case, is DRAWING1.DWG.
		/// </summary>
		private void StartupDocumentAddEvent()
		{
			var doc = Application.DocumentManager.MdiActiveDocument;
			if ( doc != null && doc.Name.ToUpper() == "DRAWING1.DWG" )
			{
				SystemManager.Instance.LOGGER.DebugFormat( "★最初のDrawing図面のDocumentCreated処理カスタマイズ[{0}]", doc.Name );
				doc.Database.SaveComplete += Database_SaveComplete;
				doc.Database.BeginSave += Database_BeginSave;
			}
		}

		private void DocumentManager_DocumentCreated( object sender, DocumentCollectionEventArgs e )
		{
			if ( e.Document.Database != null )
			{
				SystemManager.Instance.LOGGER.DebugFormat( "★DocumentCreated処理カスタマイズ[{0}]", e.Document.Name );

				// Every subscription here is mirrored by an unsubscription in
				// DocumentManager_DocumentToBeDestroyed. Any hook added here needs a matching
				// removal there.
				e.Document.Database.SaveComplete += Database_SaveComplete;
				e.Document.Database.BeginSave += Database_BeginSave;
				SpecHolderMarkManager?.AddSpecHolderMark( e.Document );
				#region 2014R2【機能追加 #PRDdev-450】OSNAP自動オフと図様ページ外コマンド抑制
				e.Document.CommandWillStart += CmdSpecHolder.SpecHolder_CommandWillStart;
				e.Document.CommandEnded += CmdSpecHolder.SpecHolder_CommandEnded;
				e.Document.Editor.PointMonitor += CmdSpecHolder.SpecHolder_PointMonitor;
				#endregion
				// The first access to SpecHolderManager also triggers its LoadDb.
				SpecHolderManager.CoordinatePatternBox( e.Document );
			}

		}


		private void DocumentManager_DocumentToBeDestroyed( object sender, DocumentCollectionEventArgs e )
		{
			if ( e.Document.Database != null )
			{
				SystemManager.Instance.LOGGER.DebugFormat( "★DocumentToBeDestroyed処理カスタマイズ[{0}]", e.Document.Name );
				e.Document.Database.SaveComplete -= Database_SaveComplete;
				e.Document.Database.BeginSave -= Database_BeginSave;
				SpecHolderMarkManager?.RemoveSpecHolderMark( e.Document );
				#region 2014R2【機能追加 #PRDdev-450】OSNAP自動オフと図様ページ外コマンド抑制
				e.Document.CommandWillStart -= CmdSpecHolder.SpecHolder_CommandWillStart;
				e.Document.CommandEnded -= CmdSpecHolder.SpecHolder_CommandEnded;
				e.Document.Editor.PointMonitor -= CmdSpecHolder.SpecHolder_PointMonitor;
				#endregion

			}

			// Releases the handle only when the listener is attached to the window of the document
			// being destroyed. A listener on another window is left alone.
			if ( WinMessageListener != null && e.Document.Window != null && WinMessageListener.Handle == e.Document.Window.Handle )
			{
				WinMessageListener.ReleaseHandle();
			}
		}

		private void DocumentManager_DocumentActivated( object sender, DocumentCollectionEventArgs e )
		{
			if ( SystemManager.Instance.ProjectTreeManager != null )
			{
				// Regist drops an equal delegate already queued and appends the new one. Several
				// activations before the next idle therefore leave one pending selection.
				AppIdleManager.Instance.Regist( SelectPageNodeOnIdle );
			}

			if ( WinMessageListener != null )
			{
				WinMessageListener.ReleaseHandle();
				// The listener is released first, so it follows only the newly active document's
				// window.
				WinMessageListener.AssignHandle( e.Document.Window.Handle );
			}
		}

		private void SelectPageNodeOnIdle( object sender, EventArgs e )
		{
			Application.Idle -= SelectPageNodeOnIdle;
			var doc = Application.DocumentManager.MdiActiveDocument;
			// Checked again because this runs later on idle, when the active document or tree
			// manager may have changed.
			if ( doc != null && SystemManager.Instance.ProjectTreeManager != null )
			{
				SystemManager.Instance.ProjectTreeManager.SelectPageNode( doc );
			}
		}

		private bool IsAutoSaveFilePath( string filePath )
		{
			if ( string.IsNullOrEmpty( filePath ) ) return false;

			// Both comparisons ignore case. Example: "Drawing1.sv$" has the extension ".sv$" and
			// is treated as an autosave, and so is any file whose extension equals the SAVEFILE
			// value.
			string SAVEFILE = Application.GetSystemVariable( "SAVEFILE" ).ToString();
			string myExt = Path.GetExtension( filePath );
			//「Drawing1.sv$」などがDatabase_SaveCompleteイベントに渡って来てしまうので、それを回避する。
			if ( string.Compare( myExt, SAVEFILE, true ) == 0 ||
				 string.Compare( myExt, ".sv$", true ) == 0 )
			{
				return true;
			}
			return false;
		}

		private void Database_SaveComplete( object sender, DatabaseIOEventArgs e )
		{
			// Autosaves are skipped so they never trigger a work-database write.
			if ( IsAutoSaveFilePath( e.FileName ) )
			{
				return;
			}

			SystemManager.Instance.LOGGER.DebugFormat( "●SaveComplete処理カスタマイズ[{0}] {1}●", e.FileName, ( sender as Database ).Filename );

			// Maps the saved database back to its document, which SaveWorkDB uses to find the page
			// node.
			var doc = Application.DocumentManager.GetDocument( sender as Database );
			if ( SaveWorkDB( doc, e ) )
			{
				SystemManager.Instance.LOGGER.Info( "ワークDBの保存完了" );
			}
		}

		private void Database_BeginSave( object sender, DatabaseIOEventArgs e )
		{
			if ( IsAutoSaveFilePath( e.FileName ) )
			{
				return;
			}

			SystemManager.Instance.LOGGER.DebugFormat( "●BeginSave処理カスタマイズ[{0}]●", e.FileName );

			var doc = Application.DocumentManager.GetDocument( sender as Database );
			if ( doc == null ) return;

			// The transaction is committed only when a report form dictionary exists. Errors are
			// logged and not rethrown, so a failure here does not stop the drawing save.
			using ( var tr = doc.TransactionManager.StartTransaction() )
			{
				try
				{
					//現在の帳票のフォームの位置情報をテーブルに保存する。
					ReportFormInfo reportForm = DwgDictionaryUtils.LoadReportFormDictionary( doc.Database );
					if ( reportForm != null )
					{
						SystemManager.Instance.LOGGER.DebugFormat( "●帳票のフォーム保存 [{0}]●",e.FileName );

						ReportFormRectInner frm = new ReportFormRectInner(doc.Editor);
						frm.Create(tr, doc.Database);
						SystemManager.Instance.LOGGER.Info( "レポートフォームの保存開始処理完了" );
						tr.Commit();
					}
				}
				catch ( Exception ex )
				{
					SystemManager.Instance.LOGGER.Error( ex );
				}
			}
		}

		/// <summary>
		/// ワークDBを保存する
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private bool SaveWorkDB( Document doc, DatabaseIOEventArgs e )
		{
			SystemManager.Instance.LOGGER.Debug( "SaveWorkDB start." );
			bool bRet = false;
			try
			{
				// Returns null when the document is not a page in the project tree. In that case
				// nothing is written and the method returns false.
				PageNode page = SystemManager.Instance.ProjectTreeManager.GetPageNode( doc );
				if ( page != null )
				{
					// Each project has its own work database, found through the page's parent
					// project id.
					string workdbPath = SystemManager.Instance.ProjectTreeManager.GetWorkDBPath( page.Id.GetParentProjectId() );
					SystemManager.Instance.LOGGER.DebugFormat( "●ワークDB保存 Page=[{0}] Document=[{0}] Database=[{1}] WorkDB=[{2}]●", page.Name, doc.Name, workdbPath );
					var pageObjectDBMgr = new PageObjectDBManager( workdbPath );
					// The result of SaveAll becomes the return value. A thrown exception is logged
					// as fatal and leaves the result false, so the save event never fails because
					// of it.
					bRet = pageObjectDBMgr.SaveAll( doc.Database, page.Id.Id );
				}

			}
			catch ( Exception ex )
			{
				SystemManager.Instance.LOGGER.Fatal( "DB保存エラー", ex );
			}
			SystemManager.Instance.LOGGER.Debug( "SaveWorkDB end." );
			return bRet;
		}
		#endregion
	}

	#region プライベートクラス
	/// <summary>
	/// Subclasses a document window to see its messages. It must be released before the window goes
	/// away, which DocumentToBeDestroyed and Dispose do.
	/// </summary>
	class WinMessageListener : NativeWindow, IDisposable
	{
		public WinMessageListener( IntPtr hwnd )
		{
			// A zero handle attaches nothing.
			if ( hwnd != IntPtr.Zero )
			{
				this.AssignHandle( hwnd );
			}
		}

		public void Dispose()
		{
			this.ReleaseHandle();
		}

		protected override void WndProc( ref Message m )
		{
			if ( m.Msg == UnmanagedFunc.WM_PARENTNOTIFY )//WM_PARENTNOTIFY送信メッセージが横取りできる
			{
				if ( m.WParam.ToInt32() == UnmanagedFunc.WM_LBUTTONDOWN ) //WM_LBUTTONDOWN左クリック処理
				{
					var doc = Application.DocumentManager.MdiActiveDocument;
					if ( doc == null )
					{
						return;
					}
					//マークの位置を保持しているか判定する。
					if ( !ExtendApplication.SpecHolderMarkManager.GetSpecHolderMarkClicked( doc ) )
					{
						//登録時にマークの位置を保持した位置を左クリックしているか判定する
						if ( CmdSpecHolder.OnClick( doc, Control.MousePosition.X, Control.MousePosition.Y ) )
						{
							//判定後、保持する変数をTrueにする
							ExtendApplication.SpecHolderMarkManager.SetSpecHolderMarkClicked( doc, true );
							// Once the flag is true, later clicks skip the hit test.
							doc.SendStringToExecute( UnmanagedFunc.CANCELCMD, true, false, false );//印のクリック時の合図『コマンドキャンセル』を発行
						}
					}
				}
			}
			// The message is passed on after the check, so the click still reaches the window
			// normally.
			base.WndProc( ref m );
		}
	}
	#endregion
}
