/*
 * Stores line segments added from point pairs, and in Create adds one line entity per segment,
 * registering each id as a form symbol or a title item according to the constructor flag.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Common.Utility;
	using Valrolio.Quavirel.DatabaseServices;
	using Valrolio.Quavirel.Geometry;
	using System.Collections.Generic;

	// テーブル線追加
	public class ReportFormLine :ReportFormRow
	{
		List<LineSegment3d> aryLine = new List<LineSegment3d>();

		public ReportFormLine(bool isSymbol) : base(isSymbol)
		{
		}

		public void Add(Point3d ptStart, Point3d ptEnd)
		{
			aryLine.Add(new LineSegment3d(ptStart, ptEnd));
		}

		public override void Create(Transaction tr, Database db)
		{
			foreach (var line in aryLine) {
				ObjectId id = DwgInfoUtils.CreateLine(tr, db, line.StartPoint, line.EndPoint);
				SetFormSymbol(tr, db, id);
			}
		}
	}
}
