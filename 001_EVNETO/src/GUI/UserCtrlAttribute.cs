/*
 * Lets the user pick a base attribute and an attribute entry from the M_Attribute master table and
 * edit that entry's values in a grid. AttributeLoad stores the category and the AttributeInfo,
 * then fills cmbBaseName. A base selection refills cmbAttName with entries of that category and
 * BaseID. An entry selection rebuilds the grid from the entry's prompt fields, fills values from
 * the stored AttributeInfo and raises CmbAttKind_SelectedIndexChanged. GetAttributeInfo and
 * SetAttributeInfo copy between the controls and an AttributeInfo by grid row position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.Interaction;
using EVNETO.Command.Helper;
using EVNETO.Common.SQLite;
using EVNETO.Common.IJEApp;
using SystemManager = EVNETO.Common.IJEApp.SystemManager;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    public partial class UserCtrlAttribute : UserControl
    {
        private string _category;

        private AttributeInfo _info;

        private string[] _parentItems;
        /// <summary>
        /// True until the first entry selection, so SetParentItems queries the parent prompts once
        /// and later selections reuse _parentItems.
        /// </summary>
        private bool bInit = true;

        public delegate void CmbAttKind_SelectedIndexChangedEventHandler(CmbAttKind_SelectedIndexChangedEventArgs e);

        public event CmbAttKind_SelectedIndexChangedEventHandler CmbAttKind_SelectedIndexChanged;

        public class CmbAttKind_SelectedIndexChangedEventArgs : EventArgs
        {
            public string[] items;
            public string[] parentItems;
        }

        public UserCtrlAttribute()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A baseId of -1 lists every Prompt row. Any other value lists only that BaseID, and falls
        /// back to every row when it matches none; for example, baseId 7 with no rows shows all
        /// base attributes.
        /// </summary>
        public void AttributeLoad(string kindCode, AttributeInfo info, long baseId = -1)
        {
            _category = kindCode;

            _info = info;

            string query;

            if (baseId == -1)
            {
                query = "SELECT InfoName, BaseID FROM M_Attribute WHERE Category = 'Prompt';";
            }
            else
            {
                query = "SELECT InfoName, BaseID FROM M_Attribute WHERE Category = 'Prompt' AND BaseID = " + baseId + ";";
            }

            var dt = SystemManager.Instance.MasterDB.Execute(query);

            if (baseId != -1 && dt.Rows.Count == 0)
            {
                query = "SELECT InfoName, BaseID FROM M_Attribute WHERE Category = 'Prompt';";

                dt = SystemManager.Instance.MasterDB.Execute(query);
            }

            // Binding can move the selection and start the refill chain of both combo boxes, so
            // _category and _info are assigned before this.
            cmbBaseName.DataSource = new BindingSource(dt, null);
        }

        /// <summary>
        /// BaseID and InfoID are overwritten only when a selection exists. Grid row i goes to
        /// InfoList slot i, hidden rows as "", so positions match SetAttributeValue.
        /// </summary>
        public void GetAttributeInfo(ref AttributeInfo info)
        {
            if (cmbBaseName.SelectedValue != null)
            {
                info.BaseID = (long)cmbBaseName.SelectedValue;
            }

            if (cmbAttName.SelectedValue != null)
            {
                info.InfoID = (long)cmbAttName.SelectedValue;
            }

            info.InfoName = cmbAttName.Text;

            // Fixed 50 slots; slots past the grid's row count stay null.
            var infoList = new string[50];

            for (int i = 0; i < gridAtt.Rows.Count; i++)
            {
                var value = "";

                if (gridAtt[ClmValue.Name, i].Value != null)
                {
                    value = gridAtt[ClmValue.Name, i].Value.ToString();
                }
                
                infoList[i] = value;
            }

            info.InfoList = infoList.ToList();
        }

        public void SetAttributeInfo(AttributeInfo info)
        {
            // An empty InfoName leaves the controls as they are.
            if (string.IsNullOrEmpty(info.InfoName))
            {
                return;
            }

            var dt = cmbBaseName.DataSource as DataTable;

            // Selecting the base refills the entry list; setting Text then picks the entry by
            // name, which rebuilds the grid before the values are written.
            cmbBaseName.SelectedValue = info.BaseID;
            cmbAttName.Text = info.InfoName;

            SetAttributeValue(info);
        }

        /// <summary>
        /// Writes values by position only into rows with a non-empty prompt. A short InfoList
        /// leaves later rows as "": with two items, row index 2 gets "".
        /// </summary>
        private void SetAttributeValue(AttributeInfo info)
        {
            for (int i = 0; i < gridAtt.Rows.Count; i++)
            {
                if (!string.IsNullOrEmpty(gridAtt[ClmPrompt.Name, i].Value.ToString()))
                {
                    string value = "";

                    if (info.InfoList.Count > i)
                    {
                        value = info.InfoList[i];
                    }

                    gridAtt[ClmValue.Name, i].Value = value;
                }
            }
        }

        private void cmbBaseName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entries for the current category under the selected BaseID.
            var query = string.Format("SELECT InfoName, InfoID FROM M_Attribute WHERE Category = '{0}' AND BaseID = {1};", EscapeSql(_category), cmbBaseName.SelectedValue);
            var dt = SystemManager.Instance.MasterDB.Execute(query);

            cmbAttName.DataSource = new BindingSource(dt, null);
        }

        private void cmbAttKind_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                gridAtt.Rows.Clear();

                List<string> itemList = new List<string>();

                //列範囲をデータベースから取得して、必要な分だけ作成
                if (bInit == true)
                {
                    bInit = false;
                    SetParentItems(_category);
                }

                // Reads the prompt columns of the chosen entry; the first matching row supplies
                // the prompts.
                var query = string.Format("SELECT {0} FROM M_Attribute WHERE Category = '{1}' AND BaseID = {2} AND InfoName = '{3}';",
                                     SQLCreater.InfoFields(AppConstants.Attribute.FieldCount), EscapeSql(_category), cmbBaseName.SelectedValue, EscapeSql(cmbAttName.Text));

                var dt = SystemManager.Instance.MasterDB.Execute(query);

                if (dt.Rows.Count <= 0)
                {
                    return;
                }

                // Each column becomes one row numbered i + 1. Empty prompts stay as hidden rows so
                // row index keeps matching the InfoList index, and Rows[i] is the row just added
                // because the grid was cleared above.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var prompt = dt.Rows[0][i].ToString();

                    gridAtt.Rows.Add(new object[] { i + 1, prompt });

                    if (string.IsNullOrEmpty(prompt))
                    {
                        gridAtt.Rows[i].Visible = false;
                    }
                    else
                    {
                        itemList.Add(prompt);
                    }
                }

                // Values come from the AttributeInfo stored by AttributeLoad.
                SetAttributeValue(_info);

                CmbAttKind_SelectedIndexChangedEventArgs a = new CmbAttKind_SelectedIndexChangedEventArgs();

                a.items = itemList.ToArray();
                a.parentItems = _parentItems;

                // Listeners get the visible prompts and, for PAGE, the parent prompts; otherwise
                // parentItems is whatever _parentItems holds.
                CmbAttKind_SelectedIndexChanged(a);
            }
            catch (Exception err)
            {
                Message.Error(err);
            }
        }

        /// <summary>
        /// Only PAGE has parents: it collects the non-empty prompts of the PROJECT entry with the
        /// same BaseID and entry name, then converts them with bProj true.
        /// </summary>
        private void SetParentItems(string kindCode)
        {
            if (!kindCode.Equals("PAGE")) return;

            try
            {
                //列範囲をデータベースから取得して、必要な分だけ作成
                var itemList = new List<string>();
                var query = string.Format("SELECT {0} FROM M_Attribute WHERE Category = '{1}' AND BaseID = {2} AND InfoName = '{3}';",
                                     SQLCreater.InfoFields(AppConstants.Attribute.FieldCount), "PROJECT", cmbBaseName.SelectedValue, EscapeSql(cmbAttName.Text));

                var dt = SystemManager.Instance.MasterDB.Execute(query);

                // No PROJECT match leaves _parentItems unchanged.
                if (dt.Rows.Count <= 0) return;

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var prompt = dt.Rows[0][i].ToString();

                    if (!string.IsNullOrEmpty(prompt))
                    {
                        itemList.Add(prompt);
                    }
                }

                _parentItems = itemList.ToArray();
                ConvertItems(ref _parentItems, true);

            }
            catch (Exception err)
            {
                Message.Error(err);
            }
        }

        /// <summary>
        /// Converts each element in place through WireNoUtils.ConvertItem; a null or empty array is
        /// returned untouched.
        /// </summary>
        public void ConvertItems(ref string[] items, bool bProj)
        {
            if (items == null || !items.Any()) return;
            for(int i = 0; i < items.Length; i++)
            {
                WireNoUtils.ConvertItem(ref items[i], bProj);
            }
        }

        /// <summary>
        /// Doubles single quotes so text can sit inside a quoted SQL literal, for example a'b
        /// becomes a''b; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
