/*
 * Draws a horizontal DIN rail as a multiline of width 35 between two picked points. DinRail gets
 * or creates the rail style, shows a live preview while the end point is chosen, and adds the
 * finished multiline to the current space. CreateMLineStyle reuses a style by its generated name,
 * or else builds one with two edges at plus and minus half the width. TestCabi only reads the
 * current work database.
 */
using System;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Test.Raltara
{
	class CmdTestDINRail
	{
		[CommandMethod("DinRail")]
		public void DrawDinRail()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;
			Valrolio.Quavirel.DatabaseServices.Database db = doc.Database;
			ObjectId idMlineStyle = CreateMLineStyle(db, 35d);

			PromptPointResult ppr = ed.GetPoint("\n始点:");
			if (ppr.Status != PromptStatus.OK)
				return;
			Point3d sp = ppr.Value;
			using (Mline ml = new Mline())
			{
				ml.SetDatabaseDefaults(db);
				ml.Style = idMlineStyle;
				ml.Scale = 1d;
				ml.Justification = MlineJustification.Zero;
				ml.AppendSegment(sp);
				PointMonitorEventHandler eh = (obj, e) =>
				{
					// Keeps the preview at two vertices by dropping the previous end before
					// appending the new one; the end takes the cursor's X with the start's Y and
					// Z, so the rail stays horizontal.
					if(ml.NumberOfVertices == 2) ml.RemoveLastSegment(new Point3d());
					Point3d ep = new Point3d(e.Context.ComputedPoint.X, sp.Y, sp.Z);
					ml.AppendSegment(ep);
					e.Context.DrawContext.Geometry.Draw(ml);
				};
				PromptPointOptions opts = new PromptPointOptions("\n終点");
				opts.BasePoint = sp;

				ed.PointMonitor += eh;
				var peo = ed.GetPoint(opts);
				// The monitor is detached before the status check, so the preview also stops on
				// cancel.
				ed.PointMonitor -= eh;
				if (peo.Status != PromptStatus.OK)
					return;
				if (ml.NumberOfVertices == 2) ml.RemoveLastSegment(new Point3d());
				ml.AppendSegment(new Point3d(peo.Value.X, sp.Y, sp.Z));

				using (var trans = db.TransactionManager.StartTransaction())
				{
					var ms = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
					ms.AppendEntity(ml);
					trans.AddNewlyCreatedDBObject(ml, true);
					trans.Commit();
				}
			}
			return;
		}

		private ObjectId CreateMLineStyle(Valrolio.Quavirel.DatabaseServices.Database db, double width)
		{
			ObjectId ret = ObjectId.Null;
			// For a width of 35 the name is "__RAIL35__", so each width gets its own style.
			string styleName = String.Format("__RAIL{0}__", width);
			using (var trans = db.TransactionManager.StartTransaction())
			{
				var dic = trans.GetObject(db.MLStyleDictionaryId, OpenMode.ForRead) as DBDictionary;
				if (dic.Contains(styleName))
				{
					ret = dic[styleName];
					return ret;
				}
				var mlstyle = new MlineStyle();
				mlstyle.Name = styleName;
				// With width 35 the edges sit at offsets 17.5 and -17.5, both ByLayer in color and
				// linetype.
				MlineStyleElement el1 = new MlineStyleElement(width * 0.5, Color.FromColorIndex(ColorMethod.ByLayer, 256), db.ByLayerLinetype);
				MlineStyleElement el2 = new MlineStyleElement(width * -0.5, Color.FromColorIndex(ColorMethod.ByLayer, 256), db.ByLayerLinetype);
				mlstyle.Elements.Add(el1, false);
				mlstyle.Elements.Add(el2, false);

				// Right-angle end angles with square caps close both rail ends straight across.
				mlstyle.StartAngle = Math.PI / 2;
				mlstyle.EndAngle = Math.PI / 2;
				mlstyle.StartSquareCap = true;
				mlstyle.EndSquareCap = true;
				// The dictionary was opened for read to do the lookup, so it must be upgraded
				// before SetAt adds the style.
				dic.UpgradeOpen();
				ret = dic.SetAt(mlstyle.Name, mlstyle);
				trans.AddNewlyCreatedDBObject(mlstyle, true);
				trans.Commit();
			}
			return ret;
		}

		[CommandMethod("TestCabi")]
		public void TestCabi()
		{
			var curDB = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
		}
	}
}
