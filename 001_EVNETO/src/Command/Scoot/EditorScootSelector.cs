/*
 * Finds, from one horizontal or vertical wire segment picked in the editor, the wires and circuit
 * symbols that move together in a scoot, and works out on which sides their movement is bounded.
 * SearchWire runs a breadth-first walk in ConnectLineSymbol that searches a small crossing window
 * around each segment end point through SearchByPoint and GetSelect. At those points, segments
 * parallel to the start are queued, perpendicular ones become connect symbols, and circuit symbols
 * are pulled in together with the same-direction wires at their connection points. Each
 * perpendicular connect segment is then walked again to gather its line segments.
 * MoveRangeCalcurate then turns circuit connection points lying outside the moved wires into
 * boundary flags and a boundary rectangle. Results stay in the instance lists, which SearchWire
 * adds to without clearing, and are read through the Get iterators.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace EVNETO.Command.Scoot
{
	/// <summary>
	/// エディタで選択したスクートのセレクタクラス
	/// </summary>
	public class EditorScootSelector
	{
		/// <summary>
		/// ページオブジェクトファクトリ
		/// </summary>
		private PageObjectFactory factory;
		/// <summary>
		/// エディタ
		/// </summary>
		private Editor editor;
		/// <summary>
		/// 選択許容幅
		/// </summary>
		private double tolerance;
		/// <summary>
		/// スクート対象外枠
		/// </summary>
		private Extents3d _extent;
		/// <summary>
		/// すべてのワイヤ番号クローンデータリスト　回路シンボルの外にあるのでイテレータをもっておくしかない。。
		/// </summary>
		private IEnumerable<WireNoCloneSymbol> _allWireNoCloneSymbols;

		/// <summary>
		/// 連結シンボルリスト
		/// </summary>
		private List<ConnectSymbol> _aryConnect = new List<ConnectSymbol>();

		/// <summary>
		/// スクートのラインセグメント
		/// </summary>
		private List<Segment> _aryConnectLineSeg = new List<Segment>();
		/// <summary>
		/// スクート対象シンボル
		/// </summary>
		private List<Common.Symbol.Symbol> _aryTarget = new List<Common.Symbol.Symbol>();

		/// <summary>
		/// スクート起点となる線からたどっていく間に検出した線を格納したリストです。
		/// </summary>
		private List<Segment> _nodeSegments = new List<Segment>();

		/// <summary>
		/// セットアップ
		/// </summary>
		/// <param name="pageId">ページID</param>
		/// <param name="tol">選択許容幅</param>
		public EditorScootSelector(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, Editor ed, long pageId, double tol)
		{
			editor = ed;
			tolerance = tol;
			// The factory is tied to the page and resolves each object id picked by a selection
			// window into a circuit symbol or wire element.
			factory = new PageObjectFactory(tran, db, pageId);
			// Both flags mean no boundary until SearchWire overwrites them.
			this.MoveRangeFlgX = 0;
			this.MoveRangeFlgY = 0;
			// Wire number clone symbols are fetched once here and handed to every ConnectSegment
			// that SearchByPoint creates.
			_allWireNoCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols(tran, db, editor);
		}

		/// <summary>
		/// デフォルトのtoleranceセットアップ
		/// </summary>
		/// <param name="ed">エディタ</param>
		/// <param name="pageId">ページID</param>
		public EditorScootSelector(Valrolio.Quavirel.DatabaseServices.Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, Editor ed, long pageId)
			: this(tran, db, ed, pageId, Tolerance.Global.EqualPoint)
		{
		}

		/// <summary>
		/// コネクトシンボルを取得する
		/// </summary>
		/// <returns>シンボル</returns>
		public IEnumerable<ConnectSymbol> GetConnctSymbol()
		{
			// Yields the connect symbols collected by SearchWire; empty before it runs.
			foreach (var symbol in this._aryConnect) {
				yield return symbol;
			}
		}

		/// <summary>
		/// 有効なシンボルを取得する
		/// </summary>
		/// <returns>シンボル</returns>
		public IEnumerable<Common.Symbol.Symbol> GetSymbol()
		{
			foreach (var symbol in this._aryTarget) {
				yield return symbol;
			}
		}
		/// <summary>
		/// スクート矩形領域を取得する
		/// </summary>
		/// <returns></returns>
		public Extents3d GetExtent()
		{
			// After SearchWire this is the boundary rectangle built by MoveRangeCalcurate, not the
			// union of connect symbol extents gathered during the walk.
			return this._extent;
		}

		/// <summary>
		/// Yields the start segment and the first segment found at circuit symbols during the walk.
		/// </summary>
		public IEnumerable<Segment> GetNodeSegment()
		{
			foreach (var seg in this._nodeSegments) {
				yield return seg;
			}
		}
		/// <summary>
		/// Yields the segments gathered by walking again from each perpendicular connect segment,
		/// kept unique by handle.
		/// </summary>
		public IEnumerable<Segment> GetConnectLineSegment()
		{
			foreach (Segment seg in this._aryConnectLineSeg) {
				yield return seg;
			}
		}


		// X方向スクート範囲フラグ、Y方向スクート範囲フラグ
		// (0:境界なし 1:最小側に境界あり 2:最大側に境界あり 3:両側に境界あり)
		public Int32 MoveRangeFlgX { set; get; }
		public Int32 MoveRangeFlgY { set; get; }


		/// <summary>
		/// Returns true only when the start is horizontal or vertical, the walk completes without
		/// error and at least one symbol ends up as a scoot target.
		/// </summary>
		public bool SearchWire(Segment start)
		{
			if (start == null) {
				// スクートするセグメントが得られない場合NG
				return false;
			}
			// The start direction decides, for the whole walk, which touching segments continue
			// the line and which become connect symbols.
			var isSegDirection = IsSegmentDirection(start);
			if (isSegDirection == null) {
				// 水平、垂直でないセグメントはスクート対象外
				return false;
			}
			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Start();
			List<Valrolio.Quavirel.Geometry.Point3d> aryCntPt = new List<Point3d>();

			// An array holds the X and Y flags because C# cannot pass the properties by ref.
			int[] move_range_flgs = { 0, 0 };

			// count is the number of distinct segments taken from the queue; it is 0 when the
			// start is rejected or the walk ends in error, and the lists are then emptied.
			int count = ConnectLineSymbol(start, ref _aryTarget, ref _aryConnect, ref _nodeSegments, ref _extent, ref aryCntPt);
			if (count <= 0) {
				SystemManager.Instance.LOGGER.Debug("スクート対象外部品の選択");
				return false;
			}
			// スクートセグメント登録メソッド
			var connectAction = new System.Action<Common.Symbol.Symbol>(segment => {
				var seg = segment as Segment;
				if (seg == null) {
					// 接線情報セグメントがない
					return;
				}
				// 接線情報セグメント
				if (this._aryConnectLineSeg.Exists(s => s.Handle == seg.Handle) == false) {
					this._aryConnectLineSeg.Add(seg);
				}
			});
			// Each perpendicular segment is walked with fresh lists so its findings do not join
			// the scoot targets, while aryCntPt is shared so circuit points seen there also bound
			// the move range.
			foreach (var cs in this._aryConnect) {
				List<Common.Symbol.Symbol> aries = new List<Common.Symbol.Symbol>();
				List<ConnectSymbol> arycs = new List<ConnectSymbol>();
				List<Segment> arySegs = new List<Segment>();
				Extents3d ext = new Extents3d();
				ConnectSegment cs1 = cs as ConnectSegment;
				if (cs1 != null) {
					this.ConnectLineSymbol(cs1.Segment, ref aries, ref arycs, ref arySegs, ref ext, ref aryCntPt);
					foreach (var ss in aries) {
						connectAction(ss);
					}
					foreach (var csm1 in arycs) {
						connectAction(csm1.GetSymbol());
					}
					// Widens _extent with the extent of the connect symbols found on this branch.
					_extent.AddExtents(ext);
				}
			}

			// Only Segment items of _aryTarget shape the moved area, and _extent is replaced by
			// the resulting boundary rectangle.
			MoveRangeCalcurate(this._aryTarget, aryCntPt, ref _extent, ref move_range_flgs[0], ref move_range_flgs[1]);

			this.MoveRangeFlgX = move_range_flgs[0];
			this.MoveRangeFlgY = move_range_flgs[1];
			SystemManager.Instance.LOGGER.DebugFormat("Scoot Range X=[{0}] Y=[{1}]", this.MoveRangeFlgX, this.MoveRangeFlgY);

			stopWatch.Stop();
			SystemManager.Instance.LOGGER.InfoFormat("連結配線処理：処理数={0}, 処理時間={1} [msec]", count, stopWatch.ElapsedMilliseconds);
			// Fails when nothing is left to move.
			if (this._aryTarget.Count <= 0) {
				// 移動するものがない
				return false;
			}
			return true;
		}


		/// <summary>
		/// 探索メイン処理
		/// </summary>
		/// <param name="start">探索起点セグメント</param>
		/// <param name="arySym">対象範囲シンボルリスト</param>
		/// <param name="aryCon">対象範囲内接線シンボルリスト</param>
		/// <param name="aryNodeSeg">対象範囲のノード線</param>
		/// <param name="ext">対象範囲サイズ</param>
		/// <param name="aryConnctPoint">回路シンボル接続点リスト</param>
		private int ConnectLineSymbol(Segment start, ref List<Common.Symbol.Symbol> arySym, ref List<ConnectSymbol> aryCon, ref List<Segment> aryNodeSeg, ref Extents3d ext, ref List<Point3d> aryConnctPoint)
		{
			// A null start yields 0 and leaves every list untouched.
			if (start == null) {
				SystemManager.Instance.LOGGER.Fatal("探索セグメントがnull");
				return 0;
			}

			SystemManager.Instance.LOGGER.InfoFormat(
					 "【探査メイン処理 対象セグメント[{0}({1},{2})-({3},{4})]】",
					 start.Handle,
					 start.GetFromPoint().X,
					 start.GetFromPoint().Y,
					 start.GetToPoint().X,
					 start.GetToPoint().Y);

			// The walk follows only segments whose direction matches the start.
			var isHorizontal = IsSegmentDirection(start);

			if (isHorizontal == null) {
				SystemManager.Instance.LOGGER.Fatal("探索セグメントの方向が垂直、水平でない");
				return 0;
			}

			// Although named stack, a Queue gives first-in first-out order, so the walk is
			// breadth-first.
			Queue<Segment> stack = new Queue<Segment>();
			// Handles of processed segments and circuit symbols, shared with SearchByPoint so
			// neither is handled twice.
			HashSet<string> closedSet = new HashSet<string>();

			// 出現点セット
			HashSet<Point3d> closedPointSet = new HashSet<Point3d>();

			// Segments reached from circuit connection points; if the search aborts while
			// processing one of them, the whole walk fails.
			List<Segment> circuitSegments = new List<Segment>();

			bool basehor = isHorizontal.Value;

			// The first connect symbol sets ext, because adding to a default Extents3d would keep
			// its initial bounds.
			var firstSeg = true;
			var isError = false;

			// ここまでで変数初期化
			stack.Enqueue(start);

			// The start is recorded as a node segment before the walk begins.
			aryNodeSeg.Add(start);

			int retCount = 0;

			// A segment can be queued more than once before it is processed, so the closed-handle
			// check below drops the repeats.
			while (0 < stack.Count) { // キューが空になるまで

				// 先頭から取り出す
				var item = stack.Dequeue();

				// 処理済みはスキップ
				if (closedSet.Contains(item.Handle) == true) {
					continue;
				}
				// リストに登録
				closedSet.Add(item.Handle);

				// カウントアップ
				retCount++;

				List<Segment> aryNextSeg = new List<Segment>();
				List<ConnectSymbol> aryOtherConnect = new List<ConnectSymbol>();
				List<Common.Symbol.Symbol> targets = new List<Common.Symbol.Symbol>();
				List<Segment> circuitNSegments = new List<Segment>();

				SystemManager.Instance.LOGGER.DebugFormat("■探索セグメント[{0}][{1},{2}]---[{3},{4}]",
					item.Handle,
					item.GetFromPoint().X,
					item.GetFromPoint().Y,
					item.GetToPoint().X,
					item.GetToPoint().Y);

				// 両端位置
				Point3d pt1 = item.GetFromPoint();

				// ポイントがすでに処理に登録されていないか
				if (closedPointSet.Contains(pt1) == false) {
					// リストに登録
					closedPointSet.Add(pt1);
					// Each end point is searched only once, even when it is shared by several
					// segments. If SearchByPoint aborts, what was found so far is kept. An
					// ordinary segment is then skipped, and its other end and its neighbours are
					// not followed. A segment reached from a circuit aborts the walk.
					if (SearchByPoint(pt1, aryNextSeg, aryOtherConnect, closedSet, circuitSegments, basehor, ref targets, ref circuitNSegments, ref isError) == false) {
						// 中断時も見つかったものは登録
						if (targets.Count > 0) {
							arySym.AddRange(targets);
						}
						if (circuitNSegments.Count > 0) {
							aryNodeSeg.AddRange(circuitNSegments);
						}
						// 回路接続セグメントで中断した場合はエラー
						if (circuitSegments.Exists(seg => seg.Handle == item.Handle) == false) {
							continue;
						}
						isError = true;
						break;
					}
				}
				Point3d pt2 = item.GetToPoint();
				// 対象座標が登録済処理か確認
				if (closedPointSet.Contains(pt2) == false) {
					// リストに登録
					closedPointSet.Add(pt2);
					// Same handling for the end point, with targets still holding anything found
					// at the start point.
					if (SearchByPoint(pt2, aryNextSeg, aryOtherConnect, closedSet, circuitSegments, basehor, ref targets, ref circuitNSegments, ref isError) == false) {
						// 中断時も見つかったものは登録
						if (targets.Count > 0) {
							arySym.AddRange(targets);
						}
						if (circuitNSegments.Count > 0) {
							aryNodeSeg.AddRange(circuitNSegments);
						}
						// 回路接続セグメントで中断した場合はエラー
						if (circuitSegments.Exists(seg => seg.Handle == item.Handle) == false) {
							continue;
						}
						isError = true;
						break;
					}
				}
				// Targets and node segments from both end points are added only here on the normal
				// path, so the early-abort branches do not add them twice.
				if (targets.Count > 0) {
					arySym.AddRange(targets);
				}
				if (circuitNSegments.Count > 0) {
					aryNodeSeg.AddRange(circuitNSegments);
				}

				// 新しく見つかったセグメントがあったら
				if (aryNextSeg.Count > 0) {
					// Parallel segments found at either end continue the walk.
					foreach (Segment s in aryNextSeg) {
						// キューに追加
						stack.Enqueue(s);
					}
				}

				// 可動範囲を削る連結シンボルがあったら
				if (aryOtherConnect.Count > 0) {
					// Perpendicular segments mark the limit of the scoot and widen ext, which
					// frames the area they bound.
					foreach(ConnectSymbol cs in aryOtherConnect) {
						if (firstSeg) {
							ext.Set(cs.Extent.MinPoint, cs.Extent.MaxPoint);
							firstSeg = false;
						} else {
							ext.AddExtents(cs.Extent);
						}
						aryCon.Add(cs);
					}
				}
				// Breaking here keeps the failing item out of arySym. Once isError is set, even by
				// an iteration that continued, the results are cleared after the loop.
				if (isError) {
					break;
				}

				//移動するセグメントをリストに格納
				arySym.Add(item);
			}
			// シンボル取得
			GetConncectCircuitSymbolPoint(arySym, ref aryConnctPoint);
			// エラーが起きているのなら、移動対象がなくなる
			if (isError) {
				// For the top-level call these lists are the instance fields, so an error leaves
				// nothing to move; points already added to aryConnctPoint are kept.
				arySym.Clear();
				aryCon.Clear();
				aryNodeSeg.Clear();
				retCount = 0;
			}
			return retCount;
		}

		#region スクート回路シンボル取得メソッド
		/// <summary>
		/// スクート回路シンボル取得メソッド
		/// 配線をすべてたどったあとに、配線と結合している回路シンボルの接続点を取得する
		/// </summary>
		/// <param name="arySym">回路シンボル配列</param>
		/// <param name="aryConnectPoint">回路判定点</param>
		private void GetConncectCircuitSymbolPoint(List<Common.Symbol.Symbol> arySym, ref List<Valrolio.Quavirel.Geometry.Point3d> aryConnectPoint)
		{
			// For each segment, Exists stops at the first circuit symbol in arySym with a
			// connection point equal to either end, so at most one point is taken per segment. For
			// example, a segment (0,0)-(10,0) next to a circuit with a pin at (10,0) yields
			// (10,0).
			foreach (var item in arySym) {
				var seg = item as Segment;
				if (seg != null) {
					// 回路部品を探す
					SystemManager.Instance.LOGGER.Debug("回路シンボル接続点");
					List<Point3d> points = new List<Point3d>();
					if (arySym.Exists(s => {
						var c = s as CircuitSymbol;
						if (c == null) {
							return false;
						}
						foreach(var p in c.GetAllConnectionPoint()) {
							// 始点が一致
							if (p.IsEqualTo(seg.GetFromPoint())) {
								SystemManager.Instance.LOGGER.DebugFormat("[{0},{1}]", p.X, p.Y);
								points.Add(p);
								return true;
							}
							// 終点が一致
							else if (p.IsEqualTo(seg.GetToPoint())) {
								SystemManager.Instance.LOGGER.DebugFormat("[{0},{1}]", p.X, p.Y);
								points.Add(p);
								return true;
							}
						}
						return false;
					})) {
						// Points are kept unique by IsEqualTo, so a pin touched by several
						// segments is stored once.
						foreach (var pt in points) {
							if (aryConnectPoint.Exists(p => {
								return p.IsEqualTo(pt);
							}
							)) {
								// 登録済みなので追加しない
							} else {
								aryConnectPoint.Add(pt);
							}
						}
					}
				}
			}
		}
		#endregion


		#region 移動範囲を計算する
		/// <summary>
		/// 移動範囲を計算する
		/// </summary>
		/// <param name="arySymbols">対象シンボルリスト</param>
		/// <param name="aryPt">回路シンボル接続点リスト</param>
		/// <param name="ext">スクート対象矩形</param>
		/// <param name="rangeFlgX">X方向範囲フラグ(0:境界なし 1:最小側 2:最大側 3:両側)</param>
		/// <param name="rangeFlgY">Y方向範囲フラグ(0:境界なし 1:最小側 2:最大側 3:両側)</param>
		private void MoveRangeCalcurate(List<Common.Symbol.Symbol> arySymbols, List<Point3d> aryPt, ref Extents3d ext, ref int rangeFlgX, ref int rangeFlgY)
		{
			// スクート対象の領域を取得
			bool first = true;
			// Bounding box of every segment end point; circuit symbols do not widen it, and with
			// no segments it stays at its default.
			Extents3d extSeg = new Extents3d();
			foreach (var item in arySymbols) {
				var s1 = item as Segment;
				if (s1 != null) {
					if (first) {
						extSeg.Set(s1.GetFromPoint(), s1.GetFromPoint());
						extSeg.AddPoint(s1.GetToPoint());
						first = false;
					} else {
						extSeg.AddPoint(s1.GetFromPoint());
						extSeg.AddPoint(s1.GetToPoint());
					}
				}
			}

			// 対象領域の外側にある接続点から境界を求める
			// { xLeft, xRight, yLeft, yRight }
			bool[] blank = { true, true, true, true };
			bool[] moveRangeFlgs = { false, false, false, false };
			double leftX = 0, upY = 0;
			double rightX = 0, lawY = 0;
			// On each side the nearest outside point wins. leftX is the largest X below the box
			// and rightX the smallest X above it, and likewise upY and lawY for Y. For example, a
			// box with X from 10 to 50 and points at X 2, 8 and 60 gives leftX 8, rightX 60 and an
			// X flag of 3. Points within the equality tolerance of an edge are ignored.
			foreach (Point3d pt in aryPt) {
				if (extSeg.MinPoint.X > pt.X) {
					if (EVNETO.Common.Utility.MathUtility.IsEqualRealPoint(pt.X, extSeg.MinPoint.X) == false) {
						if (blank[0]) {
							leftX = pt.X;
							blank[0] = false;
						} else if (leftX < pt.X) {
							leftX = pt.X;
						}
						moveRangeFlgs[0] = true;
					}

				} else if (extSeg.MaxPoint.X < pt.X) {
					if (EVNETO.Common.Utility.MathUtility.IsEqualRealPoint(pt.X, extSeg.MaxPoint.X) == false) {
						if (blank[1]) {
							rightX = pt.X;
							blank[1] = false;
						} else if (rightX > pt.X) {
							rightX = pt.X;
						}
						moveRangeFlgs[1] = true;
					}
				}

				if (extSeg.MinPoint.Y > pt.Y) {
					if (EVNETO.Common.Utility.MathUtility.IsEqualRealPoint(pt.Y, extSeg.MinPoint.Y) == false) {
						if (blank[2]) {
							upY = pt.Y;
							blank[2] = false;
						} else if (upY < pt.Y) {
							upY = pt.Y;
						}
						moveRangeFlgs[2] = true;
					}
				} else if (extSeg.MaxPoint.Y < pt.Y) {
					if (EVNETO.Common.Utility.MathUtility.IsEqualRealPoint(pt.Y, extSeg.MaxPoint.Y) == false) {
						if (blank[3]) {
							lawY = pt.Y;
							blank[3] = false;
						} else if (lawY > pt.Y) {
							lawY = pt.Y;
						}
						moveRangeFlgs[3] = true;
					}
				}
			}
			// Sides with no boundary point keep 0 in the rectangle, so it must be read together
			// with the flags.
			ext = new Extents3d(new Point3d(leftX, upY, 0), new Point3d(rightX, lawY, 0));

			// Maps a min/max pair to 0 for neither, 1 for min only, 2 for max only and 3 for both.
			System.Func<bool[], int> calcuateFlag = (flags) => {
				// (0:境界なし 1:最小側のみ 2:最大側のみ 3:両側)
				Int32 ret = 0;
				if (flags[0] && flags[1]) {
					ret = 3;
				} else if (flags[0]) {
					ret = 1;
				} else if (flags[1]) {
					ret = 2;
				}
				return ret;
			};
			rangeFlgX = calcuateFlag(new[] {moveRangeFlgs[0], moveRangeFlgs[1] });
			rangeFlgY = calcuateFlag(new[] {moveRangeFlgs[2], moveRangeFlgs[3] });
		}
		#endregion


		/// <summary>
		/// セグメントの方向を判定する
		/// </summary>
		/// <param name="segment">判定セグメント</param>
		/// <returns>水平ならtrue、垂直ならfalse、どちらでもなければnull</returns>
		private Nullable<bool> IsSegmentDirection(Segment segment)
		{
			// Horizontal is tested first; any other slope gives null, which callers treat as not
			// scootable.
			if (segment.IsHorizontal()) {
				// 水平
				return true;
			} else if (segment.IsVertical()) {
				// 垂直
				return false;
			}
			return null;
		}

		/// <summary>
		/// 指定座標の周囲にあるオブジェクトを選択する
		/// </summary>
		/// <param name="pos">選択中心座標</param>
		/// <returns>オブジェクトID配列、見つからなければnull</returns>
		private Valrolio.Quavirel.DatabaseServices.ObjectId[] GetSelect(Point3d pos)
		{
			// ポイントを中心に許容範囲を計算
			Point3d pt_lb = new Point3d(pos.X - tolerance, pos.Y - tolerance, 0);
			// The crossing window is a square of side 2 × tolerance centred on pos. For example, a
			// tolerance of 0.5 at (10,20) spans (9.5,19.5) to (10.5,20.5) and picks anything
			// touching it.
			Point3d pt_rt = new Point3d(pos.X + tolerance, pos.Y + tolerance, 0);

			PromptSelectionResult psr = editor.SelectCrossingWindow(pt_lb, pt_rt);
			// Null, not an empty array, signals a failed or empty selection; every caller checks
			// for null.
			if (psr.Status != Valrolio.Quavirel.EditorInput.PromptStatus.OK || psr.Value.Count <= 0) {
				// 見つからない場合は処理なし
				return null;
			}
			return psr.Value.GetObjectIds();
		}

		/// <summary>
		/// 指定座標にあるシンボルを探索する
		/// </summary>
		/// <param name="pos">探索座標</param>
		/// <param name="arySegment">[out]次に探索するセグメントリスト</param>
		/// <param name="aryConnectSymbol">連結シンボルリスト</param>
		/// <param name="closedSet">処理済みハンドルセット</param>
		/// <param name="circuitSegments">回路に接続しているセグメントリスト</param>
		/// <param name="isHorizontal">スクート起点の方向</param>
		/// <param name="targets">[out]スクート対象シンボルリスト</param>
		/// <param name="nodeSeg">[out]ノードセグメントリスト</param>
		/// <param name="isError">[out]想定外ケースが起きていないか</param>
		/// <returns>探索を中断した場合false</returns>
		private bool SearchByPoint(Point3d pos, List<Segment> arySegment, List<ConnectSymbol> aryConnectSymbol, ISet<string> closedSet,
							List<Segment> circuitSegments, bool isHorizontal, ref List<Common.Symbol.Symbol> targets, ref List<Segment> nodeSeg, ref bool isError)
		{
			SystemManager.Instance.LOGGER.DebugFormat("座標=[{0},{1}] セグメント数={2} 接続シンボル数={3} 判定済ハンドル数={4} ワイヤセグメント数={5}",
				pos.X, pos.Y, arySegment.Count, aryConnectSymbol.Count, closedSet.Count, circuitSegments.Count);

			// An empty point is not a failure; the walk simply does not branch here.
			var objIds = GetSelect(pos);
			if (objIds == null) {
				// ポイント上にオブジェクトがない
				return true;
			}
			// 見つけたオブジェクト分ループ
			foreach (var sr in objIds) {
				// Objects already handled in this walk are skipped.
				if (closedSet.Contains(sr.Handle.ToString())) {
					continue;
				}
				// 回路判定
				var circuit = factory.GetPageSymbol(sr) as CircuitSymbol;
				if (circuit != null) {
					// The circuit is closed before its wires are searched so that reaching it
					// again from one of them does nothing.
					closedSet.Add(circuit.Handle);
					// 回路シンボルに接続しているワイヤを探索
					if (this.GetCircuitConnectSegment(circuit.GetAllConnectionPoint(), isHorizontal, arySegment, closedSet)) {
						if (arySegment.Count > 0) {
							nodeSeg.Add(arySegment.First());
							circuitSegments.AddRange(arySegment);
						}
						// 回路は必ず移動しなければならない
						targets.Add(circuit);
					} else {
						// エラー
						isError = true;
						return false;
					}
					continue;
				}
				// セグメント判定
				var segment = factory.GetWireElement(sr) as Segment;
				if (segment != null) {
					// 繋がっているセグメント判定
					var isSegDirection = IsSegmentDirection(segment);
					// A diagonal segment at the point aborts without setting isError;
					// ConnectLineSymbol decides whether that is fatal.
					if (isSegDirection == null) {
						return false;
					}
					// A parallel segment continues the line and is queued, while a perpendicular
					// one is neither queued nor closed.
					if (isHorizontal == isSegDirection.Value) {
						// 接続線
						arySegment.Add(segment);

					} else {
						// 未登録なら連結シンボルとして登録
						if (_aryConnect.Exists(r => r.GetSymbol().Handle == segment.Handle) == false) {
							// ConnectIndex is 0 when the search point is the segment's from point
							// and 1 otherwise. For example, searching (5,0) on a vertical segment
							// from (5,0) to (5,8) gives 0.
							int index = 0;
							if (pos.IsEqualTo(segment.GetFromPoint())) {
								index = 0;
							} else {
								index = 1;
							}
							aryConnectSymbol.Add(new ConnectSegment {
								Segment = segment,
								Extent = new Extents3d(segment.GetBound().MinPoint, segment.GetBound().MaxPoint),
								ConnectPoint = pos,
								ConnectIndex = index,
								AllWireNoCloneSymbols = _allWireNoCloneSymbols
							});
						}
					}
					continue;
				}
			}
			return true;
		}
		/// <summary>
		/// 接続部品からワイヤセグメントを取得
		/// </summary>
		/// <param name="aryPoint">[in]回路の接続点</param>
		/// <param name="isHorizontal">[in]探索方向が水平かどうか</param>
		/// <param name="arySegment">[in/out]ワイヤセグメントリスト</param>
		/// <param name="closedSet">[in]処理済みハンドルセット</param>
		private bool GetCircuitConnectSegment(IEnumerable<Point3d> aryPoint, bool isHorizontal, List<Segment> arySegment, ISet<string> closedSet)
		{
			// Segments go into ws first, so on failure nothing is added to arySegment.
			List<Segment> ws = new List<Segment>();
			foreach (var p in aryPoint) {
				var objIds = GetSelect(p);
				if (objIds != null) {
					foreach (var sr in objIds) {
						// Closed handles are checked both by object id and by segment handle.
						if (closedSet.Contains(sr.Handle.ToString())) {
							continue;
						}
						var segment = factory.GetWireElement(sr) as Segment;
						if (segment != null) {
							if (closedSet.Contains(segment.Handle)) {
								continue;
							}

							// A diagonal segment at any connection point, or one across the scoot
							// direction, fails the search. For example, a vertical wire on a pin
							// during a horizontal scoot aborts the scoot.
							var isSegDirection = IsSegmentDirection(segment);
							if (isSegDirection == null) {
								SystemManager.Instance.LOGGER.FatalFormat("セグメントが水平、垂直でない[{0}]", segment.Handle);
								return false;
							}
							if (isHorizontal != isSegDirection.Value) {
								SystemManager.Instance.LOGGER.FatalFormat("セグメントの方向が異なる[{0}] 指定方向={1} -> セグメント方向={2}", segment.Handle, isHorizontal ? "平行" : "垂直", isSegDirection.Value ? "平行" : "垂直");
								return false;
							}
							ws.Add(segment);
						}
					}
				}
			}
			// Only after every connection point passes are the found wires handed to the caller.
			if (ws.Count > 0) {
				arySegment.AddRange(ws);
				SystemManager.Instance.LOGGER.DebugFormat("接続セグメント数={0}", ws.Count);
			}
			return true;
		}
	}
}
