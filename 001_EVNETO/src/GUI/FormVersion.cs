using System;
using System.Diagnostics;
using System.Reflection;

namespace EVNETO.GUI
{
    /// <summary>
    /// バージョン情報
    /// </summary>
    public partial class FormVersion : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormVersion()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the version resource of the file this assembly was loaded from, so the labels
        /// match the file's properties rather than assembly attributes.
        /// </summary>
        private void FormVersion_Load(object sender, EventArgs e)
        {
            //アセンブリ情報
            var asm = Assembly.GetExecutingAssembly();
            //ファイルバージョン情報
            var fv = FileVersionInfo.GetVersionInfo(asm.Location);

            lblProduct.Text = fv.ProductName;
            lblVersion.Text = string.Format("製品バージョン {0}", fv.ProductVersion);
            lblFileVersion.Text = string.Format("ファイルバージョン {0}", fv.FileVersion);
            lblCopyright.Text = fv.LegalCopyright;
        }
    }
}
