/*
 * Builds a report form table from a ReportFormInfo: a row of header text, an attribute row placed
 * above or below it by the sheet direction, and vertical dividers between columns. CreateForm
 * walks the attributes left to right from the origin, feeding four row builders. It then creates
 * each builder's entities and gathers their title and clone ids into the public collections.
 * Finally it records the combined extents of the two text rows.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    public class ReportFormTool
    {
        public ObjectIdCollection AryCloneId = new ObjectIdCollection();
        public ObjectIdCollection AryTitleId = new ObjectIdCollection();
        public Extents3d Extent;

        /// <summary>
        /// 姿図情報を元に、姿図の生成（タイトル、線・ブロック、グリッド化）を行う
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="info"></param>
        public void CreateForm(Transaction tr, Database db, ReportFormInfo info, bool isLineSplit = false)
        {
            // 姿図の基準点（左下にする）
            Point3d ptBase = Point3d.Origin;
            // 姿図一行あたりの高さは、現時点ではタイトル部分の文字の高さの2倍とする。
            double fRowHeight = GetRowHeight(db);

            // For Lower, fSide -1 puts the attribute row one row height below the header row;
            // otherwise +1 puts it above. E.g. with row height 5, the attribute row starts at y -5
            // or y 5.
            double fSide = info.Direction == SheetAttribute.Direction.Lower ? -1 : 1;

            Vector3d vtRowHeight = new Vector3d(0, fRowHeight, 0);

            ReportFormText tr_text = new ReportFormText();
            ReportFormAttrLine tr_attr_line = new ReportFormAttrLine();
            ReportFormLine an_line = new ReportFormLine(false);
            ReportFormLine tr_line = new ReportFormLine(true);

            // Each text row's rectangle starts as a zero-size box at its row origin and grows with
            // AddPoint as columns are placed.
            tr_text.rect.Set(ptBase, ptBase);
            tr_attr_line.rect.Set(ptBase + vtRowHeight * fSide, ptBase + vtRowHeight * fSide);

            bool isFirst = true;
            foreach (ReportAttribute a in info.AryAttr)
            {
                Vector3d vec = new Vector3d(a.ColumnWidth, 0, 0);
                // Text is centred in its column: half the column width across and half the row
                // height up from the current base.
                tr_text.Add(ptBase + vec / 2.0 + vtRowHeight / 2.0, a.Tag, a.TextString);
                tr_attr_line.Add(ptBase + vtRowHeight * fSide + vec / 2.0 + vtRowHeight / 2.0, a.Tag + "_1", a.Tag);

                // 垂直方向
                if (!isFirst)
                {
                    // Dividers are drawn from the second column on, at that column's left edge, so
                    // n columns give n-1 lines. With isLineSplit, each divider comes in two
                    // pieces, one per line builder, covering the header row and the attribute row.
                    // Otherwise a single an_line piece spans both rows; for Lower with height h,
                    // it runs from y h to y -h.
                    if (isLineSplit)
                    {
                        if (info.Direction == SheetAttribute.Direction.Lower)
                        {
                            // 表名をそのままに平行移動
                            an_line.Add(ptBase + vtRowHeight, ptBase);
                            tr_line.Add(ptBase, ptBase - vtRowHeight);
                        }
                        else
                        {
                            // 表名をそのままに平行移動
                            an_line.Add(ptBase, ptBase + vtRowHeight);
                            tr_line.Add(ptBase + vtRowHeight, ptBase + vtRowHeight * 2);
                        }                        
                    }
                    else
                    {
                        if (info.Direction == SheetAttribute.Direction.Lower)
                        {
                            // 表名をそのままに平行移動
                            an_line.Add(ptBase + vtRowHeight, ptBase - vtRowHeight);
                        }
                        else
                        {                        
                            an_line.Add(ptBase, ptBase + vtRowHeight * 2);
                        }
                    } 
                }
                else
                {
                    isFirst = false;
                }
                // 位置をベクトルだけずらす
                ptBase += vec;
                // ptBase has already moved to the column's right edge, so each rectangle grows to
                // that edge at the top of its row.
                tr_text.rect.AddPoint(ptBase + vtRowHeight);
                tr_attr_line.rect.AddPoint(ptBase + vtRowHeight + vtRowHeight * fSide);
            }

            // Runs right after each builder's Create, copying that builder's title and clone ids
            // into this tool's collections.
            Action<ReportFormRow> addId = (rep) =>
            {
                foreach (ObjectId id in rep.AryTitleId)
                {
                    AryTitleId.Add(id);
                }
                foreach (ObjectId id in rep.AryCloneId)
                {
                    AryCloneId.Add(id);
                }
            };

            // テーブルの位置に表名を配置する（横書き）
            tr_text.Create(tr, db);
            addId(tr_text);

            // テーブルの 1段下に図面属性名を配置する（横書き）
            tr_attr_line.Create(tr, db);
            addId(tr_attr_line);

            // 表名とテーブルの線を生成する
            an_line.Create(tr, db);
            addId(an_line);

            tr_line.Create(tr, db);
            addId(tr_line);

            // Extent covers only the two text rows; every divider lies within those rows anyway.
            Extent = new Extents3d(
                tr_text.rect.MinPoint, tr_text.rect.MaxPoint);
            Extent.AddExtents(tr_attr_line.rect);
        }

        public static double GetRowHeight(Database db)
        {
            // E.g. a largest style height of 2.5 gives rows 5 high, and CreateForm uses that
            // height for every row.
            double style_size = DwgInfoUtils.GetStringStyleMaxHeight(db);
            return style_size * 2;
        }
    }    
}
