/*
 * Resizes a device symbol whose block definition holds two polylines: a hidden base polyline with
 * the original shape and a visible layer-0 polyline that is stretched along one axis.
 * GetBaseAndExpandPolyline finds the two, cloning the visible one into a hidden base when none
 * exists. GetExpandDirection compares their extents to get the stretch vector, and AdjustHeight,
 * DrawHoles, GetSize and GetLength all build on it. The size parameters start at -1, meaning
 * unset, are saved through extended data, and must pass IsValid before holes are drawn. All edits
 * go to the BlockTableRecord, not to the reference.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;

namespace EVNETO.PageObject
{
    public abstract class ResizableDeviceSymbol : DeviceSymbol
    {
        #region コンストラクタ
        /// <summary>
        /// The -1 sentinels make IsValid fail until real sizes are loaded or assigned.
        /// </summary>
        protected ResizableDeviceSymbol(string handle, long pageNodeId) : base(handle, pageNodeId)
        {
            ResetSizeParameters();
        }

        protected ResizableDeviceSymbol(ObjectId objId, long pageNodeId) : base(objId, pageNodeId)
        {
            ResetSizeParameters();
        }

        #endregion
        #region パラメータ
        public double Height { get; set; }
        public double HoleX { get; set; }
        public double HoleY { get; set; }
        public double HoleDiameter { get; set; }
        public double HoleInterval { get; set; }
        /// <summary>
        /// Refreshed from GetBounds on every AppLoad and AppSave, so it reflects the block's bounds
        /// at the last load or save.
        /// </summary>
        public Extents3d? Extents { get; protected set; }


        #endregion
        #region セーブ・ロード

        /// <summary>
        /// The bounds are taken before the base load and are stored even if base.AppLoad returns
        /// false.
        /// </summary>
        public override bool AppLoad (Transaction tran, Database db)
        {
            this.Extents = GetBounds(tran, db);
            return base.AppLoad(tran, db);
        }

        public override bool AppSave (Transaction tran, Database db)
        {
            this.Extents = GetBounds(tran, db);
            return base.AppSave(tran, db);
        }

        /// <summary>
        /// Reads the five size parameters after the DeviceSymbol fields; GetXData writes them in
        /// the same order.
        /// </summary>
        protected override void SetXData (PageSymbolXDataIO xData)
        {
            base.SetXData(xData);

            Height = xData.GetDeviceHeight();
            HoleX = xData.GetHoleX();
            HoleY = xData.GetHoleY();
            HoleDiameter = xData.GetHoleDiameter();
            HoleInterval = xData.GetHoleInterval();
        }

        public override PageSymbolXDataIO GetXData ()
        {
            var xData = base.GetXData();

            xData.SetDeviceHeight(Height);
            xData.SetHoleX(HoleX);
            xData.SetHoleY(HoleY);
            xData.SetHoleDiameter(HoleDiameter);
            xData.SetHoleInterval(HoleInterval);

            return xData;
        }

        #endregion

        /// <summary>
        /// Any non-positive value counts as unset, so -1 makes AdjustHeight and DrawHoles decline
        /// to work.
        /// </summary>
        public void ResetSizeParameters ()
        {
            Height = -1.0;
            HoleX = -1.0;
            HoleY = -1.0;
            HoleDiameter = -1.0;
            HoleInterval = -1.0;
            return;
        }

        /// <summary>
        /// Logs a warning and returns false rather than throwing.
        /// </summary>
        public bool IsValid ()
        {
            if (Height <= 0.0 || HoleX <= 0.0 || HoleY <= 0.0 || HoleDiameter <= 0.0 || HoleInterval <= 0.0)
            {
                SystemManager.Instance.LOGGER.WarnFormat("サイズ設定値の未設定あるいは不正 : height={0}, x0={1}, y0={2}, diameter={3}, interval={4}", Height, HoleX, HoleY, HoleDiameter, HoleInterval);
                return false;
            }
            // The height must be strictly greater than HoleY + HoleDiameter. For example, Height
            // 50 with HoleY 20 and diameter 30 fails, because 50 <= 50.
            if (Height <= HoleY + HoleDiameter)
            {
                SystemManager.Instance.LOGGER.WarnFormat("Y方向サイズ設定値の不正 : height={0}, y0={1}, diameter={2}", Height, HoleY, HoleDiameter);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 高さを指定された値に変更する
        /// </summary>
        public bool AdjustHeight (Transaction tran, Database db)
        {
            // Only a height above the tolerance is applied, so an unset (-1) or zero height
            // returns false with nothing changed.
            if (!(Tolerance.Global.EqualVector < Height))
            {
                return false;
            }
            var blkRef = GetBlockReference(tran, db);
            if (blkRef == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockReference取得失敗 : handle={0}", this.Handle);
                return false;
            }
            blkRef.UpgradeOpen();

            var blockTableRecord = tran.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            if (blockTableRecord == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockTableRecord : handle={0}", this.Handle);
                return false;
            }
            Vector3d expandDirection = new Vector3d();
            bool isSquare = false;
            // Tells which axis was stretched, which picks one of the three branches below.
            if (!GetExpandDirection(tran, db, ref expandDirection, ref isSquare))
            {
                return false;
            }
            //拡張対象のポリラインをベースのポリラインから作成する
            ObjectId basePolylineId = ObjectId.Null;
            ObjectId expandPolylineId = ObjectId.Null;
            // May append a hidden base polyline to the definition if one does not exist yet.
            if (!GetBaseAndExpandPolyline(tran, db, ref basePolylineId, ref expandPolylineId))
            {
                return false;
            }

            var basePolyline = tran.GetObject(basePolylineId, OpenMode.ForWrite) as Polyline;
            var expandPolyline = tran.GetObject(expandPolylineId, OpenMode.ForWrite) as Polyline;

            var dir = new Vector2d(expandDirection.X, expandDirection.Y);
            // In the square case both polylines still share the base extents, so both axes grow.
            // For a base 10 high and Height 25, every vertex off the minimum X or Y edge moves out
            // by 15 on that axis.
            if (isSquare)
            {
                var pLineBaseHeight = Math.Abs(basePolyline.GeometricExtents.MaxPoint.Y - basePolyline.GeometricExtents.MinPoint.Y);
                var extDistance = Height - pLineBaseHeight;
                // Both polylines are changed by the same amount so their heights stay equal.
                // GetExpandDirection relies on that equality to keep reading this symbol as
                // horizontally stretched.
                ChangeSymbolHeight(ref basePolyline, extDistance, extDistance);
                ChangeSymbolHeight(ref expandPolyline, extDistance, extDistance);
            }
            else if (Math.Abs(expandDirection.Y) < Tolerance.Global.EqualVector)
            {
                // In a horizontal stretch the height is the Y span. For a base 10 high and Height
                // 15, the vertices above the bottom edge move up by 5.
                var pLineBaseHeight = Math.Abs(basePolyline.GeometricExtents.MaxPoint.Y - basePolyline.GeometricExtents.MinPoint.Y);
                var extDistance = Height - pLineBaseHeight;
                ChangeSymbolHeight(ref basePolyline, null, extDistance);
                ChangeSymbolHeight(ref expandPolyline, null, extDistance);
            }
            else
            {
                // In a vertical stretch the height runs across X, so the base width is used and
                // the vertices right of the left edge move by Height minus that width.
                var pLineBaseWidth = Math.Abs(basePolyline.GeometricExtents.MaxPoint.X - basePolyline.GeometricExtents.MinPoint.X);
                var extDistance = Height - pLineBaseWidth;
                ChangeSymbolHeight(ref basePolyline, extDistance, null);
                ChangeSymbolHeight(ref expandPolyline, extDistance, null);
            }

            return true;
        }

        /// <summary>
        /// Moves every vertex that does not lie on the minimum edge, within tolerance, by the given
        /// offset. A null offset leaves that axis alone, and a negative offset shrinks the shape.
        /// </summary>
        protected void ChangeSymbolHeight (ref Polyline pline, double? diffX, double? diffY)
        {
            for (int i = 0; i < pline.NumberOfVertices; i++)
            {
                if (diffX != null)
                {
                    if (Math.Abs(pline.GetPoint3dAt(i).X - pline.GeometricExtents.MinPoint.X) > Tolerance.Global.EqualVector)
                    {
                        if (pline.GetPoint3dAt(i).X > pline.GeometricExtents.MinPoint.X)
                        {
                            var nextValX = pline.GetPoint3dAt(i).X + (double)diffX;
                            var curValY = pline.GetPoint3dAt(i).Y;
                            // A vertex is replaced by removing it and adding a new one at the same
                            // index, which resets its bulge and widths to 0.
                            pline.RemoveVertexAt(i);
                            pline.AddVertexAt(i, new Point2d(nextValX, curValY), 0, 0, 0);
                        }
                    }
                }

                if (diffY != null)
                {
                    // The minimum Y is read from GeometricExtents each time, after any X change
                    // made to this vertex.
                    if (Math.Abs(pline.GetPoint3dAt(i).Y - pline.GeometricExtents.MinPoint.Y) > Tolerance.Global.EqualVector)
                    {
                        if (pline.GetPoint3dAt(i).Y > pline.GeometricExtents.MinPoint.Y)
                        {
                            var curValX = pline.GetPoint3dAt(i).X;
                            var nextValY = pline.GetPoint3dAt(i).Y + (double)diffY;
                            pline.RemoveVertexAt(i);
                            pline.AddVertexAt(i, new Point2d(curValX, nextValY), 0, 0, 0);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Writes the rectangle corners into the visible layer-0 polyline, index by index, dropping
        /// Z. The hidden base polyline is untouched, so GetExpandDirection later measures the new
        /// stretch against the original shape.
        /// </summary>
        public bool ResizeRectangle (Transaction tran, Database db, Point3dCollection rectangle)
        {
            Extents3d rectangleExtents = new Extents3d();
            foreach (Point3d p in rectangle) rectangleExtents.AddPoint(p);

            // A rectangle with no width or no height within tolerance is rejected before anything
            // is opened for write.
            if (rectangleExtents.MaxPoint.X - rectangleExtents.MinPoint.X < Tolerance.Global.EqualVector)
            {
                SystemManager.Instance.LOGGER.WarnFormat("リサイズ後のX方向の長さがゼロ : {0} - {1}", rectangleExtents.MaxPoint.X, rectangleExtents.MinPoint.X);
                return false;
            }
            if (rectangleExtents.MaxPoint.Y - rectangleExtents.MinPoint.Y < Tolerance.Global.EqualVector)
            {
                SystemManager.Instance.LOGGER.WarnFormat("リサイズ後のY方向の長さがゼロ : {0} - {1}", rectangleExtents.MaxPoint.Y, rectangleExtents.MinPoint.Y);
                return false;
            }

            var blkRef = GetBlockReference(tran, db);
            if (blkRef == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockReference取得失敗 : handle={0}", this.Handle);
                return false;
            }
            var blockTableRecord = tran.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            if (blockTableRecord == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockTableRecord : handle={0}", this.Handle);
                return false;
            }

            foreach (ObjectId id in blockTableRecord)
            {
                if (id.ObjectClass.Name == "AcDbPolyline")
                {
                    Polyline pline = tran.GetObject(id, OpenMode.ForRead) as Polyline;
                    // Only the visible layer-0 polyline qualifies; the hidden base polyline is
                    // skipped.
                    if (pline != null && pline.Visible && pline.LayerId == db.LayerZero)
                    {
                        pline.UpgradeOpen();
                        for (int i = 0; i < rectangle.Count; i++)
                        {
                            pline.RemoveVertexAt(i);
                            pline.AddVertexAt(i, new Point2d(rectangle[i].X, rectangle[i].Y), 0, 0, 0);
                        }

                        // Closing the polyline makes the last corner join the first without
                        // repeating a point.
                        pline.Closed = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// スリーブの穴を実際に描く
        /// </summary>
        public int DrawHoles(Transaction tran, Database db, Matrix3d cs)
        {
            // Returns the number of circles drawn, or -1 on any failure.
            var blkRef = GetBlockReference(tran, db);
            if (blkRef == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockReference取得失敗 : handle={0}", this.Handle);
                return -1;
            }

            // Makes sure the Hole layer exists before circles are put on it.
            DwgInfoUtils.CreateLayer(tran, db, "Hole");

            Extents3d basePolylineExtents = new Extents3d();
            if (!GetBasePolylineExtents(tran, db, ref basePolylineExtents))
            {
                return -1;
            }

            Vector3d expandDirection = new Vector3d();
            bool isSquare = false;
            if (!GetExpandDirection(tran, db, ref expandDirection, ref isSquare))
            {
                return -1;
            }

            // Every earlier circle is erased before validation, so invalid parameters leave the
            // symbol with no holes at all.
            var blockTableRecord = tran.GetObject(blkRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;

            //これまでに描いた穴をすべて消す
            foreach (ObjectId id in blockTableRecord)
            {
                Entity entity = tran.GetObject(id, OpenMode.ForRead) as Entity;
                if (entity == null)
                {
                    continue;
                }
                // Entities are told apart by layer name only, so anything on Hole inside the
                // definition is erased.
                if (entity.Layer != "Hole")
                {
                    continue;
                }

                entity.UpgradeOpen();
                entity.Erase();
            }

            // Returns before drawing, but after the erase, so the reference still has to be told
            // to redraw.
            if (!IsValid())
            {
                //不正な場合はコンポーネントの再描画がされず更新されたパラメータが反映されないのでここで再描画する
                blkRef.UpgradeOpen();
                blkRef.RecordGraphicsModified(true);
                return -1;
            }

            //方向の大きさを方向ベクトルの長さとする
            double expandBaseLength = expandDirection.Length;
            // The unnormalized vector's length is the full stretched length. Only its direction is
            // used for stepping.
            Vector3d normalizedExpandDirection = expandDirection.GetNormal();

            //円描画のスタート位置
            Point3d startPos = (Math.Abs(normalizedExpandDirection.Y) < Tolerance.Global.EqualVector) ?
                new Point3d(normalizedExpandDirection.X < 0 ? basePolylineExtents.MaxPoint.X : basePolylineExtents.MinPoint.X, (basePolylineExtents.MinPoint.Y + basePolylineExtents.MaxPoint.Y) * 0.5, basePolylineExtents.MinPoint.Z) :
                new Point3d((basePolylineExtents.MinPoint.X + basePolylineExtents.MaxPoint.X) * 0.5, normalizedExpandDirection.Y < 0 ? basePolylineExtents.MaxPoint.Y : basePolylineExtents.MinPoint.Y, basePolylineExtents.MinPoint.Z);
            // The start point is the base edge the stretch grows from, at the midline of the other
            // axis. The first centre lies HoleX plus the radius beyond it.
            Point3d circleStartPos = startPos + normalizedExpandDirection * (this.HoleX + this.HoleDiameter * 0.5);

            int holeNumber = 0;
            while (true)
            {
                // Centres are spaced diameter + interval apart. With length 100, HoleX 10,
                // diameter 6 and interval 14, the centres fall at 13, 33, 53, 73 and 93. The next
                // one, at 113, gives 113 + 3 >= 100 and stops the loop, so 5 holes are drawn.
                Point3d circleCenter = circleStartPos + normalizedExpandDirection * ((this.HoleDiameter + this.HoleInterval) * holeNumber);

                //開始位置から円の中心までの長さに半径を足したものがexpandBaseLengthに到達したら終了
                if (expandBaseLength <= (circleCenter - startPos).Length + this.HoleDiameter * 0.5)
                {
                    break;
                }

                // Circles go in at the fixed Z from AppConstants and lie on the XY plane of the
                // definition.
                using (Circle circle = new Circle(new Point3d(circleCenter.X, circleCenter.Y, AppConstants.Symbol.MountingHoleZ), Vector3d.ZAxis, this.HoleDiameter * 0.5))
                {
                    circle.Layer = "Hole";
                    blockTableRecord.AppendEntity(circle);
                    tran.AddNewlyCreatedDBObject(circle, true);
                }

                holeNumber += 1;
            }

            // Flags the reference as changed so the new holes show.
            blkRef.UpgradeOpen();
            blkRef.RecordGraphicsModified(true);

            return holeNumber;
        }

        /// <summary>
        /// 基本形状がどの部分かを示す矩形の座標を取得する
        /// </summary>
        public bool GetBasePolylineExtents(Transaction tran, Database db, ref Extents3d extents)
        {
            // Gives the hidden base polyline's extents in block-definition coordinates.
            var blkRef = GetBlockReference(tran, db);
            if (blkRef == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockReference取得失敗 : handle={0}", this.Handle);
                return false;
            }

            var blockTableRecord = tran.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            if (blockTableRecord == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockTableRecord取得失敗 : handle={0}", this.Handle);
                return false;
            }

            ObjectId basePolylineId = ObjectId.Null;
            ObjectId expandPolylineId = ObjectId.Null;
            if (!GetBaseAndExpandPolyline(tran, db, ref basePolylineId, ref expandPolylineId))
            {
                return false;
            }

            var basePolyline = tran.GetObject(basePolylineId, OpenMode.ForRead) as Polyline;

            extents = basePolyline.GeometricExtents;

            return true;
        }

        /// <summary>
        /// 基本形状の延長方向のベクトルを取得する
        /// </summary>
        public bool GetExpandDirection(Transaction tran, Database db, ref Vector3d expandDirection, ref bool isSquare)
        {
            // isSquare is reset first, so a caller never sees a stale true on failure.
            isSquare = false;
            var blkRef = GetBlockReference(tran, db);
            if (blkRef == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockReference取得失敗 : handle={0}", this.Handle);
                return false;
            }

            var blockTableRecord = tran.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            if (blockTableRecord == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockTableRecord取得失敗 : handle={0}", this.Handle);
                return false;
            }

            ObjectId basePolylineId = ObjectId.Null;
            ObjectId expandPolylineId = ObjectId.Null;
            if (!GetBaseAndExpandPolyline(tran, db, ref basePolylineId, ref expandPolylineId))
            {
                return false;
            }
            var basePolyline = tran.GetObject(basePolylineId, OpenMode.ForRead) as Polyline;
            var expandPolyline = tran.GetObject(expandPolylineId, OpenMode.ForRead) as Polyline;

            var basePolylineExtents = basePolyline.GeometricExtents;
            var expandPolylineExtents = expandPolyline.GeometricExtents;

            var basePolylineWidth = basePolylineExtents.MaxPoint.X - basePolylineExtents.MinPoint.X;
            var extendsPolylineWidth = expandPolylineExtents.MaxPoint.X - expandPolylineExtents.MinPoint.X;
            var basePolylineHeight = basePolylineExtents.MaxPoint.Y - basePolylineExtents.MinPoint.Y;
            var extendsPolylineHeight = expandPolylineExtents.MaxPoint.Y - expandPolylineExtents.MinPoint.Y;

            // Equal heights mean a horizontal stretch, or none yet when the widths are also equal.
            // In the no-stretch case the vector points along +X with the base width as its length.
            if (Math.Abs(basePolylineHeight - extendsPolylineHeight) < Tolerance.Global.EqualVector)
            {
                if (Math.Abs(basePolylineWidth - extendsPolylineWidth) < Tolerance.Global.EqualVector)
                {
                    isSquare = true;
                    expandDirection = new Point3d(expandPolylineExtents.MaxPoint.X, basePolylineExtents.MinPoint.Y, 0) - basePolylineExtents.MinPoint;
                }
                else
                {
                    // Matching minimum points mean growth to the right. For a base spanning X
                    // 0..10 and an expanded shape 0..50, the vector is (50, 0).
                    if (basePolylineExtents.MinPoint.Equals(expandPolylineExtents.MinPoint))
                    {
                        //右方向に伸びているので、x方向は指定の数値、y方向は0 0は指定できないとエラー
                        expandDirection = new Point3d(expandPolylineExtents.MaxPoint.X, basePolylineExtents.MinPoint.Y, 0) - basePolylineExtents.MinPoint;
                    }
                    else
                    {
                        //左方向に伸びているので、x方向は指定の数値、y方向は0 0は指定できないとエラー
                        expandDirection = new Point3d(expandPolylineExtents.MinPoint.X, basePolylineExtents.MinPoint.Y, 0) - new Point3d(basePolylineExtents.MaxPoint.X, basePolylineExtents.MinPoint.Y, basePolylineExtents.MinPoint.Z);
                    }
                }
            }
            else
            {
                // Different heights mean a vertical stretch, read the same way: up when the
                // minimum points match, down otherwise.
                if (basePolylineExtents.MinPoint.Equals(expandPolylineExtents.MinPoint))
                {
                    //上方向に伸びているので、x方向は0、y方向指定の数値 0は指定できないとエラー
                    expandDirection = new Point3d(basePolylineExtents.MinPoint.X, expandPolylineExtents.MaxPoint.Y, 0) - basePolylineExtents.MinPoint;
                }
                else
                {
                    //下方向に伸びているので、x方向は0、y方向指定の数値 0は指定できないとエラー
                    expandDirection = new Point3d(basePolylineExtents.MinPoint.X, expandPolylineExtents.MinPoint.Y, 0) - new Point3d(basePolylineExtents.MinPoint.X, basePolylineExtents.MaxPoint.Y, basePolylineExtents.MinPoint.Z);
                }
            }

            return true;
        }

        /// <summary>
        /// The failure result is ignored. Every failing path leaves the zero vector, so the length
        /// is 0.
        /// </summary>
        public double GetLength(Transaction tran, Database db)
        {
            Vector3d dir = new Vector3d();
            bool isSquare = false;
            GetExpandDirection(tran, db, ref dir, ref isSquare);
            return dir.Length;
        }

        /// <summary>
        /// Both outputs are 0 on failure.
        /// </summary>
        public bool GetSize(Transaction tr, Database db, out double height, out double length)
        {
            height = 0;
            length = 0;
            Vector3d dir = new Vector3d();
            bool isSquare = false;
            if (!GetExpandDirection(tr, db, ref dir, ref isSquare))
            {
                return false;
            }
            // A positive stored Height takes priority over the drawn geometry.
            if (this.Height > 0)
            {
                length = dir.Length;
                height = this.Height;
                return true;
            }

            Extents3d ext = new Extents3d();
            if (!GetBasePolylineExtents(tr, db, ref ext))
            {
                return false;
            }
            length = dir.Length;
            // The height is the base's span across the stretch axis. It stays 0, yet true is
            // returned, when the direction is parallel to neither axis.
            if (dir.IsParallelTo(Vector3d.XAxis))
            {
                height = ext.MaxPoint.Y - ext.MinPoint.Y;
            }
            else if (dir.IsParallelTo(Vector3d.YAxis))
            {
                height = ext.MaxPoint.X - ext.MinPoint.X;
            }
            return true;
        }

        /// <summary>
        /// 基本形状のポリラインと延長された形状のポリラインを取得する
        /// </summary>
        public bool GetBaseAndExpandPolyline(Transaction tran, Database db, ref ObjectId basePolylineId, ref ObjectId expandPolylineId)
        {
            // Scans the definition for lightweight polylines: a hidden one is taken as the base, a
            // visible layer-0 one as the expanded shape. The scan stops once both are found.
            var blkRef = GetBlockReference(tran, db);
            if (blkRef == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockReference取得失敗 : handle={0}", this.Handle);
                return false;
            }

            var blockTableRecord = tran.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            if (blockTableRecord == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("BlockTableRecord取得失敗 : handle={0}", this.Handle);
                return false;
            }

            foreach (ObjectId id in blockTableRecord)
            {
                // The class name is checked before the object is opened, so other entity types are
                // never opened.
                if (id.ObjectClass.Name == "AcDbPolyline")
                {
                    Polyline pline = tran.GetObject(id, OpenMode.ForRead) as Polyline;
                    if (pline == null)
                    {
                        continue;
                    }
                    if (pline.Visible == false)
                    {
                        basePolylineId = id;
                    }
                    else if (pline.LayerId == db.LayerZero)
                    {
                        expandPolylineId = id;
                    }
                }

                if (!basePolylineId.IsNull && !expandPolylineId.IsNull)
                {
                    break;
                }
            }

            //ポリラインが１つしかない場合を考慮
            if (expandPolylineId.IsNull)
            {
                // Without a visible layer-0 polyline nothing can be derived, so false is returned
                // before any write.
                SystemManager.Instance.LOGGER.ErrorFormat("ダクト、またはレールのポリラインが見つからない");
                return false;
            }
            if (basePolylineId.IsNull)
            {
                //拡張対象にされたのをそのまま基本形状にコピーして非表示にして、blockTableRecordに保存
                Polyline baseLine = tran.GetObject(expandPolylineId, OpenMode.ForRead) as Polyline;
                // The clone is hidden and appended to the definition. Even callers that only read,
                // such as GetExpandDirection, can therefore add it on first use, and it stays only
                // if the transaction is committed.
                Polyline baseLineClone = baseLine.Clone() as Polyline;
                baseLineClone.Visible = false;
                blockTableRecord.UpgradeOpen();
                basePolylineId = blockTableRecord.AppendEntity(baseLineClone);
                tran.AddNewlyCreatedDBObject(baseLineClone, true);
            }
            // Checked again after the clone is appended.
            if (basePolylineId.IsNull)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ダクト、またはレールの基本形状ポリラインが見つからない");
                return false;
            }

            return true;
        }
    }
}
