/*
 * Builds named check functions for drawing data and turns their verdicts into CheckResult rows
 * that carry handle, page node id, label, location number and the address taken from the
 * AddressDataMap. Each Create*Checker method takes the requested table names, keeps only the names
 * it knows and maps each one to a closure. Page-symbol checks run once per PageSymbolDeviceGroup,
 * CHK_SenbanOverlap runs over the whole list of Wire, and the other wire checks run once per Wire.
 * The nested PinItemChecker keeps counters across one group's records, so all its CheckRecord
 * calls must finish before RequireRecheck and RecheckRecord are used. The wire checks ask the
 * SQLite connection whether an element's handle is a page or Watari symbol, and they never flag
 * such elements.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.PinList;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using AddressDataMap = EVNETO.PageObject.AddressAreaTableData.AddressDataMap;
using CheckResult = EVNETO.PageObject.CheckResultTableData.CheckResult;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 照合チェッカーを生成クラス
    /// </summary>
    public class ConsistencyCheckerFactory
    {
        /// <summary>
        /// Overload for checks whose verdict is the same for the whole group. The flag is captured
        /// in a lambda that ignores its record, so every record of the group gets Error 1 when
        /// isError is true and 0 otherwise.
        /// </summary>
        private static List<CheckResult> ToCheckResults(
            PageSymbolDeviceGroup group,
            AddressDataMap addressMap,
            bool isError)
        {
            return ToCheckResults(group, addressMap, record => isError);
        }

        /// <summary>
        /// Emits one result per record of the group, in GetRecords order. Label and LocationNo come
        /// from the group rather than the record, and Message is empty. errorFunc decides each
        /// record's Error (1 or 0). An empty group yields an empty list.
        /// </summary>
        private static List<CheckResult> ToCheckResults(
            PageSymbolDeviceGroup group,
            AddressDataMap addressMap,
            Func<PageSymbolRecord, bool> errorFunc)
        {
            List<CheckResult> results = new List<CheckResult>();
            foreach (var record in group.GetRecords())
            {
                CheckResult result = new CheckResult()
                {
                    Handle = record.Handle,
                    PageNodeId = record.PageNodeId,
                    Label = group.Tag,
                    LocationNo = group.LocationNo,
                    Address = addressMap.GetAddress(record.PageNodeId, record.Handle),
                    Error = (errorFunc(record) ? 1 : 0),
                    Message = string.Empty
                };
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Builds one result from the record's own Tag and LocationNo, not the group's. The message
        /// doubles as the verdict: null, empty or whitespace gives Error 0, and any other text
        /// gives Error 1 and is kept as Message.
        /// </summary>
        private static CheckResult ToCheckResultByMessage(
            PageSymbolRecord record, AddressDataMap addressMap, string message)
        {
            return new CheckResult()
            {
                Handle = record.Handle,
                PageNodeId = record.PageNodeId,
                Label = record.Tag,
                LocationNo = record.LocationNo,
                Address = addressMap.GetAddress(record.PageNodeId, record.Handle),
                Error = (string.IsNullOrWhiteSpace(message) ? 0 : 1),
                Message = message
            };
        }

        /// <summary>
        /// Result for one wire element, labelled with its wire number. LocationNo is null, Error
        /// starts at 0 and Message is not set. The wire checkers raise Error to 1 on the element
        /// they pick.
        /// </summary>
        private static CheckResult ToOkCheckResult(
            WireElement elem, AddressDataMap addressMap)
        {
            return new CheckResult()
            {
                Handle = elem.Handle,
                PageNodeId = elem.PageNodeId,
                Label = elem.GetWireNo(),
                LocationNo = null,
                Address = addressMap.GetAddress(elem.PageNodeId, elem.Handle),
                Error = 0
            };
        }

        /// <summary>
        /// Maps each requested table name to its page-symbol checker closure. Unknown names are
        /// skipped without notice, so the dictionary holds only known checks. A name listed twice
        /// reaches Dictionary.Add twice, which throws ArgumentException.
        /// </summary>
        public IDictionary<string, Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>>
            CreatePageSymbolChecker(
            IEnumerable<string> tables, AddressDataMap addressMap)
        {
            Dictionary<string, Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>>
                functions = new Dictionary<string, Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>>();
            foreach (var table in tables)
            {
                Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = null;
                switch (table)
                {
                    case "CHK_TagOverlap":
                        func = CreateTagOverlapChecker(addressMap);
                        break;
                    case "CHK_TagUnset":
                        func = CreateTagUnsetChecker(addressMap);
                        break;
                    case "CHK_LocationUnset":
                        func = CreateLocationUnsetChecker(addressMap);
                        break;
                    case "CHK_CatalogUnset":
                        func = CreateCatalogUnset(addressMap);
                        break;
                    case "CHK_SettenOver":
                        func = CreateSettenOverChecker(addressMap);
                        break;
                    case "CHK_SettenhyoUncreated":
                        func = CreateSettenhyoUncreated(addressMap);
                        break;
                    case "CHK_SettenKousei":
                        func = CreateSettenKouseiChecker(addressMap);
                        break;
                    case "CHK_Intersect":
                        func = CreateDeviceIntersectChecker(addressMap);
                        break;
                }
                // A name that matched no case leaves func null and is not added.
                if (func != null)
                {
                    functions.Add(table, func);
                }
            }
            return functions;
        }

        /// <summary>
        /// Only CHK_SenbanOverlap is built here, since its duplicate count needs every wire at
        /// once. Any other name in tables is ignored.
        /// </summary>
        public IDictionary<string, Func<IList<Wire>, IEnumerable<CheckResult>>>
            CreateWireChecker(DBConnection dbConn,
            IEnumerable<string> tables, AddressDataMap addressMap)
        {
            Dictionary<string, Func<IList<Wire>, IEnumerable<CheckResult>>>
                functions = new Dictionary<string, Func<IList<Wire>, IEnumerable<CheckResult>>>();
            if (tables.Contains("CHK_SenbanOverlap"))
            {
                functions.Add("CHK_SenbanOverlap",
                    CreateSenbanOverlapChecker(dbConn, addressMap));
            }
            return functions;
        }

        /// <summary>
        /// Per-wire checks. CHK_SenbanUnset and CHK_SenbanConnection each look at one Wire at a
        /// time. Other names are ignored, and a name listed twice makes Add throw.
        /// </summary>
        public IDictionary<string, Func<Wire, IEnumerable<CheckResult>>>
            CreateWireElementChecker(DBConnection dbConn,
            IEnumerable<string> tables, AddressDataMap addressMap)
        {
            Dictionary<string, Func<Wire, IEnumerable<CheckResult>>>
                functions = new Dictionary<string, Func<Wire, IEnumerable<CheckResult>>>();
            foreach (var table in tables)
            {
                Func<Wire, IEnumerable<CheckResult>> func = null;
                switch (table)
                {
                    case "CHK_SenbanUnset":
                        func = CreateSenbanUnsetChecker(dbConn, addressMap);
                        break;
                    case "CHK_SenbanConnection":
                        func = CreateSenbanConnectionChecker(dbConn, addressMap);
                        break;
                }
                if (func != null)
                {
                    functions.Add(table, func);
                }
            }
            return functions;
        }

        #region CreatePageSymbolChecker

        /// <summary>
        /// 器具番号重複チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateTagOverlapChecker(AddressDataMap addressMap)
        {
            // Counts the group's Primary records. With two or more, only those Primary records are
            // flagged; otherwise every record passes. Example: records Primary, Primary, Normal
            // give Error 1, 1, 0, while a group with a single Primary gives 0 for all three.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                int primaryCount = 0;
                foreach (var record in group.GetRecords())
                {
                    if (record.SymbolGroupType == SymbolGroupType.Primary)
                    {
                        primaryCount++;
                    }
                }
                string groupLabel = group.GetGroupLabel();
                SystemManager.Instance.LOGGER.DebugFormat(
                    "{0} : PrimaryCount={1}", groupLabel, primaryCount);
                bool errorFlag = false;
                if (1 < primaryCount)
                {
                    errorFlag = true;
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "{0} : 器具番号重複チェック : 代表となる回路シンボルがグループ内に２個以上存在", groupLabel);
                }
                Func<PageSymbolRecord, bool> recordFunc
                    = errorFlag
                    ? record => record.SymbolGroupType == SymbolGroupType.Primary
                    : new Func<PageSymbolRecord, bool>(record => { return false; });
                return ToCheckResults(group, addressMap, recordFunc);
            };
            return func;
        }

        /// <summary>
        /// 器具番号未設定チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateTagUnsetChecker(AddressDataMap addressMap)
        {
            // Flags every record of the group when the group's Tag is null, empty or whitespace;
            // otherwise all records pass.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                string groupLabel = group.GetGroupLabel();
                bool errorFlag = false;
                if (string.IsNullOrWhiteSpace(group.Tag))
                {
                    errorFlag = true;
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "{0} : 器具番号未設定チェック", groupLabel);
                }
                return ToCheckResults(group, addressMap, errorFlag);
            };
            return func;
        }

        /// <summary>
        /// ロケーション未設定チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateLocationUnsetChecker(AddressDataMap addressMap)
        {
            // Same all-or-nothing verdict as the tag check, based on the group's LocationNo.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                string groupLabel = group.GetGroupLabel();
                bool errorFlag = false;
                if (string.IsNullOrWhiteSpace(group.LocationNo))
                {
                    errorFlag = true;
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "{0} : ロケーション未設定チェック", groupLabel);
                }
                return ToCheckResults(group, addressMap, errorFlag);
            };
            return func;
        }

        /// <summary>
        /// 型式未設定チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateCatalogUnset(AddressDataMap addressMap)
        {
            // Decides record by record. Normal records always pass. Any other SymbolGroupType
            // fails when Maker or CatalogNo is blank. Example: a Primary record with Maker set and
            // CatalogNo empty gets Error 1, while a Normal record with both empty gets 0.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                string groupLabel = group.GetGroupLabel();
                var results = ToCheckResults(group, addressMap, record =>
                {
                    string maker = record.Maker;
                    string catalogNo = record.CatalogNo;
                    bool errorFlag =
                        (record.SymbolGroupType != SymbolGroupType.Normal &&
                        (string.IsNullOrWhiteSpace(maker)
                        || string.IsNullOrWhiteSpace(catalogNo)));
                    if (errorFlag)
                    {
                        SystemManager.Instance.LOGGER.WarnFormat(
                            "{0} : 型式未設定チェックエラー : maker={1}, catalogNo={2}",
                            groupLabel, maker, catalogNo);
                    }
                    return errorFlag;
                });
                return results;
            };
            return func;
        }

        /// <summary>
        /// 接点表未作成チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateSettenhyoUncreated(AddressDataMap addressMap)
        {
            // Flags a record only when all three hold: it is a parent, its XDATA.CATEGORY
            // attribute is one of PinItemChecker.ParentTypes, and its XDATA.TABLEHANDLE attribute
            // is blank. Hits are logged at info level, not as warnings.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                string groupLabel = group.GetGroupLabel();
                var results = ToCheckResults(group, addressMap, record =>
                {
                    bool errorFlag =
                        (record.IsParent &&
                        PinItemChecker.ParentTypes.Contains(record.GetAttributeRow("XDATA.CATEGORY")) &&
                        string.IsNullOrWhiteSpace(record.GetAttributeRow("XDATA.TABLEHANDLE")));
                    if (errorFlag)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat(
                            "{0} : 接点表未作成チェックエラー : handle={1}",
                            groupLabel, record.Handle);
                    }
                    return errorFlag;
                });
                return results;
            };
            return func;
        }

        /// <summary>
        /// Checks one device group's records against the pin-list items parsed from that group's
        /// primary symbol. Every accepted contact or parent adds one to a counter keyed by group
        /// number, index and contact type, and coil and MS parents are also counted apart.
        /// IsDuplicated, IsCoilLacked and IsMSLacked read those totals, so CheckRecord must first
        /// be called for every record of the group.
        /// </summary>
        internal class PinItemChecker
        {
            private const string errorNoGroupNo = "グループNo未設定";
            private const string errorNoIndex = "インデックス未設定";
            private const string errorIllegalGroupNo = "グループNo不正";
            private const string errorIllegalIndex = "インデックス不正";
            private const string errorIllegalType = "種別不適合";
            private const string errorDuplicated = "同一アイテム重複";
            private const string errorLackParents = "コイル・MS数不足";

            /// <summary>
            /// Pin-list items grouped by GroupTypeText. A record's GROUPNO attribute must equal one
            /// of these keys.
            /// </summary>
            private readonly ILookup<string, PinListItem> _pinItemLookup;
            /// <summary>
            /// How many accepted records used each (group number, index, contact type). Parents are
            /// stored with index 0 and ContactType.NULL. A value above 1 marks a duplicate.
            /// </summary>
            private readonly IDictionary<Tuple<string, int, ContactType>, int>
                _recordCount;
            /// <summary>
            /// Coil and MS parent symbols seen by CheckParent. A parent is counted even when it
            /// fails a later check there.
            /// </summary>
            private int _countCoils;
            private int _countMS;

            public PinItemChecker(IEnumerable<PinListItem> pinItems)
            {
                _pinItemLookup = pinItems.ToLookup(item => item.GroupTypeText);
                _recordCount
                    = new Dictionary<Tuple<string, int, ContactType>, int>();
                _countCoils = 0;
                _countMS = 0;
            }

            /// <summary>
            /// True once any key has been recorded more than once.
            /// </summary>
            public bool IsDuplicated()
            {
                return _recordCount.Values.Any(val => val > 1);
            }

            /// <summary>
            /// The expected coil count is the number of distinct pin-list keys that start with the
            /// Coil name. For example, keys Coil1, Coil2 and MS1 expect two coils, so seeing only
            /// one coil parent means coils are lacking.
            /// </summary>
            public bool IsCoilLacked()
            {
                int coils = _pinItemLookup.Count(group =>
                    group.Key.StartsWith(PinListItem.GroupType.Coil.ToString()));
                return (_countCoils < coils);
            }

            /// <summary>
            /// Same comparison as IsCoilLacked, for keys that start with the MS name.
            /// </summary>
            public bool IsMSLacked()
            {
                int ms = _pinItemLookup.Count(group =>
                    group.Key.StartsWith(PinListItem.GroupType.MS.ToString()));
                return (_countMS < ms);
            }

            /// <summary>
            /// Any one of the three conditions means the records that passed CheckRecord must be
            /// checked again with RecheckRecord.
            /// </summary>
            public bool RequireRecheck()
            {
                return (IsDuplicated() || IsCoilLacked() || IsMSLacked());
            }

            /// <summary>
            /// Second pass for a record that passed CheckRecord; returns an error message or null.
            /// A Primary record takes the error when coils or MS parents are lacking. Otherwise the
            /// record's key is rebuilt and reported as duplicated when its count is above 1, so
            /// every record sharing that key gets the error, the first one included.
            /// </summary>
            public string RecheckRecord(PageSymbolRecord record)
            {
                int index = -1;
                if (record.SymbolGroupType == SymbolGroupType.Primary)
                {
                    //  プライマリ回路シンボルの場合
                    if (IsCoilLacked() || IsMSLacked())
                    {
                        //  コイル数、または、MS数が足りていないとエラー
                        return errorLackParents;
                    }
                }
                // Contacts take their index from the INDEX attribute, parsed the same way as in
                // CheckContact so the rebuilt key matches the stored one.
                if (record.Contact != ContactType.NULL)
                {
                    //  接点の場合はインデックスをチェック
                    string indexStr = record.GetAttributeRow("INDEX");
                    if (string.IsNullOrWhiteSpace(indexStr))
                    {
                        return errorNoIndex;
                    } else if (!int.TryParse(indexStr, out index))
                    {
                        return errorIllegalIndex;
                    }
                }
                else
                {
                    //  子要素のコイル、及び、MS以外はスキップ
                    string category = record.Category;
                    // Symbols that are neither contacts nor Coil/MS parents were never counted, so
                    // they pass here.
                    if (string.IsNullOrWhiteSpace(category) ||
                        !ParentTypes.Contains(category))
                    {
                        return null;
                    }
                    // CheckParent stored parents under index 0, so the same index finds their key.
                    index = 0;
                }
                string groupNo = record.GetAttributeRow("GROUPNO");
                if (string.IsNullOrWhiteSpace(groupNo))
                {
                    return errorNoGroupNo;
                }

                var key = new Tuple<string, int, ContactType>(
                    groupNo, index, record.Contact);
                // A key seen exactly once is fine. ContainsKey guards the indexer, which would
                // throw on a missing key.
                if (_recordCount.ContainsKey(key) && _recordCount[key] > 1)
                {
                    return errorDuplicated;
                }
                return null;
            }

            /// <summary>
            /// First pass over one record. Contacts go to CheckContact, symbols whose Category is
            /// Coil or MS go to CheckParent, and everything else passes with null. Only records
            /// that pass every check are added to _recordCount, so a failing record never counts
            /// toward duplicates.
            /// </summary>
            public string CheckRecord(PageSymbolRecord record)
            {
                if (record.Contact != ContactType.NULL)
                {
                    //  接点の場合
                    SystemManager.Instance.LOGGER.DebugFormat(
                        "接点：handle={0}, type={1}", record.Handle, record.Contact);
                    return CheckContact(record);
                }

                //  シンボルが親種なら親、子種なら子
                string category = record.Category;
                if (string.IsNullOrWhiteSpace(category) ||
                    !ParentTypes.Contains(category))
                {
                    SystemManager.Instance.LOGGER.DebugFormat(
                        "リレー以外のシンボル、チェック対象外 : handle={0}", record.Handle);
                    return null;
                }
                return CheckParent(record, category);
            }

            /// <summary>
            /// Accepts a contact only when all of these hold, tested in this order with the first
            /// failure's message returned: GROUPNO is set, INDEX is set and parses as an int,
            /// GROUPNO is a pin-list key, that key has an item with the same Index, and one such
            /// item's ContactText equals the record's contact written by ToTextNONC. Example:
            /// GROUPNO Coil1 with INDEX 3, where Coil1 has no item 3, returns the illegal-index
            /// message.
            /// </summary>
            private string CheckContact(PageSymbolRecord record)
            {
                //  グループNo、及びアイテム（グループNo、＋インデックス）のチェック
                string groupNo = record.GetAttributeRow("GROUPNO");
                if (string.IsNullOrWhiteSpace(groupNo))
                {
                    return errorNoGroupNo;
                }

                string indexStr = record.GetAttributeRow("INDEX");
                if (string.IsNullOrWhiteSpace(indexStr))
                {
                    return errorNoIndex;
                }
                int index;
                if (!int.TryParse(indexStr, out index))
                {
                    return errorIllegalIndex;
                }

                if (!_pinItemLookup.Contains(groupNo))
                {
                    return errorIllegalGroupNo;
                }
                var items = _pinItemLookup[groupNo].Where(item => item.Index == index);
                if (!items.Any())
                {
                    return errorIllegalIndex;
                }
                var itemsByContact = items.Where(item =>
                    item.ContactText == record.Contact.ToTextNONC());
                if (!itemsByContact.Any())
                {
                    return errorIllegalType;
                }

                //  重複チェック
                var key = new Tuple<string, int, ContactType>(
                    groupNo, index, record.Contact);
                // Only fully valid contacts reach the counter. The first sighting stores 1 and
                // each later one adds one.
                if (_recordCount.ContainsKey(key))
                {
                    _recordCount[key]++;
                }
                else
                {
                    _recordCount[key] = 1;
                }

                return null;
            }

            /// <summary>
            /// Category values that mark a parent symbol: the text of the Coil and MS group types.
            /// The CHK_SettenhyoUncreated checker also uses this set.
            /// </summary>
            public static readonly ISet<string> ParentTypes = new HashSet<string>()
            {
                PinListItem.GroupType.Coil.ToString(),
                PinListItem.GroupType.MS.ToString(),
            };

            /// <summary>
            /// Counts the parent by category before validating it, so the coil and MS totals
            /// include parents that fail below. The group number must be a pin-list key and must
            /// start with the category text; for example, category MS with GROUPNO Coil1 is a type
            /// mismatch. A valid parent is counted under (GROUPNO, 0, NULL).
            /// </summary>
            private string CheckParent(PageSymbolRecord record, string category)
            {
                //  親要素チェック
                if (category == PinListItem.GroupType.Coil.ToString())
                {
                    _countCoils++;
                } else if (category == PinListItem.GroupType.MS.ToString())
                {
                    _countMS++;
                }

                string groupNo = record.GetAttributeRow("GROUPNO");
                if (string.IsNullOrWhiteSpace(groupNo))
                {
                    return errorNoGroupNo;
                }

                if (!_pinItemLookup.Contains(groupNo))
                {
                    return errorIllegalGroupNo;
                }

                if (!groupNo.StartsWith(category))
                {
                    return errorIllegalType;
                }

                var key = new Tuple<string, int, ContactType>(
                    groupNo, 0, ContactType.NULL);
                if (_recordCount.ContainsKey(key))
                {
                    _recordCount[key]++;
                }
                else
                {
                    _recordCount[key] = 1;
                }

                return null;
            }
        }

        /// <summary>
        /// 接点構成チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateSettenKouseiChecker(AddressDataMap addressMap)
        {
            // Reads the pin list from the first Primary record's PINLIST and PINLIST2 attributes,
            // with a missing attribute read as an empty string, and checks every record of the
            // group against it. A group with no Primary record passes as a whole. Records that
            // fail the first pass get their message at once. The rest get a clean result unless
            // duplicates or missing parents call for the second pass, in which case each gets
            // RecheckRecord's verdict. Failures are listed before the other records, so the output
            // order differs from the record order.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                string groupLabel = group.GetGroupLabel();
                //  プライマリを含む回路シンボルで処理する
                var primaryRecords = group
                    .GetRecords()
                    .Where(r => r.SymbolGroupType == SymbolGroupType.Primary);
                SystemManager.Instance.LOGGER.DebugFormat(
                    "プライマリ回路シンボル数 = {0}", primaryRecords.Count());
                if (!primaryRecords.Any())
                {
                    SystemManager.Instance.LOGGER.InfoFormat(
                        "プライマリ回路シンボル無し、接点構成チェック対象外", Array.Empty<object>());
                    return ToCheckResults(group, addressMap, false);
                }
                // Only the first Primary record supplies the pin list; any other Primary records
                // are checked like the rest.
                PageSymbolRecord primaryRecord = primaryRecords.First();

                string pinList1 = primaryRecord.GetAttributeRow("PINLIST") ?? string.Empty;
                string pinList2 = primaryRecord.GetAttributeRow("PINLIST2") ?? string.Empty;
                PinListParser parser = new PinListParser();
                string error;
                // When the parse fails the item list is empty, so contacts and parents that have
                // GROUPNO (and, for contacts, a numeric INDEX) then fail with the
                // illegal-group-number message. The parse error itself is only logged.
                List<PinListItem> items = (parser.Parse(pinList1, pinList2, out error))
                    ? parser.Items
                    : new List<PinListItem>();
                // error is tested even when Parse returned true, so any text the parser reports is
                // logged.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "PinList Parse Error! : {0}", error);
                }

                // A new checker for each group, so counts never carry over from one group to the
                // next.
                PinItemChecker checker = new PinItemChecker(items);

                var resultList = new List<CheckResult>();
                // Records that passed the first pass, kept for the possible second pass.
                var recs = new List<PageSymbolRecord>();
                foreach (var record in group.GetRecords())
                {
                    string message = checker.CheckRecord(record);
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        SystemManager.Instance.LOGGER.WarnFormat(
                            "{0} : 接点構成チェックエラー : handle={1}, message={2}",
                            groupLabel, record.Handle, message);
                        resultList.Add(ToCheckResultByMessage(record, addressMap, message));
                    } else
                    {
                        recs.Add(record);
                    }
                }

                // With no duplicates and enough coil and MS parents, every record that passed gets
                // Error 0.
                if (!checker.RequireRecheck())
                {
                    resultList.AddRange(
                        recs.Select(rec => ToCheckResultByMessage(rec, addressMap, null)));
                }
                else
                {
                    //  足りないコイルや補助接点がないかチェック
                    foreach (var rec in recs)
                    {
                        string message = checker.RecheckRecord(rec);
                        if (!string.IsNullOrWhiteSpace(message))
                        {
                            SystemManager.Instance.LOGGER.WarnFormat(
                                "{0} : 接点構成チェックエラー : handle={1}, message={2}",
                                groupLabel, rec.Handle, message);
                        }
                        resultList.Add(ToCheckResultByMessage(rec, addressMap, message));
                    }
                }

                return resultList;
            };
            return func;
        }

        /// <summary>
        /// 機器渡りチェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateDeviceIntersectChecker(AddressDataMap addressMap)
        {
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                return Enumerable.Empty<CheckResult>();
            };
            return func;
        }

        /// <summary>
        /// 接点数チェック
        /// </summary>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>>
            CreateSettenOverChecker(AddressDataMap addressMap)
        {
            // Splits the group's records by their GroupNo attribute. For each sub-group it
            // compares how many contacts of each type appear with the allowance on the first
            // Primary record (COUNTA, COUNTB, COUNTA2, COUNTB2, each 0 when missing). The scan
            // stops at the first failing sub-group, and then only the group's Primary records are
            // flagged.
            Func<PageSymbolDeviceGroup, IEnumerable<CheckResult>> func = group =>
            {
                string groupLabel = group.GetGroupLabel();

                //  GroupNoでグルーピングする。
                var groups = group
                    .GetRecords()
                    .GroupBy(r => r.GetAttributeRow("GroupNo"));

                //  接点数を格納した回路シンボルを取得
                var primaryRecords = group
                    .GetRecords()
                    .Where(r => r.SymbolGroupType == SymbolGroupType.Primary);
                SystemManager.Instance.LOGGER.DebugFormat(
                    "プライマリ回路シンボル数 = {0}", primaryRecords.Count());

                // Every ContactType starts at 0. Types with no allowance, or all types when there
                // is no Primary record, tolerate no contacts at all.
                var limit = new Dictionary<ContactType, int>(
                    ((ContactType[])Enum.GetValues(typeof(ContactType)))
                    .ToDictionary(c => c, c => 0));

                if (primaryRecords.Any())
                {
                    var primaryRecord = primaryRecords.First();

                    //  接点タイプ毎の数を取得
                    limit[ContactType.SA_NO] = primaryRecord.GetAttributeAsInt("COUNTA") ?? 0;
                    limit[ContactType.SB_NC] = primaryRecord.GetAttributeAsInt("COUNTB") ?? 0;
                    limit[ContactType.XA_XNO] = primaryRecord.GetAttributeAsInt("COUNTA2") ?? 0;
                    limit[ContactType.XB_XNC] = primaryRecord.GetAttributeAsInt("COUNTB2") ?? 0;
                }

                bool errorFlag = false;
                foreach (var eachGroup in groups)
                {
                    // Records with no GroupNo form a sub-group with a null key, read here as an
                    // empty string, which does not count as MS.
                    string groupNo = eachGroup.Key ?? string.Empty;
                    bool assist = groupNo.ToUpper().StartsWith(PinListItem.GroupType.MS.ToString());
                    SystemManager.Instance.LOGGER.DebugFormat(
                        "接点数オーバーチェック（サブグループ単位）開始 : groupNo={0} ({1}), 補助接点={2}", groupNo, groupLabel, assist);

                    //  親が１個存在していない場合はエラー
                    var parents = eachGroup.Where(r => r.IsParent);
                    // Each sub-group needs exactly one parent record; none, or more than one, ends
                    // the scan with an error.
                    if (parents.Count() != 1)
                    {
                        SystemManager.Instance.LOGGER.DebugFormat(
                            "接点数オーバーチェックエラー : groupNo={0} ({1}) 親が１個以外（{2}個）", groupNo, groupLabel, parents.Count());
                        errorFlag = true;
                        break;
                    }

                    //  補助接点かどうかで、対象となる接点数を取得
                    int limitA = 0, limitB = 0, limitXA = 0, limitXB = 0;
                    // MS sub-groups may use only the XA/XB allowances, and all other sub-groups
                    // only SA/SB, so any contact from the other family exceeds its zero limit.
                    // Example: with COUNTA=2, a non-MS sub-group holding three SA_NO contacts
                    // exceeds limitA and sets the error.
                    int zero = 0;
                    (limitA, limitB, limitXA, limitXB) = assist
                        ? (zero, zero,
                            limit[ContactType.XA_XNO],
                            limit[ContactType.XB_XNC])
                        : (limit[ContactType.SA_NO],
                            limit[ContactType.SB_NC],
                            zero, zero);

                    // Contacts of each type within this sub-group. Types absent from the lookup
                    // are not compared.
                    var contactLookup = eachGroup.ToLookup(rec => rec.Contact);

                    //  配線図の要素数が接点数を越えている場合はエラーフラグを立てる
                    errorFlag
                        = (contactLookup.Contains(ContactType.SA_NO)
                            && (limitA < contactLookup[ContactType.SA_NO].Count())
                        || (contactLookup.Contains(ContactType.SB_NC)
                            && (limitB < contactLookup[ContactType.SB_NC].Count()))
                        || (contactLookup.Contains(ContactType.XA_XNO)
                            && (limitXA < contactLookup[ContactType.XA_XNO].Count()))
                        || (contactLookup.Contains(ContactType.XB_XNC)
                            && (limitXB < contactLookup[ContactType.XB_XNC].Count())));

                    if (errorFlag)
                    {
                        //  エラーのグループNoがあったら、ループを抜ける
                        break;
                    }
                }

                //  群内にErrorフラグがあれば、グループに紐づく回路シンボルを対象にCheck処理
                var results = ToCheckResults(group, addressMap,
                 rec => errorFlag
                    && (rec.SymbolGroupType == SymbolGroupType.Primary));
                return results;
            };
            return func;
        }
        #endregion CreatePageSymbolChecker

        #region CreateWireChecker

        /// <summary>
        /// 線番重複チェック
        /// </summary>
        /// <param name="dbConn">DBコネクション（流用検知時に使用）</param>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns></returns>
        public Func<IList<Wire>, IEnumerable<CheckResult>>
            CreateSenbanOverlapChecker(DBConnection dbConn, AddressDataMap addressMap)
        {
            // Counts every non-blank wire number across all wires through each wire's
            // GetWireNoSet; a number seen on two or more wires is a duplicate. Example: wires
            // {101} and {101, 102} make 101 a duplicate, and 102 stays clean. Every element of
            // every wire then gets a result. On each page of each wire, the first element carrying
            // a duplicated number that the database does not list as a symbol is flagged.
            Func<IList<Wire>, IEnumerable<CheckResult>> func = wires =>
            {
                List<CheckResult> resultSet = new List<CheckResult>();

                //  重複している線番を抽出する
                Dictionary<string, int> wireNoCountDictBefore = new Dictionary<string, int>();
                foreach (var wire in wires)
                {
                    foreach (string wireNo in wire.GetWireNoSet())
                    {
                        if (!string.IsNullOrWhiteSpace(wireNo))
                        {
                            if (!wireNoCountDictBefore.ContainsKey(wireNo))
                            {
                                wireNoCountDictBefore[wireNo] = 0;
                            }
                            wireNoCountDictBefore[wireNo]++;
                        }
                    }
                }
                HashSet<string> wireNos = new HashSet<string>();
                foreach (var entry in wireNoCountDictBefore)
                {
                    if (1 < entry.Value)
                    {
                        wireNos.Add(entry.Key);
                        SystemManager.Instance.LOGGER.WarnFormat(
                            "重複線番チェックエラー : wireNo={0}, count={1}", entry.Key, entry.Value);
                    }
                }
                foreach (var wire in wires)
                {
                    // Elements are grouped by page so that each page of a wire can show its own
                    // marked element.
                    var pageWires = wire.GetElements().ToLookup(elem => elem.PageNodeId);
                    foreach (var pageWire in pageWires)
                    {
                        //  図ページ毎に最初の１要素のみエラーとする
                        bool marked = false;
                        foreach (WireElement elem in pageWire)
                        {
                            CheckResult result = ToOkCheckResult(elem, addressMap);
                            bool duplicated = wireNos.Contains(elem.GetWireNo());
                            if (duplicated && !marked)
                            {
                                // An element found as a symbol is never flagged and leaves marked
                                // false, so a later element on the same page can still take the
                                // flag.
                                if (!IsCircuitWireSymbol(dbConn, pageWire.Key, elem.Handle))
                                {
                                    result.Error = 1;
                                    marked = true;
                                }
                            }
                            resultSet.Add(result);
                        }
                    }
                }
                return resultSet;
            };
            return func;
        }

        /// <summary>
        /// 線番未設定チェック
        /// </summary>
        /// <param name="dbConn">DBコネクション（流用検知時に使用）</param>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns></returns>
        public Func<Wire, IEnumerable<CheckResult>>
            CreateSenbanUnsetChecker(DBConnection dbConn, AddressDataMap addressMap)
        {
            // For one wire, flags on each page the first element whose wire number is null or
            // empty and that is not a symbol. Every element gets a result, and every unset element
            // is logged whether it is flagged or not. A whitespace-only number counts as set here,
            // while the overlap check skips such numbers as blank.
            Func<Wire, IEnumerable<CheckResult>> func = wire =>
            {
                List<CheckResult> resultSet = new List<CheckResult>();
                var pageWires = wire.GetElements().ToLookup(elem => elem.PageNodeId);
                foreach (var pageWire in pageWires)
                {
                    bool marked = false;
                    foreach (WireElement elem in pageWire)
                    {
                        bool unset = string.IsNullOrEmpty(elem.GetWireNo());
                        if (unset)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat(
                                "線番未設定チェックエラー : pageId={0}, handle={1}",
                                elem.PageNodeId, elem.Handle);
                        }
                        CheckResult result = ToOkCheckResult(elem, addressMap);
                        if (unset && !marked)
                        {
                            if (!IsCircuitWireSymbol(dbConn, pageWire.Key, elem.Handle))
                            {
                                result.Error = 1;
                                marked = true;
                            }
                        }
                        resultSet.Add(result);
                    }
                }
                return resultSet;
            };
            return func;
        }

        /// <summary>
        /// 線番渡り接続チェック
        /// </summary>
        /// <param name="dbConn">DBコネクション（流用検知時に使用）</param>
        /// <param name="addressMap">図見出しマップ</param>
        /// <returns>チェック結果リスト</returns>
        public Func<Wire, IEnumerable<CheckResult>>
            CreateSenbanConnectionChecker(DBConnection dbConn, AddressDataMap addressMap)
        {
            // A wire with at most one wire number passes, and each element gets an OK result. With
            // two or more numbers, on each page the first element that is not a symbol is flagged,
            // whatever its own number. Example: a wire carrying 101 and 102 across two pages gets
            // one flagged element per page.
            Func<Wire, IEnumerable<CheckResult>> func = wire =>
            {
                // A null set is treated as empty, so that wire passes.
                ISet<string> wireNoSet = wire.GetWireNoSet() ?? new HashSet<string>();
                if (wireNoSet.Count() <= 1)
                {
                    //  エラー無しの場合
                    return wire.GetElements().Select(
                        elem => ToOkCheckResult(elem, addressMap));
                }

                SystemManager.Instance.LOGGER.WarnFormat(
                    "線番渡り接続チェックエラー : wireNoSet={0}", string.Join(",", wireNoSet));
                List<CheckResult> resultSet = new List<CheckResult>();
                var pageWires = wire.GetElements().ToLookup(elem => elem.PageNodeId);
                foreach (var pageWire in pageWires)
                {
                    bool marked = false;
                    foreach (WireElement elem in pageWire)
                    {
                        CheckResult result = ToOkCheckResult(elem, addressMap);
                        if (!marked)
                        {
                            if (!IsCircuitWireSymbol(dbConn, pageWire.Key, elem.Handle))
                            {
                                result.Error = 1; marked = true;
                            }
                        }
                        resultSet.Add(result);
                    }
                }
                return resultSet;
            };
            return func;
        }
        #endregion CreateWireChecker

        /// <summary>
        /// 流用機器（回路シンボル）かどうかを判定する
        /// </summary>
        /// <param name="dbConn">DBコネクション（判定に使用する際に利用する）</param>
        /// <param name="pageNodeId">一致検証対象の図ページノードID</param>
        /// <param name="handle">一致検証対象のハンドル</param>
        /// <returns>流用検知時は<c>True</c>、流用検知なし時は<c>False</c></returns>
        private static bool IsCircuitWireSymbol(DBConnection dbConn, long pageNodeId, string handle)
        {
            // UNION drops duplicate handles, so the count is 0 or 1; a match in either
            // DWG_PageSymbol or DWG_WatariSymbol on the same page makes the element a symbol. The
            // page id and handle are bound as parameters rather than spliced into the SQL. A null
            // scalar, or one that is not a boxed long, leaves the result false.
            bool circuitWire = false;
            // Each call creates and disposes its own command on the shared connection, so every
            // candidate element costs one query.
            using (SQLiteCommand cmd = dbConn.Connection.CreateCommand())
            {
                cmd.CommandText =
                    "SELECT COUNT(*) " +
                    "FROM " +
                    " (SELECT Handle FROM DWG_PageSymbol WHERE PageNodeId=@pageId AND Handle=@handle " +
                    " UNION SELECT Handle FROM DWG_WatariSymbol WHERE PageNodeId=@pageId AND Handle=@handle " +
                    ")";
                cmd.Parameters.AddWithValue("@pageId", pageNodeId);
                cmd.Parameters.AddWithValue("@handle", handle);
                object val = cmd.ExecuteScalar();
                if (val != null)
                {
                    long count = val as long? ?? 0;
                    circuitWire = 0 < count;
                }
            }
            return circuitWire;
        }
    }
}
