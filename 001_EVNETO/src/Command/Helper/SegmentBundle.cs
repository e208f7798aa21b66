/*
 * Models a bundle of parallel segments: one main segment plus NumSegments-1 sub segments. Each sub
 * segment's endpoints come from the main segment's endpoints, stepped one horizontal and one
 * vertical interval per sub-segment index, plus optional per-index offsets. Bundles form a chain
 * through Previous, and the angle between consecutive main segments decides which intervals and
 * offsets apply. MainSegFromPoint and MainSegToPoint must both be set before any angle or point
 * method is called. SegmentHandleHolder separately gathers handle strings into groups closed by
 * Delimit.
 */
using EVNETO.Common.Utility;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
    public class SegmentBundle
    {
        /// <summary>
        /// Signed spacing between neighbouring sub segments. ToggleInterval negates these to move
        /// the sub segments to the opposite side of the main segment.
        /// </summary>
        private decimal verticalInterval;
        private decimal horizontalInterval;
        private string mainSegmentHandle;
        /// <summary>
        /// One slot per sub segment (NumSegments-1), so NumSegments must be at least 1. Indices
        /// passed to Get/SetSubSegmentHandle run from 0 to NumSegments-2.
        /// </summary>
        private string[] subSegmentHandles;

        public SegmentBundle Previous { get; set; }

        public bool HasPrevious => Previous != null;

        public MultiSegmentsStartFlg? StartFlg { get; set; }

        /// <summary>
        /// True only for the first bundle of a multi-segment chain whose StartFlg is Horizontal;
        /// IsForcedVerticalAngle is the same test for Vertical.
        /// </summary>
        public bool IsForcedHorizontalAngle => NumSegments > 1 && !HasPrevious && this.StartFlg == MultiSegmentsStartFlg.Horizontal;

        public bool IsForcedVerticalAngle => NumSegments > 1 && !HasPrevious && this.StartFlg == MultiSegmentsStartFlg.Vertical;

        public int NumSegments { get; private set; }

        public Point3d MainSegFromPoint { get; set; }

        public Point3d MainSegToPoint { get; set; }

        public Vector3d[] SubSegFromPointOffset { get; set; }

        public Vector3d[] SubSegToPointOffset { get; set; }

        public bool IsEndWithWire { get; set; }

        public SegmentBundle(int numSegments, decimal verticalInterval, decimal horizontalInterval)
        {
            this.NumSegments = numSegments;
            this.subSegmentHandles = new string[this.NumSegments - 1];
            this.verticalInterval = verticalInterval;
            this.horizontalInterval = horizontalInterval;
            this.StartFlg = null;
        }

        /// <summary>
        /// Continues the chain where the previous main segment ended and inherits its count and
        /// current (possibly toggled) intervals. MainSegToPoint, the offsets and StartFlg are not
        /// copied and must be set by the caller.
        /// </summary>
        public SegmentBundle(SegmentBundle previous)
        {
            this.Previous = previous;
            this.NumSegments = previous.NumSegments;
            this.subSegmentHandles = new string[this.NumSegments - 1];
            this.horizontalInterval = previous.horizontalInterval;
            this.verticalInterval = previous.verticalInterval;
            this.MainSegFromPoint = previous.MainSegToPoint;
            this.StartFlg = null;
        }

        public decimal CalcVerticalInterval()
        {
            // On a vertical main segment a vertical step would only slide sub segments along the
            // line, so the interval is dropped. CalcHorizontalInterval drops the horizontal step
            // on a horizontal line for the same reason.
            if (this.IsVerticalAngle())
            {
                return 0;
            }

            return this.verticalInterval;
        }

        public decimal CalcHorizontalInterval()
        {
            if (this.IsHorizontalAngle())
            {
                return 0;
            }
            return this.horizontalInterval;
        }

        public bool IsVerticalAngle()
        {
            var angle = this.CalcAngle();
            // Accepts both directions of a vertical line. The comparison goes through
            // MathUtility.IsEqualRealVector rather than exact equality.
            return MathUtility.IsEqualRealVector(angle, Math.PI / 2) || MathUtility.IsEqualRealVector(angle, Math.PI * 3 / 2);
        }

        public bool IsHorizontalAngle()
        {
            var angle = this.CalcAngle();
            return MathUtility.IsEqualRealVector(angle, 0) || MathUtility.IsEqualRealVector(angle, Math.PI);
        }

        public double CalcAngle()
        {
            return (MainSegToPoint - MainSegFromPoint).GetAngleTo(Vector3d.XAxis, Vector3d.ZAxis);
        }

        public double CalcAngleToPrevious()
        {
            if (this.Previous == null)
            {
                return 0.0;
            }

            var prevAngle = this.Previous.CalcAngle();
            var currentAngle = this.CalcAngle();

            // The difference is not normalised. Callers test it for 0 and for an absolute value of
            // π to detect a straight continuation or a reversal.
            var angleToPrevious = currentAngle - prevAngle;

            return angleToPrevious;
        }
        public Point3d CalcSubSegmentFromPoint(int idx)
        {
            double xToPoint = this.MainSegFromPoint.X;
            double yToPoint = this.MainSegFromPoint.Y;
            double zToPoint = this.MainSegFromPoint.Z;
            int order = idx + 1;
            double horizonInterval = 0.0;
            double verticalInterval = 0.0;

            double angleToPrevious = CalcAngleToPrevious();

            // 前の線分がない場合、前の線分と同じ角度の場合、前の線分と角度が垂直な場合
            if (!this.HasPrevious || MathUtility.IsEqualRealVector(angleToPrevious, 0) || MathUtility.IsEqualRealVector(Math.Abs(angleToPrevious), Math.PI))
            {
                verticalInterval = (double)this.CalcVerticalInterval();
                horizonInterval = (double)this.CalcHorizontalInterval();
            }
            else
            {
                verticalInterval = (double)this.verticalInterval;
                horizonInterval = (double)this.horizontalInterval;
            }

            double offsetX = 0.0;
            double offsetY = 0.0;
            // Offsets are optional. When the array is set, it must hold at least idx+1 entries.
            if (this.SubSegFromPointOffset != null)
            {
                offsetX = this.SubSegFromPointOffset[idx].X;
                offsetY = this.SubSegFromPointOffset[idx].Y;
            }

            // Order is idx+1, so the first sub segment lies one full interval from the main
            // segment, not on top of it.
            xToPoint += horizonInterval * order + offsetX;
            yToPoint += verticalInterval * order + offsetY;

            return new Point3d(xToPoint, yToPoint, zToPoint);
        }

        public Point3d CalcSubSegmentToPoint(int idx)
        {
            double xToPoint = this.MainSegToPoint.X;
            double yToPoint = this.MainSegToPoint.Y;
            double zToPoint = this.MainSegToPoint.Z;
            int order = idx + 1;
            double offsetX = 0.0;
            double offsetY = 0.0;
            // To-point offsets apply only to a first bundle, or when this bundle runs along the
            // same axis as the previous one. At a turn they are ignored.
            if ((null == this.Previous) || (this.IsHorizontalAngle() == true && Previous.IsHorizontalAngle() == true) || (this.IsVerticalAngle() == true && Previous.IsVerticalAngle() == true))
            {
                if (this.SubSegToPointOffset != null)
                {
                    offsetX = this.SubSegToPointOffset[idx].X;
                    offsetY = this.SubSegToPointOffset[idx].Y;
                }
            }
            // Unlike the from point, the end point always uses the axis-zeroed intervals. Example:
            // main segment (0,0)→(10,0) with verticalInterval 5 gives index 0 an end point of
            // (10,5).
            xToPoint += (double)(this.CalcHorizontalInterval() * order) + offsetX;
            yToPoint += (double)(this.CalcVerticalInterval() * order) + offsetY;

            return new Point3d(xToPoint, yToPoint, zToPoint);
        }

        public string GetMainSegmentHandle()
        {
            return mainSegmentHandle;
        }

        public void SetMainSegmentHandle(string val)
        {
            mainSegmentHandle = val;
        }

        public string GetSubSegmentHandle(int i)
        {
            return subSegmentHandles[i];
        }

        public void SetSubSegmentHandle(int i, string val)
        {
            subSegmentHandles[i] = val;
        }

        /// <summary>
        /// A first bundle flips the interval perpendicular to its own direction. A chained bundle
        /// instead flips the interval that lies along the previous segment's axis.
        /// </summary>
        public void ToggleInterval()
        {
            if (this.HasPrevious == false)
            {
                if (this.IsVerticalAngle())
                {
                    this.horizontalInterval = -this.horizontalInterval;
                }

                if (this.IsHorizontalAngle())
                {
                    this.verticalInterval = -this.verticalInterval;
                }
            }
            else
            {
                if (this.Previous.IsVerticalAngle())
                {
                    this.verticalInterval = -this.verticalInterval;
                }

                if (this.Previous.IsHorizontalAngle())
                {
                    this.horizontalInterval = -this.horizontalInterval;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("NumSegment={0}, MainSegFromPoint={1}, MainSegToPoint={2}, VerticalInterval={3}, HorizontalInterval={4}, Previous={5}",
                this.NumSegments, this.MainSegFromPoint, this.MainSegToPoint, this.verticalInterval, this.horizontalInterval, (this.Previous != null ? "not null" : "null"));
        }
    }

    /// <summary>
    /// Collects segment handles into groups. A HashSet per group ignores duplicate handles within
    /// that group.
    /// </summary>
    class SegmentHandleHolder
    {
        private readonly List<IEnumerable<string>> nestedList;
        private ISet<string> currentSet;

        internal SegmentHandleHolder()
        {
            this.nestedList = new List<IEnumerable<string>>();
            this.currentSet = new HashSet<string>();
        }

        public void Append(string handle)
        {
            this.currentSet.Add(handle);
        }

        public void AppendAll(IEnumerable<string> handles)
        {
            this.currentSet.UnionWith(handles);
        }

        /// <summary>
        /// An empty current set is not closed, so no empty group is stored in the list.
        /// </summary>
        public void Delimit()
        {
            if (this.currentSet.Any() == false)
            {
                return;
            }
            this.nestedList.Add(this.currentSet);
            this.currentSet = new HashSet<string>();
        }

        /// <summary>
        /// The open current set is always yielded last, even when empty, so the result has at least
        /// one group. Stored sets are yielded as the live objects, not copies.
        /// </summary>
        public IEnumerable<IEnumerable<string>> GetAsNestedEnumerable()
        {
            foreach (var set in this.nestedList)
            {
                yield return set;
            }
            yield return this.currentSet;
        }
    }
}
