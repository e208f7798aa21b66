/*
 * Draws a rubber-band rectangle during point input that stretches along one axis of a block from a
 * pair of base points. Each cursor point is moved into block coordinates, the dominant axis of its
 * offset from the first base point chooses horizontal or vertical stretch, and a direction sign
 * can stop the cursor from crossing back over the base line. The rectangle is drawn in block space
 * turned back to world space, and its corners and the clamped point are kept as results for the
 * caller to read.
 */
using System;
using EVNETO.Common.IJEApp;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Common.Interaction
{
    public class ExpandBothPointMonitor : ExpandPointMonitor
    {
        /// <summary>
        /// The constructor subscribes to the editor's PointMonitor event; the base class Dispose
        /// removes that subscription.
        /// </summary>
        public ExpandBothPointMonitor(Editor ed, Point3d basePoint1, Point3d basePoint2, Matrix3d blockTransform, int? directionX, int? directionY) : base(ed)
        {
            _blockTransform = blockTransform;

            this.BasePoint1 = basePoint1;

            this.BasePoint2 = basePoint2;

            // Each direction keeps only its sign: -5 gives -1, 3 gives 1, 0 stays 0 and null stays
            // null.
            this.signDirectionX = directionX == null ? null
                : directionX == 0 ? 0 : (int?)(directionX / Math.Abs(directionX.Value));

            this.signDirectionY = directionY == null ? null
                : directionY == 0 ? 0 : (int?)(directionY / Math.Abs(directionY.Value));

            this.baseX = this.BasePoint1.X;
            this.baseY = this.BasePoint1.Y;

            _editor.PointMonitor += new PointMonitorEventHandler(EventPointMonitor);
        }

        /// <summary>
        /// Results keep their last values when the event has no computed point or neither direction
        /// is set.
        /// </summary>
        protected override void EventPointMonitor(object sender, PointMonitorEventArgs e)
        {
            if (!e.Context.PointComputed)
                return;

            try
            {
                // DrawLine draws through this context, so it must be stored before DrawLine is
                // called.
                _drawContext = e.Context.DrawContext;

                // The cursor is mapped into block coordinates with the inverse block transform so
                // the axis tests line up with the block.
                Point3d cvnPoint =
                    e.Context.ComputedPoint.TransformBy(_blockTransform.Inverse());

                Vector3d cvnDirVec = cvnPoint - this.BasePoint1;

                if (!this.signDirectionX.HasValue && !this.signDirectionY.HasValue)
                {
                    return;
                }

                // With only one direction set, the other component is zeroed so the offset always
                // counts as lying along the allowed axis.
                if (this.signDirectionX.HasValue && !this.signDirectionY.HasValue)
                {
                    cvnDirVec = new Vector3d(cvnDirVec.X, 0, cvnDirVec.Z);
                }
                else if (!this.signDirectionX.HasValue && this.signDirectionY.HasValue)
                {
                    cvnDirVec = new Vector3d(0, cvnDirVec.Y, cvnDirVec.Z); //座標平面に近いか平行になるだけなので符号気にしなくていい
                }

                // When the X and Y offsets are equal in size, the vertical branch is taken.
                if (Math.Abs(cvnDirVec.X) > Math.Abs(cvnDirVec.Y))
                {
                    // Clamps to the base when the cursor is on the wrong side: with sign 1, baseX
                    // 10 and cursor X 4, 1*(4-10) = -6 < 0, so X becomes 10. A sign of 0 never
                    // clamps.
                    if (this.signDirectionX.HasValue
                        && this.signDirectionX.Value != 0
                        && this.signDirectionX.Value * (cvnPoint.X - this.baseX) < 0)
                    {
                        cvnPoint = new Point3d(this.baseX, cvnPoint.Y, cvnPoint.Z);
                    }
                }
                else
                {
                    if (this.signDirectionY.HasValue
                        && this.signDirectionY.Value != 0
                        && this.signDirectionY.Value * (cvnPoint.Y - this.baseY) < 0)
                    {
                        cvnPoint = new Point3d(cvnPoint.X, this.baseY, cvnPoint.Z);
                    }
                }

                this.ResultRectangle = DrawLine(cvnPoint, cvnDirVec);
                this.ResultPoint = cvnPoint;

            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Returns an empty collection and draws nothing when no direction is given.
        /// </summary>
        protected override Point3dCollection DrawLine(Point3d to, Vector3d? dir = null)
        {
            Point3dCollection cvnPts = new Point3dCollection();
            if (dir == null)
                return cvnPts;

            // Horizontal case: with BasePoint1 (0,0), BasePoint2 (0,5) and to.X 8, the corners are
            // (0,0), (8,0), (8,5), (0,5), closed back to (0,0).
            if (Math.Abs(dir.Value.X) > Math.Abs(dir.Value.Y))
            {
                cvnPts.Add(BasePoint1);
                cvnPts.Add(new Point3d(to.X, BasePoint1.Y, BasePoint1.Z));
                cvnPts.Add(new Point3d(to.X, BasePoint2.Y, BasePoint2.Z));
                cvnPts.Add(new Point3d(BasePoint1.X, BasePoint2.Y, BasePoint1.Z));
                cvnPts.Add(BasePoint1);
            }
            else
            {

                cvnPts.Add(BasePoint1);
                cvnPts.Add(new Point3d(BasePoint1.X, to.Y, BasePoint1.Z));
                cvnPts.Add(new Point3d(BasePoint2.X, to.Y, BasePoint1.Z));
                cvnPts.Add(new Point3d(BasePoint2.X, BasePoint1.Y, BasePoint2.Z));
                cvnPts.Add(BasePoint1);
            }

            Point3dCollection inspPts = new Point3dCollection();
            foreach (Point3d pt in cvnPts)
            {
                Point3d insPt = pt.TransformBy(_blockTransform);
                inspPts.Add(new Point3d(insPt.X, insPt.Y, insPt.Z));
            }

            // The outline is drawn in colour index 1 with a +Z normal, from points mapped back to
            // world space.
            _drawContext.SubEntityTraits.Color = 1;
            _drawContext.Geometry.Polyline(inspPts, new Vector3d(0, 0, 1), IntPtr.Zero);

            // The closing point is dropped, so the caller gets four corners in block coordinates,
            // not world coordinates.
            cvnPts.RemoveAt(cvnPts.Count - 1);
            return cvnPts;
        }
    }
}
