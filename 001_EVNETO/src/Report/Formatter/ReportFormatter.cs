/*
 * Base class for report formatters, holding the sheet category, optional report info, form file
 * path and the GetCellValue delegate that supplies every cell value. Subclasses implement Output
 * and call PrepareInsertForm first. That method either generates the form from the report info
 * given to the constructor, or, when none was given, loads the form DWG at the path set through
 * SetFormat. CreateReport and GetSingleAttrValues then turn records into a DataTable and a
 * single-attribute value dictionary. Both depend on GetCellValue being assigned beforehand.
 * ConvertTagName renumbers attribute tags per output row.
 */
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Report;
using EVNETO.Report.Formatter;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace EVNETO.Report.Formatter
{
    /// <summary>
    /// 帳票フォーマッタ基底クラス
    /// </summary>
    public abstract class ReportFormatter
    {
        /// <summary>
        /// 列データ取得ハンドラ
        /// </summary>
        /// <param name="tagName">属性文字のタグ名</param>
        /// <param name="record">データレコード</param>
        /// <returns></returns>
        public delegate string GetCellValueHandler(string tagName, object record);

        /// <summary>
        /// Checked against the category stored in a loaded form file; a mismatch throws.
        /// </summary>
        protected readonly SheetAttribute.Category _sheetCategory;
        /// <summary>
        /// When null, PrepareInsertForm loads the form from the file path set through SetFormat
        /// instead of generating it.
        /// </summary>
        protected readonly ReportFormInfo _reportInfo;

        /// <summary>
        /// セル値取得ハンドラ
        /// </summary>
        public GetCellValueHandler GetCellValue;

        /// <summary>
        /// 帳票データ
        /// </summary>
        public DataTable Report { get; protected set; }

        /// <summary>
        /// Handle値の列名
        /// </summary>
        public const string HandleColumnName = @"Handles";

        /// <summary>
        /// 挿入制御文字での図面とExcelの切り替えパス
        /// </summary>
        protected string _dwgPath = "";

        /// <summary>
        /// 番号の自動挿入の開始数値
        /// </summary>
        public int StartNumber { get; set; } = 1;

        public ReportFormatter(SheetAttribute.Category category, ReportFormInfo reportInfo)
        {
            _sheetCategory = category;
            _reportInfo = reportInfo;
        }

        /// <summary>
        /// 帳票を出力する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">作業対象図面DBオブジェクト</param>
        /// <param name="currentUCS">現在のユーザー座標系</param>
        /// <param name="records">データレコードの列挙子</param>
        /// <param name="outputPoint">出力挿入点</param>
        /// <returns>成否</returns>
        public abstract bool Output(Transaction tr, Database db, Matrix3d currentUCS, IEnumerable<object> records, Point3d? outputPoint);

        /// <summary>
        /// フォーマット指示
        /// </summary>
        /// <param name="path">挿入制御文字</param>
        public void SetFormat(string path)
        {
            // The path is only read by InsertFormDwg, so it must be set before Output whenever no
            // report info was given.
            _dwgPath = path;
        }

        /// <summary>
        /// 作成・挿入するフォーム情報を準備する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">作業対象図面DBオブジェクト</param>
        /// <param name="insertData">挿入データの格納先</param>
        /// <param name="info">帳票情報</param>
        /// <returns>成否</returns>
        protected bool PrepareInsertForm(Transaction tr, Database db, Matrix3d currentUCS, ref InsertFormDwgData insertData, ref ReportFormInfo info)
        {
            // Neither helper's return value is used; success is judged only by whether both refs
            // were filled.
            if (_reportInfo != null)
            {
                SystemManager.Instance.LOGGER.Info("ReportInfoの生成");

                // 情報をもとにReportFormInfo/InsertFormDwgDataを作る
                CreateFormInfo(tr, db, ref insertData, ref info);
            }
            else
            {
                SystemManager.Instance.LOGGER.Info("InsertFormDwgの読込");

                // フォームからReportFormInfo/InsertFormDwgDataを作る
                InsertFormDwg(tr, db, currentUCS, ref insertData, ref info);
            }

            if (insertData == null || info == null)
            {
                SystemManager.Instance.LOGGER.Fatal("フォーム情報の読込に失敗。");
                return false;
            }

            return true;
        }

        /// <summary>
        /// フォームを挿入から読込む
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">作業対象図面DBオブジェクト</param>
        /// <param name="insertData">挿入データの格納先</param>
        /// <param name="info">帳票情報</param>
        /// <returns>成否</returns>
        protected bool InsertFormDwg(Transaction tr, Database db, Matrix3d currentUCS, ref InsertFormDwgData insertData, ref ReportFormInfo info)
        {
            // Failures in this method throw rather than return false, so they propagate through
            // PrepareInsertForm to the caller of Output.
            if (!System.IO.File.Exists(_dwgPath))
            {
                throw new Exception("指定されたフォームファイルが存在しません。\n[" + _dwgPath + "]");
            }

            // フォーム情報を取得する
            info = DwgOutput.GetFormDictionaryInfo(_dwgPath);

            // A null result means the file carries no form information at all, as opposed to a
            // form for another category.
            if (info == null)
            {
                string mesg = string.Format("指定されたフォームは、[{0}]用のフォームではありません。\n[{0}]用のフォームを指定してください。\n[{1}]",
                    SheetAttribute.CategoryToString(_sheetCategory), _dwgPath);
                throw new Exception(mesg);
            }

            if (info.CategoryType != _sheetCategory)
            {
                string mesg = string.Format("指定されたフォームは、[{0}]用のフォームです。\n[{1}]]用のフォームを指定してください。\n[{2}]",
                    SheetAttribute.CategoryToString(info.CategoryType), SheetAttribute.CategoryToString(_sheetCategory), _dwgPath);
                throw new Exception(mesg);
            }

            // Created here so DwgOutput.InsertFormDwg can fill it through the ref parameter.
            insertData = new InsertFormDwgData();

            // フォームを挿入する
            if (!DwgOutput.InsertFormDwg(tr, db, _dwgPath, currentUCS, ref insertData))
            {
                throw new Exception("指定されたフォームのインサートに失敗しました。\n指定されたフォームが正常なDWGファイルか確認して下さい。\n[" + _dwgPath + "]");
            }

            return true;
        }

        /// <summary>
        /// フォームを生成する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">作業対象図面DBオブジェクト</param>
        /// <param name="insertData">挿入データの格納先</param>
        /// <param name="info">帳票情報</param>
        protected bool CreateFormInfo(Transaction tr, Database db, ref InsertFormDwgData insertData, ref ReportFormInfo info)
        {
            info = new ReportFormInfo();
            insertData = new InsertFormDwgData();
            // The generated form always uses this fixed block name.
            insertData.BlockName = "ReportForm";
            info.CategoryType = _reportInfo.CategoryType;
            info.Direction = _reportInfo.Direction;
            info.AryAttr = _reportInfo.AryAttr;

            ReportFormTool tool = new ReportFormTool();

            // フォームファイルを作成してデータ格納先に保存
            tool.CreateForm(tr, db, info, true);
            foreach (ObjectId id in tool.AryTitleId)
            {
                insertData.AryTitleId.Add(id);
            }

            SystemManager.Instance.LOGGER.Info(string.Format("tool.AryCloneId:{0}", tool.AryCloneId.Count));
            foreach (ObjectId id in tool.AryCloneId)
            {
                SystemManager.Instance.LOGGER.Info(string.Format("tool.AryCloneId.IndexOf:{0}",tool.AryCloneId.IndexOf(id)));

                // Each generated entity is handed to SortingEntity, which distributes it into
                // insertData through the ref parameter.
                DwgOutput.SortingEntity(tr, db, id, ref insertData);
            }

            // In this branch, the single-insert attributes come from the report info's AttInfo
            // values rather than from a form file.
            foreach (AttributeField att in _reportInfo.AttInfo.Values)
            {
                insertData.ArySingleAttr.Add(att);
            }

            // Always true; PrepareInsertForm instead checks that both refs are non-null.
            return true;
        }

        /// <summary>
        /// ヘッダー部分の項目を取得する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="insertData"></param>
        /// <returns></returns>
        protected List<string> GetHeaderItems(Transaction tr, InsertFormDwgData insertData)
        {
            List<string> list = new List<string>();

            // 帳票ヘッダーの項目を取得する
            foreach (ObjectId id in insertData.AryTitleId)
            {
                // Only MText title entities contribute their contents; any other entity type is
                // skipped.
                var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                var mt = entity as MText;
                if (mt != null)
                {
                    list.Add(mt.Contents);
                }
            }

            return list;
        }

        /// <summary>
        /// タグ名を変換
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        protected string ConvertTagName(string tagName, int idx)
        {
            // Example: with a tag whose number is stripped to "NAME" and idx 3, the result is
            // "NAME_3".
            string sz = ReportGenerator.RemoveNumberFromTag(tagName, "_");
            return string.Format("{0}_{1}", sz, idx);
        }

        /// <summary>
        /// 帳票DataTableを作る
        /// </summary>
        /// <param name="records">データレコードの列挙子</param>
        /// <param name="fields">帳票属性文字の属性文字クラスのリスト</param>
        /// <param name="addHandleColumn">Handle列を追加するか</param>
        protected DataTable CreateReport(IEnumerable<object> records, List<AttributeField> fields, bool addHandleColumn = false)
        {
            DataTable report = new DataTable();

            // 列を挿入する
            foreach (AttributeField field in fields)
            {
                string tag = ReportGenerator.RemoveNumberFromTag(field.Tag, "_");
                // The column name is the number-stripped tag, so two fields that strip to the same
                // name make DataColumnCollection.Add throw DuplicateNameException.
                var c = report.Columns.Add(tag);

                // The "NO" column numbers rows itself: with StartNumber 5, three records get 5, 6
                // and 7, and GetCellValue is never asked for it.
                if (tag == "NO")
                {
                    c.DataType = typeof(int);
                    c.AutoIncrement = true;
                    c.AutoIncrementSeed = StartNumber; // 番号列は指定した開始数値から挿入する
                    c.AutoIncrementStep = 1;
                }
            }

            if (addHandleColumn)
            {
                // This column is filled like any other, by calling GetCellValue with "Handles" as
                // the tag name.
                report.Columns.Add(HandleColumnName);
            }

            // 行に値を挿入する
            foreach (var rec in records)
            {
                DataRow newRow = report.NewRow();
                foreach (DataColumn column in report.Columns)
                {
                    if (!column.AutoIncrement)
                    {
                        // GetCellValue must be assigned before this runs, or invoking the delegate
                        // throws a NullReferenceException.
                        newRow[column] = GetCellValue(column.ColumnName, rec);
                    }
                }

                // With no records, the table keeps its columns but has no rows.
                report.Rows.Add(newRow);
            }

            return report;
        }

        /// <summary>
        /// 個別挿入属性文字の値を取得する
        /// </summary>
        /// <param name="attributes">個別挿入属性文字情報リスト</param>
        /// <param name="rec">データレコード</param>
        /// <returns>値の辞書</returns>
        protected Dictionary<string, string> GetSingleAttrValues(List<AttributeField> attributes, object rec)
        {
            Dictionary<string, string> vals = new Dictionary<string, string>();

            // A null record, such as FirstOrDefault on an empty sequence, yields an empty
            // dictionary.
            if (rec != null)
            {
                // 個別挿入属性の値を取得する
                foreach (var attribute in attributes)
                {
                    // 空または重複した属性文字はスキップする
                    if (!string.IsNullOrEmpty(attribute.TextString) && !vals.ContainsKey(attribute.TextString))
                    {
                        // The key is the attribute's text, and the value is looked up with the tag
                        // plus "_0"; for example, tag "DATE" is looked up as "DATE_0".
                        vals[attribute.TextString] = GetCellValue(string.Format("{0}_0", attribute.Tag), rec);
                    }
                }
            }

            return vals;
        }
    }
}
