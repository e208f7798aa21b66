/*
 * Keeps the user inside one drawing document for as long as an instance lives. The constructor
 * takes the active document, clears its implied selection, subscribes to the document manager's
 * lock-mode event and to the document's selection event, and turns off document activation. Each
 * command that starts is checked against an upper-cased allow list, then offered to OnCommand
 * subscribers, and a refused command gets its event vetoed. Dispose removes both subscriptions and
 * turns activation back on, so each instance must be disposed, normally by a using block.
 */
using Valrolio.Quavirel.ApplicationServices;
using System.Collections.Generic;

namespace EVNETO.Common.Utility
{
    /// <summary>
    /// コマンド無効化クラス
    /// DisposeすることでDisable状態が解除される
    /// 内部的にはDocument.Lockモードを利用しており、DocumentLockModeChangedイベントで実行可能なコマンドかを判定している。
    /// using句で抜けた際にコマンドを再実行することを考慮し、コマンド名は大文字、小文字の両方を例外判定する
    /// </summary>
    public class CommandDisabler : System.IDisposable
    {
        /// <summary>
        /// コマンド入力判定イベント
        /// </summary>
        /// <param name="sender">呼び出し元</param>
        /// <param name="globalCommand">入力されたコマンド名</param>
        /// <param name="allowExecute">コマンドの実行可否を設定する変数。実行可能な場合はtrue、実行不能の場合はfalseを設定する</param>
        public delegate void OnCommandHandler(object sender, string globalCommand, ref bool allowExecute);

        /// <summary>
        /// コマンド入力判定イベント
        /// 実行可否はイベントハンドラでallowExecuteに設定する
        /// </summary>
        public event OnCommandHandler OnCommand;

        /// <summary>
        /// 実行を許可するコマンド
        /// </summary>
        List<string> _allowCommand = new List<string>();

        /// <summary>
        /// 現在のドキュメント
        /// </summary>
        Valrolio.Quavirel.ApplicationServices.Document _curDocument;

        /// <summary>
        /// 暗黙的な選択を無効にするか。デフォルトtrue
        /// </summary>
        public bool DisableImpliedSelection { get; set; } = true;
        /// <summary>
        /// Exposes the live list itself, so its entries are the upper-cased names stored by
        /// AddAllowCommand.
        /// </summary>
        public IEnumerable<string> AllowedCommands => _allowCommand;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommandDisabler()
        {
            // This captured document is the one Dispose later detaches the selection handler from,
            // not whatever document is active at disposal time.
            _curDocument = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //  選択を解除しておく
            _curDocument.Editor.SetImpliedSelection(new Valrolio.Quavirel.DatabaseServices.ObjectId[] { });

            // コマンド入力
            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentLockModeChanged += OnDocumentLockModeChanged;

            // ドキュメント切り替えを封じる
            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentActivationEnabled = false;

            // 選択の変更があったタイミングで選択を解除する
            _curDocument.ImpliedSelectionChanged += OnImpliedSelectionChanged;
        }

        /// <summary>
        /// 選択後の変更タイミング（ドラック終了など）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnImpliedSelectionChanged(object sender, System.EventArgs e)
        {
            // With DisableImpliedSelection set to false, selections are left alone, but the
            // command filter in OnDocumentLockModeChanged still applies.
            if (DisableImpliedSelection)
            {
                if (sender is Valrolio.Quavirel.ApplicationServices.Document doc && doc != null)
                {
                    var currentCommand = doc.CommandInProgress;
                    // A selection made during an allowed command survives: with "MOVE" added, a
                    // CommandInProgress of "move" is upper-cased to "MOVE" and found in the list.
                    if (currentCommand != null && _allowCommand.Contains(currentCommand.ToUpper()))
                    {
                        return;
                    }

                    // The handler is detached before clearing so that, if the clear raises
                    // ImpliedSelectionChanged itself, this method is not entered again; it is
                    // re-attached so later selections are still cleared.
                    doc.ImpliedSelectionChanged -= this.OnImpliedSelectionChanged;
                    doc.Editor.SetImpliedSelection(new Valrolio.Quavirel.DatabaseServices.ObjectId[] { });
                    doc.ImpliedSelectionChanged += this.OnImpliedSelectionChanged;
                }
            }
        }

        /// <summary>
        /// コマンド入力時点での判定
        /// コマンド再入力時は現在のコマンドがNULLになる。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDocumentLockModeChanged(object sender, Valrolio.Quavirel.ApplicationServices.DocumentLockModeChangedEventArgs e)
        {
            //コマンド実行ならTrue
            if (!string.IsNullOrEmpty(e.GlobalCommandName))
            {
                // 注：現在はコマンド再実行では実行不能と判定されて呼ばれない。
                // 今後、実装された場合は実行可否の条件を別途実装する必要あり
                bool allowExec = _allowCommand.Contains(e.GlobalCommandName.ToUpper());

                // Subscribers get the list's verdict in allowExec and may change it either way.
                // With several subscribers, each sees the value left by the one before it, so the
                // last writer decides. An event with an empty command name skips all of this and
                // is never vetoed.
                OnCommand?.Invoke(this, e.GlobalCommandName, ref allowExec);

                if (allowExec)
                {
                    return;
                }

                //実行不許可コマンドは終了させる
                e.Veto();
            }
        }

        /// <summary>
        /// 実行を許可するコマンドを追加
        /// </summary>
        /// <param name="globalName"></param>
        public void AddAllowCommand(string globalName)
        {
            // Names are stored upper-case because both handlers upper-case the incoming command
            // name before the lookup, so "line" and "LINE" are the same entry and a repeat is
            // ignored. A null name throws at ToUpper.
            if (_allowCommand.Contains(globalName.ToUpper()))
            {
                return;
            }

            _allowCommand.Add(globalName.ToUpper());
        }

        /// <summary>
        /// 実行を許可しないコマンドを削除（実行を許可するリストからコマンドを削除）
        /// </summary>
        /// <param name="globalName"></param>
        public void RemoveAllowCommand(string globalName)
        {
            if (!_allowCommand.Contains(globalName.ToUpper()))
            {
                return;
            }

            // Uses the same upper-casing, so RemoveAllowCommand("line") undoes
            // AddAllowCommand("LINE").
            _allowCommand.Remove(globalName.ToUpper());
        }

        /// <summary>
        /// 実行を許可するコマンドを列挙で指定して追加
        /// </summary>
        /// <param name="globalNames"></param>
        public void AddAllowCommand(IEnumerable<string> globalNames)
        {
            // A null sequence is a no-op, but null entries inside it still reach the single-name
            // overload.
            if (globalNames == null)
            {
                return;
            }

            foreach (var c in globalNames)
            {
                AddAllowCommand(c);
            }
        }

        /// <summary>
        /// using句で抜けた時点でコマンド制限を解除
        /// </summary>
        public void Dispose()
        {
            // Undoes the constructor's subscriptions and its activation setting. The implied
            // selection is not restored.
            _curDocument.ImpliedSelectionChanged -= this.OnImpliedSelectionChanged;

            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentLockModeChanged -= this.OnDocumentLockModeChanged;
            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentActivationEnabled = true;
        }
    }
}
