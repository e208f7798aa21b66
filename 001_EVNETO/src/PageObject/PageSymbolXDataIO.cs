/*
 * Gives typed access to a symbol's extended data. Each value lives under a string key in a wrapped
 * SymbolXDataIO, and the accessors here convert the stored values to and from flags, numbers,
 * handles, enums and text. ReadBuffer fills the wrapper from a ResultBuffer and WriteBuffer hands
 * its contents to one. Reading a symbol therefore means ReadBuffer followed by getters, and saving
 * one means setters followed by WriteBuffer. SetAppName chooses the application name the data is
 * filed under. Each getter passes its own fallback to the wrapper: false for flags, 1 for scales,
 * -1 for sizes and holes, empty text for handles and names.
 */
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;

using EVNETO.Common.Symbol;
using EVNETO.Common.IJEApp;

namespace EVNETO.PageObject
{
    public class PageSymbolXDataIO
    {
        public enum SymbolKind
        {
            Circuit,
            Coil,
            Setten,
            MS,
            Tanshi,
            Connector,
            Watari,
            Twist,
            Shield,
            Device,
            Duct,
            Rail,
            CableShape,
        }

        /// <summary>
        /// このシンボルの種別
        /// </summary>
        public const string KeySymbolGroupType = "SymbolGroupType";
        /// <summary>
        /// 端子(T)要素フラグ ["IsTerminal"]
        /// </summary>
        public const string KeyIsTerminal = "IsTerminal";
        /// <summary>
        /// 概念要素フラグ("IsParent")
        /// </summary>
        public const string KeyIsParent = "IsParent";
        /// <summary>
        /// 遠方信号要素フラグ("IsDeparture")
        /// </summary>
        public const string KeyIsDeparture = "IsDeparture";
        /// <summary>
        /// 線番シンボルのハンドル ["WireNoSymbolHandle"]
        /// </summary>
        public const string KeyWireNoSymbolHandle = "WireNoSymbolHandle";
        /// <summary>
        /// テーブル特定キー ["TableHandle"]
        /// </summary>
        public const string KeyTableHandle = "TableHandle";
        /// <summary>
        /// 定格属性の編集フラグ ["PrimaryConfigurable"]
        /// </summary>
        public const string KeyPrimaryConfigurable = "PrimaryConfigurable";
        /// <summary>
        /// 接点 ["Contact"]
        /// </summary>
        public const string KeyContact = "Contact";
        /// <summary>
        /// 尺度分母 ["ScaleDenominator"]
        /// </summary>
        public const string KeyScaleDenominator = "ScaleDenominator";
        /// <summary>
        /// 尺度分子 ["ScaleNumerator"]
        /// </summary>
        public const string KeyScaleNumerator = "ScaleNumerator";

        /// <summary>
        /// 分類 [AttributeKey.Category]
        /// </summary>
        public const string KeyCategory = "Category";

        /// <summary>
        /// 機器配置符号内外区分 ["LocationInOut"]
        /// </summary>
        public const string KeyLocationInOut = "LocationInOut";

        /// <summary>
        /// キャビネットシンボルのハンドル(機器配置外参照) ["LocationHandle"]
        /// </summary>
        public const string KeyLocationHandle = "LocationHandle";

        /// <summary>
        /// 機器配置外参照用レール全長 ["DeviceHeight"]
        /// </summary>
        public const string KeyDeviceHeight = "DeviceHeight";

        /// <summary>
        /// 取付穴X ["HoleX"]
        /// </summary>
        public const string KeyHoleX = "HoleX";

        /// <summary>
        /// 取付穴Y ["HoleY"]
        /// </summary>
        public const string KeyHoleY = "HoleY";

        /// <summary>
        /// 取付穴直径。["HoleDiameter"]
        /// </summary>
        public const string KeyHoleDiameter = "HoleDiameter";

        /// <summary>
        /// 取付穴間隔。["HoleInterval"]
        /// </summary>
        public const string KeyHoleInterval = "HoleInterval";

        /// <summary>
        /// ["Option"]
        /// </summary>
        public const string KeyOption = "Option";

        /// <summary>
        /// 親要素のハンドル ["ParentHandle"]
        /// </summary>
        public const string KeyParentHandle = "ParentHandle";

        /// <summary>
        /// The single store behind every accessor. The keys above are names inside it and differ
        /// from the AttributeKey tags, as DeviceHeight here differs from HEIGHT there. KeyCategory
        /// is the one key that uses the same text as its AttributeKey counterpart.
        /// </summary>
        readonly SymbolXDataIO _xDataIo;

        /// <summary>
        /// フォーマットバージョン
        /// </summary>
        public string FormatVersion { get; private set; }
        
        /// <summary>
        /// The version is only kept in FormatVersion and logged here; nothing else in this class
        /// reads it. Each construction writes one log line through the shared SystemManager logger.
        /// </summary>
        public PageSymbolXDataIO(string version = "2015071701")
        {
            FormatVersion = version;
            _xDataIo = new SymbolXDataIO();
            SystemManager.Instance.LOGGER.InfoFormat("FormatVersion={0}", FormatVersion);
        }

        public bool ReadBuffer(ResultBuffer buffer)
        {
            // The wrapper's success flag is passed through unchanged.
            return _xDataIo.ReadBuffer(buffer);
        }

        /// <summary>
        /// バッファからXDataオブジェクトを設定する
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="withAppName"></param>
        /// <returns></returns>
        public bool WriteBuffer(ResultBuffer buffer, bool withAppName = true)
        {
            // withAppName is forwarded unchanged to the wrapper.
            return _xDataIo.WriteBuffer(buffer, withAppName);
        }

        public string GetAppName()
        {
            return _xDataIo.AppName;
        }

        /// <summary>
        /// ["SymbolGroupType"] このシンボルが回路図要素のグループのどれに属するか
        /// </summary>
        /// <returns></returns>
        public SymbolGroupType GetSymbolGroupType()
        {
            // The group type is stored as a one-letter code. The fallback is the code of
            // DefaultSymbolGroupType, so a missing entry decodes to that type whenever
            // FromSingleLetterCode reverses ToSingleLetterCode.
            string singleLetterCode = _xDataIo.GetAsString(
                KeySymbolGroupType, 
                SymbolGroupTypeExt.ToSingleLetterCode(SymbolGroupTypeExt.DefaultSymbolGroupType)
            );
            return SymbolGroupTypeExt.FromSingleLetterCode(singleLetterCode);
        }

        /// <summary>
        /// 端子(T)要素フラグ ["IsTerminal"]
        /// </summary>
        /// <returns></returns>
        public bool IsTerminal()
        {
            return _xDataIo.GetAsBool(KeyIsTerminal, false);
        }

        /// <summary>
        /// 概念要素フラグ ("IsParent")
        /// </summary>
        /// <returns></returns>
        public bool IsParent()
        {
            return _xDataIo.GetAsBool(KeyIsParent, false);
        }

        public bool IsPrimaryConfigurable()
        {
            return _xDataIo.GetAsBool(KeyPrimaryConfigurable, false);
        }

        /// <summary>
        /// 接点 ["Contact"]
        /// </summary>
        public ContactType GetContact()
        {
            // Stored as text through the NO/NC converter pair. SetContact writes with ToTextNONC,
            // and an absent value reaches FromTextNONC as an empty string.
            string text = _xDataIo.GetAsString(KeyContact, "");
            return ContactTypeExt.FromTextNONC(text);
        }

        /// <summary>
        /// 尺度分母["ScaleDenominator"]
        /// </summary>
        /// <returns></returns>
        public int GetScaleDenominator()
        {
            // Both scale parts fall back to 1, so a symbol without them reads as scale 1/1 and
            // never as a zero denominator.
            return _xDataIo.GetAsInt(KeyScaleDenominator, 1);
        }

        /// <summary>
        /// 尺度分子["ScaleNumerator"]
        /// </summary>
        /// <returns></returns>
        public int GetScaleNumerator()
        {
            return _xDataIo.GetAsInt(KeyScaleNumerator, 1);
        }

        /// <summary>
        /// 遠方信号要素フラグ("IsDeparture")
        /// </summary>
        /// <returns></returns>
        public bool IsDeparture()
        {
            return _xDataIo.GetAsBool(KeyIsDeparture, false);
        }

        /// <summary>
        /// 線番シンボルのハンドル ["WireNoSymbolHandle"]
        /// </summary>
        /// <returns></returns>
        public string GetWireNoSymbolHandle()
        {
            return _xDataIo.GetAsString(KeyWireNoSymbolHandle, "");
        }

        /// <summary>
        /// 分類 [AttributeKey.Category]
        /// </summary>
        public string GetCategory()
        {
            return _xDataIo.GetAsString(KeyCategory, "");
        }

        /// <summary>
        /// 文字記号 [AttributeKey.Family]
        /// </summary>
        /// <remarks>
        /// 文字記号は Block の属性タグを使います。 
        /// </remarks>
        public string GetFamily()
        {
            // Returns null without touching the XData, so callers must handle a null family.
            return null;                
        }        
        /// <summary>
        /// テーブル特定キー ["TableHandle"]
        /// </summary>
        public string GetTableHandle()
        {
            return _xDataIo.GetAsString(KeyTableHandle, "");
        }

        public LocationInOut GetLocationInOut()
        {
            // Stored as an int. The fallback 0 goes through the same ToEnum conversion that pairs
            // with ToValue in SetLocationInOut.
            return LocationInOutExt.ToEnum(_xDataIo.GetAsInt(KeyLocationInOut, 0));
        }

        public double GetDeviceHeight()
        {
            // -1 is the fallback here and for all four hole values; callers must check for it
            // before using the number as a length.
            return _xDataIo.GetAsDouble(KeyDeviceHeight, -1);
        }

        public double GetHoleX()
        {
            return _xDataIo.GetAsDouble(KeyHoleX, -1);
        }

        public double GetHoleY()
        {
            return _xDataIo.GetAsDouble(KeyHoleY, -1);
        }

        public double GetHoleDiameter()
        {
            return _xDataIo.GetAsDouble(KeyHoleDiameter, -1);
        }

        public double GetHoleInterval()
        {
            return _xDataIo.GetAsDouble(KeyHoleInterval, -1);
        }

        public String GetLocationHandle()
        {
            return _xDataIo.GetAsString(KeyLocationHandle, "");
        }
        public String GetOption()
        {
            return _xDataIo.GetAsString(KeyOption, "");
        }
        public void SetAppName(Type symbolType)
        {
            // Type.Name carries no namespace, so two symbol classes with the same short name get
            // the same application name.
            _xDataIo.AppName = symbolType.Name;
        }

        /// <summary>
        /// ["SymbolGroupType"]
        /// </summary>
        public void SetSymbolGroupType(SymbolGroupType value)
        {
            // Writes the one-letter code that GetSymbolGroupType decodes.
            _xDataIo.SetAsString(KeySymbolGroupType, SymbolGroupTypeExt.ToSingleLetterCode(value));
        }

        /// <summary>
        /// IsTerminal [IsTerminal]
        /// </summary>
        public void SetTerminal(bool value)
        {
            _xDataIo.SetAsBool(KeyIsTerminal, value);
        }

        /// <summary>
        /// IsParent [IsParent]
        /// </summary>
        public void SetParent(bool value)
        {
            _xDataIo.SetAsBool(KeyIsParent, value);
        }

        /// <summary>
        /// [PrimaryConfigurable]
        /// </summary>
        public void SetPrimaryConfigurable(bool value)
        {
            _xDataIo.SetAsBool(KeyPrimaryConfigurable, value);
        }

        /// <summary>
        /// ["Contact"]
        /// </summary>
        public void SetContact(ContactType contact)
        {
            // Writes the text format that GetContact reads back.
            _xDataIo.SetAsString(KeyContact, ContactTypeExt.ToTextNONC(contact));
        }

        /// <summary>
        /// ["ScaleDenominator"]
        /// </summary>
        public void SetScaleDenominator(int value)
        {
            _xDataIo.SetAsInt(KeyScaleDenominator, value);
        }

        /// <summary>
        /// ["ScaleNumerator"]
        /// </summary>
        public void SetScaleNumerator(int value)
        {
            _xDataIo.SetAsInt(KeyScaleNumerator, value);
        }

        /// <summary>
        ///["IsDeparture"]
        /// </summary>
        public void SetDeparture(bool value)
        {
            _xDataIo.SetAsBool(KeyIsDeparture, value);
        }

        /// <summary>
        /// ["WireNoSymbolHandle"]
        /// </summary>
        public void SetWireNoSymbolHandle(string value)
        {
            _xDataIo.SetAsString(KeyWireNoSymbolHandle, value);
        }

        public void SetCategory(string value)
        {
            _xDataIo.SetAsString(KeyCategory, value);
        }

        public void SetTableHandle(string value)
        {
            _xDataIo.SetAsString(KeyTableHandle, value);
        }

        public void SetLocationInOut(LocationInOut value)
        {
            // The enum goes through ToValue into the int that GetLocationInOut reads back.
            _xDataIo.SetAsInt(KeyLocationInOut, LocationInOutExt.ToValue(value));
        }

        public void SetLocationHandle(string value)
        {
            _xDataIo.SetAsString(KeyLocationHandle, value);
        }

        public void SetDeviceHeight(double value)
        {
            _xDataIo.SetAsDouble(KeyDeviceHeight, value);
        }

        public void SetHoleX(double value)
        {
            _xDataIo.SetAsDouble(KeyHoleX, value);
        }

        public void SetHoleY(double value)
        {
            _xDataIo.SetAsDouble(KeyHoleY, value);
        }

        public void SetHoleDiameter(double value)
        {
            _xDataIo.SetAsDouble(KeyHoleDiameter, value);
        }

        public void SetHoleInterval(double value)
        {
            _xDataIo.SetAsDouble(KeyHoleInterval, value);
        }

        public void SetOption(string value)
        {
            _xDataIo.SetAsString(KeyOption, value);
        }

        /// <summary>
        /// The parent element's handle, exposed as a property rather than a Get/Set pair. An absent
        /// value reads as an empty string, and the setter passes its value straight to SetAsString.
        /// </summary>
        public string ParentHandle
        {
            get { return this._xDataIo.GetAsString(KeyParentHandle, string.Empty); }
            set { this._xDataIo.SetAsString(KeyParentHandle, value); }
        }
    }
}
