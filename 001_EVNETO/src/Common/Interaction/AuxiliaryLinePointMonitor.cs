/*
 * Draws a guide line from a fixed base point toward the cursor while the editor tracks pointer
 * movement, and snaps the line to a horizontal or vertical direction. The constructor subscribes
 * to the editor's PointMonitor event. Each computed cursor point is then snapped, drawn through
 * that event's viewport drawing context and stored in ResultPoint. Disposing removes the
 * subscription, so Dispose must be called once input ends or the guide keeps drawing on later
 * prompts.
 */
using System;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.GraphicsInterface;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;

namespace EVNETO.Common.Interaction
{
    /// <summary>
    /// ベースポイントから垂直・水平に伸びるガイド線を表示するPointMonitor
    /// </summary>
    public class AuxiliaryLinePointMonitor : IDisposable
    {
        private readonly Editor editor;
        /// <summary>
        /// Replaced on every monitor event before drawing, because DrawLine has no access to the
        /// event arguments and the context belongs to that single event.
        /// </summary>
        private ViewportDraw drawContext;
        private Boolean Disposed;

        public AuxiliaryLinePointMonitor(Editor ed, Point3d basePoint)
        {
            editor = ed;
            this.BasePoint = basePoint;
            // From here until Dispose, every cursor move in this editor runs EventPointMonitor.
            editor.PointMonitor += new PointMonitorEventHandler(EventPointMonitor);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~AuxiliaryLinePointMonitor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose(義務記述)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing)
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // A new delegate for the same instance and method compares equal, so this
                    // removes the handler added in the constructor; the finalizer path skips this
                    // step and leaves the subscription in place.
                    editor.PointMonitor -= new PointMonitorEventHandler(EventPointMonitor);
                }
                // Note disposing has been done.
                Disposed = true;
            }
        }

        public Point3d BasePoint { get; private set; }

        public Point3d ResultPoint { get; private set; }

        /// <summary>
        /// ユーザーに次の始点を入力してもらうための PromptPointOptions を生成します。
        /// </summary>
        /// <param name="msg">ユーザに対するメッセージ</param>
        public PromptPointOptions GetEndPointOptions(string msg)
        {
            var opt = new PromptPointOptions(msg) {
                AppendKeywordsToMessage = false,
                AllowArbitraryInput = true,
                AllowNone = true
            };
            return opt;
        }

        #region EventHandler

        private void EventPointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Without a computed point there is nothing to snap, so nothing is drawn and
            // ResultPoint keeps its previous value.
            if (!e.Context.PointComputed)
            {
                return;
            }

            // Exceptions are logged and not rethrown, so a failure in one cursor update does not
            // escape into the editor's event dispatch.
            try
            {
                this.drawContext = e.Context.DrawContext;
                this.LimitAngle(e);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

        }

        #endregion

        #region privateメソッド

        /// <summary>
        /// 表示角を制限する
        /// </summary>
        /// <param name="e"></param>
        private void LimitAngle(PointMonitorEventArgs e)
        {
            Point3d limit = e.Context.ComputedPoint;

            if (!MathUtility.IsEqualRealVector(Math.PI / 2, 0d))
            {
                // 垂直・ 水平に スナップさせる
                Vector3d cv = limit - this.BasePoint;
                double a = cv.GetAngleTo(Vector3d.XAxis, Vector3d.ZAxis);
                // Reduces the angle to a remainder within a quarter turn, and turns a remainder
                // over an eighth turn negative, so for a non-negative a the offset lands in (-π/4,
                // π/4]; for example, a of 330° gives 60° and then -30°.
                double fa = a % (Math.PI / 2);
                if (fa > Math.PI / 4)
                {
                    fa -= Math.PI / 2;
                }

                Vector3d cv2 = cv.RotateBy(fa, Vector3d.ZAxis).GetNormal();
                // Projects the cursor offset onto the unit snapped direction, so the line length
                // is the offset's component along it; if that direction is (1,0,0), an offset of
                // (3,1,0) gives BasePoint + (3,0,0).
                limit = this.BasePoint + cv2 * cv2.DotProduct(cv);
            }

            this.DrawLine(this.BasePoint, limit);
            // Holds the last snapped point drawn, so a caller reading it after the prompt gets the
            // snapped point and not the raw cursor position.
            this.ResultPoint = limit;
        }

        /// <summary>
        /// 線を色付きで表示する
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        private void DrawLine(Point3d from, Point3d to)
        {

            // 色は7(白)
            drawContext.SubEntityTraits.Color = 7;

            // The two-point polyline is the single guide segment from the base point to the
            // snapped point.
            var plc = new Point3dCollection();
            plc.Add(from);
            plc.Add(to);
            drawContext.Geometry.Polyline(plc, Vector3d.ZAxis, IntPtr.Zero);
        }
        #endregion
    }
}
