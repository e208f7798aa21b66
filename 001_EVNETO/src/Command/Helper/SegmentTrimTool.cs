/*
 * Connects circuit symbols to wire segments in the drawing. Segments near a symbol are found by
 * crossing-window selections with the stored filter. From them the code works out either the shift
 * that puts the symbol's connection-point pair on a horizontal or vertical segment, or trims those
 * segments at the connection points and returns the pieces sorted by numbering order. It also
 * lists segments whose endpoints meet a symbol's or a segment's points, snaps a position to the
 * nearest segment or connection point, reads the highest wire number, and splits a list into kept
 * and duplicate items. Methods taking a Transaction and Database work inside the caller's open
 * transaction.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Reactor;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
	/// <summary>
	/// シンボル作成時のセグメントトリム処理
	/// </summary>
	public class SegmentTrimTool
	{
		/// <summary>
		/// 図面内オブジェクトから選択する範囲を拡張する
		/// </summary>
		private readonly double _symbolBboxBuffer;

		/// <summary>
		/// セグメント選択フィルタ（ロック済みのレイヤにあるオブジェクトを除外する）
		/// </summary>
		private readonly SelectionFilter _selectionFilter;

		/// <summary>
		/// オブジェクト取得時のフィルタ条件
		/// </summary>
		/// <param name="selectionFilter">取得時の条件</param>
		public SegmentTrimTool(SelectionFilter selectionFilter, double symbolBboxBuffer)
		{
			// The buffer widens the symbol's connect bound before every window selection in
			// AdjustCircuitSymbolPosition and TrimSegmentsByCircuitSymbol; the constructors
			// without it pass 5.
			this._symbolBboxBuffer = symbolBboxBuffer;
			this._selectionFilter = selectionFilter;
			// GetFilter is called on the argument, so a null filter fails here rather than at the
			// first selection.
			SystemManager.Instance.LOGGER.DebugFormat("SegmentTrimTool useFilter={0}", string.Join(",", selectionFilter.GetFilter()));
		}

		/// <summary>
		/// オブジェクト取得時のフィルタ条件
		/// </summary>
		/// <param name="selectionFilter">取得時の条件</param>
		public SegmentTrimTool(IEnumerable<TypedValue> selectionFilter, double symbolBboxBuffer) :
			this(new SelectionFilter(selectionFilter.ToArray()), symbolBboxBuffer)
		{ }

		/// <summary>
		/// オブジェクト取得時のフィルタ条件
		/// </summary>
		/// <param name="selectionFilter">取得時の条件</param>
		public SegmentTrimTool(SelectionFilter selectionFilter) :
			this(selectionFilter, 5d)
		{ }

		/// <summary>
		/// オブジェクト取得時のフィルタ条件
		/// </summary>
		/// <param name="selectionFilter">取得時の条件</param>
		public SegmentTrimTool(IEnumerable<TypedValue> selectionFilter) :
			this(selectionFilter, 5d)
		{ }

		/// <summary>
		/// 移動先の方向を探索する
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageId"></param>
		/// <param name="symbol"></param>
		/// <param name="segmentIds"></param>
		/// <returns>移動先方向を返す（見つからないときnull）</returns>
		public Vector3d? SearchDestinationSegment(Transaction tran, Database db, long pageId, CircuitSymbol symbol, ObjectId[] segmentIds)
		{
			// Ids are resolved only against the given page; ids that are not segments resolve to
			// null and are skipped below.
			var factory = new PageObjectFactory(tran, db, pageId);
			//シンボルの中の点を含まない都合のよい点
			double nearestDistance = double.MaxValue;
			// Stays null when no horizontal or vertical segment lines up with any connection pair,
			// which the caller reads as "do not move".
			Vector3d? target = null;
			foreach (var segmentId in segmentIds)
			{
				var segment = factory.GetSymbol<Segment>(segmentId);
				if (segment == null)
				{
					continue;
				}
				//斜めは動かせないのでチェックしない
				if (!segment.IsHorizontal() && !segment.IsVertical())
				{
					//水平か垂直でなければ何もしない
					continue;
				}

				Vector3d? distanceV = null;
				if (segment.IsHorizontal())
				{
					//水平
					ConnectionPointPair pair = symbol.GetHorizontalConnectionPoints(segment.GetFromPoint().Y);
					// No pair at this height means the symbol has no horizontal connection points
					// to line up with this segment.
					if (pair == null)
					{
						continue;
					}
					//現在位置
					double actualY = segment.GetFromPoint().Y - symbol.GetPosition().Y; //相対位置
					// Offset from the pair's center to the segment's line, both relative to the
					// symbol. Example: segment Y 105, symbol Y 100, pair center 3 gives actualY 5
					// and a shift of (0, 2, 0).
					double distanceY = actualY - pair.GetRelativeCenterY();
					distanceV = new Vector3d(0, distanceY, 0);
				}
				else
				{
					//垂直
					ConnectionPointPair pair = symbol.GetVerticalConnectionPoints(segment.GetFromPoint().X);
					if (pair == null)
					{
						continue;
					}
					//現在位置
					double actualX = segment.GetFromPoint().X - symbol.GetPosition().X; //相対位置
					double distanceX = actualX - pair.GetRelativeCenterX();
					distanceV = new Vector3d(distanceX, 0, 0);
				}

				// One component is always zero, so this is just the size of the shift; the strict
				// comparison keeps the first segment on ties.
				double distance = Math.Abs(distanceV.Value.X) + Math.Abs(distanceV.Value.Y);
				if (distance < nearestDistance)
				{
					target = distanceV;
					nearestDistance = distance;
				}
			}
			return target;
		}

		/// <summary>
		/// セグメントとシンボルを接続する
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="cs">ワールドとユーザ座標系の相関</param>
		/// <param name="symbol"></param>
		/// <param name="segment"></param>
		/// <param name="fromToOrder">FromからToの向きのセグメントであればtrue</param>
		/// <returns>書き換え前のセグメントから切り出したセグメント群</returns>
		public IList<Segment> TrimSegmentByCircuitSymbol(Transaction tran, Database db, Matrix3d cs, CircuitSymbol symbol, Segment segment, bool fromToOrder)
		{
			if (symbol == null || segment == null)
			{
				return null;
			}

			// Only horizontal and vertical segments pass, so the else branch below handles
			// vertical segments.
			if (segment.IsOblique())
			{
				//斜め線は対象外
				return null;
			}
			ConnectionPointPair connPair = null;

			//接続ポイントとの競合チェック
			if (segment.IsHorizontal())
			{
				connPair = symbol.GetHorizontalConnectionPoints(segment.GetFromPoint().Y);
				if (connPair == null)
				{
					return null;
				}
				double actualY = segment.GetFromPoint().Y - symbol.GetPosition().Y; //相対位置

				// The segment must lie on the pair's center line within the global point
				// tolerance. Example: actualY 5.0 against center 5.0 passes, but 5.5 against 5.0
				// returns null unless the tolerance is at least 0.5.
				if (Tolerance.Global.EqualPoint < Math.Abs(connPair.GetRelativeCenterY() - actualY))
				{
					return null;
				}
			}
			else
			{
				connPair = symbol.GetVerticalConnectionPoints(segment.GetFromPoint().X);
				if (connPair == null)
				{
					return null;
				}
				double actualX = segment.GetFromPoint().X - symbol.GetPosition().X; //相対位置
				if (Tolerance.Global.EqualPoint < Math.Abs(connPair.GetRelativeCenterX() - actualX))
				{
					return null;
				}
			}

			// From here the result is a list, possibly empty when the pair count is neither 1 nor
			// 2 or trimming produced nothing. Null is kept for the "not applicable" cases above.
			List<Segment> retSegments = new List<Segment>();
			{
				Segment trim = null;
				switch (connPair.GetCount())
				{
					case 1:
						// With one connection point the segment is cut at that point in the
						// point's direction, and the same segment object is returned.
						var u = connPair.GetEither();
						Point3d f = u.GetPoint(symbol.GetPosition());
						bool trimResult = segment.Trim(tran, db, f, u.Direction);
						if (trimResult)
						{
							retSegments.Add(segment);
						}
						else if (f.IsEqualTo(segment.GetFromPoint())
							  || f.IsEqualTo(segment.GetToPoint()))
						{
							//視覚化してないので分からないが、同シンボルの左右に水平&垂直が接続する可能性がある
							retSegments.Add(segment);
						}
						break;

					case 2:
						// With two points the segment is cut between them; fromToOrder decides the
						// direction in which the pieces are taken.
						Point3d pt1 = connPair.First.GetPoint(symbol.GetPosition());
						Point3d pt2 = connPair.Second.GetPoint(symbol.GetPosition());
						var trims = segment.Trim(tran, db, cs, pt1, pt2, fromToOrder);
						if (trims != null)
						{
							// The wire number symbol of the first piece is copied to every piece,
							// so all cut pieces share one wire number.
							WireNoSymbol wnSmb = trims[0].GetWireNoSymbol(tran, db);
							foreach (var t in trims)
							{
								t.SetWireNoSymbol(tran, db, wnSmb);
								retSegments.Add(t);
							}
						}
						break;
				}
				return retSegments;
			}
		}

		/// <summary>
		/// 差込みセグメントを回路シンボルに繋げる
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="cs">ユーザー座標系</param>
		/// <param name="pageId">該当ページのID</param>
		/// <param name="symbol">接続ポイントを含む回路シンボル</param>
		/// <param name="segmentIds">走査対象オブジェクトID</param>
		public IList<Segment> TrimIntersectsSegment(Transaction tran, Database db, Matrix3d cs
			, long pageId, OrderInPage numberOrder, CircuitSymbol symbol, ObjectId[] segmentIds)
		{
			var factory = new PageObjectFactory(tran, db, pageId);
			var ret = new List<Segment>();
			foreach (var segmentId in segmentIds)
			{
				var segment = factory.GetSymbol<Segment>(segmentId);
				if (segment == null)
				{
					continue;
				}

				if (!segment.IsHorizontal() && !segment.IsVertical())
				{
					continue;
				}
				// The flag is true when the To point does not come before the From point in page
				// numbering order, and it is passed through as fromToOrder.
				var isRev = 0 <= numberOrder.CompareOrder(segment.GetToPoint(), segment.GetFromPoint(), (SeparatedArea)null);
				var rets = TrimSegmentByCircuitSymbol(tran, db, cs, symbol, segment, isRev);
				// Null means the segment is oblique, has no matching pair, or is off the pair
				// line; such segments are skipped without logging.
				if (rets == null)
				{
					//ラインによる差込みが監視される場合、ラインが先に作成される
					//線の間に制御線が作成されたとき、制御線は接続ポイントでないので始点を返す
					continue;
				}

				SystemManager.Instance.LOGGER.InfoFormat("セグメントトリム実行 : IsHorizontal={0}, Count={1}, Segment={2}, Symbol={3}"
						, segment.IsHorizontal(), rets.Count(), segment.Handle, symbol.Handle);
				ret.AddRange(rets);
			}
			//fromからtoの順にする
			ret.Sort((Segment src, Segment dst) => (numberOrder.CompareOrder((WireElement)src, (WireElement)dst, (SeparatedArea)null)));
			return ret;
		}

		/// <summary>
		/// 指定シンボルの指定領域から繋がっている可能性があるセグメントを取得する。
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageId"></param>
		/// <param name="symbol">対象シンボル</param>
		/// <param name="areaLenth">シンボルのRectLength長さ</param>
		/// <param name="modifiedSegments">新たに作成したセグメント（サーチ時間コストを避けるため、ここに含めて判断する）</param>
		/// <returns></returns>
		public IEnumerable<KeyValuePair<Segment, bool>> GetConnectionSegment(Transaction tran, Database db, long pageId, CircuitSymbol symbol, double areaLenth, List<Segment> modifiedSegments = null)
		{
			// The connect bound is widened by 1, and GetCrossPointSymbol widens the window further
			// by areaLenth on each side.
			Extents3d conetctBound = symbol.GetConnectBound(1); //当たり判定を広げる
			//立体交差箇所にあるシンボルをゲットしてくる
			var factory = new PageObjectFactory(tran, db, pageId);
			List<Segment> arySegment = new List<Segment>();
			// The symbol's own handle is excluded from the selection, and only results that
			// resolve to Segment are kept.
			foreach (ObjectId id in GetCrossPointSymbol(conetctBound.MinPoint, conetctBound.MaxPoint, symbol.Handle, areaLenth))
			{
				//WireElementという親を取得（セグメント書き換え後は新セグメント扱いなのでAddに含まれる）
				var d = factory.GetWireElement(id);
				var seg = d as Segment;
				if (seg != null)
				{
					arySegment.Add(seg);
				}
			}
			if (!arySegment.Any())
			{
				// This is an iterator, so the selection runs only when the result is enumerated.
				// Without any selected segment, modifiedSegments is not consulted.
				yield break;
			}

			// Shared across all connection points and both ends, so a segment is yielded once,
			// with the flag from its first match.
			HashSet<Segment> returnSegment = new HashSet<Segment>();
			foreach (Point3d pt in symbol.GetAllConnectionPoint()) //接続ポイントの数まで（回路：横２、縦２）
			{
				//一致する座標が始点はfrom、終点はto
				var aryFrom = arySegment.FindAll(seg => MathUtility.IsEqualPoint3d(seg.GetFromPoint(), pt, 1));
				var aryTo = arySegment.FindAll(seg => MathUtility.IsEqualPoint3d(seg.GetToPoint(), pt, 1));

				if (modifiedSegments != null && modifiedSegments.Any()) //null, countチェック
				{
					//新規オブジェクト同士の影響範囲チェック
					var addFrom = modifiedSegments.FindAll(seg => MathUtility.IsEqualPoint3d(seg.GetFromPoint(), pt, 1));
					var addTo = modifiedSegments.FindAll(seg => MathUtility.IsEqualPoint3d(seg.GetToPoint(), pt, 1));

					// Newly created segments are merged here because they may not yet be found by
					// the selection; the returned-set check below removes repeats.
					aryFrom.AddRange(addFrom);
					aryTo.AddRange(addTo);
				}

				//from
				foreach (var segment in aryFrom)
				{
					if (returnSegment.Contains(segment))
					{
						//fromの中で重複しない
						continue;
					}
					returnSegment.Add(segment);
					yield return new KeyValuePair<Segment, bool>(segment, true);
				}
				//to
				foreach (var segment in aryTo)
				{
					if (returnSegment.Contains(segment))
					{
						//toの中で重複しない
						continue;
					}
					returnSegment.Add(segment);
					yield return new KeyValuePair<Segment, bool>(segment, false);
				}
			}
		}

		/// <summary>
		/// 指定セグメントの端点から繋がっている可能性があるセグメントを取得する。
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageId"></param>
		/// <param name="segment">対象セグメント</param>
		/// <param name="isFrom">trueは始点、falseは終点、nullは両端を対象とする</param>
		/// <param name="areaLenth">端点一致判定の許容長さ</param>
		/// <returns></returns>
		public IEnumerable<KeyValuePair<Segment, bool>> GetConnectionSegment(Transaction tran, Database db, long pageId, Segment segment, bool? isFrom, double areaLenth)
		{
			var factory = new PageObjectFactory(tran, db, pageId);
			List<Segment> aryOppSegment = new List<Segment>(); //重複しないための趣旨
			List<Point3d> baseTargets = new List<Point3d>();
			// A null isFrom checks both ends; true and false pick only the From or only the To
			// point.
			if (!isFrom.HasValue)
			{
				baseTargets.Add(segment.GetFromPoint());
				baseTargets.Add(segment.GetToPoint());
			}
			else if (isFrom == true)
			{
				baseTargets.Add(segment.GetFromPoint());
			}
			else if (isFrom == false)
			{
				baseTargets.Add(segment.GetToPoint());
			}

			var ret = new List<KeyValuePair<Segment, bool>>();

			IJEPageReactor reactor = IJEPageObjectManager.Current;
			// Unlike the symbol overload, this one scans every segment the page reactor reports
			// instead of a window selection, and builds the full list before returning.
			foreach (var id in reactor.GetSegments(true))
			{
				//WireElementという親を取得（セグメント書き換え後は新セグメント扱いなのでAddに含まれる）
				var seg = factory.GetWireElement(id) as Segment;
				if (seg == null || seg.Handle == segment.Handle)
				{
					//キャストエラー/自分はスキップ
					continue;
				}
				// A candidate whose From point matches is flagged true even if its To point also
				// matches; the To test runs only otherwise.
				if (baseTargets.Any(p => MathUtility.IsEqualPoint3d(p, seg.GetFromPoint(), areaLenth)))
				{
					//対象シンボルのFromに、Toとの始点終点でつながる場合
					ret.Add(new KeyValuePair<Segment, bool>(seg, true));//fromに接続
				}
				else if (baseTargets.Any(p => MathUtility.IsEqualPoint3d(p, seg.GetToPoint(), areaLenth)))
				{
					//対象シンボルのToに、Fromの始点終点でつながる場合
					ret.Add(new KeyValuePair<Segment, bool>(seg, false));//toに接続
				}
			}
			return ret;
		}

		/// <summary>
		///交差判定に引っかかった回路シンボルをピックする。
		/// </summary>
		/// <param name="ptMin"></param>
		/// <param name="ptMax"></param>
		/// <param name="handle">除外するオブジェクトのID</param>
		/// <param name="rectLength">検出領域の平行移動</param>
		/// <returns></returns>
		public IEnumerable<ObjectId> GetCrossPointSymbol(Point3d ptMin, Point3d ptMax, string handle, double rectLength)
		{
			// Always selects in the active document's editor, whatever page the caller works on.
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;
			var selStartPt = ptMin;
			var selEndPt = ptMax;
			selStartPt -= new Vector3d(rectLength, rectLength, 0);
			// The window grows by rectLength on both axes at both corners. Example: min (10,10),
			// max (20,15), rectLength 2 gives (8,8) to (22,17).
			selEndPt += new Vector3d(rectLength, rectLength, 0);
			PromptSelectionResult per = ed.SelectCrossingWindow(selStartPt, selEndPt, this._selectionFilter);
			if (per.Status == PromptStatus.OK)
			{
				var rets = per.Value.GetObjectIds().ToList();
				// Handles are compared as strings, so the given handle must use the same text form
				// as ObjectId.Handle.ToString().
				rets.RemoveAll(id => id.Handle.ToString() == handle);
				return rets;
			}
			// A failed or empty selection yields an empty sequence, never null.
			return Enumerable.Empty<ObjectId>();
		}

		/// <summary>
		///交差判定に引っかかった回路シンボルをピックする。
		/// </summary>
		/// <param name="pt"></param>
		/// <param name="handle">除外するオブジェクトのID</param>
		/// <param name="rectLength">検出領域の平行移動</param>
		/// <returns></returns>
		public IEnumerable<ObjectId> GetCrossPointSymbol(Point3d pt, string handle, double rectLength)
		{
			// A point becomes a square window of side 2 × rectLength centered on it.
			var selStartPt = pt;
			var selEndPt = pt;
			return GetCrossPointSymbol(selStartPt, selEndPt, handle, rectLength);
		}

		/// <summary>
		/// 移動系回路シンボル用
		/// シンボル最適位置移動処理
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageId"></param>
		/// <param name="editor"></param>
		/// <param name="symbol"></param>
		/// <returns>シンボルを移動したことを示す。false移動していない。</returns>
		public bool AdjustCircuitSymbolPosition(Transaction tran, Database db, long pageId, Editor editor, CircuitSymbol symbol)
		{
			SystemManager.Instance.LOGGER.Info($"回路シンボル - セグメントとの位置関係調整");

			// The selection uses the connect bound plus the constructor's buffer (default 5), so
			// segments slightly outside the symbol are still found.
			Extents3d bBox = symbol.GetConnectBound(this._symbolBboxBuffer);

			//交差判定に引っかかったセグメントを検知
			PromptSelectionResult per = editor.SelectCrossingWindow(bBox.MinPoint, bBox.MaxPoint, this._selectionFilter);

			if (per.Status != PromptStatus.OK || per.Value.Count <= 0)
			{
				//まだ接続ポイントが未設定のときこちら
				SystemManager.Instance.LOGGER.Debug("End null:EditステータスOKでない、又は、resultの個数がゼロである");
				return false;
			}

			var distanceV = this.SearchDestinationSegment(tran, db, pageId, symbol, per.Value.GetObjectIds());
			if (!distanceV.HasValue)
			{
				SystemManager.Instance.LOGGER.Debug("End null:移動はしない");
				return false;
			}

			// The symbol is moved by the nearest offset found. This also happens when the offset
			// is zero, and true is returned either way.
			symbol.Move(tran, db, distanceV.Value);
			return true;
		}

		/// <summary>
		/// 交差線座標に挿入するシンボル系回路シンボル用
		/// 回路シンボルのセグメントカット処理
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="pageId"></param>
		/// <param name="editor"></param>
		/// <param name="symbol"></param>
		/// <returns>切り出したセグメント。</returns>
		public IList<Segment> TrimSegmentsByCircuitSymbol(Transaction tran, Database db, long pageId, Editor editor, OrderInPage numberOrder, CircuitSymbol symbol)
		{
			// Null is returned both for a null symbol and when nothing crosses the bound;
			// otherwise a list, possibly empty.
			if (symbol == null) return null;

			Extents3d bBox = symbol.GetConnectBound(this._symbolBboxBuffer);

			//交差判定に引っかかったセグメントを検知
			PromptSelectionResult per = editor.SelectCrossingWindow(bBox.MinPoint, bBox.MaxPoint, this._selectionFilter);

			if (per.Status != PromptStatus.OK || per.Value.Count <= 0)
			{
				//まだ接続ポイントが未設定のときこちら
				SystemManager.Instance.LOGGER.Debug("End null:EditステータスOKでない、又は、resultの個数がゼロである");
				return null;
			}

			// The editor's current user coordinate system is passed as the coordinate system used
			// for two-point trimming.
			var rets = TrimIntersectsSegment(tran, db, editor.CurrentUserCoordinateSystem, pageId, numberOrder, symbol, per.Value.GetObjectIds());

			SystemManager.Instance.LOGGER.InfoFormat("End 交差セグメント数={0}", rets.Count);
			return rets;
		}

		/// <summary>
		///指定ドキュメントの現在のページから、線番号用シンボルの最大線番号を取得する。
		/// </summary>
		/// <returns></returns>
		public static int GetMaxLineNumberForDwg()
		{
			int maxNumber = 0;
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;
			// Runs in a read transaction on the current page; the lambda's true only reports
			// completion to the manager.
			PageTransactionManager.GetForCurrentPage(doc, null, false).ReadThrowOnError((tran, db, pageId) =>
			{
				var filterParams = new List<TypedValue>();
				filterParams.AddRange(DwgInfoUtils.GetLockLayersFilterString(db));

				//符号が今後変更になるかも
				filterParams.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WireNoSymbol).Name));
				var filter = new SelectionFilter(filterParams.ToArray());

				PromptSelectionResult per = ed.SelectAll(filter);
				if (per.Status == PromptStatus.OK)
				{
					foreach (ObjectId obId in per.Value.GetObjectIds())
					{
						var obj = new WireNoSymbol(obId);
						// Objects whose extended data fails to load are ignored, and the result
						// stays 0 when nothing qualifies.
						if (obj.AppLoad(tran, db) &&
							maxNumber < obj.Number)
						{
							maxNumber = obj.Number;
						}
					}
				}
				return true;
			});
			return maxNumber;
		}

		/// <summary>
		/// Box test: true only when src lies within the global point tolerance of dst on both X and
		/// Y. Z is ignored.
		/// </summary>
		private static bool Contains(Point3d src, Point3d dst)
		{
			double tolerance = Tolerance.Global.EqualPoint;
			if (src.X < dst.X - tolerance || src.Y < dst.Y - tolerance)
			{
				return false;
			}
			if (src.X > dst.X + tolerance || src.Y > dst.Y + tolerance)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 指定領域に含まれる吸着先を探して適用後のポイントを取得する
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <param name="editor"></param>
		/// <param name="pageId"></param>
		/// <param name="pos"></param>
		/// <param name="tolerance">探索範囲</param>
		/// <returns>調整後</returns>
		public Point3d? SnapToNeighborSymbol(Transaction tran, Database db, Editor editor, long pageId, Point3d pos, double tolerance)
		{
			// The search window is a square of side 2 × tolerance around pos, with Z flattened to
			// 0.
			var selStartPt = new Point3d(pos.X - tolerance, pos.Y - tolerance, 0);
			var selEndPt = new Point3d(pos.X + tolerance, pos.Y + tolerance, 0);

			//交差判定に引っかかったセグメントを検知
			PromptSelectionResult per = editor.SelectCrossingWindow(selStartPt, selEndPt, this._selectionFilter);

			if (per.Status != PromptStatus.OK || per.Value.Count <= 0)
			{
				SystemManager.Instance.LOGGER.Debug("選択ポイント付近にセグメント／シンボル無し");
				return null;
			}

			var factory = new PageObjectFactory(tran, db, pageId);

			Point3d? retPos = null;
			double minDistance = tolerance;
			foreach (var id in per.Value.GetObjectIds())
			{
				Point3d? target = null;
				var seg = factory.GetSymbol<Segment>(id);
				if (seg != null)
				{
					target = seg.GetClosestPointTo(pos, false);
				}
				else
				{
					// Non-segment ids count only if they resolve to a circuit symbol, and then
					// only its connection point nearest pos within tolerance is considered.
					if (factory.GetPageSymbol(id) is CircuitSymbol sym)
					{
						target = sym.GetNearestConnectionPoint(pos, tolerance);
					}
				}
				if (target.HasValue)
				{
					//近い位置
					var distance = pos.DistanceTo(target.Value);
					// The first candidate is always taken, even beyond tolerance, since window
					// corners reach about 1.41 × tolerance; later ones must be strictly closer
					// than the best so far.
					if (!retPos.HasValue || distance < minDistance)
					{
						retPos = target.Value;
						minDistance = distance;
					}
				}
			}
			if (retPos.HasValue)
			{
				SystemManager.Instance.LOGGER.InfoFormat("セグメント／接続ポイント上に位置を移動 : pos={0}", retPos.Value);
				return retPos.Value;
			}

			SystemManager.Instance.LOGGER.Info("選択ポイント付近に接続ポイント無し");
			return null;
		}

		/// <summary>
		/// Fills targets with every source item and then moves duplicates into deletes. Both lists
		/// are appended to, not replaced. duplicate(a, b) true means b is the copy to drop.
		/// </summary>
		public static void GetDuplicateSegment<T>(List<T> source, ref List<T> deletes, ref List<T> targets, Func<T, T, bool> duplicate)
		{
			HashSet<T> deleted = new HashSet<T>();
			targets.AddRange(source);
			var count = source.Count;
			// The outer loop stops one early because the last item has no later partner.
			for (int i = 0; i < count - 1; i++)
			{
				var left = source[i];
				if (deleted.Contains(left))
				{
					continue;
				}
				for (int j = i; j < count; j++)
				{
					var right = source[j];
					// The inner loop starts at i, so this check skips left itself, along with any
					// item equal to it or already removed.
					if (left.Equals(right) || deleted.Contains(right))
					{
						continue;
					}

					//S_ORDERが入れ子になる際の防止策
					if(duplicate(left, right))
					{
						if (!deleted.Contains(right))
						{
							deleted.Add(right);
							deletes.Add(right);
							//元データ線から削除
							targets.Remove(right);
						}
					}
					else if (duplicate(right, left) && !deleted.Contains(left))
					{
						// After left is deleted the inner loop stops, so left is not compared with
						// any later item.
						deleted.Add(left);
						deletes.Add(left);
						//元データ線から削除
						targets.Remove(left);
						break;
					}
				}
			}

		}
	}
}
