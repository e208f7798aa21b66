/*
 * Dialog that takes one name, or a current name and a new one, for adding, renaming or copying
 * property names and for renaming symbol entries or patterns. The caller passes a FORM_TYPE and
 * starting names; on Load, InitControls picks the title and labels for that type and fills the
 * boxes. btnOK_Click checks the input against ExtendApplication.SpecHolderManager. Only when every
 * check passes does it copy both boxes back into PropertyName1 and PropertyName2 and set
 * DialogResult.OK for the caller to read. FormClosing vetoes any close while DialogResult is None,
 * so a failed check keeps the dialog up.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using EVNETO.Common.IJEApp;

namespace EVNETO.Command.PatternBox
{
    public partial class FormSpecHolderProperty : EVNETO.GUI.FormBase
    {
        /// <summary>
        /// The three arrays are indexed by (int)FormType, with one entry per FORM_TYPE value 0 to
        /// 4. A new enum value needs an entry in each array, or InitControls throws
        /// IndexOutOfRangeException.
        /// </summary>
        public readonly string[] FORM_TITLE = { "プロパティ名追加", "プロパティ名変更", "プロパティ名複写", "シンボル/線番変更", "パターン名変更" };
        public readonly string[] FORM_LABEL1 = { "新しいプロパティ名：", "現在のプロパティ名：", "元のプロパティ名：", "現在のシンボル/線番：", "現在のパターン名：" };
        public readonly string[] FORM_LABEL2 = { "", "新しいプロパティ名：", "新しいプロパティ名：", "新しいシンボル/線番：", "新しいパターン名" };

        #region enume - 種別

        /// <summary>画面種別</summary>
        public enum FORM_TYPE
        {
            /// <summary>プロパティ名追加</summary>
            FORM_TYPE_PROP_ADD = 0,
            /// <summary>プロパティ名変更</summary>
            FORM_TYPE_PROP_EDIT,
            /// <summary>プロパティ名複写</summary>
            FORM_TYPE_PROP_COPY,
            /// <summary>シンボル/線番変更</summary>
            FORM_TYPE_SYBL_EDIT,
            /// <summary>パターン名変更</summary>
            FORM_TYPE_PATTERN_EDIT,
        }

        #endregion enume

        #region message

        protected static readonly string MB_MESSAGE_01 = "プロパティ名が入力されていません。";
        /// <summary>
        /// String.Format fills {0} with the name that is already registered.
        /// </summary>
        protected static readonly string MB_MESSAGE_02 = "{0}はすでに登録されています。";
        protected static readonly string MB_MESSAGE_03 = "パターン名が入力されていません。";

        #endregion message

        #region プロパティ

        /// <summary>画面種別</summary>
        public FORM_TYPE FormType { get; set; }
        /// <summary>パターン名</summary>
        public string PatternBox { get; set; }
        /// <summary>プロパティ名1</summary>
        public String PropertyName1 { get; set; }
        /// <summary>プロパティ名2</summary>
        public string PropertyName2 { get; set; }

        #endregion プロパティ

        /// <summary>
        /// The constructor only stores the values; the controls are filled from these properties at
        /// Load, so the properties can still change between construction and showing.
        /// </summary>
        public FormSpecHolderProperty(FORM_TYPE formType, String patternBox, String propName1, String propName2)
        {
            FormType = formType;
            PatternBox = patternBox;

            PropertyName1 = propName1;
            PropertyName2 = propName2;

            InitializeComponent();
        }

        public void InitControls()
        {
            this.Text = FORM_TITLE[(int)FormType];
            this.label1.Text = FORM_LABEL1[(int)FormType];
            this.label2.Text = FORM_LABEL2[(int)FormType];


            this.tbPropertyName1.Text = PropertyName1;
            this.tbPropertyName2.Text = PropertyName2;

            // Adding uses only the first box, editable. Every other type shows the current name
            // read-only in the first box and takes the new name in the second box, which gets
            // focus.
            switch (FormType)
            {
                case FORM_TYPE.FORM_TYPE_PROP_ADD:
                    label1.Visible = true;
                    tbPropertyName1.Visible = true;
                    tbPropertyName1.ReadOnly = false;
                    label2.Visible = false;
                    tbPropertyName2.Visible = false;
                    tbPropertyName2.ReadOnly = false;

                    this.ActiveControl = tbPropertyName1;
                    break;
                case FORM_TYPE.FORM_TYPE_PROP_EDIT:
                case FORM_TYPE.FORM_TYPE_PROP_COPY:
                case FORM_TYPE.FORM_TYPE_SYBL_EDIT:
                case FORM_TYPE.FORM_TYPE_PATTERN_EDIT:
                    label1.Visible = true;
                    tbPropertyName1.Visible = true;
                    tbPropertyName1.ReadOnly = true;
                    label2.Visible = true;
                    tbPropertyName2.Visible = true;
                    tbPropertyName2.ReadOnly = false;

                    this.ActiveControl = tbPropertyName2;
                    break;
                default:
                    break;
            }
        }

        private void FormSpecHolderProperty_Load(object sender, EventArgs e)
        {
            InitControls();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The designer gives btnOK DialogResult.OK, which WinForms applies to the form before
            // this handler runs. Resetting it to None keeps the dialog open whenever a check below
            // returns early.
            this.DialogResult = DialogResult.None;

            // 画面毎の処理
            switch (FormType)
            {
                case FORM_TYPE.FORM_TYPE_PROP_ADD:
                    {
                        // プロパティ名が未入力
                        if (String.IsNullOrEmpty(tbPropertyName1.Text))
                        {
                            EVNETO.Common.Interaction.Message.Warning(MB_MESSAGE_01);
                            return;
                        }

                        // プロパティ名が重複
                        if (ExtendApplication.SpecHolderManager[this.PatternBox][tbPropertyName1.Text] != null)
                        {
                            // The lookup is per pattern: SpecHolderManager[PatternBox] indexed by
                            // the typed name is non-null when that property already exists there.
                            EVNETO.Common.Interaction.Message.Warning(String.Format(MB_MESSAGE_02, tbPropertyName1.Text));
                            return;
                        }
                        break;
                    }
                case FORM_TYPE.FORM_TYPE_PROP_EDIT:
                case FORM_TYPE.FORM_TYPE_PROP_COPY:
                case FORM_TYPE.FORM_TYPE_SYBL_EDIT:
                case FORM_TYPE.FORM_TYPE_PATTERN_EDIT:
                    {
                        if (String.IsNullOrEmpty(tbPropertyName2.Text))
                        {
                            // Pattern renames get the pattern-name message; every other type gets
                            // the property-name one.
                            if (FormType == FORM_TYPE.FORM_TYPE_PATTERN_EDIT)
                            {
                                EVNETO.Common.Interaction.Message.Warning(MB_MESSAGE_03);
                                return;
                            }
                            else
                            {
                                EVNETO.Common.Interaction.Message.Warning(MB_MESSAGE_01);
                                return;
                            }
                        }

                        // 変更なしなら終了
                        if ((FormType == FORM_TYPE.FORM_TYPE_PROP_EDIT || FormType == FORM_TYPE.FORM_TYPE_SYBL_EDIT || FormType == FORM_TYPE.FORM_TYPE_PATTERN_EDIT)
                            && (tbPropertyName1.Text == tbPropertyName2.Text))
                        {
                            // Returning here leaves DialogResult None, so an unchanged name keeps
                            // the dialog open. Copy is not in this test, so copying to the same
                            // name goes on to the duplicate check.
                            return;
                        }

                        // Pattern names are checked at the top level of SpecHolderManager; every
                        // other type is checked within the current PatternBox.
                        if (FormType == FORM_TYPE.FORM_TYPE_PATTERN_EDIT)
                        {
                            // 新規名称が重複していたらNG
                            if (ExtendApplication.SpecHolderManager[tbPropertyName2.Text] != null)
                            {
                                EVNETO.Common.Interaction.Message.Warning(String.Format(MB_MESSAGE_02, tbPropertyName2.Text));
                                return;
                            }
                        }
                        else
                        {
                            // 新規名称が重複していたらNG
                            if (ExtendApplication.SpecHolderManager[this.PatternBox][tbPropertyName2.Text] != null)
                            {
                                EVNETO.Common.Interaction.Message.Warning(String.Format(MB_MESSAGE_02, tbPropertyName2.Text));
                                return;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }

            // Both boxes are copied back for every type. When adding, the hidden second box still
            // holds the PropertyName2 passed to the constructor.
            PropertyName1 = tbPropertyName1.Text;
            PropertyName2 = tbPropertyName2.Text;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Setting Cancel before Close lets the FormClosing check allow the close.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void FormSpecHolderProperty_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close is vetoed while DialogResult is None, the state btnOK_Click leaves after a
            // failed or no-change check.
            if (this.DialogResult == DialogResult.None)
            {
                e.Cancel = true;
            }
        }
    }
}
