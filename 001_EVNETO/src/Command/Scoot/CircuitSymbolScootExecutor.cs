/*
 * Slides a circuit symbol along the straight horizontal or vertical wire segments it connects to,
 * and moves the connected symbols with it. Create checks the connections and keeps, for each side,
 * the shortest segment. It records the symbol, its orientation, the connected symbols and the
 * movement bounds in a new executor, or returns null when the layout does not qualify. Drag starts
 * an editor drag whose callback, MovePreview, turns the cursor into a displacement stored in
 * PreviewMatrix. Execute applies that same matrix to the connected symbols and to the circuit and
 * then saves the circuit, so it relies on Drag having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Command.Helper;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;

namespace EVNETO.Command.Scoot
{
    /// <summary>
    /// 回路用のスクータ実行クラス
    /// </summary>
    public class CircuitSymbolScootExecutor : ScootExecutor
    {
        #region static function

        /// <summary>
        /// This function creates a CircuitSymbolScootExecutor object for the selected circuit symbol.
        /// </summary>
        /// <param name="tran">The transaction object used for database operations.</param>
        /// <param name="db">The database object where the symbols are stored.</param>
        /// <param name="ed">The editor object used for user interaction.</param>
        /// <param name="pageId">The identifier for the page.</param>
        /// <param name="filterValues">The values used to filter the symbols.</param>
        /// <param name="circuit">The selected circuit symbol.</param>
        /// <returns>A CircuitSymbolScootExecutor object for the selected circuit symbol, or null if the creation fails.</returns>
        public static CircuitSymbolScootExecutor Create(Transaction tran, Database db, Editor ed, long pageId,
            IEnumerable<TypedValue> filterValues, CircuitSymbol circuit)
        {
            //　メソッド開始
            SystemManager.Instance.LOGGER.Info("Start");

            //　ヌルチェック
            if (circuit == null)
            {
                SystemManager.Instance.LOGGER.Fatal("circuitがヌル");
                return null;
            }

            //　線分削除ヘルパー
            SegmentTrimTool stTrimTool = new SegmentTrimTool(filterValues);

            //　配線との接続点を探す
            List<Point3d> ptSelConList = new List<Point3d>();
            var objCross = new List<ObjectId>();
            // Each connection point of the circuit is collected in ptSelConList for the connection
            // search below.
            foreach (var pt in circuit.GetAllConnectionPoint())
            {
                objCross.AddRange(stTrimTool.GetCrossPointSymbol(pt, circuit.Handle, Tolerance.Global.EqualPoint));
                ptSelConList.Add(pt);
            }

            //　対象ページで接続しているシンボルを取得する。
            List<ConnectSymbol> aryConnection = new List<ConnectSymbol>();
            Extents3d segmentBound = new Extents3d();
            //　図面枠系以外のWireNoCloneだけ取得する。
            IEnumerable<WireNoCloneSymbol> wires = WireNoUtils.GetAllWireNoCloneSymbols(tran, db, ed);
            // GetConnectSymbol fills aryConnection and segmentBound by reference. Both branches
            // further down reset segmentBound with Set, so only the connection list is used from
            // this call.
            if (!GetConnectSymbol(tran,db, circuit.GetConnectBound(0.0), ptSelConList, circuit.Handle,
                    filterValues, wires, ref aryConnection, ref segmentBound))
            {
                SystemManager.Instance.LOGGER.Fatal("接続シンボルが取得できない");
                return null;
            }

            //　接続シンボルなし？
            if (aryConnection.Count < 1)
            {
                SystemManager.Instance.LOGGER.Fatal("接続数が1つ以上ない");
                return null;
            }

            //　向く方向が違うのは弾く
            KeyValuePair<Vector3d,ConnectSegment> a = new KeyValuePair<Vector3d, ConnectSegment>();
            KeyValuePair<Vector3d,ConnectSegment> b = new KeyValuePair<Vector3d, ConnectSegment>();
            bool? isHorizon = null;
            // Every connection must be a segment, and all segments must share one orientation. a
            // keeps the shortest segment pointing one way from the circuit and b the shortest
            // pointing the other way; any failure returns null.
            foreach (var symbol in aryConnection)
            {
                var cs = symbol as ConnectSegment;
                if (cs == null)
                {
                    return null;
                }
                // For ConnectIndex 0 the vector runs from FromPoint to ToPoint, and for 1 the
                // reverse. Example: a segment from (0,0) to (0,10) with index 0 gives (0,10).
                var grp = cs.ConnectIndex==0 ? cs.Segment.GetToPoint() - cs.Segment.GetFromPoint() : 
                    cs.Segment.GetFromPoint() - cs.Segment.GetToPoint();
                if (!isHorizon.HasValue)
                {
                    // The first segment fixes the orientation and seeds a. A first segment that is
                    // neither horizontal nor vertical rejects the whole scoot.
                    if (cs.Segment.IsHorizontal())
                    {
                        isHorizon = true;
                    }
                    else if (cs.Segment.IsVertical())
                    {
                        isHorizon = false;
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.Fatal("水平でも垂直でもない");
                        return null;
                    }

                    a = new KeyValuePair<Vector3d, ConnectSegment>(grp, cs);
                }
                else
                {
                    if (cs.Segment.IsHorizontal())
                    {
                        if (isHorizon == false)
                        {
                            SystemManager.Instance.LOGGER.Fatal("接続セグメントと向きが異なる");
                            return null;
                        }
                    }
                    else if (cs.Segment.IsVertical())
                    {
                        if (isHorizon == true)
                        {
                            SystemManager.Instance.LOGGER.Fatal("接続セグメントと向きが異なる");
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    var nvec1 = grp.GetNormal();
                    // Equal unit vectors mean the same side as a. Since all segments share one
                    // orientation, any other direction is the opposite side and goes to b.
                    if (nvec1.IsEqualTo(a.Key.GetNormal()))
                    {
                        // aより短ければaに入れ替え
                        if (grp.Length < a.Key.Length)
                        {
                            // A segment replaces the kept one only if it is shorter and
                            // MathUtility.IsEqualRealVector does not judge the lengths equal, so
                            // among equal lengths the first one found is kept.
                            if (!MathUtility.IsEqualRealVector(grp.Length, a.Key.Length))
                            {
                                a = new KeyValuePair<Vector3d, ConnectSegment>(grp, cs);
                            }
                        }
                    }
                    else // 向きが違う。
                    {
                        if (b.Value == null)
                        {
                            b = new KeyValuePair<Vector3d, ConnectSegment>(grp, cs);
                        }
                        else
                        {
                            // bより短ければbに入れ替え
                            if (grp.Length < b.Key.Length)
                            {
                                if (!MathUtility.IsEqualRealVector(grp.Length, b.Key.Length))
                                {
                                    b = new KeyValuePair<Vector3d, ConnectSegment>(grp, cs);
                                }
                            }
                        }

                    }

                }
            }

            //　動かせる範囲(1が上。2が下)
            int moveRangeFlg = 3;

            //　方向が１つのみ
            if (b.Value == null)
            {
                //　a1セグメントの範囲
                segmentBound.Set(a.Value.Segment.GetFromPoint(), a.Value.Segment.GetFromPoint());
                segmentBound.AddPoint(a.Value.Segment.GetToPoint());

                //　シンボルを移動する向きを決める。
                if (a.Value.ConnectIndex == 0)
                {
                    // With segments on one side only, the flag records where the end named by
                    // ConnectIndex lies in the segment's extents: at MinPoint it is 2, at MaxPoint
                    // it is 1, and otherwise it stays 3. Example: (0,0)-(0,10) with index 0 has
                    // FromPoint (0,0) equal to MinPoint, giving 2.
                    if (segmentBound.MinPoint.IsEqualTo(a.Value.Segment.GetFromPoint()))
                    {
                        moveRangeFlg = 2;
                    }
                    else if (segmentBound.MaxPoint.IsEqualTo(a.Value.Segment.GetFromPoint()))
                    {
                        moveRangeFlg = 1;
                    }
                }
                else if (a.Value.ConnectIndex == 1)
                {
                    if (segmentBound.MinPoint.IsEqualTo(a.Value.Segment.GetToPoint()))
                    {
                        moveRangeFlg = 2;
                    }
                    else if (segmentBound.MaxPoint.IsEqualTo(a.Value.Segment.GetToPoint()))
                    {
                        moveRangeFlg = 1;
                    }
                }
                else
                {
                    SystemManager.Instance.LOGGER.Error("接続点インデックスが無効です。");
                    // Any ConnectIndex other than 0 or 1 throws, instead of returning null as the
                    // other failures do.
                    throw new ArgumentException("接続点インデックスが無効です。");
                }
            }
            else
            {
                // With segments on both sides the flag stays 3, and the bound spans the far ends
                // of a and b. Example: a from (50,0) to (80,0) and b from (50,0) to (20,0), both
                // index 0, give p1 (80,0), p2 (20,0) and a bound from x 20 to x 80.
                var p1 = a.Value.ConnectIndex == 0 ?
                    a.Value.Segment.GetToPoint() :
                    a.Value.Segment.GetFromPoint();

                segmentBound.Set(p1, p1);

                var p2 = b.Value.ConnectIndex == 0 ?
                    b.Value.Segment.GetToPoint() :
                    b.Value.Segment.GetFromPoint();

                segmentBound.AddPoint(p2);
            }

            //　メソッド終了
            SystemManager.Instance.LOGGER.Info("End");

            // isHorizon has a value here, because the loop ran at least once and its first pass
            // either set it or returned.
            return new CircuitSymbolScootExecutor(stTrimTool)
            {
                symbol = circuit,
                PreviewStartPoint = circuit.GetPosition(),
                IsHorizon = isHorizon.Value,
                _selectBound = circuit.GetConnectBound(0.0),
                _segmentBound = segmentBound,
                _aryConnection = new List<ConnectSymbol>(aryConnection),
                moveRangeFlg = moveRangeFlg,
            };


        }


        #endregion

        /// <summary>
        /// 経路切り用
        /// </summary>
        /// <param name="trimer"></param>
        protected CircuitSymbolScootExecutor(SegmentTrimTool trimer)
            : base(trimer) { }

        /// <summary>
        /// 対象となるPageSymbolの一覧を返す
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<PageSymbol> GetPageSymbol()
        {
            // Yields the symbol only when it is a PageSymbol; otherwise the sequence is empty.
            var pageSymbol = symbol as PageSymbol;
            if (pageSymbol != null)
            {
                yield return pageSymbol;
                yield break;
            }
        }

        #region IScootExecutor メンバ

        /// <summary>
        /// ドラッグ操作で移動時に起動して、移動プレビューを行う。
        /// </summary>
        /// <returns></returns>
        public override PromptPointResult Drag(Database db, Editor ed)
        {
            //　ドラッグ操作を作る
            ObjectId[] objSelect = new ObjectId[] { symbol.GetObjectID(db) };
            // Only the circuit itself is in the drag selection; the connected symbols are moved
            // later by Execute.
            SelectionSet ssSelect = SelectionSet.FromObjectIds(objSelect);
            return ed.Drag(ssSelect, "\n移動先を指定：", MovePreview);
        }

        /// <summary>
        /// ドラッグ操作のイベント
        /// </summary>
        /// <param name="pt">カーソル</param>
        /// <param name="mat">行列</param>
        /// <returns></returns>
        public override SamplerStatus MovePreview(Point3d pt, ref Matrix3d mat)
        {
            //　移動ベクトル取得
            var vec = GetMoveVector(pt);

            //　回路記号のプレビュー移動行列
            PreviewMatrix = mat = Matrix3d.Displacement(vec);

            // OK is returned for every sample, and PreviewMatrix keeps only the latest
            // displacement, which Execute then applies.
            return SamplerStatus.OK;
        }

        /// <summary>
        /// 最終的な移動処理
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="ed">エディタ</param>
        /// <returns></returns>
        public override bool Execute(Transaction tr, Database db, Editor ed)
        {
            //　メソッド開始
            SystemManager.Instance.LOGGER.Info("Start");

            //　接続シンボルを移動
            MoveConnectionSymbol(tr, db, _aryConnection, PreviewMatrix);

            //　このスクータの本体を移動。
            var circuit = symbol as CircuitSymbol;
            // The connected symbols were moved first with the same matrix, so they and the circuit
            // are displaced by the same vector.
            circuit.TransformBy(tr, db, PreviewMatrix);
            // If saving fails, the moves already made in tr remain in that transaction, and the
            // caller's handling of tr decides whether they are kept.
            if (!circuit.AppSave(tr, db))
            {
                SystemManager.Instance.LOGGER.Info("End false");
                return false;
            }

            //　メソッド終了
            SystemManager.Instance.LOGGER.Info("End true");

            return true;
        }

        #endregion
    }
}
