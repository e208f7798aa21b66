/*
 * Replaces placed page symbols with one chosen in a dialog. OnCommand builds hidden template block
 * references for the chosen dwg and its turned variant, then calls InternalExecuteCommand
 * repeatedly; each pass picks one placed symbol for EditSymbol. EditSymbol gets a clone of a
 * template through InsertSymbol and CreateSymbol, copies attributes, extended data and rotation
 * from the old symbol, stretches nearby lines with ExtendWire, then deletes the old symbol.
 * Trackers built before the loop are evaluated after it, and Exit, run from the finally block,
 * erases the templates. With no symbol chosen, an idle handler opens a dwg for editing instead.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.GraphicsInterface;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.Cabinet;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Exception = System.Exception;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// シンボル置換コマンド
    /// </summary>
    public class CmdReplaceSymbol : PageCommand
    {
        /// <summary>選択シンボルパス</summary>
        private string _blockPath;

        /// <summary>同じ名称を左右反転した選択シンボルパス。存在しない場合はnullを設定する。</summary>
        private string _turnedBlockPath;

        /// <summary>選択シンボルのブロックレコードID</summary>
        private ObjectId? _blockId = null;

        /// <summary>反転した選択シンボルのブロックレコードID</summary>
        private ObjectId? _turnedBlockId = null;

        /// <summary>保存ページSymbolクラスマップ</summary>
        private static readonly IDictionary<string, Type> _pageSymbolClassMap
          = PageObjectFactory.AllPageSymbolTypes.ToDictionary(x => x.Name, x => x);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CmdReplaceSymbol()
        {
        }

        /// <summary>編集シンボルのdwgファイルパス</summary>
        public string EditSymbolPath { get; set; }

        /// <summary>
        /// コマンド実行処理
        /// </summary>
        [CommandMethod("IJE", "ReplaceSymbol", CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            // Declared outside the try and left null until after Init, so the finally block can
            // tell whether there is a reseter to dispose.
            UCSReseter ucsReseter = null;

            // Every exit from here passes through finally, including the early returns after a
            // cancelled Init or an empty dialog result, so Exit always runs once per command.
            try
            {
                // コマンド初期処理
                if (!Init())
                {
                    // 開始処理がキャンセルされた場合は終了する
                    return;
                }

                Document doc = Application.DocumentManager.MdiActiveDocument;
                // Created only after Init succeeds; disposing it in finally covers both normal
                // completion and exceptions thrown later in the command.
                ucsReseter = new UCSReseter(doc.Editor);

                // 機器図面番号編集のためにシンボル置換処理における装置同一性を確認する
                // （特例処理として、ここでは機器図面番号の有効化はさせない）
                WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

                // コイル接点更新確認のために、コイル接点更新可否を追跡する
                CoilSymbolTracker coilTracker = null;
                // The tracker, the coil tracker and the device linker are all created before any
                // symbol is replaced and evaluated only after the loop ends, so one evaluation
                // covers every replacement made in this run.
                coilTracker = CoilSymbolTracker.GetTracker(CoilSymbolTracker.EXECUTE_TYPE.ET_CURRENTONLY);

                // 機器名リンク処理クラス
                DeviceAttributeLinker deviceLinker
                    = new DeviceAttributeLinker(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path, _pageInfo.Id.Id);

                // 編集したいシンボル
                var formSelector = new FormInsertSymbol();

                // ベースとなるシンボルの選択
                System.Windows.Forms.DialogResult selectDialog = formSelector.ShowDialog();
                // Any dialog result other than OK, or an OK with no SymbolPath, leaves _blockPath
                // null and takes the edit-symbol branch below.
                _blockPath = selectDialog == System.Windows.Forms.DialogResult.OK ? formSelector.SymbolPath : null;

                if (null == _blockPath)
                {
                    // The dwg is not opened here; the path is stored so that OnIdle, registered
                    // next, can read it when the idle callback fires.
                    EditSymbolPath = formSelector.EditSymbolPath;
                    IJEApp.AppIdleManager.Instance.Regist(OnIdle);
                    SystemManager.Instance.LOGGER.Warn("シンボル選択結果が空：処理終了");
                    // Returning here still runs Exit, which finds both template ids null and
                    // erases nothing.
                    return;
                }

                // 反転シンボル片名
                _turnedBlockPath = SymbolEditTool.GetTurnedSymbolPath(this._blockPath);

                // 指定名の基準シンボルを用意
                var baseSymbolExecResult = CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                {
                    // Places a hidden block reference built from the chosen dwg; its id is reused
                    // as the clone source for every replacement in the loop and is erased again in
                    // Exit.
                    _blockId = this.GetBaseBlockRecord(tran, db, _blockPath);

                    // When no turned variant exists the path is null or empty, _turnedBlockId
                    // stays null, and InsertSymbol falls back to the selected symbol for both
                    // orientations.
                    if (!string.IsNullOrEmpty(_turnedBlockPath))
                    {
                        _turnedBlockId = this.GetBaseBlockRecord(tran, db, _turnedBlockPath);
                    }

                    return true;
                });

                // The user can replace several symbols in one command run; each pass handles one
                // pick.
                bool isContinue;
                do
                {
                    // Returns false only when the pick prompt yields nothing or EditSymbol reports
                    // an error, which ends the loop; a pick that is not a page symbol returns true
                    // and prompts again.
                    isContinue = this.InternalExecuteCommand(doc);
                    SystemManager.Instance.LOGGER.InfoFormat(
                        "シンボル属性編集コマンド実行 : 継続有無={0}", isContinue);
                }
                while (isContinue);

                // 機器図面番号の制御情報を設定する。
                var editedPageNumbers = tracker.Evaluate();
                // A non-null result holds the page numbers handed to ConnectedPageUpdater; null
                // means no connected page needs checking.
                if (editedPageNumbers != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, editedPageNumbers, null);
                }

                // 機器名リンク更新
                deviceLinker.ExecuteUpdate();

                // コイル接点更新確認とコマンドトリガー
                if (coilTracker != null)
                {
                    // ModifiedCoils is assigned before ExecuteCommand is called, and the command
                    // is triggered only when at least one coil is listed.
                    CoilContactsUpdater.ModifiedCoils = coilTracker.Evaluate(
                        CoilSymbolTracker.EXECUTE_TYPE.ET_CURRENTONLY);
                    if (CoilContactsUpdater.ModifiedCoils.Count > 0)
                    {
                        SystemManager.Instance.LOGGER.Info("コイル接点更新の必要有り");
                        CoilContactsUpdater.ExecuteCommand(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step, Init included, are logged as fatal and shown to the
                // user; the finally block still disposes the reseter and erases the templates.
                SystemManager.Instance.LOGGER.Fatal("シンボル置換", ex);
                Message.ErrorFormat(
                    "{0}コマンド実行中にエラーが発生しました。\r\n\r\n" +
                    "例外：{1}", "シンボル置換", ex.Message);
            }
            finally
            {
                if (ucsReseter != null)
                {
                    // Disposed before Exit, so the reseter's work is finished before the templates
                    // are erased.
                    ucsReseter.Dispose();
                }

                Exit();
            }
        }

        /// <summary>
        /// アイドル処理
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            // Read at idle time, so the value stored by OnCommand before registering this handler
            // is what gets opened.
            var dwgPath = EditSymbolPath;

            // File.Exists returns false for a null, empty or missing path, so in those cases
            // nothing is opened and the handler only detaches itself.
            if (File.Exists(dwgPath))
            {
                var document = DocumentCollectionExtension.Open(Application.DocumentManager, dwgPath);
                SystemManager.Instance.LOGGER.Warn("シンボル編集：処理終了");
            }

            // Detaches on both branches, whether or not a file was opened.
            Application.Idle -= OnIdle;
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <returns></returns>
        protected override bool Exit()
        {
            // Skips opening a transaction when no template was ever created, as on the
            // cancelled-dialog path.
            if (_blockId.HasValue || _turnedBlockId.HasValue)
            {
                var exitResult = CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                {
                    DBObject blockRecord = null;
                    if (_blockId.HasValue)
                    {
                        // Opened for write because Erase needs a writable object.
                        blockRecord = tran.GetObject(_blockId.Value, OpenMode.ForWrite);
                    }

                    if (blockRecord != null)
                    {
                        blockRecord.Erase();
                    }

                    // Reset before the second lookup so that, when _turnedBlockId has no value,
                    // the first template is not erased a second time.
                    blockRecord = null;
                    if (_turnedBlockId.HasValue)
                    {
                        blockRecord = tran.GetObject(_turnedBlockId.Value, OpenMode.ForWrite);
                    }

                    if (blockRecord != null)
                    {
                        blockRecord.Erase();
                    }

                    return true;
                });

                // Clearing both ids makes any later Exit call a no-op for the templates.
                this._blockId = null;
                this._turnedBlockId = null;
            }

            return base.Exit();
        }

        /// <summary>
        /// コマンド内部実行処理
        /// </summary>
        /// <param name="doc"></param>
        private bool InternalExecuteCommand(Document doc)
        {
            SystemManager.Instance.LOGGER.Info("属性編集");

            // ドキュメント取得
            Editor ed = doc.Editor;

            // オブジェクト選択(インスタンス制御版)
            UsePickOrPromptSelector selector = new UsePickOrPromptSelector(ed)
            {
                MessageForAdding = "\nシンボルの選択:",
            };

            // The command is flagged UsePickSet, so an existing pick-first selection can be used
            // before prompting.
            SelectionSet resSet = selector.GetSelection();

            // A null or empty selection is the only normal way out of the OnCommand loop, so
            // returning false here ends the command.
            if (resSet == null || resSet.Count == 0)
            {
                SystemManager.Instance.LOGGER.Error("オブジェクトが取得できませんでした。");
                return false;
            }

            // 処理継続フラグ
            bool isCommandExecStart = true;

            PageSymbol symbol = null;        // 処理対象シンボル
            string blockName = null;        // 処理対象ブロック名
            CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
            {
                // The selected ids are passed through GetLockLayerObjectIDs; when it returns none,
                // a warning with the first selected handle is logged and symbol stays null, so the
                // caller prompts again.
                var lockedIds = DwgInfoUtils.GetLockLayerObjectIDs(tran, resSet.GetObjectIds());

                if (1 > lockedIds.Count())
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "選択したオブジェクトが取得できない（ロック画層？） : handle={0}",
                        resSet.GetObjectIds()[0].Handle);
                    return true;
                }

                var clsf = new PageObjectFactory(tran, db, pageId);
                // Only the first id returned is handled; any other selected objects are ignored in
                // this pass.
                var objId = lockedIds[0];
                // GetPageSymbol yields null for objects that are not page symbols, which also
                // leads to another prompt.
                symbol = clsf.GetPageSymbol(objId);

                if (symbol != null)
                {
                    // ブロック名の取得
                    BlockReference br
                        = tran.GetObject(objId, OpenMode.ForRead) as BlockReference;
                    // The block name is kept because its orientation decides whether InsertSymbol
                    // uses the turned variant.
                    blockName = br.Name;
                }
                return true;
            });

            if (symbol == null)
            {
                // Returns true so the OnCommand loop asks for another symbol instead of ending.
                return isCommandExecStart;
            }

            // チップ実行コマンド反転フラグ
            bool isHorizontalSymbol = SymbolEditTool.IsHorizontalBlockName(blockName);

            // The result of EditSymbol becomes the loop's continue flag.
            return this.EditSymbol(doc, symbol, isHorizontalSymbol);
        }

        /// <summary>
        /// シンボルの編集処理を行います。
        /// </summary>
        /// <param name="doc">処理対象ドキュメント</param>
        /// <param name="symbol">処理対象シンボル</param>
        /// <param name="isHrizontal">指定シンボルが横向きの場合にはtrue、なければfalse</param>
        /// <returns>正常に処理された場合にはtrue、さもなければfalse</returns>
        public bool EditSymbol(Document doc, PageSymbol symbol, bool isHrizontal)
        {
            Editor editor = doc.Editor;

            string errorString = null;
            bool isInserted = false;

            if (symbol == null)
            {
                // A null symbol counts as success, so the caller keeps looping.
                return true;
            }

            #region 編集対象機能の処理

            IEnumerable<TypedValue> filterValues = null;
            CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
            {
                // ロック画層
                filterValues = DwgInfoUtils.GetLockLayersFilterString(db);
                return true;
            });

            #endregion 編集対象機能の処理

            // シンボル置換準備　自身の削除と新規シンボルの挿入を行う
            #region シンボル置換準備　自身の削除と新規シンボルの挿入を行う
            {
                // 上記線分群の端点に新規シンボルを配置する
                // 次の線分群の端点もあるため前の配置に引っ張られるのを防ぐためトランザクション内に記載しない
                SystemManager.Instance.LOGGER.InfoFormat(
                    "-- シンボル配置 -- BEGIN TRANSACTION --");
                // InsertSymbol can leave handle null when no symbol was created, so the
                // IsNullOrEmpty test below treats that like a failed insertion.
                string handle = string.Empty;
                // The new symbol is inserted at the old symbol's position, with the orientation of
                // the old block name deciding which template is cloned.
                if (!this.InsertSymbol(doc, editor, symbol.GetPosition(), isHrizontal, ref handle)
                    || string.IsNullOrEmpty(handle))
                {
                    // Without an insertion isInserted stays false, so the old symbol is not
                    // deleted further down and the drawing is left as it was.
                    SystemManager.Instance.LOGGER.Info(
                        "シンボル配置：属性編集キャンセルによる処理終了");
                }
                else
                {
                    isInserted = true;
                    // 挿入したシンボルデータの取得
                    CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                    {
                        PageObjectFactory clsf = new PageObjectFactory(tran, db, pageId);

                        // 新規作成したシンボルを指定したシンボルの属性内容，ハンドルIDに置換
                        PageSymbol newSymbol = clsf.GetPageSymbol(DwgInfoUtils.ToObjectId(db, handle));
                        // When the handle does not resolve to a page symbol, no data is copied and
                        // no wires are stretched, but the old symbol is still deleted below.
                        if (newSymbol != null)
                        {
                            // Only tags present on both symbols are copied. For example, new tags
                            // {A, B} and old tags {B, C} give {B: old value}; A keeps its default
                            // and C is dropped.
                            Dictionary<string, string> attrDic = new Dictionary<string, string>();
                            var prevAttributes = symbol.GetAttributeDictionary(tran, db);
                            foreach (var attrKey in newSymbol.GetAttributeDictionary(tran, db).Keys)
                            {
                                if (prevAttributes.ContainsKey(attrKey))
                                {
                                    var attr = prevAttributes.FirstOrDefault(x => x.Key == attrKey);
                                    attrDic.Add(attr.Key, attr.Value);
                                }
                            }

                            // Applied before the extended data copy so both steps act on the same
                            // new symbol within this transaction.
                            newSymbol.SetAttributes(tran, db, attrDic);

                            // 渡りシンボルの"遠端等"は特別処理する（置換対象から引き継ぐ→置換対象で再現性ある）
                            bool? correctDeparture = null;
                            var wataridst = newSymbol as WatariSymbol;
                            if (wataridst != null && symbol is WatariSymbol)
                            {
                                // Captured before CopyXDataFrom overwrites the new symbol's data
                                // with the old symbol's, and restored afterwards, so the departure
                                // flag comes from the new Watari symbol rather than the old one.
                                correctDeparture = wataridst.IsDeparture;
                            }

                            // The old symbol's extended data is the source for everything copied
                            // into the new symbol.
                            var xdata = symbol.GetXData();

                            // 回路シンボルは接点情報を新規シンボルのものにする
                            var circuitSymbol = newSymbol as CircuitSymbol;
                            if (circuitSymbol != null)
                            {
                                // Writing the new circuit symbol's contact into the copied data
                                // before CopyXDataFrom means the new symbol keeps its own contact
                                // while taking the rest from the old one.
                                xdata.SetContact(circuitSymbol.Contact);
                            }

                            // Copies the old symbol's extended data into the new symbol; the
                            // contact and departure values set around this call take precedence.
                            newSymbol.CopyXDataFrom(xdata);

                            // "遠端等"を置き換えて保存する
                            if (correctDeparture != null)
                            {
                                // Restores the value captured before the copy, undoing what
                                // CopyXDataFrom wrote for this flag.
                                wataridst.IsDeparture = (bool)correctDeparture;
                            }

                            // 挿入時にブレが生じたシンボルポインタ座標を修正する
                            // 図面上にて現在しているブロックレファレンスインスタンスを元にしてトランスフォームを行う
                            BlockReference beforeBlock = symbol.GetBlockReference(tran, db);
                            BlockReference newBlock = newSymbol.GetBlockReference(tran, db);
                            // When the old block reference cannot be read, the new block keeps
                            // whatever rotation it received when it was created.
                            if (beforeBlock != null)
                            {
                                // UpgradeOpen makes the reference writable for TransformBy;
                                // DowngradeOpen returns it to read mode afterwards.
                                newBlock.UpgradeOpen();

                                // 回転方向が勝手に決まるので修正
                                newBlock.TransformBy(Matrix3d.Rotation(beforeBlock.Rotation, newBlock.Normal, newBlock.Position));
                                // A rotation transform adds its angle to the current one, so an
                                // old rotation of π/2 applied to a new block at 0 leaves it at
                                // π/2, turned around its own insertion point.
                                newBlock.DowngradeOpen();
                            }

                            // シンボル属性保存
                            newSymbol.AppSave(tran, db);

                            // 挿入時に線へ差し込められなかったシンボルを線と結合処理する
                            this.ExtendWire(tran, db, editor, clsf, symbol, newSymbol);
                        }

                        return true;
                    });
                }
            }
            #endregion シンボル置換準備　自身の削除と新規シンボルの挿入を行う

            // シンボル置換内部処理　置換対象シンボルの削除
            #region シンボル置換内部処理　置換対象シンボルの削除
            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {
                // 置換したい対象シンボルを削除
                if (!isInserted) return true;
                // Deletion runs in a separate transaction after the new symbol has been saved, and
                // only when insertion succeeded, so a failed insertion never loses the original.
                symbol.Delete();
                // Saving after Delete records the deletion in the symbol's application data as
                // well as in the drawing.
                symbol.AppSave(tran, db);
                return true;
            });
            #endregion シンボル置換内部処理　置換対象シンボルの削除

            // エラー表示 - ループ外とするためにここで表示させる
            if (!string.IsNullOrWhiteSpace(errorString))
            {
                Message.Error(errorString);
            }

            // errorString is never assigned after its initialisation, so this returns true
            // whenever execution reaches here, and the OnCommand loop prompts again.
            return string.IsNullOrWhiteSpace(errorString);
        }

        /// <summary>
        /// Opens the symbol dwg in a separate in-memory database and returns the application name
        /// stored in its page symbol dictionary, or null when the dictionary is missing or reading
        /// fails.
        /// </summary>
        private string ReadSymbolDwgType(string blockPath)
        {
            string appName = null;

            using (var db = new Database(false, true))
            {
                try
                {
                    // The file is read with FileShare.Read and an empty password, so other readers
                    // can keep it open at the same time.
                    db.ReadDwgFile(blockPath, FileShare.Read, true, "");
                    try
                    {
                        // シンボルはPageSymbol前提
                        PageSymbolXDataIO symbolReader = DwgDictionaryUtils.LoadPageSymbolDictionary(db);
                        if (symbolReader != null)
                        {
                            appName = symbolReader.GetAppName();
                        }
                        else
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat(
                                "シンボルdwgファイル解読失敗 : blockPath={0}", blockPath);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading is logged, and appName stays null for the caller.
                    SystemManager.Instance.LOGGER.Error(
                        "シンボルdwgファイルからのクラス名取得失敗", ex);
                }
            }

            return appName;
        }

        /// <summary>
        /// シンボル挿入処理です。
        /// </summary>
        /// <param name="doc">処理対象ドキュメント</param>
        /// <param name="ed">処理対象エディター</param>
        /// <param name="position">挿入位置</param>
        /// <param name="isHrizontal">指定シンボルの向きが横向きの場合にはtrue、縦向きの場合にはfalse</param>
        /// <param name="handle">新しく挿入したシンボルのハンドル値、挿入されなかった場合にはnull</param>
        /// <returns></returns>
        private bool InsertSymbol(Document doc, Editor ed, Point3d position, bool isHrizontal, ref string handle)
        {
            #region シンボル配置

            #region シンボル配置：デフォルト

            SystemManager.Instance.LOGGER.InfoFormat(
                "シンボル配置処理実行（デフォルト処理） : blockPath={0}", this._blockPath);

            // The current page is fetched once and supplies the transaction, the scale and the
            // default location for the new symbol.
            var CurrentPage = SystemManager.Instance.ProjectTreeManager.CurrentPage();

            try
            {
                // 選択シンボルのブロックレコードIDとシンボルDWGパスも変数に入れておく。
                var srcBlkId = _blockId;
                var blkPath = _blockPath;
                // Only the file name is tested for orientation, the same way
                // InternalExecuteCommand tests the placed block's name.
                var selectFileName = Path.GetFileNameWithoutExtension(_blockPath);

                // 水平図面で左右反転シンボルを選択した場合は水平を挿入
                // 垂直図面で左右反転シンボルを選択した場合は垂直を挿入
                if (isHrizontal != SymbolEditTool.IsHorizontalBlockName(selectFileName))
                {
                    // Example: replacing a horizontal block while a non-horizontal file is
                    // selected makes the two flags differ, so the turned template is cloned; when
                    // no turned template exists, the selected one is used anyway.
                    if (this._turnedBlockId.HasValue)
                    {
                        srcBlkId = this._turnedBlockId;
                        blkPath = this._turnedBlockPath;
                    }
                }

                string lastInsertedHandle = null;
                // Handle starts as null, so if the transaction throws, the catch below returns
                // false with no handle set.
                handle = lastInsertedHandle;
                PageTransactionManager.GetForCurrentPage(doc, CurrentPage, false)
                  .ExecuteThrowOnError((tran, db, pageId) =>
                {
                    PageObjectFactory clsf = new PageObjectFactory(tran, db, pageId);

                    // 描画削除実施前に新規シンボルを作成、また配置もしておく
                    Matrix3d cs = ed.CurrentUserCoordinateSystem;
                    // Passing the editor's current UCS matrix makes the clone take on the active
                    // coordinate system before it is moved to position.
                    PageSymbol newSymbol = this.CreateSymbol(tran, db, cs, clsf, blkPath, srcBlkId);

                    // A null result leaves lastInsertedHandle null, so this method still returns
                    // true but EditSymbol sees an empty handle and keeps the old symbol.
                    if (newSymbol != null)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat(
                            "シンボル置換内部処理（デフォルト処理）");

                        #region シンボル挿入　内部処理（共通処理）

                        // The position from the old symbol is applied after cloning, overriding
                        // where the clone was placed by CreateSymbol.
                        newSymbol.SetPosition(tran, db, position);

                        try
                        {
                            #region 位置情報の設定（縮尺取得）

                            if (!newSymbol.IsCircuitSymbol())
                            {
                                // 機器シンボルにはページ縮尺を設定します
                                double currentScale = CurrentPage.ScaleNumerator / (double)CurrentPage.ScaleDenominator;

                                DeviceSymbol devicesidt = newSymbol as DeviceSymbol;
                                // Only DeviceSymbol instances receive the page scale; other
                                // non-circuit symbols are left unscaled.
                                if (devicesidt != null)
                                {
                                    devicesidt.UpdatePageScale(tran, db, currentScale);
                                    SystemManager.Instance.LOGGER.DebugFormat(
                                        "機器シンボル縮尺設定 : ページ縮尺={0}", currentScale);
                                }
                            }

                            Point3d? symbolInsertedPoint = position;
                            SystemManager.Instance.LOGGER.InfoFormat(
                                "シンボル配置：loc={0}", symbolInsertedPoint.Value);

                            #endregion 位置情報の設定（縮尺取得）

                            // AppNameを取得する
                            newSymbol.AppLoad(tran, db);

                            // 現在の編集ノードを識別します
                            #region 現在の編集ノードを識別します

                            string EditNodeName = Cabinet.InnerBoard.GetRefEditBoardName();
                            string ShisetuLocation = CurrentPage.Location;
                            // A non-empty board name from the reference-edit session takes
                            // precedence over the page's own location.
                            if (!string.IsNullOrEmpty(EditNodeName))
                                ShisetuLocation = EditNodeName; // ここに設定ノード名を入れておきます！

                            // 装置シンボルのXDataAppにlocationを書き込んでおきます
                            LocationFactory locationFactory = new LocationFactory();
                            // The location is written into the symbol before AppSave, so the saved
                            // data already carries it.
                            locationFactory.SetLocationToSymbol(tran, db, CurrentPage.Id.Id, newSymbol, ShisetuLocation);

                            #endregion 現在の編集ノードを識別します

                            // シンボル属性保存
                            newSymbol.AppSave(tran, db);

                            // AppNameを取得する
                            newSymbol.AppLoad(tran, db);

                            // The handle was assigned by CreateSymbol when the clone was appended
                            // to the drawing.
                            lastInsertedHandle = newSymbol.Handle;
                            SystemManager.Instance.LOGGER.InfoFormat(
                                "回路／機器シンボル配置 Commit：handle={0}", newSymbol.Handle);
                        }
                        catch (Exception ex)
                        {
                            SystemManager.Instance.LOGGER.Error("シンボル置換処理（配置内部処理）エラー", ex);
                            // Rethrowing after logging lets the outer catch turn the failure into
                            // a false return.
                            throw;
                        }

                        #endregion シンボル挿入　内部処理（共通処理）
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.ErrorFormat(
                            "対象のシンボルdwgファイル解読不可 : file={0}", _blockPath);
                    }

                    return true;
                });

                // A lambda cannot capture a ref parameter, so the handle is passed out through the
                // local and assigned only after the transaction completes.
                handle = lastInsertedHandle;
                return true;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error("シンボル置換失敗", ex);
                // Any exception, including one rethrown from inside the transaction, results in
                // false, which EditSymbol treats as a failed insertion.
                return false;
            }

            #endregion シンボル配置：デフォルト

            #endregion シンボル配置
        }

        /// <summary>
        /// 接点に接続できていない線を挿入したシンボルに接続する。
        /// </summary>
        /// <param name="tran">処理対象トランザクション</param>
        /// <param name="db">処理対象データベース</param>
        /// <param name="ed">処理対象オブジェクトエディター</param>
        /// <param name="factory">シンボル再構築時使用するファクトリー</param>
        /// <param name="preSimbol">置換前シンボル</param>
        /// <param name="symbol">挿入したシンボル</param>
        private void ExtendWire(Transaction tran, Database db, Editor ed,
            PageObjectFactory factory, PageSymbol preSimbol, PageSymbol symbol)
        {
            // Missing inputs end the method silently; no wire is changed.
            if (tran == null || db == null || factory == null
                || preSimbol == null || symbol == null)
            {
                return;
            }

            // 元シンボルの接点座標群が取得不可の場合は終了
            IEnumerable<Point3d> points = BlockUtility.GetConnectionPoints(tran, preSimbol.GetObjectID(db));
            // Connection points are taken from the old symbol, because those are where existing
            // lines end.
            if (!points.Any())
            {
                return;
            }

            // 接点座標群の付近にあるシンボルを取得
            // サーチウィンドウサイズ用のベクター生成
            double eqv = Tolerance.Global.EqualVector;
            // The window reaches the global EqualVector tolerance either side of each point in X
            // and Y, so only lines touching a connection point are found.
            Vector3d searchWindow = new Vector3d(eqv, eqv, 0);

            // 付近検索時のフィルター
            SelectionFilter filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, "LINE") });

            // 挿入したシンボルと関連する線分群
            List<WireElement> relatedWires = new List<WireElement>();
            foreach (var point in points)
            {
                PromptSelectionResult searchResult
                    = ed.SelectCrossingWindow(point - searchWindow,
                                             point + searchWindow,
                                             filter);

                // A line found near two connection points is added twice; later steps key wires by
                // endpoint, so the duplicate only repeats work.
                if (searchResult.Status == PromptStatus.OK && searchResult.Value.Count > 0)
                {
                    foreach (var objectId in searchResult.Value.GetObjectIds())
                    {
                        relatedWires.Add(factory.GetSymbol<Segment>(objectId));
                    }
                }
            }

            // 挿入したシンボルの座標群
            List<Point3d> relatedPoints = BlockUtility.GetConnectionPoints(tran, symbol.GetObjectID(db)).ToList();
            // Without connection points on the new symbol there is nothing to stretch lines to.
            if (!relatedPoints.Any())
            {
                return;
            }

            // X、Y、Zの優先順位で昇順ソート
            relatedPoints.Sort((x, y) => this.PointComparer(x, y));

            // 同じ線分を元に線を引き延ばす場合に使う
            List<Segment> lastDrawnWireList = new List<Segment>();
            // Both lists live across all connection points: a stretched segment is never stretched
            // again, and a point already assigned to a group is not processed again.
            List<Point3d> drawnedConnectionPointList = new List<Point3d>();

            foreach (var pt in relatedPoints)
            {
                if (drawnedConnectionPointList.Contains(pt))
                {
                    continue;
                }

                // 復帰点ごとに探索対象の接点座標を記録する
                Dictionary<Point3d, Segment> segmentDict = new Dictionary<Point3d, Segment>();

                foreach (WireElement wire in relatedWires)
                {
                    Segment segment = wire as Segment;
                    // Oblique segments are skipped; only segments for which IsOblique is false are
                    // candidates for stretching.
                    if (segment == null || segment.IsOblique())
                    {
                        continue;
                    }

                    Point3d wireStartPt = segment.GetFromPoint();
                    Point3d wireEndPt = segment.GetToPoint();
                    double s = pt.DistanceTo(wireStartPt);
                    // s and t are distances to the two ends; the test that follows picks the end
                    // farther from pt, with ties going to the end point.
                    double t = pt.DistanceTo(wireEndPt);

                    // 回路シンボルの接続領域中の接続点のうち、
                    // 挿入したシンボルの接続点と近い座標
                    Point3d wireTargetPt = (s > t) ? wireStartPt : wireEndPt;

                    // 回路シンボルの接続点から選択中の座標へのベクター
                    Vector3d drectionVec = pt - wireTargetPt;

                    // The vector from that far end to pt is parallel to the segment only when pt
                    // lies on the line through the segment, so only collinear segments are
                    // recorded.
                    if (drectionVec.IsParallelTo(wireStartPt - wireEndPt))
                    {
                        // When two segments share an endpoint, the first one found keeps that key.
                        if (!segmentDict.ContainsKey(wireStartPt))
                        {
                            segmentDict.Add(wireStartPt, segment);
                        }

                        if (!segmentDict.ContainsKey(wireEndPt))
                        {
                            segmentDict.Add(wireEndPt, segment);
                        }
                    }
                }

                if (segmentDict.Any())
                {
                    List<Point3d> keys = segmentDict.Keys.ToList();

                    // 1つを用いれば重複処理が減る傾向にあるので常に1つを使う
                    var pair = segmentDict.FirstOrDefault();

                    // 1つ目から終端末を算出
                    LineSegment3d geo = pair.Value.GetAsLineSegment3d();
                    // d is the direction of the first recorded segment and is used to find other
                    // connection points lying on the same line.
                    Vector3d d = geo.StartPoint - geo.EndPoint;

                    // すでに選択中の渡りリンク端末上にあるシンボル座標は
                    // 2本の線がL型で接続されていいるためスキップする
                    // ある一点の座標の反対側に線分が存在しない場合
                    // 派茎上の選択中の座標に接続された線として注目するために
                    // 復帰側の座標を記録する
                    if (keys.Contains(pt))
                    {
                        // L型で接続された線の場合に外側の線分側の座標群のみを記録
                        List<Point3d> removeKeyList = new List<Point3d>();
                        // pt already coincides with a wire end, so it is connected; every key
                        // belonging to that wire is removed so it is not stretched from this
                        // point.
                        if (segmentDict.ContainsKey(pt))
                        {
                            Segment s = segmentDict[pt];
                            // Reference comparison finds all keys pointing at the same segment
                            // object, normally its two endpoints.
                            var lineTargetTemp = segmentDict.Where(x => x.Value == s);
                            foreach (var linePair in lineTargetTemp)
                            {
                                removeKeyList.Add(linePair.Key);
                            }

                            foreach (var removeKey in removeKeyList)
                            {
                                segmentDict.Remove(removeKey);
                            }

                            // keys is rebuilt because the earlier list still holds the removed
                            // endpoints.
                            keys = segmentDict.Keys.ToList();
                        }
                    }
                    else
                    {
                        // An unconnected pt joins the candidate list and is marked so later passes
                        // of the outer loop skip it.
                        keys.Add(pt);
                        drawnedConnectionPointList.Add(pt);
                    }

                    // 復帰座標と選択中の座標を繋げば
                    // 挿入するシンボルと置き換えられる候補となる決め込まれた座標が得られるので
                    // 引っ張る点の候補を整列させます
                    foreach (Point3d targetPt in relatedPoints.Where(x => x != pt))
                    {
                        if (drawnedConnectionPointList.Contains(targetPt))
                        {
                            continue;
                        }

                        // A connection point is grouped with pt when it lies along d from pt, or
                        // when it is not yet a key; each one added is marked as handled.
                        if (((targetPt - pt).IsParallelTo(d)) || !keys.Contains(targetPt))
                        {
                            keys.Add(targetPt);
                            drawnedConnectionPointList.Add(targetPt);
                        }
                    }

                    // Sorting with PointComparer orders wire ends and connection points along the
                    // line, so neighbours in keys are neighbouring positions.
                    keys.Sort((x, y) => this.PointComparer(x, y));

                    // 点の数を把握する
                    bool i = true; // 初期値をtrueにすることで２回に一回の処理ができるようになる

                    Segment drawnedWire = null;

                    foreach (Point3d keyPt in keys)
                    {
                        // 偶数か否か手確認のフラグです
                        if (!relatedPoints.Contains(keyPt))
                        {
                            // Only the new symbol's connection points are moved to; wire endpoints
                            // in keys are skipped as targets.
                            continue;
                        }

                        int index = keys.IndexOf(keyPt);
                        if (index < 0)
                        {
                            continue;
                        }

                        // 偶数か奇数か確認する
                        i = ((relatedPoints.IndexOf(keyPt) + 1) % 2) == 1;

                        // Just above, i is set true when keyPt sits at an even position in
                        // relatedPoints; it chooses the neighbour in the index-mod-3 case 1 below.
                        Point3d? adjoiningPt = null;
                        switch (index % 3)
                        {
                            // Example: with keys [E, P, Q] sorted, index 0 pairs with keys[1]; the
                            // last key has no next neighbour and is left with null.
                            case 0: if (index < (keys.Count - 1)) { adjoiningPt = keys[index + 1]; } break;
                            // With i true this picks keyPt itself, which makes the symbol vector
                            // zero and prevents any stretch below; with i false it picks the
                            // previous key.
                            case 1: adjoiningPt = keys[i ? index : index - 1]; break;
                            // Index 2 always pairs with the previous key.
                            case 2: adjoiningPt = keys[index - 1]; break;
                        }

                        // シンボルの接点→前のキーまでの内これって同じ線ですか？
                        // ここで刺さなかった場合L型は刺さなくても良くなる
                        if (adjoiningPt != null && segmentDict.ContainsKey((Point3d)adjoiningPt))
                        {
                            // The neighbour must be a recorded wire end; its segment is the one
                            // that would be stretched.
                            drawnedWire = segmentDict[(Point3d)adjoiningPt];
                        }
                        else
                        {
                            drawnedWire = null;
                        }

                        // No neighbour, no wire at it, or a wire already stretched in this call
                        // means nothing is drawn for this point.
                        if ((adjoiningPt == null) || (drawnedWire == null) || lastDrawnWireList.Contains(drawnedWire))
                        {
                            continue;
                        }

                        // 描画済みの線分群に含まれない線分のみを検索している状態かつ
                        // adjoiningPt変数に線分座標を格納済み状態

                        // 平行線か確認するために線のベクターを求める
                        Vector3d refainWireVect = drawnedWire.GetFromPoint() - drawnedWire.GetToPoint();
                        // Runs from keyPt to the neighbouring wire end; the segment is stretched
                        // only if this runs along the segment's own direction.
                        Vector3d refainSymbolVect = (Point3d)adjoiningPt - keyPt;

                        // 平行と垂直の確認作業　ゼロベクトルは無効
                        bool s1 = refainWireVect.IsParallelTo(refainSymbolVect);
                        bool s2 = refainWireVect.IsZeroLength();
                        bool s3 = refainSymbolVect.IsZeroLength();
                        // Zero-length vectors are rejected separately because a parallel test
                        // against a zero vector gives no usable direction.
                        if (s1 && (!s2) && (!s3))
                        {
                            // 対象線分の始端点が選択された初期点と一致する場合は新しく対象線分の始端点を引っ張る
                            // 逆側の終端で対象線分に接続されている場合は終端を引っ張る
                            if (drawnedWire.GetFromPoint() == (Point3d)adjoiningPt)
                            {
                                // Passing null for the other end appears to leave that end in
                                // place; only the end at the neighbour moves to keyPt.
                                drawnedWire.SetPoints(tran, db, keyPt, null);
                                // Recording the segment prevents a later connection point from
                                // moving the same segment again.
                                lastDrawnWireList.Add(drawnedWire);
                            }
                            else if (drawnedWire.GetToPoint() == (Point3d)adjoiningPt)
                            {
                                drawnedWire.SetPoints(tran, db, null, keyPt);
                                lastDrawnWireList.Add(drawnedWire);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 作成したシンボルをNewObjectTableRecordへ格納して返します
        /// </summary>
        /// <param name="tran">処理対象トランザクション</param>
        /// <param name="db">処理対象データベース</param>
        /// <param name="cs">配置位置の座標系</param>
        /// <param name="factory">シンボル作成時に使用するファクトリー</param>
        /// <param name="blkPath">配置したいシンボルのdwgファイルパス</param>
        /// <param name="blkId">配置したいシンボルの基準ブロックID</param>
        /// <returns></returns>
        private PageSymbol CreateSymbol(
            Transaction tran, Database db, Matrix3d cs, PageObjectFactory factory,
            string blkPath, ObjectId? blkId)
        {
            #region pageXDataSymbol処理

            // 属性タグから新規シンボルを作成する
            PageSymbol newSymbol = null;
            // The symbol dwg is read into a separate in-memory database only to learn which page
            // symbol class to create; the geometry comes from the template clone below.
            using (Database symbolDB = new Database(false, true))
            {
                try
                {
                    // 引数で指定した図枠dwgファイルを読み込みモードで開く
                    symbolDB.ReadDwgFile(blkPath, FileShare.Read, true, "");

                    // シンボル判別はPageSymbol前提
                    PageSymbolXDataIO symbolReader = DwgDictionaryUtils.LoadPageSymbolDictionary(symbolDB);

                    // シンボル作成　保存ページ形式の要否を判別して該当名のクラスを作る
                    if (symbolReader != null)
                    {
                        // An application name with no matching class stops creation, and no block
                        // reference is cloned or appended.
                        if (!_pageSymbolClassMap.ContainsKey(symbolReader.GetAppName()))
                        {
                            return null;    // 定義外の保存クラス名 → 終了
                        }

                        Type customType = _pageSymbolClassMap[symbolReader.GetAppName()];
                        // Every mapped type must have a constructor taking a handle string and a
                        // page node id; the handle starts empty and is filled after the clone is
                        // appended.
                        newSymbol = Activator.CreateInstance(
                                        customType,
                                        string.Empty,
                                        CurrentPageTransaction.PageNodeId)
                                      as PageSymbol;

                        // The new object starts with the extended data stored in the symbol dwg.
                        newSymbol.CopyXDataFrom(symbolReader);
                    }
                }
                catch (Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error(ex);
                    // Read or creation errors are logged and yield null, which InsertSymbol
                    // handles as a failed insertion.
                    return null;
                }
            }

            // ブロックレファレンスの挿入
            string instertedHandle = string.Empty;
            // The clone is appended to the space that is current in the database, opened for write
            // so AppendEntity can add to it.
            BlockTableRecord mySpace = (BlockTableRecord)tran.GetObject(
                db.CurrentSpaceId, OpenMode.ForWrite);

            // 取得したブロックレファレンスを視点位置に対応しているか判定して配置する
            using (var originalBlockReference = tran.GetObject(blkId.Value, OpenMode.ForWrite).Clone() as BlockReference)
            {
                // 新しいシンボルのvisibleプロパティを可視状態にする
                originalBlockReference.Visible = true;

                // 現座標が指定している座標系反映座標を引き出してトランジション
                // 配置先の座標系情報をセットする必要がある
                originalBlockReference.TransformBy(cs);

                // IJCAD図面空間に配置済みのブロックテーブルレコードを可視状態にしてIdを記録する
                mySpace.AppendEntity(originalBlockReference);
                // Registering the clone with the transaction makes it commit or roll back together
                // with the rest of the insertion.
                tran.AddNewlyCreatedDBObject(originalBlockReference, true);
                // The handle is read after AppendEntity, once the clone has a database id.
                instertedHandle = originalBlockReference.ObjectId.Handle.ToString();
            }

            // A dwg without a page symbol dictionary still yields a symbol: the clone is wrapped
            // as a DeviceSymbol.
            if (newSymbol == null)
            {
                // シンボル識別されない場合はページ図面に配置したブロックを登録する
                newSymbol = new DeviceSymbol(instertedHandle, CurrentPageTransaction.PageNodeId);
            }
            else
            {
                // CurrentPageSymbol型変数newSymbol名称変更を回避するため
                newSymbol.Handle = instertedHandle.ToString();
            }

            // Saving and then loading refreshes the object from what was written to the drawing
            // for the new handle.
            newSymbol.AppSave(tran, db);
            newSymbol.AppLoad(tran, db);

            #endregion pageXDataSymbol処理

            // blkId must hold a value; when it does not, reading Value throws and the exception
            // leaves this method.
            return newSymbol;
        }

        /// <summary>
        /// 指定したdwgファイルから<see cref="AttributeDefinition"/>クラスのインスタンスを
        /// 取得してそのプロパティに同じもの持たせた<see cref="AttributeReference"/>クラスの
        /// インスタンスを属性として持つ<see cref="BlockReference"/>のインスタンスを配置する
        /// </summary>
        /// <returns>配置したBlockReference インスタンスのObjectId</returns>
        private ObjectId GetBaseBlockRecord(Transaction tran, Database db, string blkPath)
        {
            // AttributeDefinitionをAttributeReferenceに変換するための処理を定義
            Action<BlockReference, ObjectId> beforeInsertingBlockReference = (blockReference, id) =>
            {
                // 受け取ったオブジェクトがAttributeDefinitionクラスでない場合は何もしない
                if (!DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                {
                    // Entities other than attribute definitions need no attribute reference, so
                    // they are passed over.
                    return;
                }

                // 対象ブロックレファレンス（現状挿入中の内容）にAttributeReferenceクラスのインスタンスを追加する
                using (Transaction newTran = blockReference.Database.TransactionManager.StartTransaction())
                {
                    // A separate transaction on the block reference's database lets each attribute
                    // be committed as soon as it is built.
                    AttributeDefinition attbtDef = newTran.GetObject(id, OpenMode.ForRead) as AttributeDefinition;

                    using (AttributeReference attbtRef = new AttributeReference())
                    {
                        attbtRef.SetDatabaseDefaults(blockReference.Database);
                        // Setting the attribute from the definition with the reference's
                        // BlockTransform places it relative to the inserted block.
                        attbtRef.SetAttributeFromBlock(attbtDef, blockReference.BlockTransform);
                        attbtRef.LockPositionInBlock = false;
                        attbtRef.Invisible = attbtDef.Invisible;
                        attbtRef.Tag = attbtDef.Tag;
                        attbtRef.TextString = attbtDef.TextString;
                        // Tag, text and visibility are copied explicitly after
                        // SetAttributeFromBlock so they match the definition exactly.
                        ObjectId attBtRefId = blockReference.AttributeCollection.AppendAttribute(attbtRef);

                        // 追加した属性マテリアルをデータベースに登録させます
                        newTran.AddNewlyCreatedDBObject(attbtRef, true);
                    }

                    // Each attribute reference is committed here, independently of the outer
                    // transaction.
                    newTran.Commit();
                }
            };

            // dwgファイルからAttributeDefinitionを取得しAttributeReferenceへ変換したうえで
            // BlockReferenceをコレクションに追加させる
            Matrix3d cs = Matrix3d.Rotation(0.0, Vector3d.XAxis, new Point3d(0.0, 0.0, 0.0));
            // A zero-angle rotation is the identity matrix, so the template is built without any
            // extra rotation or move.
            ObjectId outputId = DwgInfoUtils.CreateSymbolFromDwg(tran, db, cs, blkPath,
                (blockReference, id) => beforeInsertingBlockReference(blockReference, id), true);

            // 不可視にする
            BlockReference newSymbol = tran.GetObject(outputId, OpenMode.ForWrite) as BlockReference;
            // Kept invisible because it is only a template; CreateSymbol makes each clone visible,
            // and Exit erases the template.
            newSymbol.Visible = false;

            return outputId;
        }

        /// <summary>
        /// 座標値の値をXYZ順で比較したint値を返却します
        /// </summary>
        /// <param name="x">比較する座標</param>
        /// <param name="y">比較する座標</param>
        /// <returns></returns>
        private int PointComparer(Point3d x, Point3d y)
        {
            Point3d cmpPointX = x;
            Point3d cmpPointY = y;

            // Comparison is lexicographic with tolerance: (2, 7, 0) against (3, 1, 0) is decided
            // by X alone, while (2, 7, 0) against (2, 1, 0) falls through to Y and returns a
            // positive value.
            if (!MathUtility.IsEqualRealPoint(cmpPointX.X, cmpPointY.X))
            {
                // Points whose X values differ beyond the tolerance are ordered by X.
                return cmpPointX.X.CompareTo(cmpPointY.X);
            }

            if (!MathUtility.IsEqualRealPoint(cmpPointX.Y, cmpPointY.Y))
            {
                return cmpPointX.Y.CompareTo(cmpPointY.Y);
            }

            // Z is compared only when X and Y are equal within tolerance.
            if (!MathUtility.IsEqualRealPoint(cmpPointX.Z, cmpPointY.Z))
            {
                return cmpPointX.Z.CompareTo(cmpPointY.Z);
            }

            // Points equal within tolerance on all three axes compare as equal, so sorting keeps
            // no fixed order between them.
            return 0;
        }
    }
}

#pragma warning restore 1591
