/*
 * Holds user-facing message texts and wraps MessageBox with dialog variants for error,
 * information, warning and confirmation. The error, information and warning variants also write
 * the text to the application logger reached through SystemManager.Instance before the dialog
 * appears. Show, YesNo and YesNoCancel only display the dialog and log nothing. Each method
 * returns the DialogResult so callers can branch on the user's answer.
 */
using System;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;

namespace EVNETO.Common.Interaction
{
    public static class Message
    {
        /// <summary>
        /// Constants containing {0} or {1} are format strings meant for ErrorFormat,
        /// InformationFormat or string.Format; the others are shown as they are.
        /// </summary>
        public const string ErrNotPageNode = "ページ情報が取得できないため、コマンドが起動出来ません。";

        public const string InfoNotCommandExist = "{0}機能は作成中です。";

        public const string CommandError = "{0}コマンド実行中にエラーが発生しました。";
        /// <summary>
        /// Takes two format arguments, so a caller passing only one makes string.Format throw.
        /// </summary>
        public const string CommandException = "{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}";

        public const string IniWriteError = "Iniファイルへの登録に失敗しました。\n{0}を開いている場合閉じて下さい。";

        public const string ErrCreateProject = "プロジェクトの作成に失敗しました。";
        public const string ErrCreateFolder = "フォルダの作成に失敗しました。";
        public const string ErrCreatePage = "ページの作成に失敗しました。";

        public const string ErrUpdateProject = "プロジェクトの更新に失敗しました。";
        public const string ErrUpdateFolder = "フォルダの更新に失敗しました。";
        public const string ErrUpdatePage = "ページの更新に失敗しました。";

        public const string ErrRetryCreateProjectFolder = "プロジェクト、またはフォルダを選択してから実行して下さい。";
        public const string ErrRetrySelectedProject = "プロジェクトを選択して下さい。";
        public const string ErrRetrySelectedFolder = "フォルダを選択して下さい。";
        public const string ErrRetrySelectedPage = "ページを選択して下さい。";
        public const string ErrRetryCloseDwg = "DWGファイルを全て閉じてから実行して下さい。";
        public const string ErrCantMoveFile = "同一ファイル名があるため、ファイルを移動することができません。";
        public const string ErrCantMoveFolder = "同一フォルダ名があるため、フォルダを移動することができません。";
        public const string ErrPastPage = "ページのペーストに失敗しました。";
        public const string ErrOpenProject = "プロジェクトを開くことができません。\n既にインポート済みであるか、他のシステムで開いている可能性があります。";

        public const string ErrNotRecord = "{0}データがありません。\n{1}";
        public const string ErrFormInit = "画面の初期値取得に失敗しました。";
        public const string ErrNoLocation = "ロケーションがありません。";
        public const string ErrLocation = "出力対象のロケーションを選択して下さい。";
        public const string ErrTagLocation = "出力対象の（器具番号、ロケーション）を選択して下さい。";

        public const string ErrNotSelect = "{0}を指定して下さい";
        public const string ErrNotExist = "指定した{0}が存在しません";
        public const string ErrPath = "{0}のパスが不正です。\nパスを確認して下さい。";
        public const string ErrNotExistStandard = "グループ[{0}]用のカタログがありません。\n新規作成を行うか、他のグループの型番を使用してください。";

        public const string FailSearch = "検索に失敗しました。\n{0}";
        public const string FailUpdate = "メーカー/型番が空欄の行は更新されませんでした。";
        public const string FailDelete = "削除に失敗しました。\n{0}";
        public const string FailCreate = "作成に失敗しました。\n{0}";
        public const string SuccessCreate = "正常に作成されました。";
        public const string ErrSelectStandard = "グループを選択して下さい。";
        public const string ErrSelectCopyStandard = "コピー元グループを選択して下さい。";

        /// <summary>
        /// Begins with a newline so the prompt starts on its own command-line row, like the
        /// insertion prompt in BlockJig.
        /// </summary>
        public const string MsgInputPoint = "\n配線の{0}を選択";

        /// <summary>
        /// Shows a plain OK dialog with no icon and writes nothing to the log; the title defaults
        /// to empty.
        /// </summary>
        public static DialogResult Show(string msg, string title = "") => MessageBox.Show(msg, title);

        public static DialogResult Error(string msg)
        {
            SystemManager.Instance.LOGGER.Error(msg);
            return MessageBox.Show(msg, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult Error(Exception ex)
        {
            // Logs the whole exception object but shows only its Message to the user.
            SystemManager.Instance.LOGGER.Error(ex);
            return MessageBox.Show(ex.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult Error(string msg, Exception ex)
        {
            // The dialog joins the message and the exception text on two lines, while the log
            // records them as two separate entries.
            string message = $"{msg}\n{ex.Message}";
            SystemManager.Instance.LOGGER.Error(msg);
            SystemManager.Instance.LOGGER.Error(ex);
            return MessageBox.Show(message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult ErrorFormat(string frmt, params string[] msg)
        {
            // string.Format throws FormatException if frmt refers to an index beyond the number of
            // strings passed, for example CommandException given only one argument.
            var s = string.Format(frmt, msg);
            SystemManager.Instance.LOGGER.Error(s);
            return MessageBox.Show(s, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);            
        }

        public static DialogResult Information(string msg)
        {
            SystemManager.Instance.LOGGER.Info(msg);
            return MessageBox.Show(msg, "インフォメーション", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult InformationFormat(string frmt, params string[] msg)
        {
            var s = string.Format(frmt, msg);
            SystemManager.Instance.LOGGER.Info(s);
            return MessageBox.Show(s, "インフォメーション", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult Warning(string msg)
        {
            SystemManager.Instance.LOGGER.Warn(msg);
            return MessageBox.Show(msg, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Confirmation dialogs are not logged; callers compare the result with DialogResult.Yes,
        /// No or Cancel.
        /// </summary>
        public static DialogResult YesNo(string msg) => MessageBox.Show(msg, "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        public static DialogResult YesNoCancel(string msg) => MessageBox.Show(msg, "確認", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

        /// <summary>
        /// Logs the exception, then asks the user whether to continue with Yes and No buttons; the
        /// caller decides what each answer does.
        /// </summary>
        public static DialogResult ErrorInterruption(Exception ex)
        {
            SystemManager.Instance.LOGGER.Error(ex);
            return MessageBox.Show($"{ex.Message}\n処理を続行しますか?", "エラー", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
        }

    }
}
