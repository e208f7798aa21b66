/*
 * Reads, writes and creates the wire-number block symbols in a drawing, keeping a line-number
 * style, a wire definition and per-attribute visibility flags in memory and moving them to and
 * from the block's attribute references. CreateSymbolObjectId inserts a template block chosen by
 * orientation and fills its attributes. SetAttribute writes the in-memory state into one
 * attribute, and GetAttribute parses one attribute back into it. Subclasses call these from their
 * AppSave and AppLoad. GetSymbol turns a handle or id into whichever of the two concrete
 * subclasses can load it.
 */
namespace EVNETO.PageObject
{
    using EVNETO.Common;
    using EVNETO.Common.Constants;
    using EVNETO.Common.IJEApp;
    using EVNETO.Common.Utility;
    using EVNETO.ProjectObject;
    using Valrolio.Quavirel.DatabaseServices;
    using Valrolio.Quavirel.Geometry;
    using Valrolio.Quavirel.Runtime;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Exception = System.Exception;

    /// <summary>
    /// 線番シンボル基底クラスです。
    /// </summary>
    public abstract class WireNoBaseSymbol : EVNETO.Common.Symbol.Symbol
    {
        /// <summary>
        /// The two concrete symbol types derived from this base, the same two that GetSymbol tries.
        /// </summary>
        public static readonly IEnumerable<Type> AllTypes = new List<Type>() {
            typeof(WireNoSymbol), typeof(WireNoCloneSymbol) };

        public const string WireNumberTypeCommon = "コモン線";

        public const string WireNumberTypeGround = "アース";

        public const string Senban = "[線番]";

        public const string PageNumber = "[ページ番号]";

        public const string Location = "[ロケーション名]";

        /// <summary>
        /// 図形・線番ブロックのテキストスタイル名
        /// </summary>
        public const string TextStyleWireNo = "WIRENO";

        /// <summary>
        /// 線仕様属性の数
        /// </summary>
        public const int AttributeCount = 5;

        /// <summary>
        /// 中心座標（ブロック参照図形の挿入基点）
        /// </summary>
        protected Point3d _position = new Point3d();

        /// <summary>
        /// Wire specification shown through the WIREDEF* attributes; filled from those attributes
        /// in GetAttribute and written back to them in SetAttribute.
        /// </summary>
        protected WireDefinition _wireDef = WireDefinition.GetDefault();

        /// <summary>
        /// 線番情報
        /// </summary>
        protected StyleLineNumber styleLineNumber = new StyleLineNumber();

        /// <summary>
        /// 属性表示毎
        /// </summary>
        protected Dictionary<string, bool> invisibleAttr = new Dictionary<string, bool>() {
            { "WIREDEFNAME", true }, { "WIREDEFCOLOR", true }, { "WIREDEFKIND", true },{ "WIREDEFWIDTH", true },{ "WIREDEFDESC", true }, };

        /// <summary>
        /// 水平シンボル判定
        /// </summary>
        public bool IsHorizontal { get; internal set; } = false;


        /// <summary>
        /// 配線色
        /// </summary>
        public int WireColor { get; set; } = 0;

        public string WireColorName { get; set; }

        /// <summary>
        /// Set from the source symbol when copying or cloning; the constants above name two of its
        /// values.
        /// </summary>
        public string WireNumberType { get; set; } = string.Empty;

        /// <summary>
        /// 確定状態
        /// </summary>
        public bool Kakutei { get; set; } = false;

        /// <summary>
        /// Reads and writes the style's Format directly, so it always matches
        /// styleLineNumber.Format; SetAttribute builds the SENBAN text from that format.
        /// </summary>
        public string Format { get {return styleLineNumber.Format;} set { styleLineNumber.Format = value; } }

        /// <summary>
        /// 基本フォントサイズ
        /// </summary>
        protected double _defaultTextHeight = -1;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        protected WireNoBaseSymbol() : base()
        {
        }

        /// <summary>
        /// オブジェクト指定コンストラクタ
        /// </summary>
        /// <param name="objId">オブジェクトID</param>
        protected WireNoBaseSymbol(ObjectId objId) : base(objId)
        {
        }
    
        /// <summary>
        /// IJCADハンドル指定コンストラクタ
        /// </summary>
        /// <param name="handle">IJCADハンドル</param>
        protected WireNoBaseSymbol(string handle) : base(handle)
        {
        }

        /// <summary>
        /// 線番シンボル作成
        /// </summary>
        public static WireNoBaseSymbol GetSymbol(Transaction tran, Database db, string handle)
        {
            // Resolves the handle to an id in this database and delegates, so both overloads use
            // the same type order.
            ObjectId id = DwgInfoUtils.ToObjectId(db, handle);
            return GetSymbol(tran, db, id);
        }

        /// <summary>
        /// 線番シンボル作成
        /// </summary>
        public static WireNoBaseSymbol GetSymbol(Transaction tran, Database db, ObjectId id)
        {
            // A WireNoSymbol is tried first; the clone type is tried only when that load fails.
            WireNoSymbol wnSymbol = new WireNoSymbol(id);
            if (wnSymbol.AppLoad(tran, db))
            {
                return wnSymbol;
            }
            WireNoCloneSymbol wnCloneSymbol = new WireNoCloneSymbol(id);
            if (wnCloneSymbol.AppLoad(tran, db))
            {
                return wnCloneSymbol;
            }
            // Neither symbol type could load the object (for example it is not a block reference
            // or has no matching extended data).
            return null;
        }

        /// <summary>
        /// 線番ブロック生成
        /// </summary>
        protected static ObjectId CreateSymbolObjectId(Transaction tran, Database db, Matrix3d cs, bool isHorizontal, StyleLineNumber style, WireDefinition wire, IDictionary<string, bool> invisibles )
        {
            // Steps: pick the template drawing, resolve it under the project's template directory,
            // make sure the WIRENO layer exists, then insert the block with placeAttribute run for
            // each entity of the block definition.
            SystemManager.Instance.LOGGER.Info("線番シンボル基底オブジェクト作成");
            // For example, a vertical symbol with AngleV 90 resolves to DWG\LineNumber_90.dwg
            // under the template directory.
            string filePath = GetSymbolTemplatePath(isHorizontal, style);
            string path = System.IO.Path.Combine(SystemManager.Instance.ProjectTreeManager.GetTemplateDir(), filePath);

            string symbolName = System.IO.Path.GetFileNameWithoutExtension(path);

            // テキストスタイル「WIRENO」の作成してから作図
            DwgInfoUtils.CreateLayer(tran, db, TextStyleWireNo);
            // A null id here leaves each attribute with the style copied from its definition.
            ObjectId textId = DwgInfoUtils.GetTextStyleId(tran, db, TextStyleWireNo);
            Action<BlockReference, ObjectId> placeAttribute = (blockReference, objId) =>
            {
                // Entities that are not attribute definitions get no attribute reference.
                if (!DwgInfoUtils.IsObjectClass(objId, typeof(AttributeDefinition)))
                {
                    return;
                }
                var attdef = (tran.GetObject(objId, OpenMode.ForRead)) as AttributeDefinition;
                // 属性参照作成 (1つ分)
                using (AttributeReference attref = new AttributeReference())
                {
                    // 属性データを属性参照にセットする。
                    attref.SetAttributeFromBlock(attdef, blockReference.BlockTransform);
                    // 属性参照を図面上に配置する。
                    attref.LockPositionInBlock = false;

                    // Visibility starts from the definition and is overridden below for tags found
                    // in the invisibles map.
                    attref.Invisible = attdef.Invisible;
                    if (!textId.IsNull)
                    {
                        attref.TextStyleId = textId;
                    }
                    attref.Tag = attdef.Tag;
                    attref.TextString = attdef.TextString;
                    // Only the five wire-definition tags are expected here; their text becomes the
                    // wire spec value, or an empty string for an unknown key.
                    if (invisibles.ContainsKey(attdef.Tag))
                    {
                        attref.Invisible = invisibles[attdef.Tag];
                        attref.TextString = GetWireDefValue(wire, attdef.Tag);
                    }

                    // The attribute tagged "[線番]" shows the raw format string when the block is
                    // first placed; SetAttribute later replaces SENBAN text with the generated
                    // number.
                    if (attdef.Tag == WireNoBaseSymbol.Senban)
                    {
                        attref.TextString = style.Format;
                    }
                    var justify = AttachmentPoint.BottomCenter;
                    // Deployment 0 puts the text above the insertion point, 1 below it; any other
                    // value keeps BottomCenter.
                    switch (style.Deployment)
                    {
                        case 0:
                            justify = AttachmentPoint.BottomCenter;
                            break;
                        case 1:
                            justify = AttachmentPoint.TopCenter;
                            break;
                    }
                    attref.Justify = justify;
                    // 属性参照をブロック参照に追加する。
                    ObjectId refId = blockReference.AttributeCollection.AppendAttribute(attref);
                    // 属性参照のオブジェクトIDをトランザクションに登録する。
                    tran.AddNewlyCreatedDBObject(attref, true);
                }
            };
            // Returns the id of the new block reference; the caller wraps it in a symbol and then
            // saves its attributes and extended data.
            return DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, path, placeAttribute, true);
        }

        /// <summary>
        ///  テンプレート情報取得
        /// </summary>
        /// <param name="isHorizontal"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        private static string GetSymbolTemplatePath(bool isHorizontal, StyleLineNumber style)
        {
            // Horizontal symbols always use the 0-degree template; vertical ones follow AngleV.
            int angle = isHorizontal ? 0 : style.AngleV;
            switch (angle)
            {
                // AngleV = 90 : ( 270 )の場合
                case 90:
                    return @"DWG\LineNumber_90.dwg";
                // AngleV = 270 : ( 90 )の場合
                case 270:
                    return @"DWG\LineNumber_270.dwg";
                // Any other AngleV, such as 0 or 180, also uses the 0-degree template.
                default:
                    return @"DWG\LineNumber_0.dwg";
            }
        }


        /// <summary>
        /// 線仕様値
        /// </summary>
        protected static string GetWireDefValue(WireDefinition wire, string key)
        {
            // An unknown key returns an empty string, so the attribute text is cleared rather than
            // left as it was.
            string val = "";
            switch (key)
            {
                case "WIREDEFNAME": val = wire.WireName; break;
                case "WIREDEFCOLOR": val = wire.Color; break;
                case "WIREDEFKIND": val = wire.Kind; break;
                case "WIREDEFWIDTH": val = wire.Width; break;
                case "WIREDEFDESC": val = wire.Desc; break;
            }
            return val;
        }

        /// <summary>
        /// 線仕様値
        /// </summary>
        protected static Dictionary<string, bool> ToInvisibleDictionary(List<bool> invisible)
        {
            // Maps list positions 0 to 4 to the five wire-definition tags. A shorter list yields
            // fewer keys: a three-item list gives only NAME, COLOR and KIND. Items past index 4
            // are ignored.
            Dictionary<string, bool> aryInvisible = new Dictionary<string, bool>();
            Action<string, int> func = (key, idx) =>
            {
                if (0 <= idx && invisible.Count > idx)
                {
                    aryInvisible.Add(key, invisible[idx]);
                }
            };
            func("WIREDEFNAME", 0);
            func("WIREDEFCOLOR", 1);
            func("WIREDEFKIND", 2);
            func("WIREDEFWIDTH", 3);
            func("WIREDEFDESC", 4);
            return aryInvisible;
        }

        /// <summary>
        /// Values come out in the dictionary's enumeration order; ToInvisibleDictionary maps them
        /// back to tags by position.
        /// </summary>
        public List<bool> GetInvisibleList()
        {
            return invisibleAttr.Values.ToList();
        }

        public Point3d GetPosition()
        {
            // Cached from the block's insertion point during load; it is not updated by
            // SetPosition.
            return _position;
        }

        public bool SetPosition(Transaction tran, Database db, Point3d pos)
        {
            var br = GetBlockReference(tran, db);
            if (br == null)
                return false;

            // Moves by the difference from the current insertion point: a block at (10,5,0) moved
            // to (12,5,0) is displaced by (2,0,0).
            var vec = pos - br.Position;
            // The reference is opened for write only around the transform and downgraded
            // afterwards.
            br.UpgradeOpen();
            br.TransformBy(Matrix3d.Displacement(vec));
            br.DowngradeOpen();

            return true;
        }

        public StyleLineNumber GetStyle()
        {
            // Format already reads and writes the same style field, so the returned style holds
            // the current format.
            styleLineNumber.Format = Format;
            return styleLineNumber;
        }

        /// <summary>
        ///  属性情報コピー
        /// </summary>
        /// <param name="copyFrom"></param>
        public void CopyAttributesFrom(WireNoBaseSymbol copyFrom)
        {
            // Snapshot of this symbol's own placement values, which are restored after the source
            // style is copied.
            var style = new StyleLineNumber(styleLineNumber);
            styleLineNumber = new StyleLineNumber( copyFrom.GetStyle());
            // AngleV, Deployment, Position, Radian, Rotate and TextHeight stay this symbol's own;
            // every other style value, including Offset, comes from the source.
            styleLineNumber.AngleV = style.AngleV;
            styleLineNumber.Deployment = style.Deployment;
            styleLineNumber.Position = style.Position;
            styleLineNumber.Radian = style.Radian;
            styleLineNumber.Rotate = style.Rotate;
            styleLineNumber.TextHeight = style.TextHeight;

            // The wire definition and visibility map are copied into new objects, so later edits
            // to the source do not change this symbol.
            _wireDef = new WireDefinition( copyFrom.GetWireDef());
            invisibleAttr = new Dictionary<string, bool>(copyFrom.invisibleAttr);
            Kakutei = copyFrom.Kakutei;
            WireColorName = copyFrom.WireColorName;
            WireColor = copyFrom.WireColor;
            WireNumberType = copyFrom.WireNumberType;
            Format = (copyFrom.Format);
        }

        /// <summary>
        /// 属性設定
        /// </summary>
        protected void SetAttribute(Transaction tran, Database db, AttributeReference attrRef)
        {
            // Writes the in-memory value that matches the attribute's tag; GetAttribute parses the
            // same tags back, so a new tag needs a case in both.
            switch (attrRef.Tag)
            {
                case "SENBAN":
                    PageNode pn = null;
                    // The page node is looked up only when a format exists; otherwise the text is
                    // built with a null page node.
                    if (!string.IsNullOrEmpty(styleLineNumber.Format))
                    {
                        pn = SystemManager.Instance.ProjectTreeManager.GetPageNode(db);
                    }
                    attrRef.TextString = Command.Helper.WireNoUtils.CreateWireNoText(styleLineNumber, pn);
                    // The SENBAN text gets the WIRENO text style with the fonts named here,
                    // obtained from CreateStringStyle.
                    ObjectId textStyle = DwgInfoUtils.CreateStringStyle(tran, db, TextStyleWireNo, "txt.shx", "extfont2.shx", 0d, 0d, 0d, 1d, false);
                    attrRef.TextStyleId = textStyle;
                    break;
                case "PREFIX":
                    attrRef.TextString = styleLineNumber.Prefix;
                    break;
                case "NUMBER":
                    attrRef.TextString = styleLineNumber.StartNumber.ToString();
                    break;
                case "SUFFIX":
                    attrRef.TextString = styleLineNumber.Suffix;
                    break;
                case "COUNTUP":
                    attrRef.TextString = styleLineNumber.Countup.ToString();
                    break;
                case "DIGITS":
                    attrRef.TextString = styleLineNumber.Digits.ToString();
                    break;
                case "WIRECOLOR":
                    attrRef.TextString = this.WireColor.ToString();
                    break;
                case "WIRECOLORNAME":
                    attrRef.TextString = WireColorName;
                    break;
                case "ROTATE":
                    // Stored as "Rotate" or "Rotate(degrees)"; for example Rotate 1 with Radian
                    // π/2 writes "1(90)", since the value in parentheses is the radians converted
                    // to degrees.
                    var val = styleLineNumber.Rotate.ToString();
                    // A zero or negative Radian writes no parenthesised part, so GetAttribute then
                    // leaves Radian unchanged.
                    if (styleLineNumber.Radian > 0)
                    {
                        val += "(" + EVNETO.Common.Utility.MathUtility.RadianToDegree(styleLineNumber.Radian).ToString() + ")";
                    }
                    attrRef.TextString = val;
                    break;
                case "POSITION":
                    attrRef.TextString = styleLineNumber.Position.ToString();
                    break;
                case "DEPLOYMENT":
                    attrRef.TextString = styleLineNumber.Deployment.ToString();
                    break;
                case "OFFSET":
                    attrRef.TextString = styleLineNumber.Offset.ToString();
                    break;
                case "ANGLEV":
                    attrRef.TextString = styleLineNumber.AngleV.ToString();
                    break;
                case "KAKUTEI":
                    attrRef.TextString = this.Kakutei.ToString();
                    break;
                default:
                    // Wire-definition tags get both visibility and text; tags in no case here are
                    // left untouched.
                    if (invisibleAttr.ContainsKey(attrRef.Tag))
                    {
                        attrRef.Invisible = invisibleAttr[attrRef.Tag];
                        attrRef.TextString = GetWireDefValue(_wireDef, attrRef.Tag);
                    }
                    break;
            }
        }


        /// <summary>
        /// 属性設定 ( Read時)
        /// </summary> 
        protected void GetAttribute(AttributeReference attrRef)
        {
            try
            {
                // Each value changes only when its text parses; unparsable text keeps the current
                // value.
                int intVal = 0;
                double doubleVal = 0;
                bool boolVal = false;
                switch (attrRef.Tag)
                {
                    case "SENBAN":
                        // The attribute height becomes the text height only when none is set yet
                        // (within 0.0001 of zero), so a height already loaded wins.
                        if (MathUtility.IsEqualReal(0, styleLineNumber.TextHeight, 0.0001))
                        {
                            styleLineNumber.TextHeight = attrRef.Height;
                        }
                        break;
                    case "PREFIX":
                        styleLineNumber.Prefix = attrRef.TextString;
                        break;
                    case "NUMBER":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            styleLineNumber.StartNumber = intVal;
                        }
                        break;
                    case "SUFFIX":
                        styleLineNumber.Suffix = attrRef.TextString;
                        break;
                    case "COUNTUP":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            styleLineNumber.Countup = intVal;
                        }
                        break;
                    case "DIGITS":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            styleLineNumber.Digits = intVal;
                        }
                        break;
                    case "WIRECOLOR":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            this.WireColor = intVal;
                        }
                        break;
                    case "WIRECOLORNAME":
                        this.WireColorName = attrRef.TextString;
                        break;
                    case "ROTATE":
                        var atxt = attrRef.TextString;
                        // Splits "1(90)" into the rotation "1" and the degree text "(90)". The
                        // parentheses are then trimmed, the degrees are converted back to radians,
                        // and Rotate becomes 1.
                        var idx = attrRef.TextString.IndexOf("(");
                        if (0 <= idx)
                        {
                            // 例、90度(1.57rad)の形式
                            var radtxt = attrRef.TextString.Substring(idx);
                            // Removes every occurrence of the parenthesised text, leaving only the
                            // rotation part.
                            atxt = attrRef.TextString.Replace(radtxt, string.Empty);
                            radtxt = radtxt.TrimStart('(');
                            radtxt = radtxt.TrimEnd(')');
                            if (double.TryParse(radtxt, out doubleVal))
                            {
                                styleLineNumber.Radian = EVNETO.Common.Utility.MathUtility.DegreeToRadian(doubleVal);
                            }
                        }
                        if (int.TryParse(atxt, out intVal))
                        {
                            styleLineNumber.Rotate = intVal;
                        }
                        break;
                    case "POSITION":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            styleLineNumber.Position = intVal;
                        }
                        break;
                    case "DEPLOYMENT":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            styleLineNumber.Deployment = intVal;
                        }
                        break;
                    case "OFFSET":
                        if (double.TryParse(attrRef.TextString, out doubleVal))
                        {
                            styleLineNumber.Offset = doubleVal;
                        }
                        break;
                    case "ANGLEV":
                        if (int.TryParse(attrRef.TextString, out intVal))
                        {
                            styleLineNumber.AngleV = intVal;
                        }
                        break;
                    case "KAKUTEI":
                        if (bool.TryParse(attrRef.TextString, out boolVal))
                        {
                            this.Kakutei = boolVal;
                        }
                        break;
                    default:
                        // Visibility and the wire-spec value are read only for the five
                        // wire-definition tags.
                        if (invisibleAttr.ContainsKey(attrRef.Tag))
                        {
                            invisibleAttr[attrRef.Tag] = attrRef.Invisible;
                            SetWireDefValue(attrRef.Tag, attrRef.TextString, ref _wireDef);
                        }
                        break;
                }
            } catch(Exception ex)
            {
                // A failure is logged and this one attribute is skipped; values set before the
                // failure stay in place and the caller goes on with the next attribute.
                SystemManager.Instance.LOGGER.ErrorFormat("属性値解読失敗 : tag={0}, value={1}, error={2}", attrRef.Tag, attrRef.TextString, ex.Message);
            }
        }

        public WireDefinition GetWireDef()
        {
            return _wireDef;
        }

        /// <summary>
        /// 属性値→線仕様値
        /// </summary>
        protected void SetWireDefValue(string key, string val, ref WireDefinition wire)
        {
            // Unknown keys leave the wire definition unchanged.
            switch (key)
            {
                case "WIREDEFNAME":   wire.WireName = val; break;
                case "WIREDEFCOLOR":  wire.Color = val; break;
                case "WIREDEFKIND":   wire.Kind = val; break;
                case "WIREDEFWIDTH":  wire.Width = val; break;
                case "WIREDEFDESC":   wire.Desc = val; break;
            }
        }

        public bool SetRotation(Transaction tran, Database db, double rad)
        {
            var br = GetBlockReference(tran, db);
            if (br == null)
                return false;

            // The new rotation is absolute: the current rotation is undone first, then rad is
            // applied, both about the cached position. For example, with a current rotation of 0.5
            // and rad 1.2, the block turns by -0.5 and then by +1.2.
            var radiantTransform = Matrix3d.Rotation(
                rad, Vector3d.ZAxis.GetNormal(), GetPosition());
            var inverseTransform = Matrix3d.Rotation(
                -br.Rotation,
                Vector3d.ZAxis.GetNormal(), GetPosition());
            br.UpgradeOpen();
            br.TransformBy(inverseTransform);
            br.TransformBy(radiantTransform);
            br.DowngradeOpen();
            return true;
        }
    }
}
