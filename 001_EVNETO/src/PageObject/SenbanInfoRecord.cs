/*
 * Holds one row of the wire-number table as seven strings that are copied from the DataRow when
 * the object is built and are read-only afterwards. Each column is read through
 * Misc.Field<string>, using a column name from DWG_SenbanSymbol. GetWireDefValue maps an attribute
 * key to one of six of these values: wire number, name, color, kind, width and remarks. Any other
 * key gives null, and WireNumberType has no key mapped to it.
 */
using System.Data;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 線番情報テーブルの情報オブジェクト
    /// </summary>
    public class SenbanInfoRecord
    {
        /// <summary>
        /// 線番
        /// </summary>
        public string WireNo { get; private set; }

        /// <summary>
        /// 線名
        /// </summary>
        public string WireName { get; private set; }

        /// <summary>
        /// 線色
        /// </summary>
        public string WireColor { get; private set; }

        /// <summary>
        /// 線幅
        /// </summary>
        public string WireWidth { get; private set; }

        /// <summary>
        /// 線種
        /// </summary>
        public string WireKind { get; private set; }

        /// <summary>
        /// 備考
        /// </summary>
        public string WireDesc { get; private set; }

        /// <summary>
        /// 数字線種類
        /// </summary>
        public string WireNumberType { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="row"></param>
        public SenbanInfoRecord(DataRow row) {
            this.WireNo         = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.WireNo);
            this.WireName       = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.WireName);
            this.WireColor      = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Color);
            this.WireWidth      = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Width);
            this.WireKind       = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Kind);
            this.WireDesc       = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Desc);
            this.WireNumberType = Common.Utility.Misc.Field<string>(row, Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.WireNumberType);
        }

        /// <summary>
        /// 線情報定義属性値を取得
        /// </summary>
        /// <returns></returns>
        public string GetWireDefValue(string key)
        {
            // Stays null for a key that matches no case, including a null key.
            string value = null;
            switch (key)
            {
                // 線番
                case AttributeKey.Senban.Key:
                    value = this.WireNo;
                    break;

                // 線名
                case AttributeKey.WireDefName.Key:
                    value = this.WireName;
                    break;

                // 線色
                case AttributeKey.WireDefColor.Key:
                    value = this.WireColor;
                    break;

                // 線種
                case AttributeKey.WireDefKind.Key:
                    value = this.WireKind;
                    break;

                // 線幅
                case AttributeKey.WireDefWidth.Key:
                    value = this.WireWidth;
                    break;

                // 備考
                case AttributeKey.WireDefDesc.Key:
                    value = this.WireDesc;
                    break;
            }
            // WireNumberType is never returned here; callers read it through its property.
            return value;
        }
    }
}
