/*
 * Checks whether a drawing file for a project page is open in the editor, either for all pages of
 * the current work database or for given page ids. Open documents are listed by database filename
 * and compared with each page path resolved to a full path through the project node.
 * ConfirmFileOpened prompts once with an OK/Cancel box and returns true unless the user declines;
 * CheckFileOpened returns a message naming the first open page, or null. ShowErrorDialogForPages
 * shows one error listing pages by drawing path, with the node id used when no path is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.ProjectObject;
using EVNETO.Common;
using Valrolio.Quavirel.ApplicationServices.Core;
using System.Windows.Forms;
using Valrolio.Quavirel.DatabaseServices;
using Message = EVNETO.Common.Interaction.Message;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command.Helper
{
    public class ProjectMenuCommandUtils
    {
		/// <summary>
		/// エディター上で開いている図面のファイル名(full path)のリストを取得
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<string> GetOpenedDocumentFilenames()
		{
			// The iterator is lazy, so each enumeration walks the document manager again; callers
			// enumerate it once for Any and again on each Contains.
			foreach (Valrolio.Quavirel.ApplicationServices.Document doc in Application.DocumentManager)
			{
				yield return doc.Database.Filename;
			}
		}

		/// <summary>
		/// カレント図面もしくは開いている図面を保存するためのユーザ確認
		/// </summary>
		/// <returns></returns>
		public static bool ConfirmFileOpened()
		{
			// 現状開いている図面のフル・パスを取得
			var openedFileNames = GetOpenedDocumentFilenames();
			// With no open documents, or later no pages, nothing can conflict, so no prompt is
			// shown and true is returned.
			if (!openedFileNames.Any())
			{
				// 開いている図面無し
				return true;
			}

			// カレント図面のファイル名
			var dbConn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
			var pagePaths = WorkDbTool.GetAllPagePaths(dbConn);
			if (!pagePaths.Any())
			{
				// ページ無し
				return true;
			}

			var projectNode = WorkDbTool.GetProjectNode(dbConn);
			foreach (var item in pagePaths)
			{
				var pagePath = item.Value;
				var fileFullPath = projectNode.GetFileFullPath(pagePath);
				// Contains uses default string equality, so the full paths must match exactly,
				// including case.
				if (openedFileNames.Contains(fileFullPath))
				{	//	現在開いている=>カレント図面
					// At most one prompt is shown: the first open page found decides the result
					// and the remaining pages are not checked.
					var ret = MessageBox.Show(
							"対象のプロジェクト中の開いている図面をすべて保存します。\nよろしいですか？",
							"保存確認",
							MessageBoxButtons.OKCancel);
					return ret == DialogResult.OK;
				}
			}
			return true;
		}

		/// <summary>
		/// 開いている図面を保存するためのユーザ確認
		/// </summary>
		/// <returns></returns>
		public static bool ConfirmFileOpened(IEnumerable<Int64> pageIds)
		{
			// 現状開いている図面のフル・パスを取得
			var openedFileNames = GetOpenedDocumentFilenames();
			if (!openedFileNames.Any())
			{
				// 開いている図面無し
				return true;
			}

			// ページ図面パス
			var dbConn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
			var pagePaths = WorkDbTool.GetPagePaths(dbConn, pageIds);
			if (!pagePaths.Any())
			{
				// ページ無し
				return true;
			}

			var projectNode = WorkDbTool.GetProjectNode(dbConn);
			// The loop follows the caller's ids, not the dictionary, so ids without a path are
			// skipped and the caller's order decides which open page triggers the prompt.
			foreach (var pageId in pageIds)
			{
				if (pagePaths.ContainsKey(pageId))
				{
					var pagePath = pagePaths[pageId];
					var fileFullPath = projectNode.GetFileFullPath(pagePath);
					if (openedFileNames.Contains(fileFullPath))
					{   //	現在開いている=>カレント図面
						var ret = MessageBox.Show(
						"開いている対象の図面を保存します。\nよろしいですか？",
						"保存確認",
						MessageBoxButtons.OKCancel);
						return ret == DialogResult.OK;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// 開いている図面があった場合はメッセージを戻す
		/// </summary>
		/// <returns></returns>
		public static string CheckFileOpened()
		{
			// 現状開いている図面のフル・パスを取得
			var openedFileNames = GetOpenedDocumentFilenames();
			if (!openedFileNames.Any())
			{
				// 開いている図面無し
				return null;
			}
			
			var dbConn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
			var pagePaths = WorkDbTool.GetAllPagePaths(dbConn);
			if (!pagePaths.Any())
			{
				// ページ無し
				return null;
			}

			var projectNode = WorkDbTool.GetProjectNode(dbConn);
			foreach (var item in pagePaths)
			{
				var pagePath = item.Value;
				var fileFullPath = projectNode.GetFileFullPath(pagePath);
				if (openedFileNames.Contains(fileFullPath))
				{   //	現在開いている=>カレント図面
					// The page key is mapped to a node id, and that node is read only to put its
					// Name in the message.
					var pageNodeId = WorkDbTool.GetNodeId(dbConn, item.Key);
					var pageNode = pageNodeId.GetObject();
					return string.Format("ページ「{0}」を閉じてから実行して下さい。", pageNode.Name);
				}
			}
			return null;
		}

		/// <summary>
		/// 開いている図面があった場合はメッセージを戻す
		/// </summary>
		/// <returns></returns>
		public static string CheckFileOpened(IEnumerable<Int64> pageIds)
		{
			// 現状開いている図面のフル・パスを取得
			var openedFileNames = GetOpenedDocumentFilenames();
			if (!openedFileNames.Any())
			{
				// 開いている図面無し
				return null;
			}

			// ページ図面パス
			var dbConn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
			var pagePaths = WorkDbTool.GetPagePaths(dbConn, pageIds);
			if (!pagePaths.Any())
			{
				// ページ無し
				return null;
			}

			var projectNode = WorkDbTool.GetProjectNode(dbConn);
			foreach (var pageId in pageIds)
			{
				if (pagePaths.ContainsKey(pageId))
                {
					var pagePath = pagePaths[pageId];
					var fileFullPath = projectNode.GetFileFullPath(pagePath);
					if (openedFileNames.Contains(fileFullPath))
					{   //	現在開いている=>カレント図面
						var pageNodeId = WorkDbTool.GetNodeId(dbConn, pageId);
						var pageNode = pageNodeId.GetObject();
						return string.Format("ページ「{0}」を閉じてから実行して下さい。", pageNode.Name);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 指定ページリストを持つエラーダイアログを表示
		/// </summary>
		/// <param name="message"></param>
		/// <param name="pageNodeIds"></param>
		public static void ShowErrorDialogForPages(string message, IEnumerable<long> pageNodeIds)
		{
			// A null or empty id list only logs a warning; no dialog is shown.
			if (pageNodeIds == null || !pageNodeIds.Any())
			{
				SystemManager.Instance.LOGGER.WarnFormat("対象のページ指定が空、処理スキップ : pageNodeIds={0}", pageNodeIds);
				return;
			}

			var dbConn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
			var paths = new List<string>();

			foreach (var nodeId in pageNodeIds)
			{
				// A failed lookup is logged and not rethrown, so one bad id does not stop the
				// dialog; a node that is not a PageNode also falls through to the node id
				// placeholder.
				try
				{
					var node = WorkDbTool.GetNode(dbConn, nodeId);
					if (node is PageNode pageNode)
					{
						paths.Add(pageNode.DwgPath);
						continue;
					}
				}
				catch (Exception e)
				{
					// 図面パスの取得失敗する前にerrorログを書き出す
					SystemManager.Instance.LOGGER.Error($"図面のパスの取得に失敗、nodeIdで代用 : nodeId={nodeId}", e);
				}

				// 上記で図面パスが取得できない場合(nodeIdを代用)
				paths.Add($"(nodeId={nodeId})");
			}

			// Example: message "Error" with path a.dwg and failed id 7 gives "Error：" followed by
			// lines 「a.dwg」 and 「(nodeId=7)」.
			var joinedText = $"{message}：\n" + string.Join("\n", paths.Select(str => $"「{str}」"));
			Message.Error(joinedText);
		}
	}
}
