/*
 * Writes the same report data as the CSV formatter, but into an Excel workbook through COM
 * interop. Output places the form block to read its layout, deletes any existing output file,
 * builds the DataTable, reads the single attributes and header, and keeps a copy in Report for
 * preview. It sizes a two-dimensional object array from the attribute, header and record counts
 * and fills it in row order: single attributes, header, data. It then assigns the array to a range
 * anchored at A1 in one call and saves. The nested ComWrapper usings release the Excel objects in
 * reverse order of creation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EVNETO.Common.Excel;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using static EVNETO.ProjectObject.SheetAttribute;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Report.Formatter
{
    /// <summary>
    /// Excelレポートを出力
    /// </summary>
    public class ExcelReportFormatter : ReportFormatter
    {
        /// <summary>
        /// Destination workbook path; any existing file there is deleted before the new book is
        /// written.
        /// </summary>
        private readonly string _outputPath;

        public ExcelReportFormatter(Category category, ReportFormInfo reportInfo, string outputPath)
            : base(category, reportInfo)
        {
            _outputPath = outputPath;
        }

        /// <summary>
        /// 帳票出力処理
        /// </summary>
        public override bool Output(
            Transaction tr,
            Database db,
            Matrix3d currentUCS,
            IEnumerable<object> records,
            Point3d? outputPoint)
        {
            // DXFライタ/レンダラなどで実行する場合はExtmaxプロパティがNaNとなっているが
            // Extmaxプロパティを取得するとNanにより例外が発生するので原点座標に設定しておく
            db.Extmax = Point3d.Origin;
            db.Extmin = Point3d.Origin;

            // ウィンドウ中央に帳票ブロックを配置
            InsertFormDwgData formData = null;
            ReportFormInfo reportInfo = null;
            // If the form block is not found, the method returns false before File.Delete, so an
            // existing workbook is kept.
            if (!PrepareInsertForm(tr, db, currentUCS, ref formData, ref reportInfo))
            {
                // レイアウト名の帳票ブロックが見つからない
                return false;
            }
            SystemManager.Instance.LOGGER.InfoFormat("カテゴリ={0} / 配置方向={1} / ブロック名={2} / 属性文字数={3} / コピー情報数={4} / タイトル情報数={5}",
                formData.Category, formData.Direction, formData.BlockName, formData.AryAtter.Count, formData.AryCloneId.Count, formData.AryTitleId.Count);
            
            // 既存ファイルを削除
            File.Delete(_outputPath);

            // 帳票を作成する
            DataTable report = CreateReport(records, formData.AryAtter, false);

            // 単一ブロック属性のデータを読み取る
            Dictionary<string, string> singleAttrValues = GetSingleAttrValues(
                formData.ArySingleAttr,
                records.FirstOrDefault());

            // ヘッダー項目を読み取る
            List<string> header = GetHeaderItems(tr, formData);

            // プレビューで使うために保存する
            Report = report.Copy();

            // ハンドル列を削除
            if (report.Columns.Contains(HandleColumnName))
            {
                report.Columns.Remove(HandleColumnName);
            }
            
            // 列数
            int colCount = Math.Max(report.Columns.Count, (formData.ArySingleAttr.Any() ? Math.Max(2, header.Count) : header.Count));
            // 行数
            int rowCount = records.Count() + 1 + formData.ArySingleAttr.Count();

            // 帳票ブロックを削除する
            formData.EraseExplodeObject(tr);

            // Excel出力
            using (var excel = new ComWrapper<Microsoft.Office.Interop.Excel.Application>(new Microsoft.Office.Interop.Excel.Application()))
            using (var book = ExcelUtility.CreateDocument(excel.ComObject))
            using (var wbooks = new ComWrapper<Microsoft.Office.Interop.Excel.Sheets>(book.ComObject.Sheets))
            using (var wbook = new ComWrapper<Microsoft.Office.Interop.Excel.Worksheet>(wbooks.ComObject.Add()))
            using (var wrangeA1 = new ComWrapper<Microsoft.Office.Interop.Excel.Range>(wbook.ComObject.Range["A1", Type.Missing]))
            using (var range = new ComWrapper<Microsoft.Office.Interop.Excel.Range>(wrangeA1.ComObject.Resize[rowCount, colCount]))
            {
                // 配列にセル値をセット
                var values = new object[rowCount, colCount];

                // 単一ブロック属性を配列にセット
                int rowIndex = 0;
                // Single attributes fill the top rows, with the key in column 0 and the value in
                // column 1.
                foreach (var attr in singleAttrValues)
                {
                    values[rowIndex, 0] = attr.Key;
                    values[rowIndex, 1] = attr.Value;
                    rowIndex++;
                }

                // ヘッダ行を配列にセット
                for (int colIndex = 0; colIndex < header.Count; colIndex++)
                {
                    // The header goes into the row just below the last attribute row, or into row
                    // 0 when there are none.
                    values[rowIndex, colIndex] = header[colIndex];
                }
                rowIndex++;

                // 各行を配列にセット
                foreach (DataRow row in report.Rows)
                {
                    int colIndex = 0;
                    foreach (var s in row.ItemArray)
                    {
                        // DBNull becomes null so that the cell is left empty in the sheet instead
                        // of receiving a DBNull object.
                        values[rowIndex, colIndex] =
                            (s == System.DBNull.Value) ? null : s;
                        colIndex++;
                    }
                    rowIndex++;
                }

                // 範囲のセル値をまとめてセット
                range.ComObject.Value = values;

                // 保存
                ExcelUtility.SaveAsWithoutDialogs(excel, book, _outputPath);
            }

            // Reached only after SaveAsWithoutDialogs returned and all COM wrappers were disposed.
            return true;
        }

    }
}
