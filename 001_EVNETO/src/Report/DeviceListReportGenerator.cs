/*
 * Builds the rows of a device list report, where each row is a cabinet, an inner board, a device
 * symbol on a board or an option record, and turns each row into cell text by column tag. Generate
 * walks every cabinet whose name is in the requested location list and appends items in walk
 * order: the cabinet, its options, then each board with its options, then each board's device
 * symbols, each followed by its options. ParseCellValue and GetCellValue pass the row object to
 * GetValue(string, object), which picks the typed overload by runtime type. The "Handles" tag
 * yields a serialized list of object ids that point back to the drawing objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Cabinet;
using EVNETO.Catalog;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;

namespace EVNETO.Report
{
    /// <summary>
    /// 機器表報生成クラス
    /// </summary>
    public class DeviceListReportGenerator : ReportGenerator
    {
        #region Construct

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceListReportGenerator()
        {
        }

        #endregion

        #region Cell Value Converter

        /// <summary>
        /// 筐体情報を機器表選択タグ(IJEDEVLIST_)からDataRowに変換して返す
        /// </summary>
        /// <param name="tag">機器表選択タグ</param>
        /// <param name="cabi">筐体情報</param>
        /// <returns>機器表行情報</returns>
        static string GetValue(string tag, CabinetShape cabi)
        {
            // "Handles" is matched without regard to case, while every other tag in the switch
            // below must match exactly, so "sizew" falls through to the empty string.
            if (string.Compare(tag, "Handles", ignoreCase: true) == 0)
            {
                // A cabinet row points back only to its own object, so the list has exactly one
                // id.
                var hdls = new List<IJEObjId>() { new IJEObjId(cabi.PageNodeId, cabi.Handle) };
                return IJEObjId.ConvertToString(hdls);
            }

            // Any tag not handled below leaves the result as the empty string, not null.
            string val = string.Empty;
            switch (tag)
            {
                case "DeviceType":
                    val = "筐体";
                    break;
                case "SizeW":
                    val = cabi.W.ToString();
                    break;
                case "SizeH":
                    val = cabi.H.ToString();
                    break;
                case "SizeD":
                    val = cabi.D.ToString();
                    break;
                case "SizeT":
                    val = cabi.T.ToString();
                    break;
                case "TAG":
                    val = cabi.Name;
                    break;
                case "LOCATION":
                    // Cabinets carry no location number, so this column is always a dash for them.
                    val = "-";
                    break;
                case "MAKER":
                    val = cabi.Maker;
                    break;
                case "CATALOGNO":
                    val = cabi.CatalogNo;
                    break;
            }

            return val;
        }

        /// <summary>
        /// 盤重複物情報を機器表選択タグ(IJEDEVLIST_)からDataRowに変換して返す
        /// </summary>
        /// <param name="tag">機器表選択タグ</param>
        /// <param name="board">盤重複物情報</param>
        /// <returns>機器表行情報</returns>
        static string GetValue(string tag, InnerBoard board)
        {
            string val = string.Empty;
            if (string.Compare(tag, "Handles", ignoreCase: true) == 0)
            {
                var hdls = new List<IJEObjId>() { new IJEObjId(board.PageNodeId, board.Handle) };
                // The owning cabinet's id is added only when the board has a parent and that
                // parent is not a dummy, so the list holds one or two ids.
                if (board.Parent != null && !board.Parent.IsDummy)
                {
                    hdls.Add(new IJEObjId(
                        board.Parent.PageNodeId,
                        board.Parent.Handle));
                }
                return IJEObjId.ConvertToString(hdls);
            }

            switch (tag)
            {
                case "DeviceType":
                    val = "中板";
                    // On a board under a real cabinet, the face name goes in parentheses after the
                    // type. A face with no entry in FaceStringDict still gets the parentheses,
                    // giving "中板()".
                    if (!board.Parent.IsDummy)
                    {
                        string faceName = string.Empty;
                        if (!CabinetShape.FaceStringDict.TryGetValue(board.Face, out faceName))
                        {
                            faceName = string.Empty;
                        }
                        val += "(" + faceName + ")";
                    }
                    break;
                case "SizeW":
                    val = board.W.ToString();
                    break;
                case "SizeH":
                    val = board.H.ToString();
                    break;
                case "SizeD":
                    // Boards have no depth value, so this column is a dash rather than a number.
                    val = "-";
                    break;
                case "SizeT":
                    val = board.T.ToString();
                    break;
                case "TAG":
                    val = board.Name;
                    break;
                case "LOCATION":
                    val = "-";
                    break;
                case "MAKER":
                    val = board.Maker;
                    break;
                case "CATALOGNO":
                    val = board.CatalogNo;
                    break;
            }

            return val;
        }

        /// <summary>
        /// カタログ記号情報を機器表選択タグ(IJEDEVLIST_)からDataRowに変換して返す
        /// </summary>
        /// <param name="tag">機器表選択タグ</param>
        /// <param name="sym">カタログ記号</param>
        /// <returns>機器表行情報</returns>
        static string GetValue(string tag, PageSymbolRecord sym)
        {
            if (string.Compare(tag, "Handles", ignoreCase: true) == 0)
            {
                // Both ids use the symbol's page node: the symbol itself and the object given by
                // its ParentHandle.
                var hdls = new List<IJEObjId>() {
                    new IJEObjId(sym.PageNodeId, sym.Handle),
                    new IJEObjId(sym.PageNodeId, sym.ParentHandle)
                };
                return IJEObjId.ConvertToString(hdls);
            }

            // The catalog shape may be null. In that case SizeW, SizeH and SizeD return null
            // instead of an empty string, unless a resizable size applies.
            var catVal = CatalogShapeRecord.Load(sym);

            // "#.0" always writes one decimal and drops a leading zero, so 12.34 becomes "12.3"
            // and 0.5 becomes ".5".
            string fmt = @"#.0";
            double paramacH = -1; // [パンチカバーやカクノ]などの表示高さ
            double paramacW = -1; // [パンチカバーやカクノ]などの表示幅

            // サイズ変更可能な記号なら、表示設定をとる
            bool existsArea = sym.GetResizableSymbolSize(out paramacH, out paramacW);

            // 汎用小物なら奥行き指定をとる（1以下なら無し扱い）
            double depth = -1; // 奥行き寸法
            // Only symbols that return options get a depth. A catalog depth of zero or less leaves
            // depth at -1, and the SizeT column then stays empty.
            var option = sym.GetOptions();
            if (option != null)
            {
                var record = CatalogRecord.Load(option.Group, option.ParentId);
                if (record != null && record.Depth > 0)
                {
                    depth = record.Depth;
                }
            }

            string paramKind = string.Empty;
            // This kind text is used for DeviceType only when the catalog has no category. Any
            // other SymbolKind leaves it empty.
            switch (sym.SymbolKind)
            {
                case PageSymbolXDataIO.SymbolKind.Device:
                    paramKind = "機器";
                    break;
                case PageSymbolXDataIO.SymbolKind.Duct:
                    paramKind = "ダクト";
                    break;
                case PageSymbolXDataIO.SymbolKind.Rail:
                    paramKind = "レール";
                    break;
            }

            string val = string.Empty;
            switch (tag)
            {
                case "DeviceType":
                    // GetCatalogCategory runs a catalog database query each time DeviceType is
                    // asked for.
                    val = GetCatalogCategory(sym);
                    if (string.IsNullOrEmpty(val))
                    {
                        val = paramKind;
                    }
                    break;
                case "SizeW":
                    if (existsArea)
                    {
                        // A resizable symbol's displayed size takes precedence over the catalog
                        // width.
                        val = paramacW.ToString(fmt);
                    }
                    else
                    {
                        val = (catVal == null) ? null : catVal.W.ToString();
                    }
                    break;
                case "SizeH":
                    if (existsArea)
                    {
                        val = paramacH.ToString(fmt);
                    }
                    else
                    {
                        val = (catVal == null) ? null : catVal.H.ToString();
                    }
                    break;
                case "SizeD":
                    val = (catVal == null) ? null : catVal.D.ToString();
                    break;
                case "SizeT":
                    // SizeT is filled only from the positive catalog depth found above. Otherwise
                    // it stays the empty string.
                    if (depth > 0)
                    {
                        val = depth.ToString();
                    }
                    break;
                case "TAG":
                    val = sym.Tag;
                    break;
                case "LOCATION":
                    val = sym.LocationNo;
                    break;
                case "MAKER":
                    val = sym.Maker;
                    break;
                case "CATALOGNO":
                    val = sym.CatalogNo;
                    break;
            }

            return val;
        }

        /// <summary>
        /// オプション情報を機器表選択タグ(IJEDEVLIST_)からDataRowに変換して返す
        /// </summary>
        /// <param name="tag">機器表選択タグ</param>
        /// <param name="opt">オプション情報</param>
        /// <returns>機器表行情報</returns>
        static string GetValue(string tag, OptionRecord opt)
        {
            // The id list is built only when the option has an owner handle. Otherwise "Handles"
            // goes on to opt.GetValue like any other tag.
            if (string.Compare(tag, "Handles", ignoreCase: true) == 0
                && !string.IsNullOrEmpty(opt.OwnerHandle))
            {
                // The first id is an OptionItemId made from the owner's parent handle, group and
                // item id. It is followed by the owner itself and, when present, the owner's
                // parent.
                var hdls = new List<IJEObjId>() {
                    new OptionItemId(
                        opt.OwnerPageNodeId,
                        opt.OwnerParentHandle,
                        opt.Group,
                        opt.ItemId),
                    new IJEObjId(
                        opt.OwnerPageNodeId,
                        opt.OwnerHandle),
                };
                if (!string.IsNullOrEmpty(opt.OwnerParentHandle))
                {
                    hdls.Add(
                        new IJEObjId(
                            opt.OwnerPageNodeId,
                            opt.OwnerParentHandle));
                }
                return IJEObjId.ConvertToString(hdls);
            }

            if (opt == null)
            {
                return string.Empty;
            }
            // Every tag other than a handled "Handles" is resolved by the option record itself.
            return opt.GetValue(tag);
        }

        /// <summary>
        /// [オブジェクト型 + 変換タグ名]から属性値を取得
        /// </summary>
        /// <param name="tag">属性変換タグ</param>
        /// <param name="obj">オブジェクト型</param>
        /// <returns>属性値</returns>
        static string GetValue(string tag, object obj)
        {
            // Types are tested in this order, and null or any other type yields the empty string.
            if (obj is CabinetShape)
            {
                return GetValue(tag, obj as CabinetShape);
            }

            if (obj is InnerBoard)
            {
                return GetValue(tag, obj as InnerBoard);
            }

            if (obj is PageSymbolRecord)
            {
                return GetValue(tag, obj as PageSymbolRecord);
            }

            if (obj is OptionRecord)
            {
                return GetValue(tag, obj as OptionRecord);
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike ParseCellValue, this passes the column name unchanged to GetValue, without
        /// calling RemoveNumberFromTag first.
        /// </summary>
        protected override string GetCellValue(string colName, object obj)
        {
            return GetValue(colName, obj);
        }

        /// <summary>
        /// GetRecordValue
        /// </summary>
        /// <param name="tagName">変換タグ</param>
        /// <param name="obj">記号情報</param>
        /// <returns>変換タグに対応する記号情報の内容</returns>
        public static string GetRecordValue(string tagName, object obj)
        {
            // The column name is first passed through RemoveNumberFromTag with "_" as the
            // separator. The tags compared in GetValue are matched against that result.
            string tag = RemoveNumberFromTag(tagName, "_");
            string replacedValue = string.Empty;

            replacedValue = GetValue(tag, obj);

            return replacedValue;
        }

        /// <summary>
        /// 記号情報のOPT記号ならCATALOGテーブルのCATEGORY項目を機器表に出力する
        /// </summary>
        /// <param name="sym">記号情報</param>
        /// <returns>CATALOGテーブルに登録されているカテゴリ項目の内容</returns>
        private static string GetCatalogCategory(PageSymbolRecord sym)
        {
            // A symbol with no options has no catalog record to look up, so its category is empty
            // and DeviceType falls back to the symbol kind.
            var option = sym.GetOptions();

            // 記号情報がOPTでなければ対象外
            if (option == null)
            {
                return string.Empty;
            }

            // 記号情報がOPTであれば、CATALOGテーブルとアクセス
            using (var conn = new DBConnectionAdapter(SystemManager.Instance.CatalogDBPath))
            {
                // option.Group is the table name and option.ParentId is compared with SEQNUMBER.
                // For example, group "G" and parent 5 give "SELECT Category FROM G WHERE SEQNUMBER
                // = 5".
                string sql = "SELECT Category FROM " + option.Group + " " + string.Format("WHERE {0} = {1}", "SEQNUMBER", option.ParentId);
                DataTable dt = conn.Execute(sql);

                if ((dt != null) && (dt.AsEnumerable().Any()))
                {
                    // Only the first matching row is read. A null or empty result table, or a
                    // missing Category value, gives the empty string.
                    return Misc.GetString(dt.AsEnumerable().First(), "Category", string.Empty);
                }
            }

            return string.Empty;
        }

        #endregion

        #region Collect

        /// <summary>
        /// 記号記録リストを生成
        /// </summary>
        /// <param name="condition">
        /// 変換データ取得条件辞書。
        /// [LocationNoColumn → ロケーション番号名称リスト]
        /// </param>
        /// <returns>記号記録</returns>
        public override IEnumerable<object> Generate(
            Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            // Items come from the cabinet manager for the current work database, with a reload
            // requested each time a report is generated.
            string dbPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;

            var cabiMan = CabinetManager.GetManager(dbPath, reload: true);
            List<object> items = new List<object>();
            // The condition must contain LocationNo, because the dictionary indexer throws
            // KeyNotFoundException otherwise. Its values must be strings, or Cast fails while they
            // are enumerated.
            var locations = condition[ConditionColumn.LocationNo].Cast<string>();
            foreach (var cabi in cabiMan.CabinetShapes)
            {
                // A cabinet without a name is treated as "", so it is included only if the
                // location list contains an empty string.
                string name = cabi.Name ?? string.Empty;
                if (!locations.Contains(name))
                {
                    continue;
                }

                // A dummy cabinet gets no row of its own and no options, but its boards and their
                // symbols are still collected below.
                if (!cabi.IsDummy)
                {
                    items.Add(cabi);
                    if (IncludeOptions && !string.IsNullOrEmpty(cabi.Option))
                    {
                        items.AddRange(
                            OptionRecord.GetOptionRecords(cabi));
                    }
                }

                CollectItems(cabi, items, cabiMan);

            }

            return items;
        }

        /// <summary>
        /// 機器表の変換テキストを生成
        /// </summary>
        /// <param name="colName"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override string ParseCellValue(string colName, object obj)
        {
            // A null row gives an empty cell without reaching the tag lookup.
            if (obj == null)
            {
                return string.Empty;
            }

            return GetRecordValue(colName, obj);
        }

        /// <summary>
        /// 記号に紐づくオプション情報を取得する
        /// </summary>
        /// <param name="rec">記号情報</param>
        /// <param name="items">オプション記録</param>
        /// <param name="cabiMgr">筐体マネージャ</param>
        public void CollectOptions(PageSymbolRecord rec, List<object> items, CabinetManager cabiMgr)
        {
            // When the inherited IncludeOptions flag is off, symbols are listed without their
            // options.
            if (IncludeOptions == false)
            {
                return;
            }

            items.AddRange(
                OptionRecord.GetOptionRecords(rec));
        }

        /// <summary>
        /// 機器トンビ（入力原稿の「取付板」）の配下にある機器の記号情報を取得する
        /// </summary>
        /// <param name="borad">機器トンビ情報</param>
        /// <param name="items">記号記録</param>
        /// <param name="cabiMgr">筐体マネージャ</param>
        public void CollectItems(InnerBoard borad, List<object> items, CabinetManager cabiMgr)
        {
            // Only device-group symbols that have a parent handle become rows. Each one is
            // followed directly by its options, so options stay next to their owner in the list.
            foreach (var sym in
            cabiMgr.GetSymbolRecordsFromInnerBoard(borad))
            {
                if (sym.SymbolGroupType != SymbolGroupType.Device)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(sym.ParentHandle))
                {
                    continue;
                }

                items.Add(sym);
                CollectOptions(sym, items, cabiMgr);
            }
        }

        /// <summary>
        /// 筐体情報を取得する
        /// </summary>
        /// <param name="cabi">筐体情報</param>
        /// <param name="items">記号記録</param>
        /// <param name="cabiMgr">筐体マネージャ</param>
        public void CollectItems(CabinetShape cabi, List<object> items, CabinetManager cabiMgr)
        {
            foreach (var board in cabi)
            {
                // Door-top boards get no row and no options, but the device symbols on them are
                // still collected by the call below.
                if (board.Face != EVNETO.Cabinet.CabinetShape.eFace.eDoorTop)
                {
                    items.Add(board);
                    if (IncludeOptions && !string.IsNullOrEmpty(board.Option))
                    {
                        items.AddRange(
                            OptionRecord.GetOptionRecords(board));
                    }
                }

                CollectItems(board, items, cabiMgr);
            }
        }

        #endregion
    }
}
