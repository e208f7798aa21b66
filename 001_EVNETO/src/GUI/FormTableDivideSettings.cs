/*
 * Runs a five-step wizard for table-splitting settings: the tab headers are hidden and Next/Back
 * buttons move between tab pages. The summary page, tabPage5, is shown first, and its change
 * button restarts at tabPage1. OnLoad fills the controls from the user INI file under keys named
 * after this form and each control, and buttonComplete_Click writes the same keys back, so the two
 * key lists must stay in step. Next records the index it leaves in _pageTransition and Back pops
 * that history, so skipped pages are skipped again on the way back. The Update methods enable or
 * force controls from the current choices and InsertCurrentPage, and MakeCurrentConfigString
 * redraws the four summary labels.
 */
using EVNETO.Common.Ini;
using System;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    public partial class FormTableDivideSettings : FormBase
    {
        /// <summary>
        /// Read by UpdateRowNum and UpdateDivToPage; when true, same-page division is forced and
        /// the new-page choice stays disabled. OnLoad applies it through UpdateControl, so set it
        /// before the form loads.
        /// </summary>
        public bool InsertCurrentPage { get; set; }

        /// <summary>
        /// 画面推移履歴
        /// </summary>
        private System.Collections.Generic.List<int> _pageTransition = new System.Collections.Generic.List<int>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormTableDivideSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 左右キーを無効化
        /// </summary>
        private void TabControl1_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks Left and Right as handled so arrow keys don't switch the hidden tabs; all
            // other keys pass through.
            if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 読込み
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // タブ切り替えは各画面から制御する
            tabCtrl.SizeMode = TabSizeMode.Fixed;
            // With fixed sizing, a zero-width, one-pixel-high item size leaves the tab headers
            // practically invisible, so only the wizard buttons change pages.
            tabCtrl.ItemSize = new System.Drawing.Size(0, 1);

            // Any failure here, such as a stored number outside a NumericUpDown's Minimum/Maximum
            // (its Value setter throws), shows the error and skips the remaining loads and
            // UpdateControl.
            try
            {
                // 最終タブを選択
                tabCtrl.SelectedTab = tabPage5;

                // 画面初期値取得
                IniFile setting = new IniFile(IniFile.FileKind.User);
                // Each choice group is restored from an int stored under the container's name; the
                // default is 0, except tabPage3, which defaults to 1.
                SetCheck(tabPage1, setting.GetValue(Name, tabPage1.Name, 0));
                SetCheck(tabPage2, setting.GetValue(Name, tabPage2.Name, 0));
                SetCheck(tabPage3, setting.GetValue(Name, tabPage3.Name, 1));
                SetCheck(tabPage4, setting.GetValue(Name, tabPage4.Name, 0));
                SetCheck(panelSequence, setting.GetValue(Name, panelSequence.Name, 0));

                // Numeric defaults are the designer values, so a missing key keeps what
                // InitializeComponent set; stored values must still fit the control's range, e.g.
                // 1 to 10000 for numRowNumFix.
                numRowNumFix.Value = setting.GetValue(Name, numRowNumFix.Name, Convert.ToInt32(numRowNumFix.Value));
                // Stored as 1 or 0; any other stored value reads as unchecked.
                checkBoxLimTableInPage.Checked = setting.GetValue(Name, checkBoxLimTableInPage.Name, 0) == 1 ? true : false;
                numLimTableInPage.Value = setting.GetValue(Name, numLimTableInPage.Name, Convert.ToInt32(numLimTableInPage.Value));
                numStartNum.Value = setting.GetValue(Name, numStartNum.Name, Convert.ToInt32(numStartNum.Value));
                numNumDigit.Value = setting.GetValue(Name, numNumDigit.Name, Convert.ToInt32(numNumDigit.Value));
                textBoxAlphabet.Text= setting.GetValue(Name, textBoxAlphabet.Name, "A");

                // コントロール制御
                UpdateControl();
            }
            catch (Exception ex)
            {
                EVNETO.Common.Interaction.Message.Error("画面の初期値取得に失敗しました。", ex);
            }
        }

        private void ONNextButtonClick(object sender, EventArgs e)
        {
            // タブ切替
            Button control = sender as Button;
            // The step is decided by the sender's parent tab; a button not placed directly on a
            // TabPage does nothing.
            var currentTab  = control.Parent as TabPage;
            if (currentTab == null) return;

            var currentTabCtrl = currentTab.Parent as TabControl;
            // Starts as the current index, which is pushed to the history before being replaced;
            // it stays unchanged if no branch picks a tab.
            int nextIndex = currentTabCtrl.TabPages.IndexOf(currentTab);

            // 戻る用　履歴
            _pageTransition.Add(nextIndex);

            TabPage nextTab = null;

            if(currentTab == tabPage5)
            {
                // The change button on the summary page restarts the wizard at the first step.
                nextTab = tabPage1;
            }
            else if (currentTab == tabPage1)
            {
                nextTab = tabPage2;
                // 表の分割をしない
                if(radioDivTableOff.Checked)
                {
                    // Without division the remaining steps don't apply, so jump straight to the
                    // summary.
                    nextTab = tabPage5;
                }
            }
            else if (currentTab == tabPage2)
            {
                nextTab = tabPage3;
            }
            else if (currentTab == tabPage3)
            {
                nextTab = tabPage4;
                // 行数を自動決定の場合は別ページへ直で遷移する
                if ((radioDivToSame.Checked && (!checkBoxLimTableInPage.Enabled || !checkBoxLimTableInPage.Checked)))
                {
                    nextTab = tabPage5;
                }
            }
            else if (currentTab == tabPage4)
            {
                nextTab = tabPage5;
            }
            if(nextTab != null)
            {
                nextIndex = currentTabCtrl.TabPages.IndexOf(nextTab);
            }
            if (nextIndex < currentTabCtrl.TabPages.Count)
            {
                currentTabCtrl.SelectedIndex = nextIndex;
            }
            // The summary labels are rebuilt on every step, not only on reaching tabPage5.
            MakeCurrentConfigString();
        }

        private void ONBackButtonClick(object sender, EventArgs e)
        {
            // タブ切替
            Button control = sender as Button;
            var currentTab = control.Parent as TabPage;
            if (currentTab == null) return;

            var currentTabCtrl = currentTab.Parent as TabControl;

            // Without history, Back falls to the previous index; on the first page that gives -1
            // and nothing moves.
            int nextIndex = currentTabCtrl.TabPages.IndexOf(currentTab);
            nextIndex = nextIndex - 1;

            // 戻るために履歴参照
            if (_pageTransition.Any())
            {
                // The history holds each page Next left from. For example, tabPage5→1→2→3 pushes
                // 4, 0 and 1, so Back on tabPage3 pops 1 and shows tabPage2.
                nextIndex = _pageTransition.Last();
                _pageTransition.RemoveAt(_pageTransition.Count - 1);
            }

            if (nextIndex >= 0)
            {
                currentTabCtrl.SelectedIndex = nextIndex;
            }
        }

        /// <summary>
        /// Wired to the OK button on the summary page; persists every value OnLoad reads, using
        /// identical keys. Catching an exception here does not change the button's DialogResult.
        /// </summary>
        private void buttonComplete_Click(object sender, EventArgs e)
        {
            try
            {
                // 画面初期値書込み
                IniFile setting = new IniFile(IniFile.FileKind.User);
                setting.SetValue(Name, tabPage1.Name, GetCheck(tabPage1));
                setting.SetValue(Name, tabPage2.Name, GetCheck(tabPage2));
                setting.SetValue(Name, tabPage3.Name, GetCheck(tabPage3));
                setting.SetValue(Name, tabPage4.Name, GetCheck(tabPage4));
                setting.SetValue(Name, panelSequence.Name, GetCheck(panelSequence));

                setting.SetValue(Name, numRowNumFix.Name, Convert.ToInt32(numRowNumFix.Value));
                setting.SetValue(Name, checkBoxLimTableInPage.Name, checkBoxLimTableInPage.Checked ? 1 : 0);
                setting.SetValue(Name, numLimTableInPage.Name, Convert.ToInt32(numLimTableInPage.Value));
                setting.SetValue(Name, numStartNum.Name, Convert.ToInt32(numStartNum.Value));
                setting.SetValue(Name, numNumDigit.Name, Convert.ToInt32(numNumDigit.Value));
                setting.SetValue(Name, textBoxAlphabet.Name, textBoxAlphabet.Text);
            }
            catch (Exception ex)
            {
                EVNETO.Common.Interaction.Message.Error("画面の初期値取得に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 画面制御
        /// </summary>
        private void UpdateControl()
        {
            // Order matters: UpdateRowNum may force same-page division before UpdateDivToPage
            // reads radioDivToSame, and the summary is built last from the settled state.
            UpdateRowNum();
            UpdateDivToPage();
            UpdateAddPageName();
            MakeCurrentConfigString();
        }

        /// <summary>
        /// 行数の画面制御
        /// </summary>
        private void radioRowNumFix_CheckedChanged(object sender, EventArgs e)
        {
            // Only radioRowNumFix is wired, but both row-count radios sit on tabPage2, so
            // switching either one changes its Checked and fires this.
            UpdateRowNum();
        }

        /// <summary>
        /// 行数の画面制御
        /// </summary>
        private void UpdateRowNum()
        {
            numRowNumFix.Enabled = radioRowNumFix.Checked;
            // An automatic row count forces same-page division and turns off the per-page limit;
            // checking radioDivToSame also raises its CheckedChanged, which runs UpdateDivToPage.
            if (radioRowNumAuto.Checked)
            {
                radioDivToNew.Enabled = false;
                radioDivToSame.Checked = true;
                checkBoxLimTableInPage.Enabled = false;
                numLimTableInPage.Enabled = false;
            }
            else
            {
                // With InsertCurrentPage set, this branch leaves tabPage3's controls untouched,
                // and UpdateDivToPage keeps them forced.
                if (!InsertCurrentPage)
                {
                    radioDivToNew.Enabled = true;
                    const bool VAL = true;
                    // The limit checkbox is usable only for same-page division, and its number
                    // only when the box is also checked.
                    checkBoxLimTableInPage.Enabled = radioDivToSame.Checked ? VAL : !VAL;
                    numLimTableInPage.Enabled = (radioDivToSame.Checked && checkBoxLimTableInPage.Checked) ? VAL : !VAL ;
                }
            }
        }


        /// <summary>
        /// 分割先ページの画面制御
        /// </summary>
        private void radioDivToSame_CheckedChanged(object sender, EventArgs e)
        {
            UpdateDivToPage();
        }

        /// <summary>
        /// 分割先ページの画面制御
        /// </summary>
        private void checkBoxLimTableInPage_CheckedChanged(object sender, EventArgs e)
        {
            // Shares the handler because checking the box enables numLimTableInPage.
            UpdateDivToPage();
        }

        /// <summary>
        /// 分割先ページの画面制御
        /// </summary>
        private void UpdateDivToPage()
        {
            // 現在のページに追加 または　行数を自動決定の場合は別ページへ分割不可
            if (InsertCurrentPage || radioRowNumAuto.Checked)
            {
                radioDivToNew.Enabled = false;
                radioDivToSame.Checked = true;
                checkBoxLimTableInPage.Enabled = false;
                numLimTableInPage.Enabled = false;
            }
            else
            {
                // Only the limit controls are recomputed here; the enabled state of radioDivToNew
                // is set by UpdateRowNum.
                const bool VAL = true;
                checkBoxLimTableInPage.Enabled = radioDivToSame.Checked ? VAL : !VAL;
                numLimTableInPage.Enabled = (radioDivToSame.Checked && checkBoxLimTableInPage.Checked) ? VAL : !VAL;
            }
        }

        /// <summary>
        /// 追加ページ名の画面制御
        /// </summary>
        private void radioPageNameSeq_CheckedChanged(object sender, EventArgs e)
        {
            UpdateAddPageName();
        }

        /// <summary>
        /// 追加ページ名の画面制御
        /// </summary>
        private void radioNumber_CheckedChanged(object sender, EventArgs e)
        {
            // radioNumber and radioAlphabet share panelSequence, so this fires whenever either one
            // is picked.
            UpdateAddPageName();
        }

        /// <summary>
        /// 追加ページ名の画面制御
        /// </summary>
        private void UpdateAddPageName()
        {
            const bool VAL = true;
            // The numbering style applies only to sequential names; when each page is named by
            // hand, both style radios are disabled.
            radioNumber.Enabled = radioPageNameSeq.Checked ? VAL : !VAL;
            radioAlphabet.Enabled = radioPageNameSeq.Checked ? VAL : !VAL;

            // An input needs its radio to be both enabled and checked: with radioPageNameEach on
            // and radioNumber checked, numStartNum and numNumDigit stay disabled.
            numStartNum.Enabled = (radioNumber.Enabled && radioNumber.Checked) ? VAL : !VAL;
            numNumDigit.Enabled = (radioNumber.Enabled && radioNumber.Checked) ? VAL : !VAL;
            textBoxAlphabet.Enabled = (radioAlphabet.Enabled && radioAlphabet.Checked) ? VAL : !VAL;
        }

        /// <summary>
        /// 現在の設定
        /// </summary>
        private void MakeCurrentConfigString()
        {
            // 現在の設定
            string yesNoText = (radioDivTableOn.Checked) ? "する" : "しない";
            string rowNumText = (radioRowNumAuto.Checked) ? "自動計算" : $"{numRowNumFix.Value}行";
            // The conditional operator binds before the concatenation, so the limit suffix is
            // added only to the same-page text, e.g. a limit of 5 gives "同じページ(上限5)".
            string divInPageText = (radioDivToNew.Checked) ? "別ページ" : "同じページ" + ((checkBoxLimTableInPage.Enabled && checkBoxLimTableInPage.Checked) ? $"(上限{numLimTableInPage.Value})" : "");
            int addPageNum = Convert.ToInt32(numStartNum.Value);
            // Numbers are zero-padded to numNumDigit digits: a start of 7 with 3 digits formats as
            // "D3" and gives "007". The letter choice shows the start letter as typed.
            string addPageName = ((radioPageNameEach.Checked) ? "個別入力" : "連番 " + (radioNumber.Checked ? (addPageNum.ToString($"D{numNumDigit.Value}")) : textBoxAlphabet.Text));
            // 無効な設定
            if (!radioDivTableOn.Checked)
            {
                // When tables are not divided, every later setting is shown as "-".
                rowNumText = "-";
                divInPageText = "-";
                addPageName = "-";
            }
            if (!radioDivToNew.Checked)
            {
                // Same-page division without an active limit never visits tabPage4, so the page
                // name is shown as "-", matching the skip in ONNextButtonClick.
                if (!checkBoxLimTableInPage.Enabled || !checkBoxLimTableInPage.Checked)
                {
                    addPageName = "-";
                }
            }
              
            labelCur01.Text = "表の分割：" + yesNoText;
            labelCur02.Text = "行数：" + rowNumText;
            labelCur03.Text = "分割先：" + divInPageText;
            labelCur04.Text = "追加ページ名：" + addPageName;
        }

        /// <summary>
        /// アルファベットのみ
        /// </summary>
        private void textBoxAlphabet_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only ASCII letters get through; every other character, including control characters
            // such as Backspace, is swallowed. With MaxLength 1, the box holds at most one typed
            // letter.
            if ('a' <= e.KeyChar && e.KeyChar <= 'z' || ('A' <= e.KeyChar && e.KeyChar <= 'Z'))
            {
                // Keep the key
            }
            else
            {
                // Handle other keys
                e.Handled = true;
            }
        }

    }
}
