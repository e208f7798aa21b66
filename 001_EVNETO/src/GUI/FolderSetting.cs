/*
 * Edits a FolderNode through the shared FormSetting dialog. LoadForm fills the form from the node,
 * disables groups that do not apply to folders, and removes the Page and Project tabs.
 * GetExistList binds existing folders to cmbExistProject, and SetFormSetting copies the style
 * settings of the folder picked there. GetFormSetting validates the name and writes all form
 * values into folderNode only when every check passes.
 */
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// フォルダ設定
    /// </summary>
    public class FolderSetting : BaseSetting
    {
        public FolderNode folderNode { get; set; }

        /// <summary>
        /// Edit mode locks the name box and skips the duplicate check.
        /// </summary>
        public FolderSetting(FolderNode node, FormSetting.ExecMode inMode)
        {
            folderNode = node;
            execMode = inMode;
        }

        public override void LoadForm(FormSetting form)
        {
            //フォーム
            form.Text = "フォルダ設定";
            form.txtFolderName.Text = folderNode.Name;
            form.txtFolderDiscript.Text = folderNode.Description;

            //スタイルタブ読み込み
            form.usrCtrlSenban.SetFormItem(folderNode.StyleLineNumber);
            SetStyleTab(form, folderNode);

            // Disabled after SetStyleTab, so the connection-point group shows its values but stays
            // read-only for folders.
            form.groupConPt.Enabled = false;

            form.txtBaseSettenFileName.Text = folderNode.StyleContactTable.DefaultFile;
            form.numDistX.Value = decimal.Parse(folderNode.StyleContactTable.SpaceX.ToString());
            form.numDistY.Value = decimal.Parse(folderNode.StyleContactTable.SpaceY.ToString());

            //記号表示欄
            SetStyleSymbol(form, folderNode);

            //フォルダ特有の設定を削除
            form.panelPage.Visible = false;
            form.usrCtrlSenban.UnVisibleCoutup();
            form.chkExistProject.Enabled = false;
            form.cmbExistProject.Enabled = false;
            form.groupBoxXref.Enabled = false;
            form.groupBoxLoc.Enabled = false;
            form.groupBoxWireStyle.Enabled = false;
            form.groupBoxChohyo.Enabled = false;
            form.groupContactTableAddress.Enabled = false;
            form.groupBoxCableTerminal.Enabled = false;
            form.groupBoxCableList.Enabled = false;

            // Page (2) is removed before Project (0) so the Page index is still valid; afterwards
            // the Folder tab comes first.
            form.tabControl.TabPages.RemoveAt((int)TabPageIndex.Page);
            form.tabControl.TabPages.RemoveAt((int)TabPageIndex.Project);

            if (execMode == FormSetting.ExecMode.Edit)
            {
                // The name is fixed in Edit mode, which is why GetFormSetting checks for
                // duplicates only in New mode.
                form.txtFolderName.Enabled = false;
            }

            form.txtFolderName.Focus();
        }

        public override bool GetFormSetting(FormSetting form)
        {
            // Checks run in this order: empty name, duplicate among the parent's children,
            // forbidden characters. The first failure shows its message and returns false before
            // folderNode is changed.
            if (string.IsNullOrEmpty(form.txtFolderName.Text))
            {
                Message.Error("設定タブ-名称を記入して下さい。");
                return false;
            }

            //重複チェック
            NodeId parentNodeId = folderNode.Id.Parent;
            if ((execMode == FormSetting.ExecMode.New) && SystemManager.Instance.ProjectTreeManager.IsContainChildNode(parentNodeId, form.txtFolderName.Text))
            {
                Message.Error("設定タブ-名称が重複しています。\n変更して下さい。");
                return false;
            }

            //ファイル名に利用できない文字チェック
            if (form.txtFolderName.Text.IndexOfAny(StringUtils.InvalidNodeNameChars) >= 0)
            {
                // Control characters are dropped from the listed set so the message shows only
                // printable characters.
                string allInvalChars = new string(StringUtils.InvalidNodeNameChars.Where(c => !char.IsControl(c)).ToArray());
                Message.Error("設定タブ-名称に使用禁止文字が使用されています。\n以下の文字は使用しないで下さい。\n" + allInvalChars);
                return false;
            }

            //ノードに値設定
            folderNode.Name = form.txtFolderName.Text;
            folderNode.Description = form.txtFolderDiscript.Text;
            folderNode.StyleLineNumber = form.usrCtrlSenban.GetFormItem();
            GetStyleTab(form, ref folderNode.StyleType);
            folderNode.StyleContactTable.DefaultFile = form.txtBaseSettenFileName.Text;
            // These parse the controls' text; non-numeric text throws here instead of returning
            // false.
            folderNode.StyleContactTable.SpaceX = double.Parse(form.numDistX.Text);
            folderNode.StyleContactTable.SpaceY = double.Parse(form.numDistY.Text);
            GetStyleSymbol(form, ref folderNode.StyleSymbol);
            return true;
        }

        public override void GetExistList(FormSetting form)
        {
            // The picker shows each row's NodeName column, and SetFormSetting later reads that
            // displayed text to look the folder up by name.
            form.cmbExistProject.DisplayMember = "NodeName";
            form.cmbExistProject.DataSource = SystemManager.Instance.ProjectTreeManager.GetExistDataTable(NodeId.NodeObjectType.Folder, true);
        }

        public override void SetFormSetting(FormSetting form)
        {
            // An empty selection leaves the form untouched, and a name that does not resolve to a
            // FolderNode is reported. The folder name itself is never copied.
            string str = form.cmbExistProject.Text;

            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            ProjectTreeManager manager = SystemManager.Instance.ProjectTreeManager;

            FolderNode sourceFolder = manager.GetNodeFromName(NodeId.NodeObjectType.Folder, str, true) as FolderNode;

            if (sourceFolder == null)
            {
                Message.Error("フォルダ情報取得に失敗しました。");
                return;
            }

            form.txtFolderDiscript.Text = sourceFolder.Description;
            //スタイルタブ読み込み
            form.usrCtrlSenban.SetFormItem(sourceFolder.StyleLineNumber);
            SetStyleTab(form, sourceFolder);
            form.groupConPt.Enabled = false;
            form.txtBaseSettenFileName.Text = folderNode.StyleContactTable.DefaultFile;
            form.numDistX.Value = decimal.Parse(folderNode.StyleContactTable.SpaceX.ToString());
            form.numDistY.Value = decimal.Parse(folderNode.StyleContactTable.SpaceY.ToString());
            form.chkTopped.Checked = folderNode.StyleSymbol.Topped;
        }
    }
}
