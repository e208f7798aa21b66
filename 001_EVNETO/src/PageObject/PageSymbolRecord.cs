/*
 * Builds a flat record of a page symbol: its handle and page node id, tag, location, maker,
 * catalog number, group type, terminal and contact flags, origin X/Y, and a string-to-string
 * attribute dictionary. A record comes from one of four sources: a DataRow read back from the
 * project database, a CableRecord, a live PageSymbol read inside a drawing transaction, or another
 * record to copy. Load turns an ObjectId into a record by resolving it through PageObjectFactory.
 * Attribute lookups upper-case the requested key before searching. Category, SymbolKind and the
 * resizable-size and bound helpers all read the same attribute dictionary. Resizable symbols store
 * their size and signed bound extents there as strings, which GetResizableSymbolSize and
 * GetResizableSymbolBound parse back into numbers.
 */
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.Command.Cable;
using Valrolio.Quavirel;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.PageObject
{
    /// <summary>
    /// Members are fixed by the constructors; only subclasses can change Tag, LocationNo, Maker,
    /// CatalogNo and SymbolGroupType, through their protected setters.
    /// </summary>
    public class PageSymbolRecord
    {
        // 図形のxdata名
        public const string XDKeyCategory = "XDATA.CATEGORY";
        /// <summary>
        /// Attribute keys added only when the symbol has a contact table or a non-empty parent
        /// handle; ParentHandle reads the second one back.
        /// </summary>
        public const string XDKayTableHandle = "XDATA.TABLEHANDLE";
        public const string XDKayParentHandle = "XDATA.PARENTHANDLE";

        /// <summary>
        /// Written only for a ResizableDeviceSymbol whose GetSize succeeds; the values are stored
        /// with double.ToString.
        /// </summary>
        public const string XDKeyLength = "XDATA.LENGTH";
        public const string XDKeyHeight = "XDATA.HEIGHT";
        public const string XDKeyDirX = "XDATA.DIRX";
        public const string XDKeyDirY = "XDATA.DIRY";
        /// <summary>
        /// Signed width and height of the symbol's bounds measured from its origin;
        /// GetResizableSymbolBound adds them to X and Y to rebuild the extents.
        /// </summary>
        public const string XDKeyBoundW = "XDATA.BOUNDW";
        public const string XDKeyBoundH = "XDATA.BOUNDH";

        // attributesのキー
        private IDictionary<string, string> _attributes;
        /// <summary>
        /// Key for the serialized CatalogItemAttribute option string taken from the symbol's xdata;
        /// GetOptions parses it and UpdateOptions replaces it.
        /// </summary>
        private const string KEY_OPTION = "OPTIONS";

        public IJEObjId IJEId { get { return _ijeId; } }
        /// <summary>
        /// Created inline so FromRow and the PageSymbol constructor can set Handle and PageNodeId
        /// directly; the cable constructor replaces the whole object with the cable's id.
        /// </summary>
        private IJEObjId _ijeId = new IJEObjId();

        /// <summary>
        /// When withAllAttributes is false the JSON attribute column is not read, so attributes
        /// stay null, Category is null and SymbolKind falls back to Circuit.
        /// </summary>
        internal PageSymbolRecord(DataRow row, bool withAllAttributes)
        {
            FromRow(row, withAllAttributes);
        }

        /// <summary>
        /// Copies identity and names from the cable and maps IsPrimary to Primary, otherwise
        /// Normal; the attribute dictionary is the cable's Attributes value itself.
        /// </summary>
        internal PageSymbolRecord(CableRecord cable, bool withAllAttributes)
        {
            this.Tag = cable.Tag;
            this.LocationNo = cable.Location;
            this.Maker = cable.Maker;
            this.CatalogNo = cable.CatalogNo;
            this._ijeId = cable.EVNETOId;
            SymbolGroupType = cable.IsPrimary ? SymbolGroupType.Primary : SymbolGroupType.Normal;
            this._attributes = cable.Attributes;
        }

        /// <summary>
        /// DBから復元
        /// </summary>
        /// <param name="row">
        /// 1行のデータテーブル
        /// </param>
        /// <param name="withAllAttributes"></param>
        private void FromRow(DataRow row, bool withAllAttributes)
        {
            // A null row leaves every member at its default value.
            if (row == null)
            {
                return;
            }

            // Any exception is logged and swallowed, so a partly filled record can come back with
            // the fields read before the failure.
            try
            {
                // Column names come from string.Format of the schema enum values, which gives
                // their ToString names.
                _ijeId.Handle = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Handle), null);
                _ijeId.PageNodeId = Misc.GetLong(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.PageNodeId), -1);

                this.Tag = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Tag), null);
                this.LocationNo = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.LocationNo), null);
                this.Maker = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Maker), null);
                this.CatalogNo = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.CatalogNo), null);
                // The stored number is read as long, narrowed to short, then mapped by
                // SymbolGroupTypeExt.FromNumber; the fallback is 0.
                SymbolGroupType = SymbolGroupTypeExt.FromNumber((short)Misc.GetLong(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.SymbolGroupType), 0));
                // The remaining columns are optional. When a column is absent its member keeps its
                // default: IsParent/IsTerminal false, X/Y 0, and PageNo/NumberOrder 0 rather than
                // the -1 fallback passed to GetLong.
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.IsParent)))
                {
                    this.IsParent = Misc.GetLong(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.IsParent), 0) != 0;
                }
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.IsTerminal)))
                {
                    this.IsTerminal = Misc.GetLong(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.IsTerminal), 0) != 0;
                }
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Contact)))
                {
                    this.Contact = ContactTypeExt.FromTextNONC(Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Contact), null));
                }
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.X)))
                {
                    this.X = Misc.GetDouble(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.X), 0);
                }
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Y)))
                {
                    this.Y = Misc.GetDouble(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Y), 0);
                }
                if (withAllAttributes && row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Attributes)))
                {
                    string attrib = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.DWG_PageSymbol.Attributes), null);
                    if (attrib != null)
                    {
                        // Keys are kept exactly as they appear in the JSON and the dictionary
                        // compares case-sensitively. GetAttributeRow looks up the upper-cased key,
                        // so a lower-case JSON key will not be found.
                        _attributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(attrib);
                    }
                }
                // These columns belong to the style page and style type tables and are present
                // only when the query joined them.
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.CONF_StylePage.SavePath)))
                {
                    this.SavePath = Misc.GetString(row, string.Format("{0}", IJEApp.ProjectDBDef.CONF_StylePage.SavePath), null);
                }
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.CONF_StylePage.PageNo)))
                {
                    this.PageNo = Misc.GetLong(row, string.Format("{0}", IJEApp.ProjectDBDef.CONF_StylePage.PageNo), -1);
                }
                if (row.Table.Columns.Contains(string.Format("{0}", IJEApp.ProjectDBDef.CONF_StyleType.NumberOrder)))
                {
                    this.NumberOrder = Misc.GetLong(row, string.Format("{0}", IJEApp.ProjectDBDef.CONF_StyleType.NumberOrder), -1);
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown.
                IJEApp.SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// シンボルオブジェクトから作成
        /// </summary>
        /// <param name="sym"></param>
        internal PageSymbolRecord(PageSymbol sym, Database db)
        {
            // Each cast gives null when the symbol is not of that type, and the later steps depend
            // on that. For example, a plain DeviceSymbol gives a null circuitSym, so IsTerminal is
            // false and Contact is ContactType.NULL.
            var circuitSym = sym as CircuitSymbol;
            var deviceSym = sym as DeviceSymbol;
            var resizableDeviceSym = deviceSym as ResizableDeviceSymbol;

            _ijeId.Handle = sym.Handle;
            _ijeId.PageNodeId = sym.PageNodeId;
            this.Tag = sym.Tag;
            this.LocationNo = sym.Location;
            this.Maker = sym.Maker;
            this.CatalogNo = sym.CatalogNo;
            this.SymbolGroupType = sym.GetSymbolGroupType();
            this.IsTerminal = circuitSym != null && circuitSym.IsTerminal;
            this.Contact = (circuitSym != null ? circuitSym.Contact : ContactType.NULL);
            this.X = sym.GetPosition().X;
            this.Y = sym.GetPosition().Y;

            // The option string is always stored under KEY_OPTION, even when it is null or empty.
            string options = sym.GetXData().GetOption();

            // The dictionary starts empty, so the fixed keys are inserted with Add before the
            // symbol's own attributes are merged in.
            this._attributes = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(sym.Category))
            {
                _attributes.Add(XDKeyCategory, sym.Category);
            }

            if (circuitSym != null && circuitSym.HasContactTable())
            {
                _attributes.Add(XDKayTableHandle, circuitSym.TableHandle);
            }

            if (deviceSym != null && !string.IsNullOrEmpty(deviceSym.ParentHandle))
            {
                _attributes.Add(XDKayParentHandle, deviceSym.ParentHandle);
            }
            _attributes.Add(KEY_OPTION, options);
            // The transaction is used only to read the attribute values and the size and bounds of
            // a resizable symbol.
            using (var tran = db.TransactionManager.StartTransaction())
            {
                foreach (var row in sym.GetAttributeDictionary(tran, db, true))
                {
                    // The indexer is used here, so a symbol attribute with the same key overwrites
                    // the category, table handle, parent handle or option entry added above.
                    _attributes[row.Key] = row.Value;
                }

                // 可変長図形
                ResizableDeviceSymbol resizableSymbol = resizableDeviceSym;
                if (resizableSymbol != null)
                {
                    double height, length;

                    if (resizableSymbol.GetSize(tran, db, out height, out length))
                    {
                        _attributes.Add(XDKeyLength, length.ToString());
                        _attributes.Add(XDKeyHeight, height.ToString());
                    }

                    var bound = resizableSymbol.GetBounds(tran, db);
                    if (bound.HasValue)
                    {
                        // Example: bounds Min(10,20) Max(40,25) give dirX=30 and dirY=5. With the
                        // origin at (40,25), both minimum coordinates are smaller than the origin,
                        // so the values become -30 and -5.
                        double dirX = bound.Value.MaxPoint.X - bound.Value.MinPoint.X;
                        double dirY = bound.Value.MaxPoint.Y - bound.Value.MinPoint.Y;

                        // 向きは左上を基準にする
                        if (bound.Value.MinPoint.Y < this.Y) dirY *= -1;
                        if (bound.Value.MinPoint.X < this.X) dirX *= -1;

                        // Values are written with the current culture's ToString and read back
                        // with double.TryParse in the same culture.
                        _attributes.Add(XDKeyBoundW, dirX.ToString());
                        _attributes.Add(XDKeyBoundH, dirY.ToString());
                    }
                }
            }

            if (_attributes.Count == 0)
            {
                _attributes = null;
            }
        }

        /// <summary>
        /// コピー作成
        /// </summary>
        /// <param name="sym"></param>
        internal PageSymbolRecord(PageSymbolRecord sym)
        {
            // SavePath, PageNo and NumberOrder are not copied and keep their defaults in the new
            // record.
            _ijeId.Handle = sym.Handle;
            _ijeId.PageNodeId = sym.PageNodeId;
            this.Tag = sym.Tag;
            this.LocationNo = sym.LocationNo;
            this.Maker = sym.Maker;
            this.CatalogNo = sym.CatalogNo;
            this.SymbolGroupType = sym.SymbolGroupType;
            this.IsTerminal = sym.IsTerminal;
            this.Contact = sym.Contact;
            this.IsParent = sym.IsParent;
            this.X = sym.X;
            this.Y = sym.Y;

            this._attributes = null;
            // The attributes are copied into a new dictionary, so later updates to one record do
            // not change the other's entries.
            if (sym._attributes != null)
            {
                this._attributes = new Dictionary<string, string>();
                foreach (var row in sym._attributes)
                {
                    _attributes[row.Key] = row.Value;
                }
            }
        }


        /// <summary>
        /// Returns null when the id is invalid or has no database, when the database has no page
        /// node id, or when the factory finds no page symbol for the id.
        /// </summary>
        public static PageSymbolRecord Load(ObjectId id)
        {
            if (!id.IsValid || id.Database == null)
            {
                return null;
            }
            // A result of -1 means no page node id could be found for the drawing database.
            long pageNodeId = ProjectUtility.GetPageNodeId(id.Database);
            if (pageNodeId == -1)
            {
                return null;
            }

            using (Transaction tran = id.Database.TransactionManager.StartTransaction())
            {
                PageObjectFactory pageObjFactory = new PageObjectFactory(tran, id.Database, pageNodeId);
                var pageSymbol = pageObjFactory.GetPageSymbol(id);
                if (pageSymbol != null)
                {
                    // The record is built while the transaction is still open; the transaction is
                    // disposed when the method returns.
                    return new PageSymbolRecord(pageSymbol, id.Database);
                }
            }

            return null;
        }

        /// <summary>
        /// ハンドル文字列
        /// </summary>
        [Browsable(false)]
        public virtual string Handle
        {
            get
            {
                return _ijeId.Handle;
            }
        }
        /// <summary>
        /// ページノードＩＤ
        /// </summary>
        [Browsable(false)]
        public virtual long PageNodeId
        {
            get
            {
                return _ijeId.PageNodeId;
            }
        }
        /// <summary>
        /// 器具番号
        /// </summary>
        [DisplayName("器具番号")]
        public virtual string Tag { get; protected set; }
        /// <summary>
        /// 位置番号
        /// </summary>
        [Browsable(false)]
        public virtual string LocationNo { get; protected set; }
        /// <summary>
        /// メーカー
        /// </summary>
        [DisplayName("製造元")]
        public virtual string Maker { get; protected set; }
        /// <summary>
        /// カタログ番号
        /// </summary>
        [DisplayName("カタログ番号")]
        public virtual string CatalogNo { get; protected set; }
        /// <summary>
        /// 部品リスト用グループ種
        /// </summary>
        [Browsable(false)]
        public SymbolGroupType SymbolGroupType { get; protected set; }
        /// <summary>
        /// 親シンボルかどうか
        /// </summary>
        [Browsable(false)]
        public bool IsParent { get; private set; }
        /// <summary>
        /// 端子
        /// </summary>
        [Browsable(false)]
        public bool IsTerminal { get; private set; }
        /// <summary>
        /// 接点種別
        /// </summary>
        [Browsable(false)]
        public ContactType Contact { get; private set; }
        /// <summary>
        /// 原点座標X
        /// </summary>
        [Browsable(false)]
        public double X { get; private set; }
        /// <summary>
        /// 原点座標Y
        /// </summary>
        [Browsable(false)]
        public double Y { get; private set; }
        /// <summary>
        /// 保存先
        /// </summary>
        [Browsable(false)]
        public string SavePath { get; private set; }
        /// <summary>
        /// 頁番号
        /// </summary>
        [Browsable(false)]
        public long PageNo { get; private set; }
        /// <summary>
        /// 連番採番順
        /// </summary>
        [Browsable(false)]
        public long NumberOrder { get; private set; }

        #region パブリック

        /// <summary>
        /// 属性情報取得（Ｉｎｔ）
        /// 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int? GetAttributeAsInt(string key)
        {
            // Example: "12" gives 12, while "1.5", "abc", whitespace or a missing key give null.
            string t = GetAttributeRow(key);
            if (string.IsNullOrWhiteSpace(t))
            {
                return null;
            }
            int value;
            if (int.TryParse(t, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// 属性情報取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetAttributeRow(string key)
        {
            if (Attributes == null)
            {
                return null;
            }

            // The key is upper-cased with the current culture before lookup; a null key throws
            // NullReferenceException here.
            string keyU = key.ToUpper();

            if (!Attributes.ContainsKey(keyU))
            {
                return null;
            }
            return Attributes[keyU];
        }

        /// <summary>
        /// 属性情報更新（データベース未反映状態）
        /// 
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool UpdateAttributeRow(string key, string value)
        {
            // Only replaces the value of a key that already exists and never adds one; returns
            // false when there are no attributes or the key is absent.
            if (Attributes == null)
            {
                return false;
            }

            string keyU = key.ToUpper();

            if (!Attributes.ContainsKey(keyU))
            {
                return false;
            }
            Attributes[keyU] = value;
            return true;
        }

        public IDictionary<string, string> GetAllAttributeRows()
        {
            // Returns the internal dictionary itself, not a copy, so changes a caller makes show
            // up in this record.
            return Attributes;
        }

        /// <summary>
        /// 属性情報取得
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetAttribute(string key)
        {
            // Only the four basic fields are recognised, case-insensitively; any other key returns
            // the empty string, while a recognised key whose property is null returns null.
            string value = "";
            switch (key.ToUpper())
            {
                case "TAG":        // 器具番号
                    value = this.Tag;
                    break;
                case "LOCATION":   // 位置番号
                    value = this.LocationNo;
                    break;
                case "MAKER":      // メーカー
                    value = this.Maker;
                    break;
                case "CATALOGNO":  // カタログ番号
                    value = this.CatalogNo;
                    break;
            }
            return value;
        }

        /// <summary>
        /// 選択オプション取得
        /// </summary>
        /// <returns></returns>
        public CatalogItemAttribute GetOptions()
        {
            // Returns null when there are no attributes, when the option key is missing or empty,
            // or when CatalogItemAttribute.FromString returns null.
            if (Attributes == null)
            {
                return null;
            }
            CatalogItemAttribute ret = null;
            string options = "";
            if (Attributes.ContainsKey(KEY_OPTION))
            {
                options = Attributes[KEY_OPTION];
            }
            if (!string.IsNullOrEmpty(options))
            {
                ret = CatalogItemAttribute.FromString(options);
            }
            return ret;
        }

        /// <summary>
        /// 選択オプションの更新
        /// </summary>
        /// <param name="optAttr"></param>
        public bool UpdateOptions(CatalogItemAttribute optAttr)
        {
            // An option without a Group is rejected before it is serialized.
            if (optAttr == null || string.IsNullOrEmpty(optAttr.Group))
            {
                // このPageSymbolの項目列に合わない
                return false;
            }
            return UpdateOptions(optAttr.ToString());
        }

        public bool UpdateOptions(string optStr)
        {
            // The string is stored only if it parses back to a CatalogItemAttribute, and only if
            // an option entry already exists, since UpdateAttributeRow never adds keys.
            if (CatalogItemAttribute.FromString(optStr) == null)
            {
                return false;
            }
            return UpdateAttributeRow(KEY_OPTION, optStr);
        }

        /// <summary>
        /// 部品属性取得
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, string> GetAllAttributes()
        {
            // Builds a new dictionary on each call that holds only the four basic fields, unlike
            // GetAllAttributeRows, which returns the stored attributes.
            var dic = new Dictionary<string, string>()
            {
                {"TAG",         this.Tag},        // 器具番号
                {"LOCATION",    this.LocationNo}, // 位置番号
                {"MAKER",       this.Maker},      // メーカー
                {"CATALOGNO",   this.CatalogNo}  // カタログ番号
            };
            return dic;
        }

        #endregion パブリック

        #region プライベート

        /// <summary>
        /// 属性情報取得
        /// </summary>
        private IDictionary<string, string> Attributes { get { return _attributes; } }

        /// <summary>
        /// カテゴリー取得
        /// </summary>
        [Browsable(false)]
        public virtual string Category
        {
            get
            {
                // Returns null when the attributes were not loaded or have no category entry.
                return this.GetAttributeRow(XDKeyCategory);
            }
        }

        /// <summary>
        /// グループ番号取得
        /// </summary>
        [Browsable(false)]
        public string GroupNo
        {
            get
            {
                // Looked up as "GROUPNO", so the stored key must be upper-case.
                return GetAttributeRow("GROUPNO");
            }
        }

        [Browsable(false)]
        public string ParentHandle
        {
            get
            {
                return GetAttributeRow(XDKayParentHandle);
            }
        }

        /// <summary>
        /// 種別
        /// </summary>
        [Browsable(false)]
        public PageSymbolXDataIO.SymbolKind SymbolKind
        {
            get
            {
                // Compares the category with each enum name, ignoring case, and returns the first
                // match. For example, "rail" gives Rail; a null or unmatched category gives
                // Circuit.
                foreach (PageSymbolXDataIO.SymbolKind kind in Enum.GetValues(typeof(PageSymbolXDataIO.SymbolKind)))
                {
                    if (String.Compare(Category, kind.ToString(), true) == 0)
                    {
                        return kind;
                    }
                }
                return PageSymbolXDataIO.SymbolKind.Circuit;
            }
        }

        [Browsable(false)]
        public bool IsDevice
        {
            get
            {
                // Device, Rail and Duct count as devices; every other kind, including the Circuit
                // fallback, does not.
                switch (SymbolKind)
                {
                    case PageSymbolXDataIO.SymbolKind.Device:
                    case PageSymbolXDataIO.SymbolKind.Rail:
                    case PageSymbolXDataIO.SymbolKind.Duct:
                        return true;
                    default:
                        break;
                }
                return false;
            }
        }

        [Browsable(false)]
        public bool IsResizable
        {
            get
            {
                // Only Rail and Duct are resizable; this is the same test GetResizableSymbolSize
                // performs.
                switch (SymbolKind)
                {
                    case PageSymbolXDataIO.SymbolKind.Rail:
                    case PageSymbolXDataIO.SymbolKind.Duct:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The out values stay 0 whenever it returns false: the kind is not resizable, a key is
        /// missing, or a value does not parse.
        /// </summary>
        public bool GetResizableSymbolSize(out double height, out double length)
        {
            height = 0;
            length = 0;

            if (!(this.SymbolKind == PageSymbolXDataIO.SymbolKind.Rail || this.SymbolKind == PageSymbolXDataIO.SymbolKind.Duct))
            {
                return false;
            }

            if (!_attributes.ContainsKey(XDKeyHeight) || !_attributes.ContainsKey(XDKeyLength))
            {
                return false;
            }

            double h = 0;
            double l = 0;
            // Both values must parse, and they are copied to the outputs only after both succeed.
            if (!(double.TryParse(_attributes[XDKeyHeight], out h) && double.TryParse(_attributes[XDKeyLength], out l)))
            {
                return false;
            }

            height = h;
            length = l;

            return true;
        }

        /// <summary>
        /// Needs the height and both bound entries; returns null if the symbol is not resizable or
        /// any value is missing or fails to parse.
        /// </summary>
        public Extents3d? GetResizableSymbolBound()
        {
            if (!this.IsResizable)
            {
                return null;
            }

            if (!_attributes.ContainsKey(XDKeyHeight) || !_attributes.ContainsKey(XDKeyBoundW) || !_attributes.ContainsKey(XDKeyBoundH))
            {
                return null;
            }

            double boundW = 0;
            double boundH = 0;
            double height = 0;
            if (!(double.TryParse(_attributes[XDKeyHeight], out height) &&
                double.TryParse(_attributes[XDKeyBoundW], out boundW) &&
                double.TryParse(_attributes[XDKeyBoundH], out boundH)))
            {
                return null;
            }

            var start = new Point3d(this.X, this.Y, 0);
            // Example: origin (40,25) with bound values -30 and -5 gives end (10,20). The stored
            // height becomes the Z of the far corner.
            var end = new Point3d(this.X + boundW, this.Y + boundH, height);

            // Starting from a one-point extent and adding the far corner makes the min and max
            // correct even when the bound values are negative.
            var bound = new Extents3d(start,start);
            bound.AddPoint(end);

            return bound;
        }
        #endregion プライベート

        /// <summary>
        /// 部品リスト集計対象かどうか
        /// </summary>
        [Browsable(false)]
        public bool IsPartsListTarget
        {
            get
            {
                // Primary symbols always count. Group symbols count only with a non-blank maker or
                // catalog number, and every other group type is excluded.
                if (this.SymbolGroupType == SymbolGroupType.Primary)
                {
                    return true;
                }
                return this.SymbolGroupType == SymbolGroupType.Group &&
                    (!string.IsNullOrWhiteSpace(this.Maker) || !string.IsNullOrWhiteSpace(this.CatalogNo));
            }
        }
    }
}
