/*
 * Shows attribute tags in a grid and turns each row into an AttributeField keyed by its
 * upper-cased tag. Load adds a row for each tag already in the drawing, DefaultValuesNeeded fills
 * in rows the user adds, and btnOK_Click rebuilds InsertAtts from the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EVNETO.Common.Attribute;

namespace EVNETO.GUI
{
    /// <summary>
    /// 接点表フォームの属性設定
    /// </summary>
    public partial class FormCreateSettenForm : FormBase
    {
        /// <summary>
        /// Never null after the constructor, so Load can loop over it without a check.
        /// </summary>
        private readonly List<string> _existTags;

        /// <summary>
        /// 配置（更新・削除）する属性。IsInsert=false の既存属性は削除される
        /// </summary>
        public Dictionary<string, AttributeField> InsertAtts { get; private set; } = new Dictionary<string, AttributeField>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="existTags">図面に既にある属性のタグ</param>
        public FormCreateSettenForm(List<string> existTags)
        {
            InitializeComponent();
            // A null argument gives an empty list, so the grid simply starts with no rows.
            _existTags = existTags ?? new List<string>();
        }

        private void FormCreateSettenForm_Load(object sender, EventArgs e)
        {
            // 既存の属性は配置済みとして表示
            foreach (string tag in _existTags)
            {
                // The values must follow the grid's column order: insert, visible, tag, prompt,
                // text, layer, style.
                gridAtt.Rows.Add(true, true, tag, "", "", "0", AttributeField.DefaultTextStyle);
            }
        }

        /// <summary>
        /// Gives rows the user types in the same defaults as the rows Load adds.
        /// </summary>
        private void gridAtt_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            e.Row.Cells[ClmInsert.Name].Value = true;
            e.Row.Cells[ClmVisible.Name].Value = true;
            e.Row.Cells[ClmLayer.Name].Value = "0";
            e.Row.Cells[ClmStyle.Name].Value = AttributeField.DefaultTextStyle;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Commits the cell still being edited, which would otherwise be read with its old
            // value.
            gridAtt.EndEdit();
            // A fresh dictionary drops results from any earlier OK click.
            InsertAtts = new Dictionary<string, AttributeField>();
            foreach (DataGridViewRow row in gridAtt.Rows)
            {
                if (row.IsNewRow)
                {
                    continue;
                }
                // Tags are upper-cased, so "a" and "A" map to one key and the later row wins.
                string tag = GetCell(row, ClmTag.Name).ToUpper();
                if (string.IsNullOrWhiteSpace(tag))
                {
                    continue;
                }
                var att = new AttributeField
                {
                    Tag = tag,
                    IsInsert = IsCheckOn(row, ClmInsert.Name),
                    IsDisplay = IsCheckOn(row, ClmVisible.Name),
                    Prompt = GetCell(row, ClmPrompt.Name),
                    TextString = GetCell(row, ClmTextString.Name),
                    Layer = GetCell(row, ClmLayer.Name),
                    TextStyle = GetCell(row, ClmStyle.Name),
                };
                InsertAtts[tag] = att;
            }
        }
    }
}
