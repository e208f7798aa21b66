using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Catalog;
using EVNETO.Command.Cable;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using static EVNETO.Tests.LocationTests;

namespace EVNETO.Tests
{
    /// <summary>D22: the cable connection drawing (InsertCableShape) of a cable between catalogued devices.</summary>
    [Collection("Host")]
    public class CableShapeTests
    {
        private readonly HostSession session;

        public CableShapeTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>Links a placed symbol to a catalog item as the user does: EditSymbol, "カタログとリンク", a double-click on the item's row.</summary>
        private void LinkCatalog(string handle, string catalogNo)
        {
            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                HostSession.AnswerDialog<FormCatalog>(c =>
                {
                    var grid = Ui.Find<DataGridView>(c, "gridMain");
                    var row = grid.Rows.Cast<DataGridViewRow>().Single(r => !r.IsNewRow && (string)r.Cells["CATALOGNO"].Value == catalogNo);
                    typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(grid, new object[] { new DataGridViewCellEventArgs(row.Cells["CATALOGNO"].ColumnIndex, row.Index) });
                });
                Placing.Press(f, "btnCatalog");
                Placing.Press(f, "btnOK");
            });
            session.Run("EditSymbol\n" + handle + "\n\n");
        }

        /// <summary>The text a dimension shows instead of its measure (the stand-in keeps it internal).</summary>
        private static string DimensionText(Dimension d)
        {
            return (string)typeof(Dimension).GetProperty("DimensionText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d);
        }

        /// <summary>Answers FormCableShape: the cable by name, the dimension style and pitches, then OK.</summary>
        private static void AnswerCableShape(string cable, int dimStyle = 0, decimal xPitch = 80, decimal yPitch = 10)
        {
            HostSession.AnswerDialog<FormCableShape>(f =>
            {
                var list = Ui.Find<ListBox>(f, "lstCable");
                list.SelectedItem = list.Items.Cast<CableConnection>().Single(c => c.CableName == cable);
                Ui.Find<ComboBox>(f, "cmbDimStr").SelectedIndex = dimStyle;
                Ui.Find<NumericUpDown>(f, "numXPitch").Value = xPitch;
                Ui.Find<NumericUpDown>(f, "numYPitch").Value = yPitch;
                Ui.Click(f, "btnOK");
            });
        }

        /// <summary>The cable block's definition as the tests look at it: its devices, lines and dimensions, and its references.</summary>
        private sealed class Shape
        {
            public List<KeyValuePair<string, Extents3d>> Devices = new List<KeyValuePair<string, Extents3d>>();
            public List<Extents3d> Lines = new List<Extents3d>();
            public List<string> Dims = new List<string>();
            public List<Point3d> Refs = new List<Point3d>();
            public List<string> Categories = new List<string>();
        }

        private static Shape ShapeOf(TestProject project, string cable)
        {
            return OnPage(project, (tr, db) =>
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (!bt.Has("IJE_CABLE_" + cable))
                    return null;
                var shape = new Shape();
                var def = (BlockTableRecord)tr.GetObject(bt["IJE_CABLE_" + cable], OpenMode.ForRead);
                foreach (var e in def.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).Where(e => !e.IsErased))
                {
                    if (e is BlockReference)
                        shape.Devices.Add(new KeyValuePair<string, Extents3d>(Attributes(tr, (BlockReference)e)["CATALOGNO"], e.GeometricExtents));
                    else if (e is Mline)
                        shape.Lines.Add(e.GeometricExtents);
                    else if (e is RotatedDimension)
                        shape.Dims.Add(DimensionText((Dimension)e));
                }
                foreach (var b in Blocks(tr, db).Where(b => b.Name == "IJE_CABLE_" + cable))
                {
                    shape.Refs.Add(b.Position);
                    var symbol = new EVNETO.PageObject.DeviceSymbol(b.ObjectId, 0);
                    symbol.AppLoad(tr, db);
                    shape.Categories.Add(symbol.Category);
                }
                return shape;
            });
        }

        [Fact]
        public void InsertCableShapeBuildsTheBlockOfTheCableAndItsEndDevices()
        {
            var project = CableCrossing("Shape", new[] { "RY-2C" }, new[] { "MC-10" });
            // What the job traces: the saved wires name the symbols (and their terminals) at their ends.
            Assert.Equal(new[] { "RY-2C", "2" }, Query(project, "SELECT S.CatalogNo, W.FromTerminalNo FROM DWG_WireElement W JOIN DWG_PageSymbol S"
                + " ON S.PageNodeId = W.PageNodeId AND S.Handle = W.FromHandle WHERE W.FromX = 15 AND W.FromY = 20").Single());
            Assert.Equal(new[] { "MC-10", "1" }, Query(project, "SELECT S.CatalogNo, W.ToTerminalNo FROM DWG_WireElement W JOIN DWG_PageSymbol S"
                + " ON S.PageNodeId = W.PageNodeId AND S.Handle = W.ToHandle WHERE W.ToX = 85 AND W.ToY = 20").Single());

            AnswerCableShape("W1", xPitch: 100);
            session.Run("InsertCableShape\n200,300\n");

            // The From device (the lead-in side) on the left, the To device on the right, both drawn from the catalog
            // items' front size (RY-2C 30 x 40, MC-10 45 x 75); one cable line from the middle of the one's right edge to
            // the middle of the other's left edge, the block's base point at the line's middle.
            var shape = ShapeOf(project, "W1");
            Assert.Equal(new[] { "RY-2C", "MC-10" }, shape.Devices.OrderBy(d => d.Value.MinPoint.X).Select(d => d.Key));
            var from = shape.Devices.Single(d => d.Key == "RY-2C").Value;
            var to = shape.Devices.Single(d => d.Key == "MC-10").Value;
            Assert.Equal(new[] { 30.0, 40.0, 45.0, 75.0 }, new[] { Width(from), Height(from), Width(to), Height(to) });
            var line = Assert.Single(shape.Lines);
            Assert.Equal(from.MaxPoint.X, line.MinPoint.X, 6);
            Assert.Equal(to.MinPoint.X, line.MaxPoint.X, 6);
            Assert.Equal(0, line.MinPoint.X + line.MaxPoint.X, 6);
            Assert.Equal(0, (from.MinPoint.Y + from.MaxPoint.Y) / 2, 6);
            Assert.Equal(0, (to.MinPoint.Y + to.MaxPoint.Y) / 2, 6);
            // The To device lies XPitch + the widest From device right of where it was drawn (centred on the origin).
            Assert.Equal(100 + 30 - 22.5 - 15, line.MaxPoint.X - line.MinPoint.X, 6);
            Assert.Equal(new[] { "W1:15m" }, shape.Dims);
            // A new block gets one reference, placed at the point given, registered as a cable shape.
            Assert.Equal(new[] { new Point3d(200, 300, 0) }, shape.Refs);
            Assert.Equal(new[] { "CableShape" }, shape.Categories);
            // The dialog's values are kept for the next time.
            Assert.Equal(100, CableShapeSetting.Load().XPitch);
        }

        private static double Width(Extents3d e) => e.MaxPoint.X - e.MinPoint.X;

        private static double Height(Extents3d e) => e.MaxPoint.Y - e.MinPoint.Y;

        /// <summary>
        /// Run again for the same cable, the block is rebuilt in place: its old contents go, its reference stays and
        /// nothing is asked; the dimension shows the length only when that style is chosen.
        /// </summary>
        [Fact]
        public void InsertCableShapeAgainRebuildsTheSameBlockWithTheChosenDimensionText()
        {
            var project = CableCrossing("ShapeAgain", new[] { "RY-2C" }, new[] { "MC-10" });
            AnswerCableShape("W1");
            session.Run("InsertCableShape\n10,300\n");
            var first = ShapeOf(project, "W1");

            AnswerCableShape("W1", dimStyle: 1);
            session.Run("InsertCableShape\n");

            var again = ShapeOf(project, "W1");
            Assert.Equal(new[] { new Point3d(10, 300, 0) }, again.Refs);
            Assert.Equal(first.Devices.Select(d => d.Key), again.Devices.Select(d => d.Key));
            Assert.Equal(first.Lines.Count, again.Lines.Count);
            Assert.Equal(new[] { "15m" }, again.Dims);
        }

        /// <summary>
        /// A cable with two devices at each end: each column stacks its devices with a gap of YPitch between one and the
        /// next, the first pair is joined straight, each other device through a bend 5 beside the line's middle; one
        /// dimension for the one cable.
        /// </summary>
        [Fact]
        public void InsertCableShapeStacksTheDevicesOfEachEndAndJoinsThemThroughTheMiddle()
        {
            var project = CableCrossing("ShapeStack", new[] { "RY-2C", "RY-2C" }, new[] { "MC-10", "MC-10" });

            AnswerCableShape("W1", yPitch: 90);
            session.Run("InsertCableShape\n0,300\n");

            var shape = ShapeOf(project, "W1");
            var left = shape.Devices.Where(d => d.Key == "RY-2C").Select(d => d.Value).OrderByDescending(e => e.MaxPoint.Y).ToArray();
            var right = shape.Devices.Where(d => d.Key == "MC-10").Select(d => d.Value).OrderByDescending(e => e.MaxPoint.Y).ToArray();
            Assert.Equal(2, left.Length);
            Assert.Equal(2, right.Length);
            Assert.Equal(left[0].MaxPoint.X, left[1].MaxPoint.X, 6);
            Assert.Equal(right[0].MinPoint.X, right[1].MinPoint.X, 6);
            Assert.Equal(90, left[0].MinPoint.Y - left[1].MaxPoint.Y, 6);
            Assert.Equal(90, right[0].MinPoint.Y - right[1].MaxPoint.Y, 6);

            Assert.Equal(3, shape.Lines.Count);
            // From the lower left device to the middle, and from the middle to the lower right one.
            var bent = shape.Lines.Where(l => l.MinPoint.Y < -50).OrderBy(l => l.MinPoint.X).ToArray();
            Assert.Equal(2, bent.Length);
            Assert.Equal(left[1].MaxPoint.X, bent[0].MinPoint.X, 6);
            // (the band of width 1 reaches past its corner at the middle by less than its width)
            Assert.InRange(bent[0].MaxPoint.X, 0, 1);
            Assert.Equal(-20 - 90 - 20 - 0.5, bent[0].MinPoint.Y, 6);
            Assert.InRange(bent[1].MinPoint.X, -1, 0);
            Assert.Equal(right[1].MinPoint.X, bent[1].MaxPoint.X, 6);
            Assert.Equal(new[] { "W1:15m" }, shape.Dims);
        }

        /// <summary>
        /// A second cable that leaves the same From device (its wire from the device's other terminal, down and across
        /// through W2 to its own To device) is merged: its To device joins the To column, joined through the
        /// middle with W2's own dimension.
        /// </summary>
        [Fact]
        public void InsertCableShapeMergesAnotherCableFromTheSameDevice()
        {
            var project = CableTests.CableProject(session, "ShapeMerge");
            string from = PlaceSymbol(project, "Circuit", 10, 150), to1 = PlaceSymbol(project, "Circuit", 90, 150), to2 = PlaceSymbol(project, "Circuit", 90, 110);
            LinkCatalog(from, "RY-2C");
            LinkCatalog(to1, "MC-10");
            LinkCatalog(to2, "MC-10");
            session.Run("InsertSegment\n15,150\n85,150\n\n");
            session.Run("InsertSegment\n5,150\n5,110\n85,110\n\n");
            foreach (var c in new[] { new { Tag = "W1", Length = "15m", Pick = "50,140\n50,160" }, new { Tag = "W2", Length = "20m", Pick = "50,100\n50,120" } })
            {
                CableTests.AnswerSelectBlock(@internal: true);
                CableTests.AnswerCable(new Dictionary<string, string> { { "TAG", c.Tag }, { "CABLELENGTH", c.Length } });
                session.Run("InsertCable\n" + c.Pick + "\n");
            }
            session.Run("BatchSaveAll\n");

            AnswerCableShape("W1");
            session.Run("InsertCableShape\n0,300\n");

            var shape = ShapeOf(project, "W1");
            Assert.Equal(new[] { "MC-10", "MC-10", "RY-2C" }, shape.Devices.Select(d => d.Key).OrderBy(k => k));
            Assert.Equal(2, shape.Lines.Count);
            Assert.Equal(new[] { "W1:15m", "W2:20m" }, shape.Dims);
        }

        /// <summary>A catalog item whose front names a drawing is drawn from that drawing as it is, not as its size rectangle.</summary>
        [Fact]
        public void InsertCableShapeDrawsACatalogItemFromItsFrontDrawing()
        {
            // Made before the settings are saved, so that their restore keeps the project in User.ini.
            var project = CableCrossing("ShapeFront", new[] { "RY-2C" }, new[] { "MC-10" });
            using (var saved = new SavedSettings())
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                ProjectSupport.Query(catalog, "UPDATE JIS SET Front = @p0 WHERE CATALOGNO = 'RY-2C'", Library("Device"));

                AnswerCableShape("W1");
                session.Run("InsertCableShape\n0,300\n");

                // The library's Device drawing is a 20 x 30 rectangle; the other item keeps its size rectangle.
                var shape = ShapeOf(project, "W1");
                var from = shape.Devices.Single(d => d.Key == "RY-2C").Value;
                var to = shape.Devices.Single(d => d.Key == "MC-10").Value;
                Assert.Equal(new[] { 20.0, 30.0, 45.0, 75.0 }, new[] { Width(from), Height(from), Width(to), Height(to) });
            }
        }

        /// <summary>
        /// What stops the job: no cable in the project; a cable that reaches no symbol; end devices that are not
        /// linked to the catalog (nothing to draw: the new block is not kept); a cancelled dialog (nothing built, the
        /// settings as they were).
        /// </summary>
        [Fact]
        public void InsertCableShapeStopsWithoutCablesDevicesCatalogItemsOrAnswer()
        {
            ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("ShapeNone"), 1);
            Assert.Contains("ケーブルが見つかりません。", session.Run("InsertCableShape\n"));

            var bare = CableCrossing("ShapeBare", new string[0], new string[0]);
            AnswerCableShape("W1");
            Assert.Contains("W1は回路シンボルに接続していません。", session.Run("InsertCableShape\n"));
            Assert.Null(ShapeOf(bare, "W1"));

            var plain = CableCrossing("ShapePlain", new string[] { null }, new string[] { null });
            AnswerCableShape("W1");
            Assert.Contains("シンボル形状が設定されていません。", session.Run("InsertCableShape\n0,300\n"));
            Assert.Null(ShapeOf(plain, "W1"));

            double kept = CableShapeSetting.Load().XPitch;
            var linked = CableCrossing("ShapeCancel", new[] { "RY-2C" }, new[] { "MC-10" });
            HostSession.AnswerDialog<FormCableShape>(f =>
            {
                Ui.Find<NumericUpDown>(f, "numXPitch").Value = (decimal)kept + 7;
                Ui.Click(f, "btnCancel");
            });
            session.Run("InsertCableShape\n0,300\n");
            Assert.Null(ShapeOf(linked, "W1"));
            Assert.Equal(kept, CableShapeSetting.Load().XPitch);
        }

        /// <summary>
        /// A cable project page: devices at the left (x = 10) and right (x = 90) ends of the wires y = 20, 50, each
        /// linked to the catalog item given (null: placed but not linked), a cable W1 (15m) across the wires at x = 50,
        /// saved so the work DB has them.
        /// </summary>
        private TestProject CableCrossing(string name, string[] left, string[] right)
        {
            var project = CableTests.CableProject(session, name);
            double[] ys = { 20, 50 };
            var devices = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < left.Length; i++)
                devices.Add(new KeyValuePair<string, string>(PlaceSymbol(project, "Circuit", 10, ys[i]), left[i]));
            for (int i = 0; i < right.Length; i++)
                devices.Add(new KeyValuePair<string, string>(PlaceSymbol(project, "Circuit", 90, ys[i]), right[i]));
            foreach (var d in devices.Where(d => d.Value != null))
                LinkCatalog(d.Key, d.Value);
            CableTests.AnswerSelectBlock(@internal: true);
            CableTests.AnswerCable(new Dictionary<string, string> { { "TAG", "W1" }, { "CABLELENGTH", "15m" } });
            session.Run("InsertCable\n50,10\n50,80\n");
            session.Run("BatchSaveAll\n");
            return project;
        }
    }
}
