/*
 * Builds and reshapes a four-vertex polyline used as a stretchable circuit symbol. CreateSymbol
 * makes a polyline with all vertices at the origin and transforms it by the given coordinate
 * system. It adds the polyline to model space inside the caller's transaction, then wraps its
 * object ID in a symbol and loads it. AdjustSymbol later moves the four vertices to their real
 * positions, and axis stretching is refused.
 */
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// シンプルひねりシンボル
    /// </summary>
    public class SimpleTwistSymbol : StretchCircuitSymbol
    {
        //外形幅。
        private const double outerWidth = 10;
        //内形幅。
        private const double innerWidth = 8;
        //バッファ高さ
        private const double bufferHeight = 2;

        /// <summary> シンボル作成 </summary>
        private static SimpleTwistSymbol InternalCreateSymbol(
            Transaction tran, Database db, long pageNodeId, Polyline entity)
        {
            // The block table is opened for read only to look up model space, and model space is
            // opened for write so the entity can be appended.
            BlockTable bt = tran.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord ms = tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            ms.AppendEntity(entity);
            // Registering the new entity with the transaction makes it commit or roll back
            // together with the caller's other changes.
            tran.AddNewlyCreatedDBObject(entity, true);

            SimpleTwistSymbol symbol = new SimpleTwistSymbol(entity.ObjectId, pageNodeId);
            symbol.AppLoad(tran, db);

            return symbol;
        }

        /// <summary>
        /// シンボルを作成する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="cs">作成時のCS</param>
        /// <param name="pageNodeId">作成対象ページ</param>
        /// <returns>作成シンボル</returns>
        public static SimpleTwistSymbol CreateSymbol(
            Transaction tran, Database db, Matrix3d cs, long pageNodeId)
        {
            SimpleTwistSymbol symbol = null;

            // All four vertices start at the origin and stay there until AdjustSymbol places them.
            using (Polyline pline = new Polyline(4))
            {
                for (int i = 0; i < 4; i++)
                {
                    pline.AddVertexAt(i, new Point2d(), 0.0, 0.0, 0.0);
                }

                pline.TransformBy(cs);

                symbol = InternalCreateSymbol(tran, db, pageNodeId, pline);
            }


            return symbol;
        }




        /// <summary>
        /// ハンドルからの作成コンストラクタ
        /// </summary>
        /// <param name="handle">ハンドル番号</param>
        /// <param name="pageNodeId">所属ページ</param>
        public SimpleTwistSymbol(string handle, long pageNodeId)
            : base(handle, pageNodeId)
        {
            this.IsStretchAxisDirection = false;
        }

        /// <summary>
        /// オブジェクトIDからの作成コンストラクタ
        /// </summary>
        /// <param name="objId">オブジェクトID</param>
        /// <param name="pageNodeId">所属ページ</param>
        public SimpleTwistSymbol(ObjectId objId, long pageNodeId)
            : base(objId, pageNodeId)
        {
            this.IsStretchAxisDirection = false;
        }

        /// <summary>
        /// シンボル位置調整
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool AdjustSymbol(Transaction tran, Database db, double basePos, double baseMin, double baseMax)
        {
            // Returns false without changes when the object ID is null or erased, or when the
            // object is not a polyline.
            ObjectId objId = GetObjectID(db);
            if (objId.IsNull || objId.IsErased)
            {
                return false;
            }

            Polyline line = tran.GetObject(objId, OpenMode.ForWrite) as Polyline;
            if (line == null)
            {
                return false;
            }

            Func<double, double, Point2d> func = null;

            // func maps (position along the line, offset across it) to a 2D point: for a
            // horizontal symbol primary is X and secondary is Y, and otherwise the two are
            // swapped.
            if (IsHorizontal)
            {
                func = (primary, secondary) =>
                {
                    return new Point2d(primary, secondary);
                };
            }
            else
            {
                func = (primary, secondary) =>
                {
                    return new Point2d(secondary, primary);
                };
            }

            var outer = outerWidth / 2;
            var inner = innerWidth / 2;
            int idx = 0;
            // The vertices run from outer-left at baseMin, to inner-left below baseMin, to
            // inner-right above baseMax, to outer-right at baseMax. Example for a horizontal
            // symbol with basePos 100, baseMin 20 and baseMax 30: (95, 20), (96, 18), (104, 32),
            // (105, 30).
            line.SetPointAt(idx++, func(basePos - outer, baseMin));
            line.SetPointAt(idx++, func(basePos - inner, baseMin - bufferHeight));
            line.SetPointAt(idx++, func(basePos + inner, baseMax + bufferHeight));
            line.SetPointAt(idx++, func(basePos + outer, baseMax));

            return true;
        }

        /// <summary>
        /// 軸方向のストレッチ。
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public override bool StretchAxis(Transaction tran, Database db, Point3d pos)
        {
            // Always refuses axis stretching, in line with both constructors setting
            // IsStretchAxisDirection to false.
            return false;
        }

    }

}
