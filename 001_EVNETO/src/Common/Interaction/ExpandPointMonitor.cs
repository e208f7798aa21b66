/*
 * Base class for point monitors that preview a stretched rectangle while the user picks a point.
 * It holds the editor, the draw context captured on each event, the direction signs, the base
 * coordinates and the block transform that subclasses use, and exposes the picked point and
 * rectangle as results. Subclasses subscribe to the editor's PointMonitor event; Dispose removes
 * that subscription.
 */
using System;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.GraphicsInterface;

namespace EVNETO.Common.Interaction
{
    public abstract class ExpandPointMonitor : IDisposable
    {
        #region Members

        protected Editor _editor;
        /// <summary>
        /// Set on the first Dispose call so the event is not unsubscribed twice.
        /// </summary>
        protected bool Disposed = false;
        /// <summary>
        /// Valid only during a PointMonitor event; subclasses store it there before drawing.
        /// </summary>
        protected ViewportDraw _drawContext;
        protected int? signDirectionX;
        protected int? signDirectionY;
        protected double baseX;
        protected double baseY;

        /// <summary>
        /// Block-to-world transform; subclasses invert it to read the cursor in block coordinates.
        /// </summary>
        protected Matrix3d _blockTransform;
        #endregion

        #region Properties

        public Point3d BasePoint1 { get; protected set; }
        public Point3d BasePoint2 { get; protected set; }

        public Point3d ResultPoint { get; protected set; }
        public Point3dCollection ResultRectangle { get; protected set; }


        #endregion

        #region public methods

        /// <summary>
        /// Allows an empty reply, since AllowNone is true, and arbitrary input; keywords are not
        /// added to the message.
        /// </summary>
        public PromptPointOptions GetEndPointOptions(string msg)
        {
            PromptPointOptions endPointAps = new PromptPointOptions(msg)
            {
                AppendKeywordsToMessage = false,
                AllowArbitraryInput = true,
                AllowNone = true
            };

            return endPointAps;
        }

        #endregion

        #region abastract methods

        protected abstract void EventPointMonitor(object sender, PointMonitorEventArgs e);
        protected abstract Point3dCollection DrawLine(Point3d to, Vector3d? dir = null);

        #endregion

        #region Contructors

        /// <summary>
        /// 矩形の基点指定
        /// </summary>
        /// <param name="ed">編集エディタ</param>
        public ExpandPointMonitor(Editor ed)
        {
            _editor = ed;
        }

        #endregion

        #region Dispose and desructor
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ExpandPointMonitor()
        {
            // From the finalizer nothing is unsubscribed, because disposing is false.
            Dispose(false);
        }

        /// <summary>
        /// Disposeメソッド
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // ファイナライザの呼び出しを抑止する
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 実処理
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                // マネージリソース開放
                if (disposing)
                {
                    // ここでオブジェクトを開放
                    _editor.PointMonitor -= new PointMonitorEventHandler(this.EventPointMonitor);
                }
                Disposed = true;
            }
        }

        #endregion
    }

}
