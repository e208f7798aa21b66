/*
 * Keeps, per drawing, a map from object ids to the page-element type named in each object's
 * extended data, so callers can list symbols, wires, cabinet shapes and inner boards without
 * scanning the database. Assign first needs an owner project, its database path and a non-negative
 * page node id, then walks a block table record and, recursively, the definitions of inner-board
 * references. The append, modify and erase events then keep the map current, skipping objects
 * touched during block or reference editing. Erasing or restoring an inner board or cabinet shape
 * also asks DBTreeManager to rebuild the cabinet tree at idle time. The query methods filter the
 * map lazily by type and erased state.
 */
namespace EVNETO.Reactor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Valrolio.Quavirel.ApplicationServices;
    using Valrolio.Quavirel.ApplicationServices.Core;
    using Valrolio.Quavirel.DatabaseServices;
    using Valrolio.Quavirel.Runtime;
    using EVNETO.Cabinet;
    using EVNETO.Command;
    using EVNETO.Command.Cable;
    using EVNETO.Common.Utility;
    using EVNETO.DBManager;
    using EVNETO.PageObject;

    /// <summary>
    /// 
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0040:アクセシビリティ修飾子を追加します", Justification = "<保留中>")]
    internal class IJEPageReactor : DocumentReactor
    {
        #region Properties

        /// <summary>
        /// Gets the primary key value of the Page Node.
        /// </summary>
        public long PageNodeId { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string OwnerProjectName { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string ProjectDBPath { get; private set; }

        /// <summary>
        /// Built once on first use and shared by every reactor: the factory's symbol and wire types
        /// plus the cabinet, cable and frame types listed here. Order matters, because
        /// GetIJEObjectType takes the first type whose simple name matches.
        /// </summary>
        private static IEnumerable<Type> IJEObjectTypes
        {
            get
            {
                if (_ijeObjectTypes == null)
                {
                    var shapes = PageObjectFactory.AllPageSymbolTypes.Concat(PageObjectFactory.AllWireElementTypes);
                    shapes = shapes.Concat(new List<Type> { typeof(CabinetShape), typeof(InnerBoard), typeof(CableSymbol) });
                    _ijeObjectTypes = shapes.Concat(new List<Type> { typeof(ZuwakuSymbol), typeof(WireNoSymbol), typeof(Separator), typeof(LocationSymbol ), typeof(Shield)}).ToList();
                }
                return _ijeObjectTypes;
            }
        }
        #endregion

        /// <summary>
        /// Filled by Assign and by the event handlers. Entries are removed only when a tracked
        /// inner board or cabinet shape is erased; other erased objects stay and are filtered out
        /// by the query methods.
        /// </summary>
        private Dictionary<ObjectId, Type> _ijeObjects = new Dictionary<ObjectId, Type>();
        private List<ObjectId> _modifiedBlockTableRecordIds = new List<ObjectId>();

        private static List<Type> _ijeObjectTypes = null;
        /// <summary>
        /// Compared with the result of GetType, so only these exact classes pass, not classes
        /// derived from them.
        /// </summary>
        private static Type[] DBObjectFilter = { typeof(Valrolio.Quavirel.DatabaseServices.BlockReference), typeof(Valrolio.Quavirel.DatabaseServices.Line), typeof(Valrolio.Quavirel.DatabaseServices.Arc) };
        /// <summary>
        /// Initializes a new instance of the <see cref="IJEPageReactor"/> class.
        /// </summary>
        public IJEPageReactor()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public override bool Assign(Valrolio.Quavirel.ApplicationServices.Document doc)
        {
            if (!base.Assign(doc))
            {
                return false;
            }
            // When Assign returns false, the database events subscribed by base.Assign stay
            // attached; DocumentReactorManager then disposes the reactor, and its Release detaches
            // them.
            OwnerProjectName = ProjectUtility.GetDWGOwnerProject(doc);
            if (string.IsNullOrEmpty(OwnerProjectName)) return false;

            ProjectDBPath = ProjectUtility.GetProjectDBPath(OwnerProjectName);
            if (string.IsNullOrEmpty(ProjectDBPath)) return false;

            PageNodeId = ProjectUtility.GetPageNodeId(doc);
            // A negative node id is rejected just like a missing name or path.
            if (PageNodeId < 0) return false;

            // An invalid id still lets Assign succeed, with an empty map that only later events
            // fill.
            var btrId = DwgInfoUtils.GetBlockTableRecordId(doc.Database, null, false);
            if (btrId.IsValid)
            {
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var rec = tr.GetObject(btrId, OpenMode.ForRead) as BlockTableRecord;

                    GetIJEObjectFromBlockTableRecord(tr, rec);

                    tr.Commit();
                }
            }

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="rec"></param>
        private void GetIJEObjectFromBlockTableRecord(Transaction tr, BlockTableRecord rec)
        {
            if (rec==null)
            {
                return;
            }
            // Each entity id in the record is opened read-only; entities whose extended data names
            // no known type are skipped.
            foreach (var objId in rec)
            {
                var obj = tr.GetObject(objId, OpenMode.ForRead);
                var type = GetIJEObjectType(obj);
                if (type == null)
                {
                    continue;
                }

                // The indexer overwrites, so meeting the same id again through a second reference
                // to one definition is harmless.
                _ijeObjects[objId] = type;

                //Tree構造のため、ブレーカや内部板を再帰的に取得
                if (type == typeof(InnerBoard))
                {
                    var ib = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;
                    // Only inner boards placed directly in a layout record are loaded, and one is
                    // saved back only when Load returns a board that has no attributes yet; nested
                    // inner boards are only recorded.
                    if (rec.IsLayout)
                    {
                        var innerBoard = InnerBoard.Load(ib, PageNodeId, null);
                        if ((innerBoard != null) && !innerBoard.HasAttributes)
                        {
                            innerBoard.Save(ib.Database);
                        }
                    }

                    // Recursing into the referenced definition adds the ids inside it as well, so
                    // the children of an inner board sit in the map next to page-level objects.
                    var innerRec = tr.GetObject(ib.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    GetIJEObjectFromBlockTableRecord(tr, innerRec);
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool IsApplicable(DBObject obj)
        {
            if (obj==null)
            {
                return false;
            }
            return DBObjectFilter.Contains(obj.GetType());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected Type GetIJEObjectType(DBObject obj)
        {
            if (obj==null)
            {
                return null;
            }
            // Objects without extended data are rejected before the class check.
            var rb = obj.XData;
            if (rb == null)
            {
                return null;
            }

            if (!IsApplicable(obj))
            {
                return null;
            }

            // In extended data, group code 1001 holds registered application names; each one is
            // compared without regard to case against the simple type names. Example: an object
            // registered under "innerboard" maps to InnerBoard, and when several application names
            // are present, the first that matches wins.
            foreach (var xdName in rb.AsArray().Where(x => x.TypeCode == 1001).Select(x => x.Value.ToString()))
            {
                var type = IJEObjectTypes.FirstOrDefault(t => string.Compare(t.Name, xdName, true) == 0);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnObjectAppended(object sender, ObjectEventArgs e)
        {
            base.OnObjectAppended(sender, e);
            // GetCmdNames upper-cases the running command names, and the substring test also
            // catches any command name containing BEDIT or REFEDIT; objects appended during those
            // commands are not tracked.
            var cmdNames = this.GetCmdNames();
            if (cmdNames != null)
            {
                if (cmdNames.Contains("BEDIT") || cmdNames.Contains("REFEDIT"))
                {
                    return;
                }
            }

            var type = GetIJEObjectType(e.DBObject);
            if (type == null)
            {
                return;
            }
            // Registering an id that is already present only refreshes its type.
            _ijeObjects[e.DBObject.ObjectId] = type;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnObjectModified(object sender, ObjectEventArgs e)
        {
            base.OnObjectModified(sender, e);
            var cmdNames = this.GetCmdNames();
            if (cmdNames != null)
            {
                if (cmdNames.Contains("BEDIT") || cmdNames.Contains("REFEDIT"))
                {
                    return;
                }
            }

            // An object whose extended data no longer names a known type returns here and keeps
            // its earlier entry.
            var type = GetIJEObjectType(e.DBObject);
            if (type == null)
            {
                return;
            }
            _ijeObjects[e.DBObject.ObjectId] = type;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnObjectErased(object sender, ObjectErasedEventArgs e)
        {
            Type type;
            // This handler runs both on erase and on unerase; e.Erased tells which.
            if (_ijeObjects.TryGetValue(e.DBObject.ObjectId, out type))
            {
                if (type == typeof(EVNETO.Cabinet.InnerBoard)==true || type==typeof(EVNETO.Cabinet.CabinetShape) == true)
                {
                    // For an id already tracked, only inner boards and cabinet shapes react: the
                    // cabinet tree is reset at idle time with regen false, and the entry is
                    // dropped.
                    DBTreeManager.Instance.ResetCabinetTreeOnIdle(regenCabinet: true, regen: false);
                    _ijeObjects.Remove(e.DBObject.ObjectId);
                }
            }
            else
            {
                // An untracked object coming back, for example through undo of an erase, is
                // recognised again; if it is an inner board or cabinet shape, the reset runs with
                // regen true.
                if (!e.Erased)
                {
                    type = GetIJEObjectType(e.DBObject);
                    if (type == null)
                    {
                        return;
                    }
                    _ijeObjects[e.DBObject.ObjectId] = type;
                    if (type == typeof(EVNETO.Cabinet.InnerBoard) == true || type == typeof(EVNETO.Cabinet.CabinetShape) == true)
                    {
                        DBTreeManager.Instance.ResetCabinetTreeOnIdle(regenCabinet: true, regen: true);
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ijeType"></param>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        internal IEnumerable<ObjectId> GetIJEObjectIds(Type ijeType, bool ignoreErased)
        {
            // A lazy iterator: the map is read when the caller enumerates, not when the method is
            // called. An event that changes the map while a caller is still enumerating makes the
            // enumerator throw.
            foreach (var item in _ijeObjects)
            {
                if (ignoreErased)
                {
                    if (item.Key.IsErased) continue;
                    // With ignoreErased set, both erased flags must be false for an id to pass.
                    if (item.Key.IsEffectivelyErased) continue;
                }
                // A null type yields every id; otherwise only exact type equality counts, so
                // derived types are not included.
                if (ijeType != null)
                {
                    if (item.Value == ijeType)
                    {
                        yield return item.Key;
                    }
                }
                else
                {
                    yield return item.Key;
                }
            }
            yield break;
        }

        /// <summary>
        /// 回路記号のリストを取得
        /// </summary>
        /// <param name="ignoreErased">消去済みオブジェクトをスキップするか否か</param>
        /// <returns>回路記号のオブジェクトIDのリスト</returns>
        public IEnumerable<ObjectId> GetCircuitSymbols(bool ignoreErased = true)
        {
            // Every typed getter below takes this same path and skips erased objects by default.
            return GetIJEObjectIds(typeof(CircuitSymbol), ignoreErased);
        }


        /// <summary>
        /// 機器記号のリストを取得
        /// </summary>
        /// <param name="ignoreErased">消えた機器記号はスキップするか</param>
        /// <returns>機器記号のリスト</returns>
        public IEnumerable<ObjectId> GetDeviceSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(DeviceSymbol), ignoreErased);
        }


        /// <summary>
        /// 回路結線のリストを取得
        /// </summary>
        /// <param name="ignoreErased">消えた回路結線記号はスキップするか</param>
        /// <returns>回路結線記号のリスト</returns>
        public IEnumerable<ObjectId> GetCircuitWireSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(CircuitWireSymbol), ignoreErased);
        }

        /// <summary>
        /// 割り込みのリストを取得
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetWatariSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(WatariSymbol), ignoreErased);
        }

        /// <summary>
        /// 簡易接続親のリストを取得する
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetStretchCircuitSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(StretchCircuitSymbol), ignoreErased);
        }

        /// <summary>
        /// ダクト内機器記号リスト
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetDuctDeviceSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(DuctDeviceSymbol), ignoreErased);
        }

        /// <summary>
        /// レール内機器記号リスト
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetRailDeviceSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(RailDeviceSymbol), ignoreErased);
        }

        /// <summary>
        /// 簡易接続親デバイスリスト
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetSimpleTwistSymbols(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(SimpleTwistSymbol), ignoreErased);
        }

        /// <summary>
        /// ワイヤーリスト
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetSegments(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(Segment), ignoreErased);
        }

        /// <summary>
        /// 外形枠リスト
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetCabinetShapes(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(CabinetShape), ignoreErased);
        }

        /// <summary>
        /// 内部板リスト
        /// </summary>
        /// <param name="ignoreErased"></param>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetInnerBoards(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(InnerBoard), ignoreErased);
        }

        public IEnumerable<ObjectId> GetCables(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(CableSymbol), ignoreErased);
        }

        public IEnumerable<ObjectId> GetShields(bool ignoreErased = true)
        {
            return GetIJEObjectIds(typeof(Shield), ignoreErased);
        }

        /// <summary>
        /// ページ上の図面要素のすべてのオブジェクトIDを取得(消去されていないやつ）
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ObjectId> GetAllObjectIds()
        {
            // Unlike GetIJEObjectIds(null, true), this also drops ids that are no longer valid.
            return _ijeObjects.Keys.Where(id => id.IsValid && !id.IsErased && !id.IsEffectivelyErased);
        }
    }
}
