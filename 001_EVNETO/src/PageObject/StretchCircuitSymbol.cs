/*
 * A circuit symbol drawn as one block that is moved and rescaled along an axis rather than kept at
 * a fixed size; it reports itself as neither a device nor a wire element. IsHorizontal, true after
 * either constructor, decides which coordinate counts as the axis. AdjustSymbol moves the block
 * and sizes it across a span. StretchAxis pulls one end of the block out to a given point.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;


namespace EVNETO.PageObject
{
    public class StretchCircuitSymbol : CircuitSymbol
    {
        /// <summary>
        /// Added at both ends in AdjustSymbol, so the covered length is the span plus 4.
        /// </summary>
        const double buffer = 2; // ブロックの両端に付加する長さ

        public bool IsHorizontal { get; set; }

        public bool IsStretchAxisDirection { get; protected set; }

        public StretchCircuitSymbol(string handle, long pageNodeId) 
            : base(handle, pageNodeId)
        {
            InitStretchCircuitSymbol();
        }

        public StretchCircuitSymbol(ObjectId objId, long pageNodeId) 
            : base(objId, pageNodeId)
        {
            InitStretchCircuitSymbol();
        }

        void InitStretchCircuitSymbol()
        {
            this.IsHorizontal = true;
            this.IsStretchAxisDirection = true;
        }

        public override bool IsDevice()
        {
            return false;
        }

        public override bool IsWireElement()
        {
            return false;
        }

        #region Adjust and Stretch Axis

        public virtual bool AdjustSymbol(Transaction tran, Database db, double basePos, double baseMin, double baseMax)
        {
            BlockReference blockRef = GetBlockReference(tran, db);
            if (blockRef == null) return false;

            // Example, horizontal: with baseMin 10, baseMax 30 and basePos 50, cy is 20, ph is 20
            // + 4 = 24, and the move vector is (50, 20, 0). Displacement adds this vector to the
            // current position; it does not set an absolute position.
            double cy = (baseMin + baseMax) / 2.0, ph = (baseMax - baseMin) + buffer * 2;
            Vector3d pos = this.IsHorizontal ? new Vector3d(basePos, cy, 0) : new Vector3d(cy, basePos, 0);

            // The reference is switched to write access before it is moved and rescaled.
            blockRef.UpgradeOpen();
            blockRef.TransformBy(Matrix3d.Displacement(pos));

            Extents3d? optBounds = blockRef.Bounds;
            if (optBounds.HasValue)
            {
                Extents3d bounds = optBounds.Value;
                Vector3d size = bounds.MaxPoint - bounds.MinPoint;

                // The ratio uses the bounds measured after the move and multiplies the existing
                // scale on the span axis. A zero-size bound on that axis divides by
                // zero.
                Scale3d scale = blockRef.ScaleFactors;
                // The horizontal case stretches Y and resets X and Z to 1; for a bound 12 high at
                // scale 1, the Y factor becomes 24 / 12 = 2. Without bounds the block is moved but
                // not scaled, and true is still returned.
                if (this.IsHorizontal)
                    blockRef.ScaleFactors = new Scale3d(1, scale.Y * ph / size.Y, 1);
                else
                    blockRef.ScaleFactors = new Scale3d(scale.X * ph / size.X, 1, 1);
            }

            return true;
        }

        /// <summary>
        /// 3ペン要素で作ったシンボルの軸を合わせる
        /// tran.GetObject(txtId, OpenMode.ForWrite)したシンボルの軸とposを合わせる
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public virtual bool StretchAxis(Transaction tran, Database db, Point3d pos)
        {
            BlockReference blockRef = GetBlockReference(tran, db);
            if (blockRef == null) return false;

            if (!blockRef.Bounds.HasValue) return false;
            Extents3d bounds = blockRef.Bounds.Value;
            Point3d offset_pos = blockRef.Position;
            Scale3d scale = blockRef.ScaleFactors;

            double eX = this.IsHorizontal ? pos.X : pos.Y;
            double oX = this.IsHorizontal ? offset_pos.X : offset_pos.Y;
            double minX = this.IsHorizontal ? bounds.MinPoint.X : bounds.MinPoint.Y;
            double maxX = this.IsHorizontal ? bounds.MaxPoint.X : bounds.MaxPoint.Y;
            double eL = maxX - minX;
            double tol = Tolerance.Global.EqualPoint;
            // A block with no length along the axis cannot be rescaled, so the call gives up.
            if (eL < tol) return false;

            // The end on the side of pos moves. If the insertion point lies before pos, the max
            // end goes to pos; otherwise the min end does.
            if (oX < eX)
            {
                // New max
                maxX = eX;
            }
            else
            {
                minX = eX;
            }
            double eS = (maxX - minX) / eL;
            // Rejects a new length near zero or negative, which happens when pos lies beyond the
            // opposite end.
            if (eS < tol) return false;

            // Moves the insertion point to the middle of the new range, so scaling about that
            // point spans minX to maxX only for a block centred on its insertion point. Example:
            // bounds 0 to 10, position 5, pos.X 20 give maxX 20, eS 2 and a shift of 5. The
            // position becomes 10 and the X scale doubles.
            double eX_x = (maxX + minX) / 2 - oX;

            blockRef.UpgradeOpen();
            blockRef.TransformBy(Matrix3d.Displacement(this.IsHorizontal ? new Vector3d(eX_x, 0, 0) : new Vector3d(0, eX_x, 0)));
            // The factor on the other axis is kept, and Z is set to 1.
            blockRef.ScaleFactors = this.IsHorizontal ? new Scale3d(scale.X * eS, scale.Y, 1) : new Scale3d(scale.X, scale.Y * eS, 1);

            return true;
        }

        #endregion
    }
}
