/*
 * Holds catalog item data and fills it by reflection: each writable property is matched by name to
 * a column or grid cell and converted to the property's type. CatalogRecord and OptionRecord set
 * Group in their constructors before calling CopyValueFrom, because the copy skips Group.
 * CatalogRecord.Load reads one row by SEQNUMBER from the table named by the group in the catalog
 * database. AttributeList turns the properties back into a name-to-text map. The Category,
 * Browsable and DisplayName attributes decide what a PropertyGrid shows and under which label.
 */
using EVNETO.Common.IJEApp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.Catalog
{
    /// <summary>
    /// カタログアイテムの共通属性を定義する基底クラス
    /// </summary>
    public abstract class CatalogItemBase
    {
        /// <summary>
        /// カテゴリ表示文字列
        /// </summary>
        protected const string CategoryText = "カタログ情報";

        /// <summary>
        /// 分類
        /// </summary>
        [Browsable(false)]
        public string Group { get; protected set; }

        /// <summary>
        /// 付属品かどうか
        /// </summary>
        [Browsable(false)]
        public virtual bool IsOptionItem { get; }

        /// <summary>
        /// 付属品かどうかを"はい","いいえ"の文字列で返す
        /// </summary>
        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("付属品")]
        public string IsOptionAsString => IsOptionItem ? "はい" : "いいえ";

        /// <summary>
        /// Its setter is protected, but CopyValueFrom still sees it as writable and fills it from a
        /// SeqNumber column. DataTable column lookup falls back to a case-insensitive match, so the
        /// SEQNUMBER column that Load queries fills it too.
        /// </summary>
        [Browsable(false)]
        public long SeqNumber { get; protected set; }

        /// <summary>
        /// Property names below double as column names, so renaming one stops it loading from the
        /// database and from grid rows, and changes its key in AttributeList.
        /// </summary>
        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("種別")]
        public string Category { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("製造元")]
        public string Maker { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("型番")]
        public string CatalogNo { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("レール/ダクト幅")]
        public double Height { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("レール/ダクト厚み")]
        public double Depth { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("取付穴X")]
        public double HoleX { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("取付穴Y")]
        public double HoleY { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("取付穴直径")]
        public double HoleR { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("取付穴間隔")]
        public double HoleW { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("定格")]
        public string Spec { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義1")]
        public string UserDef1 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義2")]
        public string UserDef2 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義3")]
        public string UserDef3 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義4")]
        public string UserDef4 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義5")]
        public string UserDef5 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義6")]
        public string UserDef6 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義7")]
        public string UserDef7 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義8")]
        public string UserDef8 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義9")]
        public string UserDef9 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("ユーザ定義10")]
        public string UserDef10 { get; set; }


        /// <summary>
        /// DB行のデータを、自身のプロパティに入れていく
        /// </summary>
        /// <param name="row">DBの行データ</param>
        protected void CopyValueFrom(DataRow row)
        {
            // A null row leaves every property at its current value.
            if (row == null)
                return;

            // GetType gives the runtime subclass, so CatalogRecord and OptionRecord properties are
            // filled as well. Only public instance properties are read here, unlike the grid
            // overload.
            var pi = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (var p in pi)
            {
                try
                {
                    // CanWrite is true for any set accessor, protected or private, so get-only
                    // members such as IsOptionItem and IsOptionAsString are skipped. Group needs
                    // this explicit name check to keep the value the constructor set.
                    if (!p.CanWrite || p.Name == nameof(Group))
                        continue;

                    var type = p.PropertyType;
                    // This throws when the row has no column of this name; the empty catch skips
                    // just this property and the loop goes on.
                    var val = row[p.Name];

                    // A DBNull value leaves the property's current value, normally its default
                    // (null, 0 or false).
                    if (DBNull.Value != val)
                    {
                        // ChangeType turns, for example, an Int64 value 5 into 5.0 for a double
                        // property. A value that cannot be converted throws and is skipped.
                        p.SetValue(this, Convert.ChangeType(val, type));
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// グリッド行のデータを、自身のプロパティに入れていく
        /// </summary>
        /// <param name="row">グリッドの行データ</param>
        protected void CopyValueFrom(DataGridViewRow row)
        {
            if (row == null)
                return;

            // Unlike the DataRow overload, non-public properties are read too, but each is filled
            // only if the grid has a column with its name.
            var pi = this.GetType().GetProperties(System.Reflection.BindingFlags.Public
                                                | System.Reflection.BindingFlags.NonPublic
                                                | System.Reflection.BindingFlags.Instance);
            foreach (var p in pi)
            {
                try
                {
                    if (!p.CanWrite || p.Name == nameof(Group))
                        continue;

                    var type = p.PropertyType;
                    // A name with no matching column throws, which skips the property. A null cell
                    // Value is not DBNull, so it reaches ChangeType: a string property becomes
                    // null, while a value-type property throws and keeps its value.
                    var val = row.Cells[p.Name].Value;

                    if (DBNull.Value != val)
                    {
                        p.SetValue(this, Convert.ChangeType(val, type));
                    }
                }
                catch (Exception) { }
            }
        }
    }


    /// <summary>
    /// カタログ情報を管理するクラス
    /// </summary>
    public class CatalogRecord : CatalogItemBase
    {
        /// <summary>
        /// Always false, so IsOptionAsString shows いいえ for these records. The bool itself stays
        /// hidden from the grid.
        /// </summary>
        [Category(CatalogItemBase.CategoryText), Browsable(false), DisplayName("付属品")]
        public override bool IsOptionItem => false;

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("文字記号")]
        public string Family { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("接点情報")]
        public string Contact { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("型式")]
        public string Model { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("A接点数上限")]
        public long CountA { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("B接点数上限")]
        public long CountB { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("端子リスト")]
        public string PinList { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("型式2")]
        public string Model2 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("A接点数上限2")]
        public long CountA2 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("B接点数上限2")]
        public long CountB2 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("端子リスト2")]
        public string PinList2 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("定格1")]
        public string Spec1 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("定格2")]
        public string Spec2 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("定格3")]
        public string Spec3 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("定格4")]
        public string Spec4 { get; set; }

        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("定格5")]
        public string Spec5 { get; set; }
        
        public CatalogRecord()
        {
        }

        /// <summary>
        /// Group must be set here, because CopyValueFrom never writes it.
        /// </summary>
        public CatalogRecord(DataRow row, string group)
        {
             Group = group;
             CopyValueFrom(row);
        }

        public CatalogRecord(DataGridViewRow row, string group)
        {
             Group = group;
             CopyValueFrom(row);
        }

        /// <summary>
        /// Returns the first row of the group's table whose SEQNUMBER equals seqNumber, or null
        /// when none matches.
        /// </summary>
        public static CatalogRecord Load(string group, long seqNumber)
        {
            using (var conn = new Common.SQLite.DBConnection(EVNETO.Common.IJEApp.SystemManager.Instance.CatalogDBPath, true))
            {
                // The group becomes a bracket-quoted table name with ']' doubled so it cannot
                // close the quoting early, and a null group becomes an empty name. seqNumber is a
                // long, so only a number reaches the SQL text.
                var sql = string.Format("SELECT * FROM [{0}] WHERE {1} = {2}", (group ?? string.Empty).Replace("]", "]]"), "SEQNUMBER", seqNumber);
                var dt = conn.Execute(sql);
                var rows = dt.AsEnumerable();
                if (rows.Any())
                {
                    var row = rows.First();
                    return new CatalogRecord(row, group);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps every public instance property name to its text value, read-only ones included, so
        /// Group, IsOptionItem and IsOptionAsString appear too.
        /// </summary>
        public Dictionary<string, string> AttributeList()
        {
            // Keys ignore case, so SeqNumber can also be looked up as SEQNUMBER.
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var type = this.GetType();
            var pi = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (var p in pi)
            {
                try
                {
                    var val = p.GetValue(this);
                    // Null becomes an empty string and other values use ToString: CountA 2 gives
                    // "2", IsOptionItem false gives "False". A getter that throws leaves its key
                    // out.
                    dic[p.Name] = val == null ? string.Empty : val.ToString();
                }
                catch (Exception) { }
            }
            return dic;
        }
    }

    /// <summary>
    /// Accessory item, loaded the same way as CatalogRecord, but IsOptionItem is true and it adds
    /// Required.
    /// </summary>
    public class OptionRecord : CatalogItemBase
    {
        /// <summary>
        /// The private setter is still writable through reflection, so CopyValueFrom fills it from
        /// a Required column or cell.
        /// </summary>
        [Category(CatalogItemBase.CategoryText), Browsable(true), DisplayName("必需品")]
        public bool Required { get; private set; }
        
        /// <summary>
        /// Always true, so IsOptionAsString shows はい.
        /// </summary>
        public override bool IsOptionItem => true;

        public OptionRecord()
        {
        }

        public OptionRecord(DataRow row, string group)
        {
            Group = group;
            CopyValueFrom(row);
        }

        public OptionRecord(DataGridViewRow row, string group)
        {
             Group = group;
             CopyValueFrom(row);
        }
    }

}
