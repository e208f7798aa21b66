/*
 * Builds the rows of a parts aggregate report and turns each row into cell text. Generate reads
 * symbol device groups for the given condition from the current work database and keeps only
 * records marked as parts-list targets. It buckets those records by location, maker and catalog
 * number into symbol aggregates, and collects their options into separate option aggregates under
 * the same keys. Multi-unit catalog items and option counts are expanded by repeating entries, so
 * entry counts equal quantities. ParseCellValue and GetCellValue then read each aggregate through
 * IAggregate, resolving a column tag to handles, a cross reference, an attribute or a count.
 */
using Valrolio.Quavirel.Geometry;
using EVNETO.Catalog;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Report
{
    /// <summary>
    /// カタログによる部品集計表のジェネレータ
    /// </summary>
    public class PartsAggregateReportGenerator : ReportGenerator
    {
        public PartsAggregateReportGenerator() : base()
        {
            var db = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
        }

        /// <summary>
        /// Resolves one column tag against one aggregate, in a fixed order. "Handles" is matched on
        /// the raw tag in any case, before RemoveNumberFromTag is applied. Next come XREF, then the
        /// attribute as named, then the upper-cased attribute. COUNT is tried only when all of
        /// those are empty, so an aggregate with a non-empty COUNT attribute shows that value, not
        /// the entry count.
        /// </summary>
        protected override string GetCellValue(string tagName, object obj)
        {
            var dataobj = (IAggregate)obj;
            var key = dataobj.GroupKey;
            
            if (string.Compare(tagName, "Handles", true) == 0)
            {
                IEnumerable<IJEObjId> handles = dataobj.GetHandles();
                // The handle list holds one id per collected entry, so records repeated for
                // multi-unit items or option counts appear more than once.
                return IJEObjId.ConvertToString(handles);
            }

            SystemManager.Instance.LOGGER.DebugFormat("レコード出力処理：{0}", key.ToString());

            string ret = "";
            string key2 = ReportGenerator.RemoveNumberFromTag(tagName, "_");

            if (key2.ToUpper() == "XREF")
            {
                return dataobj.GetXRef();
            }

            ret = dataobj.GetAttribute(key2);

            // プロパティに存在しなければ、大文字プロパティを試す
            if (string.IsNullOrEmpty(ret))
            {
                ret = dataobj.GetAttribute(key2.ToUpper());
            }

            // プロパティが見つからない場合は特別な項目を試す
            if (string.IsNullOrEmpty(ret))
            {
                switch (key2.ToUpper())
                {
                    case "COUNT":
                        ret = string.Format("{0}", dataobj.GetCount());
                        break;
                    // Any other tag with no attribute value yields an empty cell.
                    default:
                        ret = "";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 集計表を出力します。
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public override IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            // Records are gathered into two dictionaries keyed by AggregateKey. Because
            // AggregateKey implements IEquatable, the default dictionary comparer matches keys on
            // location, maker and catalog number together.
            string bundlePath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;

            //集計表に記載できるのはPrimary/（カタログ情報付与済みの）Terminalだけ
            //あらかじめ抽出する
            var pstDataSource = new PageSymbolDataSource(bundlePath, true);

            //ページを跨いでいようがその場所に一つだけ記号がある前提で集計を行う

            // 集計:ディクショナリのキーに（集約点、カタログメーカ、カタログ品番が一致の）データをまとめる
            Dictionary<AggregateKey, AggregateSymbols> symbolResult = new Dictionary<AggregateKey, AggregateSymbols>();
            Dictionary<AggregateKey, AggregateOptions> optionResult = new Dictionary<AggregateKey, AggregateOptions>();

            // 記号集計―グループ単位で取得/結果格納。
            foreach (PageSymbolDeviceGroup symbols in pstDataSource.GetDeviceGroups(condition))
            {
                //収録リスト自動生成対象が1つもない（全部PLITEM=N)
                //記号はスキップ
                var targets = symbols.GetRecords().Where(r => r.IsPartsListTarget).OrderBy(r => r.Maker).ThenBy(r => r.CatalogNo);

                //レコードが一個もなければ、次のループへ）オプションタグを出さないために記号で判定しなければならない。
                if (!targets.Any())
                {
                    SystemManager.Instance.LOGGER.InfoFormat("Primary/（カタログ情報付与済みの）Terminalのシンボルが存在しない、スキップ : count={0}", symbols.Count);
                    continue;
                }
                
                // targets is a deferred query, so Any, Count and the loop below each re-run the
                // filter. Within a group, records are visited by maker and then catalog number.
                SystemManager.Instance.LOGGER.InfoFormat("グループ (Tag={0}, Loc={1}) : データ数={2}、うち出力候補={3}", symbols.Tag, symbols.LocationNo, symbols.Count, targets.Count());

                foreach (PageSymbolRecord rec in targets)
                {
                    // 集計:ディクショナリのキーを設定
                    AggregateKey key = new AggregateKey(rec.LocationNo, rec.Maker, rec.CatalogNo);

                    // 記号レコードの集計結果追加
                    if (!symbolResult.ContainsKey(key))
                    {
                        // The first record for a key creates its bucket. Later records with the
                        // same location, maker and catalog number join it, even when they come
                        // from other device groups.
                        symbolResult.Add(key, new AggregateSymbols(key));
                    }
                    symbolResult[key].Records.Add(rec);

                    // メインのカタログ品番が複数品になっている場合に重複して数量をカウントする
                    CatalogItemAttribute option = rec.GetOptions();

                    if ((option != null) && !string.IsNullOrEmpty(option.AssemName))
                    {
                        // 使用した台数分カウントアップするために台数分追加する。
                        var count = CatalogManager.GetCount(option.Group, option.AssemName, false, option.MainItems.FirstOrDefault());
                        // Adds count minus one further copies, because the record was already
                        // added once above. With a count of 3 the bucket holds the record three
                        // times; a count of 0 or 1 adds nothing.
                        for (int i = 1; i < count; i++)
                        {
                            symbolResult[key].Records.Add(rec);
                        }
                    }

                    // オプションを集計する
                    var options = OptionRecord.GetOptionRecords(rec);
                    //オプション出力台数反映
                    foreach (var opt in options.ToList())
                    {
                        // The loop walks a snapshot, so the inserts don't disturb its enumeration.
                        // Each option with Count n gets n-1 copies inserted directly after its
                        // position; for example, Count 3 leaves the original followed by two
                        // copies.
                        var i = options.IndexOf(opt);
                        for (int j = 1; j < opt.Count; j++)
                        {
                            options.Insert(i + 1, opt.Copy());
                        }
                    }

                    // A key whose records carry no options gets no option aggregate, so option
                    // rows exist only where some record had options.
                    if (options.Any())
                    {
                        if (!optionResult.ContainsKey(key))
                        {
                            optionResult[key] = new AggregateOptions(key);
                        }
                        optionResult[key].Options.AddRange(options);
                    }
                }
            }

            // 条件指定によって 記号レコードの集計結果とオプションレコードの集計結果をリストにまとめる

            var result = new List<IAggregate>();
            // Symbol aggregates are always output; option aggregates are added only when
            // IncludeOptions is set.
            result.AddRange(symbolResult.Values);
            if (IncludeOptions)
            {
                result.AddRange(optionResult.Values);
            }

            // Sorting uses AggregateKey.CompareTo: location, then maker, then catalog number.
            // OrderBy is stable, so a symbol row comes before the option row with the same key.
            result = result.OrderBy(x => x.GroupKey).ToList();

            return result;
        }

        public override string ParseCellValue(string colName, object obj)
        {
            // A null row gives an empty cell instead of reaching the cast in GetCellValue.
            if (obj == null)
            {
                return string.Empty;
            }
            else
            {
                return GetCellValue(colName, obj);
            }
        }

        /// <summary>
        /// 記号－オプションのグルーピングの集合キー
        /// </summary>
        private class AggregateKey : IEquatable<AggregateKey>, IComparable<AggregateKey>
        {
            #region プロパティ

            public string Maker { get; private set; } = "";

            public string CatalogNo { get; private set; } = "";
            
            public string LocationNo { get; private set; } = "";
            #endregion

            /// <summary>
            /// Null parts become empty strings, and the setters are private, so Equals, CompareTo
            /// and GetHashCode can call methods on every field.
            /// </summary>
            public AggregateKey(string _Location, string _Maker, string _CatalogNo)
            {
                LocationNo = _Location ?? "";
                Maker = _Maker ?? "";
                CatalogNo = _CatalogNo ?? "";
            }

            public bool Equals(AggregateKey other)
            {
                // Equality needs an exact, case-sensitive match on all three parts.
                return LocationNo.Equals(other.LocationNo) && CatalogNo.Equals(other.CatalogNo)&& Maker.Equals(other.Maker);
            }

            public int CompareTo(AggregateKey other)
            {
                // Orders by location first, then maker, then catalog number, using
                // culture-sensitive string comparison.
                var l = LocationNo.CompareTo(other.LocationNo);
                if (l != 0) return l;

                var m= Maker.CompareTo(other.Maker);
                if (m != 0) return m;

                return CatalogNo.CompareTo(other.CatalogNo);
            }

            public override int GetHashCode()
            {
                // The hash leaves out LocationNo, so keys differing only by location share a hash
                // and are separated by Equals. Equal keys still always hash equally.
                return CatalogNo.GetHashCode() ^ Maker.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("Location={0}, Maker={1}, CatalogNo={2}", LocationNo, Maker, CatalogNo);
            }
        }

        /// <summary>
        /// 記号　集計用
        /// </summary>
        private class AggregateSymbols : IAggregate
        {
            /// <summary>
            /// 集約キー
            /// </summary>
            public AggregateKey GroupKey { get; private set; }

            /// <summary>
            /// 集計対象の記号デバイスのレコード
            /// </summary>
            public List<PageSymbolRecord> Records { get; private set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="key">集約キー</param>
            public AggregateSymbols(AggregateKey key)
            {
                GroupKey = key;
                Records = new List<PageSymbolRecord>();
            }

            /// <summary>
            /// 収録用リストの部分で記号デバイス集計列用
            /// </summary>
            /// <param name="key"></param>
            /// <returns></returns>
            public string GetAttribute(string key)
            {
                // Each record contributes its row attribute, falling back to its general attribute
                // when that is empty. Duplicate values are removed and the rest are joined with
                // commas, so A, A, B gives "A,B". Records repeated for multi-unit items therefore
                // add no repeated values, and an empty bucket gives an empty string.
                var ukey = key.ToUpper();
                var valuelist = Records.Select(x =>
                {
                    var v = x.GetAttributeRow(ukey);
                    if (string.IsNullOrEmpty(v))
                    {
                        v = x.GetAttribute(ukey);
                    }
                    return v;
                    
                }).Distinct().ToList();
                return string.Join(",", valuelist);
            }

            /// <summary>
            /// XREF
            /// </summary>
            /// <returns></returns>
            public string GetXRef()
            {
                // Symbol aggregates carry no cross reference text, so an XREF tag yields an empty
                // cell.
                return "";
            }

            /// <summary>
            /// レコードの数
            /// </summary>
            /// <returns></returns>
            public int GetCount()
            {
                // Counts repeated records too, so a multi-unit item added three times reports 3.
                return Records.Count();
            }

            /// <summary>
            /// 持っているレコードのハンドルを返す
            /// </summary>
            /// <returns></returns>
            public IEnumerable<IJEObjId> GetHandles()
            {
                // One id per entry, built from the record's page node and handle, including
                // repeats.
                return Records.Select(sym => new IJEObjId(sym.PageNodeId, sym.Handle));
            }
        }

        /// <summary>
        /// オプション項目　集計用
        /// </summary>
        private class AggregateOptions : IAggregate
        {
            /// <summary>
            /// 集約キー
            /// </summary>
            public AggregateKey GroupKey { get; private set; }

            /// <summary>
            /// 集計対象のオプション
            /// </summary>
            public List<OptionRecord> Options { get; private set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="key"></param>
            public AggregateOptions(AggregateKey key)
            {
                GroupKey = key;
                Options = new List<OptionRecord>();
            }

            public string GetAttribute(string key)
            {
                var tkey = key.ToUpper();
                // Distinct option values are joined with commas, as for symbols, so equal values
                // from option-count copies collapse into one.
                var valuelist = Options.Select(x => x.GetValue(key)).Distinct().ToList();
                return string.Join(",", valuelist);
            }

            public string GetXRef()
            {
                return string.Empty;
            }

            public int GetCount()
            {
                // Includes the copies inserted for option counts, so this gives the option
                // quantity.
                return Options.Count();
            }

            /// <summary>
            /// Each id combines the owning symbol's page node and handle with the option's group
            /// and item id.
            /// </summary>
            public IEnumerable<IJEObjId> GetHandles()
            {
                // オプションは OwnerHandle で持つ
                return Options.Select(opt => new OptionItemId(opt.OwnerPageNodeId, opt.OwnerHandle, opt.Group, opt.ItemId));
            }
        }

        /// <summary>
        /// 集計の単位ごとに属性値の出し方を変えるためのインタフェース
        /// </summary>
        private interface IAggregate
        {
            /// <summary>
            /// 集約キー
            /// </summary>
            AggregateKey GroupKey
            {
                get;
            }

            /// <summary>
            /// 各集約に含まれるシンボルやオプション項目ハンドルの取得
            /// </summary>
            /// <returns></returns>
            IEnumerable<IJEObjId> GetHandles();

            /// <summary>
            ///すべての属性値を取り出す
            ///値が異なるケースの場合は連結して表示する。
            /// </summary>
            /// <param name="key">名前</param>
            string GetAttribute(string key);

            /// <summary>
            /// 同じ場所に相互参照されている記号を取り出すだけのタグ。
            /// </summary>
            /// <returns></returns>
            string GetXRef();

            /// <summary>
            /// 集計したレコードの個数
            /// </summary>
            /// <returns></returns>
            int GetCount();
        }
    }
}
