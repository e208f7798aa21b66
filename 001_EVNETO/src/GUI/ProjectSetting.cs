/*
 * Edits a ProjectNode through the shared FormSetting dialog, including the folder the project is
 * saved in. LoadForm fills the project panel and style tabs, restores the last save directory from
 * the user ini file and shows the XML buttons. GetExistList offers the projects listed in the ini
 * file's ProjectList section plus a browse entry. Choosing the browse entry opens a file dialog
 * and adds the chosen database to a list kept for the life of this object. SetFormSetting loads
 * the chosen project by path and copies its settings, and GetFormSetting validates the name and
 * save path before writing the project back.
 */
using EVNETO.Common;
using EVNETO.Common.Ini;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.ProjectObject;
using EVNETO.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// 空のプロジェクトを読み込ませスタイルを適用させる
    /// </summary>
    public class ProjectSetting : BaseSetting
    {
        public ProjectNode projectNode { get; set; }

        public ProjectSetting(ProjectNode node, FormSetting.ExecMode inMode)
        {
            projectNode = node;
            execMode = inMode;
        }

        public override void LoadForm(FormSetting form)
        {
            form.Text = "プロジェクト設定";

            form.panelPage.Visible = false;
            form.usrCtrlSenban.UnVisibleCoutup();

            form.cmbStandard.DisplayMember = "StandardName";
            form.cmbStandard.DataSource = SystemManager.Instance.MasterDB.Execute(SQLCreater.StandardList());

            form.txtProjectName.Text = projectNode.Name;
            IniFile ini = new IniFile(IniFile.FileKind.User);

            // A project without a folder falls back to the last save directory. Otherwise the
            // parent of the project folder is shown, because GetFormSetting builds Folder as save
            // path plus name: D:\Proj\Plant shows D:\Proj.
            if (string.IsNullOrEmpty(projectNode.Folder))
            {
                form.txtSavePath.Text = ini.GetValue(form.GetType().Name, "SavePath", "");
            }
            else
            {
                form.txtSavePath.Text = Path.GetDirectoryName(projectNode.Folder);
            }
            form.txtProjectDiscript.Text = projectNode.Description;
            form.cmbStandard.Text = projectNode.Standard;
            form.usrCtrlProjectAtt.AttributeLoad("PROJECT", projectNode.Info, projectNode.Info.BaseID);

            //スタイルタブ読み込み
            form.usrCtrlSenban.SetFormItem(projectNode.StyleLineNumber);
            SetStyleTab(form, projectNode);
            if (execMode == FormSetting.ExecMode.Edit)
            {
                form.txtProjectName.Enabled = false;

                form.lblComment.Visible = true;
            }
            form.txtBaseSettenFileName.Text = projectNode.StyleContactTable.DefaultFile;
            form.numDistX.Value = decimal.Parse(projectNode.StyleContactTable.SpaceX.ToString());
            form.numDistY.Value = decimal.Parse(projectNode.StyleContactTable.SpaceY.ToString());

            //記号表示欄
            SetStyleSymbol(form, projectNode);

            //プロジェクト特有の設定を削除
            if (form.tabControl.TabPages.Count > 5)
            {
                form.tabControl.TabPages.RemoveAt((int)TabPageIndex.Page);
                form.tabControl.TabPages.RemoveAt((int)TabPageIndex.Folder);
            }

            form.txtProjectName.Focus();

            //テキストボックスのXMLボタンの表示
            form.visibleXmlButton(true);
        }

        public override bool GetFormSetting(FormSetting form)
        {
            // Checks run in this order and stop at the first failure, before projectNode changes;
            // the two existence checks apply only to new projects.
            if (string.IsNullOrEmpty(form.txtProjectName.Text))
            {
                Message.Error("設定タブ-名称を記入して下さい。");
                return false;
            }

            if (string.IsNullOrEmpty(form.txtSavePath.Text))
            {
                Message.Error("設定タブ-図面保存先を記入して下さい。");
                return false;
            }

            //ファイル名に利用できない文字チェック
            if (form.txtProjectName.Text.IndexOfAny(StringUtils.InvalidNodeNameChars) >= 0)
            {
                string allInvalChars = new string(StringUtils.InvalidNodeNameChars.Where(c => !char.IsControl(c)).ToArray());
                Message.Error("設定タブ-名称に使用禁止文字が使用されています。\n以下の文字は使用しないで下さい。\n" + allInvalChars);
                return false;
            }

            //ネットワーク上の重複チェック
            if (execMode == FormSetting.ExecMode.New && Directory.Exists(Path.Combine(form.txtSavePath.Text, form.txtProjectName.Text)))
            {
                Message.Error("同名のプロジェクトが既に存在しています。\n名称を変更して実行してください。");
                return false;
            }

            //プロジェクトツリー上の重複チェック
            if (execMode == FormSetting.ExecMode.New && SystemManager.Instance.ProjectTreeManager.IsContainProject(form.txtProjectName.Text))
            {
                Message.Error("設定タブ-名称が重複しています。\n変更して下さい。");
                return false;
            }

            //ノードに値設定
            projectNode.Name = form.txtProjectName.Text;
            // The save path D:\Proj with the name Plant gives D:\Proj\Plant; LoadForm reverses
            // this with GetDirectoryName.
            projectNode.Folder = Path.Combine(form.txtSavePath.Text, form.txtProjectName.Text);
            projectNode.Standard = form.cmbStandard.Text;
            form.usrCtrlProjectAtt.GetAttributeInfo(ref projectNode.Info);
            projectNode.Description = form.txtProjectDiscript.Text;

            // Saved under the form type's short name, the same key LoadForm reads, so the next new
            // project starts in this directory.
            IniFile ini = new IniFile(IniFile.FileKind.User);
            ini.SetValue(form.GetType().Name, "SavePath", form.txtSavePath.Text);

            projectNode.StyleLineNumber = form.usrCtrlSenban.GetFormItem();
            GetStyleTab(form, ref projectNode.StyleType);
            projectNode.StyleContactTable.DefaultFile = form.txtBaseSettenFileName.Text;
            projectNode.StyleContactTable.SpaceX = double.Parse(form.numDistX.Text);
            projectNode.StyleContactTable.SpaceY = double.Parse(form.numDistY.Text);
            GetStyleSymbol(form, ref projectNode.StyleSymbol);
            return true;
        }

        /// <summary>
        /// Items for the source-project picker, each a display name paired with a database path,
        /// ending with a browse entry whose path is null. The list is built once and grows when the
        /// user browses to a new file.
        /// </summary>
        private List<KeyValuePair<string, string>> _sourceProjectDict = null;

        /// <summary>
        /// True while the picker is rebound, so a SetFormSetting call made during the rebind
        /// returns at once.
        /// </summary>
        private bool _updatingSource = false;

        public override void GetExistList(FormSetting form)
        {
            if (_sourceProjectDict == null)
            {
                IniFile ini = new IniFile(IniFile.FileKind.User);
                var keyList = ini.GetKeyList("ProjectList");
                Dictionary<string, string> projDict = new Dictionary<string, string>();
                foreach (var key in keyList)
                {
                    // 存在しないシンボルをロードしてエラー落ちする対策。
                    var path = ini.GetValue("ProjectList", key, "");
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        projDict[key] = path;
                    }
                }
                // The browse entry is added after every ini entry with a null path; the dialog
                // handler inserts new files just before it.
                projDict["(参照)"] = null;
                _sourceProjectDict = projDict.ToList();
            }

            // Clearing DataSource first lets both members be set before binding again. Key is
            // displayed, and Value, the path, becomes SelectedValue.
            form.cmbExistProject.DataSource = null;
            form.cmbExistProject.DisplayMember = "Key";
            form.cmbExistProject.ValueMember = "Value";
            form.cmbExistProject.DataSource = _sourceProjectDict;

            // Removing before adding keeps exactly one handler attached however often GetExistList
            // runs.
            form.cmbExistProject.SelectionChangeCommitted -= cmbExistProject_SelectedValueChanged;
            form.cmbExistProject.SelectionChangeCommitted += cmbExistProject_SelectedValueChanged;
        }

        private void cmbExistProject_SelectedValueChanged(object sender, EventArgs e)
        {
            var cmb = sender as ComboBox;
            if (cmb == null || _sourceProjectDict == null)
            {
                return;
            }
            // A non-null value is a real project path and is left alone here; only the null browse
            // entry goes on to the dialog.
            var val = cmb.SelectedValue;
            if (val != null)
            {
                return;
            }

            string path = null;
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "sqlite3ファイル|*.sqlite3";
                if (dlg.ShowDialog(cmb.TopLevelControl) != DialogResult.OK)
                {
                    // Cancelling returns the picker to the first item.
                    cmb.SelectedIndex = 0;
                    return;
                }
                path = dlg.FileName;
            }

            // A path already in the list is selected instead of being added again.
            int idx = _sourceProjectDict.FindIndex(kv => kv.Value == path);
            if (idx > 0)
            {
                cmb.SelectedIndex = idx;
                return;
            }

            string basename = Path.GetFileNameWithoutExtension(path);
            // Only files named "EVNETO_<name>.sqlite3" are accepted, and names ending in "_temp"
            // are refused. For example "EVNETO_Plant.sqlite3" is shown as "Plant".
            if (!basename.StartsWith("EVNETO_") || basename.EndsWith("_temp"))
            {
                MessageBox.Show("");
                return;
            }
            basename = basename.Substring("EVNETO_".Length);
            // The new entry goes just before the browse entry, which stays last. For example, [A,
            // B, (参照)] becomes [A, B, New, (参照)], and Count - 2 = 2 then selects New.
            _sourceProjectDict.Insert(_sourceProjectDict.Count - 1, new KeyValuePair<string, string>(basename, path));
            // The selection is set only after the flag is cleared, so any SetFormSetting call
            // during the rebind itself does nothing.
            _updatingSource = true;
            cmb.DataSource = null;
            cmb.DisplayMember = "Key";
            cmb.ValueMember = "Value";
            cmb.DataSource = _sourceProjectDict;
            _updatingSource = false;
            cmb.SelectedIndex = _sourceProjectDict.Count - 2;
        }

        public override void SetFormSetting(FormSetting form)
        {
            if (_updatingSource)
            {
                return;
            }
            // SelectedValue is the chosen entry's database path; the browse entry's null path
            // leaves the form untouched.
            object valObj = form.cmbExistProject.SelectedValue;
            if (valObj == null)
            {
                return;
            }
            var sourcePath = valObj.ToString();

            // The source project is loaded from that path. Its name is not copied, only its save
            // directory, standard, description, attributes and styles.
            ProjectNode sourceProj = SystemManager.Instance.ProjectTreeManager.GetPathProject(sourcePath);
            if (sourceProj == null)
            {
                Message.Error("プロジェクトDBからプロジェクト情報取得に失敗しました。");
                return;
            }

            // The save directory is taken from the source only when it has a folder; otherwise the
            // current one stays.
            if (!string.IsNullOrEmpty(sourceProj.Folder))
            {
                form.txtSavePath.Text = Path.GetDirectoryName(sourceProj.Folder);
            }
            form.cmbStandard.Text = sourceProj.Standard;
            form.txtProjectDiscript.Text = sourceProj.Description;
            form.usrCtrlProjectAtt.SetAttributeInfo(sourceProj.Info);

            form.usrCtrlSenban.SetFormItem(sourceProj.StyleLineNumber);
            SetStyleTab(form, sourceProj);
            form.txtBaseSettenFileName.Text = sourceProj.StyleContactTable.DefaultFile;
            form.numDistX.Value = decimal.Parse(sourceProj.StyleContactTable.SpaceX.ToString());
            form.numDistY.Value = decimal.Parse(sourceProj.StyleContactTable.SpaceY.ToString());
            form.chkTopped.Checked = sourceProj.StyleSymbol.Topped;
        }

        /// <summary>
        /// Writes projectNode's settings to XML through ProjectSettingFileIO; ImportXML reads them
        /// back into the same node.
        /// </summary>
        public override void ExportXML()
        {
            //ファイル作成
            ProjectSettingFileIO.ExportProjectSettingXML(projectNode);
        }

        public override void ImportXML()
        {
            //ファイル読込
            ProjectSettingFileIO.ImportProjectSettingXML(projectNode);
        }
    }
}
