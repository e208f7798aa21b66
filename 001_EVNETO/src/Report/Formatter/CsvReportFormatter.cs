/*
 * Writes the report records to a Shift_JIS CSV file, using the drawing's form block only to learn
 * the layout. Output resets the database extents, places the form block through PrepareInsertForm
 * and reads its layout data. It then builds a DataTable with CreateReport, reads the single
 * attribute values and the header items, and erases the block again. A copy of the table that
 * still has the handle column is kept in Report. The file gets the single attributes as key,value
 * lines, then one header line, then one line per table row, with every field quoted by
 * FormatCsvItem.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using static EVNETO.ProjectObject.SheetAttribute;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace EVNETO.Report.Formatter
{
    /// <summary>
    /// CSVレポートを出力
    /// </summary>
    public class CsvReportFormatter : ReportFormatter
    {
        /// <summary>
        /// Destination file; the StreamWriter below opens it with append set to false, so an
        /// existing file is overwritten.
        /// </summary>
        private readonly string _outputPath;

        public CsvReportFormatter(Category category, ReportFormInfo reportInfo, string outputPath)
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
            // When this fails, the method returns before the file is opened, so whatever already
            // exists at _outputPath is left untouched.
            if (!PrepareInsertForm(tr, db, currentUCS, ref formData, ref reportInfo))
            {
                // レイアウト名の帳票ブロックが見つからない
                return false;
            }
            SystemManager.Instance.LOGGER.InfoFormat("カテゴリ={0} / 配置方向={1} / ブロック名={2} / 属性文字数={3} / コピー情報数={4} / タイトル情報数={5}",
                formData.Category, formData.Direction, formData.BlockName, formData.AryAtter.Count, formData.AryCloneId.Count, formData.AryTitleId.Count);
            
            // 帳票を作成する
            DataTable report = CreateReport(records, formData.AryAtter, false);

            // 単一ブロック属性のデータを読み取る
            Dictionary<string, string> singleAttrValues = GetSingleAttrValues(
                formData.ArySingleAttr,
                records.FirstOrDefault());

            // ヘッダー項目を読み取る
            var header = GetHeaderItems(tr, formData);

            // 帳票ブロックを削除する
            formData.EraseExplodeObject(tr);

            // プレビューで使うために保存する
            Report = report.Copy();

            // ハンドル列を削除
            if (report.Columns.Contains(HandleColumnName))
            {
                // This runs after Report was copied, so the preview keeps the handle column while
                // the CSV lines do not contain it.
                report.Columns.Remove(HandleColumnName);
            }
            
            // ファイルを開く
            Encoding sjisEnc = Encoding.GetEncoding("shift_jis");
            // The writer uses Shift_JIS encoding, overwrite mode and a 64 KB buffer; disposing it
            // at the end of the using block flushes and closes the file.
            using (StreamWriter outputFile = new StreamWriter(
                _outputPath,
                false,
                sjisEnc,
                65536))
            {
                SystemManager.Instance.LOGGER.InfoFormat("出力ファイル名:{0}", _outputPath);
                SystemManager.Instance.LOGGER.InfoFormat("データ数:{0}", report.Rows.Count);
                // 単一ブロック属性をCSVに出力
                if (singleAttrValues.Any())
                {
                    // Each single attribute becomes its own two-field line above the header, e.g.
                    // key Title and value A"B are written as "Title","A""B".
                    foreach (var attr in singleAttrValues)
                    {
                        List<string> attrFields = new List<string>
                        {
                            FormatCsvItem(attr.Key),
                            FormatCsvItem(attr.Value)
                        };
                        outputFile.WriteLine(string.Join(",", attrFields));
                    }
                }

                // ヘッダー行を出力
                string header1 = string.Join(",", header.Select(x => FormatCsvItem(x)));
                // This line is always written after the attribute lines; with no header items
                // string.Join returns an empty string, so the line is blank.
                outputFile.WriteLine(header1);

                // 各行をCSVファイルに出力
                foreach (DataRow row in report.Rows)
                {
                    // DBNull and null cells become an empty string, so they are written as "" and
                    // the column count per line stays the same.
                    var values = row.ItemArray.Select(x => FormatCsvItem((x == System.DBNull.Value || x == null) ? string.Empty : x.ToString()));
                    outputFile.WriteLine(string.Join(",", values.ToArray()));
                }
            }
            return true;
        }

        /// <summary>
        /// CSV出力値を作成
        /// </summary>
        /// <remarks>
        /// CSV出力値のフォーマットを行う
        /// 全ての値をダブルクウォートで囲む
        /// ダブルクウォートを２つにしてエスケープする
        /// </remarks>
        private string FormatCsvItem(string field)
        {
            // A null field is treated as empty, and every inner quote is doubled before the whole
            // value is wrapped, e.g. say "hi" becomes "say ""hi""" and null becomes "".
            return "\"" + (field ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

    }
}
