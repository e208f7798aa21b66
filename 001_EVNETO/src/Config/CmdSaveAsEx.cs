/*
 * Saves the active drawing under a name chosen in a save dialog, with a default name and folder
 * that depend on what kind of form the drawing holds. Within one document lock, CreatePath fills
 * in the dialog defaults; the command then zooms to extents, runs the purge twice, saves, and for
 * page symbol drawings records every entity's lineweight and writes a PNG thumbnail beside the
 * file. After the lock ends the user is asked whether to close. Closing discards the drawing;
 * otherwise the recorded lineweights are written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.ProjectObject;
using EVNETO.PageObject;

using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Config
{
    public class CmdSaveAsEx : BaseCommand
    {
        [CommandMethod("IJE", "SaveAsEx", CommandFlags.Modeless | CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                Dictionary<ObjectId, LineWeight> tempLineWeights = null;

                Document doc = Application.DocumentManager.MdiActiveDocument;
                // The lock covers the default-name lookup, zoom, purge, save and thumbnail, and it
                // ends before the close question, so the lineweight restore below takes a lock of
                // its own.
                using (doc.LockDocument())
                {
                    bool IsThumbnail = false;
                    Database db = doc.Database;

                    string filename = Path.GetFileName(doc.Name);
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        // A name containing Drawing is treated as unnamed and replaced with an
                        // empty string, so the dialog starts without a name unless CreatePath
                        // supplies one.
                        filename = filename.Contains("Drawing") ? "" : filename;
                        string dir = "";
                        bool IsSetPath = CreatePath(tr, doc, ref filename, ref dir, ref IsThumbnail);

                        string db_dir_name = Path.GetDirectoryName(doc.Name);
                        // The document's own folder takes priority, and the dir chosen by
                        // CreatePath is used only when doc.Name has no directory part.
                        dir = string.IsNullOrEmpty(db_dir_name) ? dir : db_dir_name;
                        // If dir names an existing file, its parent folder becomes the starting
                        // directory.
                        if (File.Exists(dir))
                        {
                            dir = Path.GetDirectoryName(dir);
                        }

                        SaveFileDialog SFD = new SaveFileDialog();
                        SFD.Title = @"名前を付けて保存";
                        SFD.Filter = AppConstants.Paths.Filter["DWG"];
                        SFD.FileName = filename;
                        SFD.InitialDirectory = dir;
                        // Cancelling returns before Commit: the transaction is disposed
                        // uncommitted, nothing is purged or saved, the close question is skipped,
                        // and Exit still runs in finally.
                        if (SFD.ShowDialog() != DialogResult.OK) return;

                        filename = SFD.FileName;

                        ViewUtility.ZoomExt(db);

                        tr.Commit();
                    }

                    //Purge
                    Purge(db);
                    // The second call repeats the whole collect, purge and erase pass on the
                    // drawing as the first call left it.
                    Purge(db);

                    // ISAVEBAK is held at 1 only within this using scope around SaveAs.
                    using (TemporarySysVar tv = new TemporarySysVar("ISAVEBAK", 1))
                    {
                        db.SaveAs(filename, true, DwgVersion.Current, db.SecurityParameters);
                    }

                    // Created even when no thumbnail is made, so the restore branch always finds a
                    // dictionary, empty in that case.
                    tempLineWeights = new Dictionary<ObjectId, LineWeight>();
                    if (IsThumbnail)
                    {
                        string outFile = Path.ChangeExtension(filename, "png");
                        Thumbnail thumb = new Thumbnail();
                        // The ids from SelectAll are both recorded here and passed to
                        // CreateThumbnail; if selection is not OK, no thumbnail is made and no
                        // lineweights are recorded.
                        PromptSelectionResult psr = doc.Editor.SelectAll();
                        if (psr.Status == PromptStatus.OK)
                        {
                            ObjectId[] ids = psr.Value.GetObjectIds();
                            // Read-only pass that stores each entity's lineweight by id and skips
                            // ids that are not entities; the transaction is never committed
                            // because nothing changes.
                            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                            {
                                foreach (ObjectId id in ids)
                                {
                                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                                    if (ent != null)
                                    {
                                        tempLineWeights[id] = ent.LineWeight;
                                    }
                                }
                            }

                            thumb.CreateThumbnail(outFile, doc, ids);
                        }
                    }
                }
                // Reached only after a completed save. Yes closes the drawing and discards unsaved
                // changes, so no restore is needed.
                if( MessageBox.Show("図面を閉じますか？", "確認", MessageBoxButtons.YesNo) == DialogResult.Yes) 
                {
                    doc.CloseAndDiscard();
                }
                else if( tempLineWeights != null )
                {
                    // Writes each recorded lineweight back in one committed transaction; with no
                    // thumbnail the dictionary is empty and nothing changes.
                    using (doc.LockDocument())
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        foreach( KeyValuePair<ObjectId,LineWeight> pair in tempLineWeights )
                        {
                            Entity ent = tr.GetObject(pair.Key, OpenMode.ForWrite) as Entity;
                            ent.LineWeight = pair.Value;
                        }
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("名前を付けて保存", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "名前を付けて保存", ex.Message);
            }
            finally
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Collects every record of six symbol tables and every entry of seven named dictionaries
        /// into one collection and passes it to db.Purge. Only the ids still in the collection
        /// afterwards are erased. Each Get helper opens and closes its own short transaction before
        /// the erase transaction starts.
        /// </summary>
        private void Purge(Database db)
        {
            // Symbole table
            ObjectIdCollection ids = new ObjectIdCollection();
            List<ObjectId> symbols = GetSymbolTableRecords(db.LayerTableId);
            symbols.AddRange(GetSymbolTableRecords(db.LinetypeTableId));
            symbols.AddRange(GetSymbolTableRecords(db.DimStyleTableId));
            symbols.AddRange(GetSymbolTableRecords(db.BlockTableId));
            symbols.AddRange(GetSymbolTableRecords(db.TextStyleTableId));
            symbols.AddRange(GetSymbolTableRecords(db.RegAppTableId));
            symbols.ForEach(id => ids.Add(id));

            // Dictionary
            List<ObjectId> dictionaries = GetDictionaryEntries(db.GroupDictionaryId);
            dictionaries.AddRange(GetDictionaryEntries(db.MaterialDictionaryId));
            dictionaries.AddRange(GetDictionaryEntries(db.MLStyleDictionaryId));
            dictionaries.AddRange(GetDictionaryEntries(db.MLeaderStyleDictionaryId));
            dictionaries.AddRange(GetDictionaryEntries(db.VisualStyleDictionaryId));
            dictionaries.AddRange(GetDictionaryEntries(db.TableStyleDictionaryId));
            dictionaries.AddRange(GetDictionaryEntries(db.PlotStyleNameDictionaryId));
            dictionaries.ForEach(id => ids.Add(id));

            db.Purge(ids);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                    if (obj != null)
                    {
                        obj.Erase();
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Lists the ids of all records in a symbol table. Returns an empty list when the id has no
        /// database or the object is not a SymbolTable, and disposes the read transaction without
        /// commit.
        /// </summary>
        private List<ObjectId> GetSymbolTableRecords(ObjectId idTable)
        {
            List<ObjectId> ids = new List<ObjectId>();

            Database db = idTable.Database;
            if (db == null) return ids;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                SymbolTable tb = tr.GetObject(idTable, OpenMode.ForRead) as SymbolTable;
                if (tb != null)
                {
                    foreach (ObjectId id in tb)
                    {
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Works like GetSymbolTableRecords but for a named dictionary, returning each entry's
        /// object id rather than its key.
        /// </summary>
        private List<ObjectId> GetDictionaryEntries(ObjectId idDict)
        {
            List<ObjectId> ids = new List<ObjectId>();

            Database db = idDict.Database;
            if (db == null) return ids;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary dict = tr.GetObject(idDict, OpenMode.ForRead) as DBDictionary;
                if (dict != null)
                {
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        ids.Add(entry.Value);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Fills in the default file name and folder by drawing kind. Checks run in order and the
        /// first match wins: project page, report form, zuwaku, setten form, page symbol. Returns
        /// true only for a report form, and unmatched drawings keep the values passed in.
        /// </summary>
        private bool CreatePath(Transaction tr, Document doc, ref string filename, ref string dir, ref bool IsThumbnail)
        {
            // A drawing that belongs to a project page gets no defaults, so filename and dir stay
            // as passed in.
            PageNode pageNode = SystemManager.Instance.ProjectTreeManager.GetPageNode(doc);
            if (pageNode != null)
            {
                return false;
            }

            var profileIO = new Common.Ini.ProfileIO(null);
            // Prefixes a name unless it already contains the prefix, and an empty name becomes the
            // prefix alone. Example: prefix P_ turns A.dwg into P_A.dwg, leaves P_A.dwg as it is,
            // and turns an empty name into P_.
            Func<string, string,string> _f = (defPrefix, defName) =>
            {
                return !string.IsNullOrEmpty(defName)
                           ? (!defName.Contains(defPrefix) ? defPrefix + defName : defName)
                           : defPrefix;
            };

            ReportFormInfo findInfo = DwgDictionaryUtils.LoadReportFormDictionary(doc.Database);
            if( findInfo != null )
            {
                var cate = findInfo.CategoryType;
                // Each category takes its own prefix and formItem folder from the profile. A
                // category not listed leaves filename and dir untouched but still returns true.
                switch(cate)
                {
                    case SheetAttribute.Category.Buhin:
                        filename = _f(profileIO.prefixItem.Buhin, filename);
                        dir = profileIO.formItem.Buhin;
                        break;
                    case SheetAttribute.Category.BuhinShukei:
                        filename = _f(profileIO.prefixItem.BuhinShukei, filename);
                        dir = profileIO.formItem.BuhinShukei;
                        break;
                    case SheetAttribute.Category.Mokuji:
                        filename = _f(profileIO.prefixItem.Mokuji, filename);
                        dir = profileIO.formItem.Mokuji;
                        break;
                    case SheetAttribute.Category.NetList:
                        filename = _f(profileIO.prefixItem.NetList, filename);
                        dir = profileIO.formItem.NetList;
                        break;
                    case SheetAttribute.Category.Tanshidai:
                        filename = _f(profileIO.prefixItem.Tanshidai, filename);
                        dir = profileIO.formItem.Tanshidai;
                        break;
                    case SheetAttribute.Category.DeviceList:
                        filename = _f(profileIO.prefixItem.DeviceList, filename);
                        dir = profileIO.formItem.DeviceList;
                        break;
                    case SheetAttribute.Category.CableList:
                        filename = _f(profileIO.prefixItem.CableList, filename);
                        dir = profileIO.formItem.CableList;
                        break;
                    default:
                        break;
                }
                return true;
            }

            var zuwaku = DwgDictionaryUtils.LoadZuwakuDictionary(doc.Database);
            if( zuwaku != null )
            {
                filename = _f(profileIO.prefixItem.Zuwaku, filename);
                // Zuwaku and setten drawings take their folder from pathItem, while report forms
                // use formItem.
                dir = profileIO.pathItem.Zuwaku;
                return false;
            }

            var setten = DwgDictionaryUtils.LoadSettenFormDictionary(doc.Database);
            if( setten == true )
            {
                filename = _f(profileIO.prefixItem.Setten, filename);
                dir = profileIO.pathItem.Setten;
                return false;
            }

            var symbol = DwgDictionaryUtils.LoadPageSymbolDictionary(doc.Database);
            if( symbol != null )
            {
                // Page symbols keep their file name and only change folder, and IsThumbnail tells
                // OnCommand to write the PNG after the save.
                dir = profileIO.pathItem.Symbol;
                IsThumbnail = true;
                return false;
            }
            return false;
        }
    }
}
