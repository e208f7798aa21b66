/*
 * Deletes circuit symbols, device symbols and wire segments inside a drawing transaction, and
 * tidies the wiring left around them. DeleteExecutor extends MoveExecutor with a settable set of
 * uncommitted wire elements and an abstract sort position. Each concrete executor stores its
 * target in the inherited symbol field in its constructor and does its work in Execute. The
 * circuit-symbol executor asks the inherited trim tool for segments touching the symbol and
 * bridges them before deleting it. The segment executor collects the segments meeting each end,
 * deletes the segment, then joins the survivors at an end when exactly two remain. ConnectSymbol
 * separately holds a symbol, a connection point and a connection index, with value equality over
 * the symbol and the index.
 */
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using System;
using System.Linq;
using System.Collections.Generic;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// Shared base for the delete executors. UncommitedWireElements must be assigned before Execute
    /// if the circuit-symbol path is to see segments not yet committed; a null value is tolerated
    /// there and simply passes null on to the trim tool.
    /// </summary>
    public abstract class DeleteExecutor : MoveExecutor
    {
        /// <summary>
        /// 削除をコールするコマンドで、未コミットのWireElement情報を取得し、本設定を行える。
        /// これにより未コミットのジャンプシンボル情報を取得でき、
        /// 削除後に結線部の整形が可能。
        /// </summary>
        public IEnumerable<WireElement> UncommitedWireElements { get; set; }
         
        /// <summary>
        /// DeleteExecutorクラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="trimer">結線部の整理ツール</param>
        protected DeleteExecutor( SegmentTrimTool trimer ) : base( trimer )
        { }

        /// <summary>
        /// 実行後の位置を取得する暫定処理
        /// </summary>
        /// <returns></returns>
        public abstract Extents3d GetSortPosition();
    }

    /// <summary>
    /// 回路シンボルの削除を行うクラス
    /// </summary>
    public class CircuitSymbolDeleteExecutor : DeleteExecutor
    {
        /// <summary>
        /// Set only by the constructor and read in Execute for page.Id.Id and
        /// page.StyleType.OrderInPage, so a null page makes Execute throw a NullReferenceException.
        /// </summary>
        protected PageNode page = null;

        /// <summary>
        /// CircuitSymbolDeleteExecutorクラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="symbol">回路シンボル</param>
        /// <param name="page">回路シンボルが存在するページ情報</param>
        /// <param name="trimer">結線部の整理ツール</param>
        public CircuitSymbolDeleteExecutor( CircuitSymbol symbol, PageNode page, SegmentTrimTool trimer ) : base( trimer )
        {
            this.symbol = symbol;
            this.page = page;
        }

        /// <summary>
        /// 回路シンボルを削除する
        /// </summary>
        /// <param name="tr">処理オブジェクト</param>
        /// <param name="db">処理DB</param>
        /// <param name="ed">処理エディタ</param>
        /// <returns>成功(true)/失敗(false)</returns>
        public override bool Execute( Transaction tr, Database db, Editor ed )
        {
            SystemManager.Instance.LOGGER.InfoFormat("回路シンボル削除[{0}]", symbol.Handle);

            var circuitSymbol = symbol as CircuitSymbol;

            // Holds the connection pairs returned by the trim tool; only the Segment keys are used
            // later, and the bool values are carried along unused.
            var lstBrigeSegment = new List<KeyValuePair<Segment, bool>>();

            // 未コミットのWireElement
            var uncommiteSegment = UncommitedWireElements?.Where( elem => elem is Segment ).Cast<Segment>().ToList();

            // #CCTS00189941-1 不要な余り線が発生する件 2021.07.09 インサート時、四辺に余剰線ができるのを修正
            // #CCTS00187078-1 DCSレイアウトで回路シンボル削除時、配線目詰まり 2021.07.06 UncommitedWireElementsを削除処理で取得し、WireElement情報として取得できるように対応(回路シンボル削除の場合：ジャンプシンボル対応)
            foreach ( var item in trimTool.GetConnectionSegment( tr, db, page.Id.Id, circuitSymbol, ssgetArea, uncommiteSegment )
                    .Where( item => !item.Key.IsDeleted ) )
            {
                // Segments already marked deleted were filtered out just above, so they are never
                // handed to BridgeSegments.
                lstBrigeSegment.Add( item );
            }

            // #CCTS00189941-1 不要な余り線が発生する件 2021.07.09 全件削除には影響を与えないと判定
            if ( lstBrigeSegment.Any() )
            {
                // Bridging only happens when at least one live segment touches the symbol; with
                // none, ModifiedWireElements is left untouched and the symbol is still deleted
                // below.
                SystemManager.Instance.LOGGER.DebugFormat("シンボル[{0}] 接続数={1}", circuitSymbol.Handle, lstBrigeSegment.Count );
                // ブリッジ線生成
                var wcsMatrix = ed.CurrentUserCoordinateSystem;
                // BridgeSegments receives the current UCS matrix, the page's order value and only
                // the segment side of each pair.
                var brigeSegments = BridgeSegments( tr, db, wcsMatrix, page.StyleType.OrderInPage
                    , lstBrigeSegment.Select( x => x.Key ) );

                if ( brigeSegments != null && 0 < brigeSegments.Count() )
                {
                    // The inherited ModifiedWireElements is overwritten only when at least one
                    // bridge segment came back; a null or empty result keeps its previous value.
                    ModifiedWireElements = brigeSegments;
                }
            }

            // The connection query and the bridging above run while the symbol still exists.
            // AppSave then persists the deletion, and its result becomes the result of Execute.
            symbol.Delete();
            if ( !symbol.AppSave( tr, db ) )
            {
                SystemManager.Instance.LOGGER.Info("End false");
                return false;
            }
            SystemManager.Instance.LOGGER.Info("End true");
            return true;
        }

        /// <summary>
        /// 実行後の位置を取得する暫定処理
        /// </summary>
        /// <returns></returns>
        public override Extents3d GetSortPosition()
        {
            // Returns zero-size extents whose minimum and maximum are both the symbol position, or
            // an empty Extents3d if the stored symbol is not a CircuitSymbol.
            var circuitSymbol = symbol as CircuitSymbol;
            if ( circuitSymbol == null )
            {
                SystemManager.Instance.LOGGER.Error("シンボルが無効");
                return new Extents3d();
            }

            return new Extents3d( circuitSymbol.GetPosition(), circuitSymbol.GetPosition() );
        }
    }

    /// <summary>
    /// 機器回路シンボルの削除を行うクラス
    /// </summary>
    public class DeviceSymbolDeleteExecutor : DeleteExecutor
    {
        /// <summary>
        /// DeviceSymbolDeleteExecutorクラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="symbol">機器回路シンボル</param>
        /// <param name="trimer">結線部の整理ツール</param>
        public DeviceSymbolDeleteExecutor( DeviceSymbol symbol, SegmentTrimTool trimer ) : base( trimer )
        {
            this.symbol = symbol;
        }

        /// <summary>
        /// 機器回路シンボルを削除する
        /// </summary>
        /// <param name="tr">処理オブジェクト</param>
        /// <param name="db">処理DB</param>
        /// <param name="ed">処理エディタ</param>
        /// <returns>成功(true)/失敗(false)</returns>
        public override bool Execute( Transaction tr, Database db, Editor ed )
        {
            // Unlike the circuit-symbol path, no connected segments are looked up or bridged here;
            // the symbol is only deleted and saved.
            SystemManager.Instance.LOGGER.Info("Start");

            symbol.Delete();
            if ( !symbol.AppSave( tr, db ) )
            {
                SystemManager.Instance.LOGGER.Info("End false");
                return false;
            }
            SystemManager.Instance.LOGGER.Info("End true");
            return true;
        }

        /// <summary>
        /// 実行後の位置を取得する暫定処理
        /// </summary>
        /// <returns></returns>
        public override Extents3d GetSortPosition()
        {
            // Same pattern as the circuit-symbol version: a single-point extent, or an empty
            // Extents3d when the cast fails.
            var deviceSymbol = symbol as DeviceSymbol;
            if ( deviceSymbol == null )
            {
                SystemManager.Instance.LOGGER.Error("シンボルが無効");
                return new Extents3d();
            }

            return new Extents3d( deviceSymbol.GetPosition(), deviceSymbol.GetPosition() );
        }
    }

    /// <summary>
    /// セグメントの削除を行うクラス
    /// </summary>
    public class SegmentDeleteExecutor : DeleteExecutor
    {
        /// <summary>
        /// Collects the segments produced by merging that are still alive. Deleted merge results
        /// are removed from it, and nothing in Execute clears it, so it accumulates across calls on
        /// the same instance.
        /// </summary>
        public List<Segment> _updateSegment = new List<Segment>();

        /// <summary>
        /// Extra candidates supplied by the caller before Execute. Any non-deleted, non-jump
        /// segment here with an end on the deleted segment's end point is added to that end's
        /// connection list.
        /// </summary>
        public List<Segment> _margeSegment = new List<Segment>();

        /// <summary>
        /// SegmentDeleteExecutorクラスの新しいインスタンスを初期化します
        /// </summary>
        /// <param name="element">ワイヤー</param>
        /// <param name="trimer">結線部の整理ツール</param>
        public SegmentDeleteExecutor( Segment element, SegmentTrimTool trimer ) : base( trimer )
        {
            this.symbol = element;
        }

        /// <summary>
        /// セグメントを削除する
        /// </summary>
        /// <param name="tr">処理オブジェクト</param>
        /// <param name="db">処理DB</param>
        /// <param name="ed">処理エディタ</param>
        /// <returns>成功(true)/失敗(false)</returns>
        public override bool Execute( Transaction tr, Database db, Editor ed )
        {
            SystemManager.Instance.LOGGER.Info("Start");
            // The page comes from the project tree's current page, not from the constructor, so
            // Execute acts on whichever page is current when it runs.
            var page = SystemManager.Instance.ProjectTreeManager.CurrentPage();

            var segment = symbol as Segment;

            if ( !segment.IsJumpSegment )
            {
                // #CCTT0000001 SelectSetに入っているセグメントはジャンプシンボルが属性つめ込みされたものなのでsegmentでジャンプセグメント判定されない。
                // SelectSetのセグメントをロードしなおすと判定される。
                segment.AppLoad( tr, db );
            }

            var FromConnectSegments = new List<Segment>();
            var ToConnectSegments = new List<Segment>();

            // Connections are found with the global equal-point tolerance; the true call fills the
            // from-end list and the false call fills the to-end list.
            FromConnectSegments.AddRange(
                trimTool.GetConnectionSegment( tr, db, page.Id.Id, segment, true, Tolerance.Global.EqualPoint )
                    .Select( r => r.Key ).ToArray() );
            ToConnectSegments.AddRange(
                trimTool.GetConnectionSegment( tr, db, page.Id.Id, segment, false, Tolerance.Global.EqualPoint )
                    .Select( r => r.Key ).ToArray() );

            // Adds a segment from _margeSegment that touches pt at either end, provided it is not
            // deleted, not a jump segment, and the list holds no entry with its handle or with the
            // deleted segment's handle. Example: an entry whose to point equals the deleted
            // segment's from point joins FromConnectSegments.
            Action<List<Segment>, Point3d> GetSegment = ( ary, pt ) =>
            {
                foreach ( var seg in _margeSegment.Where( seg => seg.GetFromPoint().IsEqualTo( pt ) || seg.GetToPoint().IsEqualTo( pt ) ) )
                {
                    if ( !seg.IsDeleted && !seg.IsJumpSegment && !ary.Exists( r => r.Handle == seg.Handle || r.Handle == segment.Handle ) )
                    {
                        ary.Add( seg );
                    }
                }
            };

            GetSegment( FromConnectSegments, segment.GetFromPoint() );
            GetSegment( ToConnectSegments, segment.GetToPoint() );

            // オブジェクトIDが存在するかChek
            var objId = segment.GetObjectID( db );

            // The segment is deleted only if its object id is valid and not erased. Otherwise the
            // case is logged and execution still continues to the merge step instead of returning
            // false.
            if ( !objId.IsNull && !objId.IsErased )
            {
                segment.Delete();

                if ( !segment.AppSave( tr, db ) )
                {
                    SystemManager.Instance.LOGGER.FatalFormat("セグメント削除後の保存に失敗。Handle=[{0}]", segment.Handle );
                    return false;
                }
            }
            else
            {
                SystemManager.Instance.LOGGER.FatalFormat("削除済みセグメント。Handle=[{0}]", segment.Handle );
            }

            // Merging runs after the deletion. Example: at a T junction, removing one arm leaves
            // two segments at that end, which MergeSegments joins into one. Where three segments
            // remain, MergeSegments returns null and nothing is merged.
            var fromSegslineMargeResult = MergeSegments( tr, db, FromConnectSegments );
            var toSegslineMargeResult = MergeSegments( tr, db, ToConnectSegments );

            if ( fromSegslineMargeResult != null )
            {
                SystemManager.Instance.LOGGER.Info("From側接続セグメントマージ実施");
                foreach ( var mre in fromSegslineMargeResult )
                {
                    // Each Join result is saved in turn; the first failed save returns false, and
                    // the remaining results are not saved.
                    if ( !mre.AppSave( tr, db ) )
                    {
                        SystemManager.Instance.LOGGER.ErrorFormat("From側接続セグメントマージ保存失敗");
                        return false;
                    }

                    // Join may return segments that end up deleted. Live ones are recorded and
                    // deleted ones are removed, so _updateSegment tracks surviving segments.
                    if ( !mre.IsDeleted )
                    {
                        _updateSegment.Add( mre );
                    }
                    else
                    {
                        _updateSegment.Remove( mre );
                    }
                }
            }

            if ( toSegslineMargeResult != null )
            {
                SystemManager.Instance.LOGGER.Info("To側接続セグメントマージ実施");
                foreach ( var mre in toSegslineMargeResult )
                {
                    if ( !mre.AppSave( tr, db ) )
                    {
                        SystemManager.Instance.LOGGER.ErrorFormat("To側接続セグメントマージ保存失敗");
                        return false;
                    }

                    if ( !mre.IsDeleted )
                    {
                        _updateSegment.Add( mre );
                    }
                    else
                    {
                        _updateSegment.Remove( mre );
                    }
                }
            }


            SystemManager.Instance.LOGGER.Info("End true");
            return true;
        }

        /// <summary>
        /// 実行後の位置を取得する暫定処理
        /// </summary>
        /// <returns></returns>
        public override Extents3d GetSortPosition()
        {
            // Spans from the segment's from point to its to point, or returns an empty Extents3d
            // if the stored element is not a Segment.
            var segment = symbol as Segment;
            if ( segment == null )
            {
                SystemManager.Instance.LOGGER.Error("シンボルが無効");
                return new Extents3d();
            }

            return new Extents3d( segment.GetFromPoint(), segment.GetToPoint() );
        }

        /// <summary>
        /// seg1とseg2の接続セグメントをマージする
        /// 何れか片方のセグメントのみが存在する(２個では無い)場合はマージ中止する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="segments"></param>
        /// <returns></returns>
        private IList<Segment> MergeSegments(Transaction tr, Database db, IEnumerable<KeyValuePair<Segment, bool>> segments ) 
        {
            //削除済でない一括挿入セグメントをカウントしておく
            var availableSegments = segments.Where( seg => !seg.Key.IsDeleted ).Select( seg => seg.Key ).ToList();
            // Merging needs exactly two non-deleted segments; for any other count it returns null.
            // The first of the two calls Join with the last.
            if ( availableSegments.Count() != 2 )
            {
                return null;
            }
            SystemManager.Instance.LOGGER.Info("２個のセグメント残有り。マージ試行");

            var seg1 = availableSegments.First();
            var seg2 = availableSegments.Last();
            return seg1.Join( tr, db, seg2 );
        }

        /// <summary>
        /// seg1とseg2の接続セグメントをマージする
        /// 何れか片方のセグメントのみが存在する(２個では無い)場合はマージ中止する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="segments"></param>
        /// <returns></returns>
        private IList<Segment> MergeSegments(Transaction tr, Database db, IList<Segment> segments ) 
        {
            //削除済でない一括挿入セグメントをカウントしておく
            var availableSegments = segments.Where( r => !r.IsDeleted );
            // availableSegments is a lazy query, so Count, First and Last each re-enumerate it.
            // The list order decides which segment calls Join.
            if ( availableSegments.Count() != 2 )
            {
                return null;
            }
            SystemManager.Instance.LOGGER.Info("２個のセグメント残有り。マージ試行");

            var seg1 = availableSegments.First();
            var seg2 = availableSegments.Last();
            return seg1.Join( tr, db, seg2 );
        }
    }

    /// <summary>
    /// Pairs a symbol with one of its connection points, identified by ConnectIndex. Subclasses
    /// implement MoveConnection to shift that connection by a matrix.
    /// </summary>
    public abstract class ConnectSymbol
    {
        protected Common.Symbol.Symbol Symbol;

        /// <summary>
        /// 回路シンボルと機器回路シンボルの接続座標
        /// </summary>
        public Point3d           ConnectPoint;
        public Extents3d Extent;

        /// <summary>
        /// 回路シンボルと機器回路シンボルの接続座標のインデックス
        /// </summary>
        public int               ConnectIndex = -1;
        
        /// <summary>
        /// 複写を行うための座標移動処理
        /// </summary>
        /// <param name="mat"></param>
        public abstract void MoveConnection(Transaction tr, Database db, Matrix3d mat );

        /// <summary>
        /// Equality uses only Symbol, through its own Equals, and ConnectIndex; ConnectPoint,
        /// Extent and Type are ignored.
        /// </summary>
        protected bool Equals(ConnectSymbol other)
        {
            return Equals(Symbol, other.Symbol) && ConnectIndex == other.ConnectIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so instances of two different subclasses are
            // never equal even with the same symbol and index.
            if (obj.GetType() != GetType()) return false;
            return Equals((ConnectSymbol) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same two fields as Equals; unchecked lets the multiplication wrap
                // on overflow. Example: a symbol hash of 1 with index 2 gives 397 ^ 2 = 399; a
                // null symbol with the default index -1 gives 0 ^ -1 = -1.
                return ((Symbol != null ? Symbol.GetHashCode() : 0) * 397) ^ ConnectIndex;
            }
        }

        /// <summary>
        /// Only subclasses can set this.
        /// </summary>
        public System.Type Type { get; protected set; }

        public Common.Symbol.Symbol GetSymbol()
        {
            return Symbol;
        }
    }

}
