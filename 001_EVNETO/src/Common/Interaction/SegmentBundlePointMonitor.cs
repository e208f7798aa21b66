/*
 * Tracks the cursor while a bundled wire is being drawn. It finds the connection points of nearby
 * block references, marks them with crosses and previews the bundle's main line and its
 * sub-segment lines. The constructor subscribes to the editor's PointMonitor event and
 * Dispose(true) unsubscribes. Each computed-point event can refresh _connPointsNearCursor and
 * _crossVec, which DrawRubber, the preview methods and SnapToNearestConnector then read. With no
 * candidates, the preview only snaps the cursor direction by angle mode. With candidates, it
 * splits the route at a bend point, stores the second leg in KakudoCyoseiSegBundle and the bend in
 * ResultPoint. Callers build prompts with GetPointOptions and pass typed keywords back to
 * SetKeywordOption.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.GraphicsInterface;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

using System;
using System.Collections.Generic;

namespace EVNETO.Common.Interaction
{
    using static System.Math;
    using static EVNETO.PageObject.DirectionExt;
    using static EVNETO.Common.Utility.BlockUtility;
    using static SegmentBundlePointMonitor;

    public class SegmentBundlePointMonitor : IDisposable
    {
        #region インナークラス

        /// <summary>
        /// Pairs an AngleMode with its snap step, prompt label and keyword letter; modeAngle holds
        /// one entry per AngleMode value.
        /// </summary>
        private class InputAngle
        {
            public AngleMode Mode;
            /// <summary>
            /// Snap step in radians; ClampAngle treats 0 as no snapping. The User entry starts at 0
            /// and is overwritten by SetKeywordOption, so its value persists for this instance.
            /// </summary>
            public double Angle;
            public string Name = "";
            /// <summary>
            /// Used both to build the keyword list in GetPointOptions and to look the entry up in
            /// SetKeywordOption.
            /// </summary>
            public string Keyword = "";
        }

        // 角度指定のプリセット
        private readonly List<InputAngle> modeAngle = new List<InputAngle>
        {
            new InputAngle{ Mode = AngleMode.None,     Angle = 0.0               , Name = "指定無し"   , Keyword ="0"},
            new InputAngle{ Mode = AngleMode.Angle45,  Angle = PI/4.0            , Name = "45度"       , Keyword ="4"},
            new InputAngle{ Mode = AngleMode.Angle22_5,Angle = (PI/4.0)/2.0      , Name = "22.5度"     , Keyword ="2"},
            new InputAngle{ Mode = AngleMode.Angle90,  Angle = PI/2.0            , Name = "90度"       , Keyword ="9"},
            new InputAngle{ Mode = AngleMode.User,     Angle = 0.0               , Name = "ユーザ指定" , Keyword ="A"},
        };

        #endregion インナークラス

        #region プロパティ・フィールド

        /// <summary> モニタ対象のモード </summary>
        public MonitorMode MonitorMode { get; set; }

        /// <summary>
        /// Editor whose PointMonitor event is subscribed in the constructor and removed only in
        /// Dispose(true).
        /// </summary>
        private Editor _editor = null;

        /// <summary>
        /// Guards Dispose so the unsubscribe step runs at most once.
        /// </summary>
        private bool Disposed = false;

        /// <summary>
        /// Last computed cursor point; stays null until the first event with a computed point, and
        /// both preview methods draw nothing while it is null.
        /// </summary>
        private Point3d? _lastMousePoint = null;

        /// <summary>
        /// Direction and position pairs from the latest search; null before any search. It is only
        /// replaced when the search runs, so otherwise it keeps the results of an earlier event.
        /// </summary>
        private List<KeyValuePair<Direction, Point3d>> _connPointsNearCursor = null;

        /// <summary>
        /// Half-diagonal used both for the search window and for the crosses drawn at candidates:
        /// ten times half the pick size in drawing units.
        /// </summary>
        private Vector3d _crossVec;

        /// <summary>
        /// Page captured at construction; connection points are read through the transaction
        /// manager for this page.
        /// </summary>
        private PageNode _currentPage;

        /// <summary>
        /// 線の描画を行うとき、入力角度をどう扱うか。
        /// </summary>
        public enum AngleMode
        {
            None,
            Angle45,
            Angle22_5,
            Angle90,
            User,
        }

        /// <summary>
        /// Selects which modeAngle entry GetAngle returns for snapping.
        /// </summary>
        private AngleMode inputAngleMode = AngleMode.None;

        public AngleMode InputAngleMode
        {
            get { return inputAngleMode; }
            set { inputAngleMode = value; }
        }

        /// <summary>
        /// 現在プレビュー表示されている配線幅指定配線のインスタンス。
        /// </summary>
        public SegmentBundle CurrentSegmentBundle { get; set; }

        /// <summary>
        /// 角度調整された配線幅指定配線のインスタンス。
        /// </summary>
        public SegmentBundle KakudoCyoseiSegBundle { get; set; }

        /// <summary>
        /// 最終的に確定した始点を返す
        /// </summary>
        public Point3d ResultPoint { get; private set; }

        /// <summary>
        /// 始動時に、すでに始点が入力されている場合はtrueにする。
        /// </summary>
        public bool UseBasePoint { get; set; }

        #endregion プロパティ・フィールド

        #region Constructor / Destructor

        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        public SegmentBundlePointMonitor(Editor ed, SegmentDrawConfig config)
        {
            this.InputAngleMode = AngleMode.None;
            this.ResultPoint = Point3d.Origin;
            this.UseBasePoint = false;

            this._editor = ed;
            // Taken once here; later reads in GetConnectionPointsFromSelectionResult use this
            // page, not the page active at that time.
            this._currentPage = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage();
            // From here the handler runs on every cursor move, so the instance must be disposed to
            // stop it.
            this._editor.PointMonitor += EventPointMonitor;

            // EmptySpace is the mode in which the connection point search runs on every event.
            this.MonitorMode = Interaction.MonitorMode.EmptySpace;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~SegmentBundlePointMonitor()
        {
            // Finalizer path passes false, so the event subscription is not touched from the
            // finalizer thread.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    // Removing the handler stops the previews and the searches; without it the
                    // editor would keep calling into this instance.
                    this._editor.PointMonitor -= this.EventPointMonitor;
                }

                this.Disposed = true;
            }
        }

        #endregion Constructor / Destructor

        #region 外部公開メソッド

        /// <summary>
        /// Builds the prompt text and keyword list from modeAngle plus T for the flip. With the
        /// presets, the keywords are "0 4 2 9 A T" and msg is placed in {0}. Arbitrary input and
        /// empty input are allowed, so the caller receives typed text and Enter as results.
        /// </summary>
        public PromptPointOptions GetPointOptions(string msg)
        {
            string keyWords = "";
            string keyStrs = "\n配線の{0}を選択[";

            foreach (InputAngle mode in modeAngle)
            {
                keyWords += $"{mode.Keyword} ";
                keyStrs += $"{mode.Name}({mode.Keyword})/";
            }
            keyWords += "T";
            keyStrs += "反転(T)]";

            var opt = new PromptPointOptions(string.Format(keyStrs, msg), keyWords)
            {
                AllowArbitraryInput = true,
                AllowNone = true,
            };
            return opt;
        }

        /// <summary>
        /// キーワード指定の時に呼んであげて下さい。
        /// </summary>
        public void SetKeywordOption(string keyword)
        {
            // T is compared case-insensitively and acts only when a bundle is being previewed; it
            // never changes the angle mode.
            if (keyword.ToUpper().Equals("T") && this.CurrentSegmentBundle != null)
            {
                // In Symbol mode a bundle with no previous bundle is left unflipped.
                if (this.MonitorMode == Interaction.MonitorMode.Symbol && !this.CurrentSegmentBundle.HasPrevious)
                {
                    return;
                }
                this.CurrentSegmentBundle.ToggleInterval();
                return;
            }

            // The other keywords must match an entry's Keyword exactly.
            InputAngle mode = this.modeAngle.Find(key => key.Keyword == keyword);
            if (mode == null)
            {
                // An unknown keyword is logged and the current angle mode is kept.
                IJEApp.SystemManager.Instance.LOGGER.FatalFormat("キーワードが無効です。[{0}]", keyword);
                return;
            }

            this.InputAngleMode = mode.Mode;

            // ユーザ指定の角度の場合
            if (this.InputAngleMode == AngleMode.User)
            {
                // The default shown is the last user angle in degrees, 0 at first. If the prompt
                // is not OK, the mode still becomes User but the old angle stays.
                PromptDoubleResult pdr = _editor.GetDouble($"角度指定<{MathUtility.RadianToDegree(mode.Angle)}>:");
                if ( pdr.Status == PromptStatus.OK)
                {
                    mode.Angle = MathUtility.DegreeToRadian(pdr.Value);
                }
            }
        }

        #endregion 外部公開メソッド

        #region 内部メソッド

        /// <summary>
        /// ポイントモニタが発生した時に呼び出されます。
        /// </summary>
        /// <param name="e">発生した時のエディタイベントの状態が保存されています。</param>
        private void EventPointMonitor(object sender, PointMonitorEventArgs e)
        {
            Editor ed = (Editor)sender;

            // Events without a computed point are ignored, so the previous candidates and the
            // previous preview state remain.
            if (!e.Context.PointComputed)
            {
                return;
            }

            // 接続点候補を更新
            _lastMousePoint = e.Context.ComputedPoint;
            // Exceptions from searching or drawing are logged here so they do not escape the
            // editor event.
            try
            {
                // In modes other than EmptySpace the search runs only while the current bundle has
                // a previous one; otherwise earlier candidates are reused.
                if (this.MonitorMode == Interaction.MonitorMode.EmptySpace ||
                    (this.CurrentSegmentBundle != null && this.CurrentSegmentBundle.HasPrevious))
                {
                    SearchConnectionPointsNearCursor(ed, e);
                }

                // 基点が取れている場合はプレビュー表示する。
                if (this.UseBasePoint)
                {
                    // The preview reads CurrentSegmentBundle.MainSegFromPoint, so it is drawn only
                    // once a start point exists.
                    DrawPreview(e.Context.DrawContext);
                }
                // Candidate crosses are drawn whether or not a start point exists.
                DrawRubber(e.Context.DrawContext);

            }
            catch (Exception exc)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal(exc);
            }
        }

        /// <summary>
        /// カーソル付近にある配線の接続点をリストアップする。
        /// </summary>
        private void SearchConnectionPointsNearCursor(Editor ed, PointMonitorEventArgs e)
        {
            // PICKBOX gives the pick box size in pixels.
            short pickBox = (short)Valrolio.Quavirel.ApplicationServices.Core.Application.GetSystemVariable("PICKBOX");
            var pixelPerUnit = e.Context.DrawContext.Viewport.GetNumPixelsInUnitSquare(e.Context.ComputedPoint);
            // PICKBOXの値（Pixel単位）から、ユニット単位でピックサイズを計測
            var pickSize = pickBox / pixelPerUnit.X;
            // Example: PICKBOX 3 at 2 pixels per unit gives pickSize 1.5, so _crossVec is (7.5,
            // 7.5, 0).
            _crossVec = new Vector3d(pickSize / 2, pickSize / 2, 0) * 10;
            // INSERTだけを選択するフィルターを指定
            TypedValue[] values = new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") };
            SelectionFilter selectFilter = new SelectionFilter(values);

            // Crossing window of ±_crossVec around the cursor, limited to block inserts by the
            // filter.
            PromptSelectionResult pse = ed.SelectCrossingWindow(
                pointPair1: e.Context.ComputedPoint - _crossVec,
                pointPair2: e.Context.ComputedPoint + _crossVec,
                filter: selectFilter
                );

            // カーソル付近の接続点候補の配列を取得する。
            _connPointsNearCursor = this.GetConnectionPointsFromSelectionResult(pse);
        }

        /// <summary>
        /// 指定された選択結果にある線の接続点一覧を返します。
        /// 特定ページがアクティブな状態で実行してください。
        /// </summary>
        public List<KeyValuePair<Direction, Point3d>> GetConnectionPointsFromSelectionResult(PromptSelectionResult pse)
        {
            // Returns an empty list, never null, when the selection failed or found nothing.
            var points = new List<KeyValuePair<Direction, Point3d>>();
            if (pse.Status == PromptStatus.OK && pse.Value.Count > 0)
            {
                // Reads go through the page captured in the constructor, which is why a specific
                // page must be active.
                PageTransactionManager ptm = PageTransactionManager.GetForCurrentPage(_currentPage, false);

                foreach (ObjectId id in pse.Value.GetObjectIds())
                {
                    if (id.IsBlockReference())
                    {
                        // Each block reference is read in its own call on the page transaction
                        // manager.
                        ptm.Read((tran, db, pageId) =>
                        {
                            ExecuteEachConnectionPoint(tran, id, (attText, pos) =>
                            {
                                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("ConnectionPoint text={0}, pos={1}", attText, pos);
                                // The last character of the attribute text is mapped to a
                                // Direction. Text whose final letter gives no Direction adds no
                                // point.
                                Direction? d = DirectionExt.FromSingleLetterCode(attText.Substring(attText.Length - 1, 1));
                                if (d.HasValue)
                                {
                                    points.Add(new KeyValuePair<Direction, Point3d>(d.Value, pos));
                                }
                            });
                            return true;
                        });
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// プレビュー表示を行います。
        /// </summary>
        private void DrawPreview(ViewportDraw vpDraw)
        {
            // The angle-adjusted preview is used only when the last search found at least one
            // connection point.
            if ( _connPointsNearCursor == null || _connPointsNearCursor.Count == 0)
            {
                DrawSegmentBundleWithoutKakudoCyosei(vpDraw);
            }
            else
            { 
                DrawSegmentBundleWithKakudoCyosei(vpDraw);
            }
        }

        /// <summary>
        /// 角度調整なしの状態で描画する。
        /// </summary>
        private void DrawSegmentBundleWithoutKakudoCyosei(ViewportDraw vpDraw)
        {
            if (!this._lastMousePoint.HasValue)
            {
                return;
            }

            // Horizontal forcing takes priority over vertical forcing, and either one overrides
            // the angle mode.
            Point3d fromPt = CurrentSegmentBundle.MainSegFromPoint;
            Point3d toPt = _lastMousePoint.Value;

            if (CurrentSegmentBundle.IsForcedHorizontalAngle)
            {
                // 純水平を強制された場合
                toPt = this.ClampAngleToHorizontal(fromPt, toPt);
            }
            else if (CurrentSegmentBundle.IsForcedVerticalAngle)
            {
                // 純垂直を強制された場合
                toPt = this.ClampAngleToVertical(fromPt, toPt);
            }
            else
            {
                // 途中点の場合
                toPt = this.ClampAngle(fromPt, toPt);
            }

            // The preview writes the snapped end into the caller's bundle, so after each event
            // MainSegToPoint holds the last previewed end.
            CurrentSegmentBundle.MainSegToPoint = toPt;
            // Clearing it tells the caller that no bend toward a connection point is in use.
            KakudoCyoseiSegBundle = null;

            // メインの配線を描画
            DrawLine(vpDraw, CurrentSegmentBundle.MainSegFromPoint, CurrentSegmentBundle.MainSegToPoint);
            // 副配線の始終点線を描画
            for ( int i = 0; i < CurrentSegmentBundle.NumSegments-1; i++)
            {
                // Draws NumSegments - 1 sub-segment lines; a bundle with one segment draws only
                // the main line.
                Point3d fp = CurrentSegmentBundle.CalcSubSegmentFromPoint(i);
                Point3d tp = CurrentSegmentBundle.CalcSubSegmentToPoint(i);
                DrawLine(vpDraw, fp, tp);
            }

            DrawPrevSegmentBundleSubSegments(vpDraw, CurrentSegmentBundle);
        }

        /// <summary>
        /// １つ前の配線幅指定配線の副配線間を結ぶ始終点線を描画します。
        /// </summary>
        private void DrawPrevSegmentBundleSubSegments(ViewportDraw vpDraw, SegmentBundle segBundle)
        {
            // １つ前の配線幅指定配線がなければ何もしない。
            if (!segBundle.HasPrevious)
            {
                return;
            }
            // それぞれの副配線間の線を描画する。
            for (int i = 0; i < segBundle.NumSegments - 1; i++)
            {
                // Joins each sub-segment's start to the start at the same index in the previous
                // bundle.
                Point3d nowFp = segBundle.CalcSubSegmentFromPoint(i);
                Point3d beforeFp = segBundle.Previous.CalcSubSegmentFromPoint(i);
                DrawLine(vpDraw, beforeFp, nowFp);
            }
        }

        /// <summary>
        /// 角度調整ありの状態で描画する。
        /// </summary>
        private void DrawSegmentBundleWithKakudoCyosei(ViewportDraw vpDraw)
        {
            // マウスカーソルの位置がないと描画できない
            if (!this._lastMousePoint.HasValue)
            {
                return;
            }

            // 入力角度
            double inputAngle = GetAngle(InputAngleMode);
            // 始点とマウスカーソルの位置
            Point3d fromPt = CurrentSegmentBundle.MainSegFromPoint;
            // Only reached with a non-empty candidate list, so the nearest pair below is a real
            // candidate.
            Point3d toPt = _lastMousePoint.Value;

            // 捕らえている接続点の内、マウスカーソルから一番近いものを見つける
            KeyValuePair<Direction, Point3d> nearestCPoint = this.GetNearestConnectPoint(toPt);

            Direction capturedConnectPointDirection = nearestCPoint.Key;
            Point3d nearestConnectPoint = nearestCPoint.Value;

            // タナトその他を考慮せずに配線の方向調整を行う
            Point3d baseToPt = this.ClampAngle(fromPt, toPt, PI / 2.0);
            // The base direction is first snapped to 90 degree steps whatever the mode; horizontal
            // or vertical forcing then replaces it.
            if (CurrentSegmentBundle.IsForcedHorizontalAngle)
            {
                baseToPt = this.ClampAngleToHorizontal(fromPt, toPt);
            }
            else if (CurrentSegmentBundle.IsForcedVerticalAngle)
            {
                baseToPt = this.ClampAngleToVertical(fromPt, toPt);
            }

            double tolerance = Tolerance.Global.EqualPoint;
            // True only for the 90 degree mode. None and an unset User angle give 0, so they are
            // not treated as right angles.
            bool isRightAngle = Abs(inputAngle - PI / 2.0) < tolerance;

            // 指定角度が90度(ジャストの場合)
            if (isRightAngle)
            {
                // to points from the start to the connection point; cpv is the vector for the
                // direction that point faces.
                Vector3d to = nearestConnectPoint - fromPt;
                Vector3d cpv = capturedConnectPointDirection.GetVector();
                // toとcpvのX軸同士の積がマイナスの場合は垂直に合わせる
                if (capturedConnectPointDirection.IsHorizontal())
                {
                    // Example: start (0,0), point (-5,3) facing +X gives a product of -5, so the
                    // first leg goes vertical to (0,3) and the second leg reaches the point
                    // horizontally.
                    if (to.X * cpv.X < 0)
                    {
                        baseToPt = this.ClampAngleToVertical(fromPt, toPt);
                    }
                }
                else
                {
                    // toとcpvのY軸同士の積がマイナスの場合は水平に合わせる
                    if (to.Y * cpv.Y < 0)
                    {
                        baseToPt = this.ClampAngleToHorizontal(fromPt, toPt);
                    }
                }
            }

            // 角度調整を行う配線の方向ベクトル
            Vector3d vecAboutKoudoCyosei = baseToPt - fromPt;
            // そのベクトルの単位化したもの
            Vector3d vecNormalAboutKoudoCyosei = vecAboutKoudoCyosei.GetNormal();

            // マウスカーソルの線
            var cursorLine = new Line3d(fromPt, vecNormalAboutKoudoCyosei);

            // 一番近い接続点から調整線のベクトル上ぎりぎりの部分を取得する
            PointOnCurve3d nearPtOnCurve = cursorLine.GetClosestPointTo(nearestConnectPoint);
            // Foot of the perpendicular from the connection point onto the snapped line. The
            // angled leg covers d·tan(90°−angle) along the line, and the bend sits that far before
            // the foot. Example at 45°: start (0,0), direction +X, point (10,4) gives foot (10,0),
            // d 4, leg 4, bend (6,0). At 90° the bend is the foot itself.
            Point3d ptOnCurve = nearPtOnCurve.Point;
            // 調整線と垂線に距離。論理的には基本マイナスの値にはならないはず・・・
            double distanceOnCurveToConnectPoint = ptOnCurve.DistanceTo(nearestConnectPoint);

            // どれだけ斜め配線を引くか
            double outSegLength = isRightAngle ? 0.0 : distanceOnCurveToConnectPoint * Math.Tan(PI / 2.0 - inputAngle);
            // 始点からの距離
            double calcVirtualSegmentP1Length = fromPt.DistanceTo(nearPtOnCurve.Point) - outSegLength;

            // 斜め配線を引く余地がない場合は角度調整なしで描画する
            if (outSegLength > tolerance && calcVirtualSegmentP1Length < tolerance)
            {
                // Taken when the angled leg is longer than the distance to the foot, for example
                // foot 3 away with d 4 at 45°. With an angle of 0, tan(90°) is huge, so any point
                // off the line lands here.
                DrawSegmentBundleWithoutKakudoCyosei(vpDraw);
                return;
            }

            // 角度調整後の位置
            Point3d newPt = fromPt + vecNormalAboutKoudoCyosei * calcVirtualSegmentP1Length;

            // 角度調整後の配線を求める
            CurrentSegmentBundle.MainSegToPoint = newPt;
            // Second leg from the bend to the connection point, built from the current bundle and
            // then given its own end points.
            KakudoCyoseiSegBundle = new SegmentBundle(CurrentSegmentBundle);
            KakudoCyoseiSegBundle.MainSegFromPoint = newPt;
            KakudoCyoseiSegBundle.MainSegToPoint = nearestConnectPoint;

            // Only set on this path; otherwise it keeps its previous value, Point3d.Origin at
            // first.
            ResultPoint = newPt;

            DrawLine(vpDraw, KakudoCyoseiSegBundle.MainSegFromPoint, KakudoCyoseiSegBundle.MainSegToPoint);

            // 副配線の始終点線を描画
            for (int i = 0; i < KakudoCyoseiSegBundle.NumSegments - 1; i++)
            {
                Point3d fp = KakudoCyoseiSegBundle.CalcSubSegmentFromPoint(i);
                Point3d tp = KakudoCyoseiSegBundle.CalcSubSegmentToPoint(i);
                DrawLine(vpDraw, fp, tp);
            }

            // マウス始点から描画中の配線のエンドポイントまで行く線を描画
            DrawLine(vpDraw, CurrentSegmentBundle.MainSegFromPoint, CurrentSegmentBundle.MainSegToPoint);

            // １つ前の配線幅指定配線の副配線間を結ぶ始終点線を描画します。
            DrawPrevSegmentBundleSubSegments(vpDraw, KakudoCyoseiSegBundle);
            // Each call draws only if that bundle has a previous one.
            DrawPrevSegmentBundleSubSegments(vpDraw, CurrentSegmentBundle);
        }


        /// <summary>
        /// 指定された点から最も近い位置にある接続点を見つける。
        /// 接続点がない場合はDefaultValueが返されます。
        /// </summary>
        private KeyValuePair<Direction, Point3d> GetNearestConnectPoint(Point3d fromPt)
        {
            // Linear scan; on equal distances the first candidate is kept, and an empty list
            // returns the default pair.
            double minDistance = double.MaxValue;
            KeyValuePair<Direction, Point3d> minDistancePoint = new KeyValuePair<Direction, Point3d>();

            foreach (var p in _connPointsNearCursor)
            {
                Point3d pt = p.Value;
                double dist = pt.DistanceTo(fromPt);
                if (minDistance > dist)
                {
                    minDistancePoint = p;
                    minDistance = dist;
                }
            }
            return minDistancePoint;
        }

        /// <summary>
        /// 垂直に合わせたポイントを返す。
        /// </summary>
        private Point3d ClampAngleToVertical(Point3d fromPt, Point3d toPt)
        {
            // TとFromの垂直線と交わる点
            return new Point3d(fromPt.X, toPt.Y, toPt.Z);
        }

        /// <summary>
        /// 水平に合わせたポイントを返す。
        /// </summary>
        private Point3d ClampAngleToHorizontal(Point3d fromPt, Point3d toPt)
        {
            // TとFromの水平線と交わる点
            return new Point3d(toPt.X, fromPt.Y, toPt.Z);
        }

        /// <summary>
        /// AngleModeで指定された角度を考慮した終点のポイントを返す。
        /// </summary>
        private Point3d ClampAngle(Point3d fromPt, Point3d toPt)
        {
            // Uses the snap step of the current InputAngleMode.
            double angle = this.GetAngle(InputAngleMode);
            return this.ClampAngle(fromPt, toPt, angle);
        }

        /// <summary>
        /// 指定された角度を考慮した終点のポイントを返す。
        /// </summary>
        private Point3d ClampAngle(Point3d fromPt, Point3d toPt, double angle)
        {
            // 角度が0の場合、角度調整をしない
            if (MathUtility.IsEqualRealVector(angle, 0))
            {
                // A zero step returns the cursor point unchanged.
                return toPt;
            }

            // 現在位置と始点の方向ベクトル
            Vector3d vec = toPt - fromPt;
            double currentAngle = vec.GetAngleTo(Vector3d.XAxis, Vector3d.ZAxis);
            // The remainder is folded into (−angle/2, angle/2]. Example at 45°: a remainder of 30°
            // becomes −15°, while 15° stays 15°.
            double angleError = currentAngle % angle;
            if (angleError > angle / 2)
            {
                angleError = angleError - angle;
            }
            // Rotating by the error puts the direction on a multiple of the step.
            Vector3d angleSnapVector = vec.RotateBy(angleError, Vector3d.ZAxis).GetNormal();

            // Projects the cursor vector onto the snapped direction. Example: length 10 with a 15°
            // error gives about 9.66.
            toPt = fromPt + angleSnapVector * angleSnapVector.DotProduct(vec);

            return toPt;
        }

        /// <summary>
        /// モードを指定して、角度を取得します。
        /// </summary>
        private double GetAngle(AngleMode mode)
        {
            // Each AngleMode has exactly one entry in modeAngle, so the lookup finds it.
            InputAngle angle = this.modeAngle.Find(val => val.Mode == mode);
            return angle.Angle;
        }

        /// <summary>
        /// カーソル近辺の接続点候補を描画する。
        /// </summary>
        private void DrawRubber(ViewportDraw vpDraw)
        {
            // Nothing is drawn before the first search has run.
            if (_connPointsNearCursor != null)
            {
                foreach (var cp in _connPointsNearCursor)
                {
                    DrawCross(vpDraw, cp.Value, _crossVec);
                }
            }
        }

        /// <summary>
        /// 指定点(pt)を中心に十字を描きます。
        /// </summary>
        /// <param name="pt">十字の中心</param>
        private void DrawCross(ViewportDraw vpDraw, Point3d pt, Vector3d vec)
        {
            DrawLine(vpDraw, pt - vec, pt + vec);
            // The second diagonal is the first one mirrored, so the two lines form an X sized by
            // _crossVec.
            DrawLine(vpDraw, pt - vec.Mirror(Vector3d.YAxis), pt + vec.Mirror(Vector3d.YAxis));
        }

        /// <summary>
        /// fromPtからtoPtまでのラバーを線描画します。
        /// </summary>
        private void DrawLine(ViewportDraw vpDraw, Point3d from, Point3d to)
        {
            try
            {
                // All rubber lines are drawn in white.
                vpDraw.SubEntityTraits.Color = (short)ColorIndex.White;

                var point3DCollection = new Point3dCollection();
                point3DCollection.Add(from);
                point3DCollection.Add(to);

                // Two-point polyline with the Z axis as its normal.
                vpDraw.Geometry.Polyline(point3DCollection, Vector3d.ZAxis, IntPtr.Zero);

            }
            catch (Exception exc)
            {
                // A failure is logged per line, so the remaining lines are still drawn.
                IJEApp.SystemManager.Instance.LOGGER.Error(exc);
            }
        }

        /// <summary>
        /// 指定された座標から最も近いConnectorにSnapする
        /// </summary>
        public Point3d? SnapToNearestConnector(Point3d pos)
        {
            // Uses the candidates from the latest search. It returns null when there are none, and
            // on equal distances keeps the first.
            if (_connPointsNearCursor != null && _connPointsNearCursor.Count > 0)
            {
                double mindist = double.MaxValue;
                Point3d? minpt = null;
                foreach (var tbl in this._connPointsNearCursor)
                {
                    double dist = pos.DistanceTo(tbl.Value);
                    if (dist < mindist)
                    {
                        mindist = dist;
                        minpt = tbl.Value;
                    }
                }
                return minpt;
            }
            // 存在しない場合はスナップ無し
            else
            {
                return null;
            }
        }
        #endregion 内部メソッド
    }
}
