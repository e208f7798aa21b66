/*
 * Shows or clears consistency-check result markers on the drawing pages of the current project.
 * ShowLeadersInCurrentProject reads the pages that have errors from the temporary SQLite DB, then
 * walks every page transaction. Pages without errors have old markers cleared, and the other pages
 * go through ShowLeaders. ShowLeaders first calls DeleteLeaders, then groups error handles by
 * check table. It then either recolours the entities or places leader symbols on them. Recolouring
 * keeps each entity's original colour index in XData so that a later reset can restore it. The
 * static LayerColor and ConsistencyColor.ErrorColor are shared by all calls and keep whatever
 * value was last set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using System.Data;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Colors;
using EVNETO.Common.SQLite;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.Cabinet;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using System.Data.SQLite;

namespace EVNETO.Command.Helper
{
	public class CheckResultLeaderManager
	{
		#region プロパティ
		/// <summary>
		/// Colour of the "CheckResults" layer; ShowLeadersInCurrentProject overwrites it when
		/// changeColor is false, and the new value persists for later calls.
		/// </summary>
		private static Color LayerColor = Color.FromRgb(255, 0, 255);
		/// <summary>
		/// Only GetErrorSymbolHandles reads this; DeleteAllLeadersInCurrentProject passes null, so
		/// such an instance can delete but not show markers.
		/// </summary>
		private readonly DBConnection tempDbConn;

		/// <summary>
		/// Check table name to leader label. Tables not listed here are rejected by
		/// GetErrorSymbolHandles, so every table that reaches the leader methods can be looked up
		/// here directly.
		/// </summary>
		private static readonly IDictionary<string, string> leaderTextMap = new Dictionary<string, string>()
		{
			{ "CHK_TagOverlap", "器具番号：重複" },
			{ "CHK_TagUnset", "器具番号：未設定" },
			{ "CHK_SettenOver", "接点数オーバー" },
			{ "CHK_CatalogUnset", "型番：未設定" },
			{ "CHK_LocationUnset", "ロケーション：未設定" },
			{ "CHK_SettenhyoUncreated", "接点表なし" },
			{ "CHK_SettenKousei", "接点構成不正" },
			{ "CHK_Intersect", "干渉" },
			{ "CHK_SenbanOverlap", "線番：重複" },
			{ "CHK_SenbanUnset", "線番：未設定" },
			{ "CHK_SenbanConnection", "経路上に複数の線番あり" },
		};
		#endregion

		#region 公開メソッド
		/// <summary>
		/// Returns the number of pages where something was cleared or shown. failedPageNodeIds is
		/// null, not empty, when no page failed. changeColor decides which static colour receives
		/// color: the error recolour colour when true, the leader layer colour when false.
		/// </summary>
		public static int ShowLeadersInCurrentProject(DBConnection tempDbConn, string workDbPath, out IEnumerable<long> failedPageNodeIds, bool changeColor, Color color)
		{
			// 色を設定
			if (changeColor)
				ConsistencyColor.ErrorColor = color;
			else
				LayerColor = color;

			var failedList = new List<long>();
			var dao = new PageObject.CheckResultTableData();
			// Error pages are queried once before the loop; each page is then just tested for
			// membership.
			var errorPages = dao.QueryErrorPageNodeIds(tempDbConn, CheckResultTableData.AllTables);

			var pageTransMgrs = PageTransactionManager.GetForAllPages(workDbPath, 7);
			int numPageCount = 0;
			var leaderManager = new CheckResultLeaderManager(tempDbConn);
			foreach (var pageTransMgr in pageTransMgrs)
			{
				var pageNodeId = pageTransMgr.PageNodeId;
				if (!errorPages.Contains(pageNodeId))
				{
					// エラー無しなら削除
					try
					{
						SystemManager.Instance.LOGGER.DebugFormat("整合性チェックエラー無し、削除処理実行 : pageNodeId={0}", pageNodeId);
						// processed is true only when DeleteLeaders reset or removed at least one
						// item, so untouched pages are not counted.
						bool processed = pageTransMgr.ExecuteThrowOnError((tran, db, pageId) =>
						{
							int count = leaderManager.DeleteLeaders(tran, db, pageId);
							SystemManager.Instance.LOGGER.InfoFormat("整合性チェック注釈削除 : count={0} (pageNodeId={1})", count, pageId);
							return 0 < count;
						});
						if (processed)
							numPageCount++;
					}
					catch (Exception ex)
					{
						SystemManager.Instance.LOGGER.Error($"整合性チェック注釈削除中にエラー発生、処理スキップ : pageNodeId={pageNodeId}", ex);
						failedList.Add(pageNodeId);
					}
					continue;
				}

				SystemManager.Instance.LOGGER.InfoFormat("整合性チェック注釈表示対象ページ : pageNodeId={0}", pageNodeId);
				try
				{
					pageTransMgr.ExecuteThrowOnError((tran, db, pageId) =>
					{
						int count = 0;
						// Tile mode is forced on while drawing and put back in finally, so the
						// page keeps its previous mode even if ShowLeaders throws.
						bool currenTileMode = db.TileMode;
						try
						{
							db.TileMode = true; // 図枠モードで強制的に表示
							count = leaderManager.ShowLeaders(tran, db, pageId, Matrix3d.Identity, changeColor);
						}
						finally
						{
							db.TileMode = currenTileMode;
						}
						SystemManager.Instance.LOGGER.InfoFormat("整合性チェック注釈表示 : count={0} (pageNodeId={1})", count, pageId);
						// The page is counted inside the lambda when at least one object was
						// marked; the lambda's return value is not used here.
						if (0 < count)
							numPageCount++;
						return true;
					});
				}
				catch (Exception ex)
				{
					SystemManager.Instance.LOGGER.Error($"整合性チェック注釈表示中にエラー発生、処理スキップ : pageNodeId={pageNodeId}", ex);
					failedList.Add(pageNodeId);
				}
			}
			// Callers must test for null rather than for an empty sequence.
			failedPageNodeIds = (failedList.Any()) ? failedList : null;
			SystemManager.Instance.LOGGER.InfoFormat("整合性チェック結果表示 : 対象ページ数={0}", numPageCount);
			return numPageCount;
		}

		/// <summary>
		/// カレントプロジェクト中の全ページの整合性チェック結果注釈を削除する
		/// </summary>
		/// <param name="failedPageNodeIds">失敗したページノードID</param>
		/// <returns>表示を更新したページ数 = 失敗数を除く対象ページ数</returns>
		public static int DeleteAllLeadersInCurrentProject(string workDbPath, out IEnumerable<long> failedPageNodeIds)
		{
			// Unlike the show path, every page is cleared regardless of the error table contents.
			var pageTransMgrs = PageTransactionManager.GetForAllPages(workDbPath, 7);

			var failedList = new List<long>();
			int pageCount = 0;
			// A null connection is enough because DeleteLeaders never touches the temporary DB.
			var leaderManager = new CheckResultLeaderManager(null);
			foreach (var pageTransMgr in pageTransMgrs)
			{
				var pageNodeId = pageTransMgr.PageNodeId;
				SystemManager.Instance.LOGGER.InfoFormat("整合性チェック注釈削除対象ページ : pageNodeId={0}", pageNodeId);
				try
				{
					bool processed = pageTransMgr.ExecuteThrowOnError((tran, db, pageId) =>
					{
						int count = leaderManager.DeleteLeaders(tran, db, pageId);
						SystemManager.Instance.LOGGER.InfoFormat("整合性チェック注釈削除 : count={0} (pageNodeId={1})", count, pageId);
						return 0 < count;
					});
					if (processed)
						pageCount++;
				}
				catch (Exception ex)
				{
					SystemManager.Instance.LOGGER.Error($"整合性チェック注釈削除中にエラー発生、処理スキップ : pageNodeId={pageNodeId}", ex);
					failedList.Add(pageNodeId);
				}
			}
			failedPageNodeIds = (failedList.Any()) ? failedList : null;
			SystemManager.Instance.LOGGER.InfoFormat("整合性チェック結果削除 : 対象ページ数={0}", pageCount);
			return pageCount;
		}
		
		/// <summary>
		/// カレントプロジェクト中の整合性チェックエラーページのページノードを判別し、ツリービュー上で警告表示する
		/// </summary>
		public static bool MarkErrorPageNodes()
		{
			// Null means the lookup failed, so no warning marks are set and false is returned.
			var warningPageNodeIds = GetErrorPageNodeIds();
			if (warningPageNodeIds == null)
				return false;

			return SystemManager.Instance.ProjectTreeManager.SetWarningPageNodes(warningPageNodeIds);
		}

		/// <summary>
		/// Returns null on any failure. On an SQLiteException it tries to create the check tables,
		/// but still returns null for this call.
		/// </summary>
		public static IEnumerable<long> GetErrorPageNodeIds()
		{
			IEnumerable<long> errorPageNodeIds = null;
			try
			{
				// 整合性チェックエラーページ取得
				var tempDBPath = SystemManager.Instance.ProjectTreeManager.CurrentTemporaryDBPath;
				using (var tempDB = new DBConnection())
				{
					tempDB.Connect(tempDBPath, true);
					try
					{
						errorPageNodeIds = GetErrorPages(tempDB);
					}
					catch (SQLiteException ex)
					{
						SystemManager.Instance.LOGGER.Warn("整合性チェックDB不整合の可能性有り、DB初期化試行", ex);
						PageObject.CheckResultTableData data = new PageObject.CheckResultTableData();
						data.CheckAndCreateTables(tempDB);
					}
				}
			}
			catch (Exception ex)
			{
				SystemManager.Instance.LOGGER.Error("整合性チェックエラーページ警告表示処理エラー", ex);
			}
			return errorPageNodeIds;
		}
		#endregion

		#region 内部クラス
		/// <summary>
		/// エラーオブジェクトの色設定を扱うクラス
		/// </summary>
		private class ConsistencyColor
		{
			/// <summary>
			/// XData application name; its presence on an entity marks it as recoloured and carries
			/// the original colour index.
			/// </summary>
			private const string XDName = "ConsistencyErr";

			/// <summary>
			/// Overwritten by ShowLeadersInCurrentProject when changeColor is true, and it stays
			/// changed afterwards.
			/// </summary>
			public static Color ErrorColor = Color.FromRgb(255, 0, 0);

			/// <summary>
			/// エラー色を設定する
			/// </summary>
			/// <param name="ent">エラーオブジェクト</param>
			public static void SetError(Entity ent)
			{
				if (ent == null)
					return;

				// カラー設定
				int originalColor = ent.ColorIndex;
				// The original index is read before this check, but it is only stored when no
				// XData exists yet. A second call therefore cannot overwrite the saved colour with
				// the error colour.
				ResultBuffer buf = ent.GetXDataForApplication(XDName);
				if (buf != null) // すでに設定済みなら何もしない
					return;
				ent.UpgradeOpen();
				ent.Color = ErrorColor;
				// The application name is registered in the drawing before XData under it is
				// attached to the entity.
				XDataUtility.RegAppName(ent.Database, XDName);
				// Layout [0] = app name, [1] = Int16 original colour index; ResetError reads
				// element 1.
				buf = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, XDName),
									   new TypedValue((int)DxfCode.ExtendedDataInteger16, originalColor));
				ent.XData = buf;
			}
			
			/// <summary>
			/// エラー色をリセット(<see cref="SetError(Entity)"/>で設定した色しか変更しない)する
			/// </summary>
			/// <param name="ent">エラーオブジェクト</param>
			/// <param name="force">True:<see cref="SetError(Entity)"/>で設定していなくても元の色を設定する, False:<see cref="SetError(Entity)"/>で設定したオブジェクトのみ元の色を復活させる(null, default)</param>
			/// <returns>True:色を変更した, False:対象外</returns>
			public static bool ResetError(Entity ent, bool force = false)
			{
				if (ent == null)
					return false;

				// Without XData and with force true, the code falls through and the entity is set
				// to ByLayer.
				ResultBuffer buf = ent.GetXDataForApplication(XDName);
				if (buf == null)
				{
					// SetErrorしていない場合
					if (!force)
						return false; // 設定していないなら対象外
				}
				// Example: an entity recoloured from index 3 stores 3 and is reset to 3. A forced
				// reset with no XData gives 256, which is ByLayer.
				int colorIndex = (buf == null) ? 256 /*BYLAYERの色インデックスを指定*/
											   : Convert.ToInt32(buf.AsArray()[1].Value);
				ent.UpgradeOpen();
				ent.ColorIndex = colorIndex;
				// The XData is removed so that a later SetError records the entity's current
				// colour afresh.
				XDataUtility.RemoveXData(ent, XDName);
				return true;
			}

			/// <summary>
			/// If the name was never registered in this drawing, SetError has never run on it;
			/// ChangeAllEntityColor4ByLayer then resets in force mode.
			/// </summary>
			public static bool HasAppName(Database db)
			{
				return XDataUtility.IsResisteredAppName(db, XDName);
			}
		}
		
		#endregion

		#region 非公開メソッド
		/// <summary>
		/// The connection may be null for delete-only use.
		/// </summary>
		public CheckResultLeaderManager(DBConnection tempDbConn)
		{
			this.tempDbConn = tempDbConn;
		}

		/// <summary>
		/// 整合性チェック注釈を表示する
		/// </summary>
		/// <returns>注釈を表示したオブジェクトの件数（注釈カウントではない）</returns>
		public int ShowLeaders(Transaction tran, Database db, long pageNodeId, Matrix3d cs, bool changeColor)
		{
			// 出力レイヤ作成
			ObjectId layerId = DwgInfoUtils.CreateLayer(tran, db, "CheckResults", LayerColor);
			// The layer is recoloured even when it already exists, so it follows the current
			// LayerColor.
			DwgInfoUtils.ChangeLayerColor(tran, db, layerId, LayerColor);

			// 既存の注釈を削除
			int num = DeleteLeaders(tran, db, pageNodeId);
			SystemManager.Instance.LOGGER.InfoFormat("既存の整合性チェック注釈のクリア : count={0} (pageNodeId={1})", num, pageNodeId);
			// Handle to list of tables. One object with several errors gets a single leader that
			// lists them all.
			var pageSymbolMap = new Dictionary<string, List<string>>();
			var wireMap = new Dictionary<string, List<string>>();

			// ページシンボル
			foreach (var table in CheckResultTableData.PageSymbol.AllPageSymbolTables)
			{
				IEnumerable<string> ids = this.GetErrorSymbolHandles(pageNodeId, table);
				SystemManager.Instance.LOGGER.InfoFormat("不整合件数 (table={0}) : count={1}", table, ids.Count());
				foreach (var handle in ids)
				{
					if (pageSymbolMap.ContainsKey(handle))
						pageSymbolMap[handle].Add(table);
					else
						pageSymbolMap.Add(handle, new List<string> { table });
				}
			}
			// 配線
			foreach (var table in CheckResultTableData.Wire.AllWireTables)
			{
				IEnumerable<string> ids = this.GetErrorSymbolHandles(pageNodeId, table);
				SystemManager.Instance.LOGGER.InfoFormat("不整合件数 (table={0}) : count={1}", table, ids.Count());
				foreach (var handle in ids)
				{
					if (wireMap.ContainsKey(handle))
						wireMap[handle].Add(table);
					else
						wireMap.Add(handle, new List<string> { table });
				}
			}
			// Old markers and colours were already cleared above, so an error-free page ends up
			// clean here.
			if (!pageSymbolMap.Any() && !wireMap.Any())
			{
				SystemManager.Instance.LOGGER.Info("不整合件数の合計が０件、処理スキップ");
				return 0;
			}

			int count = 0;
			// In colour mode every flagged symbol and wire is recoloured and no leaders are
			// placed.
			if (changeColor)
			{
				// エラー色に変更
				count += this.ChangeEntityColor(tran, db, pageSymbolMap);
				count += this.ChangeEntityColor(tran, db, wireMap);
			}
			else
			{
				//   干渉については置いたオブジェクトに色付けし、それ以外は注釈を置く
				var changeColorMap = new Dictionary<string, List<string>>();
				// ToList materialises the matches before pageSymbolMap is modified in the loop.
				// Example: a handle with Intersect and TagUnset is recoloured and still gets a
				// leader for TagUnset alone. Wires are not affected.
				var keysToRemove = pageSymbolMap.Where(kv => kv.Value.Contains("CHK_Intersect")).ToList();
				foreach (var kv in keysToRemove)
				{
					changeColorMap[kv.Key] = new List<string> { "CHK_Intersect" };
					kv.Value.Remove("CHK_Intersect");
					if (!kv.Value.Any())
						pageSymbolMap.Remove(kv.Key);
				}
				count += this.ChangeEntityColor(tran, db, changeColorMap);

				count += this.ShowLeadersForPageSymbol(tran, db, pageNodeId, cs, pageSymbolMap);
				count += this.ShowLeadersForWireElement(tran, db, pageNodeId, cs, wireMap);
			}
			// The result counts objects, not leaders or pages.
			return count;

		}
		/// <summary>
		/// 整合性チェック注釈を削除する
		/// </summary>
		public int DeleteLeaders(Transaction tran, Database db, long pageNodeId)
		{
			// Colours are reset first, then leader symbols are removed; the result is the sum of
			// both counts.
			int count = 0;

			// エラー色を元に戻す
			count = this.ChangeAllEntityColor4ByLayer(tran, db);

			// 整合性チェック注釈シンボルを削除
			var symbols = this.GetLeaderSymbols(tran, db, pageNodeId);
			// GetLeaderSymbols also returns null when a page simply has no markers, so this
			// warning appears in that case as well.
			if (symbols == null)
			{
				SystemManager.Instance.LOGGER.WarnFormat("図面中のチェック結果注釈シンボル取得に失敗、処理スキップ : pageNodeId={0}", pageNodeId);
				return count;
			}

			count += this.DeleteSymbols(tran, db, symbols);

			return count;
		}

		/// <summary>
		/// Returns an empty sequence for unknown table names, so those tables contribute no
		/// handles.
		/// </summary>
		private IEnumerable<string> GetErrorSymbolHandles(long pageNodeId, string table)
		{
			string leaderText = leaderTextMap.ContainsKey(table) ? leaderTextMap[table] : null;
			if (leaderText == null)
			{
				SystemManager.Instance.LOGGER.ErrorFormat("不正なテーブル名、処理スキップ : table={0}", table);
				return Enumerable.Empty<string>();
			}
			

			// テーブルからハンドルを取得
			CheckResultTableData data = new CheckResultTableData();
			DataTable table2 = data.QueryErrorSymbolHandles(this.tempDbConn, table, pageNodeId);
			// The Select is lazy; the Count in the caller's log and the following foreach each
			// enumerate the DataTable rows.
			return table2.AsEnumerable().Select(rec => rec.Field<string>("Handle"));
		}
		/// <summary>
		/// ページ上のシンボルに対する整合性チェック注釈を表示する
		/// </summary>
		/// <param name="handleToTables">キー：オブジェクトハンドル, 要素：注釈に表示するテーブル名</param>
		private int ShowLeadersForPageSymbol(Transaction tran, Database db, long pageNodeId, Matrix3d cs, IDictionary<string, List<string>> handleToTables)
		{
			int count = 0;
			PageObjectFactory objFactory = new PageObjectFactory(tran, db, pageNodeId);
			foreach (var kv in handleToTables)
			{
				// Handles that no longer resolve to a page symbol are logged and skipped.
				PageSymbol symbol = objFactory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, kv.Key));
				if (symbol == null)
				{
					SystemManager.Instance.LOGGER.WarnFormat("PageSymbolの取得失敗、スキップ : handle={0}", kv.Key);
					continue;
				}

				// Symbols without figure bounds get no leader and are skipped without a log entry.
				Extents3d? bounds = symbol.GetFigureBounds(tran, db);
				if (!bounds.HasValue)
					continue;

				if (symbol is DeviceSymbol)
				{
					DeviceSymbol device = symbol as DeviceSymbol;
					// A non-empty ParentHandle puts the device inside a cabinet. Its bounds are
					// converted with the cabinet manager if one is found; otherwise the raw bounds
					// are used.
					if (!string.IsNullOrEmpty(device.ParentHandle))
					{
						// 盤付きの器具なら、盤描画配置の変更に合わせて参照図枠の原点位置を変更する
						string projectName = ProjectUtility.GetDWGOwnerProject(db);
						CabinetManager manager = CabinetManager.GetManagerFromProjectName(projectName, reload: false);
						if (manager != null)
							bounds = manager.ToModelBound(device, bounds.Value); // デバイスが盤付きなら、盤描画設定に併せてシンボルの位置を変更する
					}
				}

				// 表示する注釈の位置=右上
				Point3d loc = bounds.Value.MaxPoint;
				// Example: tables TagUnset and CatalogUnset give "CHK_TagUnset,CHK_CatalogUnset"
				// here and the label text "器具番号：未設定,型番：未設定" below.
				string tableNameToDisp = string.Join(",", kv.Value);
				// The last argument stays true until one leader in this call has been saved
				// successfully.
				var leader = CheckResultLeaderSymbol.CreateSymbol(tran, db, pageNodeId, cs, loc, tableNameToDisp, count==0);

				// 注釈文字を設定
				leader.LeaderText = string.Join(",", kv.Value.Select(table => leaderTextMap[table]));

				// Only leaders whose AppSave succeeds are counted.
				if (leader.AppSave(tran, db))
					count++;
			}
			return count;
		}

		/// <summary>
		/// 対象エンティティを変更色にする
		/// </summary>
		private int ChangeEntityColor(Transaction tran, Database db, IDictionary<string, List<string>> handleToTables)
		{
			int count = 0;
			foreach (var kv in handleToTables)
			{
				// Handles that do not resolve to an Entity are skipped. Entities that are already
				// marked still count, even though SetError leaves them unchanged.
				using (Entity ent = tran.GetObject(DwgInfoUtils.ToObjectId(db, kv.Key), OpenMode.kForWrite) as Entity)
				{
					if (ent == null)
						continue;

					ConsistencyColor.SetError(ent);
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// モデル空間上の全てのエンティティの色をByLyaerににする
		/// </summary>
		private int ChangeAllEntityColor4ByLayer(Transaction tran, Database db)
		{
			int count = 0;
			// Only model space is scanned.
			BlockTable bt = tran.GetObject(db.BlockTableId, OpenMode.kForRead) as BlockTable;
			if (bt == null)
				return 0;
			BlockTableRecord btr = tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.kForWrite) as BlockTableRecord;
			if (btr == null)
				return 0;

			var lockedLayers = DwgInfoUtils.GetLockedLayerNames(db); // ロックしているレイヤ
			// Force mode applies when the app name is unregistered. Every unlocked entity is then
			// set to ByLayer, whether or not it was ever recoloured.
			bool isForceModeOfReset = !ConsistencyColor.HasAppName(db);
			foreach (ObjectId id in btr)
			{
				using (Entity ent = tran.GetObject(id, OpenMode.kForRead) as Entity)
				{
					if (ent == null)
						continue;

					// Entities on locked layers keep their colour and XData.
					if (lockedLayers != null && lockedLayers.Any() && lockedLayers.Contains(ent.Layer))
					{
						// ロックしているレイヤならスキップ
						continue;
					}

					if (ConsistencyColor.ResetError(ent, isForceModeOfReset))
					{
						count++;
					}
				}
				
			}
			return count;
		}
		/// <summary>
		/// ページ上の配線に対する整合性チェック注釈を表示する
		/// </summary>
		/// <param name="handleToTables">キー：オブジェクトハンドル, 値：注釈に表示するテーブル名</param>
		private int ShowLeadersForWireElement(Transaction tran, Database db, long pageNodeId, Matrix3d cs, IDictionary<string, List<string>> handleToTables)
		{
			int count = 0;
			PageObjectFactory objFactory = new PageObjectFactory(tran, db, pageNodeId);
			foreach (var kv in handleToTables)
			{
				WireElement we = objFactory.GetWireElement(DwgInfoUtils.ToObjectId(db, kv.Key));
				if (we == null)
				{
					SystemManager.Instance.LOGGER.WarnFormat("WireElementの取得失敗、スキップ : handle={0}", kv.Key);
					continue;
				}
				// The leader goes at the centre of the wire bounds. Example: min (0,0,0) and max
				// (10,4,0) give (5,2,0).
				Extents3d bounds = we.GetWireBounds();

				// 注釈自体の配置位置
				Point3d start = bounds.MinPoint;
				Point3d end = bounds.MaxPoint;
				Point3d basePoint = new Point3d(
						(start.X + end.X) / 2,
						(start.Y + end.Y) / 2,
						(start.Z + end.Z) / 2);

				// 表示するテーブル名
				string tableNameToDisp = string.Join(",", kv.Value);

				var leader = CheckResultLeaderSymbol.CreateSymbol(tran, db, pageNodeId, cs, basePoint, tableNameToDisp, count==0);

				// 注釈文字を設定
				leader.LeaderText = string.Join(",", kv.Value.Select(table => leaderTextMap[table]));

				if (leader.AppSave(tran, db))
					count++;
			}
			return count;
		}

		/// <summary>
		/// 整合性チェック注釈シンボルを取得する
		/// </summary>
		private IEnumerable<CheckResultLeaderSymbol> GetLeaderSymbols(Transaction tran, Database db, long pageNodeId)
		{
			// Returns null when the tables cannot be opened or when no leader block is found.
			// DeleteLeaders treats both cases the same way.
			BlockTable bt = tran.GetObject(db.BlockTableId, OpenMode.kForRead) as BlockTable;
			if (bt == null)
				return null;
			BlockTableRecord btr = tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.kForWrite) as BlockTableRecord;
			if (btr == null)
				return null;

			var lockedLayers = DwgInfoUtils.GetLockedLayerNames(db); // ロックしているレイヤ
			List<ObjectId> objIdList = new List<ObjectId>();
			foreach (ObjectId id in btr)
			{
				Entity ent = tran.GetObject(id, OpenMode.kForRead) as Entity;
				if (ent == null)
					continue;
				// Leaders are block references carrying XData under the CheckResultLeaderSymbol
				// type name; those on locked layers are left in place.
				if (ent is BlockReference)
				{
					if (lockedLayers != null && lockedLayers.Any() && lockedLayers.Contains(ent.Layer))
					{
						// ロックしているレイヤならスキップ
						continue;
					}

					// 登録しているXDataで判定
					ResultBuffer buf = ent.GetXDataForApplication(typeof(CheckResultLeaderSymbol).Name);
					if (buf != null)
						objIdList.Add(id);
				}
			}

			if (!objIdList.Any())
				return null;

			var leaders = new List<CheckResultLeaderSymbol>();
			foreach (ObjectId id in objIdList)
			{
				CheckResultLeaderSymbol leader = new CheckResultLeaderSymbol(id, pageNodeId);
				// Only leaders whose AppLoad succeeds are returned for deletion.
				if (leader.AppLoad(tran, db))
					leaders.Add(leader);
			}
			return leaders;
		}

		/// <summary>
		/// Each symbol is counted once Delete and AppSave have run; the AppSave result is not
		/// checked.
		/// </summary>
		private int DeleteSymbols(Transaction tran, Database db, IEnumerable<CheckResultLeaderSymbol> symbols)
		{
			if (symbols == null || !symbols.Any())
				return 0;

			int count = 0;
			foreach (var symbol in symbols)
			{
				symbol.Delete();
				symbol.AppSave(tran, db); // 永続データと、SymbolHandler保持のデータとの紐付け消去
				count++;
			}
			SystemManager.Instance.LOGGER.InfoFormat("チェック結果注釈シンボル削除 : count={0}", count);
			return count;
		}

		/// <summary>
		/// エラーが存在するページのページノードIDを取得する
		/// </summary>
		private static IEnumerable<long> GetErrorPages(DBConnection tempDbConn)
		{
			// Same query as at the start of ShowLeadersInCurrentProject, over all check tables.
			PageObject.CheckResultTableData data = new PageObject.CheckResultTableData();
			return data.QueryErrorPageNodeIds(tempDbConn, CheckResultTableData.AllTables);
		}
		#endregion
	}
}
