// Stand-in for the CAD host's in-place reference editing at the command line: REFEDIT (also -REFEDIT) opens a block
// reference for editing, REFCLOSE ends it. Plain behaviour only: each drawing has its own edit; while one is open,
// REFEDITNAME (read in that drawing) holds the block's name and what is added to the current space belongs to the edit; REFCLOSE S moves those entities into the block's
// definition (into the block's own coordinates), REFCLOSE D erases them.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;

namespace Valrolio.Quavirel.ApplicationServices
{
    internal static class RefEdit
    {
        /// <summary>An open edit: the reference, its block's name, what lay in the current space when it began.</summary>
        private sealed class Session
        {
            internal ObjectId Reference;
            internal string Name;
            internal HashSet<ObjectId> Before;
        }

        private static readonly Dictionary<Document, Session> s_sessions = new Dictionary<Document, Session>();

        /// <summary>REFEDITNAME in the drawing: the block edited in place there, else empty.</summary>
        internal static string EditName(Document doc)
        {
            Session session;
            return doc != null && s_sessions.TryGetValue(doc, out session) ? session.Name : string.Empty;
        }

        internal static bool IsCommand(string name)
        {
            return string.Equals(name, "REFEDIT", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "REFCLOSE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Runs REFEDIT or REFCLOSE in the active drawing, as a command (CommandWillStart / CommandEnded).</summary>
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
                ok = globalName == "REFEDIT" ? Edit(doc) : Close(doc);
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

        /// <summary>
        /// The reference is the pick-first selection (one block reference), else it is picked. Then the host's three
        /// questions are answered (OK: edit this reference; A: all nested objects; Y: show attribute definitions).
        /// </summary>
        private static bool Edit(Document doc)
        {
            if (s_sessions.ContainsKey(doc))
            {
                CommandLine.Write("** A reference is already being edited **" + Environment.NewLine);
                return false;
            }
            ObjectId id = ObjectId.Null;
            PromptSelectionResult implied = doc.Editor.SelectImplied();
            if (implied.Status == PromptStatus.OK && implied.Value.Count == 1)
                id = implied.Value.GetObjectIds()[0];
            if (id.IsNull)
            {
                // The reference is picked through what is drawn in it: the outermost block reference around the pick.
                PromptNestedEntityResult picked = doc.Editor.GetNestedEntity("\nSelect reference:");
                if (picked.Status != PromptStatus.OK)
                    return false;
                ObjectId[] containers = picked.GetContainers();
                id = containers != null && containers.Length > 0 ? containers[containers.Length - 1] : picked.ObjectId;
            }
            doc.Editor.SetImpliedSelection(new ObjectId[0]);
            string blockName;
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (br == null)
                {
                    CommandLine.Write("Not a block reference." + Environment.NewLine);
                    return false;
                }
                blockName = br.Name;
            }
            foreach (string question in new[] { "\nEnter an option [Ok/Next] <Ok>: ", "\nSelect nesting objects [All/Prompt] <All>: ", "\nDisplay attribute definitions for editing [Yes/No] <No>: " })
            {
                if (doc.Editor.GetString(question).Status != PromptStatus.OK)
                    return false;
            }
            var before = new HashSet<ObjectId>();
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId child in (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead))
                    before.Add(child);
            }
            s_sessions[doc] = new Session { Reference = id, Name = blockName, Before = before };
            return true;
        }

        /// <summary>REFCLOSE: S keeps what was drawn during the edit in the block, D throws it away.</summary>
        private static bool Close(Document doc)
        {
            PromptResult option = doc.Editor.GetString("\nEnter option [Save/Discard reference changes] <Save>: ");
            if (option.Status != PromptStatus.OK)
                return false;
            string answer = option.StringResult ?? string.Empty;
            Session session;
            if (!s_sessions.TryGetValue(doc, out session))
            {
                CommandLine.Write("** Not editing a reference **" + Environment.NewLine);
                return false;
            }
            bool save = !answer.Trim().StartsWith("D", StringComparison.OrdinalIgnoreCase);
            Database db = doc.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                var added = new ObjectIdCollection();
                foreach (ObjectId child in space)
                {
                    if (!session.Before.Contains(child) && !child.IsErased)
                        added.Add(child);
                }
                if (save && added.Count > 0)
                {
                    var br = (BlockReference)tr.GetObject(session.Reference, OpenMode.ForRead, true);
                    var toBlock = br.BlockTransform.Inverse();
                    var mapping = new IdMapping();
                    db.DeepCloneObjects(added, br.BlockTableRecord, mapping, false);
                    foreach (ObjectId original in added)
                    {
                        var copy = (Entity)tr.GetObject(mapping[original].Value, OpenMode.ForWrite);
                        copy.TransformBy(toBlock);
                    }
                }
                foreach (ObjectId original in added)
                    tr.GetObject(original, OpenMode.ForWrite).Erase();
                tr.Commit();
            }
            s_sessions.Remove(doc);
            return true;
        }
    }
}
