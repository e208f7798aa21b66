/*
 * Base for commands: subclasses supply OnCommand, while Init and Exit log the start and end under
 * the concrete type name. Init refuses to start when the system manager reports no authorization.
 * IsStartUp classifies a document by the markers it carries and compares that kind with the one
 * kind a command accepts.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.ProjectObject;
using EVNETO.Command;
using EVNETO.PageObject;

namespace EVNETO.Common
{
    public abstract class BaseCommand
    {
		/// <summary>
		/// コマンドを選択した際の画面に挿入可能な図面の種類
		/// </summary>
		public enum DrawKind
		{
			None,		// なし
			Page,		// ページ
			Symbol,		// シンボル
			Form,		// フォーム
			Zuwaku,		// 図枠
			Setten,     // 接点表
		}

		/// <summary>
		/// 子メソッドからバッチ処理かどうかを参照できるように
		/// </summary>
		protected bool IsBatch { get; set; }

        /// <summary>
        /// コマンド処理を子クラスで実装する
        /// </summary>
        public abstract void OnCommand();

        /// <summary>
        /// 「呼び出し時」
        /// </summary>
        protected virtual bool Init()
        {
            // Returns false before logging, so an unauthorized run leaves no start entry in the
            // log.
            if (!SystemManager.Instance.Authorize) return false;

            SystemManager.Instance.LOGGER.Info(string.Format("Start Command:{0}", this.GetType()));
            return true;
        }
        
        /// <summary>
        /// 「終了時（EndCarry呼び出し後）」
        /// </summary>
        protected virtual bool Exit()
        {
            SystemManager.Instance.LOGGER.Info(string.Format("End Command:{0}", this.GetType()));
            return true;
        }

        /// <summary>
        /// Checks the page node, then the report form, Zuwaku, symbol and Setten dictionaries in
        /// that order, and the last match wins, so a drawing with both a page node and a symbol
        /// dictionary counts as Symbol.
        /// </summary>
        protected bool IsStartUp(Document doc, string cmdTitle, DrawKind valid)
        {
            string docKind = "";
			DrawKind now = DrawKind.None;
			PageNode page = SystemManager.Instance.ProjectTreeManager.GetPageNode(doc);
			if (page != null)
			{
				docKind = "ページ";
				now = DrawKind.Page;
			}
			Database db = doc.Database;
			ReportFormInfo rfi = DwgDictionaryUtils.LoadReportFormDictionary(db);
			if (rfi != null)
			{
				docKind = "帳票フォーム";
				now = DrawKind.Form;
			}
			ZuwakuInfo zwk = DwgDictionaryUtils.LoadZuwakuDictionary(db);
			if (zwk != null) 
			{
				docKind = "図枠";
				now = DrawKind.Zuwaku;
			}
			PageSymbolXDataIO pageSymbolData = DwgDictionaryUtils.LoadPageSymbolDictionary(db);
			if (pageSymbolData != null)
			{
				docKind = "シンボル";
				now = DrawKind.Symbol;
			}
			bool bl = DwgDictionaryUtils.LoadSettenFormDictionary(db);
			if (bl)
			{
				docKind = "接点表";
				now = DrawKind.Setten;
			}

			// A drawing with none of these markers is an ordinary drawing, and any command may go
			// ahead in it.
			if (now == DrawKind.None)
			{
				return true;
			}
			// Any kind other than valid shows the error with cmdTitle and refuses; for example,
			// valid = Symbol on a Form drawing returns false.
			if (now !=  valid)
			{
				Message.ErrorFormat("現在のファイルはページ図面です。\n{0}は挿入できません。\n\n通常のdwgファイルに挿入してください。", cmdTitle);
				return false;
			}

			return true;
		}
	}
}
