/*
 * Runs the contact-table display command in batch mode, setting IsBatch before calling the base
 * command.
 */
using Valrolio.Quavirel.Runtime;

namespace EVNETO.Command
{
    /// <summary>
    /// 接点表一括表示コマンド
    /// </summary>
    /// <remarks>
    /// 本コマンドはCmdShowAllContactTables のバッチ実行用
    /// </remarks>
    internal class CmdShowAllContactTablesBatch : CmdShowAllContactTables
    {
        public override void OnCommand()
        {
            IsBatch = true;

            base.OnCommand();
        }
    }
}
