/*
 * Builds a report as a new block in the drawing and inserts one reference to it. The form is
 * prepared by the base class, either generated from report info or loaded from a form DWG file,
 * and the records become a DataTable through the base-class helpers. The title entities are copied
 * into the block once. Then, for every table row, the data-row entities and attribute texts are
 * copied, each row shifted by the form height along the configured direction. After the exploded
 * form entities are erased, the block is inserted and its reference id is kept in
 * CreateBlockRefId.
 */
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Report.Formatter
{
    /// <summary>
    /// 図面出力帳票フォーマッタ
    /// </summary>
    public class DwgReportFormatter : ReportFormatter
    {
        /// <summary>
        /// CreateBlockのObjectId
        /// </summary>
        public ObjectId CreateBlockRefId;

        /// <summary>
        /// Passes the category and the optional report info to the base class, which uses them to
        /// decide how the form is prepared.
        /// </summary>
        public DwgReportFormatter(SheetAttribute.Category category, ReportFormInfo reportInfo)
            : base(category, reportInfo)
        {
        }

        /// <summary>
        /// フォーマットを適用する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">作業対象図面DBオブジェクト</param>
        /// <param name="currentUCS">現在のユーザー座標系</param>
        /// <param name="outputPoint">出力挿入点</param>
        /// <returns>成否</returns>
        public override bool Output(Transaction tr, Database db, Matrix3d currentUCS, IEnumerable<object> records, Point3d? outputPoint)
        {
            SystemManager.Instance.LOGGER.Info("DWG出力処理 - START");

            // CreateBlock完了と共に図面内容はブロック内に格納されるためExtents初期化
            db.Extmax = Point3d.Origin;
            db.Extmin = Point3d.Origin;

            InsertFormDwgData insertData = null;
            ReportFormInfo info = null;
            // Fills both insertData and info; a bad form file makes the base class throw, so such
            // exceptions leave this method instead of a false return.
            if (!PrepareInsertForm(tr, db, currentUCS, ref insertData, ref info))
            {
                // ファイルが不正などの理由でフォームの準備ができなかったら終了
                return false;
            }

            SystemManager.Instance.LOGGER.InfoFormat("カテゴリ={0} / 配置方向={1} / ブロック名={2} / 属性文字数={3} / コピー情報数={4} / タイトル情報数={5}"
                , insertData.Category, insertData.Direction, insertData.BlockName, insertData.AryAtter.Count, insertData.AryCloneId.Count, insertData.AryTitleId.Count);

            // フォーム一行あたりのReportデータを作る
            DataTable tmpRpt = CreateReport(records, insertData.AryAtter, true);
            // Only the first record feeds the single-insert attributes; with no records this is
            // null and the dictionary comes back empty.
            Dictionary<string, string> singleVals = GetSingleAttrValues(insertData.ArySingleAttr, records.FirstOrDefault());

            // 帳票データ保持（後段の処理で好きに使ってもらう）
            Report = tmpRpt.Copy();

            // DataColumnのHandle列は外す
            if (tmpRpt.Columns.Contains(HandleColumnName))
            {
                tmpRpt.Columns.Remove(HandleColumnName);
            }

            // ブロックレコード
            ObjectId btrId = DwgOutput.GetCreateBlockRecord(tr, db, insertData.BlockName);
            // Opened for write because title entities, row entities and attributes are all added
            // to this record below.
            var btr = tr.GetObject(btrId, OpenMode.ForWrite) as BlockTableRecord;

            // ブロック名を取得
            string dwg_name = btr.Name;

            SystemManager.Instance.LOGGER.InfoFormat("作成したブロック名:{0}", dwg_name);

            // A title copy failure aborts the whole output, while failures inside the row loop
            // below are only logged.
            if (!DwgOutput.CopyTitleEntity(tr, btr, insertData.AryTitleId))
            {
                SystemManager.Instance.LOGGER.FatalFormat("タイトル行のコピーに失敗。コピーするエンティティの個数[{0}]個", insertData.AryTitleId.Count);
                return false;
            }

            SystemManager.Instance.LOGGER.InfoFormat("データ数:{0}", records.Count());

            // フォーム高さずつ配置方向に並べる
            double dFormHeight = insertData.GetExtentHeight();
            int row = 0;
            // Lower stacks rows toward negative Y; any other direction stacks them upward.
            double direction = (info.Direction == SheetAttribute.Direction.Lower ? -1.0 : 1.0);

            // 属性文字作成クラス
            AttributeFactory att_factory = new AttributeFactory();

            foreach (DataRow rec in tmpRpt.Rows)
            {
                // Example: form height 5, row 2, direction Lower gives an offset of (0, -10, 0);
                // row 0 always gets a zero offset.
                var moveVector = new Vector3d(0, dFormHeight * row * direction, 0);
                // 新しく作成したブロック内に属性文字等を格納したエンティティを複写
                if (!DwgOutput.CopyDataEntity(tr, btr, insertData.AryCloneId, moveVector))
                {
                    SystemManager.Instance.LOGGER.FatalFormat("データ行(エンティティ)のコピーに失敗。コピーするエンティティの個数[{0}]個", insertData.AryCloneId.Count);
                }

                // 1行目にのみ個別挿入属性文字を辞書の値で作成する
                if (row == 0 && insertData.ArySingleAttr.Any())
                {
                    SystemManager.Instance.LOGGER.DebugFormat("個別挿入属性文字作成 : count={0}", insertData.ArySingleAttr.Count());
                    foreach (var sa in insertData.ArySingleAttr)
                    {
                        // Keys exist only for attributes with non-empty text and a record to read
                        // from, so the rest are skipped silently.
                        if (singleVals.ContainsKey(sa.TextString))
                        {
                            AttributeField att = new AttributeField(sa);

                            att.Position += moveVector;
                            att.TextString = singleVals[sa.TextString];

                            if (att.AlignmentPoint != null)
                            {
                                att.AlignmentPoint += moveVector;
                            }

                            SystemManager.Instance.LOGGER.DebugFormat("AttributeField（個別挿入）   Pos[{0}, {1}] Tag[{2}] Text[{3}] Justify[{4}]"
                                     , att.Position.X, att.Position.Y, att.Tag, att.TextString, att.Justify);

                            // 属性文字を作成する
                            if (att_factory.CreateAttribute(tr, db, att, btr.Id).IsNull)
                            {
                                SystemManager.Instance.LOGGER.FatalFormat("個別挿入属性文字の作成に失敗しました。[{0}]", sa.Tag);
                            }
                        }
                    }
                }


                foreach (var atr in insertData.AryAtter)
                {
                    AttributeField att = new AttributeField(atr);

                    att.Position += moveVector;
                    // The tag number is replaced by StartNumber + row, so with StartNumber 1 the
                    // third row (row 2) gets the suffix "_3".
                    att.Tag = ConvertTagName(atr.Tag, StartNumber + row);

                    // The column name is the same number-stripped tag that CreateReport used when
                    // it built the columns, so the lookup matches.
                    att.TextString = rec[ReportGenerator.RemoveNumberFromTag(atr.Tag, "_")].ToString();
                    if (att.AlignmentPoint != null)
                    {
                        att.AlignmentPoint += moveVector;
                    }

                    SystemManager.Instance.LOGGER.DebugFormat("AttributeField   Pos[{0}, {1}] Tag[{2}] Text[{3}] Justify[{4}]"
                        , att.Position.X, att.Position.Y, att.Tag, att.TextString, att.Justify);

                    // 属性文字を作成する
                    if (att_factory.CreateAttribute(tr, db, att, btr.Id).IsNull)
                    {
                        SystemManager.Instance.LOGGER.FatalFormat("属性文字の作成に失敗しました。[{0}]", atr.Tag);
                    }
                }

                row += 1;
            }

            // 分解した図形を削除
            SystemManager.Instance.LOGGER.Debug("分解した図形を削除");
            // Erased only after the loop, because every row copies from the entities in
            // AryCloneId.
            insertData.EraseExplodeObject(tr);

            SystemManager.Instance.LOGGER.Debug("作成した帳票ブロックのインサート - START");

            //帳票をブロックのインサート
            db.UpdateExt(true);

            double dmax_x = 0;

            if (btr.Bounds.HasValue)
            {
                // Despite its name, dmax_x holds the block's height in Y.
                dmax_x = System.Math.Abs(btr.Bounds.Value.MaxPoint.Y - btr.Bounds.Value.MinPoint.Y);
            }

            // Default point: below the drawing's lowest Y by the block height; e.g. Extmin.Y -20
            // and height 30 give (0, -50, 0).
            var point = new Point3d(0, db.Extmin.Y - dmax_x, 0);
            if (outputPoint != null)
            {
                point = outputPoint.Value;
            }

            CreateBlockRefId = DwgOutput.InsertReportBlock(tr, db, dwg_name, currentUCS, point);

            SystemManager.Instance.LOGGER.Debug("作成した帳票ブロックのインサート - END");
            // A null id means the insertion failed; the block definition has already been built by
            // this point.
            if (CreateBlockRefId.IsNull)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("帳票ブロックのインサートにに失敗しました。ブロック名=[{0}]", dwg_name);
                return false;
            }

            SystemManager.Instance.LOGGER.Info("DWG出力処理 - END");
            return true;
        }
    }
}
