/*
 * Static helpers for WinForms controls: seeding file dialogs, ordering strings that carry numbers,
 * measuring and pasting into a DataGridView's selected block, clearing and validating cells,
 * walking and building TreeView nodes by path, and saving column visibility to a JSON file.
 * PasteClipToDataGridView relies on GetSelectedRowCount, GetSelectedColumnCount,
 * GetColumnByDisplayIndex and ParseCellValue, and FindNodeByPath relies on GetAllNodes and
 * GetNodePath. Grid columns are addressed by DisplayIndex, their on-screen order, and turned into
 * Index only when a cell is written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace EVNETO.Common.Utility
{
    public static class ControlUtility
    {
        /// <summary>
        /// パスからファイルダイアログの初期フォルダとファイル名を設定する。パスとして読めない文字列では設定しない。
        /// </summary>
        public static void SeedFileDialog(FileDialog dialog, string path)
        {
            // An ArgumentException from the path helpers is swallowed, and the dialog keeps
            // whatever it held when the throw happened.
            try
            {
                dialog.InitialDirectory = Path.GetDirectoryName(path);
                dialog.FileName = Path.GetFileName(path);
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// 해당 데이터에 숫자 포함문자열을 정렬한다.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static int? NumericStringComparison(object lhs, object rhs)
        {
            // Null means the pair cannot be ordered this way (a null argument, or either side
            // without a number), so the caller needs its own fallback order.
            if (lhs == null || rhs == null)
            {
                return null;
            }
            // Both sides are reduced to the number text StringUtils finds with a pattern of digits
            // and an optional decimal part.
            string strLhs = lhs.ToString();
            string strRhs = rhs.ToString();

            // 숫자포함문자인지 확인
            string resultL = StringUtils.GetNumberFromString(strLhs,
                "\\d+([.][0-9]+)?");
            string resultR = StringUtils.GetNumberFromString(strRhs,
                "\\d+([.][0-9]+)?");

            if (string.IsNullOrEmpty(resultL) || string.IsNullOrEmpty(resultR))
            {
                return null;
            }

            // 숫자를 제외한 앞머리 문자열 분할, 알파벳 기준으로 값을 가져온다
            string strCheckL = strLhs.Substring(0, strLhs.IndexOf(resultL));
            // The prefix is everything before the first occurrence of the number text, e.g. "B10"
            // gives "B".
            string strCheckR = strRhs.Substring(0, strRhs.IndexOf(resultR));

            // 문자열 지성부문 비교
            if (strCheckL != strCheckR)
            {
                // Different prefixes decide the order by string comparison alone, so "A20" sorts
                // before "B3" whatever the numbers.
                return strCheckL.CompareTo(strCheckR);
            }

            // With the same prefix the numbers decide: "A2" against "A10" compares 2 with 10 and
            // gives -1, where plain string order would put "A10" first.
            double numberL = 0;
            double numberR = 0;

            // Parsing uses the current culture; text it cannot read also gives null.
            if (double.TryParse(resultL, out numberL) == false ||
                double.TryParse(resultR, out numberR) == false)
            {
                return null;
            }

            // 숫자로 비교
            int result = numberL.CompareTo(numberR);

            // Equal numbers fall back to comparing the whole strings, so "A01" and "A1" still get
            // a definite order.
            if (result == 0)
            {
                result = strLhs.CompareTo(strRhs);
            }
            return result;
        }

        /// <summary>
        /// 데이터그리드뷰의 선택된 셀 중 행 수를 구합니다.
        /// </summary>
        /// <param name="dvg"></param>
        /// <returns></returns>
        public static int GetSelectedRowCount(DataGridView dvg)
        {
            // Gives the height of the band spanned by selected rows, not the count of distinct
            // rows: cells only in rows 2 and 5 give 5 - 2 + 1 = 4. With no selection min and max
            // stay 0 and the result is 1.
            int result = 0;
            int min = 0;
            int max = 0;
            for (int i = 0; i < dvg.SelectedCells.Count; i++)
            {
                var cell = dvg.SelectedCells[i];
                // The first cell seeds both bounds so the starting 0 is not taken as a real row.
                if (i == 0)
                {
                    min = cell.RowIndex;
                    max = cell.RowIndex;

                }
                if (min > cell.RowIndex)
                {
                    min = cell.RowIndex;
                }
                if (max < cell.RowIndex)
                {
                    max = cell.RowIndex;
                }
            }

            result = max - min + 1;
            return result;
        }

        /// <summary>
        /// 데이터그리드뷰의 선택된 셀 중 열 수를 구합니다.
        /// </summary>
        /// <param name="dvg"></param>
        /// <returns></returns>
        public static int GetSelectedColumnCount(DataGridView dvg)
        {
            // Same band measure as the row count but over DisplayIndex, so it counts screen
            // columns between the two ends, including unselected or hidden ones in between.
            int result = 0;
            int min = 0;
            int max = 0;
            for (int i = 0; i < dvg.SelectedCells.Count; i++)
            {
                var cell = dvg.SelectedCells[i];
                int idx = cell.OwningColumn.DisplayIndex;
                if (i == 0)
                {
                    min = idx;
                    max = idx;

                }
                min = Math.Min(min, idx);
                max = Math.Max(max, idx);
            }

            result = max - min + 1;
            return result;
        }

        /// <summary>
        /// Column Index로 dataGridView 에 표시된 Column을 탐색한다 
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        public static DataGridViewColumn GetColumnByDisplayIndex(DataGridView dgv, int idx)
        {
            // Returns the first column whose DisplayIndex equals idx, or null when none does;
            // paste callers treat null as "skip this cell".
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                if (col.DisplayIndex == idx)
                {
                    return col;
                }
            }
            return null;
        }

        /// <summary>
        /// 데이터그리드뷰에 붙여넣기 
        /// 인자가 텍스트이며 복사된 텍스트를 파싱해서 붙여넣기한다 
        /// 기능은 아래와 같음
        /// 1. 클림보드가 텍스트가 아닐경우 return
        /// 2. 시작위치는 선택된 셀들의 rowIndex/colIndex 최소값으로 설정한다 
        /// 3. 클립보드에 담긴 데이터의 컬럼수/행수가 선택된 셀의 배수와 일치할경우 순환하며 붙여넣기한다 
        /// </summary>
        /// <param name="dgv"></param>
        public static void PasteClipToDataGridView(DataGridView dgv)
        {
            // 1. 클립보드 가져오기
            string clipboardValue = Clipboard.GetText();

            // 클립보드가 비어있으면 return
            if (string.IsNullOrEmpty(clipboardValue))
            {
                return;
            }

            // 시작위치 계산
            clipboardValue = clipboardValue.Replace("\r\n", "\r");
            // After the CRLF pass, lone LF breaks also become CR, so every break is exactly one CR
            // before splitting.
            clipboardValue = clipboardValue.Replace("\n", "\r");
            // Text copied from a grid usually ends with a line break, which is trimmed so that no
            // empty last entry is left here.
            String[] lines = clipboardValue.TrimEnd('\r').Split('\r');
            int curRowIndex = 0;
            int curColIndex = 0;

            // The paste anchor is the top-left of the selection: the smallest row index and the
            // smallest DisplayIndex over all selected cells, or 0,0 with no selection.
            if (dgv.SelectedCells.Count > 0)
            {
                curRowIndex = dgv.SelectedCells[0].RowIndex;
                curColIndex = dgv.SelectedCells[0].OwningColumn.DisplayIndex;
                foreach (DataGridViewCell aCell in dgv.SelectedCells)
                {
                    curRowIndex = Math.Min(curRowIndex, aCell.RowIndex);
                    curColIndex = Math.Min(curColIndex, aCell.OwningColumn.DisplayIndex);
                }
            }

            DataTable table = null;
            BindingSource source = null;
            // Only a DataTable, bound directly or behind a BindingSource, can be grown with new
            // rows; with other sources pasting is limited to existing rows.
            if (dgv.DataSource is DataTable)
            {
                // dataSource가 DataTable일 경우 가져오기 그리고 추가란이 있다면 넉넉하게 row수를 늘린다
                table = dgv.DataSource as DataTable;
            }
            else if (dgv.DataSource is BindingSource)
            {
                // dataSource가 DataBindingSource일 경우 가져오기 
                source = dgv.DataSource as BindingSource;
                if (source.DataSource is DataTable)
                {
                    table = source.DataSource as DataTable;

                    // 더이상 편집하지 않는다고 한번의 이벤트를 준다
                    source.EndEdit();
                }
            }

            // Rows are added so the pasted lines fit below the anchor: renderedRowCount leaves out
            // the new-row placeholder, and needCount is the overhang, e.g. anchor row 8, 5 lines
            // and 10 data rows give 8 + 5 - 10 = 3 new rows.
            if ((dgv.AllowUserToAddRows == true) && (table != null))
            {
                int renderedRowCount = dgv.RowCount - (dgv.AllowUserToAddRows ? 1 : 0);
                int needCount = curRowIndex + (lines.Length) - renderedRowCount;
                int tmp = 0;

                // When the table is empty tmp starts at 1, so one row fewer is added in that case.
                if (table.Rows.Count == 0)
                {
                    tmp++;
                }

                // 필요한 row 만큼 추가
                while (tmp < needCount)
                {
                    DataRow dr = table.NewRow();
                    table.Rows.Add(dr);
                    tmp++;
                }
            }

            // 선택한 셀의 개수의 배수 혹은 약수가 클립보드의 개수가 되도록 한다
            string[] fLines = lines[0].Split('\t');
            int selectedRows = GetSelectedRowCount(dgv);
            int selectedColumns = GetSelectedColumnCount(dgv);

            // Tiling mode: if the selection's column span is a multiple of the first line's cell
            // count and its row span a multiple of the line count, the clipboard block is repeated
            // over the selection, e.g. one copied value pasted into a 3 by 2 selection fills all
            // six cells.
            if (selectedColumns % fLines.Count() == 0 && selectedRows % lines.Count() == 0)
            {
                // 화면상에서 선택된 셀의 값을 수정한다 
                // 클립보드 행순환 인덱스
                int row = 0;

                // 클림보드 열순환 인덱스
                int col = 0;

                int rowIndex = 0;
                int colIndex = 0;

                // The loop runs once per selected cell, but each target is the anchor plus
                // rowIndex and colIndex, stepping across selectedColumns and then down; for a
                // rectangular selection this visits each cell once.
                for (int i = 0; i < dgv.SelectedCells.Count; i++)
                {
                    // row and col cycle through the clipboard lines and their tab-split cells,
                    // wrapping to 0, which is what repeats the block.
                    var cellLines = lines[row].Split('\t');
                    DataGridViewColumn gridCol = GetColumnByDisplayIndex(dgv, curColIndex + colIndex);

                    if (gridCol != null)
                    {
                        // Read-only or missing columns are skipped but still advance the counters,
                        // so clipboard cells stay aligned with their columns.
                        if (gridCol.ReadOnly == false)
                        {
                            dgv[gridCol.Index, curRowIndex + rowIndex].Value = ControlUtility.ParseCellValue(gridCol, cellLines[col]);
                        }
                    }

                    // 데이터 그리드의 행을 순환하며 텍스트 줄을 분배한다 
                    if (colIndex >= selectedColumns - 1)
                    {
                        // At the end of a selection row the column counters reset and both the
                        // grid row and the clipboard line move on.
                        colIndex = 0;
                        rowIndex++;
                        col = 0;

                        // 클립보드 텍스트 줄 순환
                        if (row >= lines.Count() - 1)
                        {
                            row = 0;
                        }
                        else
                        {
                            row++;
                        }
                    }
                    else
                    {
                        colIndex++;

                        // 클립보드 텍스트 줄 순환
                        if (col >= fLines.Count() - 1)
                        {
                            col = 0;
                        }
                        else
                        {
                            col++;
                        }
                    }
                }

                // Returning here keeps the straight paste below from writing the same cells again.
                return;
            }

            // Straight mode: each clipboard line goes to the next grid row from the anchor and
            // each tab-separated cell to the next display column, whatever the selection size; an
            // empty line only moves down one row.
            int currentRow = curRowIndex;
            int currentCol = curColIndex;

            // 화면상에서 선택된 셀의 값을 수정한다 
            foreach (String line in lines)
            {
                if (String.IsNullOrEmpty(line))
                {
                    currentRow++;
                    if (currentRow >= dgv.RowCount)
                    {
                        break;
                    }
                    continue;
                }

                var cellLines = line.Split('\t');
                int _curCol = curColIndex;

                foreach (var cell in cellLines)
                {
                    DataGridViewColumn col = GetColumnByDisplayIndex(dgv, _curCol);
                    if (col != null)
                    {
                        if (col.ReadOnly == false)
                        {
                            dgv[col.Index, currentRow].Value = ControlUtility.ParseCellValue(col, cell);
                        }
                    }

                    _curCol++;
                    // Cells past the last column are dropped, not wrapped onto the next row.
                    if (_curCol >= dgv.ColumnCount)
                    {
                        break;
                    }
                }
                currentRow++;

                // Lines past the last grid row are dropped.
                if (currentRow >= dgv.RowCount)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// 문자열을 가져와서 지정된 Grid의 Column Type으로 변환합니다.
        /// </summary>
        /// <param name="col"></param>
        /// <param name="cellStr"></param>
        /// <returns></returns>
        public static object ParseCellValue(DataGridViewColumn col, string cellStr)
        {
            // Empty text, and text that fails to parse for an int, float, double or bool column,
            // both become DBNull.Value, so a bad value clears the cell instead of throwing; other
            // column types get the text unchanged. Parsing uses the current culture.
            object result = DBNull.Value;

            if (string.IsNullOrEmpty(cellStr) == false)
            {
                try
                {
                    if (col.ValueType == typeof(int))
                    {
                        result = int.Parse(cellStr);
                    }
                    else if (col.ValueType == typeof(float))
                    {
                        result = float.Parse(cellStr);
                    }
                    else if (col.ValueType == typeof(double))
                    {
                        result = double.Parse(cellStr);
                    }
                    else if (col.ValueType == typeof(bool))
                    {
                        result = bool.Parse(cellStr);
                    }
                    else
                    {
                        result = cellStr;
                    }
                }
                catch (Exception)
                {
                    result = DBNull.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// 데이터그리드뷰가 선택된 셀의 값을 삭제합니다.
        ///  readonly인 경우 처리하지 않습니다.
        /// </summary>
        /// <param name="dgv"></param>
        public static void EraseSelectedCellValues(DataGridView dgv)
        {
            if (dgv.SelectedCells == null)
            {
                return;
            }

            foreach (DataGridViewCell cell in dgv.SelectedCells)
            {
                // Editable cells go back to their new-row default when one exists, else to
                // DBNull.Value.
                if (cell.OwningColumn.ReadOnly == false)
                {
                    if (cell.DefaultNewRowValue != null)
                    {
                        cell.Value = cell.DefaultNewRowValue;
                    }
                    else
                    {
                        cell.Value = DBNull.Value;
                    }
                }
            }
        }

        /// <summary>
        /// 에러가 발생할 경우 입력을 취소힌다. 
        /// bindingsource가 아닌 converter 변환시 만약 실패한다면 해당 셀의 입력을 취소한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void CancelEditIfError(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            // Used as a CellValidating handler; header cells (negative indexes) and cells not in
            // edit mode are left alone.
            if (dgv == null || e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            var focusCell = dgv[e.ColumnIndex, e.RowIndex];
            if (focusCell.IsInEditMode == false)
            {
                return;
            }

            // 갱신하려는 값의 con단계에서 원래의 타입으로 변환 되지 않는경우 캔슬한다. 
            DataTable dt = dgv.DataSource as DataTable;
            // Only grids bound to a DataTable, directly or through a BindingSource, are checked,
            // and the table column is looked up by the grid column's Name.
            if (dt == null)
            {
                var bindingSource = dgv.DataSource as BindingSource;
                if (bindingSource != null && bindingSource.DataSource is DataTable)
                {
                    dt = bindingSource.DataSource as DataTable;
                }
            }

            if (dt == null)
            {
                return;
            }

            var row = dgv.Rows[e.RowIndex];
            string name = dgv.Columns[e.ColumnIndex].Name;
            DataColumn col = null;

            if (dt.Columns.Contains(name))
            {
                col = dt.Columns[name];
            }

            if (col == null)
            {
                return;
            }

            // null 일수있다
            if (col.AllowDBNull == true && string.IsNullOrEmpty(e.FormattedValue.ToString()))
            {
                return;
            }

            // The typed test: assigning the edited value to a detached scratch row makes DataRow
            // convert it to the column's DataType, and any failure cancels the edit so the cell
            // keeps its old value. The scratch row is never added to the table.
            DataRow temp = dt.NewRow();
            try
            {
                temp[dgv.Columns[e.ColumnIndex].Name] = e.FormattedValue;
            }
            catch
            {
                dgv.CancelEdit();
            }
        }

        /// <summary>
        /// root 하위의 모든 노드 트리 노드 리스트 가져오기 
        /// 재귀함수로 구현됨
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public static List<TreeNode> GetAllNodes(this TreeNodeCollection nodes)
        {
            // Depth-first pre-order: each node comes before all its descendants and they all come
            // before its next sibling, which is the order FindNodeByPath searches in.
            List<TreeNode> result = new List<TreeNode>();
            foreach (TreeNode node in nodes)
            {
                result.Add(node);
                // GetNodeCount(false) counts direct children only; deeper levels come from the
                // recursive call.
                if (node.GetNodeCount(false) > 0)
                {
                    result.AddRange(GetAllNodes(node.Nodes));
                }
            }
            return result;
        }

        /// <summary>
        /// 트리뷰에 경로명으로 노드 생성
        /// </summary>
        /// <param name="parentNode">nodeName 경로로 생성할 부모 노드</param>
        /// <param name="nodeName"></param>
        /// <param name="pathSeparator"></param>
        public static void CreateNodeByPath(this TreeNode parentNode, string nodeName, string pathSeparator)
        {
            if (string.IsNullOrEmpty(nodeName))
            {
                return;
            }

            // Split treats each character of pathSeparator as a separator, while restOfNames is
            // cut after the first occurrence of the whole separator string; the two agree for a
            // one-character separator.
            string[] nodeNames = nodeName.Split(pathSeparator.ToCharArray());
            // Recursion ends at the last segment, added only if no child has that key; e.g.
            // "A/B/C" under a node reuses or creates A, then B, then C, one level per call.
            if (nodeNames.Count() == 1)
            {
                // 하위에 목표 노드가 없다면 
                if (parentNode.Nodes.ContainsKey(nodeNames.First()) == false)
                {
                    // Nodes are created with their name as both key and text: ContainsKey and Find
                    // match on the key, GetNodePath reads the text.
                    parentNode.Nodes.Add(nodeNames.First(), nodeNames.First());
                }
            }
            else
            {
                // 목표 노드가 없어도 생성 
                string restOfNames = nodeName.Remove(0, nodeName.IndexOf(pathSeparator) + 1);

                // Searches direct children only, so a same-named deeper node is not reused as the
                // parent.
                var findedNodes = parentNode.Nodes.Find(nodeNames[0], false);
                if (findedNodes.Count() == 0)
                {
                    var newNode = parentNode.Nodes.Add(nodeNames.First(), nodeNames.First());
                    CreateNodeByPath(newNode, restOfNames, pathSeparator);
                }
                else
                {
                    // An existing child with that key is reused, so calls with overlapping paths
                    // share their common prefix nodes.
                    CreateNodeByPath(findedNodes.First(), restOfNames, pathSeparator);
                }
            }
        }

        /// <summary>
        /// 노드 경로로 해당 노드를 찾습니다
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static TreeNode FindNodeByPath(this TreeNode root, string separator, string path, bool ignoreRoot)
        {
            TreeNode result = null;

            // Builds each descendant's path with GetNodePath and returns the first one equal to
            // path, in GetAllNodes order, or null; root itself is never a candidate.
            var nodes = ControlUtility.GetAllNodes(root.Nodes);

            foreach (var node in nodes)
            {
                if (path == ControlUtility.GetNodePath(node, separator, ignoreRoot))
                {
                    result = node;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 지정된 노드의 경로 문자열을 주어진 구분자로 이어서 구합니다
        /// </summary>
        /// <param name="node"></param>
        /// <param name="separator"></param>
        public static string GetNodePath(TreeNode node, string separator, bool ignoreRoot)
        {
            // Walks up from node prepending each Text while levelCount counts down from
            // node.Level; ignoreRoot stops the walk before level 0. E.g. node B at level 2 under A
            // and top node R gives "R/A/B" with separator "/", or "A/B" with ignoreRoot.
            int levelCount = node.Level;
            int removeCount = ignoreRoot == true ? 1 : 0;

            List<string> names = new List<string>();
            for (var parent = node; levelCount >= removeCount && parent != null;
                parent = parent.Parent, levelCount--)
            {
                names.Insert(0, parent.Text);
            }

            return string.Join(separator, names);
        }

        /// <summary>
        /// 데이터그리드뷰에서 visible 상태를 저장해둠 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="grid"></param>
        public static void SaveVisibleState(string filePath, DataGridView grid)
        {
            if (grid == null)
            {
                return;
            }

            // One name and visibility pair per column is written as a JSON array; a write failure
            // is shown in a message box, not thrown.
            List<ColumnVisibleState> stateList = new List<ColumnVisibleState>();
            foreach (DataGridViewColumn col in grid.Columns)
            {
                stateList.Add(new ColumnVisibleState(col));
            }

            try
            {
                File.WriteAllText(filePath, JsonConvert.SerializeObject(stateList.ToArray()));
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 데이터그리드뷰에서 visible 상태를 복구 함 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="grid"></param>
        public static void LoadVisibleState(string filePath, DataGridView grid)
        {
            if (grid == null || File.Exists(filePath) == false)
            {
                return;
            }

            string json = File.ReadAllText(filePath);
            List<ColumnVisibleState> stateList = new List<ColumnVisibleState>();
            try
            { 
                // If deserializing fails the error is shown and the list stays empty, so no column
                // changes. Entries naming a column the grid lacks are skipped, and columns absent
                // from the file keep their current visibility.
                stateList.AddRange(JsonConvert.DeserializeObject<ColumnVisibleState[]>(json));
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            foreach(var state in stateList)
            {
                if (grid.Columns.Contains(state.ColumnName) == true)
                {
                    grid.Columns[state.ColumnName].Visible = state.Visible;
                }
            }
        }

        /// <summary>
        /// Shape of each JSON entry; the parameterless constructor lets Json.NET build instances
        /// when reading.
        /// </summary>
        private class ColumnVisibleState
        {
            public string ColumnName { get; set; } = string.Empty;
            public bool Visible { get; set; } = true;
            
            public ColumnVisibleState()
            {

            }

            public ColumnVisibleState(DataGridViewColumn col)
            {
                this.ColumnName = col.Name;
                this.Visible = col.Visible;
            }
        }
    }


}
