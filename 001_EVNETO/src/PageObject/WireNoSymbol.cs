/*
 * Represents a wire-number symbol placed as a block reference, with its numbering style kept in a
 * StyleLineNumber object that most properties read and write through. CreateSymbol makes the
 * block, fills the fields and position, then calls AppSave and AppLoad so the stored data and the
 * fields agree. AppSave writes the attributes, rescales the block so its text matches the style's
 * text height, and stores extended data holding the number, wire-number type and format. AppLoad
 * checks the data version, reads the attributes back and restores type and format. CopyFrom copies
 * another symbol, optionally keeping this symbol's geometry.
 */
using System.Collections.Generic;

using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using EVNETO.Command.Helper;
using EVNETO.ProjectObject;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 線番シンボル
    /// </summary>
    public class WireNoSymbol : WireNoBaseSymbol
    {
        #region プロパティ
        /// <summary>
        /// ページノードID (DWG_SenbanSymbol の PageNodeId 列)
        /// </summary>
        public long PageNodeId { get; set; }

        /// <summary>
        /// 頭記
        /// </summary>
        public string Prefix
        {
            // These properties all forward to styleLineNumber, so whenever that object is replaced
            // (in Init, CopyFrom or SetExplicitWireNo), their values change with it.
            get { return styleLineNumber.Prefix; }
            set { styleLineNumber.Prefix = value; }
        }

        /// <summary>
        /// 末記
        /// </summary>
        public string Suffix
        {
            get { return styleLineNumber.Suffix; }
            set { styleLineNumber.Suffix = value; }
        }
        /// <summary>
        /// 連番カウントアップ数
        /// </summary>
        public int Countup
        {
            get { return styleLineNumber.Countup; }
            set { styleLineNumber.Countup = value; }
        }
        /// <summary>
        /// 連番桁数
        /// </summary>
        public int Digits
        {
            get { return styleLineNumber.Digits; }
            set { styleLineNumber.Digits = value; }
        }
        /// <summary>
        /// 文字列の回転値(向きに対する相対)
        /// </summary>
        public int StyleRotate
        {
            get { return styleLineNumber.Rotate; }
            set { styleLineNumber.Rotate = value; }
        }
        /// <summary>
        /// 文字列の位置
        /// </summary>
        public int StylePosition
        {
            get { return styleLineNumber.Position; }
            set { styleLineNumber.Position = value; }
        }
        /// <summary>
        /// 配置向き
        /// </summary>
        public int Deployment
        {
            get { return styleLineNumber.Deployment; }
            set { styleLineNumber.Deployment = value; }
        }
        /// <summary>
        /// 垂直方向移動量
        /// </summary>
        public int AngleV
        {
            get { return styleLineNumber.AngleV; }
            set { styleLineNumber.AngleV = value; }
        }
        /// <summary>
        /// 連番
        /// </summary>
        public int Number
        {
            // Number is the style's start number, and it is the integer that CreateXData writes
            // into the extended data.
            get { return styleLineNumber.StartNumber; }
            set { styleLineNumber.StartNumber = value; }
        }
        /// <summary>
        /// ラインに直交するオフセット位置(mm)
        /// </summary>
        public double Offset
        {
            get { return styleLineNumber.Offset; }
            set { styleLineNumber.Offset = value; }
        }
        /// <summary>
        /// 線色
        /// </summary>
        public Color CadWireColor
        {
            // Builds the colour on each read from the stored name and integer, so it always
            // reflects WireColorName and WireColor.
            get { return DwgInfoUtils.GetColorIndexToColor(WireColorName, WireColor); }
            set 
            {
                // Stores the display name and the ARGB integer separately; these are the same two
                // fields that CreateSymbol and CopyFrom set directly.
                WireColorName = value.ColorNameForDisplay;
                WireColor = value.ColorValue.ToArgb();
            }
        }

        /// <summary>
        /// 線番属性 - 線名
        /// </summary>
        public string WireName { get { return _wireDef.WireName; } }

        #endregion
        #region 生成

        /// <summary>
        /// 線番シンボルを作成して、モデル空間に配置する
        /// </summary>
        /// <returns>線番シンボル</returns>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="cs">ワールド座標系のブロック内（起案枠内）とする</param>
        /// <param name="pos">配置位置</param>
        /// <param name="isHorizontal">配置向き. true水平配置, false垂直配置</param>
        /// <param name="style">線番スタイル</param>
        /// <param name="wire">線番属性情報</param>
        /// <param name="colorname">線色名称</param>
        /// <param name="color">線色</param>
        /// <param name="invisible">線番属性非表示フラグ</param>
        /// <param name="isKakutei">確定フラグ</param>
        public static WireNoSymbol CreateSymbol(Transaction tran, Database db, Matrix3d cs, Point3d pos, bool isHorizontal, StyleLineNumber style, WireDefinition wire, string colorname, int color, List<bool> invisible, bool isKakutei)
        {
            SystemManager.Instance.LOGGER.Info("線番シンボル作成");
            // Converts the visibility list into the keyed dictionary that is later kept in
            // invisibleAttr.
            var dicinvattr = ToInvisibleDictionary(invisible);

            var objId = CreateSymbolObjectId(tran, db, cs, isHorizontal, style, wire, dicinvattr);
            // Wraps the new object id. The constructor runs Init, so every field set below
            // overrides a default.
            var sym = new WireNoSymbol(objId);
            sym.styleLineNumber = new StyleLineNumber(style); // 高さを格納
            sym.IsHorizontal = isHorizontal;
            sym._wireDef = wire;
            sym.WireColor = color;
            sym.WireColorName = colorname;
            sym.invisibleAttr = dicinvattr;
            sym.Kakutei = isKakutei; // 確定フラグを格納
            sym.Layer = TextStyleWireNo;

            // Order matters here. The position is applied first, then AppSave writes attributes,
            // scale and extended data from the fields above, and AppLoad reads them back so
            // _position and Layer come from the block itself.
            sym.SetPosition(tran, db, pos);
            sym.AppSave(tran, db);
            sym.AppLoad(tran, db);

            // 線番の確定はここで行わない
            var br = sym.GetBlockReference(tran, db);
            SystemManager.Instance.LOGGER.InfoFormat("End ハンドル[{0}]", sym.Handle);
            return sym;
        }

        /// <summary>
        /// 指定線番シンボルの情報をコピーする
        /// </summary>
        /// <returns>なし</returns>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="src">コピー元線番シンボル</param>
        /// <param name="keepGeom">src側の形状要素（回転角度、配置向き、位置座標、角度変更、文字列の回転、文字列の高さ）は維持する</param>
        public void CopyFrom(Valrolio.Quavirel.DatabaseServices.Transaction tr, Valrolio.Quavirel.DatabaseServices.Database db, WireNoSymbol src, bool keepGeom = false)
        {
            // The current style is saved before it is replaced, so its geometry fields can be
            // restored when keepGeom is true.
            var oldStyle = new StyleLineNumber(this.styleLineNumber);  // 自身が持っている形状は退避
            
            this.styleLineNumber = new StyleLineNumber(src.styleLineNumber);
            
            // Only these six geometry fields are kept; prefix, suffix, numbering and format always
            // come from src.
            if (keepGeom)
            {
                this.styleLineNumber.AngleV = oldStyle.AngleV;
                this.styleLineNumber.Deployment = oldStyle.Deployment;
                this.styleLineNumber.Position = oldStyle.Position;
                this.styleLineNumber.Radian = oldStyle.Radian;              // 回転角度
                this.styleLineNumber.Rotate = oldStyle.Rotate;              // 文字列の回転
                this.styleLineNumber.TextHeight = oldStyle.TextHeight;      // 文字列の高さ
            }
            
            this.IsHorizontal = src.IsHorizontal;
            this._wireDef = new WireDefinition(src._wireDef);
            this.WireColor = src.WireColor;
            this.WireColorName = src.WireColorName;
            // A new dictionary is built from src's flags, so later changes to one symbol's
            // visibility do not affect the other.
            this.invisibleAttr = new Dictionary<string, bool>(src.invisibleAttr);
            this.Kakutei = src.Kakutei;
            this.Layer = src.Layer;
            this.WireNumberType = src.WireNumberType;
            // Read from the style after the keepGeom step, so Format is always src's format.
            this.Format = this.styleLineNumber.Format;  // 線番書式

            // 線番の確定はここで行わない

            if (!keepGeom)
            {
                // 形状要素に変更がある場合は、線番シンボル作成直後に SetPosition()/ SetRotation() を呼ぶ事
                // （線番の表示が、"起”となる現象を防ぐため） 
                this.SetPosition(tr, db, src._position);
                // The rotation comes from src's radian, matching the style copied above.
                this.SetRotation(tr, db, src.styleLineNumber.Radian);
            }

            // Runs last, after any position and rotation change, with both symbols' object ids.
            Misc.CopyAttributes(this.GetObjectID(db), src.GetObjectID(db), true);
        }

        /// <summary>
        /// スタイル情報から線番シンボルを作成して、モデル空間に配置する
        /// </summary>
        /// <returns>線番シンボル</returns>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="cs">ワールド座標系のブロック内（起案枠内）とする</param>
        /// <param name="pos">配置位置</param>
        /// <param name="isHorizontal">配置向き. true水平配置, false垂直配置</param>
        /// <param name="style">線番スタイル</param>
        public static WireNoSymbol CreateSymbol(Transaction tran, Database db, Matrix3d cs, Point3d pos, bool isHorizontal, StyleLineNumber style)
        {
            // Five true flags hide all five wire-definition attributes, the same defaults that
            // Init sets.
            var invisible = new List<bool>() { true, true, true, true, true };
            // Uses the default wire definition, the ByLayer colour and the style's own fixed flag.
            return CreateSymbol(tran, db, cs, pos, isHorizontal, style, WireDefinition.GetDefault(), "ByLayer", DwgInfoUtils.ColorByLayer.ColorValue.ToArgb(), invisible, style.Kakutei);
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Each constructor ends in Init, so every instance starts with a default style, a default
        /// wire definition and hidden attributes.
        /// </summary>
        public WireNoSymbol()
        {
            Init();
        }

        public WireNoSymbol(ObjectId objId)
            : base(objId)
        {
            Init();
        }

        public WireNoSymbol(string handle)
            : base(handle)
        {
            Init();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init()
        {
            Prefix = "";
            Suffix = "";
            Countup = 0;
            Digits = 0;
            // The colour lives in WireColorName and WireColor rather than in the style, so it is
            // not affected when styleLineNumber is replaced below.
            CadWireColor = DwgInfoUtils.ColorByLayer;
            Number = 0;

            styleLineNumber = new StyleLineNumber();
            _wireDef = WireDefinition.GetDefault();
            // All five wire-definition attributes default to hidden.
            invisibleAttr["WIREDEFNAME"] = true;
            invisibleAttr["WIREDEFCOLOR"] = true;
            invisibleAttr["WIREDEFKIND"] = true;
            invisibleAttr["WIREDEFWIDTH"] = true;
            invisibleAttr["WIREDEFDESC"] = true;
        }

        #endregion

        #region 関数

        /// <summary>
        /// 線番シンボルからファイル線番を取得
        /// </summary>
        public string GetWireNo(Database db)
        {
            // 書式を考慮して文字列にして取得する
            return WireNoUtils.CreateWireNoText(styleLineNumber);
        }

        /// <summary>
        /// 明示線番情報（WireNoExplicit属性）に値を設定する
        /// </summary>
        /// <param name="wireNo">WireNoExplicit属性に設定する明示線番の値</param>
        public void SetExplicitWireNo(string wireNo)
        {
            // A null or empty value leaves the style and the fixed flag unchanged.
            if (!string.IsNullOrEmpty(wireNo))
            {
                // The style is rebuilt from the explicit number with the current style passed in,
                // and the symbol is then marked fixed.
                styleLineNumber = WireNoUtils.CreateStyleByExplicitWireNo(wireNo, styleLineNumber);
                Kakutei = true;
            }
        }

        /// <summary>
        /// はめ込んだデータを格納から読み込み
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns>読み込み処理の成否</returns>
        public override bool AppLoad(Transaction tran, Database db)
        {
            // Each failure path returns false without changing any field, except that Layer is set
            // once the block reference is found.
            if (Handle.Length <= 0)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ハンドルが空です。");
                return false;
            }

            var objId = GetObjectID(db);
            if (objId.IsNull || objId.IsErased)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ObjectIdが無効です。[IsNull={0}][IsErase={1}]", objId.IsNull, objId.IsErased);
                return false;
            }

            // The cast yields null if the id refers to something other than a block reference.
            var bref = tran.GetObject(objId, OpenMode.ForRead) as BlockReference;
            if (bref == null)
            {
                return false;
            }
            Layer = bref.Layer;

            // Two extended-data sets are needed: one registered under XDataVersion that holds the
            // data version, and one under this type's runtime name that holds the values
            // CreateXData writes.
            var xdata = bref.GetXDataForApplication(XDataVersion);
            var xdataWireDef = bref.GetXDataForApplication(GetType().Name);

            if (xdata == null || xdataWireDef == null)
            {
                return false;
            }

            // Item 1 of the version set is the version string, with CurrentVersion passed as the
            // fallback value.
            var dataVersion = XDataUtility.GetXDataValue(xdata.AsArray()[1], CurrentVersion);

            var hasInternalData = false;
            // Only an empty version and "2015060501", the value AppSave stamps, are accepted; any
            // other version is logged and loading fails.
            switch (dataVersion)
            {
                case "":
                case "2015060501":
                    hasInternalData = InternalAppLoad(tran, bref);
                    break;

                default:
                    SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", dataVersion);
                    return false;
            }

            if (hasInternalData)
            {
                // Items follow CreateXData's order: 0 is the app name, 1 is Number, 2 is the
                // wire-number type and 3 is the format. Items 2 and 3 are read only if present and
                // of ASCII string type; otherwise the current values stay.
                var values = xdataWireDef.AsArray();
                if (values.Length > 2)
                {
                    var typeItem = values[2];
                    if (typeItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                    {
                        WireNumberType = XDataUtility.GetXDataValue(typeItem, string.Empty);
                    }
                }
                if (values.Length > 3)
                {
                    var formatItem = values[3];
                    if (formatItem.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                    {
                        Format = XDataUtility.GetXDataValue(formatItem, string.Empty);
                    }
                }
            }

            // Returns true exactly when the version was accepted, since InternalAppLoad returns
            // true once it runs.
            return hasInternalData;
        }

        /// <summary>
        /// はめ込んだデータを格納から読み込み
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="blockReference">線番ブロック参照</param>
        /// <returns>読み込み処理の成否</returns>
        private bool InternalAppLoad(Transaction tran, BlockReference blockReference)
        {
            //--------------- 図形情報
            _position = blockReference.Position;

            // Each attribute reference is passed to GetAttribute, and ids that do not open as
            // attribute references are skipped.
            foreach (ObjectId id in blockReference.AttributeCollection)
            {
                var internalReference = tran.GetObject(id, OpenMode.ForRead) as AttributeReference;
                if (internalReference == null)
                {
                    continue;
                }

                GetAttribute(internalReference);
            }

            // A negative _defaultTextHeight means the unscaled text height is not yet known. It is
            // then derived as the style height divided by the X scale; for example, TextHeight 5
            // with X scale 2 gives 2.5.
            if (_defaultTextHeight < 0)
            {
                double asp = blockReference.ScaleFactors.X;
                _defaultTextHeight = styleLineNumber.TextHeight / asp;
            }
            return true;
        }

        /// <summary>
        /// はめ込んだデータを格納に書き込む
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <returns>書き込み処理の成否</returns>
        public override bool AppSave(Transaction tran, Database db)
        {
            // Sets the version string that AppLoad's switch accepts before any data is written.
            CurrentVersion = "2015060501";
            foreach (var attr in GetAttributeList(tran, db))
            {
                // If the unscaled height is still unknown, the first SENBAN attribute, matched
                // ignoring case, supplies it. It is read before SetAttribute runs on that
                // attribute.
                if (_defaultTextHeight < 0 && string.Compare(attr.Tag, "SENBAN", true) == 0)
                {
                    _defaultTextHeight = attr.Height;
                }

                // Each attribute is opened for write only around SetAttribute and then returned to
                // read mode.
                attr.UpgradeOpen();
                SetAttribute(tran, db, attr);
                attr.DowngradeOpen();
            }

            // Rescaling needs both heights to be positive; otherwise the block keeps its current
            // scale.
            if (_defaultTextHeight > 0 && styleLineNumber.TextHeight > 0)
            {
                // スケールは再設定する
                var blockReference = tran.GetObject(GetObjectID(db), OpenMode.ForWrite, false, true) as BlockReference;
                if (blockReference != null)
                {
                    // The target scale is absolute. With a default height of 2.5 and a style
                    // height of 5, asp is 2, so a block at X scale 1 is scaled by 2 and one
                    // already at 2 is scaled by 1, which keeps repeated saves stable.
                    double asp = styleLineNumber.TextHeight / _defaultTextHeight;
                    blockReference.TransformBy(Matrix3d.Scaling(asp / blockReference.ScaleFactors.X, blockReference.Position));
                }
            }
            // The extended data goes out last, after the attributes and scale are updated.
            return InternalAppSave(tran, db, CreateXData());
        }

        /// <summary>
        /// XDataを作成する
        /// </summary>
        /// <returns>XDataの値の配列</returns>
        protected override ResultBuffer CreateXData()
        {
            // A null type becomes empty, so item 2 is always a string, which is what AppLoad's
            // type-code check expects.
            if (this.WireNumberType == null)
            {
                this.WireNumberType = string.Empty;
            }

            var xd = new ResultBuffer();

            // The app name is the runtime type name, the same key that AppLoad uses to find this
            // set.
            XDataUtility.Add(xd, DxfCode.ExtendedDataRegAppName, GetType().Name);
            XDataUtility.Add(xd, DxfCode.ExtendedDataInteger32, Number);
            XDataUtility.Add(xd, DxfCode.ExtendedDataAsciiString, this.WireNumberType);
            // Item 3 is the style's format, which AppLoad restores into Format.
            XDataUtility.Add(xd, DxfCode.ExtendedDataAsciiString, styleLineNumber.Format);

            return xd;
        }

        #endregion
    }
}
