/*
 * Moves the user coordinate system onto a block reference when a reference edit starts on it, and
 * puts the earlier UCS back when REFCLOSE ends. OnCommandWillStart finds the target block in the
 * pre-selection, or else listens for the nested-entity prompt, and collects its id in
 * _containerIds. OnCommandEnded then reads that list once the edit session is active, builds the
 * matrix and empties the list. The UCS that was in effect before the first switch is held in
 * _currentUCS until REFCLOSE.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Utility;
using System.Collections.Generic;
using System.Linq;
using CommandEventArgs = Valrolio.Quavirel.ApplicationServices.CommandEventArgs;

namespace EVNETO.Reactor
{
    /// <summary>
    /// REFEDIT時に自動でUCSを指定したブロックの回転・拡大縮小を行う処理
    /// </summary>
    internal class AutoUCSReactor : DocumentReactor
    {
        /// <summary>
        /// OnCommandWillStart leaves at most one block reference here, but AddContainer can add
        /// more; OnCommandEnded acts only when exactly one block reference is in it, and empties it
        /// afterwards.
        /// </summary>
        private List<ObjectId> _containerIds = new List<ObjectId>();    //REFEDITした対象のオブジェクトのリスト

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override bool Assign(Document doc)
        {
            base.Assign(doc);
            doc.CommandWillStart += OnCommandWillStart;
            doc.CommandEnded += OnCommandEnded;
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCommandWillStart(object sender, CommandEventArgs e)
        {
            // The compare ignores case, so lower-case input of the command still matches; any
            // other command leaves the list and the subscriptions untouched.
            if (string.Compare(e.GlobalCommandName, "REFEDIT", true) != 0)
            {
                return;
            }

            _containerIds.Clear();
            // Reads the objects that were already selected before the command started.
            PromptSelectionResult res = Document.Editor.SelectImplied();
            if (res.Status == PromptStatus.OK)
            {
                var ids = res.Value.GetObjectIds();
                _containerIds.AddRange(ids.Where(id => DwgInfoUtils.IsObjectClass(id, typeof(BlockReference))));
                // A selection holding zero or several block references counts as no target, so the
                // nested-entity prompt decides instead.
                if (_containerIds.Count != 1)
                {
                    _containerIds.Clear();
                }
            }

            if (!_containerIds.Any())
            {
                //REFEDITに渡す前に何か図形を選択しているはず
                //何も選択してない場合やRIBBON等、別の方法でREFEDITしていた場合はprompt nested entityの結果を待つ方法をとる
                Document.Editor.PromptedForNestedEntity += Editor_PromptedForNestedEntity;
            }
        }

        /// <summary>
        /// 回路記号のREFEDIT動作を実施するため必要
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Editor_PromptedForNestedEntity(object sender, PromptNestedEntityResultEventArgs e)
        {
            // A cancelled or failed pick leaves the list as it was.
            if (e.Result.Status == PromptStatus.OK)
            {
                _containerIds.Clear();
                var ids = e.Result.GetContainers();
                if (ids != null && ids.Any())
                {
                    // Only the first entry of the container array is kept; a pick outside any
                    // block gives an empty array and adds nothing.
                    _containerIds.Add(ids.First());
                }
            }
        }

        /// <summary>
        /// 本来privateのprompt nested entityリストに追加することでUCSを修正するため
        /// </summary>
        public void AddContainer(ObjectId id)
        {
            _containerIds.Add(id);
        }
        /// <summary>
        /// Set only while it has no value, so several reference edits before one REFCLOSE still
        /// restore the UCS from before the first of them.
        /// </summary>
        private Matrix3d? _currentUCS = null;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCommandEnded(object sender, CommandEventArgs e)
        {
            // Detached at the end of every command, so the handler added at REFEDIT start lives
            // for one command only; removing a handler that was never added has no effect.
            Document.Editor.PromptedForNestedEntity -= Editor_PromptedForNestedEntity;

            if (string.Compare(e.GlobalCommandName, "REFCLOSE", true) == 0)
            {
                //REFEDITされたブロックを保存したのでUCSを戻す
                if (_currentUCS.HasValue)
                {
                    Document.Editor.CurrentUserCoordinateSystem = _currentUCS.Value;
                    _currentUCS = null;
                }
                return;
            }

            if (!_containerIds.Any())
            {
                return;
            }

            // When this system variable is empty, no edit session is running, so the UCS stays as
            // it is and the list is kept.
            var innerBoardName = System.Convert.ToString(Valrolio.Quavirel.ApplicationServices.Core.Application.GetSystemVariable("REFEDITNAME"));
            if (string.IsNullOrEmpty(innerBoardName))
            {
                return;
            }

            // Filtered again because AddContainer accepts any id.
            var ids = _containerIds.Where(id => DwgInfoUtils.IsObjectClass(id, typeof(BlockReference))).ToList();
            if (ids.Count == 1)
            {

                var id = ids.First();

                Matrix3d mat;
                using (var tr = id.Database.TransactionManager.StartTransaction())
                {
                    var br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

                    // Uses only the X and Y of the insertion point and the X scale factor;
                    // rotation, Z and the other scale factors are left out. Example: position
                    // (100, 50, 7) with X scale 2 gives a UCS whose origin is WCS (100, 50, 0),
                    // and UCS point (1, 0, 0) lies at WCS (102, 50, 0).
                    mat = Matrix3d.Displacement(new Vector3d(br.Position.X, br.Position.Y, 0.0))
                        * Matrix3d.Scaling(br.ScaleFactors.X, new Point3d());
                }

                if (!_currentUCS.HasValue)
                {
                    _currentUCS = Document.Editor.CurrentUserCoordinateSystem;
                }
                Document.Editor.CurrentUserCoordinateSystem = mat;
            }
            // Cleared even when no single block was found, so the next command starts with an
            // empty list.
            _containerIds.Clear();
        }
    }
}
