/*
 * Provides two version commands. EleVersion opens FormVersion as a modal dialog. EleVersionPrompt
 * reads the running assembly's file version data and shows it both in the status area, through
 * MODEMACRO, and on the command line. Both commands follow the same Init, work, Exit pattern and
 * log any exception as fatal before showing its message.
 */
using System;
using System.Reflection;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.GUI;


namespace EVNETO.Config
{
    /// <summary>
    /// バージョン
    /// </summary>
    public class CmdVersion : BaseCommand
    {
        [CommandMethod("IJE", "EleVersion", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails the method returns, and Exit still runs from the finally block.
                if (!Init())
                {
                    return;
                }

                var mf = new FormVersion();
                mf.ShowDialog();
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("バージョン", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "バージョン", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }

    /// <summary>
    /// バージョン
    /// </summary>
    public class CmdVersionPrompt : BaseCommand
    {
        [CommandMethod("IJE", "EleVersionPrompt", CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) { return; }

                //アセンブリ情報
                var asm = Assembly.GetExecutingAssembly();
                var asmName = asm.GetName();

                //ファイルバージョン情報
                var fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);

                //自身を取得
                Valrolio.Quavirel.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;

                //ベースバーに表示する文字列を作成
                string baseBarStr = string.Format("■ {0}({1}) ■", fv.ProductVersion, fv.FileVersion);

                //ベースバーにバージョン情報
                Application.SetSystemVariable("MODEMACRO", baseBarStr);

                //プロンプトバーに表示
                doc.Editor.WriteMessage(
                    string.Format("\n{0}({1}) : [製品バージョン]{2} [ファイルバージョン]{3}",
                        fv.ProductName, asmName.ProcessorArchitecture, fv.ProductVersion, fv.FileVersion));
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("バージョン", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "バージョン", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }
}
