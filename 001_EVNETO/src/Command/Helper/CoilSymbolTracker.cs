/*
 * Snapshots the tag and location of each coil symbol on the current page or on every page, then
 * re-reads the same pages and reports which coils changed. GetTracker builds a tracker and calls
 * Mark at once, so the snapshot reflects the drawing before the caller edits it; Evaluate must run
 * afterwards. Both public methods open each page through a read transaction and delegate to
 * private per-page overloads. The private Mark fills any dictionary keyed by page node id, and
 * Evaluate reuses it to build a fresh map to compare against the stored one. The result maps page
 * node id to the coils whose tag or location differs, holding both the old and the new values.
 */
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
	/// <summary>
	/// コイルシンボルの状態監視
	/// </summary>
	public class CoilSymbolTracker
	{
		/// <summary>
		/// 監視コイルシンボル指定指定タイプ
		/// </summary>
		public enum EXECUTE_TYPE
		{
			/// <summary>実行無し(何もしない)</summary>
			ET_NONE = 0,
			/// <summary>カレント図面のみ</summary>
			ET_CURRENTONLY,
			/// <summary>全ての図面</summary>
			ET_ALL
		}

		/// <summary>実行指定</summary>
		private EXECUTE_TYPE _executeType;
		/// <summary>監視開始開時データMap&lt;differpageId, CoilUpdatingDatas&gt;</summary>
		private Dictionary<long, CoilUpdatingDatas> _beforeUpdatingDataMap;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="executeType"></param>
		internal CoilSymbolTracker(EXECUTE_TYPE executeType)
		{
			// The chosen type is used only by Mark; Evaluate takes its own type argument, so the
			// scope compared can differ from the scope marked.
			_executeType = executeType;
			// Snapshot keyed by page node id; Mark only ever adds pages and handles to it, never
			// removes them.
			_beforeUpdatingDataMap = new Dictionary<long, CoilUpdatingDatas>();
		}



		/// <summary>
		/// 監視インスタンスを取得して、内部的に自動で監視を開始する
		/// </summary>
		/// <param name="executeType"></param>
		/// <returns></returns>
		public static CoilSymbolTracker GetTracker(EXECUTE_TYPE executeType)
		{
			// Marking here means the snapshot is taken when the tracker is obtained, so the
			// tracker must be obtained before the changes that Evaluate should detect.
			var tracker = new CoilSymbolTracker(executeType);

			// ★ここで監視開始
			tracker.Mark();

			return tracker;
		}


		// ==============================================================================
		/// <summary>
		/// 現在の状態をマーク(⇒後で、この時点の状態との差分を取得に使う)
		/// </summary>
		/// <returns></returns>
		public int Mark()
		{
			int cntSymbols = 0;

			// ET_NONE matches neither branch, so nothing is read and 0 is logged and returned.
			if (_executeType == EXECUTE_TYPE.ET_CURRENTONLY)
			{
				// カレント図面のみ
				var transactionPage = PageTransactionManager.GetForCurrentPage(SystemManager.Instance.ProjectTreeManager.CurrentPage(), false);
				transactionPage.ReadThrowOnError((tran, db, pageId) =>
				{
					// Only one page is read here, so the count is assigned rather than summed.
					cntSymbols = Mark(tran, db, pageId, _beforeUpdatingDataMap);
					return true;
				});
			}
			else if (_executeType == EXECUTE_TYPE.ET_ALL)
			{
				// 全図面
				foreach (var transactionPage in PageTransactionManager.GetForAllPages(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path))
				{
					transactionPage.ReadThrowOnError((tran, db, pageId) =>
					{
						// Counts add up across pages, e.g. a first mark of 3 coils on one page and
						// 2 on another returns 5.
						cntSymbols += Mark(tran, db, pageId, _beforeUpdatingDataMap);
						return true;
					});
				}
			}

			SystemManager.Instance.LOGGER.InfoFormat("MARK コイルシンボル個数 : {0}", cntSymbols);
			return cntSymbols;
		}

		/// <summary>
		/// 状態をマーク
		/// </summary>
		/// <param name="statusCoils">監視対象コイルMap&lt;differPageId, ...&gt;</param>
		/// <returns></returns>
		private int Mark(Transaction tran, Database db, long pageNodeId, IDictionary<long, CoilUpdatingDatas> statusCoils)
		{
			// Each coil's status is captured by CoilStatus(tran, db, sym) and keyed by handle;
			// ToDictionary throws if one page yields the same handle twice.
			int cntCoils = 0;

			// 指定ページ内の対象コイルシンボルリストから対象loadableオブジェクトを生成
			var coilStatusMap = GetAllCoilSymbols(tran, db, pageNodeId).ToDictionary(
				sym => sym.Handle,
				sym => new CoilStatus(tran, db, sym));

			// A page already marked keeps its stored statuses; only handles not yet present are
			// added, so re-marking never overwrites an earlier snapshot.
			if (statusCoils.ContainsKey(pageNodeId))
			{
				// 既存なら追加 <= ハンドル重複はスルー
				foreach (var coilSts in coilStatusMap)
				{
					if (!statusCoils[pageNodeId].Contains(coilSts.Key))
					{
						statusCoils[pageNodeId].Add(new CoilUpdatingData(coilSts.Key, coilSts.Value));
					}
					cntCoils += statusCoils[pageNodeId].Count;
				}
			}
			else
			{
				// 初めてなら新規登録
				var pageColis = new CoilUpdatingDatas();
				foreach (var coilSts in coilStatusMap)
				{
					pageColis.Add(new CoilUpdatingData(coilSts.Key, coilSts.Value));
					cntCoils++;
				}
				// The page entry is added even when it has no coils, so a page with zero coils
				// still counts as marked.
				statusCoils.Add(pageNodeId, pageColis);
			}

			return cntCoils;
		}

		/// <summary>
		/// 指定図面内の対象コイルシンボルリストを取得
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageNodeId"></param>
		/// <returns></returns>
		private static IEnumerable<CircuitSymbol> GetAllCoilSymbols(Transaction tran, Database db, long pageNodeId)
		{
			// A null symbol list from the factory is treated as empty; symbols whose AppLoad fails
			// are skipped, and the returned symbols are new CircuitSymbol objects built from
			// object id and page id.
			var factory = new PageObjectFactory(tran, db, pageNodeId);
			var symbols = new List<CircuitSymbol>();
			var allSymbols = factory.GetAllSymbols<CircuitSymbol>(db) ?? Enumerable.Empty<CircuitSymbol>();
			foreach (var sym in allSymbols)
			{
				if (sym.AppLoad(tran, db))
				{
					// Category is compared as a string against the name of the Coil enum member.
					if (sym.Category.Equals(PageSymbolXDataIO.SymbolKind.Coil.ToString()))
					{
						symbols.Add(new CircuitSymbol(sym.GetObjectID(db), pageNodeId));
					}
				}
			}
			return symbols;
		}



		// ==============================================================================
		/// <summary>
		/// 状態更新チェック
		/// </summary>
		public IDictionary<long, CoilUpdatingDatas> Evaluate(EXECUTE_TYPE executeType)
		{
			// diff({differPageId, 差分の内容})
			var result = new Dictionary<long, CoilUpdatingDatas>();

			// Same dispatch as Mark; ET_NONE returns an empty dictionary.
			if (executeType == EXECUTE_TYPE.ET_CURRENTONLY)
			{
				// カレント図面のみ
				var transactionPage = PageTransactionManager.GetForCurrentPage(SystemManager.Instance.ProjectTreeManager.CurrentPage(), false);
				transactionPage.ReadThrowOnError((tran, db, pageId) =>
				{
					CoilUpdatingDatas diff = Evaluate(tran, db, pageId);
					// Pages without changes are left out, so an empty result means no tracked coil
					// changed.
					if (diff.Count > 0)
					{
						result.Add(pageId, diff);
					}
					return true;
				});
			}
			else if (executeType == EXECUTE_TYPE.ET_ALL)
			{
				// 全図面
				foreach (var transactionPage in PageTransactionManager.GetForAllPages(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path))
				{
					transactionPage.ReadThrowOnError((tran, db, pageId) =>
					{
						CoilUpdatingDatas diff = Evaluate(tran, db, pageId);
						// If a page id comes up again, its differences are appended to the
						// existing entry instead of replacing it.
						if (!result.ContainsKey(pageId))
						{
							if (diff.Count > 0)
							{
								result.Add(pageId, diff);
							}
						}
						else
						{
							for (int i = 0; i < diff.Count; i++)
							{
								result[pageId].Add(diff[i]);
							}
						}

						return true;
					});
				}
			}

			return result;
		}

		/// <summary>
		/// ページ内のシンボルリストからコイルシンボルの状態更新チェック
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageNodeId"></param>
		/// <returns></returns>
		private CoilUpdatingDatas Evaluate(Transaction tran, Database db, long pageNodeId)
		{
			CoilUpdatingDatas differPageColis = null;

			// ⇒ベースデータ(=指定図面の処理開始時データ)取得

			if (_beforeUpdatingDataMap.Count == 0)
			{
				// An empty snapshot means no page was recorded, which also happens after a Mark
				// with ET_NONE, so this throws.
				SystemManager.Instance.LOGGER.ErrorFormat("Mark(..)が実行されていない");
				throw new Exception("Mark(..)を先に実行する必要有り");
			}

			// A page absent from the snapshot, such as one not read at mark time, yields no
			// differences instead of an error.
			if (!_beforeUpdatingDataMap.Keys.Contains(pageNodeId))
			{
				// 差分の図面無し...

				return new CoilUpdatingDatas();
			}

			differPageColis = _beforeUpdatingDataMap[pageNodeId];

			// ⇒最新のデータ(=指定図面の最新データ)を取得

			CoilUpdatingDatas pageColis = null;

			// The current state is read by running the same private Mark into a throwaway
			// dictionary, so the before and after data are built the same way.
			Dictionary<long, CoilUpdatingDatas> validDatas = new Dictionary<long, CoilUpdatingDatas>();
			Mark(tran, db, pageNodeId, validDatas);

			if (validDatas.Count == 0)
			{
				SystemManager.Instance.LOGGER.ErrorFormat("Mark(..)が実行されていない");
				throw new Exception("Mark(..)を先に実行する必要有り");
			}

			if (!validDatas.Keys.Contains(pageNodeId))
			{
				// 対象の図面無し...

				return new CoilUpdatingDatas();
			}

			pageColis = validDatas[pageNodeId];

			// ⇒内容比較

			CoilUpdatingDatas retPageColis = new CoilUpdatingDatas();

			// Only coils present both now and at mark time are compared; coils added since then
			// are skipped, and removed coils are never visited, so neither kind appears in the
			// result.
			for (int pageColiIdx = 0; pageColiIdx < pageColis.Count; pageColiIdx++)
			{
				CoilUpdatingData coil = pageColis[pageColiIdx];
				if (differPageColis.Contains(coil.Handle))
				{
					// ★ハンドルが一致するコイルの内容チェック
					CoilStatus differCoilStatus = differPageColis[coil.Handle];

					// A null diff value means that field is unchanged, e.g. tag "K1" to "K2" with
					// the same location gives diff_tag "K2" and diff_location null.
					string diff_tag = null;
					if (differCoilStatus.OriginalTag != coil.CoilStatus.OriginalTag)
					{
						SystemManager.Instance.LOGGER.InfoFormat("コイルシンボル状態変化有り : Tag={0}=>{1} (handle={2})", 
							differCoilStatus.OriginalTag, coil.CoilStatus.OriginalTag, coil.Handle);
						diff_tag = coil.CoilStatus.OriginalTag;
					}

					string diff_location = null;
					if (differCoilStatus.OriginalLocation != coil.CoilStatus.OriginalLocation)
					{
						SystemManager.Instance.LOGGER.InfoFormat("コイルシンボル状態変化有り : Location={0}=>{1} (handle={2})", 
							differCoilStatus.OriginalLocation, coil.CoilStatus.OriginalLocation, coil.Handle);
						diff_location = coil.CoilStatus.OriginalLocation;
					}

					if(diff_tag != null || diff_location != null)
					{
						// The reported status pairs the snapshot's original tag and location with
						// the new values through the four-argument CoilStatus constructor.
						retPageColis.Add(new CoilUpdatingData(coil.Handle, new CoilStatus(differCoilStatus.OriginalTag, differCoilStatus.OriginalLocation, diff_tag, diff_location)));
					}
				}
			}

			SystemManager.Instance.LOGGER.InfoFormat("コイルシンボル状態数 : count={0}", retPageColis.Count);
			return retPageColis;
		}
	}
}
