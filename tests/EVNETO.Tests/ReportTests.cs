using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>O5 ReportOutput, O6 EditReport: reports of the selected pages to CSV, Excel and DWG tables, and editing a placed report.</summary>
    [Collection("Host")]
    public class ReportTests
    {
        private readonly HostSession session;

        public ReportTests(HostSession session)
        {
            this.session = session;
        }

        private static readonly string OutDir = Path.Combine(HostSession.AppDataRoot, "reports");

        /// <summary>
        /// A project with two pages: page 1 a coil K1 (+A, MK RY-1) and a device S1 (+B, MK SW-1), page 2 a device S2
        /// (+A, AB PB-2) and a coil K2 (+A, AB RY-9); all saved.
        /// </summary>
        private TestProject ProjectWithParts(string prefix)
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(prefix), 2);
            HostSession.OnHost(() =>
            {
                OutputSupport.Place(project.Pages[0], "Coil", 50, 100, OutputSupport.Values("K1", "+A", "MK", "RY-1"));
                OutputSupport.Place(project.Pages[0], "Device", 100, 100, OutputSupport.Values("S1", "+B", "MK", "SW-1"));
                OutputSupport.Save(project.Pages[0]);
                OutputSupport.Place(project.Pages[1], "Device", 80, 120, OutputSupport.Values("S2", "+A", "AB", "PB-2"));
                OutputSupport.Place(project.Pages[1], "Coil", 40, 120, OutputSupport.Values("K2", "+A", "AB", "RY-9"));
                OutputSupport.Save(project.Pages[1]);
            });
            session.Run("");
            return project;
        }

        /// <summary>
        /// Answers the next FormOutput: the category's radio (rdbBuhin1, rdbBuhin2, ...), the form as set in the
        /// profile or the given columns picked in FormCreateForm, the output radio (rdbOutputCSV, rdbOutputExcel,
        /// rdbOutputCurrent, rdbOutputNew) with its file or its split (rows per table, 0: none), the consistency box
        /// ticked, OK.
        /// </summary>
        private static void AnswerOutput(string category, string output, string file = null, string[] columns = null, int rowsPerTable = 0)
        {
            if (columns != null)
                AnswerCreateForm(columns);
            HostSession.AnswerDialog<FormOutput>(f =>
            {
                ProjectSupport.ControlOf<RadioButton>(f, category).Checked = true;
                ProjectSupport.ControlOf<RadioButton>(f, columns != null ? "rdbSelectItem" : "rdbForm").Checked = true;
                ProjectSupport.ControlOf<Button>(f, "btnProfile").PerformClick();
                ProjectSupport.ControlOf<RadioButton>(f, output).Checked = true;
                if (output == "rdbOutputCSV")
                    ProjectSupport.ControlOf<TextBox>(f, "txtCSV").Text = file;
                if (output == "rdbOutputExcel")
                    ProjectSupport.ControlOf<TextBox>(f, "txtExcel").Text = file;
                ProjectSupport.ControlOf<CheckBox>(f, "chkConsis").Checked = true;
                if (output == "rdbOutputCurrent" || output == "rdbOutputNew")
                {
                    // the split settings (kept in User.ini): a fixed row count per table, or no split
                    HostSession.AnswerDialog<FormTableDivideSettings>(d =>
                    {
                        ProjectSupport.ControlOf<RadioButton>(d, rowsPerTable > 0 ? "radioDivTableOn" : "radioDivTableOff").Checked = true;
                        ProjectSupport.ControlOf<RadioButton>(d, rowsPerTable > 0 ? "radioRowNumFix" : "radioRowNumAuto").Checked = true;
                        if (rowsPerTable > 0)
                            ProjectSupport.ControlOf<NumericUpDown>(d, "numRowNumFix").Value = rowsPerTable;
                        ProjectSupport.ControlOf<Button>(d, "buttonComplete").PerformClick();
                    });
                    ProjectSupport.ControlOf<Button>(f, "btnTableDivideSettings").PerformClick();
                }
                ProjectSupport.ControlOf<Button>(f, "btnOK").PerformClick();
            });
        }

        /// <summary>
        /// Answers the next FormCreateForm (item selection): the given attributes are picked in the left grid,
        /// added, and the form inserted.
        /// </summary>
        private static void AnswerCreateForm(string[] columns)
        {
            HostSession.AnswerDialog<FormCreateForm>(f =>
            {
                var before = ProjectSupport.ControlOf<DataGridView>(f, "gridBefore");
                var after = ProjectSupport.ControlOf<DataGridView>(f, "gridAfter");
                after.Rows.Clear();
                foreach (string column in columns)
                {
                    before.ClearSelection();
                    before.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells[1].Value) == column).Selected = true;
                    ProjectSupport.ControlOf<Button>(f, "btnAdd").PerformClick();
                }
                ProjectSupport.ControlOf<Button>(f, "btnInsert").PerformClick();
            });
        }

        /// <summary>Runs command lines on the host, collecting the message boxes nobody answered (closed after a second).</summary>
        private static List<string> RunCollecting(string lines)
        {
            return HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                Valrolio.Quavirel.ApplicationServices.CommandLine.Input = new StringReader(lines);
                Valrolio.Quavirel.ApplicationServices.CommandLine.Run();
            }));
        }

        /// <summary>The used cells of the first sheet of a workbook that has data, a row a line joined by "|".</summary>
        private static string[] XlsxRows(string path)
        {
            using (var book = new ClosedXML.Excel.XLWorkbook(path))
            {
                var sheet = book.Worksheets.First(w => w.RangeUsed() != null);
                return sheet.RangeUsed().Rows().Select(r => string.Join("|", r.Cells().Select(c => c.GetString()))).ToArray();
            }
        }

        /// <summary>
        /// The texts of a report table in a page drawing (texts and attributes in its block), after checking it
        /// carries the report XData.
        /// </summary>
        private static List<string> TableTexts(string dwgPath, string handle)
        {
            return HostSession.OnHost(() =>
            {
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(dwgPath, FileShare.Read, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var br = (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                        Assert.NotNull(br.GetXDataForApplication(EVNETO.DBManager.ReportXData.XDataName));
                        var texts = new List<string>();
                        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead))
                        {
                            var obj = tr.GetObject(id, OpenMode.ForRead);
                            if (obj is DBText)
                                texts.Add(((DBText)obj).TextString);
                            else if (obj is MText)
                                texts.Add(((MText)obj).Contents);
                        }
                        foreach (ObjectId id in br.AttributeCollection)
                            texts.Add(((AttributeReference)tr.GetObject(id, OpenMode.ForRead)).TextString);
                        return texts;
                    }
                }
            });
        }

        /// <summary>The attribute values of a report table in a page drawing, in their order.</summary>
        internal static List<string> TableAttributes(string dwgPath, string handle)
        {
            return HostSession.OnHost(() =>
            {
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(dwgPath, FileShare.Read, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var br = (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                        var values = new List<string>();
                        foreach (ObjectId id in br.AttributeCollection)
                            values.Add(((AttributeReference)tr.GetObject(id, OpenMode.ForRead)).TextString);
                        return values;
                    }
                }
            });
        }

        private static string[] CsvLines(string path)
        {
            return File.ReadAllLines(path, System.Text.Encoding.GetEncoding("shift_jis"));
        }

        /// <summary>Outputs the report of the given category of the whole project to CSV, by the given columns or through the form; returns its lines.</summary>
        private static string[] ReportToCsv(TestProject project, string category, string[] columns = null)
        {
            Directory.CreateDirectory(OutDir);
            string csv = Path.Combine(OutDir, project.Project.Name + ".csv");
            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));
            HostSession.OnHost(() => AnswerOutput(category, "rdbOutputCSV", csv, columns));
            RunCollecting("ReportOutput\n");
            return CsvLines(csv);
        }

        [Fact]
        public void ReportOutputWritesThePartsListToCsvAndExcelByColumnsAndThroughTheFormAndAsATableOnThePage()
        {
            var project = ProjectWithParts("Report");
            Directory.CreateDirectory(OutDir);
            string csv = Path.Combine(OutDir, project.Project.Name + ".csv");
            string xlsx = Path.Combine(OutDir, project.Project.Name + ".xlsx");
            string[] columns = { "TAG", "LOCATION", "MAKER", "CATALOGNO" };
            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));

            // CSV: only the primary symbols (the coils) are parts; one row each, in the order of their tags.
            // The written file is then handed to the desktop to open, which Mono cannot do for a document here
            // (its error is reported by the command's own message); the file is complete before that.
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputCSV", csv, columns));
            RunCollecting("ReportOutput\n");
            Assert.Equal(new[]
            {
                "\"器具番号\",\"ロケーション\",\"製造元\",\"型番\"",
                "\"K1\",\"+A\",\"MK\",\"RY-1\"",
                "\"K2\",\"+A\",\"AB\",\"RY-9\"",
            }, CsvLines(csv));

            // Excel: a real workbook with the same header and rows
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputExcel", xlsx, columns));
            RunCollecting("ReportOutput\n");
            Assert.Equal(new[] { "器具番号|ロケーション|製造元|型番", "K1|+A|MK|RY-1", "K2|+A|AB|RY-9" }, XlsxRows(xlsx));

            // フォーム使用: the columns are those of the profile's form Form/Buhin.dwg
            csv = Path.ChangeExtension(csv, ".form.csv");
            xlsx = Path.ChangeExtension(xlsx, ".form.xlsx");
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputCSV", csv));
            RunCollecting("ReportOutput\n");
            Assert.Equal(new[]
            {
                "\"No\",\"器具番号\",\"ロケーション\",\"製造元\",\"型番\",\"数\"",
                "\"1\",\"K1\",\"+A\",\"MK\",\"RY-1\",\"1\"",
                "\"2\",\"K2\",\"+A\",\"AB\",\"RY-9\",\"1\"",
            }, CsvLines(csv));
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputExcel", xlsx));
            RunCollecting("ReportOutput\n");
            Assert.Equal(new[] { "No|器具番号|ロケーション|製造元|型番|数", "1|K1|+A|MK|RY-1|1", "2|K2|+A|AB|RY-9|1" }, XlsxRows(xlsx));

            // a table on the current page, dragged to where it is placed
            ProjectSupport.OpenPage(project.Pages[0]);
            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputCurrent", null, columns));
            var messages = RunCollecting("ReportOutput\n200,50\n");
            Assert.Empty(messages);

            // the page was saved: its report row names the table, the category, the pages and the symbols of its rows
            var report = ProjectSupport.Query(project.DbPath, "SELECT PageNodeId, Handle, Category, Items, Pages FROM DWG_Report").Rows.Cast<DataRow>().Single();
            Assert.Equal(project.Pages[0].Id.Id, Convert.ToInt64(report["PageNodeId"]));
            Assert.Equal(0L, Convert.ToInt64(report["Category"]));
            var symbols = ProjectSupport.Query(project.DbPath, "SELECT PageNodeId, Handle FROM DWG_PageSymbol WHERE Tag IN ('K1', 'K2') ORDER BY Tag").Rows.Cast<DataRow>().ToList();
            Assert.Equal(string.Format("[{0}|{1}|0][{2}|{3}|1]", symbols[0][0], symbols[0][1], symbols[1][0], symbols[1][1]), report["Items"]);
            Assert.Equal(string.Format("[{0},{1}]", project.Pages[0].Id.Id, project.Pages[1].Id.Id), report["Pages"]);
            // the table in the page drawing carries the report XData and the rows' texts
            var texts = TableTexts(project.PagePath(0), (string)report["Handle"]);
            Assert.Contains("K1", texts);
            Assert.Contains("RY-9", texts);
        }

        /// <summary>Item selection for a category other than the parts lists: the terminal block TB1 (terminals 2 and 1) to CSV, in terminal order.</summary>
        [Fact]
        public void ReportOutputWritesTheTerminalListToCsvByColumns()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Tanshi"), 1);
            HostSession.OnHost(() =>
            {
                foreach (string no in new[] { "2", "1" })
                {
                    var values = OutputSupport.Values("TB1", "+CP1");
                    values["TERMINAL01"] = no;
                    OutputSupport.PlaceDrawing(project.Pages[0], LocationTests.Library("Terminal"), 20 * int.Parse(no), 50, values);
                }
                OutputSupport.Save(project.Pages[0]);
            });
            session.Run("");
            string[] lines = ReportToCsv(project, "rdbTanshi", new[] { "TAG", "LOCATION", "TERMINAL" });
            Assert.Equal(new[] { "\"器具番号\",\"ロケーション\",\"端子番号\"", "\"TB1\",\"+CP1\",\"1\"", "\"TB1\",\"+CP1\",\"2\"" }, lines);
        }

        /// <summary>Outputs the parts list (the given columns) as a table on the open page 1, placed at 200,50; returns its DWG_Report row.</summary>
        internal static DataRow TableOnFirstPage(TestProject project, string[] columns)
        {
            ProjectSupport.OpenPage(project.Pages[0]);
            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputCurrent", null, columns));
            Assert.Empty(RunCollecting("ReportOutput\n200,50\n"));
            return ProjectSupport.Query(project.DbPath, "SELECT PageNodeId, Handle, Category, Items, Pages FROM DWG_Report").Rows.Cast<DataRow>().Single();
        }

        [Fact]
        public void EditReportShowsThePlacedTableAndWritesTheEditsIntoTheTableAndTheSymbols()
        {
            var project = ProjectWithParts("EditReport");
            var report = TableOnFirstPage(project, new[] { "TAG", "LOCATION", "MAKER", "CATALOGNO" });
            string k2 = (string)ProjectSupport.Query(project.DbPath, "SELECT Handle FROM DWG_PageSymbol WHERE Tag = 'K2'").Rows[0][0];

            // the grid shows the table's rows; K2's catalog number is changed and the row of K1 deleted
            var shown = new List<string>();
            HostSession.OnHost(() => HostSession.AnswerDialog<EVNETO.GUI.General.FormDataTable>(f =>
            {
                var grid = ProjectSupport.ControlOf<DataGridView>(f, "gridData");
                foreach (DataGridViewRow row in grid.Rows)
                {
                    var item = row.DataBoundItem as DataRowView;
                    if (item != null)
                        shown.Add(string.Join("|", new[] { "TAG", "LOCATION", "MAKER", "CATALOGNO" }.Select(c => Convert.ToString(item[c]))));
                }
                var rows = grid.Rows.Cast<DataGridViewRow>().Select(r => (DataRowView)r.DataBoundItem).ToList();
                rows[1]["CATALOGNO"] = "RY-10";
                rows[1].EndEdit();
                rows[0].Delete();
                ProjectSupport.ControlOf<Button>(f, "btnOK").PerformClick();
            }));
            Assert.Empty(RunCollecting("EditReport\n" + report["Handle"] + "\n"));
            Assert.Equal(new[] { "K1|+A|MK|RY-1", "K2|+A|AB|RY-9" }, shown);

            // the table has one row left, with the edit; its report links only K2 now, in its first row
            HostSession.OnHost(() => project.Pages[0].Save());
            var values = TableAttributes(project.PagePath(0), (string)report["Handle"]);
            Assert.Equal(new[] { "K2", "+A", "AB", "RY-10" }, values);
            var after = ProjectSupport.Query(project.DbPath, "SELECT Handle, Items FROM DWG_Report").Rows.Cast<DataRow>().Single();
            Assert.Equal(report["Handle"], after["Handle"]);
            Assert.Equal(string.Format("[{0}|{1}|0]", project.Pages[1].Id.Id, k2), after["Items"]);
        }

        [Fact]
        public void CommittingATableAgainAfterAddingARowDrawsTheAddedRowOnlyOnce()
        {
            var project = ProjectWithParts("Recommit");
            var report = TableOnFirstPage(project, new[] { "TAG", "CATALOGNO" });

            // a row is added to the two of the table, which is then committed twice without reading it again
            int attributes = HostSession.OnHost(() =>
            {
                var doc = ProjectSupport.DocumentOf(project.Pages[0]);
                using (doc.LockDocument())
                {
                    var id = doc.Database.GetObjectId(false, new Handle(Convert.ToInt64((string)report["Handle"], 16)), 0);
                    var editor = (EVNETO.Report.ReportEditor)Activator.CreateInstance(typeof(EVNETO.Report.ReportEditor),
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { id }, null);
                    editor.Parse();
                    editor.Report.Rows.Add("K3", "RY-3");
                    Assert.True(editor.Commit());
                    Assert.True(editor.Commit());
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                        return ((BlockReference)tr.GetObject(id, OpenMode.ForRead)).AttributeCollection.Count;
                }
            });
            // three rows of two cells
            Assert.Equal(6, attributes);
        }
    
        [Fact]
        public void ATableSplitByRowCountIsPlacedAsTablesSideBySideRecordedAsOneSet()
        {
            var project = ProjectWithParts("Split");
            ProjectSupport.OpenPage(project.Pages[0]);
            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));
            // the split settings: divide the table, a fixed row count of 1
            HostSession.OnHost(() => AnswerOutput("rdbBuhin1", "rdbOutputCurrent", null, new[] { "TAG", "CATALOGNO" }, 1));
            Assert.Empty(RunCollecting("ReportOutput\n"));

            // one table a row, both on the current page (placed without a drag)
            var reports = ProjectSupport.Query(project.DbPath, "SELECT PageNodeId, Handle, Items FROM DWG_Report ORDER BY Handle").Rows.Cast<DataRow>().ToList();
            Assert.Equal(2, reports.Count);
            Assert.All(reports, r => Assert.Equal(project.Pages[0].Id.Id, Convert.ToInt64(r["PageNodeId"])));
            Assert.Equal(new[] { "K1", "RY-1" }, TableAttributes(project.PagePath(0), (string)reports[0]["Handle"]));
            Assert.Equal(new[] { "K2", "RY-9" }, TableAttributes(project.PagePath(0), (string)reports[1]["Handle"]));
            // the tables form one report set, in their order
            var set = ProjectSupport.Query(project.DbPath, "SELECT Number, Handle, pIndex FROM DWG_ReportSet ORDER BY pIndex").Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray)).ToList();
            Assert.Equal(new[] { "1|" + reports[0]["Handle"] + "|0", "1|" + reports[1]["Handle"] + "|1" }, set);
        }
    
        [Fact]
        public void TheShippedNetListFormTellsTheTwoRowsOfAWireApartByTheirDevice()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("NetList"), 1);
            HostSession.OnHost(() =>
            {
                OutputSupport.PlaceDrawing(project.Pages[0], LocationTests.Library("Circuit"), 20, 50, OutputSupport.Values("K1"));
                OutputSupport.PlaceDrawing(project.Pages[0], LocationTests.Library("Circuit"), 80, 50, OutputSupport.Values("K2"));
            });
            session.Run("InsertSegment\n25,50\n75,50\n\n");
            HostSession.AnswerDialog<FormSenban>(f => WireNumberTests.Press(f, "btnOK"));
            session.Run("InsertSenban\n50,50\n");
            HostSession.OnHost(() => OutputSupport.Save(project.Pages[0]));
            string[] lines = ReportToCsv(project, "rdbNetList");

            // one row per end of the numbered wire, each naming its own device
            Assert.Equal(new[]
            {
                "\"No\",\"器具番号\",\"器具番号(From)\",\"端子番号(From)\",\"器具番号(To)\",\"端子番号(To)\",\"線番\"",
                "\"1\",\"K1\",\"K1\",\"\",\"K2\",\"\",\"1\"",
                "\"2\",\"K2\",\"K1\",\"\",\"K2\",\"\",\"1\"",
            }, lines);
        }

        [Fact]
        public void ThePartsSummaryCountsThePartsOfOneLocationMakerAndCatalogNumberInOneRow()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Summary"), 2);
            HostSession.OnHost(() =>
            {
                OutputSupport.Place(project.Pages[0], "Coil", 50, 100, OutputSupport.Values("K1", "+A", "MK", "RY-1"));
                OutputSupport.Place(project.Pages[0], "Coil", 100, 100, OutputSupport.Values("K3", "+B", "AB", "RY-9"));
                OutputSupport.Save(project.Pages[0]);
                OutputSupport.Place(project.Pages[1], "Coil", 40, 120, OutputSupport.Values("K2", "+A", "MK", "RY-1"));
                OutputSupport.Place(project.Pages[1], "Coil", 90, 120, OutputSupport.Values("K4", "+B", "MK", "RY-1"));
                OutputSupport.Save(project.Pages[1]);
            });
            session.Run("");
            string[] lines = ReportToCsv(project, "rdbBuhin2", new[] { "LOCATION", "MAKER", "CATALOGNO", "COUNT" });

            // K1 and K2 (one location, across the pages) are one row of two, K4 of another location its own row;
            // the rows are in location, maker, catalog order
            Assert.Equal(new[]
            {
                "\"ロケーション\",\"製造元\",\"型番\",\"数\"",
                "\"+A\",\"MK\",\"RY-1\",\"2\"",
                "\"+B\",\"AB\",\"RY-9\",\"1\"",
                "\"+B\",\"MK\",\"RY-1\",\"1\"",
            }, lines);
        }

        [Fact]
        public void TheCableListNamesTheRelayTerminalAsFromDeviceWhenRelayTerminalsAreKept()
        {
            // two wires ending on terminal block TB1, crossed by cable W1 whose relay terminals are XT1
            var project = CableTests.CableProject(session, "CableList");
            LocationTests.PlaceSymbol(project, "Terminal", 80, 20);
            LocationTests.PlaceSymbol(project, "Terminal", 80, 50);
            LocationTests.AnswerTerminalBlock("TB1", "", 1, true);
            session.Run("SetTerminalBlock\n80,50\n80,20\n*Cancel*\n");
            CableTests.AnswerSelectBlock(@internal: true);
            CableTests.AnswerCable(new Dictionary<string, string> { { "TAG", "W1" }, { "TERMINALBLOCKNO", "XT1" }, { "TERMINAL", "1" } });
            session.Run("InsertCable\n30,10\n30,80\nBatchSaveAll\n");

            string[] lines = ReportToCsv(project, "rdbCable");
            // the form's last two columns: 器具番号(From), 器具番号(To)
            var rows = lines.Skip(1).ToArray();
            Assert.Equal(2, rows.Length);
            Assert.All(rows, r => Assert.EndsWith("\"XT1\",\"TB1\"", r));
        }
    }
}
