/*
 * Holds one separator row from the page database: its handle, its page id, and the base and second
 * points that define it. The columns are read by the names in ProjectDBDef.DWG_Separator.
 */
namespace EVNETO.PageObject
{
    using System;
    using System.Data;
    using EVNETO.Common.IJEApp;
    using EVNETO.Common.Utility;

    public class SeparatorRecord
    {
        /// <summary>
        /// Only code in this assembly can create one, and the properties are set here only.
        /// Field&lt;long&gt; and Field&lt;double&gt; throw when a column holds DBNull, so the id
        /// and all four coordinates must have values.
        /// </summary>
        internal SeparatorRecord(DataRow row)
        {
            this.Handle = row.Field<string>(ProjectDBDef.DWG_Separator.Handle);
            this.PageNodeId = row.Field<long>(ProjectDBDef.DWG_Separator.PageNodeId);
            this.BasePointX = row.Field<double>(ProjectDBDef.DWG_Separator.BasePointX);
            this.BasePointY = row.Field<double>(ProjectDBDef.DWG_Separator.BasePointY);
            this.SecondPointX = row.Field<double>(ProjectDBDef.DWG_Separator.SecondPointX);
            this.SecondPointY = row.Field<double>(ProjectDBDef.DWG_Separator.SecondPointY);
        }

        /// <summary>
        /// ハンドル文字列
        /// </summary>
        public string Handle { get; private set; }

        /// <summary>
        /// PageNodeId
        /// </summary>
        public Int64 PageNodeId { get; private set; }

        /// <summary>
        /// 基点X
        /// </summary>
        public double BasePointX { get; private set; }

        /// <summary>
        /// 基点Y
        /// </summary>
        public double BasePointY { get; private set; }

        /// <summary>
        /// 2点目X
        /// </summary>
        public double SecondPointX { get; private set; }

        /// <summary>
        /// 2点目Y
        /// </summary>
        public double SecondPointY { get; private set; }
    }
}
