/*
 * Wraps one block reference in a drawing database, found by handle or ObjectId and tagged with a
 * page node id, and caches its insertion point, its TAG/LOCATION/MAKER/CATALOGNO attribute texts
 * and the extended data (group type, parent flag, category, option) read through
 * PageSymbolXDataIO. AppLoad reads the stored version, then loads the extended data and, only if
 * that succeeds, the attributes. AppSave stamps the newest version and writes a buffer built by
 * CreateXData from GetXData. Attribute setters change the block first and update a cached property
 * only when a matching attribute was found, and the move and transform helpers shift the block and
 * the cached Position by the same matrix. Derived classes must override IsCircuitSymbol, IsDevice
 * and IsWireElement, because the base versions throw and both ToString and SetAttributeFields call
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Newtonsoft.Json;

namespace EVNETO.PageObject {
    /// <summary>
    /// 中間ファイル図記号
    /// </summary>
    public class PageSymbol: EVNETO.Common.Symbol.Symbol {
        /// <summary>
        /// Set only by SetXData and written back by GetXData, so it round-trips through the
        /// extended data and is otherwise left at its default.
        /// </summary>
        protected SymbolGroupType symbolGroupType;

        /// <summary>
        /// Cached insertion point, filled when attributes are loaded from the block and shifted by
        /// every transform applied through this object; GetPosition returns it without re-reading
        /// the drawing.
        /// </summary>
        protected Point3d Position;

        /// <summary>
        /// Round-tripped through the extended data; stays empty until SetXData runs.
        /// </summary>
        public string Option { get; set; } = string.Empty;
        /// <summary>
        /// Only the identity is set here; the attribute-backed properties and extended data stay at
        /// their defaults until AppLoad or CopyXDataFrom fills them.
        /// </summary>
        public PageSymbol(string handle, long pageNodeId) : base(handle) {
            this.PageNodeId = pageNodeId;
        }

        public PageSymbol(ObjectId objId, long pageNodeId) : base(objId) {
            this.PageNodeId = pageNodeId;
        }

        /// <summary>
        /// 中間ファイルシンボルに対して識別用IDを設定します。
        /// </summary>
        /// <remarks>
        /// AppSaveに使用。
        /// </remarks>
        public long PageNodeId { get; private set; }

        /// <summary>
        /// タグを取得します。
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// ロケーションを取得します。
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// 親符号かどうかを取得します。
        /// </summary>
        public bool IsParent { get; private set; } = false;

        /// <summary>
        /// 分類を取得します。
        /// </summary>
        public string Category { get; private set; }

        /// <summary>
        /// メーカーを取得します。
        /// </summary>
        public string Maker { get; private set; }

        /// <summary>
        /// 形式を取得します。
        /// </summary>
        public string CatalogNo { get; private set; }
        /// <summary>
        /// 記号種別
        /// </summary>
        public PageSymbolXDataIO.SymbolKind SymbolKind {
            // Compares Category with each enum member name, ignoring case, and returns the first
            // match. A null or unmatched Category falls back to Circuit; for example,
            // string.Compare(null, "Circuit", true) is non-zero, so the loop ends without a match
            // and Circuit is returned.
            get {
                var ret = PageSymbolXDataIO.SymbolKind.Circuit;
                foreach (PageSymbolXDataIO.SymbolKind kind in Enum.GetValues(typeof(PageSymbolXDataIO.SymbolKind))) {
                    if (string.Compare(this.Category, kind.ToString(), true) == 0) {
                        ret = kind;
                        break;
                    }
                }
                return ret;
            }
        }


        /// <summary>
        /// タグを設定します。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="tag"></param>
        /// <returns>成功したら <c>true</c>、失敗したら <c>false</c></returns>
        public bool SetTag(Transaction tran, Database db, String tag) {
            // Null becomes an empty string, so after a successful call both the attribute text and
            // the cached Tag are non-null.
            var tagStr = tag ?? "";
            var isSet = this.SetAttribute(tran, db, "TAG", tagStr);

            // SetAttribute reports true whenever the block has a TAG attribute, even if its text
            // already equalled the value. The cache therefore changes only when the block really
            // carries that attribute.
            if (isSet == true) {
                this.Tag = tagStr;
            }

            return isSet;
        }

        /// <summary>
        /// ロケーションを設定します。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="loc"></param>
        /// <returns>成功したら <c>true</c>、失敗したら <c>false</c></returns>
        public bool SetLocation(Transaction tran, Database db, String loc) {
            // Same rule as SetTag: null becomes empty, and the cached Location follows the block
            // only when a LOCATION attribute exists.
            var locStr = loc ?? "";
            var isSet = this.SetAttribute(tran, db, "LOCATION", locStr);

            if (isSet == true) {
                this.Location = locStr;
            }

            return isSet;
        }

        /// <summary>
        /// データベース内のデータから属性のデータを読み込む
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        private void LoadAttributes(Transaction tran, Database db) {
            // A null or erased id returns quietly and leaves every cached value as it was.
            ObjectId objID = this.GetObjectID(db);
            if (objID.IsNull == true || objID.IsErased == true) {
                return;
            }

            DBObject dbObj = tran.GetObject(objID, OpenMode.ForRead);
            LoadAttributes(dbObj);
        }

        /// <summary>
        /// DwgObject_BlockRererenceから属性のデータを読み込む
        /// </summary>
        /// <param name="obj"></param>
        private void LoadAttributes(DBObject obj) {
            // Any object that is not a BlockReference leaves the cached values unchanged.
            if (obj == null) {
                return;
            }
            BlockReference dwg = obj as BlockReference;
            if (dwg == null) {
                return;
            }

            // データ設定
            this.Position = dwg.Position;

            // A separate transaction is started on the object's own database to open the attribute
            // references. It only reads, and it is disposed without a Commit call.
            using (Transaction tra = obj.Database.TransactionManager.StartTransaction()) {
                foreach (ObjectId attID in dwg.AttributeCollection) {
                    AttributeReference attRef = tra.GetObject(attID, OpenMode.ForRead) as AttributeReference;
                    if (attRef == null) {
                        continue;
                    }
                    // Tags are matched exactly and case-sensitively, and other attributes are
                    // ignored. If a tag appears twice, the last one read wins. Category is not
                    // read here; it comes only from the extended data.
                    switch (attRef.Tag) {
                    case "TAG":
                        this.Tag = attRef.TextString;
                        break;
                    case "LOCATION":
                        this.Location = attRef.TextString;
                        break;
                    case "MAKER":
                        this.Maker = attRef.TextString;
                        break;
                    case "CATALOGNO":
                        this.CatalogNo = attRef.TextString;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 拡張データを設定します。
        /// </summary>
        /// <param name="xData">拡張データ</param>
        protected virtual void SetXData(PageSymbolXDataIO xData) {
            // Virtual so derived types can pick up extra fields. Whatever an override reads must
            // also be written by the matching GetXData override, or the values will not survive a
            // save and load.
            this.symbolGroupType = xData.GetSymbolGroupType();
            this.IsParent = xData.IsParent();
            this.Category = xData.GetCategory();

            this.Option = xData.GetOption();
        }

        /// <summary>
        /// 拡張データを取得します。
        /// </summary>
        /// <returns>シンボルの拡張情報</returns>
        public virtual PageSymbolXDataIO GetXData() {
            // The buffer object is built with this symbol's CurrentVersion and the runtime type as
            // app name. LoadResultBuffer later rejects any buffer whose app name differs from this
            // object's runtime type name.
            var xData = new PageSymbolXDataIO(this.CurrentVersion);
            xData.SetAppName(this.GetType());
            xData.SetSymbolGroupType(this.symbolGroupType);
            xData.SetParent(this.IsParent);
            xData.SetCategory(this.Category);

            xData.SetOption(this.Option);

            return xData;
        }

        /// <summary>
        /// 他のシンボルから拡張データの情報をコピーします。
        /// </summary>
        /// <param name="src">拡張データをコピーしたいシンボル</param>
        public void CopyXDataFrom(PageSymbol src) {
            // Goes through src.GetXData, so extra fields written by a derived source are included,
            // and this object's SetXData decides what is kept. Attributes, Position and PageNodeId
            // are not copied.
            this.SetXData(xData: src.GetXData());
        }

        /// <summary>
        /// PageSymbolXDataIOから拡張データの情報をコピーします。
        /// </summary>
        /// <param name="xData">拡張データ</param>
        public void CopyXDataFrom(PageSymbolXDataIO xData) {
            this.SetXData(xData: xData);
        }

        /// <summary>
        /// ResultBufferから拡張データの情報をコピーします。
        /// </summary>
        /// <param name="buffer"></param>
        private Boolean LoadResultBuffer(ResultBuffer buffer) {
            // Returns false for a null buffer, an unreadable buffer or an app name mismatch.
            // Because SetXData runs only after all three checks pass, a failed load leaves the
            // previous extended values intact.
            if (buffer == null) {
                return false;
            }
            PageSymbolXDataIO xData = new PageSymbolXDataIO(this.CurrentVersion);
            if (xData.ReadBuffer(buffer) == false) {
                return false;
            }
            // The check uses the runtime type name, so data saved by one symbol class is not
            // accepted by an instance of another class, including the base class.
            if (xData.GetAppName() != this.GetType().Name) {
                return false;
            }

            this.SetXData(xData: xData);
            return true;
        }

        /// <summary>
        /// データベースから拡張データの読み込み
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        private Boolean LoadExtendedData(Transaction tran, Database db) {
            // An empty handle fails before any database lookup is attempted.
            if (this.Handle.Length <= 0) {
                return false;
            }
            var objID = this.GetObjectID(db);
            if (objID.IsNull == true || objID.IsErased == true) {
                return false;
            }

            DBObject dbObj = tran.GetObject(objID, OpenMode.ForRead);
            return this.LoadExtendedData(dbObj);
        }

        /// <summary>
        /// データベースから拡張データの読み込み
        /// </summary>
        /// <param name="obj"></param>
        private Boolean LoadExtendedData(DBObject obj) {
            // An object without extended data counts as a failed load, which makes AppLoad return
            // false.
            if (obj == null || obj.XData == null) {
                return false;
            }
            return LoadResultBuffer(obj.XData);
        }

        /// <summary>
        /// 拡張データの保存
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        private Boolean SaveExtendedData(Transaction tran, Database db) {
            // The buffer is rebuilt from current state on every save, so changes made through
            // SetXData or CopyXDataFrom are written on the next AppSave.
            return base.InternalAppSave(tran, db, this.CreateXData());
        }


        /// <summary>
        /// Built from GetXData, so derived overrides of GetXData decide what ends up in the saved
        /// buffer.
        /// </summary>
        protected override ResultBuffer CreateXData() {
            var xData = this.GetXData();
            var buffer = new ResultBuffer();
            xData.WriteBuffer(buffer, true);
            return buffer;
        }

        /// <summary>
        /// 図面に配置されているデータから変数を読み出す。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool AppLoad(Transaction tran, Database db) {
            // IsValid is checked before GetObject so the lookup below never runs for an invalid
            // id.
            if (this.IsValid(db) == false) {
                return false;
            }

            DBObject obj = tran.GetObject(this.GetObjectID(db), Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead);
            // The version stored on the object selects the path. The three accepted versions
            // currently load identically: extended data first, then attributes. If the extended
            // data fails, the attributes are not read at all.
            string version = GetVersion(obj);
            switch (version) {
            case "":
                // CurrentVersion is assigned before loading because LoadResultBuffer builds its
                // PageSymbolXDataIO with this value.
                this.CurrentVersion = version;
                if (this.LoadExtendedData(obj) == false) {
                    return false;
                }
                this.LoadAttributes(obj);
                break;
            case "2015060501":
                this.CurrentVersion = version;
                if (this.LoadExtendedData(obj) == false) {
                    return false;
                }
                this.LoadAttributes(obj);
                break;
            case "2015071701":
                this.CurrentVersion = version;
                if (this.LoadExtendedData(obj) == false) {
                    return false;
                }
                this.LoadAttributes(obj);
                break;
            default:
                // An unrecognised version is logged and rejected, and CurrentVersion keeps
                // whatever value it had before the call.
                SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 図面にデータベースに値を保存する
        /// </summary>
        /// 
        /// <remarks>
        /// ResultBufferからの読み込み処理を書いているのでオーバーライドで。。。
        /// </remarks>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool AppSave(Transaction tran, Database db) {
            // The version is always stamped to the last one AppLoad accepts, so a symbol loaded at
            // an older version is written back at this one.
            this.CurrentVersion = "2015071701";
            return this.SaveExtendedData(tran, db);
        }

        /// <summary>
        /// The base version always throws. ToString and SetAttributeFields call it, so every
        /// concrete symbol class must override it.
        /// </summary>
        public virtual bool IsCircuitSymbol() {
            // 派生クラスでオーバーライドステキ
            throw new System.NotImplementedException("IsCircuitSymbolメソッドはオーバーライドする必要有り");
        }
        
        public virtual bool IsDevice() {
            // 派生クラスでオーバーライドステキ
            throw new System.NotImplementedException("IsDeviceメソッドはオーバーライドする必要有り");
        }

        public virtual bool IsWireElement() {
            // 派生クラスでオーバーライドステキ
            throw new System.NotImplementedException("IsWireElementメソッドはオーバーライドする必要有り");
        }

        /// <summary>
        /// SymbolGroupTypeを取得
        /// </summary>
        /// <returns></returns>
        public SymbolGroupType GetSymbolGroupType() {
            return this.symbolGroupType;
        }
        

        /// <summary>
        /// 属性値を設定する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="keyValuePairs"></param>
        /// <returns>成功したら <c>true</c>、失敗したら <c>false</c></returns>
        public bool SetAttributes(Transaction tran, Database db, IDictionary<string, string> keyValuePairs) {
            // An empty dictionary returns false without opening the block.
            if (keyValuePairs.Count <= 0) {
                return false;
            }

            BlockReference blk = this.GetBlockReference(tran, db);
            if (blk == null) {
                return false;
            }

            bool isSet = false;
            // isSet becomes true as soon as any tag matches, even if the text is unchanged. Keys
            // are looked up through the dictionary's own comparer, so case sensitivity follows
            // whatever comparer the caller built.
            foreach (ObjectId attId in blk.AttributeCollection) {
                AttributeReference attRef = tran.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                if (attRef == null) {
                    continue;
                }

                if (keyValuePairs.ContainsKey(attRef.Tag) == true) {
                    isSet = true;
                    string setValue = keyValuePairs[attRef.Tag];
                    // Equal text is skipped, so the attribute is opened for write only when its
                    // value actually changes.
                    if(attRef.TextString == setValue) {
                        continue;
                    }

                    // The write goes through the caller's transaction and takes effect only when
                    // that transaction is committed.
                    attRef.UpgradeOpen();
                    attRef.TextString = setValue;
                }
            }

            return isSet;
        }

        /// <summary>
        /// 属性値を設定する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetAttribute(Transaction tran, Database db, string key, string value) {
            // Single-key wrapper; the result follows the same true-if-matched rule as
            // SetAttributes.
            var dic = new Dictionary<string, string>();
            dic.Add(key, value);
            return this.SetAttributes(tran, db, dic);
        }

        /// <summary>
        /// ブロック名を取得する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public string GetBlockName(Transaction tran, Database db) {
            // Returns null both for a null id and when no block reference can be obtained.
            var objID = this.GetObjectID(db);
            if (objID.IsNull) return null;

            string blkName = null;

            BlockReference blk = this.GetBlockReference(tran, db);
            if (blk != null) {
                blkName = blk.Name;
            }

            return blkName;
        }

        /// <summary>
        /// 配置範囲を取得する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public Extents3d? GetBounds(Transaction tran, Database db) {
            // Explodes the block into separate entity copies and unions the extents of the visible
            // curves only, so text, attributes and hidden parts do not count. For example, lines
            // spanning (0,0)-(1,1) and (2,0)-(3,2) give (0,0)-(3,2). The result is null when no
            // visible curve exists.
            var objID = this.GetObjectID(db);
            if (objID.IsNull) return null;

            Extents3d? ret = null;
            BlockReference blk = this.GetBlockReference(tran, db);
            if (blk != null) {
                DBObjectCollection objCollection = new DBObjectCollection();
                blk.Explode(objCollection);
                foreach (var element in objCollection.OfType<Entity>()) {
                    if (element.Visible == true && element is Curve) {
                        Extents3d bound = element.GeometricExtents;

                        if (ret.HasValue) {
                            // AddExtents grows the new bound to include the running total, and the
                            // result then replaces ret.
                            bound.AddExtents(ret.Value);
                        }
                        ret = bound;
                    }
                    // Each exploded copy is disposed, whether or not it was measured, because
                    // these copies are not part of the database.
                    element.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// 作図部分のバウンディングを取得します
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db">中間ファイル</param>
        /// <returns>バウンディングボックス</returns>
        public Extents3d? GetFigureBounds(Transaction tran, Database db) {
            // Unlike GetBounds, this measures the whole reference with GeometryExtentsBestFit, so
            // attributes and non-curve parts are included.
            var objID = this.GetObjectID(db);
            if (objID.IsNull) return null;
            BlockReference dwgBlock = this.GetBlockReference(tran, db);
            if (dwgBlock == null) {
                return null;
            }
            return dwgBlock.GeometryExtentsBestFit();
        }

        /// <summary>
        /// 記号の移動
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pos">移動先の座標</param>
        /// <returns></returns>
        public bool SetPosition(Transaction tran, Database db, Point3d pos) {
            BlockReference blk = this.GetBlockReference(tran, db);
            if (blk == null) {
                return false;
            }

            // The offset is taken from the block's live position, not the cached one. For example,
            // a block at (10,5,0) moved to (12,5,0) gives dr (2,0,0), and the cached Position
            // shifts by the same (2,0,0).
            Vector3d dr = pos - blk.Position;

            this.TransformBy(blockRef: blk, mat: Matrix3d.Displacement(dr));

            return true;
        }

        /// <summary>
        /// 記号を移動
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="dr">移動量</param>
        /// <returns>true:成功、false:失敗</returns>
        public bool Move(Transaction tran, Database db, Vector3d dr) {
            // Relative move; it shares the private TransformBy with SetPosition, so the block and
            // the cached Position stay in step.
            BlockReference blk = this.GetBlockReference(tran, db);
            if (blk == null) {
                return false;
            }
            
            this.TransformBy(blockRef: blk, mat: Matrix3d.Displacement(dr));

            return true;
        }

        /// <summary>
        /// 属性の値を変更する。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="items"></param>
        /// <param name="isSort"></param>
        /// <returns></returns>
        public bool SetAttributeFields(Transaction tran, Database db, IDictionary<string, AttributeField> items, bool isSort = false) {
            // An empty map returns false before the block is opened.
            if (items.Count <= 0) {
                return false;
            }

            bool isSet = false;

            //※同じエンティティで2つのブロックオブジェクトが生成されるので後始末しっかりと
            using (BlockReference dwgBlock = this.GetBlockReference(tran, db)) {
                if (dwgBlock == null) {
                    return false;
                }

                // Maps text style names to ids, keeping the first id seen for each name. A field
                // whose TextStyle is not in this map keeps the attribute's current style.
                var styleTab = tran.GetObject(db.TextStyleTableId, OpenMode.ForRead) as SymbolTable;
                var styleDic = new Dictionary<string, ObjectId>();
                if (styleTab != null) {
                    foreach (ObjectId styleId in styleTab) {
                        SymbolTableRecord rec = tran.GetObject(styleId, OpenMode.ForRead) as SymbolTableRecord;
                        if (rec != null) {
                            if (styleDic.ContainsKey(rec.Name) == false) {
                                styleDic.Add(rec.Name, styleId);
                            }
                        }
                    }
                }

                // 属性変更時、TOPとBOTTOM位置調整除外する属性をリスト化
                var excludeList = new List<string> { "POINT", "TERMINAL" };

                // 記号の挿入位置を取得
                var symBound = dwgBlock.Position;

                // 属性のバウンディング情報
                var attrPoss = new List<AttrPackText>();

                // Each attribute whose tag is a key gets its text, visibility, layer, optional
                // height and style from the field. Attributes not excluded by IsExcludeTag are
                // also recorded for top alignment.
                foreach (ObjectId attId in dwgBlock.AttributeCollection) {
                    AttributeReference attRef = tran.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (attRef == null) {
                        continue;
                    }

                    if (items.ContainsKey(attRef.Tag) == true) {
                        isSet = true;
                        
                        // 集合の要素を当てて変更したい場合もあるのでまとめて管理
                        var field = items[attRef.Tag];
                        attRef.UpgradeOpen();
                        attRef.TextString = field.TextString;
                        // IsDisplay false hides the attribute, and true shows it.
                        attRef.Invisible = !field.IsDisplay;
                        attRef.Layer = field.Layer;
                        // A field without a Height leaves the attribute's current height
                        // unchanged.
                        if (field.Height.HasValue) {
                            attRef.Height = field.Height.Value;
                        }
                        if (styleDic.ContainsKey(field.TextStyle)) {
                            attRef.TextStyleId = styleDic[field.TextStyle];
                        }
                        var isExcludeTag = this.IsExcludeTag(excludeList, attRef.Tag);

                        // The values recorded are those after the update, together with the
                        // block's insertion point, for the top-alignment step.
                        if (isExcludeTag == false) {
                            attrPoss.Add(
                                new AttrPackText(
                                    attRef.TextString,
                                    attRef.Invisible,
                                    attRef.AlignmentPoint,
                                    attRef.ObjectId,
                                    attRef.Tag,
                                    symBound
                                    )
                                );
                        }
                    }
                }

                // 記号のオブジェクトを参照
                StyleSymbol styleSymbol = WorkDbTool.GetStyleSymbol(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, this.PageNodeId);

                // TOP位置調整フラグ
                var isTopped = styleSymbol.Topped;

                // 記号かつTOP位置調整フラグが真の場合処理
                if (this.IsCircuitSymbol() == true && isTopped == true) {
                    // BOTTOM基準値を設定
                    var attrDefPoss = this.GetAttrPackTextsAttrDefs(tran, dwgBlock, items, excludeList);
                    // Alignment runs only when the symbol reports itself as a circuit symbol and
                    // its style has Topped set. It receives positions derived from the attribute
                    // definitions alongside the updated references.
                    this.TopJustificationProcess(tran, db, attrDefPoss, attrPoss);
                }
            }

            // True when any tag matched, whether or not top alignment was performed.
            return isSet;
        }

        /// <summary>
        /// 属性値を整数で取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        public int? GetAttributeAsInt(Transaction tran, Database db, string attrName) {
            // Returns the first attribute with this name whose text parses as an integer. For
            // example, texts "A1" then "12" give 12, and null is returned if none parse.
            var atts = this.GetAttribute(tran, db, attrName);
            foreach (var att in atts) {
                int ret;
                if (int.TryParse(att.TextString, out ret) == true) {
                    return ret;
                }
            }
            return null;
        }
        

        /// <summary>
        /// 記号に設定されている属性情報を辞書で取得する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetAttributeDictionary(Transaction tr, Database db, bool forDatabaseRecord = false) {
            // Empty tags are skipped, and a repeated tag keeps the last value read.
            var dic = new Dictionary<string, string>();
            var atts = this.GetAttributeList(tr, db);
            foreach (var att in atts) {
                if (string.IsNullOrEmpty(att.Tag) == false) {
                    dic[att.Tag] = att.TextString;
                }
            }

            // For database records this removes the common attributes and any key exactly eight
            // characters long that starts with POINT. For example, "POINT001" is removed while
            // "POINT1" and "POINT0001" stay. Keys are gathered into a list first so that the
            // dictionary is not changed while it is being enumerated.
            if (forDatabaseRecord == true) {
                var keys = new List<string> { "TAG", "LOCATION", "MAKER", "CATALOGNO" };
                foreach (var k in dic.Keys) {
                    if (k.Length == "POINT".Length + 3 && k.StartsWith("POINT")) {
                        keys.Add(k);
                    }
                }
                // 共通の属性情報はデータベース内に格納しない
                keys.ForEach((k) => {
                    dic.Remove(k);
                });
            }
            return dic;
        }

        /// <summary>
        /// 属性値をJson形式で取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public string GetAttributesAsJson(Transaction tran, Database db, Func<string, string, bool> enableAttr = null, Dictionary<string, string> dic = null) {
            // A caller-supplied dictionary is filled in place, and its existing entries win over
            // attribute values. Among the attributes, the first occurrence of a tag wins, unlike
            // GetAttributeDictionary. enableAttr, when given, filters on tag and text.
            if (dic == null) {
                dic = new Dictionary<string, string>();
            }
            var atts = this.GetAttributeList(tran, db);
            foreach (var att in atts) {
                if (enableAttr == null || enableAttr(att.Tag, att.TextString)) {
                    if (dic.ContainsKey(att.Tag) == false) {
                        dic.Add(att.Tag, att.TextString);
                    }
                }
            }
            // Serialised without indentation, for example {"TAG":"X1","LOCATION":"L2"}.
            return JsonConvert.SerializeObject(dic, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 記号の座標を取得
        /// </summary>
        /// <returns></returns>
        public Point3d GetPosition() {
            // Returns the cached value, which stays at the default point until attributes have
            // been loaded from the block or a transform has been applied.
            return this.Position;
        }

        /// <summary>
        /// 記号の中心位置を取得する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool GetCenterPosition(Transaction tr, Database db, out Point3d pt) {
            // pt is set to the default point first so the out value is defined on every failure
            // path.
            pt = new Point3d();
            var blk = tr.GetObject(this.GetObjectID(db), OpenMode.ForRead) as BlockReference;
            if (blk == null) {
                return false;
            }

            Extents3d? ext = null;
            try {
                // A failure while measuring is logged as a warning and reported as false rather
                // than thrown.
                ext = blk.GeometryExtentsBestFit();
            }
            catch (Exception ex) {
                SystemManager.Instance.LOGGER.Warn(ex.ToString());
            }
            if (!ext.HasValue) {
                return false;
            }

            // Midpoint of the extents; for example, min (0,0,0) and max (4,2,0) give (2,1,0).
            pt = ext.Value.MinPoint + (ext.Value.MaxPoint - ext.Value.MinPoint) / 2;
            return true;
        }

        /// <summary>
        /// 記号の移動
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="mat">変換行列</param>
        /// <returns></returns>
        public bool TransformBy(Transaction tran, Database db, Matrix3d mat) {
            // Public form that looks up the block and then delegates to the private overload, so
            // the cached Position is updated too.
            BlockReference blk = this.GetBlockReference(tran, db);
            if (blk == null) {
                return false;
            }

            this.TransformBy(blk, mat);

            return true;
        }

        /// <summary>
        /// 記号の移動
        /// </summary>
        /// <param name="blockRef"></param>
        /// <param name="mat">変換行列</param>
        private void TransformBy(BlockReference blockRef, Matrix3d mat) {
            // The block is upgraded to write before it is transformed. The cached Position is
            // transformed by the same matrix, so a rotation or scale moves the cached point just
            // as it moves the block's insertion point.
            blockRef.UpgradeOpen();
            blockRef.TransformBy(mat);
            this.Position = this.Position.TransformBy(mat);
        }

        /// <summary>
        /// デバッグ用に文字列化
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Calls the three virtual predicates, so it works only on classes that override all of
            // them.
            return string.Format(
                this.GetType().Name
                + "[Handle={0},IsCircuitSymbol={1},IsDevice={2},IsWireElement={3},SymbolGroupType={4}]",
                this.Handle,
                this.IsCircuitSymbol(),
                this.IsDevice(),
                this.IsWireElement(),
                this.symbolGroupType
            );
        }
    }
}
