/*
 * Finds the wire-number symbols that count as confirmed and returns their page id and handle.
 */
namespace EVNETO.PageObject
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using EVNETO.Common.IJEApp;
    using EVNETO.Common.Page;
    using EVNETO.Common.SQLite;

    public class WireNoSymbolTableData
    {
        /// <summary>
        /// <para>コンストラクタ</para>
        /// </summary>
        ///
        public WireNoSymbolTableData()
        {

        }

        /// <summary>
        /// A symbol is returned when any symbol with the same WireNo has Kakutei = 1, so one
        /// confirmed row marks every row that shares that number. Columns are read by WireNoSymbol
        /// property names, which must match the DWG_SenbanSymbol column names.
        /// </summary>
        public IEnumerable<IJEObjId> QueryKakuteiWireNo(DBConnection conn)
        {
            // 同じWireNo文字列を持つレコードは、どれか一つでも確定承認済みだったら確定済み扱いとする
            SystemManager.Instance.LOGGER.InfoFormat("sql : {0}", "SELECT PageNodeId, Handle FROM DWG_SenbanSymbol WHERE WireNo IN (SELECT WireNo FROM DWG_SenbanSymbol WHERE Kakutei = 1)");
            DataTable res = conn.Execute("SELECT PageNodeId, Handle FROM DWG_SenbanSymbol WHERE WireNo IN (SELECT WireNo FROM DWG_SenbanSymbol WHERE Kakutei = 1)");

            // The projection is lazy, but the DataTable has already been filled.
            return res.Rows
                .Cast<DataRow>()
                .Select(row => new IJEObjId(row.Field<long>(nameof(WireNoSymbol.PageNodeId)), row.Field<string>(nameof(WireNoSymbol.Handle))));
        }
    }
}
