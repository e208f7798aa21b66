/*
 * Base for marker blocks that are placed on the Temporary layer and removed together.
 * CreateBlockSymbolFromDwg inserts a block from a DWG under the template directory at a given
 * position, wraps the new object id with a subclass factory and assigns the layer.
 * ClearTemporaryLayer later erases everything on that layer. Subclasses save through
 * InternalAppSave, whose XData starts with their own type name as the application name, and load
 * through InternalAppLoad, which checks the version and caches the block position.
 */
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using Symbol = EVNETO.Common.Symbol.Symbol;
using EVNETO.Common.IJEApp;

namespace EVNETO.PageObject
{
    class TemporarySymbol : Symbol
    {
        protected static Symbol CreateBlockSymbolFromDwg(Transaction tran, Database db, Matrix3d cs, Point3d pos, string dwgPath, Func<ObjectId, Symbol> func)
        {
            string dwgName = System.IO.Path.Combine(SystemManager.Instance.ProjectTreeManager.GetTemplateDir(), dwgPath);
            string blockName = System.IO.Path.GetFileNameWithoutExtension(dwgName);
            DwgInfoUtils.CreateLayer(tran, db, "Temporary");
            Action<BlockReference, ObjectId> blockAction = (block, objId) =>
            {
                block.Position = pos;
            };
            ObjectId symbolId = DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, dwgName, blockAction, true);
            // If the factory returns null, no layer is set and null goes back to the caller, and
            // the subclasses' CreateSymbol methods log that case.
            Symbol t = func(symbolId);
            if (t != null)
            {
                t.Layer = "Temporary";
            }
            return t;
        }

        public static void ClearTemporaryLayer(Transaction tran, Editor editor)
        {
            var filterList = new[]
            {
                new TypedValue((int)DxfCode.LayerName, "Temporary")
            };
            var filter = new SelectionFilter(filterList);
            var ret = editor.SelectAll(filter);
            // Erasing happens only on an OK status; each hit is upgraded from read to write before
            // Erase.
            if (ret.Status == PromptStatus.OK)
            {
                foreach (var objId in ret.Value.GetObjectIds())
                {
                    var entity = tran.GetObject(objId, OpenMode.ForRead) as Entity;
                    if (entity != null)
                    {
                        entity.UpgradeOpen();
                        entity.Erase();
                    }
                }
            }
        }

        public TemporarySymbol()
        {
        }

        public TemporarySymbol(ObjectId objId) : base(objId)
        {
        }

        public TemporarySymbol(String handle) : base(handle)
        {
        }

        /// <summary>
        /// Holds the default point until InternalAppLoad succeeds on a block reference.
        /// </summary>
        public Point3d Position { get { return _position; } }

        protected bool InternalAppSave(Transaction tran, Database db, ResultBuffer rb)
        {
            // Set before the base save, so the written version is one that InternalAppLoad
            // accepts.
            CurrentVersion = "2015122001";

            return base.InternalAppSave(tran, db, rb);
        }

        protected override ResultBuffer CreateXData()
        {
            ResultBuffer rb = new ResultBuffer();
            // The runtime type name is used, so a ConnectionPointSymbol writes
            // "ConnectionPointSymbol", and base.InternalAppLoad is given the same name when
            // loading.
            XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, GetType().Name);
            return rb;
        }

        protected bool InternalAppLoad(Transaction tran, Database db)
        {
            if(IsValid(db)==false)
            {
                return false;
            }

            DBObject dbObj = GetDBObject(tran, db);
            switch(GetVersion(dbObj))
            {
                case "":
                case "2015122001":
                    if (!base.InternalAppLoad(dbObj, GetType().Name))
                    {
                        return false;
                    }
                    break;
                default:
                    SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", GetVersion(dbObj));
                    return false;
            }

            // Even after the XData loads, the object must be a block reference, because Position
            // is taken from it; otherwise the load fails.
            var blockRef = dbObj as BlockReference;
            if (blockRef == null)
            {
                return false;
            }
            _position = blockRef.Position;

            return true;
        }

        private Point3d _position;
    }
}
