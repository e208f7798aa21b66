/*
 * A dialog for editing seven profile paths: three database files and four folders. On load, a new
 * ProfileIO is created and its pathItem values are copied into the path controls. On OK, the
 * edited text is assigned to a fresh ProfileIO's pathItem, and the three database paths are also
 * pushed to SystemManager. Cancel leaves both the profile and SystemManager untouched.
 */
using System;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;

namespace EVNETO.GUI
{
    /// <summary>
    /// 環境設定 システム（データベースとフォルダのパス）
    /// </summary>
    public partial class FormConfigSystem : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormConfigSystem()
        {
            InitializeComponent();
        }

        private void FormConfigSystem_Load(object sender, EventArgs e)
        {
            // 現在のプロファイルから読込む
            var profile = new ProfileIO();
            pathMaster.PathText = profile.pathItem.MasterDB;
            pathCatalog.PathText = profile.pathItem.CatalogDB;
            pathSpec.PathText = profile.pathItem.SpecDB;
            pathSymbol.PathText = profile.pathItem.Symbol;
            pathZuwaku.PathText = profile.pathItem.Zuwaku;
            pathSetten.PathText = profile.pathItem.Setten;
            pathPattern.PathText = profile.pathItem.Pattern;
        }

        /// <summary>
        /// Runs on OK before the dialog closes with DialogResult.OK.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // プロファイルへ書き戻す
            var profile = new ProfileIO();
            profile.pathItem.MasterDB = pathMaster.PathText;
            profile.pathItem.CatalogDB = pathCatalog.PathText;
            profile.pathItem.SpecDB = pathSpec.PathText;
            profile.pathItem.Symbol = pathSymbol.PathText;
            profile.pathItem.Zuwaku = pathZuwaku.PathText;
            profile.pathItem.Setten = pathSetten.PathText;
            profile.pathItem.Pattern = pathPattern.PathText;

            // 起動時に読込んだパスも更新する
            SystemManager.Instance.MasterDBPath = pathMaster.PathText;
            SystemManager.Instance.CatalogDBPath = pathCatalog.PathText;
            SystemManager.Instance.SpecDBPath = pathSpec.PathText;
        }
    }
}
