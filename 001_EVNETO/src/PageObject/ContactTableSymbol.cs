/*
 * Wraps a contact table block whose only persisted value is ParentSymbolHandle.
 * CreateSymbolFromDwg inserts the block from a caller-given DWG template, copying each attribute
 * definition into an attribute reference, and stamps the extended data. ParentSymbolHandle is
 * written as the second extended-data value by CreateXData and read back by ParseXData during
 * AppLoad. The GetSymbol overloads rebuild an instance from a handle or an ObjectId and return
 * null when loading fails. UpdateAttributes rewrites every attribute text through a
 * caller-supplied lookup, and GetPosition and SetPosition read or move the insertion point.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using System;
using EVNETO.Common.Constants;
using EVNETO.Common.Utility;
using LOGGER = EVNETO.Common.IJEApp.SystemManager;

namespace EVNETO.PageObject
{
    public class ContactTableSymbol : EVNETO.Common.Symbol.Symbol
    {
        /// <summary>
        /// Saved as an empty string when null; read back from extended-data index 1.
        /// </summary>
        public string ParentSymbolHandle { get; set; }

        /// <summary>
        /// The template is always reloaded. AppSave runs but AppLoad does not, and
        /// ParentSymbolHandle is still unset here, so an empty parent handle is written.
        /// </summary>
        public static ContactTableSymbol CreateSymbolFromDwg(Transaction tran, Database db, Matrix3d cs, string dwgPath)
        {
            Action<BlockReference, ObjectId> blockRefFunc =
            new Action<BlockReference, ObjectId>(
                    // ブロック構成ファイルの属性定義 (AttributeDefinition) からブロック属性の取得を行い設定。
                    // blockReference : 配置ブロック(Attributeの登録を行う)
                    // id : 属性定義のオブジェクトID
                    (blockReference, id) =>
                    {
                        // 属性定義出ない場合は属性登録を行わない
                        if (!DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                        {
                            return;
                        }

                        // The result is used without a null check, relying on the class check
                        // above.
                        var temp = tran.GetObject(id, OpenMode.ForRead) as AttributeDefinition;

                        // 属性情報登録
                        using (AttributeReference attrRef = new AttributeReference())
                        {
                            attrRef.SetAttributeFromBlock(temp, blockReference.BlockTransform);
                            attrRef.LockPositionInBlock = false;
                            attrRef.Invisible = temp.Invisible;
                            attrRef.Tag = temp.Tag;
                            // Justification is not overridden, so the template definition's
                            // alignment is kept.
                            attrRef.TextString = temp.TextString;

                            ObjectId attrEntId = blockReference.AttributeCollection.AppendAttribute(attrRef);

                            // トランザクション設定
                            tran.AddNewlyCreatedDBObject(attrRef, true);
                        }
                    });

            // The true argument forces the template to be reloaded on every creation.
            var symbolObjectId = DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, dwgPath, blockRefFunc, true);

            ContactTableSymbol symbol = new ContactTableSymbol(symbolObjectId);

            // 拡張データセーブ
            symbol.AppSave(tran, db);

            return symbol;
        }

        /// <summary>
        /// 接点表シンボルを取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static ContactTableSymbol GetSymbol(Transaction tran, Database db, string handle)
        {
            // Returns null when AppLoad fails: an invalid object, an unaccepted version, or an
            // object that is not this symbol on a BlockReference.
            ContactTableSymbol symbol = new ContactTableSymbol(handle);
            if (!symbol.AppLoad(tran, db))
            {
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// 接点表シンボルを取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="objId"></param>
        /// <returns></returns>
        public static ContactTableSymbol GetSymbol(Transaction tran, Database db, ObjectId objId)
        {
            ContactTableSymbol symbol = new ContactTableSymbol(objId);
            if (!symbol.AppLoad(tran, db))
            {
                return null;
            }

            return symbol;
        }

        #region Constractor

        /// <summary>
        /// Creates an instance bound to no drawing object.
        /// </summary>
        public ContactTableSymbol()
        {
        }

        public ContactTableSymbol(string handle)
            : base(handle)
        {
        }

        public ContactTableSymbol(ObjectId id)
            : base(id)
        {
        }
        #endregion

        #region IDependObject メンバー

        /// <summary>
        /// 拡張データ読み込み
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool AppLoad(Transaction tran, Database db)
        {
            if (!IsValid(db))
            {
                return false;
            }

            bool ret = false;
            DBObject obj = GetDBObject(tran, db, OpenMode.ForRead);

            // Accepts an empty version or the one listed below; any other value is logged and
            // makes the load fail.
            string ver = base.GetVersion(obj);
            switch (ver)
            {
                case "":               // 最初のバージョン
                case "2015071701": // 現在のバージョン
                    ret = InternalAppLoad(tran, db);
                    break;

                default:
                    Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", ver);
                    return false;
            }

            return ret;
        }

        private bool InternalAppLoad(Transaction tran, Database db)
        {
            // オブジェクト取得
            DBObject obj = GetDBObject(tran, db, OpenMode.ForRead);

            // Refuses objects that are not recognised as this symbol on a BlockReference before
            // any extended data is parsed.
            if (!IsThisSymbol(obj, typeof(BlockReference)))
            {
                return false;
            }

            return base.InternalAppLoad(obj, this.GetType().Name);
        }

        /// <summary>
        /// 拡張データ解析
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // Index 0 is the application name and is ignored. Index 1 becomes ParentSymbolHandle,
            // with an empty string as the fallback, and other indexes are ignored.
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    ParentSymbolHandle =
                        Common.Utility.XDataUtility.GetXDataValue(value, string.Empty);
                    break;
            }

            return true;
        }

        /// <summary>
        /// シンボルにデータ保管
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool AppSave(Transaction tran, Database db)
        {
            // Writes extended data only; unlike the check-result leader, no attribute text is
            // saved here.
            return InternalAppSave(tran, db, CreateXData());
        }

        /// <summary>
        /// AppSave用の拡張データリストを作成
        /// 継承先で拡張する場合はオーバーライドする
        /// </summary>
        /// <returns></returns>
        protected override ResultBuffer CreateXData()
        {
            // The order of the Add calls sets the ParseXData indexes: 0 is the application name
            // and 1 is the parent handle.
            ResultBuffer rb = new ResultBuffer();

            // RXClass名登録
            XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, this.GetType().Name);

            // 親ブロックのハンドル
            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, ParentSymbolHandle ?? "");

            return rb;
        }

        /// <summary>
        /// シンボル属性値置き換え
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="getAttr">keyを渡すと、置き換え文字列を返却する。</param>
        /// <returns></returns>
        public bool UpdateAttributes(Transaction tran, Database db, Func<string, string> getAttr)
        {
            // A null lookup is logged and returns false before any attribute is touched.
            if (getAttr == null)
            {
                LOGGER.Instance.LOGGER.Error("属性値取得処理が未定義");
                return false;
            }

            BlockReference blockRef = GetBlockReference(tran, db);
            if (blockRef == null)
            {
                return false;
            }

            foreach (ObjectId attId in blockRef.AttributeCollection)
            {
                AttributeReference attRef = tran.GetObject(attId,
                    OpenMode.ForRead) as AttributeReference;
                if (attRef == null)
                {
                    continue;
                }

                // The tag is upper-cased before the lookup, so a tag "name" is looked up as
                // "NAME"; the lookup must expect upper-case keys.
                var key = attRef.Tag.ToUpper();

                string val = getAttr(key);
                // A null answer means "not replaced". The text is then set to the tag as written,
                // not upper-cased, so a tag "No1" displays "No1".
                if (val != null)
                {
                    LOGGER.Instance.LOGGER.InfoFormat("Key {0} => Value {1}", key, val);
                }
                else
                {
                    val = attRef.Tag;
                    LOGGER.Instance.LOGGER.InfoFormat("非置き換え項目 : {0}", val);
                }

                // Each attribute is upgraded before its text is written and stays open for write.
                attRef.UpgradeOpen();
                attRef.TextString = val;
            }

            // Returns true even when some ids were not attribute references and were skipped.
            return true;
        }

        #endregion
        #region IObjectAccessFunction メンバー

        /// <summary>
        /// 記号の位置を取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public Point3d? GetPosition(Transaction tran, Database db) 
        {
            // Returns null when the object is not a block reference, so callers must check
            // HasValue.
            BlockReference blockRef = GetBlockReference(tran, db);
            if (blockRef == null)
            {
                return null;
            }

            return blockRef.Position;
        }

        /// <summary>
        /// 記号の位置を移動
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool SetPosition(Transaction tran, Database db, Point3d pos)
        {
            BlockReference blockRef = GetBlockReference(tran, db);
            if (blockRef == null)
            {
                return false;
            }

            // 差分計算結果の設定が必要
            Vector3d mov = pos - blockRef.Position;
            // Moves by the difference from the current insertion point, then returns the block to
            // read mode so the object is left as GetBlockReference opened it.
            blockRef.UpgradeOpen();
            blockRef.TransformBy(Matrix3d.Displacement(mov));
            blockRef.DowngradeOpen();

            return true;
        }

        /// <summary>
        /// ブロック記号を取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override BlockReference GetBlockReference(Transaction tran, Database db)
        {
            // Logs an error when the object is not a BlockReference but still returns null to the
            // caller.
            BlockReference blockRef = GetDBObject(tran, db, OpenMode.ForRead) as BlockReference;
            if (blockRef == null)
            {
                LOGGER.Instance.LOGGER.Error("BlockReference取得失敗（BlockReference==null）");
            }

            return blockRef;
        }
        #endregion
    }
}
