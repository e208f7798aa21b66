/*
 * Returns the user's pickfirst selection when one exists and clears it. When the implied selection
 * reports Error, it asks for a single block reference instead. The prompt repeats until an entity
 * is picked or the input counts as a cancel, which returns null.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;

using EVNETO.Common.Utility;

namespace EVNETO.Common.Interaction
{
    /// <summary>
    /// PickFirstが取得できない場合は特定図枠を選択させる。
    /// </summary>
    public class UsePickOrPromptSelector
    {
        private readonly Editor _editor;

        public UsePickOrPromptSelector(Editor editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Prompt text used only when there is no pickfirst selection.
        /// </summary>
        public string MessageForAdding { get; set; }

        public SelectionSet GetSelection()
        {
            PromptSelectionResult pse = this._editor.SelectImplied();
            // Only an Error status leads to the prompt; any other status returns pse.Value after
            // clearing pickfirst.
            if (pse.Status == PromptStatus.Error)
            {
                // Pickfirstが置かれていない場合
                PromptEntityOptions peo = new PromptEntityOptions(this.MessageForAdding);
                peo.AllowObjectOnLockedLayer = false;
                // Only BlockReference itself is accepted, not derived types.
                peo.AddAllowedClass(typeof(BlockReference), true);

                PromptEntityResult per = null;
                do
                {
                    per = _editor.GetEntity(peo);
                    // On cancel the loop stops and null is returned. The log shows the status of
                    // the implied selection, not of this pick.
                    if (Misc.IsCancel(per))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("左クリック以外指定、選択終了 : status={0}", pse.Status);
                        per = null;
                        break;
                    }
                } while (per.ObjectId == ObjectId.Null);
                if (per == null)
                {
                    return null;
                }

                return SelectionSet.FromObjectIds(new[] { per.ObjectId });
            }

            // ピックファーストの解除
            this._editor.SetImpliedSelection(new ObjectId[0]);
            // Pickfirst is cleared first so later commands do not reuse it.
            return pse.Value;
        }
    }
}
