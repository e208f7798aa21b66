/*
 * Extends the standard CopyClip for IJE pages. A drawing that fails Init, or one with no current
 * page, simply gets plain CopyClip. Otherwise the command asks for a base point and a selection,
 * copies them with CopyBase, and then opens the clipboard drawing for the page. For each symbol in
 * the clipboard that has a turned counterpart not already copied, the counterpart's definition is
 * copied into the current drawing, written out with Wblock into a separate database, erased again,
 * and inserted into the clipboard drawing as hidden entity records. Exit runs in the finally block
 * on every path, including the early returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Command.Helper;
using EVNETO.Command.PatternBox;
using EVNETO.Common.Utility;
using Message = EVNETO.Common.Interaction.Message;


namespace EVNETO.Command
{
    /// <summary>回路コピー（拡張）コマンドクラス</summary>
    public class CmdExtendCopyClip : Common.Page.PageCommand
	{
		/// <summary>
		/// UsePickSet lets objects selected before the command was started be read through
		/// SelectImplied below.
		/// </summary>
		[CommandMethod("IJE", "ExtCopyClip", CommandFlags.UsePickSet)]
		public override void OnCommand()
		{
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            try
			{
				// ページ情報を取得
				if ( ! Init() )
				{
					// Without IJE page context the command behaves exactly like the built-in
					// CopyClip.
					ed.Command("CopyClip");
					return;
				}
                this._pageInfo = SystemManager.Instance.ProjectTreeManager.CurrentPage();
                // A null page means the drawing is not an IJE page, so plain CopyClip is used and
                // nothing more is done.
                if (this._pageInfo == null)
                {
                    ed.Command("CopyClip");
                    SystemManager.Instance.LOGGER.Info("非IJE図面：処理終了（処理不要）");
                    return;
                }

                // 暗黙の図形の選択
                PromptSelectionResult psr = ed.SelectImplied();
                // A preselection, when present, is set back as the implied selection before the
                // prompts run.
                if (psr.Status == PromptStatus.OK)
                {
                    // 図形があれば取得して保持
                    ed.SetImpliedSelection(psr.Value);
                }

                // 基点と図形の指定を行う
                var pp = ed.GetPoint("基点を指示:");
                // Cancelling the base point returns before anything is copied to the clipboard.
                if ( pp.Status != PromptStatus.OK )
                {
                    SystemManager.Instance.LOGGER.Info("基点指示キャンセル");
                    return;
                }
                var pso = new PromptSelectionOptions();
                // The chosen objects are set as the implied selection afterwards, so the CopyBase
                // command issued next works on them.
                var ps = ed.GetSelection(pso);
                if ( ps.Status != PromptStatus.OK)
				{
                    SystemManager.Instance.LOGGER.Info("図形選択キャンセル");
					return;
				}
                // 図形があれば取得して保持
                ed.SetImpliedSelection(ps.Value);

                // 追加シンボルチェック用の入出力端子情報を生成
                var pch = new PatternCopyHelper(doc.Database, PatternCopyHelper.CopyMode.Export);

                // 標準のコピーコマンドをそのまま用いる
                ed.Command("CopyBase", new Point2d(pp.Value.X, pp.Value.Y));

                // 追加シンボルの格納を試行
                var cdm = ClipboardDwgManager.GetClipboardDwg(_pageInfo.Id.Id);
                // A null manager means no clipboard drawing was found for this page id. This is
                // only logged, and the copy made by CopyBase stays as it is.
                if (cdm == null)
                {
                    SystemManager.Instance.LOGGER.Warn("クリップボードにCADオブジェクト無し、処理中断");
                }
                else
                {
                    // 向きを変更したのシンボルが存在するなら、元ファイル（クリップボードファイル）から追加シンボルを取得する
                    SystemManager.Instance.LOGGER.InfoFormat("クリップボードCADオブジェクトチェック開始 : {0}", cdm.Path);
                    // These are the block names of the symbols inside the clipboard drawing, used
                    // to find the counterparts that need adding.
                    var symbols = cdm.GetPageSymbolBlockNames();
                    SystemManager.Instance.LOGGER.Debug(symbols);

                    // 追加シンボル格納
                    bool bAdded = false;
                    // A null or empty list skips the lookup, and the "not needed" message is
                    // logged instead.
                    if (symbols != null && symbols.Any())
                    {
                        // A null result means no counterpart qualified, so the clipboard drawing
                        // is left unchanged.
                        var addSymbolDb = GetAdditionalSymbolsAsDatabase(doc, symbols);
                        if (addSymbolDb != null)
                        {
                            SystemManager.Instance.LOGGER.Debug("向きを変更したシンボルの格納実行");
                            // The extra definitions are added to the clipboard drawing as hidden
                            // records, so a later paste can resolve the turned symbols.
                            cdm.InsertHiddenEntityRecords(addSymbolDb);
                            bAdded = true;
                        }
                    }
                    if ( ! bAdded)
                    {
                        SystemManager.Instance.LOGGER.Debug("向きを変更したシンボルの格納不要");
                    }
                }
            }
            catch (System.Exception e)
            {
				SystemManager.Instance.LOGGER.Fatal("回路コピー処理（CopyClip拡張）", e);
				Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "回路コピー処理（CopyClip拡張）", e.Message);
            }
			finally
			{
				Exit();
			}
        }


        #region 追加シンボル格納

        /// <summary>
        /// 追加シンボル（縦配置）を取得する
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private Database GetAdditionalSymbolsAsDatabase(Document doc, IEnumerable<string> blockNames)
        {
            // 図形配置の基準とする座標系の値
            Matrix3d cs = doc.Editor.CurrentUserCoordinateSystem;

            // 追加シンボルの場合は全点全選択回路としない処理（ここもPatternCopyHelperでの方法と同一とする）
            Action<BlockReference, ObjectId> allPointAround = (blockRef, objId) =>
            {
                // A deliberate no-op passed to CopySymbol, so that copying a counterpart does no
                // per-reference processing.
                return;
            };

            // Stays null unless at least one counterpart was copied, and that null is what the
            // caller tests.
            Database additionalDatabase = null;
            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {
                // The collection is disposed when the block ends. Only the ids it holds are
                // needed, for the Wblock and erase steps below.
                using (var addObjIds = new ObjectIdCollection())
                {
                    // 指定されたブロック名から、対となる向きのブロック名をもつ追加シンボル定義を探す
                    foreach (string blockName in blockNames)
                    {
                        // 向きを変更したシンボルか確認
                        string turnedBlockName = SymbolEditTool.GetTurnedSymbolBlockName(blockName);
                        // A null turned name means the block is not a horizontal or vertical
                        // symbol, so it has no counterpart to add.
                        if (turnedBlockName == null)
                        {
                            // 回転、または非シンボルはスキップ
                            SystemManager.Instance.LOGGER.DebugFormat("水平／垂直以外のシンボル、スキップ : {0}", blockName);
                            continue;
                        }

                        // 選択されたシンボル内に格納するので不要になるため除外
                        if (blockNames.Contains(turnedBlockName))
                        {
                            // For example, if the list holds both A and its turned name A', each
                            // entry finds its partner already present and is skipped.
                            SystemManager.Instance.LOGGER.DebugFormat("対となる向きのシンボルを格納済み、スキップ : {0}", blockName);
                            continue;
                        }

                        // 向きを変更したブロック名がある場合、対応する追加シンボルが存在するか
                        ObjectId objId = DwgInfoUtils.CopySymbol(tran, db, cs, turnedBlockName, allPointAround, false);

                        // A null id means CopySymbol found no definition under the turned name.
                        if (!objId.IsNull)
                        {
                            // 向きを変更したブロック名でも存在
                            // あるってことは対になるシンボルはあるはずだが、不明なシンボルでも危ないので取得してから格納対象
                            SystemManager.Instance.LOGGER.DebugFormat("対となる向きのシンボルが存在 : {0} => {1}", blockName, turnedBlockName);
                            addObjIds.Add(objId);
                        }
                        else
                        {
                            SystemManager.Instance.LOGGER.DebugFormat("対となる向きのシンボルは存在せず : {0}", blockName);
                        }
                    }

                    // Nothing is written out when no counterpart was found, so the method returns
                    // null.
                    if (0 < addObjIds.Count)
                    {
                        // 格納対象の追加シンボルがある場合のみ別データベースに書き出す
                        var wblockDb = db.Wblock(addObjIds, new Point3d());
                        // Wblock runs before the erase loop, so the copies are still live when
                        // they are written out at origin (0,0,0).
                        additionalDatabase = wblockDb;
                        foreach (ObjectId objId in addObjIds)
                        {
                            var obj = tran.GetObject(objId, OpenMode.ForWrite);
                            if (obj != null)
                            {
                                // The copies were placed in the current drawing only so they could
                                // be exported, so they are removed again inside the same
                                // transaction.
                                obj.Erase();
                            }
                        }
                        SystemManager.Instance.LOGGER.InfoFormat("対となるシンボル : count={0}", addObjIds.Count);
                    }
                }
                return true;
            });
            // Returns the exported database, or null when nothing was collected.
            return additionalDatabase;
        }
        #endregion
    }
}
