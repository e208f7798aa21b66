/*
 * Creates, places and edits symbols on a drawing page, and can swap a symbol between its
 * horizontal and vertical forms. SymbolEditTool maps a block name or dwg path ending in "_H" or
 * "_V" to the opposite orientation. It also runs the attribute-edit dialog and writes the result
 * back, resizing device symbols from catalog values. SymbolInsertExecutor.GetInsertExecutor
 * returns a shared per-type executor from a static dictionary or a new
 * DefaultSymbolInsertExecutor, setting CurrentPage on it in both cases.
 * DefaultSymbolInsertExecutor creates the symbol, and an opposite-orientation copy when one
 * exists, inside a page transaction. InternalInsert then has the user pick a point, fits circuit
 * symbols to segments, sets the location, trims segments and opens the attribute dialog, keeping
 * only one orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.PageObject;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using Valrolio.Quavirel.ApplicationServices;
using EVNETO.GUI;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;
using EVNETO.ProjectObject;
using EVNETO.Common.Page;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// シンボル編集ツールクラス
    /// </summary>
    public class SymbolEditTool
    {
        #region 定数

        /// <summary> dwgファイル：水平向きシンボル名 末尾文字列</summary>
        private const string horizontalSymbolSuffixWithDwg = "_H.dwg";

        /// <summary> dwgファイル：垂直向きシンボル名 末尾文字列</summary>
        private const string verticalSymbolSuffixWithDwg = "_V.dwg";

        #endregion 定数


        /// <summary>
        /// 指定したシンボル名が水平向きシンボルか返す
        /// </summary>
        /// <remarks>
        /// 水平「＋垂直」＝用語集Glossaryでは「両向き」となっているが、
        /// dwg名は「垂直」シンボルでも有効・・・用語不統一？
        /// </remarks>
        /// <param name="blockName">シンボル名（ブロック名）</param>
        /// <returns></returns>
        public static bool IsHorizontalBlockName(string blockName)
        {
            // A name counts as horizontal unless it ends with "_V", so both "SW_H" and a name with
            // no suffix such as "SW" give true, and only "SW_V" gives false; a null name throws.
            return !blockName.EndsWith("_V");
        }

        /// <summary>
        /// シンボル回転を考慮した filepath を返す
        /// </summary>
        /// <param name="blockPath">ブロックパス</param>
        /// <returns></returns>
        public static string GetTurnedSymbolPath(string blockPath)
        {
            // Swaps the suffix of the file name, e.g. "...\SW_H.dwg" becomes "...\SW_V.dwg"; a
            // path with neither suffix yields null from GetTurnedName, and File.Exists(null) is
            // false, so null is returned.
            var name = GetTurnedName(blockPath, horizontalSymbolSuffixWithDwg, verticalSymbolSuffixWithDwg);
            // Callers treat null as "this symbol has no opposite-orientation form", so a swapped
            // path whose file is not on disk is reported the same way as a path with no suffix.
            if (!System.IO.File.Exists(name))
            {
                return null;
            }
            return name;
        }

        /// <summary>
        /// シンボル回転を考慮したブロック名を返す
        /// </summary>
        /// <param name="blockName">元のブロック名</param>
        /// <returns></returns>
        public static string GetTurnedSymbolBlockName(string blockName)
        {
            // Block-name form of the same swap, e.g. "SW_H" gives "SW_V" and "SW_V" gives "SW_H";
            // no file check is made, and an unsuffixed name gives null.
            return GetTurnedName(blockName, "_H", "_V");
        }

        /// <summary>
        /// Checks hSuff first and cuts exactly that many characters before appending the other
        /// suffix: for "AB_H" with "_H"/"_V", Remove(4 - 2) leaves "AB", giving "AB_V"; matching is
        /// case-sensitive, so "AB_h" returns null.
        /// </summary>
        private static string GetTurnedName(string name, string hSuff, string vSuff)
        {
            if (name.EndsWith(hSuff))
            {
                return name.Remove(name.Length - hSuff.Length) + vSuff;
            }

            if (name.EndsWith(vSuff))
            {
                return name.Remove(name.Length - vSuff.Length) + hSuff;
            }

            return null;
        }

        /// <summary>
        /// Only the handles of the modified segments are handed to WireInfoUpdater, together with
        /// the page and filter values given at construction.
        /// </summary>
        public static void UpdateWireInfos(Document doc, Editor editor, PageNode pageInfo, IEnumerable<WireElement> modifiedSegments, IEnumerable<TypedValue> filterValues)
        {
            SystemManager.Instance.LOGGER.Info("配線情報更新処理実行");
            var executor = new WireInfoUpdater(pageInfo, filterValues);
            executor.ExecuteFillOrClear(doc, modifiedSegments.Select((elem) => { return elem.Handle; }), false);
        }

        /// <summary>
        /// シンボル属性編集ダイアログを開く。
        /// </summary>
        /// <param name="tran">DB トランザクション</param>
        /// <param name="db">ドキュメントDB</param>
        /// <param name="symbol">編集対象の IJE シンボル</param>
        /// <returns>ダイアログへの入力に対して操作されたシンボルのステータス。</returns>
        public static SymbolEditStatus ShowFormEditAttributes(Transaction tran, Database db, PageSymbol symbol, bool enableContinue, bool isSort)
        {
            // Layer and text-style names of the drawing are read here to fill the dialog's
            // choices, inside the caller's transaction.
            var layerNames = DwgInfoUtils.GetLayerNames(tran, db);
            var textStyleNames = DwgInfoUtils.GetTextStyleNames(tran, db);
            var attribFields = symbol.GetAllAttributeFields(tran, db);
            // MAKER and CATALOGNO are captured before the dialog opens so they can be compared
            // with the edited values later; each is the first field with that tag, or null when
            // the symbol has no such attribute.
            var maker0 = attribFields.Where((i) => { return i.Tag == "MAKER"; }).Select((i) => { return i.TextString; }).FirstOrDefault();
            var catno0 = attribFields.Where((i) => { return i.Tag == "CATALOGNO"; }).Select((i) => { return i.TextString; }).FirstOrDefault();

            // The cast is reached only when IsCircuitSymbol() is true, because && stops evaluation
            // first; other symbols always get false.
            var isPrimaryConfigEnabled = symbol.IsCircuitSymbol() && ((CircuitSymbol)symbol).IsPrimaryConfigurable;
            var symbolXData = symbol.GetXData();
            // The option text stored in the symbol's XData becomes the catalog option passed to
            // the dialog; later code treats a null option as "no catalog option".
            var optionString = symbolXData.GetOption();
            var catalogOption = CatalogItemAttribute.FromString(optionString);

            var dlg = new FormEditPageSymbol(attribFields, textStyleNames, layerNames, enableContinue, symbol, isPrimaryConfigEnabled, catalogOption);
            dlg.Text += " ( " + symbol.GetBlockName(tran, db) + " ) ";
            // The helper is attached before ShowDialog so the dialog can use it, and it is used
            // again after saving to update the paired terminal.
            dlg.ContactHelper = new CContactHelper(db, symbol.PageNodeId);

            DialogResult ret = dlg.ShowDialog();
            bool isContinue = dlg.IsContinue;
            // Any dialog result other than OK returns Canceled before anything is written to the
            // symbol; IsContinue has already been read above but is then ignored.
            if (ret != DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.Info("属性値編集キャンセル、処理中断");
                return SymbolEditStatus.Canceled;
            }

            // カタログデータベースから属性値先行セットのシンボルの場合 → 仕様選択された属性値の編集ダイアログで変更・追加・削除がされた可能性がある
            if (dlg.Options != null)
            {
                // カタログ属性値データを最新に変更。
                catalogOption = dlg.Options;
            }

            // 属性の編集項目
            var dataItems = dlg.GetModifiedDataItems();
            SystemManager.Instance.LOGGER.InfoFormat("属性値編集 : 件数={0}", dataItems.Count);
            // Attributes and Option are written only when at least one field came back modified or
            // the catalog option text differs from symbol.Option; with no edits and an unchanged
            // option nothing is written here, though the symbol is still saved below.
            if (0 < dataItems.Count || (catalogOption != null && symbol.Option != catalogOption.ToString()))
            {
                symbol.Option = catalogOption == null ? null : catalogOption.ToString();
                symbol.SetAttributeFields(tran, db, dataItems, isSort);
            }
            
            // 機器シンボルのサイズパラメータのチェック・調整 x Maker, Catalog 属性値の編集ダイアログが呼ばれたタイミングで・・・
            var resizableDeviceSymbol = symbol as ResizableDeviceSymbol;
            // Only resizable device symbols go through the size handling below; for every other
            // symbol type this block is skipped.
            if (null != resizableDeviceSymbol)
            {
                // 編集後の Maker, CatalogNo（編集されていない場合は編集前の値）
                string maker2 = dataItems.ContainsKey("MAKER") ? dataItems["MAKER"].TextString : maker0;
                string catno2 = dataItems.ContainsKey("CATALOGNO") ? dataItems["CATALOGNO"].TextString : catno0;

                bool isChanged = false;

                // 属性値編集ダイアログ内でカタログ取得を行っていない場合 → Maker, CatalogNo をチェック、変更されている場合は、機器サイズ値をリセット
                var attrsFromCatalog = dlg.CatalogAttributes;
                // A null CatalogAttributes means no catalog lookup was done in the dialog, so only
                // a change of MAKER or CATALOGNO is checked; otherwise the catalog values decide
                // the sizes.
                if (null == attrsFromCatalog)
                {
                    // These are string value comparisons, so a change from null to "" is also
                    // treated as a change and resets the sizes.
                    if (maker0 != maker2 || catno0 != catno2)
                    {
                        resizableDeviceSymbol.ResetSizeParameters();
                        isChanged = true;
                    }
                }
                // 属性値編集ダイアログ内でカタログ取得を行っている場合 → カタログ値で機器サイズ値を設定
                else
                {
                    // The return value is not used; isChanged is set to true whatever
                    // UpdateResizableDeviceAttributes did, so a reset or failed parse also leads
                    // to the redraw below.
                    UpdateResizableDeviceAttributes(resizableDeviceSymbol, maker2, catno2, attrsFromCatalog);
                    isChanged = true;
                }

                // 配置済みを削除して再配置
                if (isChanged)
                {
                    // Height is adjusted before the holes are drawn with an identity matrix, and
                    // the active document is then regenerated; when there is no active document
                    // the regen is skipped.
                    resizableDeviceSymbol.AdjustHeight(tran, db);
                    resizableDeviceSymbol.DrawHoles(tran, db, Matrix3d.Identity);
                    Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    if (doc != null)
                    {
                        doc.Editor.Regen();
                    }
                }
            }

            //  10%可変機器 on/off
            if (dlg.IsChangePrimaryEnabled)
            {
                var circuitSymbol = symbol as CircuitSymbol;
                if (null != circuitSymbol)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("Primary編集可能シンボル : Primary={0}", dlg.IsPrimaryChecked);
                    circuitSymbol.SetPrimary(dlg.IsPrimaryChecked);
                }
            }
            // Saving comes after every change above, including SetPrimary and the size changes,
            // and the reload follows the save.
            symbol.AppSave(tran, db);
            symbol.AppLoad(tran, db);

            // The symbol is passed as CircuitSymbol, which is null for non-circuit symbols; what
            // UpdatePairTerminal does with null is decided there.
            if (null != dlg.ContactHelper)
            {
                // 連動シンボル処理
                dlg.ContactHelper.UpdatePairTerminal(symbol as CircuitSymbol);
            }

            // Continue tells InternalInsert's callers, through SymbolInsertResult.IsContinue, that
            // the user chose to keep going.
            if (isContinue)
            {
                return SymbolEditStatus.Continue;
            }
            else
            {
                return SymbolEditStatus.OK;
            }
        }


        /// <summary>
        /// 機器シンボルの関連属性値を更新する
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="maker"></param>
        /// <param name="catalogNo"></param>
        /// <param name="attrs"></param>
        /// <returns></returns>
        private static bool UpdateResizableDeviceAttributes(ResizableDeviceSymbol symbol, string maker, string catalogNo, Dictionary<string, string> attrs)
        {
            // A missing MAKER or CATALOGNO key becomes "", so a catalog result without them never
            // equals a non-empty edited value and triggers the reset below.
            string maker1 = attrs.ContainsKey("MAKER") ? attrs["MAKER"] : string.Empty;
            string catalogNo1 = attrs.ContainsKey("CATALOGNO") ? attrs["CATALOGNO"] : string.Empty;

            // 取得した属性の Maker, CatalogNo が編集結果と一致しない場合 → 機器サイズ値をリセット
            if (maker != maker1 || catalogNo != catalogNo1)
            {
                // This covers the case where the user fetched catalog data in the dialog and then
                // edited maker or catalog number, making the fetched sizes stale.
                SystemManager.Instance.LOGGER.InfoFormat("カタログ取得時からMaker,CatalogNo変更済み、機器サイズ設定値リセット : maker={0}, catalogNo={1}", maker1, catalogNo1);
                symbol.ResetSizeParameters();
                return true;
            }

            // カタログから取得した機器サイズ値を設定
            string height = attrs.ContainsKey("HEIGHT") ? attrs["HEIGHT"] : string.Empty;
            string holeX = attrs.ContainsKey("HOLEX") ? attrs["HOLEX"] : string.Empty;
            string holeY = attrs.ContainsKey("HOLEY") ? attrs["HOLEY"] : string.Empty;
            string holeR = attrs.ContainsKey("HOLER") ? attrs["HOLER"] : string.Empty;
            string holeW = attrs.ContainsKey("HOLEW") ? attrs["HOLEW"] : string.Empty;
            try
            {
                SystemManager.Instance.LOGGER.DebugFormat("機器シンボルサイズ設定値 : Height={0}, HoleX={1}, HoleY={2}, HoleR={3}, HoleW={4}", height, holeX, holeY, holeR, holeW);
                // All five values are parsed before any property is set, so a bad value in any of
                // them leaves the symbol unchanged until ResetSizeParameters runs in the catch.
                double valHeight = double.Parse(height);
                double valHoleX = double.Parse(holeX);
                double valHoleY = double.Parse(holeY);
                double valHoleR = double.Parse(holeR);
                double valHoleW = double.Parse(holeW);
                symbol.Height = valHeight;
                symbol.HoleX = valHoleX;
                symbol.HoleY = valHoleY;
                symbol.HoleDiameter = valHoleR;
                symbol.HoleInterval = valHoleW;
            }
            catch (Exception e)
            {
                // 機器サイズ値縮小・調整用のデフォルトデータをリセット
                symbol.ResetSizeParameters();

                string msg = string.Format("カタログDB取得値の不正 : \nMaker={0}, CatalogNo={1} \nHeight={2}, HoleX={3}, HoleY={4}, HoleR={5}, HoleW={6}"
                    , maker, catalogNo, height, holeX, holeY, holeR, holeW);
                Message.Error(msg, e);
            }
            // Every path returns true, both the mismatch reset and the parse attempt, whether it
            // succeeded or failed.
            return true;
        }

        #region シンボル編集結果種別

        /// <summary>
        /// シンボル編集結果種別
        /// </summary>
        public enum SymbolEditStatus
        {
            /// <summary>
            /// Canceled is returned only for a non-OK dialog result; OK and Continue both mean the
            /// edits were saved, and Continue also asks for another placement.
            /// </summary>
            Canceled = 0,
            OK = 1,
            Continue = 2,
        }

        #endregion
    }

    /// <summary>
    /// シンボル配置実行クラスの基底クラス
    /// </summary>
    public abstract class SymbolInsertExecutor
    {
        #region InsertExecutor群（URLだと代替先を考慮する余裕なし。よって、ブロック名・主クラス名での記述とする。） 

        /// <summary>
        /// クラス文字列から専用の InsertExecutor を取得
        /// </summary>
        private static readonly IDictionary<string, SymbolInsertExecutor> insertExecutors = new Dictionary<string, SymbolInsertExecutor>
        {
            { typeof(WatariSymbol).Name, new DefaultSymbolInsertExecutor(true) },
            { typeof(StretchCircuitSymbol).Name, new StretchSymbolInsertExecutor() },
            { typeof(SimpleTwistSymbol).Name, new SimpleTwistInsertExecutor() },
            { typeof(DuctDeviceSymbol).Name, new ResizableSymbolInsertExecutor(SymbolResizeExecutor.eResizeType.Both) },
            { typeof(RailDeviceSymbol).Name, new ResizableSymbolInsertExecutor(SymbolResizeExecutor.eResizeType.Horizontal) },
        };

        #endregion InsertExecutor群（URLだと代替先を考慮する余裕なし。よって、ブロック名・主クラス名での記述とする。） 

        #region SymbolInsertResultクラス

        /// <summary>
        /// シンボル配置結果クラス
        /// </summary>
        public class SymbolInsertResult
        {
            /// <summary>
            /// The setters are protected internal, so results can be built only within this
            /// assembly or by derived types; CancelResult is one shared instance with IsOk false.
            /// </summary>
            public bool IsOk { get; protected internal set; }
            public bool IsContinue { get; protected internal set; }
            public string InsertedSymbolHandle { get; protected internal set; }
            public IEnumerable<Segment> ModifiedSegments { get; protected internal set; }

            /// <summary>
            /// シンボル配置キャンセル時の結果情報
            /// </summary>
            public static readonly SymbolInsertResult CancelResult = new SymbolInsertResult { IsOk = false, IsContinue = false, InsertedSymbolHandle = null, ModifiedSegments = null };
        }
        #endregion SymbolInsertResultクラス
        
        #region SymbolInsertExecutor基底クラス実装

        /// <summary>
        /// シンボルのクラス名から シンボル配置実行クラスを取得する
        /// </summary>
        /// <param name="typeName">シンボルインスタンスのクラス名</param>
        /// <param name="currentPage">配置対象ページ情報</param>
        /// <returns></returns>
        public static SymbolInsertExecutor GetInsertExecutor(string typeName, PageNode currentPage)
        {
            // The key is the simple class name, e.g. "RailDeviceSymbol"; listed types get the one
            // shared instance from the static dictionary, so CurrentPage on that instance is
            // overwritten by each lookup.
            if (insertExecutors.ContainsKey(typeName))
            {
                SystemManager.Instance.LOGGER.InfoFormat("シンボル配置特殊処理使用 : type={0}", typeName);
                var reExecutor = insertExecutors[typeName];
                reExecutor.CurrentPage = currentPage;
                return reExecutor;
            }
            SystemManager.Instance.LOGGER.DebugFormat("シンボル配置通常処理使用 : type={0}", typeName);
            // Unlisted types get a new non-watari default executor on every call, so its
            // CurrentPage is never shared.
            return new DefaultSymbolInsertExecutor(false) { CurrentPage = currentPage };
        }

        /// <summary>
        /// コピーモードフラグ（true = 連図コピー時）
        /// </summary>
        public bool IsCopyMode { get; set; }

        /// <summary>
        /// 配置対象ページ情報
        /// </summary>
        public PageNode CurrentPage { get; internal set; }

        /// <summary>
        /// 自身が保持するシンボル情報からシンボルを生成配置するメソッド
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="ed"></param>
        /// <param name="path">配置対象ブロックdwgファイルパス</param>
        /// <returns></returns>
        public abstract SymbolInsertResult DoInsert(Document doc, Editor ed, string path, PageSymbol prevSymbol);

        /// <summary>
        /// 自身が保持するシンボル情報からシンボルを生成配置するメソッド
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        public abstract SymbolInsertResult DoInsert(Document doc, Editor ed, PageSymbol srcSymbol);

        /// <summary>
        /// 複写可否の判定
        /// </summary>
        /// <returns></returns>
        public virtual bool IsDuplicatable()
        {
            // Base default: every executor allows duplication unless a subclass overrides this.
            return true;
        }

        /// <summary>
        /// 回路シンボル／断線シンボル判定
        /// </summary>
        /// <returns></returns>
        public virtual bool IsWatari()
        {
            // Base default is false; DefaultSymbolInsertExecutor returns whatever it was
            // constructed with.
            return false;
        }

        /// <summary>
        /// シンボル配置直前処理：IJバッチ相当(ver.4.0.2.0以前)で行っていた使いやすさ向上対応
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="ed"></param>
        /// <returns></returns>
        public virtual bool BeforeInsert(Document doc, Editor ed)
        {
            // Base default does no preparation and lets insertion proceed by returning true.
            return true;
        }

        #endregion SymbolInsertExecutor基底クラス実装
    }

    /// <summary>
    /// シンボル配置デフォルト処理クラス、および共通処理クラス
    /// </summary>
    public class DefaultSymbolInsertExecutor : SymbolInsertExecutor
    {
        /// <summary>
        /// Fixed at construction: the WatariSymbol entry in the executor dictionary passes true,
        /// and the fallback executor passes false.
        /// </summary>
        readonly bool isWatari;

        public DefaultSymbolInsertExecutor(bool isWatari)
        {
            this.isWatari = isWatari;
        }

        /// <summary>
        /// 断線シンボルを描くための executor。
        /// </summary>
        /// <returns><c>true</c> if is watari; otherwise, <c>false</c>.</returns>
        public override bool IsWatari()
        {
            return this.isWatari;
        }

        /// <summary>
        /// 保持する情報からシンボルを生成配置する（シンボル配置デフォルト処理）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="ed"></param>
        /// <param name="blockPath">配置対象ブロックdwgファイルパス</param>
        /// <param name="prevSymbol"></param>
        /// <returns></returns>
        public override SymbolInsertResult DoInsert(Document doc, Editor editor, string blockPath, PageSymbol prevSymbol)
        {
            SystemManager.Instance.LOGGER.InfoFormat("シンボル配置処理実行（デフォルト処理） : blockPath={0}", blockPath);
            // Null when the block has no "_H"/"_V" suffix or its opposite-orientation dwg file is
            // missing; in that case only one symbol is created below.
            var turnedBlockPath = SymbolEditTool.GetTurnedSymbolPath(blockPath);
            SystemManager.Instance.LOGGER.InfoFormat("向き回転シンボル : path={0}", turnedBlockPath);

            SymbolInsertResult retResult = null;
            PageSymbol symbol = null, turnedSymbol = null;

            //ページ単位の Location に関する設定値は ページ処理のトランザクション内で行う必要あり
            //同一ページ内でトランザクションを入れ子にすると resetMLeaderStyleScale() の処理がおかしくなる
            var doTran2 = PageTransactionManager.GetForCurrentPage(doc , this.CurrentPage, false);
            // Both symbols are created inside the page transaction, in the current UCS; the lambda
            // always reports success.
            doTran2.ExecuteThrowOnError((tran, db, pageId) =>
            {
                // PageSymbol を生成
                var factory2 = new PageObjectFactory(tran, db, pageId);
                var ucs = editor.CurrentUserCoordinateSystem;
                symbol = factory2.CreatePageSymbolFromDwg(ucs, blockPath, false);
                // The opposite-orientation symbol is created alongside the main one, so both exist
                // in the drawing until InternalInsert keeps one of them.
                turnedSymbol = (turnedBlockPath != null) ? factory2.CreatePageSymbolFromDwg(ucs, turnedBlockPath, false) : null;
                return true;
            });

            // When the dwg could not be turned into a symbol, only an error is logged and the
            // caller gets CancelResult.
            if (symbol != null)
            {
                var db = doc.Database;
                var isNgComitted = false;
                // Placement runs in a separate database transaction that is committed only for an
                // OK result; an exception from InternalInsert passes through the using block and
                // skips the cleanup below.
                using (var tran = db.TransactionManager.StartTransaction())
                {
                    retResult = InternalInsert(tran, doc.Database, editor, symbol, turnedSymbol);
                    if (retResult == null || !retResult.IsOk)
                    {
                        isNgComitted = true;
                    }
                    else
                    {
                        tran.Commit();
                    }
                }

                // The symbols were created in the earlier page transaction, so after a failed or
                // cancelled placement their block references are erased in a new transaction that
                // is committed.
                if (isNgComitted)
                {
                    using (var tran = db.TransactionManager.StartTransaction())
                    {
                        if (symbol != null)
                        {
                            var blockRef = symbol.GetBlockReference(tran, db);
                            if (blockRef != null)
                            {
                                blockRef.UpgradeOpen();
                                blockRef.Erase();
                            }
                        }

                        if (turnedSymbol != null)
                        {
                            var blockRef = turnedSymbol.GetBlockReference(tran, db);
                            if (blockRef != null)
                            {
                                blockRef.UpgradeOpen();
                                blockRef.Erase();
                            }
                        }

                        tran.Commit();
                    }
                }
            }
            else
            {
                SystemManager.Instance.LOGGER.ErrorFormat("対象のシンボルdwgファイル解読不可 : file={0}", blockPath);
            }
            // CancelResult stands in for a null result, so callers always receive a non-null
            // object.
            return retResult ?? SymbolInsertResult.CancelResult;
        }

        /// <summary>
        /// 指定した元シンボルからシンボルを生成配置する。（シンボル配置デフォルト処理）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="ed"></param>
        /// <param name="srcSymbol">複製元のIJEシンボル</param>
        /// <returns></returns>
        public override SymbolInsertResult DoInsert(Document doc, Editor editor, PageSymbol srcSymbol)
        {
            SymbolInsertResult result = null;

            var doTran = PageTransactionManager.GetForCurrentPage(doc, this.CurrentPage, false);
            // The copy overload works entirely inside the page transaction, with no second
            // database transaction.
            doTran.ExecuteThrowOnError((tran, db, pageId) =>
            {
                var circuitSymbol = srcSymbol as CircuitSymbol;
                if (circuitSymbol != null)
                {
                    // These changes are made on srcSymbol itself before the copy is made from it:
                    // a circuit source loses its TableHandle, a wire source loses its wire-number
                    // symbol.
                    circuitSymbol.TableHandle = string.Empty;
                }
                var circuitWireSymbol = srcSymbol as CircuitWireSymbol;
                if (circuitWireSymbol != null)
                {
                    circuitWireSymbol.SetWireNoSymbol(tran, db, null);
                }

                // The opposite-orientation copy uses the swapped block name with no file check,
                // unlike the path overload; a name without "_H"/"_V" gives null and no second
                // copy.
                var pattern = SymbolEditTool.GetTurnedSymbolBlockName(srcSymbol.GetBlockName(tran, db));

                // コピー用シンボルを生成
                var factory = new PageObjectFactory(tran, db, pageId);
                var ucs = editor.CurrentUserCoordinateSystem;
                var symbol = factory.CopyPageSymbol(ucs, srcSymbol.GetBlockName(tran, db), srcSymbol);
                var symbol2 = (!string.IsNullOrEmpty(pattern)) ? factory.CopyPageSymbol(ucs, pattern, srcSymbol) : null;
                if (symbol != null)
                {
                    result = InternalInsert(tran, db, editor, symbol, symbol2);
                }
                else
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("PageSymbolコピー失敗 : handle={0}", srcSymbol.Handle);
                }
                // The lambda reports success only for a non-null result with IsOk true.
                return result != null && result.IsOk;
            });

            return result ?? SymbolInsertResult.CancelResult;
        }

        /// <summary>
        /// シンボル配置内部処理（デフォルト処理）
        /// シンボルのインスタンス生成直後で、コピーか、ブロックパスから作られたままの
        /// インスタンスが渡される。
        /// </summary>
        /// <param name="tran">DB トランザクション</param>
        /// <param name="db">ドキュメントDB</param>
        /// <param name="editor">カレント編集中のエディタ。</param>
        /// <param name="symbol">配置用に生成・取得した PageSymbol オブジェクト</param>
        /// <param name="turnedSymbol">向きを変更した PageSymbol オブジェクト</param>
        /// <returns></returns>
        protected SymbolInsertResult InternalInsert(Transaction tran, Database db, Editor editor
            , PageSymbol symbol, PageSymbol turnedSymbol = null)
        {
            // Expects freshly created or copied symbols; on success exactly one of symbol and
            // turnedSymbol stays in the drawing, and on cancel neither does.
            SystemManager.Instance.LOGGER.InfoFormat("シンボル配置内部処理（デフォルト処理）");

            BlockReference blockRef = null;
            IList<Segment> modifiedSegments = null;
            string handle = null;
            var isContinue = false;

            try
            {
                // 回路シンボルでない場合 → ブロック参照の縮尺を設定する。
                if (!symbol.IsCircuitSymbol())
                {
                    // The page scale, numerator divided by denominator, is applied only to device
                    // symbols; circuit symbols skip this block entirely.
                    double scale = CurrentPage.ScaleNumerator / CurrentPage.ScaleDenominator;
                    var deviceSymbol = symbol as DeviceSymbol;
                    if (deviceSymbol != null)
                    {
                        deviceSymbol.UpdatePageScale(tran, db, scale);
                        SystemManager.Instance.LOGGER.DebugFormat("機器シンボル縮尺設定 : ページ縮尺={0}", scale);
                    }
                }

                // シンボルを配置
                blockRef = symbol.GetBlockReference(tran, db);
                // A null point means the user cancelled picking; the block reference is erased,
                // any turned symbol deleted and saved, and CancelResult returned, which also
                // triggers the caller's cleanup.
                var xyPoint = BlockAttribJig.SelectPoint(tran, editor, blockRef);
                if (xyPoint == null)
                {
                    SystemManager.Instance.LOGGER.Info("配置位置指定キャンセル：処理終了");
                    blockRef.Erase();
                    // シンボル向き回転をサポートした場合は、向き回転を実施したシンボルのインスタンスも削除
                    if (turnedSymbol != null)
                    {
                        turnedSymbol.Delete();
                        turnedSymbol.AppSave(tran, db);
                    }
                    return SymbolInsertResult.CancelResult;
                }

                SystemManager.Instance.LOGGER.InfoFormat("シンボル配置：loc={0}", xyPoint.Value);
                // After the point is picked the symbol is reloaded and its block reference fetched
                // again, and the old reference object is disposed first.
                symbol.AppLoad(tran, db);
                blockRef.Dispose();
                blockRef = symbol.GetBlockReference(tran, db);

                // 配置先にセグメントがあるかチェック（配置位置を移動する前に）
                var lockedFilter = DwgInfoUtils.GetLockLayersFilterString(db);
                // The matcher is built with a selection filter made from the drawing's
                // locked-layer filter values and is used both for alignment and for trimming.
                var tagMatcher = new SegmentTrimTool(new SelectionFilter(lockedFilter.ToArray()));
                if (symbol.IsCircuitSymbol())
                {
                    var pageId = CurrentPage.Id.Id;
                    // Returns whether segments were found that match the circuit symbol at the
                    // picked point.
                    var matched = tagMatcher.AdjustCircuitSymbolPosition(tran, db, pageId, editor, symbol as CircuitSymbol);
                    if (!matched)
                    {
                        // シンボル向きを変更していない場合 → そのままトリムを終了
                        // シンボル向きを変更している場合   → 再度位置合わせの確認

                        if (turnedSymbol != null)
                        {
                            SystemManager.Instance.LOGGER.Info("配置先に合致するセグメント無し → シンボル向き変更");
                            // 向きを変更したシンボルの配置位置を調整
                            turnedSymbol.SetPosition(tran, db, xyPoint.Value);
                            turnedSymbol.AppLoad(tran, db);
                            matched = tagMatcher.AdjustCircuitSymbolPosition(tran, db, pageId, editor, turnedSymbol as CircuitSymbol);
                            if (matched)
                            {
                                SystemManager.Instance.LOGGER.Info("変更した向きに対応するセグメント有り → 向きを変更したシンボルを使用");
                                // 向きを変更したシンボルにユーザが入力した属性値を適応
                                var userAttrs = symbol.GetAllAttributeFields(tran, db).ToDictionary((attr) => { return attr.Tag; });
                                turnedSymbol.SetAttributeFields(tran, db, userAttrs, false);

                                // 配置済みのシンボル（BlockReference）は削除
                                blockRef.Erase();

                                // operation targets are PageSymbol
                                symbol = turnedSymbol;

                                // operation targets are BlockReference
                                blockRef = symbol.GetBlockReference(tran, db);

                                // 配置済みは削除したので、実体は無い
                                turnedSymbol = null;
                            }
                        }
                    }
                }

                // The location is set only after the orientation is settled, so it goes to
                // whichever symbol is kept.
                SetLocation(tran, db, editor, symbol);

                // シンボルの端子位置に重なるセグメントを端子に一致するようにトリム
                if (symbol.IsCircuitSymbol())
                {
                    var pageId = CurrentPage.Id.Id;
                    // Segments are trimmed only for circuit symbols; for other symbols
                    // modifiedSegments stays null, and so does the result's ModifiedSegments.
                    modifiedSegments = tagMatcher.TrimSegmentsByCircuitSymbol(tran, db, pageId, editor, CurrentPage.StyleType.OrderInPage, symbol as CircuitSymbol);
                }

                if (modifiedSegments != null)
                {
                    foreach (var seg in modifiedSegments)
                    {
                        seg.AppSave(tran, db);
                    }

                    SystemManager.Instance.LOGGER.InfoFormat("回路／機器シンボル配置 - セグメント変更： count={0}", modifiedSegments.Count);
                }

                // 属性設定
                SymbolEditTool.SymbolEditStatus status = SymbolEditTool.ShowFormEditAttributes(tran, db, symbol, true, !this.IsCopyMode);
                // The dialog always allows continuing, and sorting is enabled except in copy mode;
                // cancelling here deletes both orientations and returns CancelResult.
                if (status == SymbolEditTool.SymbolEditStatus.Canceled)
                {
                    SystemManager.Instance.LOGGER.Info("配置シンボル属性設定キャンセル：処理終了");
                    // シンボル向き回転をサポートした場合は、向き回転を実施したシンボルのインスタンスも削除
                    if (turnedSymbol != null)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("向き変更済みシンボルのインスタンス削除 : handle={0}", turnedSymbol.Handle);
                        turnedSymbol.Delete();
                        turnedSymbol.AppSave(tran, db);
                    }
                    symbol.Delete();
                    symbol.AppSave(tran, db);
                    return SymbolInsertResult.CancelResult;
                }

                // Continue here becomes the result's IsContinue, so callers can start the next
                // placement.
                isContinue = (status == SymbolEditTool.SymbolEditStatus.Continue);
                SystemManager.Instance.LOGGER.InfoFormat("連続配置モード : {0}", isContinue);

                // シンボル向きを回転をサポートした場合は、向き回転を実施しないシンボルのインスタンスを削除
                if (turnedSymbol != null)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("向き変更済みシンボルのインスタンス削除 : handle={0}", turnedSymbol.Handle);
                    turnedSymbol.Delete();
                    turnedSymbol.AppSave(tran, db);
                }

                // The kept symbol is saved and reloaded after all edits, and its handle is
                // captured afterwards for the result.
                symbol.AppSave(tran, db);
                symbol.AppLoad(tran, db);

                handle = symbol.Handle;
                SystemManager.Instance.LOGGER.InfoFormat("回路／機器シンボル配置 Commit：handle={0}", symbol.Handle);
            }
            catch (Exception e)
            {
                // The block reference in use is erased before the exception is rethrown, so the
                // exception reaches the caller.
                SystemManager.Instance.LOGGER.Error("シンボル配置処理（配置内部処理）エラー", e);
                if (blockRef != null)
                    blockRef.Erase();
                // 配置済みのPageSymbolは削除していない（なくなるべきでない）、ここではBlockRef相当のみ削除
                throw;
            }

            // On success the block reference object is disposed here, after all work on it is
            // done.
            if (blockRef != null)
                blockRef.Dispose();

            return new SymbolInsertResult
            {
                IsOk = true,
                IsContinue = isContinue,
                InsertedSymbolHandle = handle,
                ModifiedSegments = modifiedSegments,
            };
        }

        private void SetLocation(Transaction tr, Database db, Editor ed, PageSymbol symbol)
        {
            // A non-empty reference-edit board name overrides the page's own Location; an empty or
            // null name keeps CurrentPage.Location.
            string editTargetName = Cabinet.InnerBoard.GetRefEditBoardName();
            string pageLocation = CurrentPage.Location;
            if (!string.IsNullOrEmpty(editTargetName))
            {
                pageLocation = editTargetName;
            }

            var factory = new LocationFactory();
            factory.SetLocationToSymbol(tr, db, CurrentPage.Id.Id, symbol, pageLocation);
        }
    }
}
