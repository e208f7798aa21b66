/*
 * Stores and reads per-drawing settings as Xrecords held in named dictionaries of a drawing
 * database's named objects dictionary, and copies plot settings from a frame drawing into the
 * current layout. Each Save method builds a delegate that fills a ResultBuffer, first writes a
 * format version record under ELE_FILE_INFO/VERSION through SaveFileInfoDictionary, then passes
 * the delegate to SaveDictionary, which stores the buffer as an Xrecord under a dictionary name
 * and key. Each Load method reads that version record first, picks a parsing delegate by the
 * version string, and hands it to LoadDictionary, which opens its own transaction and parses the
 * Xrecord. The version record is a single shared entry, so the last save of any kind decides which
 * branch every loader takes. Save methods use the caller's transaction and leave committing to the
 * caller.
 */
namespace EVNETO.Common.Utility
{
    using Valrolio.Quavirel.DatabaseServices;
    using Valrolio.Quavirel.Geometry;
    using EVNETO.Common.IJEApp;
    using EVNETO.PageObject;
    using EVNETO.ProjectObject;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    /// <summary>
    /// 図面辞書への情報の保存・読込を行うユーティリティ
    /// </summary>
    /// <created>2013/05/21</created>
    internal class DwgDictionaryUtils
    {
        #region 定数
        /// <summary>
        /// 電気図記号情報保存辞書名称
        /// </summary>
        public static readonly string DictionaryNameEleInfo = "ELE_INFO";

        /// <summary>
        /// 電気図記号定義辞書名称
        /// </summary>
        public static readonly string DictionaryNameEleSymbolDef = "ELE_SYMBOL_DEF";

        /// <summary>
        /// 図枠設定情報保存辞書名称
        /// </summary>
        public const string DictionaryNameZuwakuInfo = "ELE_ZUWAKU_DRAWING";

        /// <summary>
        /// 帳票情報保存辞書名称
        /// </summary>
        public const string DictionaryNameReportForm = "ELE_REPORTFORM";

        /// <summary>
        /// 設定図保存辞書名称
        /// </summary>
        public const string DictionaryNameSettenForm = "ELE_SETTENFORM";

        /// <summary>
        /// ファイル情報保存辞書名
        /// </summary>
        public const string DictionaryNameFileInfo = "ELE_FILE_INFO";

        /// <summary>
        /// 選択辞書名のバージョン情報キー名称
        /// </summary>
        public const string DictionaryNameVersion = "VERSION";

        #endregion 定数

        #region コンストラクタ
        /// <summary>
        /// DwgDictionaryUtils クラスのインスタンスを初期化します。
        /// </summary>
        /// <created>2013/05/21</created>
        private DwgDictionaryUtils()
        {
        }
        #endregion コンストラクタ

        #region 公開メソッド

        #region データ読込・保存

        /// <summary>
        /// 拡張データのデバイス図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsDeviceSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, int scaleDenominator, int scaleNumerator, string category = "")
        {
            // Builds the extended data for a device symbol at the given scale. Each Register
            // method below follows the same shape: a new PageSymbolXDataIO, an app name type, a
            // group type, kind-specific flags, a category, then SavePageSymbolDictionary, whose
            // result is returned unchanged. The version string passed to the constructor here is
            // not the one SavePageSymbolDictionary writes into the file info record.
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(DeviceSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Device);
            xdata.SetCategory(category);
            xdata.SetScaleDenominator(scaleDenominator);
            xdata.SetScaleNumerator(scaleNumerator);
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データの一般図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsOrdinaryCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, bool isPrimary)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(CircuitSymbol));
            // isPrimary selects both the group type and the parent flag, so true gives a Primary
            // parent entry and false gives a Normal non-parent entry.
            xdata.SetSymbolGroupType(isPrimary ? SymbolGroupType.Primary : SymbolGroupType.Normal);
            xdata.SetParent(isPrimary);
            xdata.SetTableHandle("");
            xdata.SetCategory("");

            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データのコイル回路図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsCoilCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(CircuitSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Primary);
            xdata.SetParent(true);
            // Unlike the ordinary circuit symbol, the coil symbol is fixed as a Primary parent and
            // is additionally marked as primary-configurable.
            xdata.SetPrimaryConfigurable(true);
            xdata.SetTableHandle("");
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データの接点回路図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsContactCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, ContactType contact)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(CircuitSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Normal);
            // Contact symbols are Normal, non-parent entries that carry the contact type. No table
            // handle is set for them, unlike the primary variants above.
            xdata.SetParent(false);
            xdata.SetContact(contact);
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データの端子回路図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsTerminalCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, bool isWireElement)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            // Only the app name type depends on isWireElement: true gives CircuitWireSymbol and
            // false gives CircuitSymbol. The group type, terminal flag and empty wire number
            // handle are the same in both cases.
            if (isWireElement)
            {
                // 端子台ブロックの場合には、専用ブロック
                xdata.SetAppName(typeof(CircuitWireSymbol));
            }
            else
            {
                xdata.SetAppName(typeof(CircuitSymbol));
            }

            xdata.SetSymbolGroupType(SymbolGroupType.Group);
            xdata.SetTerminal(true);
            xdata.SetWireNoSymbolHandle("");
            xdata.SetCategory("");

            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データのIO回路図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsWatariCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, bool isDepartute)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(WatariSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Normal);
            // The departure flag is the only caller-controlled value. The WatariSymbol app type,
            // the Normal group type and the empty wire number handle are fixed.
            xdata.SetDeparture(isDepartute);
            xdata.SetWireNoSymbolHandle("");
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データのシールド表記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsShieldCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(StretchCircuitSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Normal);
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データのツイスト表記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsSimpleTwistCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(SimpleTwistSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Normal);
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データのダクト設備図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsDuctDeviceSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            // Duct and rail entries use the Device group type but always get an empty category and
            // no scale, unlike RegisterAsDeviceSymbol, which takes both from the caller.
            xdata.SetAppName(typeof(DuctDeviceSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Device);
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データのレール設備図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsRailDeviceSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(RailDeviceSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Device);
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データの電線回路図記号を辞書へ保存
        /// </summary>
        public static bool RegisterAsWireCircuitSymbol(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var xdata = new PageSymbolXDataIO("2015071701");
            xdata.SetAppName(typeof(CircuitWireSymbol));
            xdata.SetSymbolGroupType(SymbolGroupType.Normal);
            xdata.SetCategory("");
            return SavePageSymbolDictionary(tran, db, xdata);
        }

        /// <summary>
        /// 拡張データを辞書へ保存
        /// </summary>
        public static bool SavePageSymbolDictionary(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, PageSymbolXDataIO data)
        {
            // A null argument is logged and rejected before anything is written, including the
            // version record.
            if (null == data)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("PageSymbolXDataIOデータが空。");
                return false;
            }

            var writeBuffer = new Func<ResultBuffer, bool>((ResultBuffer buf) =>
            {
                // WriteBuffer is called with true, and its boolean result becomes the delegate's
                // result. A false here makes SaveDictionary return before any Xrecord is created.
                if (false == data.WriteBuffer(buf, true))
                {
                    return false;
                }

                return true;
            });

            // The version record is written first. If it fails, the symbol record is never
            // touched. If the symbol write fails afterwards, the version record has already been
            // set in the caller's transaction.
            if (false == SaveFileInfoDictionary(tran, db, "2015060501"))
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("Dictionaryのバージョン保存に失敗。");
                return false;
            }

            // The symbol data goes into the ELE_INFO dictionary under the ELE_SYMBOL_DEF key. That
            // dictionary is created by GetDictionaryObject if it does not exist yet.
            if (false == SaveDictionary(tran, db, DictionaryNameEleInfo, DictionaryNameEleSymbolDef, writeBuffer))
            {
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの保存に失敗。{0}/{1}", DictionaryNameEleInfo, DictionaryNameEleSymbolDef);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 辞書から拡張データを取得
        /// </summary>
        public static PageSymbolXDataIO LoadPageSymbolDictionary(Valrolio.Quavirel.DatabaseServices.Database db)
        {
            // LoadFileInfoDictionary throws InvalidOperationException when the version record
            // exists but holds no values. This method does not catch that exception.
            var formatVersion = LoadFileInfoDictionary(db);
            // The object is built with the stored version so that ReadBuffer parses according to
            // it. It is created before the version check, so an unsupported version still discards
            // it and returns null.
            var xdata = new PageSymbolXDataIO(formatVersion);
            var readBuffer = new Func<Xrecord, bool>((Xrecord xrec) =>
            {
                if (false == xdata.ReadBuffer(xrec.Data))
                {
                    return false;
                }

                return true;
            });

            // The empty string covers drawings that have no version record, because
            // LoadFileInfoDictionary returns "" in that case. Any other version, such as
            // "2015060624" left by SaveZuwakuDictionary, logs an error and yields null.
            switch (formatVersion)
            {
                case "":
                case "2015060501":
                case "2015071701":
                    if (false == LoadDictionary(db, DictionaryNameEleInfo, DictionaryNameEleSymbolDef, readBuffer))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの読込に失敗。{0}/{1}", DictionaryNameEleInfo, DictionaryNameEleSymbolDef);
                        return null;
                    }

                    break;
                default:
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", formatVersion);
                    return null;
            }

            return xdata;
        }

        /// <summary>
        /// 図枠設定情報を保存する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">図枠図データベース</param>
        /// <param name="zuwaku">書込む図枠データ</param>
        /// <returns>true:成功　false:失敗</returns>
        public static bool SaveZuwakuDictionary(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, ZuwakuInfo zuwaku)
        {
            if (null == zuwaku)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("ZuwakuInfoデータが空。");
                return false;
            }

            // Writes 20 values in a fixed order. Their positions must stay aligned with the
            // indexes used by readBuffer2. The two SelectCountType values are written as Integer16
            // and are read back by comparing them with 1.
            Func<ResultBuffer, bool> writeBuffer = delegate(ResultBuffer buffer)
            {
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.PaperHeight);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.PaperWidth);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.MarginTop);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.MarginBottom);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.MarginRight);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.MarginLeft);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.AddressLine);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.RowNumberFlg);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.RowCount);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.ColNumberFlg);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.ColCount);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, zuwaku.NoAddressNumber);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, zuwaku.NoAddressString);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.AddressHeigh);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataReal, zuwaku.AddressWidth);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, zuwaku.AddressColNames);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, zuwaku.AddressRowNames);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataWorldXCoordinate, zuwaku.BasePoint);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.SelectCountTypeCol);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, zuwaku.SelectCountTypeRow);
                return true;
            };

            // This is the version string that makes LoadZuwakuDictionary choose readBuffer2 with
            // its 20-value layout. All other save methods here write "2015060501" instead.
            if (false == SaveFileInfoDictionary(tran, db, "2015060624"))
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("Dictionaryのバージョン保存に失敗。");
                return false;
            }

            if (false == SaveDictionary(tran, db, DictionaryNameZuwakuInfo, DictionaryNameZuwakuInfo, writeBuffer))
            {
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの保存に失敗。{0}/{1}", DictionaryNameZuwakuInfo, DictionaryNameZuwakuInfo);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 図枠の設定情報を取得する
        /// </summary>
        /// <param name="db">図枠図データベース</param>
        /// <returns>取得した図枠設定情報（失敗時はnull）</returns>
        public static ZuwakuInfo LoadZuwakuDictionary(Valrolio.Quavirel.DatabaseServices.Database db)
        {
            // The result object is created up front and filled by whichever delegate runs. Fields
            // that a delegate does not read keep their ZuwakuInfo defaults.
            ZuwakuInfo zuwaku = new ZuwakuInfo();

            Func<Xrecord, bool> readBuffer = delegate(Xrecord xrec)
            {
                TypedValue[] values = xrec.Data.AsArray();
                // The older layout has 18 values. With fewer, the delegate returns false and
                // LoadZuwakuDictionary returns null. Values beyond index 17 are ignored.
                if (values.Count() < 18)
                {
                    return false;
                }

                //1.図枠設定情報
                zuwaku.PaperHeight = (double)values[0].Value;
                // Each unboxing cast must match the stored type exactly. For example, a short
                // stored where a double is expected throws InvalidCastException, and nothing in
                // this method catches it.
                zuwaku.PaperWidth = (double)values[1].Value;

                zuwaku.MarginTop = (double)values[2].Value;
                zuwaku.MarginBottom = (double)values[3].Value;
                zuwaku.MarginRight = (double)values[4].Value;
                zuwaku.MarginLeft = (double)values[5].Value;
                //2.番地枠情報
                zuwaku.AddressLine = (ZuwakuInfo.AddressLineType)(short)values[6].Value;

                zuwaku.RowNumberFlg = (ZuwakuInfo.NumberType)(short)values[7].Value;
                zuwaku.RowCount = (short)values[8].Value;

                zuwaku.ColNumberFlg = (ZuwakuInfo.NumberType)(short)values[9].Value;
                zuwaku.ColCount = (short)values[10].Value;
                //3.番地文字情報
                zuwaku.NoAddressNumber = (string)values[11].Value;
                zuwaku.NoAddressString = (string)values[12].Value;

                zuwaku.AddressHeigh = (double)values[13].Value;
                zuwaku.AddressWidth = (double)values[14].Value;

                zuwaku.AddressColNames = (string)values[15].Value;
                zuwaku.AddressRowNames = (string)values[16].Value;

                // Index 17 is the value written with the world X coordinate code and is read back
                // as a Point3d.
                zuwaku.BasePoint = (Point3d)values[17].Value;

                return true;
            };

            // Unboxes the value as a short: 1 maps to true and any other short maps to false. A
            // value of any other type throws on the cast.
            Func<object, bool> getBoolValue = delegate(object obj)
            {
                if ((short)obj == 1)
                {
                    return true;
                }

                return false;
            };

            Func<Xrecord, bool> readBuffer2 = delegate(Xrecord xrec)
            {
                TypedValue[] values = xrec.Data.AsArray();
                // The newer layout needs all 20 values. The first 18 are parsed exactly as in
                // readBuffer, and the two flags at indexes 18 and 19 are added.
                if (values.Count() < 20)
                {
                    return false;
                }

                //1.図枠設定情報
                zuwaku.PaperHeight = (double)values[0].Value;
                zuwaku.PaperWidth = (double)values[1].Value;

                zuwaku.MarginTop = (double)values[2].Value;
                zuwaku.MarginBottom = (double)values[3].Value;
                zuwaku.MarginRight = (double)values[4].Value;
                zuwaku.MarginLeft = (double)values[5].Value;
                //2.番地枠情報
                zuwaku.AddressLine = (ZuwakuInfo.AddressLineType)(short)values[6].Value;

                zuwaku.RowNumberFlg = (ZuwakuInfo.NumberType)(short)values[7].Value;
                zuwaku.RowCount = (short)values[8].Value;

                zuwaku.ColNumberFlg = (ZuwakuInfo.NumberType)(short)values[9].Value;
                zuwaku.ColCount = (short)values[10].Value;
                //3.番地文字情報
                zuwaku.NoAddressNumber = (string)values[11].Value;
                zuwaku.NoAddressString = (string)values[12].Value;

                zuwaku.AddressHeigh = (double)values[13].Value;
                zuwaku.AddressWidth = (double)values[14].Value;

                zuwaku.AddressColNames = (string)values[15].Value;
                zuwaku.AddressRowNames = (string)values[16].Value;

                zuwaku.BasePoint = (Point3d)values[17].Value;

                // Under the 18-value layout these two flags are not read at all and keep their
                // defaults.
                zuwaku.SelectCountTypeCol = getBoolValue.Invoke(values[18].Value);
                zuwaku.SelectCountTypeRow = getBoolValue.Invoke(values[19].Value);

                return true;
            };

            var formatVersion = LoadFileInfoDictionary(db);
            // Maps the stored version to a layout. "" and "2015060501" use the 18-value reader,
            // "2015060624" uses the 20-value reader, and anything else returns null.
            switch (formatVersion)
            {
                case "":
                case "2015060501":
                    if (false == LoadDictionary(db, DictionaryNameZuwakuInfo, DictionaryNameZuwakuInfo, readBuffer))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの読込に失敗。{0}/{1}", DictionaryNameZuwakuInfo, DictionaryNameZuwakuInfo);
                        return null;
                    }

                    break;
                case "2015060624":
                    if (false == LoadDictionary(db, DictionaryNameZuwakuInfo, DictionaryNameZuwakuInfo, readBuffer2))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの読込に失敗。{0}/{1}", DictionaryNameZuwakuInfo, DictionaryNameZuwakuInfo);
                        return null;
                    }

                    break;
                default:
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", formatVersion);
                    return null;
            }

            return zuwaku;
        }

        /// <summary>
        /// 帳票情報を保存する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象図面データベース</param>
        /// <param name="data">保存する帳票情報</param>
        /// <returns>true:成功　false:失敗</returns>
        public static bool SaveReportFormDictionary(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, ReportFormInfo data)
        {
            // Writes the two enum values as shorts in the order CategoryType, then Direction, and
            // readBuffer casts them back through short. data is first dereferenced only when
            // SaveDictionary invokes this delegate, which happens after the version record is
            // written.
            Func<ResultBuffer, bool> writeBuffer = delegate(ResultBuffer buffer)
            {
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, (short)data.CategoryType);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataInteger16, (short)data.Direction);
                return true;
            };

            if (false == SaveFileInfoDictionary(tran, db, "2015060501"))
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("Dictionaryのバージョン保存に失敗。");
                return false;
            }

            if (false == SaveDictionary(tran, db, DictionaryNameReportForm, DictionaryNameReportForm, writeBuffer))
            {
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの保存に失敗。{0}/{1}", DictionaryNameReportForm, DictionaryNameReportForm);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 帳票情報を取得する
        /// </summary>
        /// <param name="db">対象図面データベース</param>
        /// <returns>取得した帳票情報</returns>
        public static ReportFormInfo LoadReportFormDictionary(Valrolio.Quavirel.DatabaseServices.Database db)
        {
            // Filled in place by readBuffer. It is returned only when the version is accepted and
            // the record parses.
            ReportFormInfo data = new ReportFormInfo();

            Func<Xrecord, bool> readBuffer = delegate(Xrecord xrec)
            {
                TypedValue[] values = xrec.Data.AsArray();
                // Both enum values are required. A record with fewer than two values makes the
                // load return null.
                if (values.Count() < 2)
                {
                    return false;
                }

                data.CategoryType = (SheetAttribute.Category)(short)values[0].Value;
                data.Direction = (SheetAttribute.Direction)(short)values[1].Value;
                return true;
            };

            var formatVersion = LoadFileInfoDictionary(db);
            switch (formatVersion)
            {
                case "":
                case "2015060501":
                    if (false == LoadDictionary(db, DictionaryNameReportForm, DictionaryNameReportForm, readBuffer))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの読込に失敗。{0}/{1}", DictionaryNameReportForm, DictionaryNameReportForm);
                        return null;
                    }

                    break;
                default:
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", formatVersion);
                    return null;
            }

            return data;
        }

        /// <summary>
        /// 設定図保存Dictionaryを保存する
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象図面データベース</param>
        /// <returns>true/false = 成功/失敗</returns>
        public static bool SaveSettenFormDictionary(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            // The single string acts as a presence marker. LoadSettenFormDictionary checks only
            // that a first value exists, not what it contains.
            Func<ResultBuffer, bool> writeBuffer = delegate(ResultBuffer buffer)
            {
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, "SettenForm");
                return true;
            };

            if (false == SaveFileInfoDictionary(tran, db, "2015060501"))
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("Dictionaryのバージョン保存に失敗。");
                return false;
            }

            if (false == SaveDictionary(tran, db, DictionaryNameSettenForm, DictionaryNameSettenForm, writeBuffer))
            {
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの保存に失敗。{0}/{1}", DictionaryNameSettenForm, DictionaryNameSettenForm);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 設定図保存辞書を読み込む
        /// </summary>
        /// <param name="db">対象図面データベース</param>
        /// <returns>true/false = 成功/失敗</returns>
        public static bool LoadSettenFormDictionary(Valrolio.Quavirel.DatabaseServices.Database db)
        {
            Func<Xrecord, bool> readBuffer = delegate(Xrecord xrec)
            {
                TypedValue[] values = xrec.Data.AsArray();
                if (values.Count() < 1)
                {
                    return false;
                }

                // A record whose first value is null counts as absent, the same as a record with
                // no values.
                if (null == values[0].Value)
                {
                    return false;
                }

                return true;
            };

            var formatVersion = LoadFileInfoDictionary(db);
            // False is returned both for a missing or invalid record and for an unsupported
            // version, so callers cannot tell these cases apart from the return value.
            switch (formatVersion)
            {
                case "":
                case "2015060501":
                    if (false == LoadDictionary(db, DictionaryNameSettenForm, DictionaryNameSettenForm, readBuffer))
                    {
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの読込に失敗。{0}/{1}", DictionaryNameSettenForm, DictionaryNameSettenForm);
                        return false;
                    }

                    break;
                default:
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", formatVersion);
                    return false;
            }

            return true;
        }
        #endregion データ読込・保存

        #region 便利メソッド

        /// <summary>
        /// レイアウトIdを取得
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">図面データベース</param>
        /// <returns>現在のレイアウトのId（見つからない場合はObjectId.Null）</returns>
        public static ObjectId GetCurrentLayoutId(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            // GetDictionaryObject creates an empty ACAD_LAYOUT entry if there is none. The current
            // layout name is then not contained, and ObjectId.Null is returned.
            DBDictionary layDict = GetDictionaryObject(tran, db, "ACAD_LAYOUT");
            if (null == layDict || false == layDict.Contains(LayoutManager.Current.CurrentLayout))
            {
                return ObjectId.Null;
            }

            return layDict.GetAt(LayoutManager.Current.CurrentLayout);
        }

        /// <summary>
        /// バージョン情報を保存
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">図面データベース</param>
        /// <param name="formatVersion">フォーマットバージョン番号</param>
        /// <returns>true/false = 成功/失敗</returns>
        public static bool SaveFileInfoDictionary(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, string formatVersion)
        {
            // The release version is fetched once, outside the delegate. It is stored next to the
            // format version but is never read back in this class.
            string releaseVersion = SystemManager.GetReleaseVersion();
            var writeBuffer = new Func<ResultBuffer, bool>((ResultBuffer buffer) =>
            {
                // The format version must stay first, because LoadFileInfoDictionary reads only
                // index 0.
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, formatVersion);
                XDataUtility.Add(buffer, DxfCode.ExtendedDataAsciiString, releaseVersion);
                return true;
            });

            // 辞書を保存
            if (false == SaveDictionary(tran, db, DictionaryNameFileInfo, DictionaryNameVersion, writeBuffer))
            {
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの保存に失敗。{0}/{1}", DictionaryNameFileInfo, DictionaryNameVersion);
                return false;
            }

            // Reached only after the record has been placed in the caller's transaction.
            // Committing it is still up to the caller.
            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("CurrentVersion:Format={0} / Release={1}", formatVersion, releaseVersion);
            return true;
        }

        /// <summary>
        /// バージョン情報を取得
        /// </summary>
        /// <param name="db">図面データベース</param>
        /// <returns>取得したフォーマットバージョン番号</returns>
        public static string LoadFileInfoDictionary(Valrolio.Quavirel.DatabaseServices.Database db)
        {
            // result becomes false only when the record exists but is empty. That is the one case
            // that throws below; a missing record just leaves version as "".
            bool result = true;
            string version = "";
            var readBuffer = new Func<Xrecord, bool>((Xrecord xrec) =>
            {
                TypedValue[] values = xrec.Data.AsArray();
                if (0 >= values.Count())
                {
                    result = false;
                    return false;
                }

                // The first value is unboxed as a string. A non-string value there throws
                // InvalidCastException out of LoadDictionary.
                version = (string)values[0].Value;
                return true;
            });

            // 辞書を読込
            if (false == LoadDictionary(db, DictionaryNameFileInfo, DictionaryNameVersion, readBuffer))
            {
                // A missing dictionary or key is only logged, and version stays "". Every loader
                // switch in this class accepts "" and treats it as the oldest layout.
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Dictionaryの読込に失敗。{0}/{1}", DictionaryNameFileInfo, DictionaryNameVersion);
            }

            if (false == result)
            {
                // This throw propagates to every Load method, none of which catches it.
                throw new InvalidOperationException("Dictionaryのバージョン情報の読込に失敗しました。");
            }

            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("■CurrentVersion:Format={0}■", version);
            return version;
        }

        /// <summary>
        /// 辞書名前から辞書を取得する。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">図面データベース</param>
        /// <param name="dictionaryName">辞書名</param>
        /// <returns>辞書</returns>
        private static DBDictionary GetDictionaryObject(
            Valrolio.Quavirel.DatabaseServices.Transaction tran
            , Valrolio.Quavirel.DatabaseServices.Database db
            , string dictionaryName)
        {
            // 辞書取得
            DBDictionary namedDict = tran.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead)
                as DBDictionary;
            // Without a named objects dictionary there is nowhere to create entries, so both
            // SaveDictionary and LoadDictionary see null and return false.
            if (null == namedDict)
            {
                return null;
            }

            // 対象辞書が存在しない場合は新規登録
            if (false == namedDict.Contains(dictionaryName))
            {
                // The named objects dictionary is upgraded to write only when an entry must be
                // added. Because LoadDictionary also comes through here, a read can create an
                // empty dictionary inside its own transaction.
                using (DBDictionary newDict = new DBDictionary())
                {
                    namedDict.UpgradeOpen();
                    namedDict.SetAt(dictionaryName, newDict);
                    tran.AddNewlyCreatedDBObject(newDict, true);
                }
            }

            // Reopened for read only. SaveDictionary calls UpgradeOpen before writing to it.
            DBDictionary dictObject = tran.GetObject(namedDict.GetAt(dictionaryName)
                , OpenMode.ForRead) as DBDictionary;

            return dictObject;
        }

        /// <summary>
        /// 指定した図枠のプロットするレイアウト名リストの取得
        /// </summary>
        /// <param name="zuwakuPath">取得する図枠ファイルパス</param>
        /// <returns>下図レイアウトのリスト</returns>
        public static List<string> GetDwgPlotSettingNames(string zuwakuPath)
        {
            try
            {
                // Returns null for a missing file, for a drawing with no plot settings, and for
                // any exception, so these outcomes look the same to the caller.
                if (File.Exists(zuwakuPath) == false)
                {
                    IJEApp.SystemManager.Instance.LOGGER.WarnFormat("対象の図枠ファイルが存在しない : path={0}", zuwakuPath);
                    return null;
                }

                // A separate database that is not tied to an open document. It is disposed by the
                // using block after the names have been copied out.
                using (Valrolio.Quavirel.DatabaseServices.Database db = new Valrolio.Quavirel.DatabaseServices.Database(false, true))
                {
                    // Opens the file with FileShare.Read and an empty password string.
                    db.ReadDwgFile(zuwakuPath, FileShare.Read, true, "");

                    using (Valrolio.Quavirel.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        DBDictionary plotSettDict = tr.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForRead) as DBDictionary;

                        /** プロット設定名のみ取得する */
                        List<string> plotterNames =
                        (from DBDictionaryEntry plotSet in plotSettDict
                         select plotSet.Key).ToList();
                        // The keys are copied into a list before the commit, so they remain usable
                        // after the transaction and database are disposed.
                        tr.Commit();

                        if (plotterNames.Count == 0)
                        {
                            return null;
                        }

                        return plotterNames;
                    }
                }
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Error(e);
            }

            return null;
        }

        /// <summary>
        /// プロットするレイアウトを下図から複写する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">図面データベース</param>
        /// <param name="dwgPlotNames">下図のプロット設定名リスト</param>
        /// <returns>true/false = 成功/失敗</returns>
        public static bool SetPlotSetting(Transaction tr, Database db, List<string> dwgPlotNames)
        {
            // Null is what GetDwgPlotSettingNames returns for a missing file or an empty list, so
            // that case counts as nothing to copy and as success.
            if (dwgPlotNames == null)
            {
                // 取得する名前がない場合は、そのまま終了
                return true;
            }

            try
            {
                DBDictionary plotSettDict = tr.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForRead) as DBDictionary;
                if (null == plotSettDict)
                {
                    return false;
                }

                // Only the first name is used. An empty list throws ArgumentOutOfRangeException at
                // [0], which the catch below turns into false.
                PlotSettings settD = tr.GetObject(plotSettDict.GetAt(dwgPlotNames[0]), OpenMode.ForRead) as PlotSettings;
                // This yields ObjectId.Null when the current layout is not found in ACAD_LAYOUT.
                // The as-cast then leaves lay null or the call throws, and both outcomes end in
                // false.
                ObjectId layId = GetCurrentLayoutId(tr, db);
                Layout lay = tr.GetObject(layId, OpenMode.ForRead) as Layout;
                if (null == lay)
                {
                    return false;
                }

                // The layout is upgraded to write, and the plot configuration is copied from the
                // frame drawing's first plot settings entry into it.
                lay.UpgradeOpen();
                lay.CopyFrom(settD);

                return true;
            }
            catch (Exception e)
            {
                // Any exception from the lookups or the copy is logged and reported as false, not
                // rethrown.
                IJEApp.SystemManager.Instance.LOGGER.Error(e);
                return false;
            }
        }
        #endregion 便利メソッド

        #endregion 公開メソッド

        #region 非公開メソッド
        /// <summary>
        /// 辞書保存
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">書込む図面データベース</param>
        /// <param name="dictName">辞書名称</param>
        /// <param name="dictTitle">辞書キー名称</param>
        /// <param name="writeBuffer">保存データ生成用デリゲート</param>
        /// <returns>true/false = 成功/失敗</returns>
        private static bool SaveDictionary(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, string dictName, string dictTitle, Func<ResultBuffer, bool> writeBuffer)
        {
            // Both the dictionary name and the key are required. This check runs before any
            // delegate is invoked.
            if (string.IsNullOrEmpty(dictName) || string.IsNullOrEmpty(dictTitle))
            {
                return false;
            }

            // Creates the named dictionary if needed, inside the caller's transaction.
            DBDictionary dictObject = GetDictionaryObject(tran, db, dictName);
            if (null == dictObject)
            {
                return false;
            }

            // Must be upgraded before SetAt, because GetDictionaryObject returns the dictionary
            // opened for read.
            dictObject.UpgradeOpen();
            using (ResultBuffer buf = new ResultBuffer())
            {
                // The delegate fills the buffer. If it reports false, no Xrecord is created and
                // the dictionary is left unchanged apart from being open for write.
                if (false == writeBuffer.Invoke(buf))
                {
                    return false;
                }

                using (Xrecord plotDict = new Xrecord())
                {
                    plotDict.Data = buf;
                    // The new Xrecord is stored under dictTitle and registered with the caller's
                    // transaction, which owns committing it.
                    dictObject.SetAt(dictTitle, plotDict);
                    tran.AddNewlyCreatedDBObject(plotDict, true);
                }
            }

            return true;
        }

        /// <summary>
        /// 辞書読込
        /// </summary>
        /// <param name="db">読込む図面データベース</param>
        /// <param name="dictName">辞書名称</param>
        /// <param name="dictTitle">辞書キー名称</param>
        /// <param name="readBuffer">読込データ解析用デリゲート</param>
        /// <returns>true/false = 成功/失敗</returns>
        private static bool LoadDictionary(Valrolio.Quavirel.DatabaseServices.Database db, string dictName, string dictTitle, Func<Xrecord, bool> readBuffer)
        {
            // Rejects empty names before opening a transaction. The caller sees this as an
            // ordinary load failure.
            if (string.IsNullOrEmpty(dictName) || string.IsNullOrEmpty(dictTitle))
            {
                return false;
            }

            // Opens its own transaction, so loads do not need a caller transaction. It is not
            // committed here, and any dictionary that GetDictionaryObject creates belongs to this
            // transaction.
            using (Valrolio.Quavirel.DatabaseServices.Transaction tran = db.TransactionManager.StartTransaction())
            {
                DBDictionary dictObject = GetDictionaryObject(tran, db, dictName);
                if (null == dictObject)
                {
                    return false;
                }

                // A missing key returns false without calling the delegate. LoadFileInfoDictionary
                // then keeps "" as the version.
                if (false == dictObject.Contains(dictTitle))
                {
                    return false;
                }

                ObjectId rdId = dictObject.GetAt(dictTitle);
                // Null or erased entries are treated the same as a missing key.
                if (rdId.IsNull || rdId.IsErased)
                {
                    return false;
                }

                // The delegate's result is returned as the load result. The parsed values have
                // already been written into the object captured by the delegate.
                Xrecord xrec = tran.GetObject(rdId, OpenMode.ForRead) as Xrecord;
                return readBuffer.Invoke(xrec);
            }
        }
        #endregion 非公開メソッド
    }
}
