namespace EVNETO.GUI
{
    /// <summary>
    /// 線番削除
    /// </summary>
    public partial class FormDeleteSenban : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormDeleteSenban()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 確定線番も削除するか
        /// </summary>
        /// <returns>true:確定線番も削除する</returns>
        public bool IsDeleteKakutei()
        {
            return chkDeleteKakutei.Checked;
        }
    }
}
