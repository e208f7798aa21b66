/*
 * Caches the watari symbols on one page, grouped by signal code, together with the handles of the
 * wire-number symbols attached to them. Load must run before GetConnectedSymbols or IncludeWatari,
 * because both read the caches and these stay null until the first Load. Load rebuilds the caches
 * only when they are empty or forceReload is set, so symbols moved or added after that are not
 * seen until a reload. GetConnectedSymbols pairs the given symbols with other symbols on the page
 * that share their signal code.
 */
using EVNETO.Common;
using EVNETO.PageObject;
using System.Collections.Generic;
using System.Linq;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command.Helper
{
    class PageWatariSymbolManager
    {
        ILookup<string, WatariSymbol> watariLookupTableCache;
        ISet<string> watariWireNoHandlesCache;

        public PageWatariSymbolManager()
        {
            watariLookupTableCache = null;
            watariWireNoHandlesCache = null;
        }

        /// ページ内に配置された渡りシンボルの検索用ルックアップテーブルを作成。
        /// 作成後、変更は適用されないのでシンボルの移動、追加等があった場合は必ずとりなおすこと。
        public ILookup<string, WatariSymbol> Load(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, long pageId, Valrolio.Quavirel.EditorInput.Editor editor, bool forceReload = false)
        {
            if (watariLookupTableCache == null || forceReload)
            {
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("ページ内渡りシンボルロード");

                var factory = new PageObject.PageObjectFactory(tran, db, pageId);
                // A null result becomes an empty sequence, so the lookup and the handle set end up
                // empty rather than null.
                var watariSymbols = factory.GetAllSymbols<WatariSymbol>(db) ?? Enumerable.Empty<WatariSymbol>();
                watariLookupTableCache = watariSymbols.ToLookup(sym => sym.SignalCode);

                // Symbols without a wire-number symbol are skipped, and each remaining handle is
                // stored once.
                watariWireNoHandlesCache = new HashSet<string>(watariSymbols
                    .Select(sym => sym.GetWireNoSymbol(tran, db))
                    .Where(wireNo => wireNo != null)
                    .Select(wireNo => wireNo.Handle)
                    .Distinct());
            }
            else
            {
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("ページ内渡りシンボルロード：キャッシュ使用");
            }

            return watariLookupTableCache;
        }

        /// 指定された渡りシンボルと接続している渡りシンボルを求める
        public IEnumerable<WatariSymbol> GetConnectedSymbols(IEnumerable<WatariSymbol> inWatariSymbols)
        {
            if (!inWatariSymbols.Any())
                return Enumerable.Empty<WatariSymbol>();

            if (!watariLookupTableCache.Any())
                return Enumerable.Empty<WatariSymbol>();

            // Handles of the input symbols, used to keep the inputs themselves out of the result.
            var inHandles = inWatariSymbols.Select(sym => sym.Handle);

            // ページ内から検索する対象符号
            var searchSignalCodes = inWatariSymbols
                .Select(sym => sym.SignalCode) // 指定されたシンボルの信号記号を求める
                .Distinct()
                .Where(signalCode => watariLookupTableCache.Contains(signalCode));

            // ページ内から検索する対象符号のシンボルをつなげる
            List<WatariSymbol> findSymbols = new List<WatariSymbol>();
            foreach (var signalCode in searchSignalCodes)
            {
                findSymbols.AddRange(watariLookupTableCache[signalCode].Where(symbol => !inHandles.Contains(symbol.Handle)));
            }

            return findSymbols;
        }

        /// <summary>
        /// Returns true when the handle of the given wire number belongs to a symbol attached to a
        /// watari symbol from the last Load. A null argument gives false.
        /// </summary>
        public bool IncludeWatari(WireNoSymbol wireNo)
        {
            if (wireNo == null)
                return false;

            return watariWireNoHandlesCache.Contains(wireNo.Handle);
        }
    }
}
