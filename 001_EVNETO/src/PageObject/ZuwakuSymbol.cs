/*
 * Loads and saves the settings of a drawing frame block (paper size, margins, address row and
 * column layout, and a path), which are held in Info and stored as XData on a block reference.
 * AppLoad checks that the object is valid and is a block reference. It accepts only the listed
 * stored versions and passes the object to InternalAppLoad under the class name. ParseXData maps
 * numbered XData values onto Info, and OnAppLoad records the block's geometric extents. AppSave
 * stamps the current version and writes the buffer that CreateXData builds.
 */
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.PageObject
{
	/// <summary>
    /// 図枠シンボルクラス
    /// </summary>
    public class ZuwakuSymbol : EVNETO.Common.Symbol.Symbol
    {
        /// <summary>
        /// 外形サイズ領域
        /// </summary>
        public Extents3d Extent;
        /// <summary>
        /// 図枠シンボルXData
        /// </summary>
        public ZuwakuInfo Info = new ZuwakuInfo();

        /// <summary>
        /// 初期化なしコンストラクタ
        /// </summary>
        public ZuwakuSymbol()
            : base()
        {
        }

        /// <summary>
        /// ハンドル番号からのコンストラクタ
        /// </summary>
        /// <param name="handle">ハンドル番号</param>
        public ZuwakuSymbol(string handle) 
            : base(handle)
        {
        }

        /// <summary>
        /// エンティティIDからのコンストラクタ
        /// </summary>
        /// <param name="id">エンティティID</param>
        public ZuwakuSymbol(ObjectId id) 
            : base(id)
        {
        }

        /// <summary>
        /// データ読み込み
        /// </summary>
        /// <returns>成功か</returns>
        public override bool AppLoad(Transaction tran, Database db)
        {
            // Returns false before reading anything when the symbol is not valid in this database,
            // and again when the object is not a block reference.
            if (!IsValid(db))
            {
                return false;
            }

            DBObject dbObj = this.GetDBObject(tran, db, OpenMode.ForRead);
            if (!IsThisSymbol(dbObj, typeof(BlockReference)))
            {
                return false;
            }

            // The result stays false unless an accepted version runs the load.
            bool bRtn = false;
            
            string version = GetVersion(dbObj);
            // The three accepted version values share one load path, and any other version is
            // logged and rejected. A new value written by AppSave must therefore be added here, or
            // drawings saved with it will no longer load.
            switch (version)
            {
                case ""://初期値
                case "2015060501"://20150605
                case "2015060624"://20150606
                    //XDataロード
                    bRtn = this.InternalAppLoad(dbObj, this.GetType().Name);
                    break;
                default:
                    EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
                    return false;
            }
            
            // For an accepted version this is whatever InternalAppLoad reported.
            return bRtn;
        }

        /// <summary>
        /// オリジナルオブジェクト読み込み時の追加処理
        /// </summary>
        /// <param name="ent">読み出し対象エンティティ</param>
        protected override void OnAppLoad(Entity ent)
        {
            //追加の初期化処理
            BlockReference blockRef = ent as BlockReference;
            // Extent is updated only when the entity is a block reference; otherwise it keeps its
            // previous value.
            if (blockRef != null)
            {
                Extent = blockRef.GeometricExtents;
            }

        }

        /// <summary>
        /// XData解析
        /// </summary>
        /// <param name="appName">アプリケーション名</param>
        /// <param name="index">XDataインデックス</param>
        /// <param name="value">XData値</param>
        /// <returns>成功か</returns>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // The index selects the Info field, and indexes 1 to 21 follow the order in which
            // CreateXData writes values after the application name. Any other index is ignored,
            // and the method returns true in every case.
            switch (index)
            {
                case 1:
                    Info.PaperHeight = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.PaperHeight);
                    break;
                case 2:
                    Info.PaperWidth = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.PaperWidth);
                    break;
                case 3:
                    Info.MarginTop = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.MarginTop);
                    break;
                case 4:
                    Info.MarginBottom = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.MarginBottom);
                    break;
                case 5:
                    Info.MarginRight = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.MarginRight);
                    break;
                case 6:
                    Info.MarginLeft = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.MarginLeft);
                    break;
                case 7:
                    // Enum fields are passed in and read back as int, then cast to the enum;
                    // ColNumberFlg and RowNumberFlg work the same way.
                    Info.AddressLine = (ZuwakuInfo.AddressLineType)EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, (int)Info.AddressLine);
                    break;
                case 8:
                    Info.ColNumberFlg = (ZuwakuInfo.NumberType)EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, (int)Info.ColNumberFlg);
                    break;
                case 9:
                    Info.ColCount = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.ColCount);
                    break;
                case 10:
                    Info.RowNumberFlg = (ZuwakuInfo.NumberType)EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, (int)Info.RowNumberFlg);
                    break;
                case 11:
                    Info.RowCount = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.RowCount);
                    break;
                case 12:
                    Info.NoAddressNumber = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.NoAddressNumber);
                    break;
                case 13:
                    Info.NoAddressString = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.NoAddressString);
                    break;
                case 14:
                    Info.AddressHeigh = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.AddressHeigh);
                    break;
                case 15:
                    Info.AddressWidth = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.AddressWidth);
                    break;
                case 16:
                    Info.AddressColNames = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.AddressColNames);
                    break;
                case 17:
                    Info.AddressRowNames = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.AddressRowNames);
                    break;
                case 18:
                    // BasePoint is the one point-valued field; CreateXData writes it as a world
                    // coordinate.
                    Info.BasePoint = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.BasePoint);
                    break;
                case 19:
                    Info.SelectCountTypeCol = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.SelectCountTypeCol);
                    break;
                case 20:
                    Info.SelectCountTypeRow = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.SelectCountTypeRow);
                    break;
                case 21:
                    Info.Path = EVNETO.Common.Utility.XDataUtility.GetXDataValue(value, Info.Path);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// データ保存
        /// </summary>
        /// <returns>成功か</returns>
        public override bool AppSave(Transaction tran, Database db)
        {
            // The version stamped here is one that AppLoad accepts, so a saved frame loads again.
            CurrentVersion = "2015060624";

            return this.InternalAppSave(tran, db, this.CreateXData());
        }

        /// <summary>
        /// XData構築
        /// </summary>
        protected override ResultBuffer CreateXData()
        {
            // The application name comes first, then the Info values in the order ParseXData
            // expects: index 1 is PaperHeight and index 21 is Path. Reordering, inserting or
            // removing an entry here without the matching change in ParseXData would load values
            // into the wrong fields.
            ResultBuffer rb = new ResultBuffer();

            // The class name serves as the application name, the same name AppLoad passes to
            // InternalAppLoad.
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, this.GetType().Name);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.PaperHeight);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.PaperWidth);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.MarginTop);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.MarginBottom);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.MarginRight);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.MarginLeft);
            // AddressLine, the numbering flags, the counts and the selection types are written as
            // 16-bit integers, while sizes and margins use reals and names use strings.
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.AddressLine);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.ColNumberFlg);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.ColCount);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.RowNumberFlg);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.RowCount);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Info.NoAddressNumber);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Info.NoAddressString);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.AddressHeigh);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Info.AddressWidth);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Info.AddressColNames);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Info.AddressRowNames);
            // BasePoint is stored as a world coordinate point rather than as a real.
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataWorldXCoordinate, Info.BasePoint);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.SelectCountTypeCol);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataInteger16, Info.SelectCountTypeRow);
            EVNETO.Common.Utility.XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Info.Path);

            return rb;
        }
    }

}
