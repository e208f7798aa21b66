/*
 * Builds and refreshes contact tables for circuit symbols in drawing pages. ShowContactTable finds
 * the parent symbol's device group in the work database and picks the group's single primary
 * record. It assigns pin-list group numbers, indexes and terminals to the related coil or
 * auxiliary records, then keeps the records that share the parent's group number. It picks a
 * template drawing by model, builds a key-to-text lookup over those records, inserts the template
 * at the old table's position or at an offset from the parent, fills its attributes and links
 * table and parent by handle. Reassigned records collect in a queue that UpdateAssignedSymbols
 * later writes back to the drawing symbols page by page, and SetStyleOfContactTable must run
 * before templates are resolved.
 */
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;
using EVNETO.Common.PinList;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Report;

namespace EVNETO.Command.Helper
{
    public class ContactTableManager
    {
        /// <summary>
        /// When true, ShowContactTable only rebuilds tables that already exist for the parent
        /// symbol and returns 0 for parents without one.
        /// </summary>
        public bool UpdateOnly = false;
        /// <summary>
        /// Offset added to the parent symbol's position to place a new table; an existing table
        /// keeps its own position instead.
        /// </summary>
        public Vector3d RelativePosition { get; set; }

        /// <summary>
        /// Folder searched first for model-named templates; it is set by SetStyleOfContactTable and
        /// must be non-null before GetTemplateFileForModel, since Path.Combine throws on a null
        /// path.
        /// </summary>
        public string TemplateDir { get; set; }
        public string DefaultTemplateFile { get; set; }
        /// <summary>
        /// Last-resort template, resolved relative to the project tree's template folder rather
        /// than TemplateDir.
        /// </summary>
        public const string SystemTemplateFile = "DWG\\DefaultContactTable.dwg";

        /// <summary>
        /// Attribute key prefixes a template may ask for; IsTemplateKey matches them
        /// case-insensitively as prefixes, so "TAG2" or "TERMINAL03" are accepted and the lookup
        /// returns null for keys outside this set.
        /// </summary>
        private static readonly IEnumerable<string> TemplateKeys = new List<string> { "C", "T", "TAG", "LOCATION", "MAKER", "CATALOGNO", "MODEL", "TERMINAL", "XREF" };
        /// <summary>
        /// Contact child header: S or X, then A, B or C, then two digits, e.g. "SA01"; the lookup
        /// uses the first four characters of the key as the map key.
        /// </summary>
        private static readonly Regex regexKeyContactChildHeader = new Regex("[SX][ABC][0-9]{2}");
        /// <summary>
        /// General child header for children without a contact type, e.g. "N03", matching the
        /// "N{index:D2}" keys written by CreateSymbolFamilyMap.
        /// </summary>
        private static readonly Regex regexKeyGeneralChildHeader = new Regex("N[0-9]{2}");
        /// <summary>
        /// A C in the second place names a common terminal that has no record of its own; the
        /// lookup resolves it through the A record and then the B record of the same index.
        /// </summary>
        private static readonly IEnumerable<string> KeyHeadersCommonTerminal = new List<string> { "SC", "XC" };

        private readonly Matrix3d _coordinateSystem;
        /// <summary>
        /// Source of device groups, queried by tag and location or by page and parent flag.
        /// </summary>
        private readonly PageSymbolDataSource _pageSymboleDataSource;
        /// <summary>
        /// Supplies each page's separator records, used to sort symbols in page order before
        /// pin-list assignment.
        /// </summary>
        private readonly SeparatorDataSource _separatorDataSource;
        /// <summary>
        /// When set, GetAddress replaces the page part of an address with the page node's name.
        /// </summary>
        private bool _usePageNameToAddress;

        public ContactTableManager(string workDbPath)
        {
            _pageSymboleDataSource = new PageSymbolDataSource(workDbPath, true);
            _separatorDataSource = new SeparatorDataSource(workDbPath);
            RelativePosition = new Vector3d();
            // Must exist before the first ShowContactTable, because AssignTerminalNumberImpl
            // appends to it.
            _assignedRecords = new List<PageSymbolRecord>();
        }

        public void SetStyleOfContactTable(ProjectObject.StyleContactTable style, bool usePageName)
        {
            // SpaceX and SpaceY become the offset from the parent symbol; Z stays 0.
            RelativePosition = new Vector3d(style.SpaceX, style.SpaceY, 0);
            var profile = new ProfileIO(null);
            // TemplateDir is read from a new ProfileIO on each call, and DefaultTemplateFile is
            // later looked up inside that folder.
            TemplateDir = profile.pathItem.Setten;
            DefaultTemplateFile = style.DefaultFile;
            _usePageNameToAddress = usePageName;
        }

        /// <summary>
        /// Returns the first template that exists, in this order: TemplateDir\model.dwg, the
        /// FullToHalfAlNum form of the model in TemplateDir, the style's default file, then the
        /// system template. Returns null when none exists, which ShowContactTable reports as an
        /// error.
        /// </summary>
        public string GetTemplateFileForModel(string model)
        {
            // With a null model this becomes ".dwg" in TemplateDir, and the half-width step below
            // is skipped.
            var tmpPath = Path.Combine(TemplateDir, model + ".dwg");
            if (File.Exists(tmpPath)) { return tmpPath; }

            if (model != null)
            {
                var modelHalf = StringUtils.FullToHalfAlNum(model);
                tmpPath = Path.Combine(TemplateDir, modelHalf + ".dwg");
                if (File.Exists(tmpPath)) { return tmpPath; }
            }

            tmpPath = Path.Combine(TemplateDir, DefaultTemplateFile);
            if (File.Exists(tmpPath)) { return tmpPath; }

            tmpPath = Path.Combine(SystemManager.Instance.ProjectTreeManager.GetTemplateDir(), SystemTemplateFile);
            return File.Exists(tmpPath) ? tmpPath : null;
        }

        /// <summary>
        /// Indexes the family's child records by a header key and picks the parent record. Returns
        /// null when no parent is found, so the caller builds no lookup. Parent records themselves
        /// are not put in the map.
        /// </summary>
        private Dictionary<string, PageSymbolRecord> CreateSymbolFamilyMap(PageSymbolRecord primary, IEnumerable<PageSymbolRecord> records, out PageSymbolRecord parent)
        {
            var map = new Dictionary<string, PageSymbolRecord>();
            parent = null;

            foreach (var record in records)
            {
                // The first parent record wins unless a later one is Primary while the current one
                // is not; e.g. parents [Normal, Primary] yield the Primary one.
                if (record.IsParent)
                {
                    if (parent != null)
                    {
                        if(parent.SymbolGroupType != SymbolGroupType.Primary && record.SymbolGroupType == SymbolGroupType.Primary)
                        {
                            parent = record;
                        }
                    }
                    else
                    {
                        parent = record;
                    }
                    continue;
                }

                string indexStr = record.GetAttributeRow("INDEX");
                SystemManager.Instance.LOGGER.DebugFormat("INDEX = {0}", indexStr);
                int index = -1;
                // A missing or non-numeric INDEX becomes -1, so it falls into the skip below
                // together with zero and negative values.
                if (!int.TryParse(indexStr, out index)) { index = -1; }
                if (index <= 0)
                {
                    SystemManager.Instance.LOGGER.WarnFormat("INDEXが未設定、あるいは0以下。接点表の表示対象外 : handle={0}, index={1}", record.Handle, index);
                    continue;
                }

                if (record.SymbolGroupType == SymbolGroupType.Normal)
                {
                    var contactType = record.Contact;
                    if (contactType == ContactType.NULL)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("CONTACT未定義の子シンボル ⇒ 基本シンボル : handle={0}, index={1}", record.Handle, index);
                        // Normal children without a contact type go under "N" plus the index
                        // padded to two digits, e.g. INDEX "3" gives "N03"; a later record with
                        // the same key replaces the earlier one.
                        map[string.Format("N{0:D2}", index)] = record;
                        continue;
                    }
                    // Children with a contact type are keyed by the contact's ToTextAB text plus
                    // the padded index, which the lookup's four-character contact headers look up.
                    map[string.Format("{0}{1:D2}", contactType.ToTextAB(), index)] = record;
                    continue; 
                }

                // Only Normal children reach the map; other group types are logged and left out.
                SystemManager.Instance.LOGGER.InfoFormat("接点表出力対象外のシンボル（端子回路シンボル or 機器シンボル）: handle={0}", record.Handle);
            }// foreach (var record in groupRecord)

            if(parent == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("親シンボルの情報が取得できない");
                return null;
            }

            return map;
        }

        /// <summary>
        /// Returns the trailing run of digits, or empty when the text is null, empty or doesn't end
        /// in a digit; e.g. "MS12" gives "12" and "COIL_TERM3" gives "3". No padding is added, so
        /// the result is compared or appended exactly as written.
        /// </summary>
        private string GetAttributeNumber(string attrTag)
        {
            if (string.IsNullOrEmpty(attrTag)) { return string.Empty; }
            var matched = Regex.Match(attrTag, "[0-9]+$");
            if (!matched.Success) { return string.Empty; }
            return matched.Value;
        }

        /// <summary>
        /// Builds the function that UpdateAttributes calls per template key. It returns the
        /// attribute text, an empty string when the key is understood but has no value, and null
        /// when the key is not a template key. The method itself returns null when the family has
        /// no parent.
        /// </summary>
        private Func<string, string> GetSymbolFamilyMap(PageSymbolRecord primary, IEnumerable<PageSymbolRecord> records)
        {
            PageSymbolRecord parent = null;
            var map = CreateSymbolFamilyMap(primary, records, out parent);
            if(map == null || parent == null)
            {
                return null;
            }

            // MSシンボル
            var allRecords = new List<PageSymbolRecord>();
            // records is the deferred query from GetSymbolFamily, so it is evaluated again here
            // after CreateSymbolFamilyMap walked it.
            allRecords.AddRange(records);
            // The primary is appended last, so a coil or MS record from the family is preferred
            // over the primary when both qualify.
            allRecords.Add(primary);
            // Category is compared case-insensitively with the enum name, and only the first match
            // is used for the COIL_ and MS_ keys.
            var coil = allRecords.FirstOrDefault(s => 0 == string.Compare(s.Category, PageSymbolXDataIO.SymbolKind.Coil.ToString(), true));
            var ms = allRecords.FirstOrDefault(s => 0 == string.Compare(s.Category, PageSymbolXDataIO.SymbolKind.MS.ToString(), true));

            Func<string, string> lookup = key =>
            {
                SystemManager.Instance.LOGGER.Debug(key);
                // Child headers need at least four characters so that the header plus a sub-key
                // can be split off.
                if (4 <= key.Length)
                {
                    var childGeneralHeaderMatch = regexKeyGeneralChildHeader.Match(key);
                    if (childGeneralHeaderMatch.Success)
                    {
                        // e.g. "N03T02" splits into header "N03" and sub-key "T02", which
                        // GetGeneralChildAttribute reads as TERMINAL02; a missing child gives an
                        // empty string.
                        string childHeader = key.Substring(0, 3);
                        string subKey = key.Substring(3);
                        if (!IsTemplateKey(subKey)) { return null; }

                        return map.ContainsKey(childHeader) ? GetGeneralChildAttribute(map[childHeader], subKey) : string.Empty;
                    }

                    var childContactHeaderMatch = regexKeyContactChildHeader.Match(key);
                    if (childContactHeaderMatch.Success)
                    {
                        // e.g. "SA01T" splits into "SA01" and "T", which GetContactChildAttribute
                        // reads from TERMINAL01.
                        string childHeader = key.Substring(0, 4);
                        string subKey = key.Substring(4);
                        if (!IsTemplateKey(subKey)) { return null; }

                        // "SC", "XC" : 共通端子の場合
                        if (KeyHeadersCommonTerminal.Any(k => childHeader.StartsWith(k)))
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("COMMON側を示す子シンボルキー : {0}", childHeader);
                            var keys = new string[] { "A", "B" };
                            foreach (var key2 in keys)
                            {
                                // e.g. "SC02" is tried as "SA02" and then "SB02"; the first
                                // non-empty attribute is used, otherwise an empty string.
                                var modifiedKey = childHeader.Replace("C", key2);
                                SystemManager.Instance.LOGGER.InfoFormat("COMMON側を示す子シンボルキー : {0}", modifiedKey);
                                if (map.ContainsKey(modifiedKey))
                                {
                                    string attr = GetContactChildAttribute(map[modifiedKey], subKey);
                                    if (!string.IsNullOrEmpty(attr))
                                    {
                                        SystemManager.Instance.LOGGER.InfoFormat("COMMON側端子属性 : {0} => {1} => {2}", childHeader, modifiedKey, attr);
                                        return attr;
                                    }
                                }
                            }
                            return string.Empty;
                        }

                        return map.ContainsKey(childHeader) ? GetContactChildAttribute(map[childHeader], subKey) : string.Empty;
                    }
                }// if (4 <= key.Length)

                // These prefix checks are case-insensitive. The digits after the prefix pick the
                // terminal, e.g. "COIL_TERM1" reads the coil's "TERMINAL1", with no zero padding.
                if (key.ToUpper().StartsWith("COIL_TERM"))
                {
                    if (coil == null) { return string.Empty; }
                    var termNumberText = GetAttributeNumber(key);
                    var termText = coil.GetAttributeRow("TERMINAL" + termNumberText);
                    return termText ?? string.Empty;
                }
                if(key.ToUpper().StartsWith("MS_TERM"))
                {
                    if (ms == null) { return string.Empty; }
                    var termNumberText = GetAttributeNumber(key);
                    var termText = ms.GetAttributeRow("TERMINAL" + termNumberText);
                    return termText ?? string.Empty;
                }

                if (key.ToUpper().StartsWith("COIL_XREF"))
                {
                    return coil != null ? GetAddress(coil) : string.Empty;
                }
                if(key.ToUpper().StartsWith("MS_XREF"))
                {
                    return ms != null ? GetAddress(ms) : string.Empty;
                }

                // Keys reaching this point must be template keys, so names outside TemplateKeys
                // return null rather than empty.
                if (!IsTemplateKey(key)) { return null; }
                // This comparison is case-sensitive, so only the exact text "XREF" gives the
                // parent's address; other casings fall through to the primary lookup.
                if(key == "XREF")
                {
                    return GetAddress(parent);
                }

                if(key.ToUpper().StartsWith("TERMINAL"))
                {
                    // TERMINAL keys come from the parent record, not from the primary.
                    return parent.GetAttributeRow(key) ?? string.Empty;
                }

                // Other keys come from the primary, first from its attribute rows, then from
                // GetAttribute when the row is null or empty.
                var val = primary.GetAttributeRow(key);
                if (string.IsNullOrEmpty(val))
                {
                    val = primary.GetAttribute(key);
                }
                return val;
            };
            return lookup;
        }

        /// <summary>
        /// Shows a table for each handle and returns how many were placed. Handles that don't
        /// resolve to a CircuitSymbol are logged and skipped, and each symbol's error text stays
        /// local to this loop.
        /// </summary>
        public int ShowContactTables(Transaction tran, Database db, Matrix3d ucs, long pageId, IEnumerable<string> handles)
        {
            var result = 0;
            var pageFactory = new PageObjectFactory(tran, db, pageId);
            foreach (var handle in handles)
            {
                var parentSymbol = pageFactory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, handle)) as CircuitSymbol;
                if(parentSymbol == null)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("親回路シンボル取得失敗、処理スキップ : handle={0}", handle);
                    continue;
                }
                var errorMsg = string.Empty;
                result += ShowContactTable(tran, db, ucs, pageId, parentSymbol, ref errorMsg);
            }
            return result;
        }

        /// <summary>
        /// Returns the group's only Primary record; zero or several set errmsg, log a warning and
        /// return null.
        /// </summary>
        private PageSymbolRecord GetPrimarySymbol(string tag, string location, PageSymbolDeviceGroup group, ref string errmsg)
        {
            var primaryRecords = group.GetRecords().Where(rec => SymbolGroupType.Primary == rec.SymbolGroupType);
            string showErr = null;
            switch (primaryRecords.Count())
            {
                case 0: showErr = string.Format("プライマリの回路シンボルが存在しません : Tag={0}, Location={1}", tag, location); break;
                case 1: break;
                default: showErr = string.Format("プライマリの回路シンボルが複数（{0}個）存在します : Tag={1}, Location={2}", primaryRecords.Count(), tag, location); break;
            }
            if (showErr != null)
            {
                errmsg = showErr;
                SystemManager.Instance.LOGGER.Warn(showErr);
                return null;
            }
            return primaryRecords.First();
        }

        /// <summary>
        /// Resolves the records that feed one contact table and reports, through the ref arguments,
        /// the primary record, the model and the parent's group number. Returns null with errmsg
        /// set when the group, the primary, the parent's GROUPNO or a positive contact count is
        /// missing. As a side effect, AssignTerminalNumber rewrites the group's records and queues
        /// some of them for UpdateAssignedSymbols.
        /// </summary>
        public IEnumerable<PageSymbolRecord> GetSymbolFamily(CircuitSymbol parentSymbol, ref string errmsg,
            ref PageSymbolRecord primarySymbol, ref string modelStr, ref string groupNo)
        {
            var group = QueryPageSymbolDeviceGroup(parentSymbol.Tag, parentSymbol.Location);
            if (group == null)
            {
                errmsg = string.Format("接点表の対象の回路シンボル情報が取得できません : Tag={0}, Location={1}", parentSymbol.Tag, parentSymbol.Location);
                SystemManager.Instance.LOGGER.Error(errmsg);
                return null;
            }

            // プライマリ回路シンボル
            primarySymbol = GetPrimarySymbol(parentSymbol.Tag, parentSymbol.Location, group, ref errmsg);
            if (primarySymbol == null) { return null; }

            var groupRecord = group.GetRecords().ToList();
            // Must run before the GROUPNO checks below, because it can rewrite GROUPNO and INDEX
            // on the group's records, the parent included.
            AssignTerminalNumber(parentSymbol, groupRecord, primarySymbol);

            // 接点の種別、数（A接点かB接点か、最大何箇所あるか）
            var parent = groupRecord.FirstOrDefault(a => a.PageNodeId == parentSymbol.PageNodeId && a.Handle == parentSymbol.Handle);
            groupNo = parent != null ? parent.GetAttributeRow("GROUPNO") : "";
            if(string.IsNullOrEmpty(groupNo))
            {
                errmsg = "親回路シンボルにグループ番号(GroupNo)が定義されていません";
                SystemManager.Instance.LOGGER.Warn(errmsg);
                return null;
            }

            // A group number starting with "MS" (case-insensitive) selects the auxiliary set
            // MODEL2, COUNTA2 and COUNTB2.
            bool isMSGroup = groupNo.ToUpper().StartsWith(PinListItem.GroupType.MS.ToString());
            string countAText, countBText;
            if (isMSGroup)
            {
                modelStr = primarySymbol.GetAttributeRow("MODEL2");
                SystemManager.Instance.LOGGER.InfoFormat("接点表（補助接点）→ 型式２使用: Model2={0}", modelStr);
                countAText = primarySymbol.GetAttributeRow("COUNTA2");
                countBText = primarySymbol.GetAttributeRow("COUNTB2");
            }
            else
            {
                modelStr = primarySymbol.GetAttributeRow("MODEL");
                SystemManager.Instance.LOGGER.InfoFormat("接点表（通常）: Model={0}", modelStr);
                countAText = primarySymbol.GetAttributeRow("COUNTA");
                countBText = primarySymbol.GetAttributeRow("COUNTB");
            }

            var maxCount = 0;
            int countA;
            // Unparsable or negative counts add nothing, e.g. COUNTA "2" and COUNTB "" give 2;
            // only a total of 0 stops the table.
            if (int.TryParse(countAText, out countA) && 0 <= countA) { maxCount += countA; }
            int countB;
            if(int.TryParse(countBText, out countB) && 0 <= countB) { maxCount += countB; }
            SystemManager.Instance.LOGGER.DebugFormat("最大接点数 : CountA({0}) + CountB({1}) = {2}", countAText, countBText, maxCount);
            if (maxCount <= 0)
            {
                // The placeholder appends "2" to the attribute names for an MS group and nothing
                // otherwise.
                errmsg = string.Format("接点表作成に必要な情報が設定されていません。\nA接点最大数{0}(COUNTA{0})あるいはB接点最大数{0}(COUNTB{0})の\n少なくとも一方が1以上の値である必要があります。", isMSGroup ? "2" : "");
                return null;
            }

            // 接点表作成に必要なシンボル情報
            var num = GetAttributeNumber(groupNo);
            return groupRecord.Where(rec => GetAttributeNumber(rec.GetAttributeRow("GROUPNO")) == num);
        }

        /// <summary>
        /// Returns 1 when a table was placed and 0 otherwise. Any existing table is deleted once the
        /// template has loaded, and its position is reused so that a refresh keeps the table where it was.
        /// </summary>
        public int ShowContactTable(Transaction tran, Database db, Matrix3d ucs, long pageId, CircuitSymbol parentSymbol, ref string errmsg)
        {
            var model = string.Empty;
            var groupNo = string.Empty;
            PageSymbolRecord primarySymbol = null;
            // model and groupNo stay empty unless GetSymbolFamily reaches them; a null family ends
            // the call with errmsg already set.
            var assignedGroup = GetSymbolFamily(parentSymbol, ref errmsg, ref primarySymbol, ref model, ref groupNo);
            if (assignedGroup == null) { return 0; }

            // テンプレートパス
            var templatePath = GetTemplateFileForModel(model);
            if (templatePath == null)
            {
                errmsg = string.Format("接点表のテンプレートが取得できません : dir={0}, groupNo={1}, model={2}", TemplateDir, groupNo, model);
                SystemManager.Instance.LOGGER.Error(errmsg);
                return 0;
            }

            // Built before the old table is touched; it is null when the family has no parent
            // record.
            var lookupFromMap = GetSymbolFamilyMap(primarySymbol, assignedGroup);

            Point3d? pos = null;
            var isAlreadyCreated = false;
            ContactTableSymbol oldSymbol = null;
            if (!string.IsNullOrEmpty(parentSymbol.TableHandle))
            {
                oldSymbol = ContactTableSymbol.GetSymbol(tran, db, parentSymbol.TableHandle);
                if (oldSymbol != null)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("対応する接点表が存在、値の更新実行 : oldHandle={0}", parentSymbol.TableHandle);
                    pos = oldSymbol.GetPosition(tran, db);
                    isAlreadyCreated = true;
                }

                // The link is cleared whether or not the old table was found, and it is set again
                // only when a new table is placed.
                parentSymbol.TableHandle = null;
            }

            if (!pos.HasValue)
            {
                SystemManager.Instance.LOGGER.InfoFormat("接点表の新規作成実行 : parentSymbol={0}", parentSymbol.Handle);
                // New tables sit at the parent position plus RelativePosition.
                pos = parentSymbol.GetPosition() + RelativePosition;
            }

            // This check comes after the lookup above. In update-only mode a table that already
            // existed is removed and rebuilt below.
            if (UpdateOnly && !isAlreadyCreated)
            {
                return 0;
            }

            ContactTableSymbol tableSymbol;

            try
            {
                // Loading can throw, e.g. when the template file is open elsewhere; the method
                // then returns 0 before the old table is deleted.
                tableSymbol = ContactTableSymbol.CreateSymbolFromDwg(tran, db, ucs, templatePath);
            }
            catch(Exception e)
            {
                SystemManager.Instance.LOGGER.Error(string.Format("接点表テンプレート読み込みエラー : path={0}", templatePath), e);
                errmsg = "接点表テンプレートの読み込みに失敗しました。\n対象の接点表テンプレートdwgファイルを開いている場合は閉じてから再試行してください。";
                return 0;
            }

            if (oldSymbol != null)
            {
                // The deletion is saved through AppSave before the new table takes its place.
                oldSymbol.Delete();
                oldSymbol.AppSave(tran, db);
            }

            // Fills the template's attributes through the lookup, then moves the table to the kept
            // or computed position.
            tableSymbol.UpdateAttributes(tran, db, lookupFromMap);
            tableSymbol.SetPosition(tran, db, pos.Value);
            // Handles are stored both ways, so a later refresh finds the old table from the parent
            // and the table knows its parent.
            tableSymbol.ParentSymbolHandle = parentSymbol.Handle;
            parentSymbol.TableHandle = tableSymbol.Handle;

            // Both objects are saved so that the new link and the attribute values persist.
            tableSymbol.AppSave(tran, db);
            parentSymbol.AppSave(tran, db);

            return 1;
        }


        /// <summary>
        /// Queries groups by both tag and location and returns the first, or null when none match.
        /// </summary>
        private PageSymbolDeviceGroup QueryPageSymbolDeviceGroup(string tag, string loc)
        {
            var managementData = CreateCondition(ConditionColumn.Tag, new List<object> { tag }, ConditionColumn.LocationNo, new List<object> { loc });
            var managementGroup = _pageSymboleDataSource.GetDeviceGroups(managementData);
            return managementGroup.Any() ? managementGroup.First() : null;
        }

        public IEnumerable<PageSymbolDeviceGroup> QueryAllParentSymbols(IEnumerable<long> pageIds)
        {
            // Selects groups on any of the given pages whose records have IsParent set to 1.
            var managementData = CreateCondition(ConditionColumn.PageNodeId, (pageIds.Select(i => (object)i)), ConditionColumn.IsParent, new object[] { 1 });
            return _pageSymboleDataSource.GetDeviceGroups(managementData);
        }

        /// <summary>
        /// Builds a two-column filter. The keys must differ, since the collection initializer calls
        /// Add and a duplicate key throws ArgumentException.
        /// </summary>
        private static IDictionary<ConditionColumn, IEnumerable<object>> CreateCondition(
            ConditionColumn key1, IEnumerable<object> values1,
            ConditionColumn key2, IEnumerable<object> values2)
        {
            return new Dictionary<ConditionColumn, IEnumerable<object>>
            {
                { key1, values1 },
                { key2, values2 }
            };
        }

        private static bool IsTemplateKey(string key)
        {
            // A null key never matches. Both sides are upper-cased, so "xref2" is accepted by the
            // "XREF" entry.
            return TemplateKeys.Any(attr => key != null && key.ToUpper().StartsWith(attr.ToUpper()));
        }

        /// <summary>
        /// Reads the grid address of the record's position on its page from the current work
        /// database. With page names on, e.g. address "12-B4" on a page node named "P1" becomes
        /// "P1-B4", and an address equal to the page number becomes the node name. Every "- "
        /// sequence is then removed.
        /// </summary>
        private string GetAddress(PageSymbolRecord record)
        {
            var db = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var adressArea = new AddressAreaTableData(db);
            var style = WorkDbTool.GetStyleSymbol(db, record.PageNodeId);
            var addressUnit = string.Empty; // アドレスの単位　何行・列単位にするか
            var pageAddress = adressArea.QueryAddress(record.X, record.Y, record.PageNodeId);
            if (_usePageNameToAddress)
            {
                var nodeId = WorkDbTool.GetNodeId(db, record.PageNodeId);
                if (nodeId != null && pageAddress.Contains("-"))
                {
                    int index = pageAddress.IndexOf("-");
                    pageAddress = nodeId.Name + pageAddress.Substring(index);
                }
                else if (nodeId != null && record.PageNo.ToString() == pageAddress)
                {
                    pageAddress = nodeId.Name;
                }
            }
            pageAddress = pageAddress.Replace("- ", "");
            return pageAddress;
        }

        /// <summary>
        /// Maps contact child sub-keys case-sensitively: T to TERMINAL01, C to TERMINAL02 and XREF
        /// to the child's address; other sub-keys are logged and give an empty string.
        /// </summary>
        private string GetContactChildAttribute(PageSymbolRecord child, string subKey)
        {
            var val = "";
            switch (subKey)
            {
                case "XREF": val = GetAddress(child); break;
                case "T": val = child.GetAttributeRow("TERMINAL01"); break;
                case "C": val = child.GetAttributeRow("TERMINAL02"); break;
                default: SystemManager.Instance.LOGGER.InfoFormat("対応する属性値無し : subkey={0}", subKey); break;
            }
            return val;
        }

        /// <summary>
        /// For general children, XREF gives the address, and a sub-key starting with T has its T
        /// replaced by TERMINAL, e.g. "T02" reads TERMINAL02; other sub-keys give an empty string.
        /// </summary>
        private string GetGeneralChildAttribute(PageSymbolRecord child, string subKey)
        {
            if (subKey == "XREF")
            {
                return GetAddress(child);
            }

            if (subKey.StartsWith("T"))
            {
                string term = subKey.Replace("T", "TERMINAL");
                return child.GetAttributeRow(term);
            }

            SystemManager.Instance.LOGGER.InfoFormat("対応する属性値無し : subkey={0}", subKey);
            return "";
        }

        /// <summary>
        /// Both overloads pass only the parent's handle and category on to
        /// AssignTerminalNumberImpl.
        /// </summary>
        private void AssignTerminalNumber(CircuitSymbol parentSymbol, IEnumerable<PageSymbolRecord> groupRecord, PageSymbolRecord primarySymbol)
        {
            AssignTerminalNumberImpl(parentSymbol.Handle, parentSymbol.Category, groupRecord, primarySymbol);
        }

        private void AssignTerminalNumber(PageSymbolRecord parentSymbol, IEnumerable<PageSymbolRecord> groupRecord, PageSymbolRecord primarySymbol)
        {
            AssignTerminalNumberImpl(parentSymbol.Handle, parentSymbol.Category, groupRecord, primarySymbol);
        }

        /// <summary>
        /// Writes pin-list data onto the group's circuit records. Records are sorted page by page
        /// in drawing order; records already matching a pin-list item keep it, and the rest take
        /// the next free item of the same group type and contact type. Only a Coil or MS parent
        /// category triggers assignment. Changed records that end up with the parent's GROUPNO are
        /// queued in _assignedRecords.
        /// </summary>
        private void AssignTerminalNumberImpl(string parentSymbolHandle, string parentSymbolCategory, IEnumerable<PageSymbolRecord> groupRecord, PageSymbolRecord primarySymbol)
        {
            var coilSymbolRecords = new List<PageSymbolRecord>();
            var msSymbolRecords = new List<PageSymbolRecord>();

            // Pages are visited in ascending page number, so candidates from earlier pages come
            // first in both lists and take pin-list items first.
            var recordsByPage = groupRecord.OrderBy(a => a.PageNo).ToLookup(a => a.PageNo);
            foreach (var recordsInPage in recordsByPage)
            {
                // 回路シンボルを並び順に並べなおす
                var separatorRecords = _separatorDataSource.GetSeparatorRecords(recordsInPage.First().PageNodeId);
                var separatedArea = new SeparatedArea(separatorRecords);
                // The sort order for a page comes from its first record's NumberOrder.
                var order = OrderInPageExt.ToEnum((int)recordsInPage.First().NumberOrder); // いずれかのページの「PageSymboleDialogで指定した並び順」を使い接点表の接点を割り当てる

                var recordsInPageSorted = recordsInPage.ToList();
                // CompareOrder ranks records by their positions and the separated areas, so the
                // candidate lists follow the page's layout order rather than database order.
                recordsInPageSorted.Sort(delegate (PageSymbolRecord a, PageSymbolRecord b) {
                    return OrderInPageExt.CompareOrder(order,
                        new Point3d(a.X, a.Y, 0),
                        new Point3d(b.X, b.Y, 0),
                        separatedArea);
                });

                // コイル用シンボル
                // コイル用シンボルの中からA1, ...のものを選んでもいいし、MS用シンボルの中から選んでもよい
                var assignableCoilSymbols = recordsInPageSorted.Where(a => (a.Category ?? "") == PinListItem.GroupType.Coil.ToString() || a.Contact == ContactType.SA_NO || a.Contact == ContactType.SB_NC);
                coilSymbolRecords.AddRange(assignableCoilSymbols);

                // 補助用シンボル
                // コイル用シンボルの中からX1, ...のものを選んでもいいし、補助用シンボルの中から選んでもよい
                var assignableMSSymbols = recordsInPageSorted.Where(a => (a.Category ?? "") == PinListItem.GroupType.MS.ToString() || a.Contact == ContactType.XA_XNO || a.Contact == ContactType.XB_XNC);
                msSymbolRecords.AddRange(assignableMSSymbols);
            }// next :foreach (var recordsInPage in recordsByPage)

            var gPinList = primarySymbol.GetAttributeRow("PINLIST") ?? ""; // コイル側
            var gPinList2 = primarySymbol.GetAttributeRow("PINLIST2") ?? ""; // 補助側
            var pinListParser = new PinListParser();
            // PINLIST holds the coil side and PINLIST2 the auxiliary side. When parsing fails
            // nothing is assigned and the records keep their values.
            if (!pinListParser.Parse(gPinList, gPinList2, out string errmsg)) { SystemManager.Instance.LOGGER.Warn(errmsg); return; }

            Action<List<PageSymbolRecord>, PinListItem.GroupType> Assign = (symbolRecords, groupType) =>
            {
                // Items in this set are used up, so no two records get the same pin-list item.
                var assignedItems = new HashSet<PinListItem>();
                var unassignedItems = new List<PageSymbolRecord>();

                // 既に「グループ番号」を持ってるシンボルは、それを優先して割り当てる
                foreach (var record in symbolRecords)
                {
                    var groupNo = record.GetAttributeRow("GROUPNO");
                    var index = record.GetAttributeRow("INDEX") ?? "";
                    // A record keeps its values when an unused item has the same group text, index
                    // text and contact type; e.g. GROUPNO "MS1", INDEX "2" and the same contact
                    // consume that item. Such records are not rewritten.
                    var assignedItem = pinListParser.Items.FirstOrDefault(a => !assignedItems.Contains(a) && a.GroupTypeText == groupNo && a.IndexText == index && a.ContactType == record.Contact);
                    if (assignedItem != null)
                    {
                        assignedItems.Add(assignedItem);
                    }
                    else
                    {
                        unassignedItems.Add(record);
                    }
                }

                // PinList情報から接点表のシンボルに情報を割り当てる
                foreach (var unassignedRecord in unassignedItems)
                {
                    // 回路の先頭＝GroupNoはMS１から始まるが、接点表内のRecordのLocationから始まる番号で探すと2から始まる場合がある
                    // 仕上げしてる時に回路を末尾に追加した場合などはRecordのLocation番号＞PinList順の値　となる事がある
                    // データ構造的に見るとPinList順の値とGroupNoが正しい値なので接点表Symbolの自動割当ではこれらの値に合わせる。

                    var assignedItem = pinListParser.Items.FirstOrDefault(
                        a => !assignedItems.Contains(a) && a.GroupTypeValue == groupType && a.ContactType == unassignedRecord.Contact
                    );
                    if (assignedItem == null) { continue; }

                    //シンボルのGROUPNO、INDEXを更新
                    unassignedRecord.UpdateAttributeRow("GROUPNO", assignedItem.GroupTypeText);
                    unassignedRecord.UpdateAttributeRow("INDEX", assignedItem.IndexText);

                    //シンボルのTERMINAL1~5に実端子番号を記録
                    var terms = assignedItem.RealTerminalsText.Split(',');
                    // Terminals come from the comma-separated RealTerminalsText, e.g. "13,14" sets
                    // TERMINAL01 to 13 and TERMINAL02 to 14. These are the rows
                    // GetContactChildAttribute reads, and higher TERMINAL rows are not touched.
                    for (int i = 0; i < terms.Count(); i++)
                    {
                        unassignedRecord.UpdateAttributeRow("TERMINAL" + (i + 1).ToString("d2"), terms[i]);
                    }
                    assignedItems.Add(assignedItem);
                }

                // 自身のGroupNoをコピー
                var parentRecord = symbolRecords.FirstOrDefault(a => a.Handle == parentSymbolHandle);
                if (parentRecord != null)
                {
                    string parentGroupNo = parentRecord.GetAttributeRow("GROUPNO");
                    if (parentGroupNo != "")
                    {
                        // Only records from the unassigned pass are queued, including any that got
                        // no item but already carried the parent's group number.
                        _assignedRecords.AddRange(unassignedItems.Where(a => a.GetAttributeRow("GROUPNO") == parentGroupNo));
                    }
                }
            }; // end lambda to assign values

            // Other parent categories leave every record unchanged.
            if (parentSymbolCategory == PinListItem.GroupType.Coil.ToString())
            {
                Assign(coilSymbolRecords, PinListItem.GroupType.Coil);
                return;
            }

            if (parentSymbolCategory == PinListItem.GroupType.MS.ToString())
            {
                Assign(msSymbolRecords, PinListItem.GroupType.MS);
            }
        }

        /// <summary>
        /// Records changed by AssignTerminalNumberImpl that await writing to their drawing symbols;
        /// AddRange there fills it across every ShowContactTable call on this instance.
        /// </summary>
        private List<PageSymbolRecord> _assignedRecords { get; set; }
        /// <summary>
        /// Writes the queued records' GROUPNO, INDEX and two-digit TERMINAL values into the
        /// matching block attributes on each page. Call it after the ShowContactTable calls that
        /// fill the queue; it does nothing when the queue is empty.
        /// </summary>
        public void UpdateAssignedSymbols(string workDbPath)
        {
            if (_assignedRecords == null || !_assignedRecords.Any()) { return; }
            foreach (var pageTran in PageTransactionManager.GetForAllPages(workDbPath, 7))
            {
                var pageId = pageTran.PageNodeId;
                // Deferred filter, evaluated inside the page callback against the queue.
                var pageSymbolRecords = _assignedRecords.Where(a => a.PageNodeId == pageId);
                if (!pageSymbolRecords.Any()) { continue; }
                pageTran.Execute((tran, db, pageNodeId) =>
                {
                    var pageFactory = new PageObjectFactory(tran, db, pageId);

                    foreach (var pageSymbolRecord in pageSymbolRecords)
                    {
                        // Handles are resolved in this page's database; ones that are not
                        // CircuitSymbols are logged and skipped.
                        var symbol = pageFactory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, pageSymbolRecord.Handle)) as CircuitSymbol;
                        if(symbol == null)
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat("回路シンボル取得失敗、処理スキップ : handle={0}", pageSymbolRecord.Handle);
                            continue;
                        }

                        var transferInfo = "";
                        foreach (var attr in symbol.GetAttributeList(tran, db))
                        {
                            // && binds tighter than ||, so this selects GROUPNO, INDEX and tags of
                            // length 10 containing TERMINAL, e.g. TERMINAL01 but not TERMINAL1.
                            if (attr.Tag == "GROUPNO" ||
                                attr.Tag == "INDEX" ||
                                attr.Tag.Contains("TERMINAL") && attr.Tag.Length == "TERMINAL".Length + 2)// Terminal1, Terminal2, ..
                            {
                                // The attribute is opened for write before its TextString is
                                // replaced with the queued record's row of the same tag.
                                attr.UpgradeOpen();
                                // Builds a log text such as "{INDEX:1→2, TERMINAL01:13→14}"
                                // pairing old and new values.
                                transferInfo += (transferInfo == "" ? "{" : ", ") + attr.Tag + ":" + attr.TextString + "→";

                                attr.TextString = pageSymbolRecord.GetAttributeRow(attr.Tag);
                                transferInfo += attr.TextString;
                            }
                        }
                        transferInfo += "}";

                        SystemManager.Instance.LOGGER.InfoFormat("接点情報自動付与 : PageNodeId={0}, Handle={1}, Tag={2}, Location={3}, 更新した属性値={4}",
                            symbol.PageNodeId, symbol.Handle, symbol.Tag, symbol.Location, transferInfo);
                    }
                    return true;
                }); // End Execut
            } // next (var pageTran in PageTransactionManager.GetForAllPages(workDbPath, 7))
        }
    }
}
