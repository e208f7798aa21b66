/*
 * Reads wire elements from a SQLite project database, assembles them into Wire objects and hands
 * each one to a caller-supplied function, which returns false to stop. Each public Execute method
 * opens a connection, creates a visited-element set shared for that run and delegates to
 * ExecuteSignalCode or ExecuteEachPage; starting elements already collected into an earlier wire
 * are skipped. ExecuteEachWire walks pages in page-number order, using the global order if one was
 * given and otherwise each page's stored order. The Get methods gather every wire into a list.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Command.Helper;
	using EVNETO.Common.IJEApp;
	using EVNETO.Common.SQLite;
	using EVNETO.Report;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	/// <summary>
	/// Wire取得用のデータソース
	/// </summary>
	public class WireDataSource
	{
		private readonly string _dbPath;
		/// <summary>
		/// When this is null, ExecuteEachWire sorts each page by the NumberOrder stored for it in
		/// the database.
		/// </summary>
		private readonly OrderInPage? _globalOrder;

		#region Constructors

		/// <summary>
		/// ページ内Wire取得時のソート順を指定して初期化
		/// 指定したソート順でソートして取得する
		/// </summary>
		/// <param name="dbPath">DBファイル</param>
		/// <param name="globalOrder">ソート順</param>
		public WireDataSource(string dbPath, OrderInPage globalOrder)
		{
			_dbPath = dbPath;
			_globalOrder = globalOrder;
		}

		/// <summary>
		/// ページ内Wire取得時のソート順を指定しないで初期化
		/// ページ図形OrderInPageに従ってそれぞれの順でソートして取得する
		/// </summary>
		/// <param name="dbPath">DBファイル</param>
		public WireDataSource(string dbPath)
		{
			_dbPath = dbPath;
			_globalOrder = null;
		}

		#endregion

		/// <summary>
		/// Joins pages to their style types to pair each page node id with its number order, sorted
		/// by page number; the long columns are narrowed to int and short, and the short is
		/// converted with ToEnum.
		/// </summary>
		private IEnumerable<KeyValuePair<int, OrderInPage>> QueryPageInfos(DBConnection conn)
		{
			DataTable table = conn.Execute("SELECT P.NodeId, S.NumberOrder FROM CONF_StylePage P, CONF_StyleType S WHERE P.NodeId = S.NodeId ORDER BY P.PageNo");

			List<KeyValuePair<int, OrderInPage>> list = new List<KeyValuePair<int, OrderInPage>>();
			foreach (DataRow row in table.Rows) {
				int nodeId = (int)row.Field<long>("NodeId");
				var numOrder = (short)row.Field<long>("NumberOrder");
				list.Add(new KeyValuePair<int, OrderInPage>(nodeId, numOrder.ToEnum()));
			}

			return list;
		}

		#region Execute Methods

		private bool ExecuteSignalCode(DBConnection conn, string signalCode, ISet<DBWireElement> closedElements, Func<Wire, bool> func)
		{
			SystemManager.Instance.LOGGER.InfoFormat("呼び合いコード起点Wire取得処理 - START : SignalCode={0}", signalCode);
			string cmd1 = string.Format("SELECT Handle, PageNodeId, LinkIndex, SignalCode, WireNo, WireNoHandle, WireNoPageNodeId, FromX, FromY, FromHandle, ToX, ToY, ToHandle " +
				" FROM DWG_WireElement WHERE SignalCode = '{0}' ORDER BY PageNodeId", (signalCode ?? string.Empty).Replace("'", "''"));
			SystemManager.Instance.LOGGER.Debug(cmd1);
			DataTable table1 = conn.Execute(cmd1);
			// When no rows match, a warning is logged and true is returned, so the caller reports
			// the run as ended, not suspended.
			if (!table1.AsEnumerable().Any()) {
				SystemManager.Instance.LOGGER.WarnFormat("該当の呼び合いコード無し、処理終了 : SignalCode={0}", signalCode);
				return true;
			}

			// Rows are grouped by Handle (column 0), and only the first group in page node order
			// becomes the starting element, so at most one wire is passed to func.
			var group1 = table1.AsEnumerable().GroupBy(row => row.Field<string>(0)).First();

			int count = 0;
			DBWireCreator creator = new DBWireCreator();

			var parentE1 = new DBWireElement(group1);
			Wire wire1 = new Wire();

			// Every element the search reports is added to the wire and also marked as visited.
			Func<WireElement, bool> getWireFunc = elem => {
				wire1.AddElement(elem);
				closedElements.Add(elem as DBWireElement);
				return true;
			};

			// Wire取得
			creator.SearchWire(conn, parentE1, getWireFunc);

			// 外部処理適用
			bool ret = true;
			// An exception from func is logged and treated as continuing, because ret keeps its
			// initial true.
			try {
				ret = func(wire1);
				SystemManager.Instance.LOGGER.DebugFormat("Wire処理適用 : count={0}", count);
			} catch (Exception ex) {
				SystemManager.Instance.LOGGER.Error(string.Format("Wireに対する処理適用エラー：処理続行, count={0}", count), ex);
			}
			++count;
			if (!ret) {
				SystemManager.Instance.LOGGER.InfoFormat("処理中断 : 処理配線件数={0}", count);
				return false;
			}

			SystemManager.Instance.LOGGER.InfoFormat("ページ単位Wire取得処理 - END : 処理配線件数={0}", count);
			return true;
		}

		private bool ExecuteEachPage(DBConnection conn, long pageId, OrderInPage order, ISet<DBWireElement> closedElements, Func<Wire, bool> func, SeparatedArea separatedArea)
		{
			SystemManager.Instance.LOGGER.InfoFormat("ページ単位Wire取得処理 - START : PageId={0}", pageId);

			string cmd1 = string.Format("SELECT Handle, PageNodeId, LinkIndex, SignalCode, WireNo, WireNoHandle, WireNoPageNodeId, FromX, FromY, FromHandle, ToX, ToY, ToHandle" +
				" FROM DWG_WireElement WHERE PageNodeId = {0}", pageId);
			SystemManager.Instance.LOGGER.Debug(cmd1);
			DataTable table = conn.Execute(cmd1);

			// Builds a row's bounding box from its From point and its optional To point, and a row
			// with no ToX becomes a point-sized box at From. For example, From (5,2) and To (1,4)
			// give min (1,2) and max (5,4).
			Func<DataRow, Valrolio.Quavirel.DatabaseServices.Extents3d> GetExtents = (r) => {
				double fromX = r.Field<double>("FromX");
				double fromY = r.Field<double>("FromY");
				double? toX = r.Field<double?>("ToX");
				double? toY = r.Field<double?>("ToY");

				if (!toX.HasValue) {
					toX = fromX;
					toY = fromY;
				}

				var min = new Valrolio.Quavirel.Geometry.Point3d(Math.Min(fromX, toX.Value), Math.Min(fromY, toY.Value), 0);
				var max = new Valrolio.Quavirel.Geometry.Point3d(Math.Max(fromX, toX.Value), Math.Max(fromY, toY.Value), 0);

				return new Valrolio.Quavirel.DatabaseServices.Extents3d(min, max);
			};

			var tableWires = table.AsEnumerable().ToList();
			// Rows are sorted before grouping, so the groups come out in the order of their first
			// row under the chosen page order and separated areas.
			tableWires.Sort((a, b) => OrderInPageExt.CompareOrder(order, GetExtents(a), GetExtents(b), separatedArea));

			var parentGroups = tableWires.GroupBy(row => row.Field<string>(0)).ToList();

			int count = 0;
			DBWireCreator creator = new DBWireCreator();

			foreach (var group in parentGroups) {
				DBWireElement parentE;
				Wire wire;
				parentE = new DBWireElement(group);
				// A starting element already in closedElements, collected on this page or on an
				// earlier page in the same run, is skipped so the same wire is not produced again.
				if (closedElements.Contains(parentE)) {
					SystemManager.Instance.LOGGER.DebugFormat("既にチェック済み : key=({0},{1})", parentE.PageNodeId, parentE.Handle);
					continue;
				}

				wire = new Wire();

				Func<WireElement, bool> getWireFunc = elem => {
					wire.AddElement(elem);
					closedElements.Add(elem as DBWireElement);
					return true;
				};

				// Wire取得
				creator.SearchWire(conn, parentE, getWireFunc);

				// 外部処理適用
				bool ret = true;
				// As in ExecuteSignalCode, a func that throws is logged and the loop goes on; only
				// a false return stops this page and, in ExecuteEachWire, every later page as
				// well.
				try {
					ret = func(wire);
					SystemManager.Instance.LOGGER.DebugFormat("Wire処理適用 : pageId={0}, count={1}", pageId, count);
				} catch (Exception ex) {
					SystemManager.Instance.LOGGER.Error(string.Format("Wireに対する処理適用エラー：処理続行, pageId={0}, count={1}", pageId, count), ex);
				}
				++count;
				if (!ret) {
					SystemManager.Instance.LOGGER.InfoFormat("処理中断 : PageId={0}, 処理配線件数={1}", pageId, count);
					return false;
				}
			}

			SystemManager.Instance.LOGGER.InfoFormat("ページ単位Wire取得処理 - END : PageId={0}, 処理配線件数={1}", pageId, count);
			return true;
		}

		#endregion

		/// <summary>
		/// 呼び合いコード単位でWireを取得し、外部処理適用
		/// 処理続行しない場合はfalseを返す処理を設定すること
		/// </summary>
		/// <param name="func">Wireに対して適用する外部処理</param>
		/// <returns>falseが返された場合はfalse</returns>
		public bool ExecuteBySignalCode(string signalCode, Func<Wire, bool> func)
		{
			SystemManager.Instance.LOGGER.InfoFormat("呼び合いコード起点Wire取得処理 - START : SignalCode={0}", signalCode);

			bool ret = true;
			// Each call gets a fresh visited set, so repeated calls produce the same wires again.
			HashSet<DBWireElement> closedElements = new HashSet<DBWireElement>();
			using (DBConnection conn = new DBConnection()) {
				conn.Connect(_dbPath, true);
				ret = ExecuteSignalCode(conn, signalCode, closedElements, func);
			}

			if (ret) {
				SystemManager.Instance.LOGGER.InfoFormat("呼び合いコード起点Wire取得処理 - END : SignalCode={0}", signalCode);
			} else {
				SystemManager.Instance.LOGGER.InfoFormat("呼び合いコード起点Wire取得処理 - SUSPENDED : SignalCode={0}", signalCode);
			}

			return ret;
		}
		/// <summary>
		/// 外部処理でtrueを返す限りページ内Wireを個別に取得を継続
		/// 処理続行しない場合はfalseを返す処理を設定すること
		/// </summary>
		/// <param name="pageId">指定ページ</param>
		/// <param name="order">ソート順</param>
		/// <param name="func">Wireに対して適用する外部処理</param>
		/// <returns>falseが返された場合はfalse</returns>
		public bool ExecuteEachWireInPage(long pageId, OrderInPage order, Func<Wire, bool> func)
		{
			SystemManager.Instance.LOGGER.InfoFormat("ページ内Wire取得処理 - START : pageId={0}", pageId);

			bool ret = true;
			HashSet<DBWireElement> closedElements = new HashSet<DBWireElement>();
			using (DBConnection conn = new DBConnection()) {
				conn.Connect(_dbPath, true);
				// No separated area is passed when a single page is processed.
				ret = ExecuteEachPage(conn, pageId, order, closedElements, func, null);
			}

			if (ret) {
				SystemManager.Instance.LOGGER.InfoFormat("ページ内Wire取得処理 - END : pageId={0}", pageId);
			} else {
				SystemManager.Instance.LOGGER.InfoFormat("ページ内Wire取得処理 - SUSPENDED : pageId={0}", pageId);
			}

			return ret;
		}
		/// <summary>
		/// 外部処理でtrueを返す限り全Wireを個別に取得を継続
		/// 処理続行しない場合はfalseを返す処理を設定すること
		/// </summary>
		/// <param name="func">Wireに対して適用する外部処理</param>
		/// <returns>falseが返された場合はfalse</returns>
		public bool ExecuteEachWire(Func<Wire, bool> func)
		{
			SystemManager.Instance.LOGGER.Info("プロジェクト内全Wire取得処理 - START");

			bool ret = true;
			HashSet<DBWireElement> closedElements = new HashSet<DBWireElement>();
			using (DBConnection conn = new DBConnection()) {
				conn.Connect(_dbPath, true);

				// ページ図形のソート順を取得してそれぞれの順でWire取得する
				var pageInfoList = QueryPageInfos(conn);
				foreach (var pageInfo in pageInfoList) {
					int pageId = pageInfo.Key;
					// The global order from the constructor, when given, overrides the stored
					// order of every page.
					OrderInPage order = _globalOrder ?? pageInfo.Value;

					// Separator records are loaded for each page and feed into that page's sort
					// comparison.
					var sepDS = new SeparatorDataSource(conn);
					var separatorRecords = sepDS.GetSeparatorRecords(pageId);
					var separatedArea = new SeparatedArea(separatorRecords);

					ret = ExecuteEachPage(conn, pageId, order, closedElements, func, separatedArea);
					// A false from func also skips all the remaining pages.
					if (!ret) {
						break;
					}
				}
			}

			if (ret) {
				SystemManager.Instance.LOGGER.Info("プロジェクト内全Wire取得処理 - END");
			} else {
				SystemManager.Instance.LOGGER.Info("プロジェクト内全Wire取得処理 - SUSPENDED");
			}

			return ret;
		}

		#region Custom Methods

		/// <summary>
		/// 呼び合いコード単位でWireを取得
		/// ひとつのWireの取得完了後に呼び出されるので高速に取得可能
		/// </summary>
		/// <param name="signalCode">呼び合いコード</param>
		/// <returns>取得したWireのリスト</returns>
		public IList<Wire> GetWiresBySignalCode(string signalCode)
		{
			List<Wire> list = new List<Wire>();

			// This always returns true so that every wire is collected, and the result of the
			// Execute call is ignored.
			Func<Wire, bool> action = (wire) => {
				list.Add(wire);
				return true;
			};
			ExecuteBySignalCode(signalCode, action);

			return list;
		}
		/// <summary>
		/// ページ内Wireを取得
		/// ひとつのWireの取得完了後に呼び出されるので高速に取得可能
		/// </summary>
		/// <param name="pageId">指定ページ</param>
		/// <param name="order">ソート順</param>
		/// <returns>取得したWireのリスト</returns>
		public IList<Wire> GetWiresInPage(long pageId, OrderInPage order)
		{
			List<Wire> list = new List<Wire>();

			// Collects every wire in the page in its sorted order.
			Func<Wire, bool> action = (wire) => {
				list.Add(wire);
				return true;
			};
			ExecuteEachWireInPage(pageId, order, action);

			return list;
		}
		/// <summary>
		/// プロジェクト内全Wireを取得
		/// ひとつのWireの取得完了後に呼び出されるので高速に取得可能
		/// </summary>
		/// <returns>取得したWireのリスト</returns>
		public IList<Wire> GetAllWires()
		{
			List<Wire> list = new List<Wire>();

			// Collects the wires of all pages in page-number order.
			Func<Wire, bool> action = (wire) => {
				list.Add(wire);
				return true;
			};
			ExecuteEachWire(action);

			return list;
		}

		#endregion
	}
}
