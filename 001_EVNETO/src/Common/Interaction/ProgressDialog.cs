/*
 * Progress dialog whose properties pass straight through to the title, a label and a progress bar.
 * Setting Message or Value pumps pending window messages, so the dialog repaints and its Cancel
 * button can be clicked while long work runs on the UI thread. The worker loop is expected to poll
 * Canceled to stop.
 */
using System;
using System.Windows.Forms;

namespace EVNETO.Common.Interaction
{
    /// <summary>
    /// 進捗ダイアログ（モードレス表示、キャンセル可）
    /// </summary>
    public partial class ProgressDialog : Form
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        public string Message
        {
            get { return lblMessage.Text; }
            // DoEvents is what lets a Cancel click reach btnCancel_Click while the caller's loop
            // is still running.
            set { lblMessage.Text = value; Application.DoEvents(); }
        }

        public int Minimum
        {
            get { return progressBar.Minimum; }
            set { progressBar.Minimum = value; }
        }

        public int Maximum
        {
            get { return progressBar.Maximum; }
            set { progressBar.Maximum = value; }
        }

        /// <summary>
        /// 現在値（範囲外は範囲内に丸める）
        /// </summary>
        public int Value
        {
            get { return progressBar.Value; }
            set
            {
                // Clamped into range: with Minimum 0 and Maximum 100, 150 becomes 100 and -5
                // becomes 0, so ProgressBar never sees an out-of-range value.
                progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
                Application.DoEvents();
            }
        }

        /// <summary>
        /// キャンセルボタンが押されたか
        /// </summary>
        public bool Canceled { get; private set; }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only sets the flag; the dialog stays open, and work stops only when the caller
            // checks Canceled.
            Canceled = true;
        }
    }
}
