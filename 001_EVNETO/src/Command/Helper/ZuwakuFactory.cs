using System;
using System.Collections.Generic;
using System.Linq;

using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.Page;
using EVNETO.ProjectObject;
using EVNETO.PageObject;
using Exception = System.Exception;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 図枠ファクトリークラス。
    /// </summary>
    public class ZuwakuFactory
    {
        #region フィールド
        // タイトルブロック情報リスト。
        private Dictionary<string, TitleBlockInfo> _dicTitleBlock = new Dictionary<string, TitleBlockInfo>();
        // 保存するページをNodeオブジェクト。
        private PageNode _page;
        // 図枠パス。
        private string _zuwakuPath = "";
        // 図枠情報。
        private ZuwakuInfo _zuwaku;
        /// <summary>
        /// 図枠の矩形ポインタ。
        /// 左下から反時計回りに並べる。
        /// </summary>
        private List<Point3d> _aryRect = new List<Point3d>();
        /// <summary>
        /// 隅の長さ。
        /// </summary>
        private const double cornerLength = 10.0;
        /// <summary>
        /// アドレス文字定義（初期値）。
        /// </summary>
        private const string addressTextAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// カウンタ初期値。
        /// </summary>
        private int _addressTextCounter = 0;
        #endregion

        #region 列挙型
        /// <summary>
        /// ピッチ方向。
        /// </summary>
        public enum PitchType : int
        {
            /// <summary>
            /// Horizontal measures a label's distance along X, and when several texts form one
            /// label it orders them by Y.
            /// </summary>
            Horizontal = 0,
            /// <summary>
            /// Vertical measures a label's distance along Y, and orders joined texts by X from
            /// right to left.
            /// </summary>
            Vertical = 1,
        }
        #endregion

        #region 静的メソッド
        /// <summary>
        /// 図段階のロック状態を戻すメソッド。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="isLock"></param>
        public static void SetLayerLock(Transaction tr, Database db, bool isLock)
        {
            // Locks or unlocks the "Zuwaku" layer as a whole. The frame-reading methods below
            // unlock it before their search and lock it again afterwards.
            DwgInfoUtils.SetLayerLock(tr, db, "Zuwaku", isLock);
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 図枠作成。
        /// </summary>
        /// <param name="zuwakuInfo"></param>
        /// <returns></returns>
        public bool Create(Transaction tr, Database db, ZuwakuInfo zuwakuInfo)
        {
            // Any exception, including the ArgumentException for a non-positive inner size, is
            // logged and turned into a false result. Whatever was drawn before the failure stays
            // in tr, so the caller decides whether to commit.
            try
            {
                // Kept in a field because CreateOutline, CreateCorner, the address helpers and
                // CreateText all read it rather than receiving it as a parameter.
                _zuwaku = zuwakuInfo;
                // ログ。
                SystemManager.Instance.LOGGER.DebugFormat(
                    "図枠作成" +
                    "[横={0}]" +
                    "[縦={1}]" +
                    "[マージン：Top={2} / Bottom={3} / Left={4} / Right={5}]" +
                    "[アドレス線種類={6}]" +
                    "[列：種類={7} / 個数={8} / 距離={9} / 均等={10}]" +
                    "[行：種類={11} / 個数={12} / 距離={13} / 均等={14}]" +
                    "[不使用番号数={15}]" +
                    "[不使用英字数={16}]",
                    _zuwaku.PaperWidth, _zuwaku.PaperHeight,
                    _zuwaku.MarginTop, _zuwaku.MarginBottom, _zuwaku.MarginLeft, _zuwaku.MarginRight,
                    _zuwaku.AddressLine, 
                    _zuwaku.ColNumberFlg, _zuwaku.ColCount, _zuwaku.AddressWidth, _zuwaku.SelectCountTypeCol,
                    _zuwaku.RowNumberFlg, _zuwaku.RowCount, _zuwaku.AddressHeigh, _zuwaku.SelectCountTypeRow,
                    _zuwaku.NoAddressNumber.Count(), _zuwaku.NoAddressString.Count());
                // 計算用。
                double w = _zuwaku.PaperWidth - _zuwaku.MarginLeft - _zuwaku.MarginRight;
                // w and h are the drawable size inside the margins. For example, paper 420 by 297
                // with margins of 10 on every side gives 400 by 277. If either is zero or below,
                // or equals zero within MathUtility's tolerance, creation stops before anything is
                // drawn.
                double h = _zuwaku.PaperHeight - _zuwaku.MarginTop - _zuwaku.MarginBottom;
                // 矩形の有効性チェック。
                if (w <= 0 || MathUtility.IsEqualRealVector(w, 0))
                {
                    // エラー処理。
                    throw new ArgumentException("用紙サイズの幅がマイナスしている。");
                }
                // 矩形の有効性チェック。
                if (h <= 0 || MathUtility.IsEqualRealVector(h, 0))
                {
                    // エラー処理。
                    throw new ArgumentException("用紙サイズの高さがマイナスしている。");
                }
                //ZuwakuのLayer作成。
                DwgInfoUtils.CreateLayer(tr, db, "Zuwaku");

                // 矩形のポイント設定。
                _aryRect.Add(new Point3d(_zuwaku.MarginLeft, _zuwaku.MarginBottom, 0));
                // Corners are stored counter-clockwise from bottom-left. Index 0 is bottom-left, 1
                // is bottom-right (this line), 2 is top-right and 3 is top-left; the address
                // helpers select corners by these indices.
                _aryRect.Add(new Point3d(_zuwaku.PaperWidth - _zuwaku.MarginRight, _zuwaku.MarginBottom, 0));
                // Index 2, the top-right inner corner, where the last top column cell and the
                // first right row cell meet.
                _aryRect.Add(new Point3d(_zuwaku.PaperWidth - _zuwaku.MarginRight, _zuwaku.PaperHeight - _zuwaku.MarginTop, 0));
                // Index 3 is the top-left inner corner, which also becomes BasePoint; with the 420
                // by 297 example it is (10, 287).
                _aryRect.Add(new Point3d(_zuwaku.MarginLeft, _zuwaku.PaperHeight - _zuwaku.MarginTop, 0));
                // 基準点からの点を算出。
                _zuwaku.BasePoint = _aryRect[3];
                // 外枠。
                CreateOutline(tr, db);
                // 隅の印。
                CreateCorner(tr, db);
                // アドレス列作成。
                CreateAddressLine(tr, db);
                // DictionaryにZuwaku情報を登録。
                if (!DwgDictionaryUtils.SaveZuwakuDictionary(tr, db, _zuwaku))
                {
                    // ログ。
                    SystemManager.Instance.LOGGER.Error("Dictionaryへの登録失敗。");
                    // A dictionary save failure returns false even though the outline, corners and
                    // address cells have already been drawn in tr.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // ログ。
                SystemManager.Instance.LOGGER.Error(ex);
                return false;
            }
            // Reached only after the outline, corners, address lines and dictionary save have all
            // succeeded.
            return true;
        }

        /// <summary>
        /// 図枠DWG読み込み。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public ZuwakuInfo Read(string path, out string errMsg)
        {
            // 戻り値。
            ZuwakuInfo retVal = null;
            // errMsg stays empty on success. On failure it holds a message meant for the user, and
            // the return value is null.
            errMsg = "";
            try
            {
                // The file is read into its own CadDatabase, which is disposed when the block
                // ends, so the caller's drawing is not modified by the read.
                using (CadDatabase cdb = new CadDatabase(false))
                {
                    // Any exception here, such as the file being held open elsewhere, goes to the
                    // catch below. That catch reports the file name and asks for the file to be
                    // closed.
                    cdb.ReadDwgFile(path, System.IO.FileShare.Read, true, "");
                    retVal = Read(cdb.Database);
                    // A DWG that reads correctly but has no saved frame settings gives null. This
                    // is reported as a request to pick a frame DWG rather than as a read error.
                    if (retVal == null)
                    {
                        errMsg = "図枠のDWGファイルを選択して下さい。";
                    }
                }
            }
            catch (Exception ex)
            {
                // ログ。
                SystemManager.Instance.LOGGER.Error(ex);
                errMsg = "図枠のDWGファイルが開けません。\n" + System.IO.Path.GetFileName(path) + " を開いている場合は閉じてください。";
            }
            // The result is the ZuwakuInfo loaded from the file, also left in _zuwaku by
            // Read(Database), or null.
            return retVal;
        }

        /// <summary>
        /// 図枠DWG読み込み。
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public ZuwakuInfo Read(Database db)
        {
            // Cleared first, so that a failed or empty load does not leave settings from an
            // earlier call in the field.
            _zuwaku = null;
            try
            {
                // The settings come from the dictionary that Create writes through
                // SaveZuwakuDictionary.
                _zuwaku = DwgDictionaryUtils.LoadZuwakuDictionary(db);
                if (_zuwaku == null)
                {
                    return null;
                }
                // Path records which file the settings came from, taken from the database's own
                // file name.
                _zuwaku.Path = db.Filename;
            }
            catch (Exception ex)
            {
                // ログ。
                SystemManager.Instance.LOGGER.Error(ex);
                return null;
            }
            return _zuwaku;
        }

        /// <summary>
        /// 図枠挿入。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="cs"></param>
        /// <param name="pageNode"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public ZuwakuSymbol Insert(Transaction tr, Database db, Matrix3d cs, PageNode pageNode, string path)
        {
            // null is returned for a file without settings, for a page without a project, and for
            // any exception during insertion.
            ZuwakuSymbol retVal = null;
            try
            {
                // ZuwakuInfo取得。
                string errMsg;
                // Read also assigns _zuwaku, so this assignment keeps the same object.
                _zuwaku = Read(path, out errMsg);
                if (_zuwaku == null)
                {
                    // Without saved settings nothing is inserted and the layer lock is not
                    // changed.
                    return null;
                }
                // 初期設定。
                init(pageNode, path);
                // 取得したデータをコールバックで渡す。
                Action<BlockReference, ObjectId> actBlock = (BlockReference blockReference, ObjectId id) =>
                {
                    // 対象のオブジェクトを取得する。
                    if (DwgInfoUtils.IsObjectClass(id, typeof(Xline)))
                    {
                        // The callback handles each object by type, together with the new block
                        // reference. For an Xline it builds a Separator; if that loads, a
                        // separator is drawn at the Separator's base point and direction on layer
                        // "Separate" and the Xline is deleted. If it does not load, the Xline is
                        // left as it is.
                        Separator sep = new Separator(id);
                        if (sep.AppLoad(tr, db))
                        {
                            // Layer "Separate" is made non-plotting and is unlocked only while the
                            // separator is drawn. The finally block locks it again even if drawing
                            // throws.
                            ObjectId layerId = DwgInfoUtils.CreateLayer(tr, db, "Separate");
                            LayerTableRecord layer = tr.GetObject(layerId, OpenMode.ForWrite) as LayerTableRecord;
                            if (layer != null)
                            {
                                try
                                {
                                    // Check Plot -> Off。
                                    layer.IsPlottable = false;
                                    layer.IsLocked = false;
                                    Separator.CreateSeparator(tr, db, sep.BasePoint, sep.IsHorizontal);
                                }
                                finally
                                {
                                    // Check Lock -> On。
                                    layer.IsLocked = true;
                                }
                            }
                            // Delete XLine。
                            sep.Delete();
                            sep.AppSave(tr, db);
                        }
                        // Xlines never become attributes, so the callback stops here whether or
                        // not the separator was made.
                        return;
                    }

                    // Only attribute definitions continue past this point. All other entity types
                    // are passed over without change.
                    if (!DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                    {
                        return;
                    }

                    // ゾーン符号にタイトルブロック情報を付加。
                    AttributeDefinition def = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                    // The new reference takes its position through the block transform, and copies
                    // text style, visibility, tag and default text from the definition.
                    using (AttributeReference attributeReference = new AttributeReference())
                    {
                        attributeReference.SetAttributeFromBlock(def, blockReference.BlockTransform);
                        attributeReference.LockPositionInBlock = false;
                        attributeReference.TextStyleId = def.TextStyleId;
                        attributeReference.Invisible = def.Invisible;
                        attributeReference.Tag = def.Tag;
                        attributeReference.TextString = def.TextString;
                        // A value collected by init replaces the default text only when the tag
                        // matches and the value is not null or empty. For example, a tag whose
                        // collected value is "P-1" shows "P-1", while an empty collected value
                        // keeps the definition's own text.
                        if (_dicTitleBlock.ContainsKey(def.Tag))
                        {
                            string str = _dicTitleBlock[def.Tag].TextString;
                            // 文字列がセットされている場合にタイトルブロックの情報を書き換え。
                            if (!string.IsNullOrEmpty(str))
                            {
                                // 属性を変更。
                                attributeReference.TextString = str;
                            }
                        }
                        // ゾーン符号作成。
                        ObjectId aId = blockReference.AttributeCollection.AppendAttribute(attributeReference);
                        // Registers the new attribute with the transaction so that it is committed
                        // together with tr.
                        tr.AddNewlyCreatedDBObject(attributeReference, true);
                    }
                };

                // 図枠図面ファイルを取得し、挿入。
                ObjectId symbolId = DwgInfoUtils.CreateSymbolFromDwg(tr, db, cs, _zuwakuPath, actBlock, true);

                // データベースから図枠情報を取得する。
                retVal = new ZuwakuSymbol(symbolId);
                // The wrapper takes the settings read from the file and is placed on layer
                // "Zuwaku", the same layer the Create drawing uses.
                retVal.Info = _zuwaku;
                retVal.Layer = "Zuwaku";
                // 属性値更新。
                retVal.AppSave(tr, db);
                // The wrapper is saved to the database and immediately loaded again, so that it
                // reflects what was stored.
                retVal.AppLoad(tr, db);
            }
            catch (Exception ex)
            {
                // ログ。
                SystemManager.Instance.LOGGER.Error(ex);
                return null;
            }
            // 正常終了。
            if (retVal != null) 
            {
                // The "Zuwaku" layer is locked only after a successful insertion. On the null
                // paths it keeps whatever lock state it had before.
                SetLayerLock(tr, db, true);
            }
            // The wrapper is returned to the caller, which can later use UpateAttribute on it to
            // refresh its attribute texts.
            return retVal;
        }

        /// <summary>
        /// 属性値を更新。
        /// </summary>
        /// <returns></returns>
        public bool UpateAttribute(Transaction tr, Database db, ZuwakuSymbol zuwaku, PageNode pageNode, ProjectNode projNode)
        {
            // Without a page there is nothing to fill, so the result is false. Otherwise the
            // result is true unless an exception escapes from a call made outside SetPageValue's
            // logging.
            if (pageNode == null) return false;

            // tagValues maps tags to texts. Fixed page fields and per-page attributes are added
            // first, project values are merged in afterwards, and all of them are written to the
            // frame's attributes at the end.
            TitleBlockFactory factory = new TitleBlockFactory();
            Dictionary<string, string> tagValues = new Dictionary<string, string>();

            // 取得したデータをコールバックで渡す。
            Action<TitleBlockInfo, int> actDef = (TitleBlockInfo att, int idx) =>
            {
                string str = "";
                // idx is the position of the attribute's prompt in factory.AryPageInfo, as found
                // by SetPageValue. A value of -1, or any index above 5, adds nothing.
                switch (idx)
                {
                    case 0: // ページ名。
                        str = pageNode.Name;
                        break;
                    case 1: // 縮尺(分子)。
                        str = pageNode.ScaleNumerator.ToString();
                        break;
                    case 2: // 縮尺(分母)。
                        str = pageNode.ScaleDenominator.ToString();
                        break;
                    case 3: // ページ番号。
                        str = pageNode.PageNumber.ToString();
                        break;
                    case 4: // 図名概要。
                        str = pageNode.Description;
                        break;
                    case 5: // 図番号。
                        str = pageNode.Location;
                        break;
                    default:
                        return;
                }
                // Page values are stored even when empty, so the merge below can tell an empty
                // page value from a missing one.
                tagValues[att.Tag] = str;
            };

            // For custom page attributes, idx counts through GetPageAttr's results and indexes
            // InfoList in that same order.
            Action<TitleBlockInfo, int> actAtt = (TitleBlockInfo att, int idx) =>
            {
                // ページの属性を取得する。
                AttributeReference[] aryAttributeReference =
                    zuwaku.GetAttributeList(tr, db).ToArray();
                foreach (AttributeReference attRef in aryAttributeReference)
                {
                    // Stored inside the loop, so the value is recorded only when the frame has at
                    // least one attribute.
                    tagValues[att.Tag] = pageNode.Info.InfoList[idx];
                    // A matching attribute is written at once and the scan stops. Non-matching
                    // references are disposed as the scan passes them.
                    if (attRef.Tag == att.Tag)
                    {
                        attRef.UpgradeOpen();
                        attRef.TextString = pageNode.Info.InfoList[idx];
                        attRef.DowngradeOpen();
                        // 更新が終わったらループ終了。
                        break;
                    }
                    attRef.Dispose();
                }
            };

            // SetPageValue catches and logs its own exceptions, so a failure there leaves
            // tagValues partly filled and this method carries on.
            SetPageValue(factory, pageNode, actDef, actAtt);

            // データッベースに登録されている属性項目を取得して更新する。
            Dictionary<string, string> dicProj = new Dictionary<string, string>();
            // Project values are collected only when a project is given. With a null projNode,
            // only page values are written.
            if (projNode != null)
            {
                foreach (TitleBlockInfo dat in factory.GetProjectAttrDefault())
                {
                    // The position of the default attribute's prompt in AryProjectInfo chooses the
                    // project field: 0 is the name, 1 the standard and 2 the description. Any
                    // other position is skipped.
                    int idx = factory.AryProjectInfo.FindIndex(delegate(object[] val) { return val[1].ToString() == dat.Prompt; });
                    string str = null;
                    switch (idx)
                    {
                        case 0:
                            str = projNode.Name;
                            break;
                        case 1:
                            str = projNode.Standard;
                            break;
                        case 2:
                            str = projNode.Description;
                            break;
                        default:
                            continue;
                    }
                    dicProj[dat.Tag] = str;
                }
                // Custom project attributes take InfoList entries in the order that GetProjectAttr
                // returns them.
                int cnt = 0;
                // プロジェクトの属性を取得する。
                foreach (TitleBlockInfo att in factory.GetProjectAttr(projNode.Info.InfoID))
                {
                    dicProj[att.Tag] = projNode.Info.InfoList[cnt++];
                }
            }

            // プロジェクトからページ名を取得する。
            foreach (var entry in dicProj)
            {
                // ページの属性にあった場合はページを優先。
                if (tagValues.ContainsKey(entry.Key))
                {
                    // A page value wins for a shared tag unless it is null or empty. For example,
                    // an empty page value and a project value "A-10" for the same tag result in
                    // "A-10". Tags known only to the project are added as they are.
                    string str = tagValues[entry.Key];
                    if (string.IsNullOrEmpty(str)) 
                    {
                        tagValues[entry.Key] = entry.Value;
                    }
                }
                else
                {
                    tagValues[entry.Key] = entry.Value;
                }
            }

            // ページの属性を取得する。
            AttributeReference[] aryAttributeReference =
                zuwaku.GetAttributeList(tr, db).ToArray();
            // Every frame attribute whose tag has a collected value is overwritten. Attributes
            // with other tags keep their current text.
            foreach (AttributeReference attRef in aryAttributeReference)
            {
                string str = null;
                if (tagValues.TryGetValue(attRef.Tag, out str))
                {
                    // Opened for write only around the assignment and returned to read mode right
                    // afterwards.
                    attRef.UpgradeOpen();
                    attRef.TextString = str;
                    attRef.DowngradeOpen();
                }
            }
            return true;
        }

        /// <summary>
        /// ゾーン作図情報を削除する。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        public void DeleteEntity(Transaction tr, Database db, Editor ed)
        {
            // Selects every entity carrying extended data registered under the ZuwakuEntitySymbol
            // type name. This is how CreateLine and CreateText tag the outline, corner marks,
            // ticks and labels.
            TypedValue[] aryTypedVal = new TypedValue[] { 
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(ZuwakuEntitySymbol).Name) 
            };
            SelectionFilter selFilter = new SelectionFilter(aryTypedVal);
            PromptSelectionResult selRes = ed.SelectAll(selFilter);
            // If nothing matches or the selection does not succeed, nothing is deleted.
            if (selRes.Status == PromptStatus.OK)
            {
                // 全図枠ポインターを取得する。
                ObjectId[] aryObjId = selRes.Value.GetObjectIds();
                foreach (ObjectId objId in aryObjId)
                {
                    // Each entity is deleted through its wrapper, and the wrapper is then saved in
                    // tr.
                    ZuwakuEntitySymbol zone = new ZuwakuEntitySymbol(objId);
                    // オブジェクト削除。
                    zone.Delete();
                    // 属性値更新。
                    zone.AppSave(tr, db);
                }
            }
        }

        /// <summary>
        /// 全図枠を取得する。
        /// </summary>
        /// <returns></returns>
        public IList<ZuwakuSymbol> GetAllZuwaku(Database db, Editor ed)
        {
            List<ZuwakuSymbol> lstZuwakuDef = new List<ZuwakuSymbol>();
            // Runs the Transaction overload inside a transaction of its own and commits it. The
            // returned wrappers are used after that transaction has ended.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                lstZuwakuDef.AddRange(GetAllZuwaku(tr, db, ed));
                tr.Commit();
            }
            return lstZuwakuDef;
        }

        /// <summary>
        /// 全図枠を取得する。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        public IList<ZuwakuSymbol> GetAllZuwaku(Transaction tr, Database db, Editor ed)
        {
            // The layer is unlocked for the search and locked again at the end, whether or not any
            // frame was found.
            List<ZuwakuSymbol> lstZuwakuDef = new List<ZuwakuSymbol>();
            // ロック状態を戻す。
            SetLayerLock(tr, db, false);
            // Frames are found by extended data registered under the ZuwakuSymbol type name.
            TypedValue[] aryTypedVal = new TypedValue[] { 
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(ZuwakuSymbol).Name) 
            };
            SelectionFilter selFilter = new SelectionFilter(aryTypedVal);
            PromptSelectionResult selRes = ed.SelectAll(selFilter);
            if (selRes.Status == PromptStatus.OK)
            {
                // 全図枠ポインターを取得する。
                ObjectId[] aryObjId = selRes.Value.GetObjectIds();
                foreach (ObjectId objId in aryObjId)
                {
                    ZuwakuSymbol zuwaku = new ZuwakuSymbol(objId);
                    // Only entities whose ZuwakuSymbol wrapper loads successfully are returned.
                    if (zuwaku.AppLoad(tr, db))
                    {
                        lstZuwakuDef.Add(zuwaku);
                    }
                }
            }
            // ロック状態を戻す。
            SetLayerLock(tr, db, true);
            return lstZuwakuDef;
        }

        /// <summary>
        /// 全図枠を取得する。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IList<ZuwakuSymbol> GetAllZuwaku(Transaction tr, Database db)
        {
            // ロック状態を戻す。
            SetLayerLock(tr, db, false);
            // Needs no Editor: it walks model space and tries every block reference, keeping those
            // whose wrapper loads. This is what lets the CadDatabase overload of GetZuwakuAttrAll
            // find frames.
            List<ZuwakuSymbol> lstZuwakuDef = new List<ZuwakuSymbol>();
            // ToList reads the whole model-space sequence before any wrapper is loaded.
            IList<Entity> lstEntity = DwgInfoUtils.IterateModelSpace(tr, db, true).ToList();
            foreach (Entity ent in lstEntity)
            {
                if (ent is BlockReference)
                {
                    ZuwakuSymbol zuwaku = new ZuwakuSymbol(ent.ObjectId);
                    if (zuwaku.AppLoad(tr, db))
                    {
                        lstZuwakuDef.Add(zuwaku);
                    }
                }
            }
            // ロック状態を戻す。
            SetLayerLock(tr, db, true);
            // The layer has already been locked again here, so callers that need it unlocked must
            // unlock it themselves, as GetZuwakuAttrAll does.
            return lstZuwakuDef;
        }

        /// <summary>
        /// 全図枠の属性を取得する(固定属性含む)。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="ed"></param>
        public List<TitleBlockInfo> GetZuwakuAttrAll(Transaction tr, Database db, Editor ed)
        {
            List<TitleBlockInfo> lstTitleBlock = new List<TitleBlockInfo>();
            // 図枠全ての取得。
            TypedValue[] aryTypedVal = new TypedValue[] 
            { 
                new TypedValue((int)DxfCode.Start, "INSERT"),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(ZuwakuSymbol).Name)
            };
            // The filter combines the INSERT entity type with the ZuwakuSymbol application name,
            // so only block references tagged that way match.
            SelectionFilter selFilter = new SelectionFilter(aryTypedVal);
            PromptSelectionResult selRes = ed.SelectAll(selFilter);
            // The layer is unlocked and locked again only when the selection found something.
            if (selRes.Status == PromptStatus.OK)
            {
                // ロック状態を戻す。
                SetLayerLock(tr, db, false);
                // 全図枠IDを取得する。
                ObjectId[] ids = selRes.Value.GetObjectIds();
                lstTitleBlock.AddRange(this.GetZuwakuAttr(tr, db, ids));
                // ロック状態を戻す。
                SetLayerLock(tr, db, true);
            }
            return lstTitleBlock;
        }

        /// <summary>
        /// 全図枠の属性を取得する(固定属性含む)。
        /// </summary>
        /// <param name="tr"></param>
        public List<TitleBlockInfo> GetZuwakuAttrAll(Transaction tr, CadDatabase db)
        {
            // Frames are found through GetAllZuwaku(tr, db.Database), which itself locks the layer
            // at its end, and their ids are then taken from each wrapper.
            List<TitleBlockInfo> lstTitleBlock = new List<TitleBlockInfo>();
            // 全図枠ポインター。
            ObjectId[] ids = GetAllZuwaku(tr, db.Database).Select(x => x.GetObjectID(db.Database)).ToArray();
            // With no frames the result stays empty and the layer lock is not touched again.
            if (ids.Count() > 0)
            {
                // ロック状態を戻す。
                SetLayerLock(tr, db.Database, false);
                lstTitleBlock.AddRange(this.GetZuwakuAttr(tr, db.Database, ids));
                // ロック状態を戻す。
                SetLayerLock(tr, db.Database, true);
            }
            return lstTitleBlock;
        }

        /// <summary>
        /// 図枠符号を取得する。
        /// </summary>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        private List<TitleBlockInfo> GetZuwakuAttr(Transaction tr, Database db, ObjectId[] objectIds)
        {
            // Tags are unique in the result. The first attribute seen with a tag is kept, in frame
            // order and then attribute order, and later ones with the same tag produce only a
            // debug log line. For example, two frames that both have the same tag give one entry,
            // taken from the first frame.
            List<TitleBlockInfo> lstTitleBlock = new List<TitleBlockInfo>();
            foreach (ObjectId objId in objectIds)
            {
                ZuwakuSymbol ent = new ZuwakuSymbol(objId);
                // Ids whose wrapper does not load are skipped without logging.
                if (ent.AppLoad(tr, db))
                {
                    AttributeReference[] aryAttrRef = ent.GetAttributeList(tr, db).ToArray();
                    foreach (AttributeReference attRef in aryAttrRef)
                    {
                        TitleBlockInfo attTitle = new TitleBlockInfo(attRef);
                        // Exists scans the whole list, so each check costs time in proportion to
                        // the number of tags collected so far.
                        if (lstTitleBlock.Exists(
                            delegate(TitleBlockInfo val)
                            {
                                return
                                    val.Tag == attTitle.Tag;
                            }))
                        {
                            // エラー出力。
                            SystemManager.Instance.LOGGER.DebugFormat("属性名に重複がありました。[{0}]", attTitle.Tag);
                        }
                        else
                        {
                            lstTitleBlock.Add(attTitle);
                        }
                    }
                }
            }
            return lstTitleBlock;
        }

        /// <summary>
        /// 既存のゾーン指示系から、アドレスサイズを算出する。
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="ext">対象領域</param>
        /// <param name="pitchH">横方向のピッチ</param>
        /// <param name="pitchV">縦方向のピッチ</param>
        /// <param name="idsH">算出対象の横方向の符号</param>
        /// <param name="idsV">算出対象の縦方向の符号</param>
        /// <returns>ゾーン情報</returns>
        public static ZuwakuInfo CalcurateAddress(Transaction tr, Extents3d ext, double pitchH, double pitchV, IList<ObjectId> idsH, IList<ObjectId> idsV)
        {
            // The extents become the paper size with no margins, and BasePoint is their top-left
            // corner. For example, extents (0,0) to (420,297) give a 420 by 297 sheet with
            // BasePoint (0,297).
            ZuwakuInfo zuwaku = new ZuwakuInfo();
            zuwaku.PaperWidth = ext.MaxPoint.X - ext.MinPoint.X;
            zuwaku.PaperHeight = ext.MaxPoint.Y - ext.MinPoint.Y;
            // The result always uses row-and-column addressing, even when one of the id lists is
            // empty.
            zuwaku.AddressLine = ZuwakuInfo.AddressLineType.RowCol;
            zuwaku.AddressWidth = pitchH;
            zuwaku.AddressHeigh = pitchV;
            zuwaku.BasePoint = new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0f);
            // 横方向の符号を計算。
            if (idsH.Count > 0)
            {
                // Each label found raises ColCount by one and adds its name, so the column count
                // equals the number of labels CalcurateAddressLine reports.
                CalcurateAddressLine(tr, zuwaku.BasePoint, pitchH, zuwaku.PaperWidth, idsH, PitchType.Horizontal, (val) =>
                {
                    // X軸の個数を加算。
                    zuwaku.ColCount++;
                    // Vectorに追加。
                    zuwaku.AddAddressColName(val);
                });
            }
            else
            {
                // With no column labels, one column spans the whole width.
                zuwaku.AddressWidth = zuwaku.PaperWidth;
            }
            // 縦方向の符号を計算。
            if (idsV.Count > 0)
            {
                // Rows are handled the same way, with label distance measured along Y from the top
                // edge.
                CalcurateAddressLine(tr, zuwaku.BasePoint, pitchV, zuwaku.PaperHeight, idsV, PitchType.Vertical, (val) =>
                {
                    // Y軸の個数を加算。
                    zuwaku.RowCount++;
                    // Vectorに追加。
                    zuwaku.AddAddressRowName(val);
                });
            }
            else
            {
                // With no row labels, one row spans the whole height.
                zuwaku.AddressHeigh = zuwaku.PaperHeight;
            }
            return zuwaku;
        }

        /// <summary>
        /// 図枠DWGファイルの選択。
        /// </summary>
        /// <param name="dwgPath"></param>
        /// <returns></returns>
        public string OpenFileDialog(string dwgPath)
        {
            // 図枠DWGファイルの選択。
            string path = "";
            // リモートファイルを転送しない。
            Valrolio.Quavirel.Windows.OpenFileDialog.OpenFileDialogFlags flags =
                Valrolio.Quavirel.Windows.OpenFileDialog.OpenFileDialogFlags.DoNotTransferRemoteFiles;
            // ダイアログのパラメータ設定。
            Valrolio.Quavirel.Windows.OpenFileDialog dialog =
                new Valrolio.Quavirel.Windows.OpenFileDialog(
                    "図枠DWGファイルの選択",
                    dwgPath,
                    "dwg;dwt",
                    "Select File",
                    flags);
            // Only an OK result returns a path. A cancelled dialog returns an empty string, which
            // callers must check for.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 正常終了。
                path = dialog.Filename;
            }
            return path;
        }

        /// <summary>
        /// アドレス線座標から、アドレスサイズを算出する。
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="ptBase">算出基準座標</param>
        /// <param name="pitch">ピッチ</param>
        /// <param name="maxLen">算出基準サイズ</param>
        /// <param name="ids">算出対象のアドレス線</param>
        /// <param name="type">Horizontal:横方向の符号算出、Vertical:縦方向の符号算出</param>
        /// <param name="act">コールバックメソッド</param>
        private static void CalcurateAddressLine(Transaction tr, Point3d ptBase, double pitch, double maxLen, IList<ObjectId> ids, PitchType type, Action<string> act)
        {
            // アドレス線個数。
            int cnt = 0;
            // 符号取得。
            foreach (string addressNo in GetAddress(tr, ptBase, ids, type))
            {
                // コールバック。
                act.Invoke(addressNo);
                // The label is reported before the limit test, so the label whose running total
                // first passes maxLen is still reported, and then the loop stops. For example,
                // pitch 50 and maxLen 120 give totals of 50, 100 and 150, so three labels. With
                // maxLen 150 the third total equals the limit, so a fourth label is also reported
                // if one exists.
                cnt++;
                // 算出基準を超えたらループを抜ける。
                double valmax = pitch * cnt;
                // 一致判定。
                if (valmax > maxLen && !MathUtility.IsEqualRealPoint(valmax, maxLen)) { break; }
            }
        }

        /// <summary>
        /// Holds one label group. Distance is the offset of the first text placed in the group, and
        /// AryText holds every text that joined it, with its position.
        /// </summary>
        private class PointText
        {
            public double Distance = 0f;
            public List<KeyValuePair<Point3d, string>> AryText = new List<KeyValuePair<Point3d, string>>();

            public PointText() { }

            /// <summary>
            /// Starts a group from its first text.
            /// </summary>
            public PointText(double dist, Point3d pt, string text) 
            {
                this.Distance = dist;
                this.AryText.Add(new KeyValuePair<Point3d, string>(pt, text));
            }

            /// <summary>
            /// Joins the group's texts in position order: bottom to top by Y for Horizontal, right
            /// to left by X for Vertical. For example, in a horizontal group "A" at y=5 and "1" at
            /// y=2 give "1A". Sort reorders AryText in place.
            /// </summary>
            public string GetSortedString(PitchType type)
            {
                string str = "";
                if (type == PitchType.Horizontal)
                {
                    // Y座標でソート。
                    this.AryText.Sort(
                        delegate(KeyValuePair<Point3d, string> r1, KeyValuePair<Point3d, string> r2)
                        {
                            return r1.Key.Y.CompareTo(r2.Key.Y);
                        }
                    );
                }
                else
                {
                    // X座標でソート。
                    this.AryText.Sort(
                        delegate(KeyValuePair<Point3d, string> r1, KeyValuePair<Point3d, string> r2)
                        {
                            // Comparing r2 with r1 gives descending X, which is why vertical
                            // groups read from right to left.
                            return r2.Key.X.CompareTo(r1.Key.X);
                        }
                    );
                }
                foreach (var pair in AryText)
                {
                    // Plain concatenation with no separator between texts.
                    str += pair.Value;
                }
                return str;
            }
        }

        /// <summary>
        /// Groups text objects into labels by their distance from pt along one axis, then yields
        /// the labels nearest first. All grouping is finished before the first yield, but none of
        /// it runs until the caller starts enumerating.
        /// </summary>
        private static IEnumerable<string> GetAddress(Transaction tr, Point3d pt, IList<ObjectId> ids, PitchType type)
        {
            // 方向べクトル。
            Vector3d vect = type == PitchType.Horizontal ? Vector3d.XAxis : Vector3d.YAxis;
            List<PointText> ary = new List<PointText>();
            foreach (ObjectId id in ids)
            {
                // Objects that are neither DBText nor MText keep empty text and are skipped below.
                double distance = 0;
                string text = "";
                Point3d textPt = Point3d.Origin;
                DBText obj = tr.GetObject(id, OpenMode.ForRead) as DBText;
                if (obj != null)
                {
                    text = obj.TextString;
                    // The distance is the absolute projection on the chosen axis, so texts on
                    // either side of pt at the same offset join one label. For example, horizontal
                    // with pt.X=10 and a text at X=35 gives 25.
                    textPt = obj.Position;
                    // 基準線から線座標までの距離。
                    distance = Math.Abs(vect.DotProduct(textPt - pt));
                }
                else
                {
                    MText obj2 = tr.GetObject(id, OpenMode.ForRead) as MText;
                    if (obj2 != null)
                    {
                        // MText contributes its Text property and its Location point.
                        text = obj2.Text;
                        textPt = obj2.Location;
                        // 基準線から線座標までの距離。
                        distance = Math.Abs(vect.DotProduct(textPt - pt));
                    }
                }
                // Empty strings are not grouped.
                if (!string.IsNullOrEmpty(text))
                {
                    KeyValuePair<Point3d, string> pair = new KeyValuePair<Point3d, string>(textPt, text);
                    // 検索文字列を作成。
                    int idx = ary.FindIndex(
                        delegate(PointText r)
                        {
                            // 誤差を少し考慮。
                            return Math.Abs(r.Distance - distance) < 1.0;
                        }
                    );
                    // A text joins the first group whose first distance is within 1.0 of its own.
                    // For example, offsets 25.0 and 25.6 share a group, while 26.4 starts a new
                    // one because it is 1.4 from 25.0.
                    if (idx >= 0)
                    {
                        PointText pt1 = ary[idx];
                        ary[idx].AryText.Add(pair);
                    }
                    else
                    {
                        ary.Add(new PointText(distance, pair.Key, pair.Value));
                    }
                }
            }

            // 距離によるソート。
            ary.Sort(
                delegate(PointText r1, PointText r2)
                {
                    // 小さい順に並べる。
                    return r1.Distance.CompareTo(r2.Distance);
                }
            );

            // Ascending distance puts the label nearest the base point first, which
            // CalcurateAddress treats as the first column or row.
            foreach (var o in ary)
            {
                yield return o.GetSortedString(type);
            }
        }

        /// <summary>
        /// 外枠作成。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        private void CreateOutline(Transaction tr, Database db)
        {
            // Draws max-1 sides between consecutive points and then the closing side, which makes
            // four lines for the four points Create adds.
            int max = _aryRect.Count;
            // 矩形内座標リストの個数分ループ。
            for (int i = 0; i < max - 1; i++)
            {
                // Each side goes through CreateLine, so it is tagged for DeleteEntity.
                CreateLine(tr, db, _aryRect[i], _aryRect[i + 1]);
            }
            // 矩形の始めと終わりをつなぐ。
            CreateLine(tr, db, _aryRect[max - 1], _aryRect[0]);
        }

        /// <summary>
        /// 隅の印（L字）の作図。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        private void CreateCorner(Transaction tr, Database db)
        {
            // 縦辺の部分を既定数下げる。
            Vector3d vect = new Vector3d(cornerLength, 0, 0);

            // 匿名関数で作図する。
            Action<Point3d> act = (pt) => 
            {
                // 直線作図。
                CreateLine(tr, db, pt, pt + vect);
                // 有角または縦辺を算出。
                vect = vect.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                // 直線作図。
                CreateLine(tr, db, pt, pt + vect);
            };

            // 左下。
            act(Point3d.Origin);
            // 右下。
            act(new Point3d(_zuwaku.PaperWidth, 0, 0));
            // 右上。
            act(new Point3d(_zuwaku.PaperWidth, _zuwaku.PaperHeight, 0));
            // 左上。
            act(new Point3d(0, _zuwaku.PaperHeight, 0));
        }

        /// <summary>
        /// アドレス列の印の作図。
        /// </summary>
        private void CreateAddressLine(Transaction tr, Database db)
        {
            // アドレス線作図。
            ZuwakuInfo.AddressLineType type = _zuwaku.AddressLine;
            // RowCol draws rows first and then columns, and each direction restarts the label
            // counter. Any other type draws no address cells.
            switch (type)
            {
                case ZuwakuInfo.AddressLineType.RowCol: 
                    // 縦方向作図。
                    CreateAddressLineRow(tr, db);
                    // 横方向作図。
                    CreateAddressLineCol(tr, db);
                    break;
                case ZuwakuInfo.AddressLineType.Row:
                    // 縦方向作図。
                    this.CreateAddressLineRow(tr, db);
                    break;
                case ZuwakuInfo.AddressLineType.Col:
                    // 横方向作図。
                    this.CreateAddressLineCol(tr, db);
                    break;
                default: 
                    break;
            }
        }

        /// <summary>
        /// アドレス列座標処理。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        private void AddressActionRow(Transaction tr, Database db, Action<Point3d, bool> actText, Action<Point3d, Point3d> actLine)
        {
            // 左側から右側に進む。
            Vector3d vectLine1 = new Vector3d(-_zuwaku.MarginLeft, 0.0, 0.0); // 左側の線の出力長さ
            // Row labels go in the left and right margins. vectLine1 reaches from the inner left
            // edge out to the paper edge, vectLine2 from the inner right edge outward, and the
            // pitch steps down by AddressHeigh.
            Vector3d vectLine2 = new Vector3d(_zuwaku.MarginRight, 0.0, 0.0); // 右側の線の出力長さ
            Vector3d vectYow = new Vector3d(0.0, -_zuwaku.AddressHeigh, 0.0); // 高さ指定。
            // Restarting at zero makes row labels begin at A or at 1.
            _addressTextCounter = 0;
            // Without row addressing, one cell spans the whole side and gets a single label on
            // each side.
            int nCnt = 1;
            ZuwakuInfo.AddressLineType type = _zuwaku.AddressLine;
            if (type == ZuwakuInfo.AddressLineType.RowCol || type == ZuwakuInfo.AddressLineType.Row)
            {
                // A RowCount of 0 or 1 draws no ticks and only the first label on each side.
                nCnt = _zuwaku.RowCount;
            }
            // アドレス線座標を処理する。
            AddressActionLoop(tr, db, nCnt,
                new KeyValuePair<Point3d, Vector3d>(_aryRect[3], vectLine1), // 左上
                new KeyValuePair<Point3d, Vector3d>(_aryRect[2], vectLine2), // 右上
                vectYow, actText, actLine,
                _aryRect[0], _aryRect[1]);
        }

        /// <summary>
        /// アドレス列座標処理。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        private void AddressActionCol(Transaction tr, Database db, Action<Point3d, bool> actText, Action<Point3d, Point3d> actLine)
        {
            // 上部から下部に進む。
            Vector3d vectLine1 = new Vector3d(0.0, -_zuwaku.MarginBottom, 0.0); // 下側の線の出力長さ。
            // Column labels go in the top and bottom margins, stepping right by AddressWidth from
            // the top-left and bottom-left inner corners. The last cell ends at the top-right and
            // bottom-right corners.
            Vector3d vectLine2 = new Vector3d(0.0, +_zuwaku.MarginTop, 0.0); // 上側の線の出力長さ。
            Vector3d vectYow = new Vector3d(_zuwaku.AddressWidth, 0.0, 0.0); // 幅指定。
            // Restarting at zero makes column labels begin at A or at 1, independent of the row
            // labels drawn before.
            _addressTextCounter = 0;
            int nCnt = 1;
            ZuwakuInfo.AddressLineType type = _zuwaku.AddressLine;
            if (type == ZuwakuInfo.AddressLineType.RowCol || type == ZuwakuInfo.AddressLineType.Col)
            {
                nCnt = _zuwaku.ColCount; // 列の個数。
            }
            // アドレス線座標を処理する。
            AddressActionLoop(tr, db, nCnt,
                new KeyValuePair<Point3d, Vector3d>(_aryRect[3], vectLine2), // 左上
                new KeyValuePair<Point3d, Vector3d>(_aryRect[0], vectLine1), // 左下
                 vectYow, actText, actLine, 
                 _aryRect[2], _aryRect[1]);
        }

        /// <summary>
        /// アドレスループ処理。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="count"></param>
        /// <param name="pair1"></param>
        /// <param name="pair2"></param>
        /// <param name="vectPitch"></param>
        /// <param name="actText"></param>
        /// <param name="actLine"></param>
        /// <param name="ptLast1"></param>
        /// <param name="ptLast2"></param>
        private void AddressActionLoop(Transaction tr, Database db, int count,
                KeyValuePair<Point3d, Vector3d> pair1, KeyValuePair<Point3d, Vector3d> pair2,
                Vector3d vectPitch, Action<Point3d, bool> actText, Action<Point3d, Point3d> actLine,
                Point3d ptLast1, Point3d ptLast2)
        {
            // 値を初期化。
            Point3d ptStart = pair1.Key;
            // pair1 and pair2 each give a starting corner and the vector from the inner edge out
            // to the paper edge. Labels on pair1's side are passed flag true and are the ones
            // recorded as names; labels on pair2's side are passed false.
            Point3d ptEnd = pair2.Key;
            // アドレス文字用匿名関数。
            Func<Point3d, Vector3d, Point3d> actTextCenter = (pt, vectYow) =>
            {
                // A full cell's label sits half the margin outward and half a pitch along. For
                // example, top-left (10,287), MarginLeft 10 and AddressHeigh 50 give (5,262).
                return pt + vectYow / 2 + vectPitch / 2;
            };
            // アドレス文字用最後の処理匿名関数。
            Func<Point3d, Vector3d, Point3d, Point3d> actTextCenterLast = (pt, vectYow, ptlast) =>
            {
                LineSegment3d lineS = new LineSegment3d(pt, ptlast);
                // The last cell's label is centred between its start and the far inner corner, so
                // it stays centred even if the remainder differs from the pitch. For example, rows
                // from y=287 with pitch 50, four rows and inner bottom 10 put ticks at 237, 187
                // and 137, and the last label at y=73.5.
                return lineS.MidPoint + vectYow / 2;
            };
            // 文字テキスト作成。
            actText(actTextCenter(ptStart, pair1.Value), true);
            // The first cell is labelled before the loop, and the loop then draws count-1 ticks
            // per side, so count cells are labelled. A count of 0 or 1 draws one label per side
            // and no ticks.
            actText(actTextCenter(ptEnd, pair2.Value), false);
            // 符号の個数を加算。
            _addressTextCounter++;
            // カウンターの個数分ループ。
            for (int i = 0; i < count - 1; i++)
            {
                // ループ内で使用するベクトル生成。
                ptStart = ptStart + vectPitch;
                // Both sides advance by the same pitch, so opposite ticks line up.
                ptEnd = ptEnd + vectPitch;
                // 線引き。
                actLine(ptStart, ptStart + pair1.Value);
                // Each tick runs from the inner edge across the margin to the paper edge.
                actLine(ptEnd, ptEnd + pair2.Value);
                // 最終行を出力する場合は、左右に切れ目を入れる。
                if (i == (count - 2))
                {
                    // Only the final cell measures to the far corner. All earlier cells use the
                    // full pitch.
                    actText(actTextCenterLast(ptStart, pair1.Value, ptLast1), true);
                    actText(actTextCenterLast(ptEnd, pair2.Value, ptLast2), false);
                }
                else
                {
                    actText(actTextCenter(ptStart, pair1.Value), true);
                    actText(actTextCenter(ptEnd, pair2.Value), false);
                }
                // 符号の個数を加算。
                _addressTextCounter++;
            }
        }

        /// <summary>
        /// アドレス情報計算(横方向)。
        /// </summary>
        /// <returns></returns>
        private double CalcAddressInfoCol()
        {
            // Returns the inner width, divided evenly by ColCount when columns are in use. For
            // example, 420 wide with margins of 10 and 10 and four columns gives 100. A ColCount
            // of 0 gives positive infinity, since the division is done in double.
            double retVal = _zuwaku.PaperWidth - _zuwaku.MarginLeft - _zuwaku.MarginRight;
            ZuwakuInfo.AddressLineType type = _zuwaku.AddressLine;
            if (type == ZuwakuInfo.AddressLineType.RowCol || type == ZuwakuInfo.AddressLineType.Col)
            {
                // 列で均等に割る。
                retVal = retVal / _zuwaku.ColCount;
            }
            return retVal;
        }

        /// <summary>
        /// アドレス情報計算(縦方向)。
        /// </summary>
        /// <returns></returns>
        private double CalcAddressInfoRow()
        {
            // Returns the inner height, divided evenly by RowCount when rows are in use. For
            // example, 297 with margins of 10 and 10 and four rows gives 69.25.
            double retVal = _zuwaku.PaperHeight - _zuwaku.MarginTop - _zuwaku.MarginBottom;
            ZuwakuInfo.AddressLineType type = _zuwaku.AddressLine;
            if (type == ZuwakuInfo.AddressLineType.RowCol || type == ZuwakuInfo.AddressLineType.Row)
            {
                // 行で均等に割る。
                retVal = retVal / _zuwaku.RowCount;
            }
            return retVal;
        }

        /// <summary>
        /// 縦方向アドレス線の作図。
        /// </summary>
        private void CreateAddressLineRow(Transaction tr, Database db)
        {
            // ログ。
            SystemManager.Instance.LOGGER.DebugFormat(
                "縦方向アドレス線の作図");
            // アドレスサイズをクリア。
            _zuwaku.AddressRowNames = "";
            // テキスト出力用匿名関数。
            Action<Point3d, bool> actText = (pt, flg) =>
            {
                // アドレスの符号はここで作成している。
                string addressName = CreateText(tr, db, pt, true, flg);
                // 座標記録。
                if (flg) { _zuwaku.AddAddressRowName(addressName); }
                // ログ。
                SystemManager.Instance.LOGGER.DebugFormat(
                    "縦方向アドレス={0}", addressName);
            };
            
            // 線作図用匿名関数。
            Action<Point3d, Point3d> actLine = (pt1, pt2) =>
            {
                // Ticks go through CreateLine, so they carry the same tag and layer as the
                // outline.
                CreateLine(tr, db, pt1, pt2);
            };

            //アドレス線作図処理。
            AddressActionRow(tr, db, actText, actLine);
        }

        /// <summary>
        /// 横方向アドレス線の作図。
        /// </summary>
        private void CreateAddressLineCol(Transaction tr, Database db)
        {
            // ログ。
            SystemManager.Instance.LOGGER.DebugFormat(
                "横方向アドレス線の作図");
            // アドレスサイズをクリア。
            _zuwaku.AddressColNames = "";
            // テキスト出力用匿名関数。
            Action<Point3d, bool> actText = (pt, flg) =>
            {
                // アドレスの符号はここで作成している。
                string addressName = CreateText(tr, db, pt, false, flg);
                // 座標記録。
                if (flg) { _zuwaku.AddAddressColName(addressName); }
                // ログ。
                SystemManager.Instance.LOGGER.DebugFormat(
                    "横方向アドレス={0}", addressName);
            };

            // 線作図用匿名関数。
            Action<Point3d, Point3d> actLine = (pt1, pt2) =>
            {
                // 直線作図。
                CreateLine(tr, db, pt1, pt2);
            };

            //アドレス線作図処理。
            AddressActionCol(tr, db, actText, actLine);
        }

        /// <summary>
        /// テキスト作図。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        private string CreateText(Transaction tr, Database db, Point3d pt, bool isRow, bool isRowAttach)
        {
            // Returns the label it drew. isRow chooses whether RowNumberFlg or ColNumberFlg
            // decides between letters and numbers.
            string textAddress = "";
            // Exclusion lists are comma-separated, upper-cased and matched as whole entries
            // without trimming. For example, "i,o" excludes "I" and "O", but "I, O" leaves "O"
            // usable.
            string[] escapeString = _zuwaku.NoAddressString.ToUpper().Split(',');
            string[] escapeNumber = _zuwaku.NoAddressNumber.ToUpper().Split(',');
            // The label depends on _addressTextCounter, which AddressActionLoop raises once per
            // cell. Both sides of a cell call this method with the same counter; once the first
            // call has moved past excluded labels, the second call finds the same label on its
            // first try.
            Action<int> act = (modeFlg) =>
            {
                int counter = 0;
                // カウンタと該当する文字情報を取得する。
                if (modeFlg == 0)
                {
                    // 英字。
                    do{
                        // Letters wrap: a counter of 26 or more restarts at A, so the 27th cell is
                        // labelled A again.
                        if (_addressTextCounter >= addressTextAlphabet.Length)
                        {
                            _addressTextCounter = 0;
                        }
                        textAddress = addressTextAlphabet.Substring((_addressTextCounter + counter) % addressTextAlphabet.Length, 1);
                        // 除外文字判定。
                        counter++;
                        // If every letter is excluded, the attempts exceed 26 and this throws;
                        // Create catches it and returns false.
                        if (counter > addressTextAlphabet.Length)
                        {
                            throw new InvalidOperationException(
                                string.Format("アドレス文字が取得できない。不使用文字=[{0}]",
                                _zuwaku.NoAddressString));
                        }
                    } while (escapeString.Contains(textAddress));
                }
                else
                {
                    // 数字。
                    do{
                        // Numbers start at 1 and do not wrap. For example, a counter of 3 with "4"
                        // excluded skips 4 and gives 5.
                        textAddress = string.Format(@"{0}", _addressTextCounter + counter + 1);
                        // 除外文字判定。
                        counter++;
                    } while (escapeNumber.Contains(textAddress));
                }

                // カウンター加算。
                _addressTextCounter += counter - 1;
            };
            // Labels are centred on the points that AddressActionLoop computes.
            AttachmentPoint attachType = AttachmentPoint.MiddleCenter;
            // A flag value of 0 picks letters and any other value picks numbers. After act runs,
            // the counter has moved past the labels it skipped (attempts minus one): in the I,O
            // example it goes from 8 to 9, and the loop's increment then starts the next cell at
            // K.
            if (isRow)
            {
                act((int)_zuwaku.RowNumberFlg);
            }
            else
            {
                act((int)_zuwaku.ColNumberFlg);
            }

            // 作図テキスト。
            ObjectId objId = DwgInfoUtils.CreateText(tr, db, pt, textAddress, attachType);
            // The text is tagged as ZuwakuEntitySymbol on layer "Zuwaku", which is how
            // DeleteEntity later finds it.
            ZuwakuEntitySymbol ent = new ZuwakuEntitySymbol(objId);
            // プロパティ設定。
            ent.Layer = "Zuwaku";
                    
            // 拡張オブジェクトデータZone列定義情報として付加する。
            ent.AppSave(tr, db);
            // 作図した符号を返却する。
            return textAddress;
        }

        /// <summary>
        /// 線作図。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private void CreateLine(Transaction tr, Database db, Point3d start, Point3d end)
        {
            // Every line gets the same tag and layer, so DeleteEntity removes outline, corner
            // marks and ticks together with the labels.
            ObjectId objId = DwgInfoUtils.CreateLine(tr, db, start, end);
            ZuwakuEntitySymbol ent = new ZuwakuEntitySymbol(objId);
            // プロパティ設定。
            ent.Layer = "Zuwaku";

            // 拡張オブジェクトデータZone列定義情報として付加する。
            ent.AppSave(tr, db);
        }

        /// <summary>
        /// 初期設定。
        /// </summary>
        /// <param name="pageNode"></param>
        /// <param name="path"></param>
        private void init(PageNode pageNode, string path)
        {
            // ページを初期化。
            _page = pageNode;
            // 図枠パスを初期化。
            _zuwakuPath = path;
            // プロジェクトを検索する。
            EVNETO.ProjectObject.ProjectNode project = _page.Id.GetParentProjectId().GetObject() as EVNETO.ProjectObject.ProjectNode;
            // A page with no parent project makes init throw, and Insert then returns null.
            // Project values are set before page values, so a page value can replace a project
            // value with the same tag.
            if (project == null)
            {
                throw new InvalidOperationException(string.Format("ページからプロジェクトが取得できない。[{0}:{1}]", _page.Id.Id, _page.Name));
            }
            // 各種属性取得ファクトリ。
            TitleBlockFactory factory = new TitleBlockFactory();
            // プロジェクトを設定。
            SetProjectValue(factory, project);
            // ページを設定。
            SetPageValue(factory, _page);
        }

        /// <summary>
        /// プロジェクトの情報を設定する。
        /// </summary>
        /// <param name="factory">タイトルブロック情報取得ファクトリー</param>
        /// <param name="project">プロジェクト情報</param>
        private void SetProjectValue(TitleBlockFactory factory, ProjectNode project)
        {
            // Errors are logged and not rethrown, so a failure leaves _dicTitleBlock holding
            // whatever was added before it.
            try
            {
                // Default project attributes are matched to a project field by the position of
                // their prompt in AryProjectInfo: 0 is the name, 1 the standard and 2 the
                // description. Any other position is skipped.
                foreach (TitleBlockInfo dat in factory.GetProjectAttrDefault())
                {
                    // 属性検索。
                    int idx = factory.AryProjectInfo.FindIndex(
                        delegate(object[] val) { return val[1].ToString() == dat.Prompt; }
                    );
                    // プロジェクトから値を設定。
                    switch (idx)
                    {
                        case 0: 
                            // 名前。
                            dat.TextString = project.Name;
                            break;
                        case 1: 
                            // 規格。
                            dat.TextString = project.Standard; 
                            break;
                        case 2: 
                            // 図名。
                            dat.TextString = project.Description;
                            break;
                        default: 
                            continue;
                    }
                    // タイトルブロック情報値を追加する。
                    this._dicTitleBlock.Add(dat.Tag, dat);
                }
                int cnt = 0;
                // プロジェクトの属性を取得する。
                foreach (TitleBlockInfo att in factory.GetProjectAttr(project.Info.InfoID))
                {
                    // Custom project attributes take InfoList entries by position, in the order
                    // that GetProjectAttr returns them.
                    att.TextString = project.Info.InfoList[cnt++];
                    // Dictionary.Add throws on a tag that is already present; the catch then logs
                    // it, and the remaining project values are not added.
                    this._dicTitleBlock.Add(att.Tag, att);
                }
            }
            catch (Exception ex)
            {
                // ログ。
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// ページの情報を設定する。
        /// </summary>
        /// <param name="factory">タイトルブロック情報取得ファクトリー</param>
        /// <param name="page">ページ情報</param>
        private void SetPageValue(TitleBlockFactory factory, PageNode page)
        {
            // 取得したデータをコールバックで渡す。
            Action<TitleBlockInfo, int> actDef = (TitleBlockInfo att, int idx) =>
            {
                // Cases 0 to 5 take fixed page fields. An idx of -1, or any idx above 5, leaves
                // the attribute out.
                switch (idx)
                {
                    case 0: // ページ名。
                        att.TextString = page.Name;
                        break;
                    case 1: // 縮尺(分子)。
                        att.TextString = page.ScaleNumerator.ToString();
                        break;
                    case 2: // 縮尺(分母)。
                        att.TextString = page.ScaleDenominator.ToString();
                        break;
                    case 3: // ページ番号。
                        att.TextString = page.PageNumber.ToString();
                        break;
                    case 4: // 図名概要。
                        att.TextString = page.Description;
                        break;
                    case 5: // 図番号。
                        att.TextString = page.Location;
                        break;
                    default:
                        return;
                }
                // タイトルブロック情報値を追加する。
                _dicTitleBlock[att.Tag] = att;
            };

            // Custom page values that are null or empty are skipped, so a project value with the
            // same tag is kept. Indexer assignment, unlike Add in SetProjectValue, lets page
            // values replace project values.
            Action<TitleBlockInfo, int> actAtt = (TitleBlockInfo att, int idx) =>
            {
                // 値が空文字の場合は無視。
                if (string.IsNullOrEmpty(page.Info.InfoList[idx])) { return; }
                // 使用されている値。
                att.TextString = page.Info.InfoList[idx];
                // タイトルブロック情報値を追加する。
                _dicTitleBlock[att.Tag] = att;
            };

            // Runs the shared walk with these callbacks, which fill _dicTitleBlock for Insert's
            // attribute callback.
            SetPageValue(factory, page, actDef, actAtt);
        }

        /// <summary>
        /// ページの情報を設定する。
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        public void SetPageValue(TitleBlockFactory factory, BaseNode node, Action<TitleBlockInfo, int> actDef, Action<TitleBlockInfo, int> actAtt)
        {
            // Walks the default page attributes, passing each one with its prompt's index in
            // AryPageInfo (-1 when absent). It then walks the custom attributes of node.Info with
            // a running index into InfoList. Errors are logged and end the walk at that point.
            try
            {
                // データベースに登録されている属性項目を取得して更新する。
                foreach (TitleBlockInfo att in factory.GetPageAttrDefault())
                {
                    // Compares column 1 of each AryPageInfo row, as a string, with the attribute's
                    // prompt.
                    int idx = factory.AryPageInfo.FindIndex(
                        delegate(object[] val) { return val[1].ToString() == att.Prompt; }
                    );
                    // ページの属性ブロックから値を取得して更新する。
                    actDef(att, idx);
                }
                // cnt relies on GetPageAttr returning attributes in the same order as InfoList.
                int cnt = 0;
                // ページの属性を取得する。
                foreach (TitleBlockInfo att in factory.GetPageAttr(node.Info))
                {
                    // ページからブロック属性値を上書きする。
                    actAtt(att, cnt++);
                }
            }
            catch (Exception ex)
            {
                // ログ。
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }
        #endregion
    }
}
