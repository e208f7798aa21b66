/*
 * Creates and persists check-result leader annotation blocks. CreateSymbol first ensures the
 * "CheckResults" layer exists. It then inserts the block from the CheckResultLeader.dwg template
 * via CreateSymbolObjectId, moves it to the requested point, assigns the layer, and saves and
 * reloads its data. Persisted state lives in two places: the check type is kept in extended data,
 * written by CreateXData and read back through ParseXData, while LeaderText is kept in the REASON
 * attribute through SaveAttribute and LoadAttribute. AppLoad accepts only an empty version or the
 * one AppSave stamps, so data carrying any other version fails to load.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;

namespace EVNETO.PageObject
{
    /// <summary>
    /// チェック結果引き出し線注釈シンボルクラス
    /// </summary>
    public class CheckResultLeaderSymbol : Common.Symbol.Symbol
    {
        /// <summary>
        /// Builds the template path as the DWG subfolder of the project template directory and
        /// hands DwgInfoUtils.CreateSymbolFromDwg a callback that turns attribute definitions into
        /// attribute references on the inserted block. It returns the ObjectId that call produces,
        /// and reloadTemplate is passed through unchanged.
        /// </summary>
        private static ObjectId CreateSymbolObjectId(Transaction tran,
                                                     Database db,
                                                     Matrix3d cs,
                                                     bool reloadTemplate)
        {
            Common.IJEApp.SystemManager.Instance.LOGGER.Info("チェック結果注釈オブジェクト作成");

            string dwgPath = System.IO.Path.Combine(
                Common.IJEApp.SystemManager.Instance.ProjectTreeManager.GetTemplateDir(), "DWG", "CheckResultLeader.dwg");

            // The callback receives the placed block and one object id. Any id that is not an
            // attribute definition returns at once, so only definitions produce attribute
            // references.
            Action<BlockReference, ObjectId> blockRefFunc =
                new Action<BlockReference, ObjectId>(
                    (BlockReference blockReference, ObjectId objId) =>
                    {
                        // 属性定義出ない場合は属性登録を行わない
                        if (!Common.Utility.DwgInfoUtils.IsObjectClass(objId, typeof(AttributeDefinition)))
                        {
                            return;
                        }

                        // The as-cast is a second guard after the class check; if the object does
                        // not open as an AttributeDefinition, the id is skipped instead of
                        // dereferencing null.
                        AttributeDefinition temp = tran.GetObject(objId,
                            OpenMode.ForRead) as AttributeDefinition;

                        // 属性定義でなければ属性登録を行わない
                        if (temp == null)
                        {
                            return;
                        }

                        // 属性情報登録
                        using (AttributeReference attrRef = new AttributeReference())
                        {
                            // Passing the block's BlockTransform positions the attribute according
                            // to where and how the block reference was inserted, not at the
                            // definition's raw coordinates.
                            attrRef.SetAttributeFromBlock(temp,
                                blockReference.BlockTransform);
                            attrRef.LockPositionInBlock = false;
                            attrRef.Invisible = temp.Invisible;

                            // TAGは置き換えしない
                            attrRef.Tag = temp.Tag;

                            // 文字位置の初期位置を固定
                            attrRef.TextString = temp.TextString;
                            // Justification is forced to BottomLeft whatever the template
                            // definition uses, so the text anchor point is the same for every
                            // leader created here.
                            attrRef.Justify = AttachmentPoint.BottomLeft;

                            Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat(
                                "CheckResultLeader : tag={0}, text={1}, invisible={2}", attrRef.Tag, attrRef.TextString, attrRef.Invisible);

                            // The reference is appended to the block's attribute collection and
                            // then registered with the transaction; both steps are needed for it
                            // to be committed along with the block.
                            ObjectId attrEntId = blockReference.AttributeCollection.AppendAttribute(attrRef);

                            // トランザクション設定
                            tran.AddNewlyCreatedDBObject(attrRef, true);
                        }
                    });

            return Common.Utility.DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, dwgPath, blockRefFunc, reloadTemplate);
        }

        /// <summary>
        /// チェック結果引き出し線注釈シンボルを生成
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pageNodeId"></param>
        /// <param name="cs"></param>
        /// <param name="pos"></param>
        /// <param name="checkType"></param>
        /// <param name="reloadTemplate"></param>
        /// <returns></returns>
        public static CheckResultLeaderSymbol CreateSymbol(Transaction tran,
                                                           Database db,
                                                           long pageNodeId,
                                                           Matrix3d cs,
                                                           Point3d pos,
                                                           string checkType,
                                                           bool reloadTemplate)
        {
            Common.IJEApp.SystemManager.Instance.LOGGER.Info("チェック結果注釈シンボル作成");
            // The layer is created before the block exists, so the later Layer assignment of
            // "CheckResults" names a layer already in the database.
            Common.Utility.DwgInfoUtils.CreateLayer(tran, db, "CheckResults");

            ObjectId symbolObjectId = CreateSymbolObjectId(tran, db, cs, reloadTemplate);

            CheckResultLeaderSymbol symbol = new CheckResultLeaderSymbol(symbolObjectId, pageNodeId);
            // A null checkType is stored as an empty string, so CreateXData never writes a null
            // string for it.
            symbol.CheckType = (checkType ?? string.Empty);

            // 配置位置移動
            symbol.SetPosition(tran, db, pos);

            // レイヤ変更
            symbol.Layer = "CheckResults";

            // 拡張データセーブ
            symbol.AppSave(tran, db);
            // 拡張データロード
            symbol.AppLoad(tran, db);

            // By this point AppSave has written LeaderText (unset on a new symbol) into REASON and
            // the check type into extended data, and AppLoad has read both back into the
            // properties.
            Common.IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
                "チェック結果注釈シンボル作成終了 : handle={0}, type={1}", symbol.Handle, symbol.CheckType);
            return symbol;
        }

        /// <summary>
        /// Persisted as the second extended-data value; only code in this assembly can change it.
        /// </summary>
        public string CheckType { get; internal set; }
        /// <summary>
        /// Persisted in the block's REASON attribute rather than in extended data, and only written
        /// to the drawing when AppSave runs.
        /// </summary>
        public string LeaderText { get; set; }

        #region    Constractor

        /// <summary>
        /// Keeps only the page node id; no handle or ObjectId is passed to the base.
        /// </summary>
        public CheckResultLeaderSymbol(long pageNodeId)
        {
            _pageNodeId = pageNodeId;
        }

        public CheckResultLeaderSymbol(string handle, long pageNodeId)
            : base(handle)
        {
            _pageNodeId = pageNodeId;
        }

        public CheckResultLeaderSymbol(ObjectId objId, long pageNodeId)
            : base(objId)
        {
            _pageNodeId = pageNodeId;
        }

        #endregion Constractor

        #region IObjectAccessFunction メンバー

        /// <summary>
        ///  図枠の位置を変更
        /// 【注意】 属性位置移動は属性位置移動を行っていない為
        ///           絶対位置で指定を行う事。
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tran"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool SetPosition(Transaction tran, Database db, Point3d pos)
        {
            // Moves by the difference between the target and the current insertion point. For
            // example, a block at (10,5,0) with pos (12,8,0) is displaced by (2,3,0), which lands
            // the insertion point exactly on pos.
            BlockReference blockRef = GetBlockReference(tran, db);
            if (blockRef == null)
            {
                // Returns false without moving anything when the object does not open as a
                // BlockReference.
                return false;
            }

            // 差分計算結果の設定が必要
            Vector3d mov = pos - blockRef.Position;
            InternalMove(blockRef, mov);

            return true;
        }

        /// <summary>
        ///  ブロック図形を取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override BlockReference GetBlockReference(Transaction tran, Database db)
        {
            // Opens for read only; callers that modify the block must upgrade it first, and the
            // result is null when the object is not a BlockReference.
            return GetDBObject(tran, db, OpenMode.ForRead) as BlockReference;
        }

        #endregion

        #region IInternalFunc メンバー

        /// <summary>
        /// 移動処理
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="dr"></param>
        protected void InternalMove(BlockReference blockRef, Vector3d dr)
        {
            // Upgrade is required because GetBlockReference opens the block for read. The block is
            // left open for write afterwards.
            blockRef.UpgradeOpen();
            blockRef.TransformBy(Matrix3d.Displacement(dr));
        }

        #endregion

        public override bool AppLoad(Transaction tran, Database db)
        {
            // An invalid symbol fails before any object is opened or any version is read.
            if (!base.IsValid(db))
            {
                return false;
            }

            bool ret = false;
            DBObject obj = tran.GetObject(this.GetObjectID(db), OpenMode.ForRead);

            // An empty version and the string AppSave stamps are loaded the same way. Any other
            // value is logged as an error and makes the load fail.
            string ver = GetVersion(obj);
            switch (ver)
            {
                case "":               // 最初のバージョン
                case "2015122001": // 現在のバージョン
                    ret = InternalAppLoad(tran, db);
                    break;

                default:
                    Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", ver);
                    return false;
            }

            return ret;
        }

        /// <summary>
        /// Reads extended data first and only then copies attribute values; if the extended data
        /// does not belong to this symbol, no attribute is read.
        /// </summary>
        private bool InternalAppLoad(Transaction tran, Database db)
        {
            // オブジェクト取得
            DBObject obj = tran.GetObject(this.GetObjectID(db), OpenMode.ForRead);

            if (!LoadExtendedData(obj))
            {
                return false;
            }

            // Every attribute of the block is passed to LoadAttribute, which acts only on the
            // REASON tag.
            foreach (AttributeReference attrRef in GetAttributeList(obj))
            {
                LoadAttribute(attrRef);
            }

            return true;
        }

        private bool LoadExtendedData(DBObject obj)
        {
            // The object must be recognised as this symbol type on a BlockReference. The class
            // name is then used as the application name, which matches the name CreateXData
            // registers.
            if (!IsThisSymbol(obj, typeof(BlockReference)))
            {
                return false;
            }

            return base.InternalAppLoad(obj, this.GetType().Name);
        }

        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // Index 0 is the application name, the first value CreateXData adds, and is ignored.
            // Index 1 is the check type. Other indexes are ignored and the method always returns
            // true.
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    // チェック種別
                    this.CheckType = Common.Utility.XDataUtility.GetXDataValue(value, string.Empty);
                    break;
            }

            return true;
        }

        public override bool AppSave(Transaction tran, Database db)
        {
            // The version is set before InternalAppSave so that the stamp written is the one
            // AppLoad accepts.
            CurrentVersion = "2015122001";

            // Attributes are written before the extended data; each one is opened for write only
            // for the duration of SaveAttribute.
            foreach (AttributeReference attr in GetAttributeList(tran, db))
            {
                // セーブ用オブジェクトはデータ書き換えの為に書き込み可能にする必要がある
                attr.UpgradeOpen();
                SaveAttribute(attr);
                // The attribute is returned to read mode once its text has been written.
                attr.DowngradeOpen();
            }

            // The method's result is whatever the base save of the extended data returns.
            return InternalAppSave(tran, db, CreateXData());
        }

        /// <summary>
        /// AppSave用の拡張データリストを作成
        ///   継承先で拡張する場合はオーバーライドする
        /// </summary>
        /// <returns></returns>
        protected override ResultBuffer CreateXData()
        {
            // The order of the Add calls fixes the indexes that ParseXData expects: 0 is the
            // application name and 1 is the check type.
            ResultBuffer rb = new ResultBuffer();

            // RXClass名登録
            Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, this.GetType().Name);

            // チェック種別
            Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, this.CheckType);

            return rb;
        }

        #region 属性の属性値設定（実データ設定）

        private void LoadAttribute(AttributeReference attrRef)
        {
            // Tags are compared case-sensitively, and only REASON is mapped.
            string key = attrRef.Tag;

            switch (key)
            {
                case "REASON":
                    this.LeaderText = attrRef.TextString;
                    break;

                default:
                    // ありえない
                    Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat(
                        "対象外のTag : {0} => {1}", attrRef.Tag, attrRef.TextString);
                    // Tags other than REASON are only logged at debug level and leave LeaderText
                    // unchanged.
                    break;
            }
        }

        #endregion // 属性の属性値設定（実データ設定）

        #region 属性の属性値取得（拡張データ取得）

        private void SaveAttribute(AttributeReference attrRef)
        {
            string key = attrRef.Tag;

            switch (key)
            {
                case "REASON":
                    // Overwrites the REASON text with LeaderText; attributes with other tags keep
                    // their text.
                    attrRef.TextString = this.LeaderText;
                    break;

                default:
                    // ありえない
                    Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat(
                        "対象外のTag : {0} => {1}", attrRef.Tag, attrRef.TextString);
                    break;
            }
        }

        #endregion // 属性の属性値取得（実データ取得）

        #region Private Field

        /// <summary>
        ///  ページノードＩＤ
        /// </summary>
        private readonly long _pageNodeId;

        #endregion Private Field

    }
}
