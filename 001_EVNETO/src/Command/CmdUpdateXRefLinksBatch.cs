/*
 * Runs the XRefLink update command in batch mode. IsBatch is set before the base OnCommand, so
 * page selection is requested in batch mode and the open-drawing confirmation and save are
 * skipped.
 */
using Valrolio.Quavirel.Runtime;

using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Command
{
    /// <summary>
    /// XRefLink更新処理を実行するコマンド
    /// </summary>
    public class CmdUpdateXRefLinksBatch : CmdUpdateXRefLinks
    {
        #region コマンド実行

        /// <summary>
        /// OnCommand
        /// </summary>
        public override void OnCommand()
        {
            this.IsBatch = true;
            base.OnCommand();
        }

        #endregion
    }
}
