/*
 * Stores connection points keyed by index, with at most one point per Direction under each index,
 * and derives groups of points that line up from them. Append adds or replaces a point and marks
 * the cached groups stale. GetAllHorizontalPairs, GetAllVerticalPairs and the nearest-pair lookups
 * rebuild the cache through CalcAllPairs only while it is stale. Left and Right points are grouped
 * by close Y, and Top and Bottom points by close X. GetBound and GetAllConnectPoint turn the
 * stored points into absolute positions from a base point the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{

    public class ConnectionPointCollection
    {
        /// <summary>
        /// The outer key is the point index and the inner map holds one point per direction for
        /// that index, so a second point with the same index and direction replaces the first.
        /// </summary>
        private IDictionary<int, IDictionary<Direction, ConnectionPoint>> _pointList;
        private IList<ConnectionPointPair> _horizontalPairs;
        private IList<ConnectionPointPair> _verticalPairs;
        /// <summary>
        /// Dirty flag for _horizontalPairs and _verticalPairs: it is true after construction and
        /// after every successful Append, and only the end of CalcAllPairs clears it.
        /// </summary>
        private bool _invalidate;

        public ConnectionPointCollection()
        {
            _pointList = new Dictionary<int, IDictionary<Direction, ConnectionPoint>>();
            _horizontalPairs = new List<ConnectionPointPair>();
            _verticalPairs = new List<ConnectionPointPair>();
            _invalidate = true;
        }

        /// <summary>
        /// Returns false and changes nothing for a null point. Otherwise it stores the point,
        /// creating the inner map for a new index, and returns true even when it overwrote an
        /// existing point.
        /// </summary>
        public bool Append(ConnectionPoint cp)
        {
            if (cp == null)
            {
                return false;
            }

            if (!this._pointList.ContainsKey(cp.Index))
            {
                this._pointList.Add(cp.Index, new Dictionary<Direction, ConnectionPoint>());
            }

            _pointList[cp.Index][cp.Direction] = cp;

            _invalidate = true;

            return true;
        }

        /// <summary>
        /// Counts distinct indexes, not points, so an index holding both Left and Right counts
        /// once; GetAllPointCount gives the number of points.
        /// </summary>
        public int GetCount()
        {
            return this._pointList.Count;
        }

        public int GetAllPointCount()
        {
            var cnt = 0;
            foreach (var dicAngulars in _pointList.Values)
            {
                cnt += dicAngulars.Values.Count;
            }

            return cnt;
        }

        /// <summary>
        /// Returns the dictionary's live key collection, so later Appends show up in it, and
        /// appending a new index while enumerating it ends that enumeration with an exception.
        /// </summary>
        public ICollection<int> GetAllIndexes()
        {
            return _pointList.Keys;
        }


        /// <summary>
        /// Returns the stored per-direction map itself, so changes made through it change this
        /// collection without setting the dirty flag; returns null for an unknown index.
        /// </summary>
        public IDictionary<Direction, ConnectionPoint> GetAt(int index)
        {
            if (!_pointList.ContainsKey(index))
            {
                return null;
            }
            return _pointList[index];
        }

        public ConnectionPoint GetAt(int index, Direction dir)
        {
            var dic = this._pointList.ContainsKey(index) ? this._pointList[index] : null;
            // Returns null when the index is unknown or the index exists without this direction.
            ConnectionPoint cp = null;
            return dic != null && dic.TryGetValue(dir, out cp) ? cp : null;
        }

        /// <summary>
        /// Rebuilds both pair lists from scratch. Each point first goes into the horizontal list
        /// (Left, Right) or the vertical list (Bottom, Top). Each list is then sorted and walked
        /// once, and a new group starts whenever the next point lies more than the equal-point
        /// tolerance beyond the current group.
        /// </summary>
        private void CalcAllPairs()
        {
            List<ConnectionPoint> horizontalList = new List<ConnectionPoint>();
            List<ConnectionPoint> verticalList = new List<ConnectionPoint>();

            foreach (var pair in _pointList)
            {
                if (pair.Value.ContainsKey(Direction.Left))
                {
                    horizontalList.Add(pair.Value[Direction.Left]);
                }

                if (pair.Value.ContainsKey(Direction.Right))
                {
                    horizontalList.Add(pair.Value[Direction.Right]);
                }

                if (pair.Value.ContainsKey(Direction.Bottom))
                {
                    verticalList.Add(pair.Value[Direction.Bottom]);
                }

                if (pair.Value.ContainsKey(Direction.Top))
                {
                    verticalList.Add(pair.Value[Direction.Top]);
                }
            }

            //X方向が同じものをペアにする
            IList<ConnectionPointPair> horizontal = new List<ConnectionPointPair>();
            // Sorting by Y puts points at the same height next to each other, so one pass can
            // group them. Example with a small tolerance t: Y values 0, 0 and 5 give one group
            // holding the two zeros, and then 5 exceeds 0 + t and starts a second group with one
            // point.
            if (0 < horizontalList.Count)
            {
                horizontalList.Sort(CompareY);

                ConnectionPointPair pair = null;

                foreach (ConnectionPoint pt in horizontalList)
                {
                    if (pair == null)
                    {
                        pair = new ConnectionPointPair();
                        pair.SetHorizontal(pt);
                    }
                    else if (pair.GetCount() == 1)
                    {
                        var alreadyPt = pair.GetEither();

                        // When the group holds one point, the new point joins it if its Y is at
                        // most that point's Y plus the tolerance; otherwise the group is stored
                        // and a fresh one starts with the new point.
                        if (alreadyPt.GetRelativePoint().Y + Tolerance.Global.EqualPoint < pt.GetRelativePoint().Y)
                        {
                            horizontal.Add(pair);
                            pair = new ConnectionPointPair();
                        }

                        pair.SetHorizontal(pt);
                    }
                    else
                    {
                        var firstY = pair.First.GetRelativePoint().Y;
                        var secondY = pair.Second.GetRelativePoint().Y;

                        // When the group holds two points, the test uses the higher Y of the two,
                        // so the tolerance is measured from the group's upper end.
                        var maxY = firstY > secondY ? firstY : secondY;

                        if (maxY + Tolerance.Global.EqualPoint < pt.GetRelativePoint().Y)
                        {
                            horizontal.Add(pair);
                            pair = new ConnectionPointPair();
                        }

                        pair.SetHorizontal(pt);
                    }
                }

                // The group still open at the end of the loop has not been stored yet, so it is
                // added here; a lone point therefore still yields a one-point group.
                if (pair != null)
                {
                    horizontal.Add(pair);
                }
            }

            //Y方向が同じものをペアにする
            IList<ConnectionPointPair> vertical = new List<ConnectionPointPair>();
            if (0 < verticalList.Count)
            {
                // Same grouping as the horizontal pass, but for Top and Bottom points, sorted and
                // compared by X.
                verticalList.Sort(CompareX);

                ConnectionPointPair pair = null;

                foreach (ConnectionPoint pt in verticalList)
                {
                    if (pair == null)
                    {
                        pair = new ConnectionPointPair();
                        pair.SetVertical(pt);
                    }
                    else if (pair.GetCount() == 1)
                    {
                        var alreadyPt = pair.GetEither();

                        if (alreadyPt.GetRelativePoint().X + Tolerance.Global.EqualPoint < pt.GetRelativePoint().X)
                        {
                            vertical.Add(pair);
                            pair = new ConnectionPointPair();
                        }

                        pair.SetVertical(pt);
                    }
                    else
                    {
                        var firstX = pair.First.GetRelativePoint().X;
                        var secondX = pair.Second.GetRelativePoint().X;

                        var maxX = firstX > secondX ? firstX : secondX;

                        if (maxX + Tolerance.Global.EqualPoint < pt.GetRelativePoint().X)
                        {
                            vertical.Add(pair);
                            pair = new ConnectionPointPair();
                        }

                        pair.SetVertical(pt);
                    }
                }

                if (pair != null)
                {
                    vertical.Add(pair);
                }
            }

            // New lists replace the old ones rather than clearing them, so a list a caller
            // received earlier keeps its contents.
            this._horizontalPairs = horizontal;
            this._verticalPairs = vertical;
            this._invalidate = false;
        }

        public IList<ConnectionPointPair> GetAllHorizontalPairs()
        {
            if (this._invalidate)
            {
                CalcAllPairs();
            }

            return this._horizontalPairs;
        }
        public IList<ConnectionPointPair> GetAllVerticalPairs()
        {
            if (this._invalidate)
            {
                CalcAllPairs();
            }

            return this._verticalPairs;
        }

        /// <summary>
        /// The first call only refreshes the cache when it is stale, and its return value is
        /// ignored. The method picks the pair whose relative center X is closest to baseX. On equal
        /// distances the earlier pair wins because the test is strict, and the result is null when
        /// there are no vertical pairs.
        /// </summary>
        public ConnectionPointPair GetNearestVerticalPair(double baseX)
        {
            GetAllVerticalPairs();

            var min = Double.MaxValue;
            ConnectionPointPair minPair = null;
            foreach (var pair in _verticalPairs)
            {
                var dif = Math.Abs(pair.GetRelativeCenterX() - baseX);

                if (dif < min)
                {
                    minPair = pair;
                    min = dif;
                }
            }

            return minPair;
        }

        /// <summary>
        /// Mirrors GetNearestVerticalPair for horizontal pairs, measuring each pair's relative
        /// center Y against baseY.
        /// </summary>
        public ConnectionPointPair GetNearestHorizontalPair(double baseY)
        {
            GetAllHorizontalPairs();

            var min = Double.MaxValue;
            ConnectionPointPair minPair = null;
            foreach (var pair in _horizontalPairs)
            {
                var dif = Math.Abs(pair.GetRelativeCenterY() - baseY);

                if (dif < min)
                {
                    minPair = pair;
                    min = dif;
                }
            }

            return minPair;
        }

        /// <summary>
        /// Orders points by relative X from the sign of the difference; only exactly equal
        /// coordinates compare as 0, because CalcAllPairs applies the tolerance later.
        /// </summary>
        private static int CompareX(ConnectionPoint a, ConnectionPoint b)
        {
            var delta = a.GetRelativePoint().X - b.GetRelativePoint().X;
            if (delta == 0)
            {
                return 0;
            }
            return 0 < delta ? 1 : -1;
        }

        private static int CompareY(ConnectionPoint a, ConnectionPoint b)
        {
            var delta = a.GetRelativePoint().Y - b.GetRelativePoint().Y;
            if (delta == 0)
            {
                return 0;
            }
            return 0 < delta ? 1 : -1;
        }

        /// <summary>
        /// Starts from a zero-size box at basePoint. The first stored point replaces that box, so
        /// basePoint counts only if a point lies there, and each further point widens the box. With
        /// no points the result is the box at basePoint.
        /// </summary>
        public Extents3d GetBound(Point3d basePoint)
        {
            var ext = new Extents3d(basePoint, basePoint);

            bool first = true;
            foreach (var angluarPair in this._pointList)
            {
                foreach (var pair in angluarPair.Value)
                {
                    if (first)
                    {
                        ext.Set(pair.Value.GetPoint(basePoint), pair.Value.GetPoint(basePoint));
                        first = false;
                    }
                    else
                    {
                        ext.AddPoint(pair.Value.GetPoint(basePoint));
                    }
                }
            }

            return ext;
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the result is enumerated, and each enumeration builds
        /// its own set. Absolute points equal to one already yielded are skipped, so two directions
        /// landing on the same position yield it once, in dictionary order.
        /// </summary>
        public IEnumerable<Point3d> GetAllConnectPoint(Point3d basePoint)
        {
            var oupput = new HashSet<Point3d>();
            foreach (var angluarPair in this._pointList)
            {
                foreach (var pair in angluarPair.Value)
                {
                    var pt = pair.Value.GetPoint(basePoint);
                    if (oupput.Contains(pt))
                    {
                        continue;
                    }

                    oupput.Add(pt);
                    yield return pt;
                }
            }
        }
    }

}
