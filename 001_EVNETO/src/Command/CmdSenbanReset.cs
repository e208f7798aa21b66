/*
 * Resets wire numbers on the pages that SetPageInfo(true) picks from the active drawing.
 * FormSenbanReset receives projectStyle through its Senban property. After OK, a SenbanExecutor
 * built from DatabasePath executes whatever style is read back from form.Senban. Unlike placement,
 * this command does not query GetMaxNumber and does not touch IsReset. The batch subclass sets
 * IsBatch and reuses the same flow.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using EVNETO.GUI;
using System;
using EVNETO.Common;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// 線番リセットコマンド
    /// </summary>
    public class CmdSenbanReset : CmdSenbanSetBase
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "SenbanReset", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                    return;

                Initialize();

                Document doc = Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\n線番リセット処理実行中...");

                // アクティブな図面の情報をセット
                if (!SetPageInfo(true))
                {
                    doc.Editor.WriteMessage("\n線番リセット処理終了");
                    return;
                }

                FormSenbanReset form = new FormSenbanReset();
                // The style passed to Execute is read back from form.Senban after the dialog
                // closes, so any edit made in the dialog reaches the executor.
                form.Senban = projectStyle;

                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    doc.Editor.WriteMessage("\n線番リセット処理終了");
                    return;
                }

                // The executor is built only after OK here, because no start number has to be
                // computed before the dialog, unlike the placement commands.
                SenbanExecutor executor = new SenbanExecutor(DatabasePath);
                executor.SetTargetPageIds(aryPageId);

                // リセット処理
                if (!executor.Execute(form.Senban))
                {
                    Common.Interaction.Message.Error("線番のリセットに失敗しました。");
                    doc.Editor.WriteMessage("\n線番リセット処理終了");
                    return;
                }
                doc.Editor.WriteMessage("\n線番リセット処理終了");
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("線番リセット", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "線番リセット", ex.Message);
            }
            finally
            {
                // DoExit is reached from every path, including the early returns above.
                DoExit();
            }
        }
    }
    /// <summary>
    /// 線番リセットコマンド(バッチ用)
    /// </summary>
    class CmdSenbanResetBatch : CmdSenbanReset
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "SenbanResetBatch", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            // IsBatch must be set before base.OnCommand so the shared flow runs in batch mode.
            IsBatch = true;
            base.OnCommand();
        }
    }
}
