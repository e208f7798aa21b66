/*
 * Moves a circuit symbol by the preview transform and then repairs the wiring around it. Segments
 * attached before the move are collected first. Those the scoot step drags along move by the same
 * displacement, and the rest are bridged so the wire left behind stays continuous. After the move,
 * segments crossing the symbol's new connection bounds are trimmed around it, trying a turned
 * variant of the block when the current orientation does not fit. Bridged and trimmed wire
 * elements accumulate in ModifiedWireElements, and wire-number symbols are cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 回路図記号(PO_CIRCUIT_SYMBOL)の移動処理を、MoveCommand から分離したエグゼキュータ。
    /// </summary>
    public class CircuitSymbolMoveExecutor : MoveExecutor
    {
        /// <summary>移動対象の回路図記号。</summary>
        public CircuitSymbolMoveExecutor(CircuitSymbol symbol, SegmentTrimTool trimer)
            : base(trimer)
        {
            this.symbol = symbol;
        }

        public override bool Execute(Transaction tr, Database db, Editor ed)
        {
            SystemManager.Instance.LOGGER.Info("Start");

            CircuitSymbol circuitSymbol = symbol as CircuitSymbol;
            // Connected segments and the position must be read before MoveCircuitSymbol runs,
            // because afterwards the connection search and GetPosition reflect the new location;
            // the page id scopes that search.
            PageNode page = SystemManager.Instance.ProjectTreeManager.CurrentPage();

            // 移動前に回路図記号に接続しているセグメントを取得
            var beforeSegments = trimTool.GetConnectionSegment(tr, db, page.Id.Id, circuitSymbol, ssgetArea).ToArray();
            // 移動前のシンボルの位置を取得
            Point3d prePosition = circuitSymbol.GetPosition();

            // 選択記号・端子の移動
            MoveCircuitSymbol(tr, db, page.Id.Id, circuitSymbol, PreviewMatrix);

            // 移動量から移動したベクトルを計算する。
            Vector3d symbolMoveVector = circuitSymbol.GetPosition() - prePosition;

            // 移動先に存在しているか
            var existsConnectSymbols = trimTool.GetCrossPointSymbol(circuitSymbol.GetConnectBound().MinPoint, circuitSymbol.GetConnectBound().MaxPoint, circuitSymbol.Handle, areaLength).ToArray();

            // Stays empty when nothing was scooted, so the filter below then passes every original
            // segment on to bridging.
            List<ConnectSymbol> connectSymbols = new List<ConnectSymbol>();

            //回路図記号に接続しているセグメントがある場合はスクートする
            if (beforeSegments.Count() > 0)
            {
                SystemManager.Instance.LOGGER.Debug("スクート対象あり");
                // Scoot returns the connected items that travel with the symbol; with the symbol
                // moved from (10,0,0) to (15,5,0), each returned item is displaced by (5,5,0) in
                // MoveConnectionSymbol below.
                connectSymbols.AddRange(ScootMoveSegment(beforeSegments, symbolMoveVector, circuitSymbol, true).ToArray());

                if (connectSymbols.Count > 0)
                {
                    var circuitSegments = connectSymbols.OfType<ConnectSegment>();
                    if (circuitSegments.Any())
                    {
                        // スクート対象の回路図記号に接続するワイヤーナンバーセットシンボルを取得する。
                        var allWireNoCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols(tr, db, ed);
                        // 結果を割り当てる
                        foreach (var seg in circuitSegments)
                        {
                            // The wire-number set symbols are fetched once, and every scooted
                            // segment shares the same collection instead of querying per segment.
                            seg.AllWireNoCloneSymbols = allWireNoCloneSymbols;
                        }
                    }

                    SystemManager.Instance.LOGGER.Debug("スクート実行");
                    MoveConnectionSymbol(tr, db, connectSymbols, Matrix3d.Displacement(symbolMoveVector));
                }
            }
            // 元セグメントの接続
            var trimSegments = new List<KeyValuePair<Segment, bool>>();
            //接続済みのセグメントを除外する
            foreach (var seg in beforeSegments)
            {

                // A segment whose handle matches a scooted ConnectSegment has already followed the
                // symbol; only the remaining ones are bridged to close the gap the symbol leaves.
                if (!connectSymbols.Any() || !connectSymbols.OfType<ConnectSegment>().Any(con => con.Segment.Handle == seg.Key.Handle))
                {
                    trimSegments.Add(seg);
                }
            }

            if (trimSegments.Any())
            {
                SystemManager.Instance.LOGGER.Debug("元セグメントの接続");

                Matrix3d drawMatrix = ed.CurrentUserCoordinateSystem;
                // へし折りしているセグメントを補完する。
                var bridgedSegment = this.BridgeSegments(tr, db, drawMatrix, page.StyleType.OrderInPage, trimSegments.Select(x => x.Key));

                // A null or empty bridge result leaves ModifiedWireElements untouched.
                if (bridgedSegment != null && 0 < bridgedSegment.Count())
                {
                    ModifiedWireElements = bridgedSegment;
                }
            }

            //移動先にあるセグメントを分割
            if (existsConnectSymbols.Count() > 0)
            {
                SystemManager.Instance.LOGGER.Debug("移動先セグメントの分割");

                // 先に回路図記号の縦横を判定してTrimさせることの出来るセグメントか判定する。　戻り値：true→ 問題ない　false→ 向き変更が必要
                bool adjustResult = trimTool.AdjustCircuitSymbolPosition(tr, db, page.Id.Id, ed, circuitSymbol);

                // If the current orientation cannot trim the crossing segments, a copy built from
                // the turned block name is placed at the same position and tested; whichever of
                // the two symbols is not used is held here and deleted at the end.
                CircuitSymbol moveDirectionChangeSymbol = null; //回路図記号(案)
                if (!adjustResult)
                {
                    // シンボルの向き情報を変更する場合のブロック名称を取得する
                    var stringBlockName = SymbolEditTool.GetTurnedSymbolBlockName(circuitSymbol.GetBlockName(tr, db));
                    // A null name means no turned block exists; the symbol stays as is,
                    // adjustResult stays false and no trimming happens.
                    if (stringBlockName != null)
                    {
                        PageObjectFactory factory = new PageObjectFactory(tr, db, page.Id.Id);
                        // 向きを変更した回路図記号を作成
                        var moveDirectionSymbol = factory.CopyPageSymbol(ed.CurrentUserCoordinateSystem, stringBlockName, circuitSymbol) as CircuitSymbol;

                        // コピーが成功した場合
                        if (moveDirectionSymbol != null)
                        {
                            moveDirectionSymbol.SetPosition(tr, db, circuitSymbol.GetPosition());
                            // 向きを変更したシンボルで Trim 可否を確認する
                            adjustResult = trimTool.AdjustCircuitSymbolPosition(tr, db, page.Id.Id, ed, moveDirectionSymbol);
                            if (adjustResult)
                            {
                                SystemManager.Instance.LOGGER.Info("変更した向きに対応するセグメント有り → 向きを変更したシンボルを使用");
                                // The turned copy becomes the working symbol, so trimming and the
                                // modified list below use it while the original is discarded.
                                moveDirectionChangeSymbol = circuitSymbol;
                                circuitSymbol = moveDirectionSymbol;
                            }
                            else
                            {
                                // 不採用案としてマーク
                                moveDirectionChangeSymbol = moveDirectionSymbol;
                            }
                        }
                    }
                }

                // Trimming runs only when one orientation was accepted; otherwise result is null
                // and the segments at the destination stay uncut.
                var result = adjustResult ? trimTool.TrimSegmentsByCircuitSymbol(tr, db, page.Id.Id, ed, page.StyleType.OrderInPage, circuitSymbol) : null;
                // 回路図記号が複棒線に重なった場合、セグメントが返却される為、ワイヤIDを生成して保存する。
                if (result != null && result.Any())
                {
                    foreach (var dev in result)
                    {
                        dev.AppSave(tr, db);
                    }

                    // 変形したセグメントの前処理
                    List<WireElement> tmp = ModifiedWireElements != null ? new List<WireElement>(ModifiedWireElements) : new List<WireElement>();
                    tmp.AddRange(result);
                    ModifiedWireElements = tmp;
                }

                // The working symbol itself is recorded as modified when it is also a wire
                // element.
                WireElement circuitWireElement = circuitSymbol as WireElement;
                if (circuitWireElement != null)
                {
                    List<WireElement> tmp2 = ModifiedWireElements != null ? new List<WireElement>(ModifiedWireElements) : new List<WireElement>();
                    tmp2.Add(circuitWireElement);
                    ModifiedWireElements = tmp2;
                }

                // 不採用案を削除して DB 側にも保存
                if (moveDirectionChangeSymbol != null)
                {
                    // When the copy was rejected this removes the copy; when it was accepted this
                    // removes the original symbol.
                    moveDirectionChangeSymbol.Delete();
                    moveDirectionChangeSymbol.AppSave(tr, db);
                }
            }

            //ワイヤーシンボルセット削除
            DeleteWireNoSymbol(tr, db, ed);

            // The method returns true whether or not any segment was scooted, bridged or trimmed.
            SystemManager.Instance.LOGGER.Info("End true");
            return true;
        }
    }
}
