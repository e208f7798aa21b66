// Stand-in for the CAD host's clipboard commands at the command line: COPYCLIP and COPYBASE write the selected objects
// (the pick-first selection, else the ones picked) to a clipboard drawing file and put that file's path on the
// clipboard; PASTECLIP inserts the clipboard drawing at a picked point. Plain behaviour only: the clipboard data is
// the file path as UTF-16 text, NUL-terminated, in a memory stream under the format "AutoCAD.Drawing"; the file's base
// point (INSBASE) is the base point given to COPYBASE, for COPYCLIP the lower left corner of the objects.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using WinForms = System.Windows.Forms;

namespace Valrolio.Quavirel.ApplicationServices
{
    internal static class ClipboardCommands
    {
        internal const string Format = "AutoCAD.Drawing";

        private static int s_count;

        internal static bool IsCommand(string name)
        {
            return new[] { "COPYCLIP", "COPYBASE", "PASTECLIP" }.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Runs COPYCLIP, COPYBASE or PASTECLIP in the active drawing, as a command (CommandWillStart / CommandEnded).</summary>
        internal static bool Run(string name)
        {
            Document doc = Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return false;
            string globalName = name.ToUpperInvariant();
            doc.BeginCommand(globalName);
            bool ok = false;
            try
            {
                ok = globalName == "PASTECLIP" ? Paste(doc) : Copy(doc, globalName == "COPYBASE");
            }
            catch (Exception e)
            {
                CommandLine.Write("Error in command " + globalName + ": " + e + Environment.NewLine);
            }
            finally
            {
                doc.EndCommand(globalName, !ok);
            }
            return ok;
        }

        private static bool Copy(Document doc, bool askBase)
        {
            Point3d basePoint = Point3d.Origin;
            if (askBase)
            {
                PromptPointResult pr = doc.Editor.GetPoint("\nSpecify base point: ");
                if (pr.Status != PromptStatus.OK)
                    return false;
                basePoint = pr.Value;
            }
            PromptSelectionResult selection = doc.Editor.GetSelection(new PromptSelectionOptions());
            if (selection.Status != PromptStatus.OK || selection.Value.Count == 0)
                return false;
            var ids = new ObjectIdCollection(selection.Value.GetObjectIds());
            Database db = doc.Database;
            if (!askBase)
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var extents = ids.Cast<ObjectId>().Select(id => ((Entity)tr.GetObject(id, OpenMode.ForRead)).GeometricExtents);
                    basePoint = new Point3d(extents.Min(e => e.MinPoint.X), extents.Min(e => e.MinPoint.Y), 0);
                }
            }
            string path = Path.Combine(Path.GetTempPath(), string.Format("clipboard-{0}-{1}.dwg", System.Diagnostics.Process.GetCurrentProcess().Id, ++s_count));
            using (Database clip = db.Wblock(ids, basePoint))
                clip.SaveAs(path, DwgVersion.Current);
            var data = new WinForms.DataObject();
            data.SetData(Format, false, new MemoryStream(Encoding.Unicode.GetBytes(path + "\0")));
            WinForms.Clipboard.SetDataObject(data, false);
            CommandLine.Write(string.Format("\n{0} objects copied to the clipboard" + Environment.NewLine, ids.Count));
            return true;
        }

        private static bool Paste(Document doc)
        {
            WinForms.IDataObject data = WinForms.Clipboard.GetDataObject();
            var stream = data == null ? null : data.GetData(Format) as MemoryStream;
            if (stream == null)
            {
                CommandLine.Write("** Nothing on the clipboard to paste **" + Environment.NewLine);
                return false;
            }
            string path = Encoding.Unicode.GetString(stream.ToArray()).TrimEnd('\0');
            PromptPointResult pr = doc.Editor.GetPoint("\nSpecify insertion point: ");
            if (pr.Status != PromptStatus.OK)
                return false;
            Database db = doc.Database;
            using (var clip = new Database(false, true))
            using (var tr = db.TransactionManager.StartTransaction())
            {
                clip.ReadDwgFile(path, FileShare.Read, true, "");
                tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                db.Insert(Matrix3d.Displacement(pr.Value - clip.Insbase), clip, true);
                tr.Commit();
            }
            return true;
        }
    }
}
