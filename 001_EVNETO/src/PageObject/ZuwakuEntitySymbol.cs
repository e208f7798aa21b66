/*
 * Loads and saves the XData of a frame entity symbol, which holds only an app name and a zero
 * Int16. AppLoad checks that the symbol is valid, opens the object for reading and reads its
 * version. It accepts an empty version or 2015060501 and parses under this type's name. ParseXData
 * ignores every value. AppSave stamps 2015060501 as the current version and writes the buffer from
 * CreateXData.
 */
namespace EVNETO.PageObject
{
    using EVNETO.Common.IJEApp;
    using EVNETO.Common.Symbol;
    using EVNETO.Common.Utility;
    using Valrolio.Quavirel.DatabaseServices;

    /// <summary>
    /// <para>座枠シンボル図形</para>
    /// </summary>
    public class ZuwakuEntitySymbol : Symbol
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ZuwakuEntitySymbol(ObjectId id)
            : base(id)
        {
        }

        /// <summary>
        /// XData読み込み処理
        /// </summary>
        public override bool AppLoad(Transaction tran, Database db)
        {
            // An invalid symbol returns false before any object is opened.
            if (!this.IsValid(db))
            {
                return false;
            }

            DBObject obj = this.GetDBObject(tran, db, OpenMode.ForRead);
            bool result = false;

            string version = this.GetVersion(obj);                  // バージョンを取得
            switch (version)                                        // バージョン確認
            {
                // 初期バージョン
                case "":
                // Both accepted versions load the same way, under this type's name.
                case "2015060501":
                    result = this.InternalAppLoad(obj, GetType().Name);
                    break;

                // それ以外
                default:
                    // Any other version is logged as an error, and the load fails.
                    SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
                    return false;
            }

            return result;
        }

        /// <summary>
        /// XData情報毎の解析処理（各シンボルに応じて継承側で実装）
        /// </summary>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // ここでは何もしない
            return true;
        }

        /// <summary>
        /// XData書込み処理
        /// </summary>
        public override bool AppSave(Transaction tran, Database db)
        {
            // カレントバージョン更新
            this.CurrentVersion = "2015060501";

            // 書込み実行
            return this.InternalAppSave(tran, db, this.CreateXData());
        }

        /// <summary>
        /// XDataを作成する
        /// </summary>
        /// <returns></returns>
        protected override ResultBuffer CreateXData()
        {
            // The buffer starts with this type's name as the registered app name, the same name
            // AppLoad reads under.
            ResultBuffer resbuf = new ResultBuffer();
            XDataUtility.Add(resbuf, DxfCode.ExtendedDataRegAppName, this.GetType().Name);
            XDataUtility.Add(resbuf, DxfCode.ExtendedDataInteger16, 0);        // Redoとの関係で各XDataのInt16は0

            return resbuf;
        }
    }
}
