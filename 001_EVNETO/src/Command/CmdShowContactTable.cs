/*
 * Shows the contact table for a parent circuit symbol. The user selects either a parent circuit
 * symbol or an existing contact table. A table is resolved to its parent through
 * ParentSymbolHandle, and the result must be a CircuitSymbol with IsParent set. For a valid parent
 * the drawing is saved, and a ContactTableManager styled from the page settings shows the table in
 * a transaction and then updates the assigned symbols. Rejections collect a message that is shown
 * once the validation transaction has ended.
 */
using System;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;

using OpenMode = Valrolio.Quavirel.DatabaseServices.OpenMode;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using Message = EVNETO.Common.Interaction.Message;


namespace EVNETO.Command
{
    /// <summary>接点表表示のコマンドクラス</summary>
	public class CmdShowContactTable : PageCommand
	{
		/// <summary>
		/// UsePickSet allows a preselected object to be used without prompting again.
		/// </summary>
		[Valrolio.Quavirel.Runtime.CommandMethod("IJE", "ShowContactTable", Valrolio.Quavirel.Runtime.CommandFlags.UsePickSet)]
		public override void OnCommand()
		{
			try
			{
				if ( ! Init() )
				{
					return;
				}
                InternalExecute();
        	}
			catch (System.Exception e)
            {
				SystemManager.Instance.LOGGER.Fatal("接点表表示（単独）", e);
				Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "接点表表示（単独）", e.Message);
            }
			finally
			{
				Exit();
			}
		}


        /// <summary>
        /// 接点表表示処理の実行
        /// </summary>
        /// <returns>true:正常終了 / false:キャンセル・回路が見つからない・エラー終了</returns>
        private bool InternalExecute()
        {
            // 親シンボルを選択する
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // UsePickOrPromptSelector takes the preselection when there is one and otherwise
            // prompts with the given message.
            UsePickOrPromptSelector ups = new UsePickOrPromptSelector(ed)
            { MessageForAdding = "\n親シンボルまたは接点表の選択:" };
            SelectionSet selection = ups.GetSelection();
            // A cancelled or empty selection ends quietly, with no message.
            if (selection == null || selection.Count <= 0)
            {
                return false;
            }

            // 親シンボルの選択を検証
            ObjectId objId = selection.GetObjectIds()[0];
            // Only the first selected object is examined. bResult and errmsg carry the outcome out
            // of the transaction lambda.
            bool bResult = false;
            string errmsg = null;
            CircuitSymbol circuit = null;
            CurrentPageTransaction.Execute((Transaction tran, Database db, long pageId) =>
            {
                PageObjectFactory pof = new PageObjectFactory(tran, db, _pageInfo.Id.Id);
                PageSymbol ps = pof.GetPageSymbol(objId);

                // 接点表である可能性があるか確認（UIで選択されるのは接点表のBlockReferenceなので）
                if (ps == null)
                {
                    SystemManager.Instance.LOGGER.InfoFormat(@"非回路シンボル : handle={0}", objId.Handle);

                    // 接点表が指定された場合は参照元回路に差し替える
                    ContactTableSymbol ct = ContactTableSymbol.GetSymbol(tran, db, objId);
                    // An empty parent handle means the table cannot be traced back, so ps stays
                    // null.
                    if (ct != null && (! string.IsNullOrEmpty(ct.ParentSymbolHandle)))
                    {
                        // The "as CircuitSymbol" cast yields null for a parent that is not a
                        // circuit symbol, so the check below reports it as out of scope.
                        ps = pof.GetPageSymbol(DwgInfoUtils.ToObjectId(db, ct.ParentSymbolHandle)) as CircuitSymbol;
                    }

                    // それでもnullのままなら終了
                    if (ps == null)
                    {
                        errmsg = "選択されたシンボルは接点表の表示対象外です。\n親回路シンボル、あるいは接点表シンボルを選択してください。";
                        SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（対象シンボル以外？） : handle={0}", objId.Handle);
                        bResult = false;
                        return true;
                    }
                    SystemManager.Instance.LOGGER.InfoFormat(@"接点表シンボルを選択 => 参照元回路シンボル handle={0}",
                        ps.Handle);
                }
                SystemManager.Instance.LOGGER.DebugFormat("オブジェクト選択 : handle={0}", ps.Handle);

                // 回路シンボルかどうか
                circuit = ps as CircuitSymbol;
                // Device symbols, and other symbols that are not circuit symbols, are rejected
                // with their own message.
                if (circuit == null)
                {
                    // 回路シンボル以外と処理不要
                    errmsg = "選択されたシンボル（機器シンボル）は接点表の表示対象外です。\n親回路シンボル、あるいは接点表シンボルを選択してください。";
                    SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが対象外（機器シンボル？）: handle={0}", objId.Handle);
                    bResult = false;
                    return true;
                }

                // 親回路シンボルかどうか
                if (circuit.IsParent)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("接点表生成可能オブジェクト : handle={0}", ps.Handle);
                    // Only this branch enables table creation. Every rejection leaves bResult
                    // false with errmsg set.
                    bResult = true;
                }
                else
                {
                    // 親回路シンボル以外は処理不可
                    errmsg = "選択されたシンボル（親以外の回路シンボル）は接点表の表示対象外です。\n親回路シンボル、あるいは接点表シンボルを選択してください。";
                    SystemManager.Instance.LOGGER.WarnFormat("接点表対象外（{0}） : handle={1}", errmsg, ps.Handle);
                    bResult = false;
                }
                return true;
            });

            // 親回路なら接点表生成処理を実施する
            if (circuit != null && bResult)
            {
                // 接点表の生成では全図データを取得する処理が入るので先に保存する
                SystemManager.Instance.LOGGER.Info("図面保存");
                // The drawing is saved first, because building the table reads data from every
                // drawing in the project.
                DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);

                // 接点表生成処理を実行
                SystemManager.Instance.LOGGER.InfoFormat("接点表生成実行 : parent={0}", circuit.Handle);
                CreateContactTable(ed.CurrentUserCoordinateSystem, circuit);
            }

            // The message box is shown outside the transaction, after validation has fully
            // finished.
            if (errmsg != null)
            {
                System.Windows.Forms.MessageBox.Show(errmsg);
            }

            return bResult;
        }

        /// <summary>
        /// 親回路シンボルの接点表を生成する処理
        /// </summary>
        /// <param name="cs"></param>
        /// <param name="parentSymbol"></param>
        private bool CreateContactTable(Matrix3d cs, CircuitSymbol parentSymbol)
        {
            // プロジェクトの開いているワークフォルダを取得
            string workFolder = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;

            // 接点表管理クラス
            var tableManager = new ContactTableManager(workFolder);
            // The second argument is true for any non-zero ContactTablePageType.
            tableManager.SetStyleOfContactTable(
                _pageInfo.StyleContactTable,
                ((_pageInfo.StyleType.ContactTablePageType != 0) ? true : false)
                );

            CurrentPageTransaction.ExecuteThrowOnError((Transaction tran, Database db, long pageId) =>
            {
                // 接点表情報の表示
                string errmsg = string.Empty;
                // A zero result with a non-empty message counts as a failure. A zero result
                // without a message passes silently.
                int result = tableManager.ShowContactTable(tran, db, cs, pageId, parentSymbol, ref errmsg);

                // 接点表の表示に失敗した場合
                if (result == 0 && (! string.IsNullOrEmpty(errmsg)))
                {
                    SystemManager.Instance.LOGGER.Debug(errmsg);
                    System.Windows.Forms.MessageBox.Show(errmsg);
                    // A failed display returns false from the transaction lambda.
                    return false;
                }
                return true;
            });

            // 割り当て情報の更新
            tableManager.UpdateAssignedSymbols(workFolder);

            // Returns true on every path that reaches the end, and the assigned-symbol update
            // above runs whether or not the display succeeded.
            return true;
        }
    }
}
