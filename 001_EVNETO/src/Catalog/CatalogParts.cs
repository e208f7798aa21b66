/*
 * Pairs a catalog record with a quantity to form one row of an assembly's parts list. Number,
 * maker, catalog number and option flag are read from the wrapped record on each access, so they
 * follow later changes to it; only the quantity is stored here and can be edited. Browsable(false)
 * keeps the record itself out of bound grids and property lists.
 */
using System.ComponentModel;

namespace EVNETO.Catalog
{
    /// <summary>
    /// アセンブリを構成する部品（アセンブリの部品一覧の1行）
    /// </summary>
    public class CatalogParts
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="record">カタログの製品または付属品</param>
        /// <param name="count">数量</param>
        public CatalogParts(CatalogItemBase record, int count)
        {
            // Record is not null-checked, so a null record only fails when one of the read-through
            // properties is read.
            Record = record;
            Count = count;
        }

        /// <summary>番号</summary>
        [DisplayName("番号")]
        public long SeqNumber { get { return Record.SeqNumber; } }

        /// <summary>製造元</summary>
        [DisplayName("製造元")]
        public string Maker { get { return Record.Maker; } }

        /// <summary>型番</summary>
        [DisplayName("型番")]
        public string CatalogNo { get { return Record.CatalogNo; } }

        /// <summary>付属品かどうか</summary>
        [DisplayName("付属品")]
        public bool IsOption { get { return Record.IsOptionItem; } }

        /// <summary>数量</summary>
        [DisplayName("数量")]
        public int Count { get; set; }

        /// <summary>カタログの製品または付属品</summary>
        [Browsable(false)]
        public CatalogItemBase Record { get; private set; }
    }
}
