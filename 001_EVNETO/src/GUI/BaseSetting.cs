/*
 * Base class for the per-node settings (project, folder, page) that share one FormSetting dialog.
 * Each subclass fills the form from its node in LoadForm, binds a picker of existing nodes in
 * GetExistList, copies settings from the picked node in SetFormSetting, and validates and writes
 * the form back in GetFormSetting. The protected helpers here copy StyleType and StyleSymbol
 * between the form and a node in both directions, so every subclass shares the same style and
 * symbol tab handling. Each helper catches any exception, reports it through Message.Error and
 * returns false.
 */
using EVNETO.Common.Interaction;
using EVNETO.ProjectObject;
using System;
using System.Windows.Forms;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// DrawingSetting内で処理される親クラス
    /// 各画面の情報の取得・画面表示に適用させる
    /// </summary>
    public abstract class BaseSetting
    {
        /// <summary>
        /// Set by each subclass constructor; New or Edit decides whether the name box is locked and
        /// whether the duplicate-name checks in GetFormSetting run.
        /// </summary>
        protected FormSetting.ExecMode execMode;

        /// <summary>
        /// フォームにデータベースに保存されたデータ設定
        /// </summary>
        public abstract void LoadForm(FormSetting form);

        /// <summary>
        /// フォームに入力された値をクラスインスタンスに格納
        /// キーの重複チェック
        /// </summary>
        /// <returns></returns>
        public abstract bool GetFormSetting(FormSetting form);

        /// <summary>
        /// フォームに既存の値を挿入
        /// </summary>
        /// <returns></returns>
        public abstract void SetFormSetting(FormSetting form);

        /// <summary>
        /// 既存フォルダ・プロジェクトのドロップダウンリストを作成
        /// </summary>
        /// <param name="form"></param>
        public abstract void GetExistList(FormSetting form);

        /// <summary>
        /// Positions of the tab pages in form.tabControl before any are removed. Subclasses always
        /// remove the higher index first so the lower index still points at the intended page: with
        /// the seven pages listed here, removing Page (2) and then Project (0) leaves Folder at
        /// index 0.
        /// </summary>
        protected enum TabPageIndex
        {
            Project,	// プロジェクト
            Folder,		// フォルダ
            Page,		// 図面
            Senban,		// 行番
            Style,		// 図面
            Setten,		// 図面
            Symbol,		// 図面
        }

        /// <summary>
        /// テンプレートデータベースのタブ設定をフォームに挿入する
        /// </summary>
        /// <param name="form">DrawingSettingのインスタンス</param>
        /// <param name="node">テンプレートが保存されたBaseNodeクラスのインスタンス</param>
        protected bool SetStyleTab(FormSetting form, BaseNode node)
        {
            // Copies node.StyleType into the style-tab controls. Controls set before a failing
            // line keep their new values, and the failure is shown and returns false. One such
            // failure is a NumericUpDown rejecting a value outside its Minimum to Maximum range.
            try
            {
                //順序番号付与方法
                FormBase.SetCheck(form.groupBoxOrder, node.StyleType.NumberOrder);
                //図面名付与方法
                FormBase.SetCheck(form.groupBoxXrefAddress, node.StyleType.ZuwakuGrid);
                //外部参照表示形式
                FormBase.SetCheck(form.groupBoxXrefDisp, node.StyleType.XrefStyle);
                //電線交差方法
                FormBase.SetCheck(form.groupBoxCross, node.StyleType.WireCross);
                //Ｔマーク方法
                FormBase.SetCheck(form.groupBoxTMark, node.StyleType.WireTMark);
                //帳票対象文字
                FormBase.SetCheck(form.groupBoxChohyo, node.StyleType.OverlapString);
                //接続点形状
                FormBase.SetCheck(form.groupConPtShape, node.StyleType.ConnectPointShape);
                //接点台番図面表示形式
                FormBase.SetCheck(form.groupContactTableAddress, node.StyleType.ContactTablePageType);

                //ロケの設定
                form.txtLocTE.Text = node.StyleType.LocTE;
                form.txtLocTI.Text = node.StyleType.LocTI;
                form.txtLocCE.Text = node.StyleType.LocCE;
                form.txtLocCI.Text = node.StyleType.LocCI;
                // The stored span is converted through its string form, and a value below the
                // box's Minimum is raised to the Minimum rather than rejected: with Minimum 1, a
                // stored 0 shows as 1. Values above Maximum are not clamped and end in the catch
                // below.
                decimal dec = decimal.Parse(node.StyleType.LocSpan.ToString());
                form.numLocSpan.Value = (form.numLocSpan.Minimum > dec) ? form.numLocSpan.Minimum : dec;
                // The picture box loads its image from the LocTE path, the same text shown in
                // txtLocTE.
                form.pictureBoxLoc.ImageLocation = node.StyleType.LocTE;

                //接続点サイズ
                form.nudConPtSize.Value = Convert.ToDecimal(node.StyleType.ConnectPointSize);
                //ジャンプ記号サイズ
                form.nudJumpSymRad.Value = Convert.ToDecimal(node.StyleType.JumpSymbolRadius);
                //ツイストシンボル幅
                form.nudTwistWidth.Value = Convert.ToDecimal(node.StyleType.TwistSymbolWidth);

                //端子台情報書き込み情報
                form.txtCableExternal.Text = node.StyleType.CableExternal;
                form.txtCableInternal.Text = node.StyleType.CableInternal;
                form.chkIgnoreCableTerminal.Checked = node.StyleType.IgnoreCableTerminal;
            }
            catch (Exception e)
            {
                Message.Error(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// フォームに入力された値をクラスインスタンスに格納
        /// </summary>
        /// <returns></returns>
        protected bool GetStyleTab(FormSetting form, ref StyleType styleType)
        {
            // Reverse of SetStyleTab: reads every style-tab control into styleType. An exception
            // stops the copy part-way, so fields assigned before it hold the form values while
            // later ones keep their old values.
            try
            {
                //順序番号付与方法
                styleType.NumberOrder = FormBase.GetCheck(form.groupBoxOrder);
                //図面名付与方法
                styleType.ZuwakuGrid = FormBase.GetCheck(form.groupBoxXrefAddress);
                //外部参照表示形式
                styleType.XrefStyle = FormBase.GetCheck(form.groupBoxXrefDisp);
                //電線交差方法
                styleType.WireCross = FormBase.GetCheck(form.groupBoxCross);
                //Ｔマーク方法
                styleType.WireTMark = FormBase.GetCheck(form.groupBoxTMark);
                //帳票対象文字
                styleType.OverlapString = FormBase.GetCheck(form.groupBoxChohyo);
                //接続点形状
                styleType.ConnectPointShape = FormBase.GetCheck(form.groupConPtShape);
                //接点台番図面表示形式
                styleType.ContactTablePageType = FormBase.GetCheck(form.groupContactTableAddress);

                //ロケの設定
                styleType.LocTE = form.txtLocTE.Text;
                styleType.LocTI = form.txtLocTI.Text;
                styleType.LocCE = form.txtLocCE.Text;
                styleType.LocCI = form.txtLocCI.Text;
                //ロケのスペースを空ける
                styleType.LocSpan = double.Parse(form.numLocSpan.Text);

                //接続点サイズ
                styleType.ConnectPointSize = Convert.ToDouble(form.nudConPtSize.Value);
                //ジャンプ記号サイズ
                styleType.JumpSymbolRadius = Convert.ToDouble(form.nudJumpSymRad.Value);
                //ツイストシンボル幅
                styleType.TwistSymbolWidth = Convert.ToDouble(form.nudTwistWidth.Value);

                //端子台情報書き込み情報
                styleType.CableExternal = form.txtCableExternal.Text;
                styleType.CableInternal = form.txtCableInternal.Text;
                styleType.IgnoreCableTerminal = form.chkIgnoreCableTerminal.Checked;

            }
            catch (Exception e)
            {
                Message.Error(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// テンプレートデータベースの記号設定をフォームに挿入する
        /// </summary>
        /// <param name="form">DrawingSettingのインスタンス</param>
        /// <param name="node">テンプレートが保存されたBaseNodeクラスのインスタンス</param>
        protected bool SetStyleSymbol(FormSetting form, BaseNode node)
        {
            // Fills the symbol tab's always-on-top box and cross-reference label format from
            // node.StyleSymbol.
            try
            {
                //記号表示欄
                form.chkTopped.Checked = node.StyleSymbol.Topped;
                // 外部参照ラベル記法
                if (form.comboBoxXrefFormatItem.Items.Count == 0)
                {
                    string[] items = { "[ページ名]", "[ページ番号]", "[アドレス]", "[アドレス（水平）]", "[アドレス（垂直）]" };
                    form.comboBoxXrefFormatItem.Items.AddRange(items);
                    form.comboBoxXrefFormatItem.SelectedIndex = 0;
                }
                form.txtXrefFormat.Text = node.StyleSymbol.XrefFormat;
            }
            catch (Exception e)
            {
                Message.Error(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// フォームに入力された値をクラスインスタンスに格納
        /// </summary>
        /// <returns></returns>
        protected bool GetStyleSymbol(FormSetting form, ref StyleSymbol styleSymbol)
        {
            // Writes back just the two symbol fields that SetStyleSymbol shows; an exception is
            // reported and gives false.
            try
            {
                //記号表示欄
                styleSymbol.Topped = form.chkTopped.Checked;
                // 外部参照ラベル記法
                styleSymbol.XrefFormat = form.txtXrefFormat.Text;
            }
            catch (Exception e)
            {
                Message.Error(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Suffix read by PageSetting, which appends it to the entered page name before validation;
        /// an empty value adds nothing.
        /// </summary>
        protected string tail = "";

        /// <summary>
        /// No-op by default; ProjectSetting overrides this and ImportXML to write and read project
        /// settings as XML.
        /// </summary>
        public virtual void ExportXML()
        {
        }

        public virtual void ImportXML()
        {
        }
    }
}
