/*
 * Collects attribute definitions at given points, and in Create turns them into attribute
 * entities, registers their ids through the base class and then draws the optional rectangle. The
 * public constructor makes a form-symbol row, and the protected one lets subclasses choose.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Common.Attribute;
	using EVNETO.Common.Utility;
	using Valrolio.Quavirel.DatabaseServices;
	using Valrolio.Quavirel.Geometry;
	using System.Collections.Generic;

	// 行追加属性指定あり
	public class ReportFormAttrLine :ReportFormRow
	{
		protected List<AttributeField> aryAttr = new List<AttributeField>();
		/// <summary>
		/// While this is left at its default value, CreateRect draws nothing.
		/// </summary>
		public Extents3d rect;

		public ReportFormAttrLine() : this(true)
		{
		}

		protected ReportFormAttrLine(bool isSymbol) : base(isSymbol)
		{
		}
		public virtual void Add(Point3d pt, string tag, string text)
		{
			AttributeField att = new AttributeField() {
				IsDisplay = true,
				IsInsert = true,
				Tag = tag,
				TextString = text,
				Position = pt,
				Justify = AttachmentPoint.MiddleMid
			};

			aryAttr.Add(att);
		}

		public override void Create(Transaction tr, Database db)
		{
			AttributeFactory factory = new AttributeFactory();
			// The empty callback applies no change to each attribute, and the created ids are read
			// back from the factory afterwards.
			factory.CreateAttributes(tr, db, aryAttr, (att) => { }, false);
			SetFormSymbol(tr, db, factory.ObjectIds);

			CreateRect(tr, db);
		}
		protected void CreateRect(Transaction tr, Database db)
		{
			if (rect == default(Extents3d)) {
				return;
			}
			using (Polyline poly = new Polyline()) {
				// Every vertex is inserted at index 0, so the four corners end up in reverse
				// order; once closed, the outline is the same rectangle either way.
				poly.AddVertexAt(0, new Point2d(rect.MinPoint.X, rect.MinPoint.Y), 0, 0, 0);
				poly.AddVertexAt(0, new Point2d(rect.MaxPoint.X, rect.MinPoint.Y), 0, 0, 0);
				poly.AddVertexAt(0, new Point2d(rect.MaxPoint.X, rect.MaxPoint.Y), 0, 0, 0);
				poly.AddVertexAt(0, new Point2d(rect.MinPoint.X, rect.MaxPoint.Y), 0, 0, 0);
				poly.Closed = true;

				ObjectId id = DwgInfoUtils.AddDatabaseEntity(tr, db, poly);
				SetFormSymbol(tr, db, id);
			}
		}
	}
}
