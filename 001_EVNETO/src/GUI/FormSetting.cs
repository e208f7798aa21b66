/*
 * A settings dialog whose controls are filled, read back, copied from existing projects or pages,
 * and exported or imported as XML by the BaseSetting object given to its constructor; the form
 * passes itself to it so those calls can use the public controls. The constructor opens a
 * connection to the master database in the shared SystemManager, and closing the form disconnects
 * it. On load, LoadForm fills the controls, and OK only closes the dialog when GetFormSetting
 * returns true. The browse handlers pick symbol, frame and form files, and show a PNG stored next
 * to a chosen DWG as a preview.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    public partial class FormSetting : FormBase
    {
        /// <summary>
        /// Assigned only by the BaseSetting constructor; every load, save, copy and XML handler
        /// below goes through it.
        /// </summary>
        private BaseSetting settingCtrl;

        /// <summary>
        /// Builds the controls only: settingCtrl stays unassigned and no master database connection
        /// is opened here.
        /// </summary>
        public FormSetting()
        {
            InitializeComponent();
        }

        public FormSetting(BaseSetting inCtrl)
        {
            InitializeComponent();

		    //プロジェクト属性定義・ページ属性定義CmbAttKind_SelectedIndexChangedイベントハンドラ登録
		    usrCtrlProjectAtt.CmbAttKind_SelectedIndexChanged += new UserCtrlAttribute.CmbAttKind_SelectedIndexChangedEventHandler(usrCtrlProjectAtt_cmbAttKind_SelectedIndexChanged);
		    // Both attribute controls raise their own kind-changed event, and each gets its own
		    // handler below, so project and page items are converted separately.
		    usrCtlPageAtt.CmbAttKind_SelectedIndexChanged += new UserCtrlAttribute.CmbAttKind_SelectedIndexChangedEventHandler(usrCtlPageAtt_CmbAttKind_SelectedIndexChanged);

            // The new connection replaces whatever MasterDB the singleton held;
            // FormSetting_FormClosed disconnects it, so the connection lasts as long as this
            // dialog.
            EVNETO.Common.IJEApp.SystemManager.Instance.MasterDB = new EVNETO.Common.SQLite.DBConnection(EVNETO.Common.IJEApp.SystemManager.Instance.MasterDBPath, true);
            settingCtrl = inCtrl;
        }

        private void FormSetting_Load(object sender, EventArgs e)
        {
            try
            {
                // The Internal rows and the spacing field of the location box are hidden before
                // LoadForm fills the values, so only the External terminal and connector fields
                // are in view.
                labelLocTE.Visible = false;
                labelLocTI.Visible = false;
                labelLocCE.Visible = false;
                labelLocCI.Visible = false;
                txtLocTI.Visible = false;
                txtLocCI.Visible = false;
                btnLocTI.Visible = false;
                btnLocCI.Visible = false;
                labelLocSpan.Visible = false;
                numLocSpan.Visible = false;

                // If LoadForm throws, the error is shown and the dialog stays open with whatever
                // values were set before the failure.
                settingCtrl.LoadForm(this);
                this.MinimumSize = new Size(300, 300);
            }
            catch (Exception ex)
            {
                EVNETO.Common.Interaction.Message.Error("画面の初期値取得に失敗しました。", ex);
            }
        }

        private void FormSetting_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs on every close, whether by OK, Cancel or the window's close box, and ends the
            // connection opened in the constructor.
            EVNETO.Common.IJEApp.SystemManager.Instance.MasterDB.Disconnect();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // btnOK has no DialogResult of its own, so the dialog closes only when
                // GetFormSetting accepts the values; if it returns false, the dialog stays open
                // for correction.
                if (settingCtrl.GetFormSetting(this))
                {
                    DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                EVNETO.Common.Interaction.Message.Error("画面の初期値取得に失敗しました。", ex);
                // Setting None after an exception keeps the modal dialog open.
                DialogResult = DialogResult.None;
            }
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {

        }

        private void chkExistPage_CheckedChanged(object sender, EventArgs e)
        {
            // Enabling the list loads the candidates through GetExistList; disabling it drops its
            // data source, so the list is rebuilt each time the box is ticked.
            cmbExistPage.Enabled = chkExistPage.Checked;
            if (cmbExistPage.Enabled)
            {
                settingCtrl.GetExistList(this);
            }
            else
            {
                cmbExistPage.DataSource = null;
            }
        }

        private void cmbExistPage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each new selection copies the chosen page's settings into the form through
            // SetFormSetting.
            settingCtrl.SetFormSetting(this);
        }

        private void chkExistProject_CheckedChanged(object sender, EventArgs e)
        {
            cmbExistProject.Enabled = chkExistProject.Checked;
            if (cmbExistProject.Enabled)
            {
                settingCtrl.GetExistList(this);
            }
            else
            {
                // The project list may be filled by binding or by adding items directly, and
                // WinForms refuses Items.Clear while a DataSource is set, so the branch clears it
                // in the matching way.
                if (cmbExistProject.DataSource != null)
                {
                    cmbExistProject.DataSource = null;
                }
                else
                {
                    cmbExistProject.Items.Clear();
                }
            }
        }

        private void cmbExistProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            settingCtrl.SetFormSetting(this);
        }

        private void btnSavePath_Click(object sender, EventArgs e)
        {
            // Seeds the browser with the current path; the text box changes only when the user
            // confirms with OK.
            folderBrowser.SelectedPath = txtSavePath.Text;
            if (folderBrowser.ShowDialog(this) == DialogResult.OK)
            {
                txtSavePath.Text = folderBrowser.SelectedPath;
            }
        }

        /// <summary>
        /// The terminal buttons and both cable buttons validate the file as a terminal symbol,
        /// while the two connector buttons validate it as a connector symbol.
        /// </summary>
        private void btnLocTE_Click(object sender, EventArgs e)
        {
            ShowSelectSymbol(txtLocTE, EVNETO.PageObject.LocBoxBoundarySymbolManager.SymbolTypeTanshi);
        }

        private void btnLocTI_Click(object sender, EventArgs e)
        {
            ShowSelectSymbol(txtLocTI, EVNETO.PageObject.LocBoxBoundarySymbolManager.SymbolTypeTanshi);
        }

        private void btnLocCE_Click(object sender, EventArgs e)
        {
            ShowSelectSymbol(txtLocCE, EVNETO.PageObject.LocBoxBoundarySymbolManager.SymbolTypeConnector);
        }

        private void btnLocCI_Click(object sender, EventArgs e)
        {
            ShowSelectSymbol(txtLocCI, EVNETO.PageObject.LocBoxBoundarySymbolManager.SymbolTypeConnector);
        }

        private void btnCabT_Click(object sender, EventArgs e)
        {
            ShowSelectSymbol(txtCableExternal, EVNETO.PageObject.LocBoxBoundarySymbolManager.SymbolTypeTanshi);
        }

        private void CableInternal_Click(object sender, EventArgs e)
        {
            ShowSelectSymbol(txtCableInternal, EVNETO.PageObject.LocBoxBoundarySymbolManager.SymbolTypeTanshi);
        }

        private void ShowSelectSymbol(TextBox txt, string symbolType)
        {
            // Holds the message that ValidateSymbolFile writes when it rejects a file.
            string errorText;
            // An empty box starts the dialog in the profile's symbol folder with no file name;
            // otherwise SeedFileDialog starts it from the current path.
            if (string.IsNullOrEmpty(txt.Text))
            {
                EVNETO.Common.Ini.ProfileIO pIO = new EVNETO.Common.Ini.ProfileIO(null);
                selectLocPath.InitialDirectory = pIO.pathItem.Symbol;
                selectLocPath.FileName = "";
            }
            else
            {
                EVNETO.Common.Utility.ControlUtility.SeedFileDialog(selectLocPath, txt.Text);
            }
            if (selectLocPath.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            errorText = string.Empty;
            // A rejected file is reported and the text box keeps its old value.
            if (!EVNETO.PageObject.LocBoxBoundarySymbolManager.ValidateSymbolFile(selectLocPath.FileName, symbolType, ref errorText))
            {
                EVNETO.Common.Interaction.Message.Error(errorText);
                return;
            }
            txt.Text = selectLocPath.FileName;
            // Replace is case-sensitive and changes every ".dwg" in the path, e.g. C:\sym\T1.dwg
            // becomes C:\sym\T1.png, while an upper-case .DWG extension is left as is.
            string pngPath = txt.Text.Replace(".dwg", ".png");
            if (System.IO.File.Exists(pngPath))
            {
                // When no PNG exists, the previous preview image stays in the picture box.
                pictureBoxLoc.ImageLocation = pngPath;
            }
        }

        private void txtLoc_Click(object sender, EventArgs e)
        {
            // Shared by the four location-box text boxes and the two cable-terminal text boxes;
            // clicking any of them shows its PNG preview.
            TextBox txt = (TextBox)sender;
            string pngPath = txt.Text.Replace(".dwg", ".png");
            if (System.IO.File.Exists(pngPath))
            {
                pictureBoxLoc.ImageLocation = pngPath;
            }
        }

        private void btnZuwaku_Click(object sender, EventArgs e)
        {

            //ファイル管理規定取得
            EVNETO.Common.Ini.IniFile iniF = new EVNETO.Common.Ini.IniFile(EVNETO.Common.Ini.IniFile.FileKind.User);

            // pIO supplies the frame folder, and the factory's dialog opens there with a "\*"
            // pattern; an empty name means the user cancelled.
            EVNETO.Common.Ini.ProfileIO pIO = new EVNETO.Common.Ini.ProfileIO(null);
            EVNETO.Command.Helper.ZuwakuFactory zwFactory = new EVNETO.Command.Helper.ZuwakuFactory();

            string fName = zwFactory.OpenFileDialog(pIO.pathItem.Zuwaku + @"\*");
            if (string.IsNullOrEmpty(fName))
            {
                return;
            }

            string errorMessage;
            // A file is accepted only if ZuwakuFactory can read it into frame info; otherwise its
            // error message is shown and the text box is left unchanged.
            EVNETO.PageObject.ZuwakuInfo zwInfo = zwFactory.Read(fName, out errorMessage);
            if (zwInfo == null)
            {
                EVNETO.Common.Interaction.Message.Error(errorMessage);
                return;
            }
            txtZuwaku.Text = fName;
            // Remembers the chosen frame in the user ini file, under the form's Name as section
            // and the text box's Name as key.
            iniF.SetValue(this.Name, txtZuwaku.Name, txtZuwaku.Text);
        }

        private void lstLoc_MouseClick(object sender, MouseEventArgs e)
        {
            // SelectedIndex is -1 when the click hits no entry, and txtLoc is then left unchanged;
            // otherwise the clicked entry, such as "MC", replaces txtLoc.
            if (lstLoc.SelectedIndex == -1)
            {
                return;
            }
            txtLoc.Text = lstLoc.Text;
        }

        private void btnBaseSettenFileName_Click(object sender, EventArgs e)
        {
            // Uses the same dialog and seeding as the symbol buttons, but starts in the profile's
            // contact-table folder and does no validation of the chosen file.
            if (string.IsNullOrEmpty(txtBaseSettenFileName.Text))
            {
                EVNETO.Common.Ini.ProfileIO pIO = new EVNETO.Common.Ini.ProfileIO(null);
                selectLocPath.InitialDirectory = pIO.pathItem.Setten;
                selectLocPath.FileName = "";
            }
            else
            {
                EVNETO.Common.Utility.ControlUtility.SeedFileDialog(selectLocPath, txtBaseSettenFileName.Text);
            }
            if (selectLocPath.ShowDialog(this) != DialogResult.OK) return;
            txtBaseSettenFileName.Text = selectLocPath.FileName;
        }

        /// <summary>
        /// エクスポートボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOutputXML_Click(object sender, EventArgs e)
        {
            // Exports only after the controls have been read back successfully, so the XML
            // reflects what is on screen.
            if (settingCtrl.GetFormSetting(this))
            {
                settingCtrl.ExportXML();
            }
        }

        /// <summary>
        /// インポートボタン押下時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonInputXML_Click(object sender, EventArgs e)
        {
            settingCtrl.ImportXML();
            // Reloads the controls so the imported settings show at once.
            settingCtrl.LoadForm(this);
        }

        /// <summary>
        /// XMLのインポート・エクスポートボタンを表示するか設定する
        /// </summary>
        /// <param name="visible"></param>
        public void visibleXmlButton(bool visible)
        {
            // Both buttons start hidden in the designer and show only when a caller passes true.
            buttonInputXML.Visible = visible;
            buttonOutputXML.Visible = visible;
        }

        ////=========================================================================================
        ////   Event Handler
        ////=========================================================================================
        #region Event Handler
        /// <summary>
        /// プロジェクト属性定義 : cmbAttKind_SelectedIndexChanged
        ///     cmbAttKindコントロールで、コンボボックスの選択値を変更した場合、
        ///     対を成すcmbAttItemコントロールのリストに、cmbAttKindコントロールで選択
        ///     された子アイテムのItemリストを設定します。
        /// </summary>
        private void usrCtrlProjectAtt_cmbAttKind_SelectedIndexChanged(
                             UserCtrlAttribute.CmbAttKind_SelectedIndexChangedEventArgs e)
        {

            //対を成すcmbAttItemコントロールへ渡すitemsを取得
            string[] items = e.items;                   //cmbAttItemコントロールへ渡す
            // A null or empty item list leaves the item combo unchanged.
            if (items == null || !items.Any())
            {
                return;
            }

            string[] parentItems = e.parentItems;

            //項目Value値調整処理を実行
            usrCtrlProjectAtt.ConvertItems(ref items, true);
        }

        /// <summary>
        /// ページ属性定義 : CmbAttKind_SelectedIndexChanged
        ///     CmbAttKindコントロールで、コンボボックスの選択値を変更した場合、
        ///     対を成すCmbAttItemコントロールのリストに、CmbAttKindコントロールで選択
        ///     された子アイテムのItemリストを設定します。
        /// </summary>
        /// <param name="e"></param>
        private void usrCtlPageAtt_CmbAttKind_SelectedIndexChanged(
                             UserCtrlAttribute.CmbAttKind_SelectedIndexChangedEventArgs e)
        {
            //対を成すcmbAttItemコントロールへ渡すitemsを取得
            string[] items = e.items;                   //cmbAttItemコントロールへ渡す
            if (items == null || !items.Any())
            {
                return;
            }

            string[] parentItems = e.parentItems;

            //項目Value値調整処理を実行
            usrCtlPageAtt.ConvertItems(ref items, false);
        }

        /// <summary>
        /// クロスリファレンス書式追加クリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdbXrefFormatAdd_Click(object sender, EventArgs e)
        {
            // With no item selected, the format text is left unchanged.
            if (comboBoxXrefFormatItem.SelectedItem == null)
            {
                return;
            }

            // 書式にコンボボックスの選択値を追加
            txtXrefFormat.Text = txtXrefFormat.Text + comboBoxXrefFormatItem.SelectedItem.ToString();
        }

        #endregion

        public enum ExecMode
        {
            New = 0,
            /// <summary>
            /// Takes the value 1, one after New.
            /// </summary>
            Edit
        }
    }
}
