/*
 * A preview-position marker symbol that saves extended data under its own class name: a
 * registered-application entry and one 16-bit integer set to 0, stamped with version "2015060501".
 * Loading first checks that the object is valid and is this symbol. It then accepts either an
 * empty version or that same version and rejects any other. ParseXData accepts every entry and
 * stores nothing, so neither save nor load reads or writes the Extent field.
 */
using DbCs    = Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.PageObject
{
    /// <summary>
    /// プレビュー位置指示のシンボルクラスです
    /// </summary>
    public class ReportCloneSymbol:Common.Symbol.Symbol
    {
        public DbCs.Extents3d Extent;
        public ReportCloneSymbol():base(){}
        public ReportCloneSymbol(string  handle):base(handle){}
        public ReportCloneSymbol(DbCs.ObjectId id):base(id){}

        /// <summary>
        /// アプリケーションデータを保存します。
        /// </summary>
        /// <returns>成功/失敗</returns>
        public override bool AppSave(DbCs.Transaction tran,DbCs.Database db)
        {
            // The version is set before saving, so what is written matches a version AppLoad
            // accepts.
            CurrentVersion = "2015060501";
            return InternalAppSave(tran,db, CreateXData());
        }
        /// <summary>
        /// 拡張データのリストを作成します
        /// </summary>
        protected override DbCs.ResultBuffer CreateXData()
        {
            DbCs.ResultBuffer res = new DbCs.ResultBuffer();
            // アプリケーション名
            Common.Utility.XDataUtility.Add(res, DbCs.DxfCode.ExtendedDataRegAppName, GetType().Name);
            // 拡張データ文字列保持可能数
            Common.Utility.XDataUtility.Add(res, DbCs.DxfCode.ExtendedDataInteger16, 0);
            return res;
        }
        /// <summary>
        /// アプリケーションデータを取得し、メンバに格納します。
        /// </summary>
        /// <returns>成功/失敗</returns>
        public override bool AppLoad(DbCs.Transaction tran, DbCs.Database db)
        {
            // Load fails early, before anything is opened, when the symbol is not valid in this
            // database.
            if (!IsValid(db))
            {
                return false;
            }
            DbCs.DBObject obj = GetDBObject(tran,db, DbCs.OpenMode.ForRead);
            if (!IsThisSymbol(obj))
            {
                return false;
            }
            bool bRtn = false;
            // バージョン取得して処理分岐
            switch (GetVersion(obj))
            {
                // An empty version is accepted and loaded the same way as "2015060501".
                case "":
                    break;
                case "2015060501":
                    break;
                default:
                    // バージョン不正
                    Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", GetVersion(obj));
                    // Any other version is logged as an error and load returns false without
                    // calling InternalAppLoad.
                    return false;
            }
            // The application name passed is GetType().Name, the same name CreateXData writes, so
            // a subclass reads and writes under its own name.
            bRtn = InternalAppLoad(obj, GetType().Name);
            return bRtn;
        }
        /// <summary>
        /// 拡張データ配列を分解します
        /// </summary>
        /// <param name="value"></param>
        protected override bool ParseXData(string appName, int index, DbCs.TypedValue value)
        {
            // Returns true for every entry and keeps nothing, so loading sets no member from the
            // extended data.
            return true;
        }
    }
}
