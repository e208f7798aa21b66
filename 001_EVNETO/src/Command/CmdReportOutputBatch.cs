/*
 * Runs the inherited report output command in batch mode by setting IsBatch before delegating to
 * the base OnCommand, so the flag is in place when the base logic reads it.
 */
using EVNETO.Common;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;
using log4net;
using EVNETO.ProjectObject;

namespace EVNETO.Command
{
    /// <summary>
    /// 図面出力をバッチモードで実行する。
    /// </summary>
    class CmdReportOutputBatch : CmdReportOutput
    {
        #region コマンド実行

        public override void OnCommand()
        {
            IsBatch = true;
            base.OnCommand();
        }

        #endregion
    }
}
