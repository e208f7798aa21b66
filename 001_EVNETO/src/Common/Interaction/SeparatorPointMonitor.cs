/*
 * Shows the cursor feedback for the cut-line command in one of two stages, chosen at construction.
 * In the first-point stage each event searches a pick-box window for entities tagged with the
 * Separator application name and loads each one in its own transaction. The first that loads is
 * stored in SelectedId and marked with a circle at the cursor. In the other stage it draws an
 * infinite line through the base point, or through the cursor when there is none, oriented by
 * IsHorizontal. With a base point, IsHorizontal is recomputed from the cursor offset. The
 * constructor subscribes to PointMonitor and Dispose(true) unsubscribes.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.GraphicsInterface;
using EVNETO.Common;
using EVNETO.PageObject;
using System;

namespace EVNETO.Common.Interaction
{
    /// <summary>
    /// 切断線描画コマンドのポイントモニタ
    /// </summary>
    public class SeparatorPointMonitor : IDisposable
    {
        #region Fields, Properties

        private readonly Editor _editor;

        private bool _disposed;

        /// <summary>
        /// Fixed at construction: true runs the cut-line search, false draws the line preview.
        /// </summary>
        private readonly bool _firstPoint;

        /// <summary>
        /// Anchor for the line preview; when null the line follows the cursor.
        /// </summary>
        private readonly Point3d? _basePoint;

        /// <summary>
        /// 選択対象位置が水平か
        /// </summary>
        public bool IsHorizontal { get; set; }

        /// <summary>
        /// Reset to ObjectId.Null at the start of every event, so it only reflects the latest
        /// cursor position.
        /// </summary>
        public ObjectId SelectedId { get; private set; }
        #endregion Fields, Properties

        #region Constructor, Destructor

        public SeparatorPointMonitor(Editor ed, bool firstPoint, Point3d? basePoint = null)
        {
            _editor = ed;

            _firstPoint = firstPoint;

            _basePoint = basePoint;

            // The handler runs from here until Dispose(true) removes it.
            _editor.PointMonitor += EventPointMonitor;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~SeparatorPointMonitor()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Only the explicit dispose path removes the handler; the finalizer path
                    // leaves it.
                    this._editor.PointMonitor -= EventPointMonitor;
                }
                this._disposed = true;
            }
        }

        #endregion Constructor, Destructor

        #region Method

        /// <summary>
        /// 入力オプションの生成を行う。
        /// </summary>
        public PromptPointOptions GetPointOptions(string msg, bool allowArbitraryInput, bool allowNone)
        {
            // AppendKeywordsToMessage is false, so the prompt text is shown as given.
            var opt = new PromptPointOptions(msg)
            {
                AppendKeywordsToMessage = false,
                AllowArbitraryInput = allowArbitraryInput,
                AllowNone = allowNone,
            };
            return opt;
        }

        #endregion Method

        #region Event Handler

        /// <summary>
        /// ポイントモニタが発生した時に呼び出されます。
        /// </summary>
        private void EventPointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Cleared before the PointComputed check, so an event without a point also leaves no
            // selection.
            SelectedId = ObjectId.Null;
            if (!e.Context.PointComputed)
            {
                return;
            }

            try
            {
                ViewportDraw vd = e.Context.DrawContext;
                Point3d pos = e.Context.ComputedPoint;

                if (this._firstPoint)
                {
                    // PICKBOXのサイズ
                    short pickBox = (short)Valrolio.Quavirel.ApplicationServices.Core.Application.GetSystemVariable("PICKBOX");
                    // 1単位あたりの画素数
                    var pixelPerUnit = e.Context.DrawContext.Viewport.GetNumPixelsInUnitSquare(e.Context.ComputedPoint);
                    // PICKBOXの値（Pixel単位）から、ユニット単位でピックサイズを計測
                    var pickSize = pickBox / pixelPerUnit.X;
                    // Unlike the bundle monitor, the window here is just the pick box: PICKBOX 3
                    // at 2 pixels per unit gives ±0.75 units.
                    var pickVec = new Vector3d(pickSize / 2, pickSize / 2, 0);
                    // 切断線のアプリケーション名を持つものだけを選択するフィルターを指定
                    TypedValue[] values = new TypedValue[] { new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Separator).Name) };
                    SelectionFilter selectFilter = new SelectionFilter(values);

                    PromptSelectionResult pse = _editor.SelectCrossingWindow(
                        pointPair1: pos - pickVec,
                        pointPair2: pos + pickVec,
                        filter: selectFilter
                        );
                    // 選択ができた場合は切断線の選択待ち状態に
                    if (pse.Status == PromptStatus.OK)
                    {
                        ObjectId[] ids = pse.Value.GetObjectIds();

                        foreach (ObjectId id in ids)
                        {
                            // 切断線がないかを検査し、
                            Separator sep = new Separator(id);

                            bool ret;
                            // One read transaction per candidate, ended without a commit.
                            using (Transaction tran = id.Database.TransactionManager.StartTransaction())
                            {
                                try
                                {
                                    // A true result marks the candidate as a cut line.
                                    ret = sep.AppLoad(tran, id.Database);
                                }
                                catch (Exception ex)
                                {
                                    IJEApp.SystemManager.Instance.LOGGER.Error(ex.Message, ex);
                                    // A load failure counts as not a cut line, and the search
                                    // continues with the next id.
                                    ret = false;
                                }
                            }
                            if (ret)
                            {
                                this.SelectedId = id;
                                // 対象が見つかった場合は丸描いて次にすすむ
                                vd.Geometry.Circle(pos, pickSize * 2, new Vector3d(0, 0, 1));
                                // The first candidate that loads wins; the rest are not examined.
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (this._basePoint != null)
                    {
                        var vec = pos - this._basePoint.Value;
                        // The larger offset decides the orientation. (5,2) gives horizontal, while
                        // (3,3) gives vertical because the comparison is strict.
                        this.IsHorizontal = Math.Abs(vec.X) > Math.Abs(vec.Y);

                        using (var xl = new Xline())
                        {
                            Separator.SetPosition(xl, this._basePoint.Value, IsHorizontal);
                            vd.Geometry.Draw(xl);
                        }
                    }
                    else
                    {
                        using (var xl = new Xline())
                        {
                            // Without a base point, IsHorizontal keeps whatever value the caller
                            // set, false by default.
                            Separator.SetPosition(xl, pos, IsHorizontal);
                            vd.Geometry.Draw(xl);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged so they do not escape the editor event.
                IJEApp.SystemManager.Instance.LOGGER.Error(exc);
            }
        }

        #endregion Event Handler
    }
}
