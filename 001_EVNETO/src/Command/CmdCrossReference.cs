/*
 * Runs the cross-reference command for one symbol on the current page. It takes the pick-first set
 * or prompts for a selection, and looks up the first selected object as a page symbol. It picks a
 * cross-reference control by symbol kind: a device gets XrefSymbolControl, a WatariSymbol gets
 * XrefWatariControl, and any other kind is refused. The control and symbol are shown in a modal
 * FormXRef. The dialog's position and size are kept in static fields and put back when the command
 * runs again. Any exception is logged and reported, and Exit runs in every case.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Command
{
    public class CmdCrossReference : BaseCommand
    {
        // ウィンドウの表示位置と大きさは、Windowsの慣例に従いコマンドの再使用時に保持していたい。
        private static Point? _lastDlgLocation;
        /// <summary>
        /// Both are null until the first dialog closes. They are static, so every run of the
        /// command shares them.
        /// </summary>
        private static Size? _lastDlgSize;

        [CommandMethod("IJE", "CrossReference", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public override void OnCommand()
        {
            try
            {
                // A failed Init ends the command without a message. The finally block still calls
                // Exit.
                if (!Init())
                {
                    return;
                }

                InternalExecute();
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("クロスリファレンス", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}"
                                    , "クロスリファレンス", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// Returns false at each early exit: no selection, no current page, no matching symbol, or
        /// an unsupported kind. Returns true after the dialog closes.
        /// </summary>
        private bool InternalExecute()
        {
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            UsePickOrPromptSelector selector = new UsePickOrPromptSelector(ed);
            selector.MessageForAdding = "\nシンボルの選択:";
            SelectionSet selectionSet = selector.GetSelection();
            // An empty or cancelled selection shows nothing and just ends.
            if (selectionSet is null || selectionSet.Count <= 0)
            {
                return false;
            }

            // とりあえず先頭だけ
            ObjectId objId = selectionSet.GetObjectIds()[0];

            PageSymbol symbol = null;
            PageNode page = SystemManager.Instance.ProjectTreeManager.CurrentPage();
            if (page is null)
            {
                return false;
            }

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The factory is tied to this transaction and to the current page's id. The symbol
                // it returns is used after the using block has ended.
                PageObjectFactory factory = new PageObjectFactory(tr, doc.Database, page.Id.Id);
                symbol = factory.GetPageSymbol(objId);
            }

            // A null symbol means the picked object could not be read as a page symbol here. This
            // is only logged, not shown to the user.
            if (symbol is null)
            {
                SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（対象シンボル以外？） : handle={0}", objId.Handle);
                return false;
            }
            SystemManager.Instance.LOGGER.DebugFormat("オブジェクト選択 : handle={0}", symbol.Handle);

            IXrefBaseControl control = null;
            // The device test comes first, so a device symbol always gets XrefSymbolControl
            // whatever its type.
            if (symbol.IsDevice())
            {
                SystemManager.Instance.LOGGER.InfoFormat("器具対応クロスリファレンス : Tag={0}, Loc={1}", symbol.Tag, symbol.Location);
                control = new XrefSymbolControl();
            }
            else if (symbol is WatariSymbol)
            {
                SystemManager.Instance.LOGGER.InfoFormat("渡りシンボルクロスリファレンス");
                control = new XrefWatariControl();
            }
            else
            {
                MessageBox.Show("選択されたシンボルはクロスリファレンスの対象外です");
                SystemManager.Instance.LOGGER.WarnFormat("クロスリファレンス対象外 : handle={0}", symbol.Handle);
                return false;
            }

            FormXRef dlg = new FormXRef(control, symbol);
            // The Load handler is only attached once a location has been saved. Location and size
            // are saved together, so the size is restored then as well.
            if (_lastDlgLocation != null)
            {
                dlg.Load += new EventHandler(InitDialog);
            }
            dlg.ShowDialog();

            // These are saved after ShowDialog returns, however the dialog was closed.
            _lastDlgLocation = dlg.Location;
            _lastDlgSize = dlg.Size;

            return true;
        }

        /// <summary>
        /// Runs on the form's Load event, before the form is first shown, so the saved position and
        /// size are in place when it appears.
        /// </summary>
        private void InitDialog(object sender, EventArgs e)
        {
            Form dlg = sender as Form;
            if (dlg != null)
            {
                if (_lastDlgLocation != null)
                {
                    dlg.Location = _lastDlgLocation.Value;
                }
                if (_lastDlgSize != null)
                {
                    dlg.Size = _lastDlgSize.Value;
                }

                // Removing with a new delegate works because delegates compare equal by target and
                // method. This detaches the handler after its single use.
                dlg.Load -= new EventHandler(InitDialog);
            }
        }
    }
}
