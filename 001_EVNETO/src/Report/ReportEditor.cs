/*
 * Reads a table drawn as a block reference into a DataTable and writes edits back to the drawing.
 * Parse builds the table through ReportToDataTable and GetSchema from attribute definitions and
 * references whose tags carry a row number (read by ReportGenerator.GetNumberFromTag), takes
 * headers from the block's plain texts, and records a snapshot, the growth direction and a base
 * row height taken from the block's polylines. Commit depends on that state: it compares row
 * counts with the snapshot, erases or clones rows in the block definition through EraseLastRow and
 * AddRow, restacks row graphics by each row's line count, then writes cell text into attribute
 * references tagged column_row. SetStartNumber renumbers the NO column and renames the numbered
 * tags, and GetEndNumber reads the last NO value.
 */
using Valrolio.Quavirel.Customization;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVNETO.Report
{
    /// <summary>
    /// Keeps Report, the snapshot, RowHeight and Direction between calls, so Parse has to run
    /// before Commit does any work on the block at ReportId.
    /// </summary>
    public class ReportEditor : IReportEditor
    {
        /// <summary>
        /// This is a copy of the table as last read or committed, used to count added or removed
        /// rows when committing.
        /// </summary>
        DataTable _originalReport = null;
        /// <summary>
        /// Key in DataColumn.ExtendedProperties. GetSchema stores the header text from the block's
        /// DBText or MText there, and GetColumnHeaderLabel reads it back.
        /// </summary>
        protected const string ColExtPropKeyHeader = "header";

        /// <summary>
        /// ObjectId of the BlockReference that draws the table. It is set once by the constructor
        /// and can later be replaced through changeId.
        /// </summary>
        public ObjectId ReportId { get; private set; }
        public DataTable Report { get; private set; }

        /// <summary>
        /// When true, Commit writes each row's computed tag number into the "NO" column instead of
        /// the value stored in the cell.
        /// </summary>
        public bool UseIndexToRowNumber { get; set; } = true;

        /// <summary>
        /// A value of -1 means no height is known yet. Parse sets it from a polyline's vertical
        /// extent, and Commit's restacking pass runs only while it is greater than 0.
        /// </summary>
        double RowHeight { get; set; } = -1;

        /// <summary>
        /// Only stores the id; nothing is read from the drawing until Parse runs.
        /// </summary>
        internal ReportEditor(ObjectId idReport)
        {
            ReportId = idReport;
        }

        /// <summary>
        /// Returns 0 before Parse has produced a table, or when the last Parse failed.
        /// </summary>
        public int OriginalRowCount
        {
            get
            {
                if(_originalReport != null)
                {
                    return _originalReport.Rows.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        // 표 증가 방향(1 : 위, 2 : 아래)
        enum eDirection { eUnknown = 0, eToUpper = 1, eToBottom = 2 };
        /// <summary>
        /// Stays eUnknown unless Parse finds at least one polyline in the block definition, and
        /// eUnknown skips the restacking pass in Commit.
        /// </summary>
        eDirection Direction { get; set; }

        /// <summary>
        /// 문서의 표를 DataTable 형식으로 만들어 반환합니다.
        /// </summary>
        /// <returns>변환된 DataTable</returns>
        public virtual DataTable Parse()
        {
            // 표를 DataTable 형식으로 변환
            DataTable tbl = ReportToDataTable(ReportId);
            // When ReportToDataTable returns null, Report and the snapshot keep their previous
            // values (null on a first call), and that previous Report is returned.
            if (tbl != null)
            {
                tbl.TableName = "Report";
                // Clears pending row states so that Commit's AcceptChanges and row count start
                // from a clean table.
                tbl.AcceptChanges();

                Report = tbl;
                // The snapshot is copied before the empty-row check below. A block holding one
                // blank row therefore gives a snapshot of 1 and a Report of 0 rows, and Commit
                // then sees a difference of -1. EraseLastRow(1) only clears the text of that last
                // remaining row instead of erasing it.
                _originalReport = tbl.Copy();

                // 표 행 개수가 1개 일 경우, 표 내부에 입력된 값이 있는지 검사.
                if (tbl.Rows.Count == 1)
                {
                    // Only string columns are tested, so the int NO column never keeps a row
                    // alive. A row whose only value is its number counts as blank and is removed.
                    var row = tbl.Rows[0];
                    bool b = false;
                    foreach (DataColumn col in tbl.Columns)
                    {
                        if (col.DataType == typeof(string) && !string.IsNullOrEmpty(row.Field<string>(col)))
                        {
                            b = true;
                            break;
                        }
                    }
                    if (!b)
                    {
                        tbl.Rows.Remove(row);
                    }
                }

                // This transaction only reads objects and is never committed. It collects
                // polylines to work out Direction and RowHeight.
                Database db = ReportId.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockReference br = tr.GetObject(ReportId, OpenMode.ForRead) as BlockReference;
                    BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    List<ObjectId> grids = new List<ObjectId>();
                    List<ObjectId> plines = new List<ObjectId>();
                    foreach (ObjectId id in btr)
                    {
                        if (DwgInfoUtils.IsObjectClass(id, typeof(MText)) ||
                        DwgInfoUtils.IsObjectClass(id, typeof(DBText)))
                        {
                            grids.Add(id);
                        }
                        else if (DwgInfoUtils.IsObjectClass(id, typeof(Polyline)))
                        {
                            plines.Add(id);
                        }
                    }

                    // With no polylines, Direction and RowHeight keep whatever values they already
                    // had.
                    if (plines.Any())
                    {
                        Direction = eDirection.eToUpper;
                        List<Entity> lineEntities = plines.Select((id) => tr.GetObject(id, OpenMode.ForRead) as Entity).ToList();
                        // A polyline reaching below Y 0 in block coordinates marks a table that
                        // grows downward.
                        if (lineEntities.Any((f) => f.GeometricExtents.MinPoint.Y < 0))
                        {
                            // 아래방향 표 였을 경우
                            Direction = eDirection.eToBottom;
                        }

                        // After sorting by bottom Y, a downward table takes the lowest polyline
                        // and an upward table takes the highest one as the row-height sample.
                        lineEntities = lineEntities.OrderBy(en => en.GeometricExtents.MinPoint.Y).ToList();

                        Entity line = lineEntities.FirstOrDefault();
                        if (Direction == eDirection.eToUpper)
                        {
                            line = lineEntities.LastOrDefault();
                        }

                        if (line != null)
                        {
                            // The row height is the sample's vertical extent. For example, a
                            // polyline spanning Y 10 to 18 gives RowHeight 8.
                            Extents3d ext = line.GeometricExtents;
                            Point3d mid = ext.MinPoint + (ext.MaxPoint - ext.MinPoint) * 0.5;
                            double height = ext.MaxPoint.Y - ext.MinPoint.Y;
                            this.RowHeight = height;
                        }
                    }
                }
            }

            return Report;
        }

        /// <summary>
        /// Falls back to the column name when GetSchema stored no header for the column.
        /// </summary>
        public string GetColumnHeaderLabel(DataColumn column)
        {
            if(column.ExtendedProperties.ContainsKey(ColExtPropKeyHeader))
            {
                return column.ExtendedProperties[ColExtPropKeyHeader].ToString();
            }
            else
            {
                return column.ColumnName;
            }
        }

        /// <summary>
        /// 현재 변경된 표를 문서에 적용합니다.
        /// </summary>
        /// <returns>성공시 true, 표가 없으면 false를 반환</returns>
        public virtual bool Commit()
        {
            // Returns false when Parse has not yet produced a table.
            if (Report == null) return false;
            
            DataTable tbl = Report;
            ObjectId idReport = ReportId;
            Database db = idReport.Database;

            // The column names are fixed here, and they become the prefixes of the attribute tags
            // written at the end.
            List<string> exportCols = new List<string>();

            foreach(DataColumn col in tbl.Columns)
            {
                exportCols.Add(col.ColumnName);
            }
            // Rows marked deleted stay in Rows until AcceptChanges removes them. Calling it first
            // makes the count below include only live rows.
            tbl.AcceptChanges();


            // 행 개수 변경 계산
            int diffRowCount = tbl.Rows.Count - _originalReport.Rows.Count;
            
            // EraseLastRow and AddRow open their own transactions while this one is open. This
            // transaction then reopens the block reference to restack the rows and write the text.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 감소했을 경우
                 if (diffRowCount < 0)
                {
                    // Example: the snapshot has 5 rows and the table now has 3, so the difference
                    // is -2 and EraseLastRow removes the two highest-numbered rows.
                    EraseLastRow(idReport, Math.Abs(diffRowCount));
                }
                // 증가했을 경우
                else if (diffRowCount > 0)
                {
                    // Example: a difference of +2 makes AddRow clone the highest-numbered row
                    // twice.
                    AddRow(idReport, diffRowCount);
                }

                BlockReference br = tr.GetObject(idReport, OpenMode.ForRead) as BlockReference;


                // 표의 Y축으로 증감시키는 코드는 document.Application.Mdi.CloseActiveDocument에 의해
                // 원치 않는 결과가 나옵니다. 문서를 닫기 이전과 이후에 차이가 발생하는 것으로 보입니다.
                // ProgressServer 프로세스의 오류인 거 같으므로 따로 조치하진 않을 것을 권장합니다.
                List<AttributeDefinition> attdefs = new List<AttributeDefinition>();

                // Restacking needs the direction and the positive row height that Parse found from
                // the polylines.
                if(this.Direction != eDirection.eUnknown && this.RowHeight > 0)
                {
                    BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    List<Entity> gridObjects = new List<Entity>();
                    // Attribute definitions are always collected. Any other entity is collected
                    // only when its extents have a height above 0.0001, so flat horizontal lines
                    // are left where they are, while vertical borders and texts are moved.
                    foreach(ObjectId id in btr)
                    {
                        var grid = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if(grid != null)
                        {
                            var attdef = grid as AttributeDefinition;
                            if(attdef != null)
                            {
                                gridObjects.Add(grid);
                                attdefs.Add(attdef);
                            }
                            else
                            {
                                Extents3d ext = grid.GeometricExtents;
                                if (!MathUtility.IsEqualReal(ext.MaxPoint.Y, ext.MinPoint.Y, 0.0001))
                                {
                                    gridObjects.Add(grid);
                                }
                            }
                        }
                    }

                    // The Y used to move an entity: AlignmentPoint for attribute definitions, the
                    // vertical middle of the extents for everything else.
                    Func<Entity, double> getYPosInternal = (en) =>
                    {
                        double y = 0;
                        var attdef = en as AttributeDefinition;
                        if (attdef != null)
                        {
                            y = ((DBText)attdef).AlignmentPoint.Y;
                        }
                        else
                        {
                            y = (en.GeometricExtents.MinPoint.Y + en.GeometricExtents.MaxPoint.Y) * 0.5;
                        }

                        return y;
                    };

                    // The Y is pushed one RowHeight away from zero and then truncated toward zero.
                    // With RowHeight 8: Y 12 gives 20/8 = 2.5, key 2; Y 3 gives key 1; Y -12 gives
                    // -20/8, key -2. Positive Y therefore always maps to keys of 1 or more, and
                    // negative Y to keys of -1 or less.
                    Func<Entity, int> getRowIndex = (en) =>
                    {
                        double val = 0;
                        var attdef = en as AttributeDefinition;
                        if(attdef != null)
                        {
                            val = ((DBText)attdef).AlignmentPoint.Y;
                        }
                        else
                        {
                            val = (en.GeometricExtents.MinPoint.Y + en.GeometricExtents.MaxPoint.Y) * 0.5;
                        }

                        if(val < 0)
                        {
                            val -= RowHeight;
                        }                        
                        else
                        {
                            val += RowHeight;
                        }
                        double div = Math.Truncate(val/ RowHeight);
                        return Convert.ToInt32(div);
                    };

                    // Groups are ordered by ascending key, for example -3, -2, -1 or 1, 2, 3.
                    List<IGrouping<int, Entity>> groupList = gridObjects.GroupBy(en => getRowIndex(en)).OrderBy(g => g.Key).ToList();
                    // For a downward table, the positive keys are dropped and the order is
                    // reversed, so the group nearest the origin (-1) comes first. For an upward
                    // table, the lowest-keyed group is dropped.
                    if (Direction == eDirection.eToBottom)
                    {
                        // 아래방향 표배치 일때
                        groupList.RemoveAll(g => g.Key > 0);
                        groupList.Reverse();
                    }
                    else
                    {
                        // 위쪽 방향 표배치일때
                        // 표배치선도 GroupKey(RowIndex)가 0이므로 삭제한다.
                        if (groupList.Any()) groupList.RemoveAt(0);
                    }

                    // Counts CRLF-separated lines, with null or empty values counting as 1. For
                    // example, "a\r\nb" gives 2.
                    Func<object, int> countLine = (val) =>
                    {
                        if (val == null) return 1;
                        string str = val.ToString();
                        if (string.IsNullOrEmpty(str)) return 1;
                        return Regex.Split(str, "\r\n").Length;
                    };

                    // newLine - 도형 yPos + RowHeight * 0.5 (아래방향)
                    // newLine - 도형 yPos - RowHeight * 0.5 (위쪽방향)
                    Action<Entity, double, double> setLineGeometry = (en, centerY, rowH) =>
                    {
                        // Polyline vertices above centerY snap to the row's top edge and those
                        // below snap to its bottom edge. A vertex exactly at centerY keeps its Y.
                        // A Line always gets its start at the top and its end at the bottom. Texts
                        // match neither branch and are left unchanged.
                        if(en is Polyline)
                        {
                            Polyline pl = en as Polyline;
                            for(int i = 0; i < pl.NumberOfVertices; i++)
                            {
                                Point2d vertex = pl.GetPoint2dAt(i);

                                if(vertex.Y > centerY)
                                {
                                    vertex = new Point2d(vertex.X, centerY + rowH * 0.5);
                                }
                                else if (vertex.Y < centerY)
                                {
                                    vertex = new Point2d(vertex.X, centerY - rowH * 0.5);
                                }
                                pl.SetPointAt(i, vertex);
                            }
                        }
                        else if(en is Line)
                        {
                            Line line = en as Line;
                            Point3d startPoint = line.StartPoint;
                            Point3d endPoint = line.EndPoint;

                            startPoint = new Point3d(startPoint.X, centerY + rowH * 0.5, startPoint.Z);
                            endPoint = new Point3d(endPoint.X, centerY - rowH * 0.5, endPoint.Z);

                            line.StartPoint = startPoint;
                            line.EndPoint = endPoint;
                        }
                    };

                    // 실제 조작 영역
                    List<double> rows = new List<double>();
                    // Each row's drawn height is RowHeight times its tallest cell's line count.
                    // For example, the cells "A" and "B\r\nC\r\nD" give 3 × RowHeight. Rows beyond
                    // the number of groups found are not measured.
                    for (int j = 0; j < this.Report.Rows.Count; j++)
                    {
                        if (j >= groupList.Count) break;

                        List<object> items = this.Report.Rows[j].ItemArray.ToList();
                        int maxLine = items.Max(v => countLine(v));
                        rows.Add(maxLine * RowHeight);
                    }

                    for (int i = 0; i < rows.Count; i++)
                    {
                        double curRowHeight = rows[i];
                        // This is the target center: half the current row plus the heights of all
                        // earlier rows. With RowHeight 8 and rows [8, 24, 8], the centers are 4,
                        // 20 and 36.
                        double moveY = curRowHeight * 0.5 + (i > 0 ? rows.Take(i).Sum() : 0);
                        Vector3d moveDir = Vector3d.YAxis;

                        // The same example gives -4, -20 and -36 downward, and 12, 28 and 44
                        // upward, where RowHeight is added to each value.
                        if (Direction == eDirection.eToBottom)
                        {
                            // 움직이는 방향이 아래일 때
                            moveY *= -1;
                        }
                        else
                        {
                            // 움직이는 방향이 위쪽일 때
                            moveY += RowHeight;
                        }

                        foreach (Entity en in groupList[i])
                        {
                            var attdef = en as AttributeDefinition;
                            var originalPositionY = getYPosInternal(en);

                            double diff = 0;
                            // 글자의 폭이 다를 경우 대칭을 이루지 못 하는 현상이 발생합니다.
                            // 대칭되는 지점까지 yPos가 움직이기 때문이므로 이를 보상합니다.
                            if(attdef != null)
                            {
                                double base2 = RowHeight * 0.5;
                                // C# % keeps the sign of the dividend. With RowHeight 8 and an
                                // attribute definition at Y -13, diff is -13 % 4 = -1. A remainder
                                // equal to half a row counts as 0.
                                diff = Math.Round(originalPositionY, 4) % Math.Round(base2, 4);
                                if (MathUtility.IsEqualReal(Math.Abs(diff), base2, 0.0001))
                                {
                                    diff = 0;
                                }
                            }

                            // The shift brings the entity's Y to the target center plus diff.
                            // Example: target -20, Y -13 and diff -1 give a shift of -8, so the
                            // definition ends at -21.
                            Vector3d moveDistance = moveDir * ((moveY - originalPositionY) + diff);

                            // The entities were opened ForRead while they were collected, so they
                            // must be opened for write before being moved.
                            en.UpgradeOpen();
                            en.TransformBy(Matrix3d.Displacement(moveDistance));
                           
                            // Runs after the move, so borders are stretched around the new center
                            // to the row's full height.
                            setLineGeometry(en, moveY, curRowHeight);
                        }
                    }
                }

                // Despite its name, this ends up holding the smallest positive tag number among
                // the references, or 0 when none has one.
                int maxRowIndex = 0;
                // BlockReference내에 등록된 AttributeReference 중 Tag명 뒤에 언더바 숫자가 붙은 것이 있는지 검사합니다.
                List<AttributeReference> attrRefs = new List<AttributeReference>();
                // Every reference is opened for write because its text may be rewritten below.
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference attrRef = tr.GetObject(id, OpenMode.ForWrite) as AttributeReference;
                    int val = ReportGenerator.GetNumberFromTag(attrRef.Tag);
                    if(val > 0)
                    {
                        attrRefs.Add(attrRef);
                        if(maxRowIndex == 0)
                        {
                            maxRowIndex = val;
                        }    

                        maxRowIndex = Math.Min(maxRowIndex, val);

                        // 블럭 내에 Attribute Reference의 Tag가 붙었다는 뜻은 주문정보를 표현하는 Text임을 나타냅니다.
                        // AttributeDefinition의 위치에 맞춰 좌표를 보정합니다.
                        AttributeDefinition attdef = attdefs.FirstOrDefault(aDef => aDef.Tag == attrRef.Tag);
                        // attdefs is filled only by the restacking pass. Otherwise no definitions
                        // are found, and references keep their positions.
                        if(attdef != null)
                        {
                            // The definition's alignment point is in block coordinates, so
                            // BlockTransform brings it to the reference's space before the offset
                            // is taken.
                            Point3d defPosition = attdef.AlignmentPoint;
                            defPosition = defPosition.TransformBy(br.BlockTransform);
                            Vector3d moved = defPosition - attrRef.AlignmentPoint;
                            attrRef.TransformBy(Matrix3d.Displacement(moved));
                        }
                    }
                }

                // With a smallest tag number of 1 this is 0, so the first row writes to tags
                // ending in _1. With a smallest of 3, the first row writes to _3.
                int startNumber = Math.Max(maxRowIndex - 1, 0);

                foreach (DataRow row in tbl.AsEnumerable())
                {
                    int index = startNumber + 1;
                    foreach (string colName in exportCols)
                    {
                        // A row whose tag has no matching reference is skipped without error, so
                        // table rows beyond the drawn rows are not written.
                        string tag = string.Format("{0}_{1}", colName, index);
                        for (int i = 0; i < attrRefs.Count; i++)
                        {
                            AttributeReference attRef = attrRefs[i];
                            if (attRef.Tag == tag)
                            {
                                var value = row[colName].ToString();
                                // The NO cell is replaced by the tag number, so the drawn numbers
                                // follow tag order, not the stored values.
                                if(UseIndexToRowNumber && colName == "NO")
                                {
                                    value = index.ToString();
                                }

                                if (attRef.TextString != value)
                                {
                                    // CRLF from the DataTable is turned back into the \P form that
                                    // ReportToDataTable converts on reading.
                                    attRef.TextString = value.Replace("\r\n", "\\P");
                                }
                                break;
                            }
                        }
                    }
                    startNumber++;
                }

                // Marks the block reference so its graphics are regenerated with the moved and
                // rewritten attributes.
                br.RecordGraphicsModified(true);

                tr.Commit();
            }
            // The drawn rows now match the table, so the next Commit counts from them.
            _originalReport = tbl.Copy();

            return true;
        }

        // 도면 내의 표의 OwnerId가 변경될 경우 참조를 갱신합니다.
        public void changeId(ObjectId newId)
        {
            // Only the id changes. Report, the snapshot, RowHeight and Direction are kept, so no
            // new Parse is needed.
            ReportId = newId;
        }

        /// <summary>
        /// 로트 번호를 재조정합니다.
        /// </summary>
        /// <param name="start"></param>
        public void SetStartNumber(int start)
        {
            // Does nothing before Parse, or when the table has no NO column.
            if (Report == null) return;
            if (!Report.Columns.Contains("NO")) return;
            
            for (int i = 0; i < Report.Rows.Count; i++)
            {
                // Example: start 5 gives 5, 6, 7 to the first three rows. The drawn text is not
                // changed here; only Commit writes it.
                Report.Rows[i]["NO"] = (i + start).ToString();
            }

            ObjectId idReport = ReportId;
            Database db = idReport.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(idReport, OpenMode.ForRead) as BlockReference;

                BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                List<AttributeDefinition> attdefs = new List<AttributeDefinition>();
                foreach (ObjectId id in btr)
                {
                    if (DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                    {
                        attdefs.Add(tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition);
                    }
                }

                // The definitions are sorted so that groups come out in ascending tag-number
                // order, and numbering follows that order.
                attdefs = attdefs.OrderBy(a => ReportGenerator.GetNumberFromTag(a.Tag)).ToList();
                var tags = attdefs.GroupBy(a => ReportGenerator.GetNumberFromTag(a.Tag));
                int num = start;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Each positive group gets the next number regardless of gaps. For example, groups
                // 3, 4 and 7 with start 1 become _1, _2 and _3. dic records the old tag against
                // the new one so that the references can be renamed afterward.
                foreach (var group in tags)
                {
                    if (group.Key <= 0) continue;
                    foreach (var attdef in group)
                    {
                        attdef.UpgradeOpen();
                        string newTag = string.Format("{0}_{1}", ReportGenerator.RemoveNumberFromTag(attdef.Tag), num);
                        dic[attdef.Tag] = newTag;
                        // The "__" prefix keeps a renamed tag from matching a tag not yet renamed,
                        // for example NAME_2 becoming NAME_3 while the old NAME_3 still exists.
                        attdef.Tag = "__" + newTag;
                    }
                    num++;
                }

                // Temp테그를 제거합니다.
                foreach(var group in tags)
                {
                    if (group.Key <= 0) continue;
                    foreach(var adef in group)
                    {
                        if(adef.Tag.StartsWith("__"))
                        {
                            adef.Tag = adef.Tag.Substring(2);
                        }
                    }
                }

                // References are renamed to the same new tags as their definitions. References
                // whose tag is not in dic are left unchanged.
                foreach(ObjectId id in br.AttributeCollection)
                {
                    AttributeReference attrRef = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if(dic.ContainsKey(attrRef.Tag))
                    {
                        attrRef.UpgradeOpen();
                        attrRef.Tag = dic[attrRef.Tag];
                    }
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Returns -1 for a null or empty table, a missing NO column or a null cell. A value that
        /// does not parse yields 0, because int.TryParse sets its output to 0 on failure.
        /// </summary>
        public static int GetEndNumber(DataTable tbl)
        {
            int num = -1;
            if (tbl == null || tbl.Rows.Count == 0) return num;
            if (!tbl.Columns.Contains("NO")) return num;
            object obj = tbl.AsEnumerable().Last()["NO"];
            if (obj == null) return num;
            int.TryParse(obj.ToString(), out num);
            return num;
        }

        /// <summary>
        /// Report를 DataTable들로 전환합니다. Schema를 1개 이상의 Block을 통해 구성되는
        /// Standard로 헌신합니다.
        /// </summary>
        /// <param name="idReport">Report에 해당하는 Block Reference의 ObjectId</param>
        /// <returns>표를 나타내는 DataTable</returns>
        protected static DataTable ReportToDataTable(ObjectId idReport)
        {
            Database db = idReport.Database;
            // Returns null for an invalid id, an id with no database, or an id that is not a
            // BlockReference.
            if (!idReport.IsValid || db == null || !DwgInfoUtils.IsObjectClass(idReport, typeof(BlockReference)))
                return null;

            DataTable tbl = null;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 주문서에 해당하는 AttributeReference의 Tag에 맞춰 DataTable의 Column(Schema)을 만듭니다.
                // 도면에 그려진 주문서(reBlock)을 가져옵니다.
                BlockReference rb = tr.GetObject(idReport, OpenMode.ForRead) as BlockReference;
                BlockTableRecord rebtr = tr.GetObject(rb.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                // The columns come from the block definition. A null result also returns, and the
                // using block disposes the transaction.
                tbl = GetSchema(tr, rebtr);

                // 만들어진 Schema가 없을 경우 생략합니다. null
                if (tbl == null) return null;

                List<AttributeReference> attrRefs = new List<AttributeReference>();
                // Block Reference에서 AttributeReference들을 가져옵니다.
                foreach (ObjectId id in rb.AttributeCollection)
                {
                    AttributeReference attRef = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    attrRefs.Add(attRef);
                }

                // 태그의 언더바 뒤에를 숫자로 하는 하나의 로우를 구성합니다.
                // 그 숫자로 묶여진 그룹 내에서 x축을 기준으로 정렬하여 읽게되는 값을 표의 행으로 사용합니다.
                attrRefs.RemoveAll(x => ReportGenerator.GetNumberFromTag(x.Tag) <= 0);
                // Each group collects the references that share one row number, and that number
                // becomes the row key.
                var grp = attrRefs.GroupBy(x => ReportGenerator.GetNumberFromTag(x.Tag));
                // Groups are enumerated in ascending tag-number order.
                grp = grp.OrderBy(r => r.Key);

                int noIndex = -1;
                List<string> columns = new List<string>();
                foreach (DataColumn col in tbl.Columns)
                {
                    var colname = col.ColumnName;
                    columns.Add(colname);
                    // 행(Row) 번호가 해당하는 숫자형 열의 Index.
                    // 갯수.
                    if (colname == "NO")
                    {
                        noIndex = tbl.Columns.IndexOf(col);
                        // The NO column's seed is set to the highest row number present.
                        col.AutoIncrementSeed = grp.Max(r => r.Key);
                    }
                }

                // Suspends notifications and constraint checks while rows are loaded.
                tbl.BeginLoadData();
                foreach (var g in grp)
                {
                    // 한 번호에 동일한 갯수 이상의 AttributeReference가 매칭되는 그룹만 표현합니다.
                    if (g.Count() == columns.Count())
                    {
                        // Attribute는 값을 단순하게 나타내야 하기 때문에, dataTable을 꾸미고, 이들을 Field에 채워 넣는 코드가 아쉬웠습니다.
                        // 그래서 mtext와 일반적인 text의 겸용으로 채우는 코드를 GetSchema에서 만들어 채택하였습니다.
                        var sorted = g.OrderBy(val => val.Position.X);
                        // Values are read in X order, and GetSchema ordered the columns by the X
                        // of the template definitions, so the values match the columns by
                        // position. Only groups with exactly as many references as columns become
                        // rows.
                        object[] arr = sorted.Select(x => x.TextString).Cast<object>().ToArray();
                        // Mtext의 줄바꿈을 CR LF로 변환합니다.
                        for (int i = 0; i < arr.Length; i++)
                        {
                            var val = arr[i];
                            if (val != null)
                            {
                                // The MText paragraph code \P becomes CRLF, which countLine and
                                // Commit depend on.
                                arr[i] = val.ToString().Replace("\\P", "\r\n");
                            }
                        }

                        // A NO text that does not parse as an int is replaced by the group's key.
                        // For example, "A" in group 4 becomes 4.
                        if (noIndex >= 0)
                        {
                            string val = (string)arr[noIndex];
                            int intVal = 0;
                            if (!int.TryParse(val, out intVal))
                            {
                                intVal = g.Key;
                            }
                            arr[noIndex] = intVal;
                        }
                        // The value supplied for the auto-increment NO column is the one stored in
                        // the row.
                        tbl.Rows.Add(arr);
                    }
                }
                tbl.EndLoadData();
            }
            // 생성된 dataTable의 AcceptChange를 통해 Rollback을 방지합니다.
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// Builds the empty table's columns from the attribute definitions with the smallest row
        /// number, and labels them with the block's DBText and MText headers. It returns null when
        /// the header count and column count differ.
        /// </summary>
        static DataTable GetSchema(Transaction tr, BlockTableRecord rec)
        {
            // 도면층 내의 객체를 texts리스트와 attdefs 리스트로 나뉩니다.
            List<Entity> texts = new List<Entity>();
            List<AttributeDefinition> attdefs = new List<AttributeDefinition>();
            foreach (ObjectId id in rec)
            {
                if (DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                {
                    attdefs.Add(tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition);
                }
                else if (DwgInfoUtils.IsObjectClass(id, typeof(DBText))
                 || DwgInfoUtils.IsObjectClass(id, typeof(MText))
                )
                {
                    // Schema를 만들기 위해서는 texts(DBText와, Mtext의 COllection을 마련해야합니다.
                    // 이들을 특정 기준에 따라 정렬해야 합니다.
                    texts.Add(tr.GetObject(id, OpenMode.ForRead) as Entity);
                }
            }

            // DBText is placed by Position and MText by Location. Any other entity sorts at the
            // origin.
            Func<Entity, Point3d> GetPos = (ent) =>
            {
                if(ent is DBText)
                {
                    return (ent as DBText).Position;
                }
                else if(ent is MText)
                {
                    return (ent as MText).Location;
                }

                return new Point3d();
            };

            Func<Entity, string> GetText = (ent) =>
            {
                if (ent is DBText)
                {
                    return (ent as DBText).TextString;
                }
                else if (ent is MText)
                {
                    return (ent as MText).Text;
                }

                return string.Empty;
            };

            // texts는 x 축 기준으로 정렬하고 text 를 가져와 s 리스트로 만듭니다.
            IEnumerable<string> texts_titles = texts.OrderBy(x => GetPos(x).X).Select(x => GetText(x));

            // Y커서별 AttributeReference의 그룹화 기준을 List<int>로 만듭니다.

            List<int> uniqType = attdefs.Select(x => ReportGenerator.GetNumberFromTag(x.Tag)).Distinct().ToList();
            // Only the value -1 is removed; any other number not above 0 stays a candidate for the
            // template row.
            uniqType.Remove(-1);

            // The lowest row number found serves as the template row for the schema.
            int number = uniqType.Min();

            // 해당 커서에 타입별로 배열한 BlockReference를 AttributReference로 캐스팅하여 물음표, 세미콜론, 숫자를 제거한 컬럼(DataColumn) 명을 가져옵니다.
            var defs = attdefs.Where(x => ReportGenerator.GetNumberFromTag(x.Tag) == number);
            // 오름차순 X축 오름차순 정렬합니다
            defs = defs.OrderBy(a => a.Position.X);
            // AttributeDefinition의 텍스트 값을 꺼냅니다.
            var titles = defs.Select(x => ReportGenerator.RemoveNumberFromTag(x.Tag));

            // textsTitle 과 titles의 갯수가 다르면 뭔가 이상 하므로 null을 반환합니다.
            if (texts_titles.Count() != titles.Count()) return null;

            // Column names come from the definitions' tags with the row number removed by
            // ReportGenerator.RemoveNumberFromTag. Two definitions with the same base name would
            // make Columns.Add throw a DuplicateNameException.
            DataTable tbl = new DataTable();

            // Text 리스트의 List of text를 그대로 DataColumn 명으로 사용합니다. attdef보다 정확한 텍스트를 얻을 수 있습니다.
            foreach(string title in titles)
            {
                // Columns are added in X order, so the index of each new column picks the header
                // text at the same position in the X-sorted header list.
                var col = tbl.Columns.Add(title);
                // 만약 제목이 NO이면, AutoIncrement = true, AutoIncrementSeed = 1을 설정합니다.
                if(title == "NO")
                {
                    // NO is the only typed column; all other columns keep the DataTable default
                    // type of string.
                    col.DataType = typeof(int);
                    col.AutoIncrement = true;
                    col.AutoIncrementSeed = 1;
                }

                // The header text is stored under ColExtPropKeyHeader for GetColumnHeaderLabel.
                col.ExtendedProperties.Add(ColExtPropKeyHeader, texts_titles.ElementAt(tbl.Columns.IndexOf(col)));
            }

            // The table has no rows yet; ReportToDataTable fills them.
            return tbl;
        }

        /// <summary>
        /// Removes the count highest-numbered rows from both the block reference and the block
        /// definition, including the borders crossing those rows.
        /// </summary>
        protected static void EraseLastRow(ObjectId idReport, int count = 1)
        {
            Database db = idReport.Database;
            // A count of 0 or less, an invalid id, or an id with no database does nothing.
            if(db == null || !idReport.IsValid || count <= 0)
                return;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference rb = tr.GetObject(idReport, OpenMode.ForRead) as BlockReference;
                BlockTableRecord rebtr = tr.GetObject(rb.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                // Returns without committing when the block definition cannot be read.
                if (rebtr == null) return;

                List<ObjectId> objs = new List<ObjectId>();
                List<AttributeReference> attrRef = new List<AttributeReference>();
                
                // All references are opened for write because they may be erased or cleared.
                foreach(ObjectId id in rb.AttributeCollection)
                {
                    attrRef.Add(tr.GetObject(id, OpenMode.ForWrite) as AttributeReference);
                }
                var groups = attrRef.Where(x => ReportGenerator.GetNumberFromTag(x.Tag) > 0).GroupBy(x => ReportGenerator.GetNumberFromTag(x.Tag));
                List<IGrouping<int, AttributeReference>> groupList = groups.OrderBy(g => g.Key).ToList();

                // The highest group is taken each time. When the group taken is the last one left,
                // its references are cleared instead of erased. Example: with groups 1 and 2 and
                // count 3, group 2 is erased, group 1 is cleared, and the third pass finds
                // nothing.
                for (int i = 0; i < count; i++)
                {
                    if (groupList.Any())
                    {
                        var group = groupList.Last();
                        groupList.Remove(group);

                        foreach (var attrReference in group)
                        {
                            if (!groupList.Any())
                            {
                                attrReference.TextString = string.Empty;
                            }
                            else
                            {
                                attrReference.Erase();
                            }
                        }
                    }
                }

                List<AttributeDefinition> attrDefs = new List<AttributeDefinition>();
                List<Entity> grids = new List<Entity>();
                
                // Every entity that is not an attribute definition is treated as a possible
                // border.
                foreach (ObjectId id in rebtr)
                {
                    var obj = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (obj is AttributeDefinition)
                        attrDefs.Add(obj as AttributeDefinition);
                    else
                        grids.Add(obj);
                }
                var grouped = attrDefs.Where(x => ReportGenerator.GetNumberFromTag(x.Tag) > 0).GroupBy(x => ReportGenerator.GetNumberFromTag(x.Tag));
                List<IGrouping<int, AttributeDefinition>> attrDefGroupList = grouped.OrderBy(g => g.Key).ToList();

                // The pass stops before erasing when no other group would remain, so the last
                // row's definitions and borders are kept, matching the cleared references above.
                for (int i = 0; i < count; i++)
                {
                    if (attrDefGroupList.Any())
                    {
                        Extents3d? ext = null;

                        IGrouping<int, AttributeDefinition> group = attrDefGroupList.Last();
                        // 커서에 해당하는 표의 입력에 대한 테이블을 제거합니다.
                        attrDefGroupList.Remove(group);

                        if (!attrDefGroupList.Any()) break;

                        foreach (AttributeDefinition attrDef in group)
                        {
                            // Definitions stored as MText are measured through their MText form;
                            // the extents of all the row's definitions are merged into one box.
                            Extents3d curExt = attrDef.IsMTextAttributeDefinition ? attrDef.MTextAttributeDefinition.GeometricExtents : attrDef.GeometricExtents;

                            if (!ext.HasValue)
                                ext = curExt;
                            else
                            {
                                // 합집합 구성
                                curExt.AddExtents(ext.Value);
                                ext = curExt;
                            }

                            attrDef.Erase();
                        }
                        
                        if(ext.HasValue)
                        {
                            // A probe line at the row's vertical middle spans the merged box. For
                            // example, extents from Y 16 to 24 put it at Y 20. Any border it
                            // crosses is erased. The probe itself is never added to the database
                            // and is disposed.
                            double y = ((ext.Value.MaxPoint.Y - ext.Value.MinPoint.Y) * 0.5) + ext.Value.MinPoint.Y;
                            // 도면층에 제거된 행을 이루고 있던 border들을 제거합니다.
                            using (Line line = new Line())
                            {
                                line.StartPoint = new Point3d(ext.Value.MinPoint.X, y, 0);
                                line.EndPoint = new Point3d(ext.Value.MaxPoint.X, y, 0);
                                foreach (Entity entity in grids)
                                {
                                    Point3dCollection ptCollection = new Point3dCollection();
                                    entity.IntersectWith(line, Intersect.OnBothOperands, ptCollection, System.IntPtr.Zero, System.IntPtr.Zero);
                                    if (ptCollection.Count > 0)
                                    {
                                        entity.Erase();
                                    }
                                }
                            }
                        }
                    }
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Clones the highest-numbered row count times, with its definitions, crossing borders and
        /// new empty references, stepping away from the existing rows.
        /// </summary>
        protected static void AddRow(ObjectId idReport, int count = 1)
        {
            Database db = idReport.Database;
            if (db == null || !idReport.IsValid || count <= 0)
                return;

            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The reference is opened for write because new attribute references are appended
                // to it.
                BlockReference rb = tr.GetObject(idReport, OpenMode.ForWrite) as BlockReference;
                BlockTableRecord rebtr = tr.GetObject(rb.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                if (rebtr == null) return;
                // The definition must be open for write before AppendEntity can be called on it.
                rebtr.UpgradeOpen();

                List<AttributeDefinition> attrDefs = new List<AttributeDefinition>();
                List<Entity> grids = new List<Entity>();

                foreach(ObjectId id in rebtr)
                {
                    var obj = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (obj is AttributeDefinition)
                        attrDefs.Add(obj as AttributeDefinition);
                    else
                        grids.Add(obj);
                }

                // The highest-numbered group of definitions serves as the template for new rows.
                var grouped = attrDefs.Where(x => ReportGenerator.GetNumberFromTag(x.Tag) > 0).GroupBy(x => ReportGenerator.GetNumberFromTag(x.Tag));
                List<AttributeDefinition> attrDefTemplates = new List<AttributeDefinition>();
                var nextGroup = grouped.OrderBy(x => x.Key).Last();
                Extents3d? ext = null;

                foreach(AttributeDefinition attrDef in nextGroup)
                {
                    Extents3d? curExt = null;
                    // Definitions whose extents cannot be computed are still cloned but do not add
                    // to the merged box.
                    try
                    {
                        curExt = (attrDef.IsMTextAttributeDefinition ? attrDef.MTextAttributeDefinition.GeometricExtents : attrDef.GeometricExtents);
                    }
                    catch (Exception) { }

                    if (!ext.HasValue) ext = curExt;
                    else if(curExt.HasValue)
                    {
                        Extents3d tempExt = curExt.Value;
                        tempExt.AddExtents(ext.Value);
                        ext = tempExt;
                    }

                    // The clones stay outside the database as templates and are disposed at the
                    // end; tag, prompt, MText mode and visibility are copied onto them.
                    AttributeDefinition clone = attrDef.Clone() as AttributeDefinition;
                    clone.Tag = attrDef.Tag;
                    clone.Prompt = attrDef.Prompt;
                    clone.IsMTextAttributeDefinition = attrDef.IsMTextAttributeDefinition;
                    clone.Invisible = attrDef.Invisible;
                    attrDefTemplates.Add(clone);
                }
                // Without any extents the method returns without committing.
                if (!ext.HasValue) return;

                // fromEntities 에는 grid 에 선택된 객체가 있을 경우에 사용합니다.
                List<Entity> fromEntities = new List<Entity>();

                // Get Border Y
                double borderY = ((ext.Value.MaxPoint.Y - ext.Value.MinPoint.Y) * 0.5) + ext.Value.MinPoint.Y;
                Matrix3d transformMatrix;
                // Border와 Intersect 된 Entity만 걸러낸다.
                using (var line = new Line())
                {
                    // The probe runs across the template row's middle to find the borders that
                    // belong to it.
                    line.StartPoint = new Point3d(ext.Value.MinPoint.X, borderY, 0);
                    line.EndPoint = new Point3d(ext.Value.MaxPoint.X, borderY, 0);
                    // ext is reused to merge the extents of the borders the probe crosses.
                    ext = null;

                    foreach (Entity entity in grids)
                    {
                        Point3dCollection ptCollection = new Point3dCollection();
                        entity.IntersectWith(line, Intersect.OnBothOperands, ptCollection, System.IntPtr.Zero, System.IntPtr.Zero);

                        if (ptCollection.Count > 0)
                        {
                            // 합집합 구성
                            Extents3d borderExt = entity.GeometricExtents;

                            if (!ext.HasValue)
                                ext = borderExt;
                            else
                            {
                                borderExt.AddExtents(ext.Value);
                                ext = borderExt;
                            }

                            // Clones of the crossing borders become templates for the new rows'
                            // borders.
                            fromEntities.Add(entity.Clone() as Entity);
                        }
                    }

                    // 선택된 개체가 없을 경우, 생성하지 않음
                    if (!ext.HasValue) return;
                    // 선택된 경계선들의 높이만큼 이동합니다.
                    double height = ext.Value.MaxPoint.Y - ext.Value.MinPoint.Y;
                    // The step equals the height of the merged crossing borders. For example,
                    // borders spanning Y 16 to 24 give a step of 8.
                    Matrix3d moveUp = Matrix3d.Displacement(new Vector3d(0, height, 0));
                    Matrix3d moveDown = Matrix3d.Displacement(new Vector3d(0, -height, 0));
                    bool isUpToDate = true;

                    using (var lineUp = line.Clone() as Line)
                    {
                        lineUp.TransformBy(moveUp);
                        // A probe shifted one step up that crosses no existing border means the
                        // rows can grow upward.
                        isUpToDate = !grids.Any(x =>
                        {
                            Point3dCollection ptCollection = new Point3dCollection();
                            x.IntersectWith(lineUp, Intersect.OnBothOperands, ptCollection, System.IntPtr.Zero, System.IntPtr.Zero);
                            return ptCollection.Count > 0;
                        });
                    }

                    // 위쪽 방향에 이미 Grid가 있을 경우
                    if (!isUpToDate)
                    {
                        bool up = true;
                        using (var lineDown = line.Clone() as Line)
                        {
                            lineDown.TransformBy(moveDown);
                            up = !grids.Any(x =>
                            {
                                Point3dCollection ptCollection = new Point3dCollection();
                                x.IntersectWith(lineDown, Intersect.OnBothOperands, ptCollection, System.IntPtr.Zero, System.IntPtr.Zero);
                                return ptCollection.Count > 0;
                            });
                        }
                        // When both the step up and the step down are occupied, the method returns
                        // without adding anything.
                        if (!up) return;
                    }
                    transformMatrix = isUpToDate ? moveUp : moveDown;
                }

                // Templates are moved in place before each clone, so the i-th copy lands i+1 steps
                // away. With a step of +8 and count 2, the copies land at +8 and +16.
                for (int i = 0; i < count; i++)
                {
                    List<Entity> cloned = new List<Entity>();
                    for (int j = 0; j < fromEntities.Count; j++)
                    {
                        var fromEnitty = fromEntities[j];
                        fromEnitty.TransformBy(transformMatrix);

                        Entity newEntity = fromEnitty.Clone() as Entity;
                        rebtr.AppendEntity(newEntity);
                        tr.AddNewlyCreatedDBObject(newEntity, true);
                    }

                    // 주문서 복사.
                    List<ObjectId> appendedAttrDefIds = new List<ObjectId>();
                    List<AttributeDefinition> appendedAttrDefs = new List<AttributeDefinition>();

                    for(int j = 0; j < attrDefTemplates.Count; j++)
                    {
                        AttributeDefinition attrDef = attrDefTemplates[j];
                        var index = ReportGenerator.GetNumberFromTag(attrDef.Tag);
                        if (index <= 0) continue;
                        // The template's tag number goes up by one on each pass, for example
                        // NAME_5 to NAME_6 and then NAME_7, so the copies get consecutive row
                        // numbers.
                        index++;
                        var tag = ReportGenerator.RemoveNumberFromTag(attrDef.Tag) + "_" + index;
                        attrDef.Tag = tag;
                        attrDef.TransformBy(transformMatrix);
                        AttributeDefinition newAs = attrDef.Clone() as AttributeDefinition;
                        appendedAttrDefIds.Add(rebtr.AppendEntity(newAs));

                        tr.AddNewlyCreatedDBObject(newAs, true);
                        appendedAttrDefs.Add(newAs);
                    }

                    // 주문서
                    var attrRefTags = new List<string>();
                    // The existing reference tags are collected again on each pass, so references
                    // added in earlier passes are included.
                    foreach(ObjectId id in rb.AttributeCollection)
                    {
                        var attrRef = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                        if(attrRef != null)
                        {
                            attrRefTags.Add(attrRef.Tag);
                        }
                    }

                    // 참조의 복사
                    foreach(var attrDef in appendedAttrDefs)
                    {
                        // A new empty reference is created only for a tag the block reference does
                        // not already have. It is positioned from its definition through
                        // BlockTransform.
                        if (!attrRefTags.Any(x => x == attrDef.Tag))
                        {
                            AttributeReference attrRef = new AttributeReference();
                            attrRef.SetAttributeFromBlock(attrDef, rb.BlockTransform);
                            attrRef.Tag = attrDef.Tag;
                            attrRef.IsMTextAttribute = attrDef.IsMTextAttributeDefinition;
                            attrRef.TextString = string.Empty;
                            rb.AttributeCollection.AppendAttribute(attrRef);
                            tr.AddNewlyCreatedDBObject(attrRef, true);
                        }
                    }
                }

                // The templates were never added to the database, so they are disposed here.
                foreach(var en in fromEntities)
                {
                    en.Dispose();
                }
                foreach(var attrDef in attrDefTemplates)
                {
                    attrDef.Dispose();
                }
                // Committing makes the new borders, definitions and references part of this
                // transaction's results.
                tr.Commit();
            }
        }
    }
}
