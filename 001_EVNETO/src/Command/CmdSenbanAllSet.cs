/*
 * Places wire numbers in bulk on the pages that SetPageInfo(true) selects from the active drawing.
 * A SenbanExecutor built from DatabasePath supplies the current maximum number, and FormSenban
 * lets the user edit the style starting from the next one. Execute then applies that style to
 * aryPageId. Each early exit prints the same end message, and DoExit runs in finally. The batch
 * subclass only sets IsBatch before running the same flow.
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
    /// 一括線番配置コマンド
    /// </summary>
    public class CmdSenbanAllSet : CmdSenbanSetBase
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "SenbanAllSet", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                    return;

                // projectStyle, aryPageId and DatabasePath are base-class state read below, and
                // nothing in this method assigns them. Init, Initialize and SetPageInfo must
                // therefore run in this order before they are used.
                Initialize();

                Document doc = Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\n一括線番配置処理実行中...");

                // アクティブな図面の情報をセット
                if (!base.SetPageInfo(true))
                {
                    doc.Editor.WriteMessage("\n一括線番配置処理終了");
                    return;
                }

                SenbanExecutor executor = new SenbanExecutor(DatabasePath);
                // The dialog opens on the number after the highest one already used: if
                // GetMaxNumber returns 57, StartNumber becomes 58.
                projectStyle.StartNumber = executor.GetMaxNumber() + 1;

                FormSenban form = new FormSenban(projectStyle);
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    doc.Editor.WriteMessage("\n一括線番配置処理終了");
                    return;
                }

                executor.SetTargetPageIds(aryPageId);
                // Setting IsReset to false makes this run place numbers with the executor;
                // CmdSenbanReset does not set this flag.
                executor.IsReset = false;
                // Kakutei is copied from the dialog into the style before Execute;
                // CmdSenbanSelectPageSet has no such step.
                form.StyleLineNumber.Kakutei = form.IsKakutei;

                // 配置処理
                if (!executor.Execute(form.StyleLineNumber))
                {
                    Common.Interaction.Message.Error("線番の一括設定に失敗しました。");
                    doc.Editor.WriteMessage("\n一括線番配置処理終了");
                    return;
                }
                doc.Editor.WriteMessage("\n一括線番配置処理終了");
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("一括線番配置", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "一括線番配置", ex.Message);
            }
            finally
            {
                // DoExit runs on every path, including Init failure and a cancelled dialog.
                base.DoExit();
            }
        }
    }
    /// <summary>
    /// 一括線番配置コマンド(バッチ用)
    /// </summary>
    class CmdSenbanAllSetBatch : CmdSenbanAllSet
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "SenbanAllSetBatch", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            // IsBatch is set before the base flow starts, so every base-class step it passes
            // through already sees batch mode.
            IsBatch = true;
            base.OnCommand();
        }
    }
}
