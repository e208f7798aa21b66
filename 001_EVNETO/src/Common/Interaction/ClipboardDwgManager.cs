/*
 * Reads a drawing file path from the Windows clipboard, under a data format whose name starts with
 * "AutoCAD", and works on that file for the page whose node id is given at creation.
 * GetClipboardDwg returns a manager, or null when no path is found. The manager can list the block
 * names of page symbols in the file or embed another database into the file as a named block. It
 * can also paste the file into a drawing: a temporary reference is dragged to pick a position, the
 * file is inserted again at that point, and the pasted objects are filtered and their links to
 * wire-number and contact-table symbols cleared.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Command.PatternBox;
using EVNETO.Common;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Common.Interaction
{
    public class ClipboardDwgManager
    {
        /// <summary>
        /// Full path of the clipboard drawing file; every method here reopens the file from this
        /// path.
        /// </summary>
        public string Path { get; private set; }

        public const string DataFormatAutoCAD = "AutoCAD";
        public const string BlockNameHiddenEntity = "__HIDDEN_ENTITY__";

        /// <summary>
        /// Page node id handed to the Segment and PageObjectFactory objects built during a paste.
        /// </summary>
        private readonly long _pageNodeId;
        /// <summary>
        /// Internal constructor; callers outside the assembly go through GetClipboardDwg, which
        /// returns null instead of a manager when the clipboard holds no drawing path.
        /// </summary>
        internal ClipboardDwgManager(string path, long pageId)
        {
            Path = path;
            _pageNodeId = pageId;
        }
        #region Create Methods
        /// <summary>
        /// Returns null when the clipboard is empty, has no format starting with DataFormatAutoCAD,
        /// or the data is not a MemoryStream.
        /// </summary>
        private static string GetClipboardDwgPath()
        {
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
                return null;

            // The first format whose name starts with the prefix is used, so a format such as
            // "AutoCAD.r18" also matches.
            string quavirel_format = data.GetFormats().FirstOrDefault(rec => rec.StartsWith(DataFormatAutoCAD));
            if (quavirel_format == null)
            {
                return null;
            }

            MemoryStream ms = data.GetData(quavirel_format) as MemoryStream;
            if (ms == null)
            {
                return null;
            }

            // The stream bytes are decoded as UTF-16 text, and only the part before the first NUL
            // character is kept as the path.
            string path = Encoding.Unicode.GetString(ms.ToArray());
            path = path.Substring(0, path.IndexOf('\0'));

            SystemManager.Instance.LOGGER.InfoFormat("クリップボードdwgファイル : {0}", path);
            return path;
        }

        public static ClipboardDwgManager GetClipboardDwg(long pageNodeId)
        {
            SystemManager.Instance.LOGGER.Info("クリップボードdwgファイル取得実行");

            string path = GetClipboardDwgPath();
            if (path == null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("クリップボードのdwgファイルが取得できませんでした");
                return null;
            }

            return new ClipboardDwgManager(path, pageNodeId);
        }

        #endregion Create Methods

        #region BlockName

        /// <summary>
        /// Opens the clipboard file for reading and returns the distinct names of model-space block
        /// references that carry XData under any page symbol type name; other entities are ignored.
        /// </summary>
        public IEnumerable<string> GetPageSymbolBlockNames()
        {
            SystemManager.Instance.LOGGER.InfoFormat("クリップボードdwgファイルからのBlockName取得");

            // The XData application names tested are the class names of all page symbol types.
            var clipPartsNames = PageObjectFactory.AllPageSymbolTypes.Select(type => type.Name);
            // A HashSet, so each block name appears once however many references use it.
            HashSet<string> symbolNames = new HashSet<string>();
            using (var cd = new CadDatabase(false))
            {
                cd.ReadDwgFile(Path, FileOpenMode.OpenForReadAndAllShare, true, "");
                using (var tran = cd.Database.TransactionManager.StartTransaction())
                {
                    SystemManager.Instance.LOGGER.Info("クリップボードdwgからのBlockName取得実行");
                    foreach (Entity ent in DwgInfoUtils.IterateModelSpace(tran, cd.Database))
                    {
                        var br = ent as BlockReference;
                        if (br != null && XDataUtility.HasAnyRegAppName(br, clipPartsNames))
                        {
                            symbolNames.Add(br.Name);
                        }
                    }
                }
            }

            return symbolNames;
        }
        /// <summary>
        /// 暗黙のシンボルをクリップボードdwgデータに埋め込む
        /// </summary>
        /// <param name="appendDb">暗黙のシンボルを取得するためのdb</param>
        public void InsertHiddenEntityRecords(Database appendDb)
        {
            SystemManager.Instance.LOGGER.InfoFormat("クリップボードdwgへの暗黙のシンボル埋め込み処理 : {0}", Path);
            if (appendDb == null)
            {
                SystemManager.Instance.LOGGER.Error("追加するDatabaseがnull");
                return;
            }

            using (var cd = new CadDatabase(false))
            {
                // The file is opened for read and write with no sharing, because it is saved back
                // in place after the insert.
                cd.ReadDwgFile(Path, FileOpenMode.OpenForReadAndWriteNoShare, true, "");
                
                SystemManager.Instance.LOGGER.Info("クリップボードdwgへの暗黙のシンボル格納実行（異なる向きのシンボル）");

                //実際にDBに出力される時は'|'は'_'に置き換えられるようだが、ここで置き換えてはいけない
                cd.Database.Insert(BlockNameHiddenEntity, appendDb, replaceIfDuplicate: true);
                // Without this save the inserted block would be lost when the database is
                // disposed.
                cd.Save();
            }
        }
        #endregion BlockName

        #region SymbolCopy

        /// <summary>
        /// クリップボードdwgに含まれるページシンボルを現在図面にペーストする
        /// </summary>
        /// <param name="db">編集対象Database</param>
        /// <param name="editor">編集対象Editor</param>
        /// <returns>挿入したすべての要素のハンドルリスト</returns>
        public IEnumerable<string> PasteObjectsToCurrentPage(Database db, Editor editor)
        {
            // Only lines carrying Segment XData put their handle in the returned list, because
            // PostProcess returns true only for them; null is returned on failure or when picking
            // the point is cancelled.
            SystemManager.Instance.LOGGER.InfoFormat("クリップボードからカレント図面へのペースト処理 : {0}", Path);

            List<string> ret = new List<string>();
            ObjectId topBlockRef = ObjectId.Null;
            // Returning early at either failure check leaves this transaction uncommitted, so the
            // temporary reference from InsertObjects is not kept.
            using (var tran = db.TransactionManager.StartTransaction())
            {
                topBlockRef = this.InsertObjects(tran, db, editor.CurrentUserCoordinateSystem);
                if (topBlockRef.IsNull)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("クリップボードのブロックの格納失敗 : {0}", this.Path);
                    return null;
                }

                var blockTo = tran.GetObject(topBlockRef, OpenMode.ForWrite) as BlockReference;
                if (blockTo == null)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("格納したブロックの取得失敗 : handle={0}", topBlockRef.Handle);
                    return null;
                }
                // The temporary block reference is dragged so the user can pick where the pasted
                // contents go.
                var pos = BlockAttribJig.SelectPoint(tran, editor, blockTo);
                // Every exit past this point, cancel included, goes through the finally block, so
                // the temporary reference is erased and the transaction is committed.
                try
                {
                    if (pos == null)
                    {
                        SystemManager.Instance.LOGGER.WarnFormat("貼り付け位置指定キャンセル : handle={0}", topBlockRef.Handle);
                        return null;
                    }


                    PageObjectFactory factory = new PageObjectFactory(tran, db, _pageNodeId);

                    var insertedList = new List<ObjectId>();

                    // The clipboard file is read a second time into its own database so that its
                    // objects themselves are inserted, not a reference to a block.
                    using (var dbInsert = new Database())
                    {
                        dbInsert.ReadDwgFile(this.Path, System.IO.FileShare.ReadWrite,
                            false, null);

                        dbInsert.CloseInput(true);
                        // Moves the file's insertion base onto the picked point: with Insbase
                        // (10,10,0) and a pick at (100,50,0) the displacement is (90,40,0).
                        Matrix3d mat = Matrix3d.Displacement(pos.Value - dbInsert.Insbase);
                        // AddedObjectCatcher gathers the ids of objects added to db during the
                        // insert; PatternCopyHelper is active around the insert in Import mode.
                        using (AddedObjectCatcher aoc = new AddedObjectCatcher(db))
                        using (new PatternCopyHelper(db, PatternCopyHelper.CopyMode.Import))
                        {
                            db.Insert(mat, dbInsert, true);
                            insertedList.AddRange(aoc.AddedObjectIds);
                        }
                    }

                    // Ids that are no longer valid are dropped before any object is opened.
                    insertedList.RemoveAll(id => !id.IsValid);
                    // An object is reported both as appended and in the insert's mapping: each is handled once.
                    insertedList = insertedList.Distinct().ToList();
                    foreach (ObjectId id in insertedList)
                    {
                        // Objects that are not entities, such as table records or dictionaries,
                        // give null here and are skipped.
                        var ent = tran.GetObject(id, OpenMode.ForWrite, false, true) as Entity;
                        if (ent == null)
                        {
                            //ページシンボルが参照する子へのポインタ格納だとか親へのポインタ格納は可能な限りAutoCADでやってくれると仮定
                            continue;
                        }

                        // Intersection nodes, wire-number symbols and contact-table symbols are
                        // erased instead of being kept.
                        if (!FilterObject(ent))
                        {
                            ent.Erase();
                            continue;
                        }

                        if (PostProcess(factory, tran, db, id, ent))
                        {
                            ret.Add(id.Handle.ToString());
                        }
                    }
                }
                finally 
                {
                    // The temporary reference only served for picking the point, so it is removed
                    // even when nothing was pasted.
                    blockTo.Erase();
                    tran.Commit();
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the temporary reference from the clipboard file, passing "*U" and a callback that
        /// runs for each object, and returns a null id when creation fails.
        /// </summary>
        private ObjectId InsertObjects(Transaction tran, Database db, Matrix3d cs)
        {
            // For each object: null or erased ids are skipped, objects rejected by FilterObject
            // are erased, and the rest get ResetColor, so the dragged reference shows what the
            // paste will keep.
            Action<BlockReference, ObjectId> postProcessAction = (br, id) =>
                {
                    if (id.IsNull || id.IsErased)
                    {
                        return;
                    }

                    var ent = tran.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (ent == null)
                    {
                        return;
                    }

                    if (!FilterObject(ent))
                    {
                       ent.Erase();
                        return;
                    }

                    this.ResetColor(ent);
                };

            return DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, this.Path, "*U", postProcessAction, true);
        }

        /// <summary>
        /// Only block references can be rejected; every other entity passes.
        /// </summary>
        private bool FilterObject(Entity obj)
        {
            bool ret = true;
            if (obj is BlockReference)
            {
                //交点ノードを消す、ページシンボルは残しておいて後処理で接点表の破棄を行う
                ret = this.FilterBlockReference(obj as BlockReference);
            }
            //それ以外の図形（テキストとか）は放置（パターンボックスがテキストを含むかもしれないため）
            return ret;
        }
        /// <summary>
        /// Returns true only for a Line that carries Segment XData; block references are processed
        /// but always return false.
        /// </summary>
        private bool PostProcess(PageObjectFactory factory, Transaction tran, Database db, ObjectId objId, Entity obj)
        {
            bool ret = false;
            if (obj is Line)
            {
                //ページシンボルに割り当てられているだろうラインにsymbolを設定
                ret = PostProcessForLine(tran, db, objId, obj as Line);
            }
            else if (obj is BlockReference)
            {
                //接点表の破棄
                this.PostProcessForBlockReference(factory, tran, db, objId);
            }

            return ret;
        }

        /// <summary>
        /// Only entities with Segment XData are reset to ByLayer colour; others keep their colour.
        /// </summary>
        private void ResetColor(Entity obj)
        {
            var circuitLine = obj.GetXDataForApplication(typeof(Segment).Name);
            if (circuitLine == null)
            {
                return;
            }

            obj.Color = DwgInfoUtils.ColorByLayer;
        }
        /// <summary>
        /// A null reference passes and is kept, with a warning logged; a reference with XData of
        /// any of the three symbol types is rejected.
        /// </summary>
        private bool FilterBlockReference(BlockReference blockRef)
        {
            if (blockRef == null)
            {
                SystemManager.Instance.LOGGER.Warn("正体不明のBlockReference、貼り付け処理継続");
                return true;
            }

            if (blockRef.GetXDataForApplication(typeof(CircleNodeSymbol).Name) != null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("交点ノード削除 : pos={0}", blockRef.Position);
                return false;
            }

            if (blockRef.GetXDataForApplication(typeof(WireNoSymbol).Name) != null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番シンボル削除 : pos={0}", blockRef.Position);
                return false;
            }

            if (blockRef.GetXDataForApplication(typeof(ContactTableSymbol).Name) != null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("接点表シンボル削除 : pos={0}", blockRef.Position);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns false when the line has no Segment XData, and true otherwise, even when the
        /// segment data fails to load or needs no change.
        /// </summary>
        private bool PostProcessForLine(Transaction tran, Database db, ObjectId objId, Line line)
        {
            var segmentXData = line.GetXDataForApplication(typeof(Segment).Name);
            if (segmentXData == null)
            {
                return false;
            }

            SystemManager.Instance.LOGGER.DebugFormat("セグメント処理 : handle={0}", objId.Handle);
            var segment = new Segment(objId, _pageNodeId);
            if (!segment.AppLoad(tran, db))
            {
                return true;
            }

            if (string.IsNullOrEmpty(segment.GetWireNoSymbolHandle()))
            {
                //線番シンボルにリンクされていなかったら後処理不要
                return true;
            }
            SystemManager.Instance.LOGGER.InfoFormat("線番シンボルとセグメントのリンクの削除 : segmentHandle={0}", objId.Handle);

            // 線番シンボルへのリンク情報削除
            segment.IsWireNoPrimary = false;
            segment.SetWireNoSymbol(tran, db, null);

            //でーたをXDataに保存
            segment.AppSave(tran, db);
            return true;

        }
        /// <summary>
        /// Clears the contact-table handle only for circuit symbols that have a contact table,
        /// since the contact-table symbols were erased by the filter; any other reference is only
        /// logged.
        /// </summary>
        private void PostProcessForBlockReference(PageObjectFactory factory, Transaction tran, Database db, ObjectId objId)
        {
            var circutionSymbol = factory.GetPageSymbol(objId) as CircuitSymbol;
            if (circutionSymbol == null)
            {
                SystemManager.Instance.LOGGER.DebugFormat("BlockReference後処理不要処理 : handle={0}", objId.Handle);
                return;
            }

            if (!circutionSymbol.HasContactTable())
            {
                SystemManager.Instance.LOGGER.DebugFormat("BlockReference後処理不要処理 : handle={0}", objId.Handle);
                return;
            }

            circutionSymbol.TableHandle = null;
            //でーたをXDataに保存
            circutionSymbol.AppSave(tran, db);
            SystemManager.Instance.LOGGER.DebugFormat("PageSymbol後処理 ⇒ TableHandle <- null : handle={0}", objId.Handle);
        }
        #endregion SymbolCopy
    }
}
