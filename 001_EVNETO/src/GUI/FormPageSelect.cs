/*
 * A dialog that offers pages as checkable items. The Pages setter fills the list with name/id
 * pairs, and SelectedPages maps the checked pairs back to their NodeId values.
 */
using System.Collections.Generic;
using System.Linq;
using EVNETO.ProjectObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 図面（ページ）選択
    /// </summary>
    public partial class FormPageSelect : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormPageSelect()
        {
            InitializeComponent();
            // The list shows each pair's Key, which is the page name.
            lstPages.DisplayMember = "Key";
        }

        /// <summary>
        /// 選択候補のページ
        /// </summary>
        public IEnumerable<NodeId> Pages
        {
            set
            {
                // Clearing first means each assignment replaces the candidates instead of
                // appending to them.
                lstPages.Items.Clear();
                foreach (NodeId id in value)
                {
                    lstPages.Items.Add(new KeyValuePair<string, NodeId>(id.Name, id));
                }
            }
        }

        /// <summary>
        /// チェックしたページ
        /// </summary>
        public IEnumerable<NodeId> SelectedPages
        {
            // ToList takes a snapshot, so checking items later does not change a result that was
            // already returned.
            get { return lstPages.CheckedItems.Cast<KeyValuePair<string, NodeId>>().Select(item => item.Value).ToList(); }
        }
    }
}
