using System;
using System.Linq;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>S6-S9: the jobs that run behind the commands (reactors, activation, quit, open).</summary>
    [Collection("Host")]
    public class BackgroundJobTests
    {
        private readonly HostSession session;

        public BackgroundJobTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void OpeningAPage_RepairsTheTerminalTagsOfFreeSymbols()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("FreeSym"), 1);
            var page = project.Pages[0];
            // A free symbol as older drawings hold it: terminal tags without a number of their own and without a prompt.
            HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                    var btr = new BlockTableRecord { Name = "FREE1" };
                    var defId = bt.Add(btr);
                    tr.AddNewlyCreatedDBObject(btr, true);
                    var def = new AttributeDefinition(new Point3d(0, 0, 0), "1", "TERMINAL_3", "", db.Textstyle);
                    btr.AppendEntity(def);
                    tr.AddNewlyCreatedDBObject(def, true);
                    var rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                    var app = new RegAppTableRecord { Name = "FreeSymbol" };
                    rat.Add(app);
                    tr.AddNewlyCreatedDBObject(app, true);

                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    var br = new BlockReference(new Point3d(10, 10, 0), defId);
                    ms.AppendEntity(br);
                    tr.AddNewlyCreatedDBObject(br, true);
                    var att = new AttributeReference();
                    att.SetAttributeFromBlock(def, br.BlockTransform);
                    br.AttributeCollection.AppendAttribute(att);
                    tr.AddNewlyCreatedDBObject(att, true);
                    br.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "FreeSymbol"), new TypedValue((int)DxfCode.ExtendedDataAsciiString, "x"));
                    tr.Commit();
                }
            });
            DBManagerTests.SavePage(page);
            DBManagerTests.ClosePage(page);

            ProjectSupport.OpenPage(page);

            HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    var br = ms.Cast<ObjectId>().Select(o => tr.GetObject(o, OpenMode.ForRead)).OfType<BlockReference>().Single(b => b.Name == "FREE1");
                    var def = ((BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead)).Cast<ObjectId>()
                        .Select(o => tr.GetObject(o, OpenMode.ForRead)).OfType<AttributeDefinition>().Single();
                    Assert.Equal("TERMINAL3", def.Tag);
                    Assert.Equal("端子番号3", def.Prompt);
                    var att = (AttributeReference)tr.GetObject(br.AttributeCollection.Cast<ObjectId>().Single(), OpenMode.ForRead);
                    Assert.Equal("TERMINAL3", att.Tag);
                }
            });
        }
    }
}
