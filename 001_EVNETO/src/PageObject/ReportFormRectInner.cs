/*
 * Splits table lines where they cross polylines that were output earlier. Create uses the editor
 * from the constructor to select, across the drawing extents, lightweight polylines that carry
 * ReportCloneSymbol extended data. For each polyline it then selects the lines crossing its
 * bounding box, gathers each line's intersections with the polyline's segments and passes them to
 * SplitLine. Only the pieces with both ends inside the polygon become form symbols.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Common.Utility;
	using Valrolio.Quavirel.DatabaseServices;
	using Valrolio.Quavirel.EditorInput;
	using Valrolio.Quavirel.Geometry;
	using System.Collections.Generic;
	using System.Linq;

	//交点で線を分割
	public class ReportFormRectInner :ReportFormRow
	{
		protected Editor editor;

		public ReportFormRectInner(Editor ed) : base(true)
		{
			editor = ed;
		}

		public override void Create(Transaction tr, Database db)
		{
			// 全範囲から出力済みポリラインを検索
			SelectionFilter filter = new SelectionFilter(new TypedValue[]{
				new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
				new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(ReportCloneSymbol).Name),
			});
			ObjectId[] folderBorderIds = GetCrossWind(db.Extmin, db.Extmax, filter);

			// A selection whose status is not OK yields null, and then there is nothing to split.
			if (folderBorderIds == null) {
				return;
			}

			// 出力済みポリラインのそれぞれに対して処理
			foreach (var borderId in folderBorderIds) {
				Polyline border = tr.GetObject(borderId, OpenMode.ForRead) as Polyline;
				if (border == null) {
					continue;
				}

				// 出力済みポリライン内の線を検索
				SelectionFilter filter2 = new SelectionFilter(new TypedValue[]{
					new TypedValue((int)DxfCode.Start, "LINE")
				});

				// The crossing window is the polyline's bounding box, so lines near but outside
				// the polyline can also be returned; only lines with intersection points are
				// split.
				ObjectId[] innerLineIds = GetCrossWind(border.GeometricExtents.MinPoint, border.GeometricExtents.MaxPoint, filter2);

				List<Point3d> polyVertex;
				if (innerLineIds != null) {
					polyVertex = GetPolylineVertex(border);

					// 線に対しての交点を求める
					foreach (var innerLineId in innerLineIds) {
						Line innerLine = tr.GetObject(innerLineId, OpenMode.ForRead) as Line;
						if (innerLine == null) {
							continue;
						}

						List<Point3d> splitPts = new List<Point3d>();

						LineSegment3d line = new LineSegment3d(innerLine.StartPoint, innerLine.EndPoint);

						// ポイント対して線の交点を算出
						for (int i = 0; i < border.NumberOfVertices; i++) {
							Point3d[] pts = line.IntersectWith(border.GetLineSegmentAt(i));

							// 交点のみコレクションに格納
							if (pts != null && pts.Count() > 0) {
								// Points equal to the line's own ends are dropped, so that no
								// zero-length piece is made at the start or the end.
								foreach (var pt in pts) {
									//始点、終点の重複を防ぐ
									if (!pt.IsEqualTo(innerLine.StartPoint) && !pt.IsEqualTo(innerLine.EndPoint)) {
										splitPts.Add(pt);
									}
								}
							}
						}

						// 交点を基に線を分割
						if (splitPts.Count > 0) {
							SplitLine(tr, db, innerLine, splitPts, polyVertex);
						}
					}
				}
			}
		}
		protected List<Point3d> GetPolylineVertex(Polyline poly)
		{
			var lstPolyVertex = new List<Point3d>();

			for (int i = 0; i < poly.NumberOfVertices; i++) {
				lstPolyVertex.Add(poly.GetPoint3dAt(i));
			}

			return lstPolyVertex;
		}

		/// <summary>
		/// True only when both endpoints lie inside the polygon according to
		/// MathUtility.IsPointInPolygon; the rest of the piece is not checked.
		/// </summary>
		protected bool IsInnser(List<Point3d> polyVertex, Point3d pt1, Point3d pt2)
		{
			return MathUtility.IsPointInPolygon(pt1, polyVertex) && MathUtility.IsPointInPolygon(pt2, polyVertex);
		}

		// 各交点で線を分割
		protected IList<ObjectId> SplitLine(Transaction tr, Database db, Line line, List<Point3d> arySplitPoint, List<Point3d> polyVertex)
		{
			List<ObjectId> ret = new List<ObjectId>();

			// Sorting by distance from the start puts the cut points in order along the line: cuts
			// at distances 7 and 3 become 3 then 7, giving the pieces start–3, 3–7 and 7–end.
			arySplitPoint.Sort((pt1, pt2) => pt1.DistanceTo(line.StartPoint).CompareTo(pt2.DistanceTo(line.StartPoint)));

			// 最初の交点で分割
			bool isFirst = true;
			Point3d previousPt = Point3d.Origin;
			Point3d endPt = line.EndPoint;

			foreach (var pt in arySplitPoint) {
				if (isFirst) {
					// lineを分割の基準にしているのでhandleが切り離した際に残らなくなるため先に出力表を設定
					line.UpgradeOpen();
					line.EndPoint = pt;
					line.DowngradeOpen();
					previousPt = pt;
					isFirst = false;

					if (IsInnser(polyVertex, line.StartPoint, line.EndPoint)) {
						SetFormSymbol(tr, db, line.Id);
					}
					ret.Add(line.Id);
				} else {
					using (Line newLine = new Line(previousPt, pt)) {
						ObjectId id = DwgInfoUtils.AddDatabaseEntity(tr, db, newLine);

						if (IsInnser(polyVertex, newLine.StartPoint, newLine.EndPoint)) {
							SetFormSymbol(tr, db, id);
						}
						ret.Add(id);
					}
					previousPt = pt;
				}
			}

			// 残りの分割
			using (Line newLine = new Line(arySplitPoint.Last(), endPt)) {
				ObjectId id = DwgInfoUtils.AddDatabaseEntity(tr, db, newLine);
				if (IsInnser(polyVertex, newLine.StartPoint, newLine.EndPoint)) {
					SetFormSymbol(tr, db, id);
				}
				ret.Add(id);
			}

			return ret;
		}

		// 範囲選択
		protected ObjectId[] GetCrossWind(Point3d min, Point3d max, SelectionFilter filter)
		{
			var res = editor.SelectCrossingWindow(min, max, filter);
			if (res.Status != PromptStatus.OK) {
				return null;
			}

			return res.Value.GetObjectIds();
		}
	}
}
