/*
 * Internal enum selecting one of three insert behaviours; members take 0, 1 and 2 in declaration
 * order, so reordering them changes their integer values.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ExtendedApplicationServices;
using EVNETO.PageObject;
using EVNETO.Common;
using EVNETO.Common.Symbol;
using EVNETO.ProjectObject;
using System.Windows.Forms;


namespace EVNETO.Command
{
    internal enum InsertMode
    {
        Wire,           //通常配線作成（配線番号連結）
        Senban,         //線番作成J1-1-1より連続
        AuxiliaryLine   //養生線作成
    }
}
