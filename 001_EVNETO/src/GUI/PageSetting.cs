/*
 * Edits a PageNode through the shared FormSetting dialog. LoadForm fills the page panel, the
 * location and drawing-kind lists and the style tabs, and removes the Folder and Project tabs. In
 * New mode LoadForm also proposes a drawing-frame path, falling back to the one remembered in the
 * user ini file. GetFormSetting applies the optional name suffix, checks the name against the tree
 * and existing DWG files, and checks the frame file. It then writes the form into pageNode and
 * remembers the frame path. GetExistList and SetFormSetting copy settings from another page picked
 * by name.
 */
using EVNETO.Common;
using EVNETO.Common.Ini;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.Config;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace EVNETO.GUI
{
    /// <summary>
    /// ページ設定
    /// </summary>
    public class PageSetting : BaseSetting
    {
        public PageNode pageNode { get; set; }

        /// <summary>
        /// tail is an optional suffix that GetFormSetting appends to the entered page name; the
        /// default empty string adds nothing.
        /// </summary>
        public PageSetting(PageNode node, FormSetting.ExecMode inMode, string tail = "")
        {
            pageNode = node;
            execMode = inMode;
            this.tail = tail;
        }

        public override void LoadForm(FormSetting form)
        {
            //フォーム
            form.Text = "ページ設定";
            form.usrCtrlSenban.UnVisibleCoutup();

            form.groupBoxLoc.Enabled = false;
            form.groupBoxWireStyle.Enabled = false;
            form.groupBoxChohyo.Enabled = false;

            // The page number box is read-only, yet GetFormSetting still copies its value back, so
            // PageNumber keeps the loaded value.
            form.numPageNo.Enabled = false;

            form.lstLoc.DisplayMember = "LocationNo";
            // Locations come from the current work database and are shown by their LocationNo
            // column.
            form.lstLoc.DataSource = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Execute(SQLCreater.LocationList(-1));

            form.txtPageName.Text = pageNode.Name;
            form.numScale1.Value = (decimal)pageNode.ScaleNumerator;
            form.numScale2.Value = (decimal)pageNode.ScaleDenominator;
            form.numPageNo.Value = (decimal)pageNode.PageNumber;
            form.txtPageDiscript.Text = pageNode.Description;
            form.txtLoc.Text = pageNode.Location;
            form.usrCtlPageAtt.AttributeLoad("PAGE", pageNode.Info, pageNode.Info.BaseID);
            // 図面種別
            form.cmbPageKind.DataSource = SystemManager.Instance.MasterDB.Execute(SQLCreater.DrawingKindList());
            // A KindID of -1 is skipped, leaving the combo on its default selection.
            if (pageNode.KindID != -1)
            {
                form.cmbPageKind.SelectedValue = pageNode.KindID;
            }

            if (execMode == FormSetting.ExecMode.New)
            {
                IniFile ini = new IniFile(IniFile.FileKind.User);
                
                //図面枠
                string path = pageNode.ZuwakuPath;
                //図面枠パスがない場合はIniからテンプレートを読込む
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    path = ini.GetValue(form.GetType().FullName, form.txtZuwaku.Name, "");
                }
                form.txtZuwaku.Text = path;
                if (string.IsNullOrEmpty(form.txtZuwaku.Text))
                {
                    // When nothing was found, an entry under an older section name is carried
                    // over: a form named X.GUI.FormSetting is looked up as X.Form.FormSetting. Its
                    // value is then written into the current section so later lookups find it
                    // directly.
                    string oldSection = form.GetType().FullName.Replace(".GUI.", ".Form.");
                    if (ini.GetSectionList().Contains(oldSection))
                    {
                        form.txtZuwaku.Text = ini.GetValue(oldSection, form.txtZuwaku.Name, "");
                        ini.SetValue(oldSection, null, null);
                        ini.SetValue(form.GetType().FullName, form.txtZuwaku.Name, form.txtZuwaku.Text);
                    }
                }
            }
            else
            {
                //図面枠
                form.txtZuwaku.Text = Path.GetFileNameWithoutExtension(pageNode.ZuwakuPath);
            }

            form.usrCtrlSenban.SetFormItem(pageNode.StyleLineNumber);
            if (execMode == FormSetting.ExecMode.Edit)
            {
                form.txtZuwaku.Enabled = false;
                form.btnZuwaku.Enabled = false;

                // The page name is fixed once created; GetFormSetting therefore runs its duplicate
                // and DWG checks only in New mode.
                form.txtPageName.Enabled = false;
                form.btnZuwaku.Visible = false;
            }

            SetStyleTab(form, pageNode);

            form.groupBoxXref.Enabled = false;
            form.groupConPt.Enabled = false;
            form.groupBoxCableTerminal.Enabled = false;
            form.groupBoxCableList.Enabled = false;

            form.txtBaseSettenFileName.Text = pageNode.StyleContactTable.DefaultFile;
            form.numDistX.Value = decimal.Parse(pageNode.StyleContactTable.SpaceX.ToString());
            form.numDistY.Value = decimal.Parse(pageNode.StyleContactTable.SpaceY.ToString());
            form.groupContactTableAddress.Enabled = false;

            SetStyleSymbol(form, pageNode);

            //ページ特有の設定を削除
            form.tabControl.TabPages.RemoveAt((int)TabPageIndex.Folder);
            form.tabControl.TabPages.RemoveAt((int)TabPageIndex.Project);

            form.txtPageName.Focus();
        }

        public override bool GetFormSetting(FormSetting form)
        {
            // The suffix is written into the name box itself, so validation, both duplicate checks
            // and the stored Name all use the suffixed name: page P1 with tail _2 becomes P1_2.
            if (!tail.Equals(string.Empty))
            {
                form.txtPageName.Text = form.txtPageName.Text + tail;
            }

            // Any failed check below shows its message and returns false before pageNode is
            // touched.
            if (string.IsNullOrEmpty(form.txtPageName.Text))
            {
                Message.Error("設定タブ-ページ名を記入して下さい。");
                return false;
            }

            //プロジェクト内の重複チェック
            NodeId parentNodeId = pageNode.Id.Parent;
            if ((execMode == FormSetting.ExecMode.New) && SystemManager.Instance.ProjectTreeManager.IsContainChildNode(parentNodeId, form.txtPageName.Text))
            {
                Message.Error("設定タブ-ページ名が重複しています。\n変更して下さい。");
                return false;
            }

            //ネットワーク上の重複チェック
            BaseNode pair = parentNodeId.GetObject();
            string paretFolder = parentNodeId.Type == NodeId.NodeObjectType.Folder ? (pair as FolderNode).Folder : (pair as ProjectNode).Folder;
            string searchPath = Path.Combine(paretFolder, form.txtPageName.Text + ".dwg");
            if ((execMode == FormSetting.ExecMode.New) && File.Exists(searchPath))
            {
                Message.Error("同名のDWGファイルが既に存在しています。\nページ名を変更して実行してください。");
                return false;
            }

            //ファイル名に利用できない文字チェック
            if (form.txtPageName.Text.IndexOfAny(StringUtils.InvalidNodeNameChars) >= 0)
            {
                string allInvalChars = new string(StringUtils.InvalidNodeNameChars.Where(c => !char.IsControl(c)).ToArray());
                Message.Error("設定タブ-ページ名に使用禁止文字が使用されています。\n以下の文字は使用しないで下さい。\n" + allInvalChars);
                return false;
            }

            //図面枠
            if (form.txtZuwaku.Visible && form.txtZuwaku.Enabled && !string.IsNullOrEmpty(form.txtZuwaku.Text))
            {
                 ZuwakuFactory factory = new ZuwakuFactory();
                 ZuwakuInfo zinfo = factory.Read(form.txtZuwaku.Text,out string msg);
                  if (null == zinfo)
                    {
                      Message.Error(msg);
                      return false;
                    }
            }

            //ノードに値設定
            pageNode.Name = form.txtPageName.Text;
            pageNode.ScaleNumerator = (double)form.numScale1.Value;
            pageNode.ScaleDenominator = (double)form.numScale2.Value;
            pageNode.PageNumber = (int)form.numPageNo.Value;
            pageNode.Description = form.txtPageDiscript.Text;
            pageNode.OldLocation = pageNode.Location;   // 参照ロケの更新検出用に旧ロケを複製してセットする。
            pageNode.Location = form.txtLoc.Text;
            form.usrCtlPageAtt.GetAttributeInfo(ref pageNode.Info);
            pageNode.KindID = (long)form.cmbPageKind.SelectedValue;

            // The frame chosen for a new page is remembered in the user ini file; LoadForm
            // proposes it the next time a new page has no valid frame of its own.
            if (execMode == FormSetting.ExecMode.New)
            {
                IniFile ini = new IniFile(IniFile.FileKind.User);
                ini.SetValue(form.GetType().FullName, form.txtZuwaku.Name, form.txtZuwaku.Text);
            }

            // The frame path is stored only for new pages; an edited page keeps its original path,
            // since the box then holds just the file name.
            if (execMode == FormSetting.ExecMode.New)
            {
                pageNode.ZuwakuPath = form.txtZuwaku.Text;
            }
            pageNode.StyleLineNumber = form.usrCtrlSenban.GetFormItem();
            GetStyleTab(form, ref pageNode.StyleType);
            pageNode.StyleContactTable.DefaultFile = form.txtBaseSettenFileName.Text;
            pageNode.StyleContactTable.SpaceX = double.Parse(form.numDistX.Text);
            pageNode.StyleContactTable.SpaceY = double.Parse(form.numDistY.Text);
            GetStyleSymbol(form, ref pageNode.StyleSymbol);

            return true;
        }

        public override void GetExistList(FormSetting form)
        {
            form.cmbExistPage.DisplayMember = "NodeName";
            form.cmbExistPage.DataSource = SystemManager.Instance.ProjectTreeManager.GetExistDataTable(NodeId.NodeObjectType.Page, true);
        }

        public override void SetFormSetting(FormSetting form)
        {
            // The displayed page name identifies the source page. The name, the page number and,
            // outside New mode, the frame path are not copied.
            string pageName = form.cmbExistPage.Text;

            if (string.IsNullOrEmpty(pageName))
            {
                return;
            }

            ProjectTreeManager manager = SystemManager.Instance.ProjectTreeManager;

            PageNode sourcePage = manager.GetNodeFromName(NodeId.NodeObjectType.Page, pageName, true) as PageNode;
            if (sourcePage == null)
            {
                Message.Error("ページ情報取得に失敗しました。");
                return;
            }

            form.numScale1.Value = (decimal)sourcePage.ScaleNumerator;
            form.numScale2.Value = (decimal)sourcePage.ScaleDenominator;
            form.txtPageDiscript.Text = sourcePage.Description;
            form.txtLoc.Text = sourcePage.Location;
            form.usrCtlPageAtt.SetAttributeInfo(sourcePage.Info);
            // 図面種別
            form.cmbPageKind.DataSource = SystemManager.Instance.MasterDB.Execute(SQLCreater.DrawingKindList());
            form.cmbPageKind.SelectedValue = sourcePage.KindID;
            if (execMode == FormSetting.ExecMode.New)
            {
                form.txtZuwaku.Text = sourcePage.ZuwakuPath;
            }
            form.usrCtrlSenban.SetFormItem(sourcePage.StyleLineNumber);
            SetStyleTab(form, sourcePage);
            form.groupConPt.Enabled = false;
            form.txtBaseSettenFileName.Text = sourcePage.StyleContactTable.DefaultFile;
            form.numDistX.Value = decimal.Parse(sourcePage.StyleContactTable.SpaceX.ToString());
            form.numDistY.Value = decimal.Parse(sourcePage.StyleContactTable.SpaceY.ToString());
            form.chkTopped.Checked = sourcePage.StyleSymbol.Topped;
        }
    }
}
