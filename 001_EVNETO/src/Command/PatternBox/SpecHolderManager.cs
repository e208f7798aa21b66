/*
 * Keeps the pattern box definitions as an ordered list of (long id, PatternBox) pairs and stores
 * them as JSON rows in a single SQLite table at SystemManager.Instance.SpecDBPath. LoadDb replaces
 * the list from that table. When the table has no ID column it numbers the rows from 0 and
 * immediately calls SaveDb, which drops and recreates the table with ID and DATA columns.
 * Add(Document, ...) reads the selected block references that carry pattern-member xdata, records
 * their attribute defaults as a PropertyName, and attaches it to the named box. PatternBox,
 * PropertyName and PatternSymbol are nested key/value lists whose lookups scan linearly and return
 * the first match or null. The static helpers read member indexes from xdata, reconcile drawing
 * groups with the loaded definitions, and delete pattern files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;

using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;

using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.Attribute;

using Newtonsoft.Json;
using EVNETO.PageObject;
using Group = Valrolio.Quavirel.DatabaseServices.Group;

namespace EVNETO.Command.PatternBox
{
    public class SpecHolderManager
    {
        public SpecHolderMarkManager SpecHolderMarkManager { get; }
        /// <summary>
        /// The order of entries matters: lookups return the first match, and Add takes the next id
        /// from the last entry.
        /// </summary>
        public List<KeyValuePair<long, PatternBox>> PatternBoxes { get; } = new List<KeyValuePair<long, PatternBox>>();
        public SpecHolderManager() 
        {
            SpecHolderMarkManager = new SpecHolderMarkManager();
            PatternBoxes = new List<KeyValuePair<long, PatternBox>>();
        }

        /// <summary>
        /// パターンボックス定義インデックス
        /// </summary>
        /// <param name="strPatternBox">パターンボックス名</param>
        /// <returns></returns>
        public PatternBox this[string strPatternBox]
        {
            get
            {
                // Name matching uses string ==, which is case-sensitive, and the result is null
                // when no box has that name.
                foreach (var kvp in PatternBoxes)
                {
                    if (kvp.Value.PatternBoxName == strPatternBox)
                        return kvp.Value;
                }
                return null;
            }
        }

        public PatternBox this[long id]
        {
            get
            {
                foreach (var kv in PatternBoxes)
                {
                    if (kv.Key == id)
                        return kv.Value;
                }
                return null;
            }
        }

        public long GetPatternBoxId(string patternBoxName)
        {
            foreach (var kv in PatternBoxes)
            {
                if (kv.Value.PatternBoxName == patternBoxName)
                    return kv.Key;
            }

            // -1 marks a name that is not found. Ids from Add start at 0, and ids from old-format
            // loads also start at 0.
            return -1;
        }
        public List<long> Keys
        {
            get
            {
                // A new list is built on every call, so Contains(long) costs one full scan and one
                // allocation.
                List<long> list = new List<long>();
                foreach (var kv in PatternBoxes)
                {
                    list.Add(kv.Key);
                }
                return list;
            }
        }

        public bool Contains(long id) => Keys.Contains(id);

        public void Add(string patternBoxName, PatternBox patternBox)
        {
            // The new id is one more than the key of the last entry, not of the largest key. For
            // example, keys [0,1,2] give 3, and an empty list gives 0. A name that already exists
            // makes the call a no-op, so the existing box is not replaced.
            long maxId = -1;
            foreach (var kv in PatternBoxes)
            {
                if (kv.Value.PatternBoxName == patternBoxName)
                    return;
                maxId = kv.Key;
            }
            // The passed box is renamed to the given name before it is stored.
            patternBox.PatternBoxName = patternBoxName;
            PatternBoxes.Add(new KeyValuePair<long, PatternBox>(maxId + 1, patternBox));
        }

        /// <summary>
        /// ＤＢから読込
        /// </summary>
        public void LoadDb()
        {
            var dbFile = GetSpecHolderSQ3();
            if (!File.Exists(dbFile))
            {
                // The list is left untouched here because Clear runs only after the file check.
                SystemManager.Instance.LOGGER.Error("SpecHolderのデータベースが無い : " + dbFile);
                return;
            }

            try
            {
                // The list is cleared before the query. If the query or the JSON parsing throws,
                // the list stays empty and the exception is rethrown.
                PatternBoxes.Clear(); // パターンリストクリア

                using (DBConnection conn = new DBConnection(dbFile, true))
                {
                    string strSQL = "SELECT * FROM " + TBL_SPEC_HOLDER;
                    DataTable dt = conn.Execute(strSQL);

                    bool update = false;
                    List<KeyValuePair<long, PatternBox>> designHolder = new List<KeyValuePair<long, PatternBox>>();
                    if (dt != null)
                    {
                        // A table without an ID column is treated as the old layout, in which the
                        // name is stored in the separate PATTERN_BOX column.
                        update = !dt.Columns.Contains(FLD_ID);
                        if (update)
                        {
                            // Old rows get ids 0, 1, 2 and so on in table order. The name from the
                            // column overwrites whatever the JSON held.
                            long id = 0;
                            foreach (DataRow dr in dt.AsEnumerable())
                            {
                                // 旧データベース
                                string patternBoxNames = Misc.GetString(dr, FLD_PATTERN_BOX, (string)null);
                                string patternBoxJson = Misc.GetString(dr, FLD_DATA, (string)null);

                                PatternBox patternBox = JsonConvert.DeserializeObject<PatternBox>(patternBoxJson);
                                patternBox.PatternBoxName = patternBoxNames;

                                designHolder.Add(new KeyValuePair<long, PatternBox>(id++, patternBox));
                            }
                        }
                        else
                        {
                            foreach (DataRow dr in dt.AsEnumerable())
                            {
                                // A row with no readable ID gets -1. In the new layout the name
                                // comes only from the JSON.
                                long id = Misc.GetLong(dr, FLD_ID, -1);
                                string patternBoxJson = Misc.GetString(dr, FLD_DATA, (string)null);

                                PatternBox patternBox = JsonConvert.DeserializeObject<PatternBox>(patternBoxJson);

                                designHolder.Add(new KeyValuePair<long, PatternBox>(id, patternBox));
                            }
                        }
                    }
                    // Rows go into a temporary list first, so PatternBoxes gains entries only
                    // after every row has parsed.
                    PatternBoxes.AddRange(designHolder);
                    if (update)
                    {
                        // 新しいデータベース形式に変更
                        SaveDb();
                    }
                }

            }
            catch
            {
                SystemManager.Instance.LOGGER.Error("SpecHolderMarkManager/LoadDbエラー");
                throw;
            }

        }

        /// <summary>
        /// ＤＢに保存
        /// </summary>
        public bool SaveDb()
        {
            // Rewrites the whole table from PatternBoxes inside one transaction and returns true
            // after the commit. Exceptions are logged and rethrown, and the connection is always
            // disposed.
            bool ret = false;

            DBConnection conn = new DBConnection(GetSpecHolderSQ3(), true);
            if (conn == null)
                return ret;
            try
            {
                bool update = false;
                string strSql = "SELECT * FROM " + TBL_SPEC_HOLDER;
                DataTable dt = conn.Execute(strSql);
                if (dt != null)
                {
                    update = !dt.Columns.Contains(FLD_ID);
                }
                conn.BeginTransaction();

                using (var cmd = conn.Connection.CreateCommand())
                {
                    if (update)
                    {
                        // The old-layout table is replaced by (ID LONG NOT NULL, DATA TEXT NOT
                        // NULL, PRIMARY KEY (ID)). Because ID is the primary key, two entries with
                        // the same key make an insert fail, and that exception propagates.
                        cmd.CommandText = string.Format("DROP TABLE {0}", TBL_SPEC_HOLDER) + ";";
                        cmd.ExecuteScalar();

                        cmd.CommandText = string.Format(
                            "CREATE TABLE {0} ({1} LONG NOT NULL, {2} TEXT NOT NULL, PRIMARY KEY ({3}))",
                            TBL_SPEC_HOLDER, FLD_ID, FLD_DATA, FLD_ID
                            ) + ";";
                        cmd.ExecuteScalar();
                    }
                    else
                    {
                        // In the new layout all rows are deleted and re-inserted, so removed boxes
                        // disappear and the stored order follows the list.
                        cmd.CommandText = string.Format("DELETE FROM {0}", TBL_SPEC_HOLDER) + ";";
                        cmd.ExecuteScalar();
                    }
                }

                foreach (var kv in PatternBoxes)
                {
                    var id = kv.Key;
                    // The whole box is serialized, including its name and every nested property
                    // name, symbol and attribute field.
                    var patternBox = JsonConvert.SerializeObject(kv.Value);

                    using (var cmd = conn.Connection.CreateCommand())
                    {
                        string strField = string.Format("INSERT INTO {0} ", TBL_SPEC_HOLDER);
                        string strValues = string.Format("({0}, {1}) ", FLD_ID, FLD_DATA);
                        // The numeric id is written into the SQL text directly. The JSON goes
                        // through the @data parameter, so quotes inside it do not end the literal.
                        string strParms = string.Format("VALUES ({0}, @data)", id);

                        cmd.CommandText = strField + strValues + strParms + ";";
                        cmd.Parameters.AddWithValue("@data", patternBox);
                        cmd.ExecuteScalar();
                    }
                }

                conn.CommitTransaction();
                ret = true;
            }
            catch
            {
                SystemManager.Instance.LOGGER.Error("SpecHolderMarkManager/SaveDbエラー");
                throw;
            }
            finally
            {
                conn.Dispose();
            }

            return ret;
        }

        public string GetSpecHolderSQ3()
        {
            return SystemManager.Instance.SpecDBPath;
        }

        public readonly static string IJE_FOLRER = "QUAVIREL Electrical";

        public readonly static string TBL_SPEC_HOLDER = "SPEC_HOLDER";
        /// <summary>
        /// Name column that exists only in the old table layout; it is read during migration and
        /// never written.
        /// </summary>
        public readonly static string FLD_PATTERN_BOX = "PATTERN_BOX";
        public readonly static string FLD_ID = "ID";
        public readonly static string FLD_DATA = "DATA";

        /// <summary>
        /// パターンボックスに登録する
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="strPatternBox"></param>
        /// <param name="strPropertyName"></param>
        /// <param name="objIds"></param>
        public void Add(Document acDoc, string strPatternBox, string strPropertyName, List<ObjectId> objIds)
        {
            // A box name that is not found makes the call a no-op. The transaction below only
            // reads objects and is never committed.
            if (this[strPatternBox] == null)
                return;

            var patternBoxId = GetPatternBoxId(strPatternBox);
            var propertyName = new PropertyName();
            using (Valrolio.Quavirel.DatabaseServices.Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                foreach (var objId in objIds)
                {
                    var blkRef = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;
                    if (blkRef == null)
                        continue;

                    // Objects without member xdata return -1 and are skipped, and so are objects
                    // that are not block references.
                    int patternBoxMember = GetPatternBoxMember(blkRef);
                    if (patternBoxMember < 0)
                        continue;

                    // If the block has WireNoSymbol xdata with at least two values, the second
                    // value is appended after "線番". For example, values [appname, 12] give "線番12".
                    string dispName = "シンボル";

                    var wireResultBuffer = blkRef.GetXData(typeof(WireNoSymbol).Name);
                    if (wireResultBuffer != null)
                    {
                        var bufArray = wireResultBuffer.AsArray();
                        if (bufArray.Length >= 2)
                        {
                            dispName = "線番" + bufArray[1].Value.ToString();
                        }
                    }

                    var patternSymbol = new PatternSymbol(dispName);
                    foreach (var attributeField in GetAllAttributeField(tr, blkRef))
                    {
                        patternSymbol.Add(attributeField);
                    }
                    // PropertyName.Add ignores a member index it already holds, so when two
                    // selected blocks share an index only the first one is kept.
                    propertyName.Add(patternBoxMember, patternSymbol);

                }
            }
            PatternBox pb = this[patternBoxId];
            // PatternBox.Add copies the collected data, and it does nothing if strPropertyName is
            // already registered.
            pb.Add(strPropertyName, propertyName);
        }

        /// <summary>
        /// 該当パターンボックスの
        /// 属性名とデフォルト値の　リスト取得
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="blkRef"></param>
        /// <returns></returns>
        public List<AttributeField> GetAllAttributeField(Valrolio.Quavirel.DatabaseServices.Transaction tr, BlockReference blkRef)
        {
            // Builds one field per attribute definition in the block definition, keyed by tag, and
            // then takes visibility and text from the reference's attributes with matching tags.
            // Reference attributes whose tag has no definition are ignored.
            var fieldsList = new List<AttributeField>();
            // ブロック内の属性
            Dictionary<string, AttributeField> fieldsDic = new Dictionary<string, AttributeField>();
            using (var blkTableRec = tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                if (blkTableRec != null)
                {
                    foreach (var entId in blkTableRec)
                    {
                        var attDef = tr.GetObject(entId, OpenMode.ForRead) as AttributeDefinition;
                        if (attDef == null)
                            continue;

                        AttributeField fi = new AttributeField(attDef);
                        // Dictionary.Add throws ArgumentException if the definition contains two
                        // attributes with the same tag.
                        fieldsDic.Add(fi.Tag, new AttributeField(attDef));
                    }
                }
            }

            // ブロック参照の属性
            foreach (ObjectId attribId in blkRef.AttributeCollection)
            {
                // ブロック参照の属性
                var attReference = tr.GetObject(attribId, OpenMode.ForRead) as AttributeReference;
                if (fieldsDic.ContainsKey(attReference.Tag))
                {
                    var af = fieldsDic[attReference.Tag];
                    af.IsDisplay = !attReference.Invisible;
                    af.TextString = attReference.TextString;
                }
            }

            foreach (AttributeField af in fieldsDic.Values)
            {
                fieldsList.Add(new AttributeField(af));
            }

            return fieldsList;
        }

        /// <summary>
        /// パターンボックスのメンバーを取得
        /// </summary>
        /// <param name="dbObj"></param>
        /// <returns></returns>
        public static int GetPatternBoxMember(DBObject dbObj)
        {
            // Returns -1 for a null object or one without member xdata. Otherwise the second xdata
            // value is used, because index 0 holds the application name, and -1 is the fallback
            // when it cannot be read.
            int ret = -1;
            if (dbObj == null)
                return ret;

            var rb = dbObj.GetXData(EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX_MEMBER);
            if (rb == null)
                return ret;

            return XDataUtility.GetXDataValue(rb.AsArray()[1], ret);
        }

        /// <summary>
        /// 定義ファイルと図面内転写パターンボックスを 座標合わせ
        /// 定義ファイルの物だけ　転写パターンボックスを残し あれば削除
        /// </summary>
        /// <param name="acDoc"></param>
        public static void CoordinatePatternBox(Document acDoc)
        {
            // For each group tagged with APP_PATTERNBOX, checks whether its pattern box still
            // exists in the loaded definitions. Groups with no matching definition have their
            // frame and base-point entities erased and the member and key-symbol xdata stripped
            // from the remaining entities. Everything is committed at the end.
            using (var tr = acDoc.TransactionManager.StartTransaction())
            {
                var groupDict = tr.GetObject(acDoc.Database.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in groupDict)
                {
                    var g = (Group)tr.GetObject(entry.Value, OpenMode.ForWrite, false, true);
                    if (g.HasXData(EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX))
                    {
                        var rb = g.GetXData(EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX);
                        bool bDefined = false;
                        // A string in the second value is a name-based tag. The tag is looked up
                        // by name and then rewritten through CreateGroupXData, whether or not a
                        // definition is found.
                        if (rb.AsArray()[1].TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                        {
                            var nameStr = rb.AsArray()[1].GetXDataValue(string.Empty);
                            bDefined = EVNETO.Common.IJEApp.ExtendApplication.SpecHolderManager[nameStr] != null;
                            g.UpgradeOpen();
                            var groupRb = CmdPatternBox.CreateGroupXData(nameStr);
                            g.SetXData(groupRb);
                        }
                        else
                        {
                            // Otherwise the value is read as an id, with 0 as the fallback, and
                            // looked up with the long indexer.
                            bDefined = EVNETO.Common.IJEApp.ExtendApplication.SpecHolderManager[(long)rb.AsArray()[1].GetXDataValue(0)] != null;
                        }

                        if (!bDefined)
                        {
                            // 未定義のパターンボックス内は　枠削除
                            foreach (var id in g.GetAllEntityIds())
                            {
                                // Entities are opened for write even on locked layers, so the
                                // cleanup also applies there.
                                var ent = tr.GetObject(id, OpenMode.ForWrite, false, true);

                                if (XDataUtility.HasXData(ent, EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_BASEPOINT))
                                {
                                    // ベースポインはごみ削除できるように　とりあえず　削除
                                    ent.Erase();
                                }
                                else if (XDataUtility.HasXData(ent, EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX_FRAME))
                                {
                                    ent.Erase();
                                }
                                else
                                {
                                    ent.RemoveXData(EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX_MEMBER);
                                    ent.RemoveXData(EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_KEYSYMBOL);
                                }
                            }
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// パターンボックスを削除
        /// </summary>
        /// <param name="patternName"></param>
        public static bool DeletePatternFile(string patternName)
        {
            // Returns true only when the file existed and was deleted. An exception from
            // File.Delete propagates to the caller.
            var patternFile = CmdPatternBox.GetPatternFile(patternName);
            if (File.Exists(patternFile))
            {
                File.Delete(patternFile);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// パターンボックス定義クラス
    /// </summary>
    public class PatternBox
    {
        /// <summary>
        /// パターンボックス名
        /// </summary>
        public string PatternBoxName { get; set; }

        /// <summary>
        /// 名称列情報－名称列定義リスト
        /// </summary>
        public List<KeyValuePair<string, PropertyName>> PropertyNames { get; set; }

        public PatternBox()
        {
            PropertyNames = new List<KeyValuePair<string, PropertyName>>();
        }

        /// <summary>
        /// Returns the first entry with an equal name, or null if there is none.
        /// </summary>
        public PropertyName this[string strPropertyName]
        {
            get
            {
                foreach(KeyValuePair<string, PropertyName> kvp in PropertyNames)
                {
                    if (kvp.Key == strPropertyName)
                        return kvp.Value;
                }
                return null;
            }
        }

        public List<string> Keys
        {
            get
            {
                List<string> list = new List<string>();
                foreach (var kv in PropertyNames)
                {
                    list.Add(kv.Key);
                }
                return list;
            }
        }

        public bool Contains(string strPropertyName) => Keys.Contains(strPropertyName);

        /// <summary>
        /// An existing name is left unchanged. Otherwise new PatternSymbol and AttributeField
        /// objects are built from the argument, so the stored data does not share those objects
        /// with the caller's PropertyName.
        /// </summary>
        public void Add(string strPropertyName, PropertyName propertyName)
        {
            if (!Contains(strPropertyName))
            {
                var pn = new PropertyName();
                foreach (KeyValuePair<int, PatternSymbol> kv in propertyName.PatternSymbols)
                {
                    var ps = new PatternSymbol(kv.Value.DisplayName);
                    foreach (var af in kv.Value.AttributeFields)
                    {
                        ps.AttributeFields.Add(new AttributeField(af));
                    }
                    pn.Add(kv.Key, ps);
                }
                PropertyNames.Add(new KeyValuePair<string, PropertyName>(strPropertyName, pn));
            }
        }

        /// <summary>
        /// Drops every entry with the given name by building a new list and replacing
        /// PropertyNames. A name that is not present leaves the contents the same but still swaps
        /// in a new list.
        /// </summary>
        public void Remove(string strPropertyName)
        {
            List<KeyValuePair<string, PropertyName>> pnl = new List<KeyValuePair<string, PropertyName>>();
            foreach (var kv in PropertyNames)
            {
                if (kv.Key != strPropertyName)
                {
                    pnl.Add(kv);
                }
            }
            PropertyNames = pnl;
        }
    }

    /// <summary>
    /// 名称列毎にシンボルとデフォルト属性値を定義
    /// </summary>
    public class PropertyName
    {
        /// <summary>
        /// 名称列
        /// </summary>
        public List<KeyValuePair<int, PatternSymbol>> PatternSymbols { get; set; }

        public PropertyName()
        {
            PatternSymbols = new List<KeyValuePair<int, PatternSymbol>>();
        }

        /// <summary>
        /// パターンボックスの登録シンボル定義の取得
        /// </summary>
        /// <param name="patternSymbolId"></param>
        /// <returns></returns>
        public PatternSymbol this[int patternSymbolId]
        {
            get
            {
                foreach (KeyValuePair<int, PatternSymbol> kvp in PatternSymbols)
                {
                    if (kvp.Key == patternSymbolId)
                        return kvp.Value;
                }
                return null;
            }
        }

        public List<int> Keys
        {
            get
            {
                List<int> list = new List<int>();
                foreach (var kv in PatternSymbols)
                {
                    list.Add(kv.Key);
                }
                return list;
            }
        }

        public bool Contains(int patternSymbolId) => Keys.Contains(patternSymbolId);

        /// <summary>
        /// A duplicate member index is ignored, so the first symbol registered for an index is
        /// kept.
        /// </summary>
        public void Add(int patternSymbolId, PatternSymbol patternSymbol)
        {
            if (!Contains(patternSymbolId))
            {
                PatternSymbols.Add(new KeyValuePair<int, PatternSymbol>(patternSymbolId, patternSymbol));
            }
        }
    }

    public class PatternSymbol
    {
        /// <summary>
        /// シンボル名
        /// </summary>
        public string DisplayName { get; set; }

        // パターンボックス登録シンボル
        /// <summary>
        /// 登録シンボル属性デフォルト値
        /// </summary>
        public List<AttributeField> AttributeFields { get; set; }

        public PatternSymbol(string displayName)
        {
            AttributeFields = new List<AttributeField>();
            DisplayName = displayName;
        }

        /// <summary>
        /// Appends without checking for duplicates; duplicate tags are prevented earlier by the
        /// dictionary in GetAllAttributeField.
        /// </summary>
        public void Add(AttributeField attrField)
        {
            AttributeFields.Add(attrField);
        }
    }
}
