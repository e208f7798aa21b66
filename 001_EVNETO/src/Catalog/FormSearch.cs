using System;
using System.Windows.Forms;

namespace EVNETO.Catalog
{
    /// <summary>
    /// 検索ダイアログ（モードレス）
    /// </summary>
    public partial class FormSearch : Form
    {
        /// <summary>
        /// 検索要求
        /// </summary>
        /// <param name="sender">検索ダイアログ</param>
        /// <param name="query">検索文字列</param>
        public delegate void SearchEventHandler(object sender, string query);

        /// <summary>
        /// 検索ボタン押下時に発生する
        /// </summary>
        public event SearchEventHandler Search;

        /// <summary>
        /// 検索対象のコントロール
        /// </summary>
        public DataGridView TargetControl { get; set; }

        /// <summary>
        /// 検索文字列
        /// </summary>
        public string Query
        {
            get { return txtQuery.Text; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormSearch()
        {
            InitializeComponent();
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            Search?.Invoke(this, Query);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
