/*
 * Lets the two ends of a line be matched to the circuit-symbol connection point each one touches,
 * giving that symbol's handle and connection index. Points are collected with
 * AddCircuitSymbolConnectionPoints, and Sort must run before Search, because Search stops at the
 * first point beyond its X window. Matching uses a square box of the given tolerance around each
 * point.
 */
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    class ConnectedPointSearcher
    {
        readonly double tolerance;

        /// <summary>
        /// Each entry holds the point obtained from the symbol position, the symbol handle, and the
        /// connection index it was listed under.
        /// </summary>
        List<Tuple<Point3d, string, int>> connectionPoints;
        public ConnectedPointSearcher(double tolerance)
        {
            this.tolerance = tolerance;
            connectionPoints = new List<Tuple<Point3d, string, int>>();
        }

        /// <summary>
        /// Adds one entry per connection point. A null symbol is ignored, and adding the same
        /// symbol twice duplicates its entries.
        /// </summary>
        public void AddCircuitSymbolConnectionPoints(CircuitSymbol circuitSymbol)
        {
            if (circuitSymbol == null)
                return;

            string handle = circuitSymbol.Handle;

            System.Collections.Generic.ICollection<int> indexes = circuitSymbol.GetConnectionPointIndexes();
            foreach (int i in indexes)
            {
                ICollection<ConnectionPoint> cpos = circuitSymbol.GetConnectionPoints(i).Values;
                Point3d spos = circuitSymbol.GetPosition();
                foreach (ConnectionPoint p in cpos)
                {
                    Point3d cp = p.GetPoint(spos);
                    connectionPoints.Add(new Tuple<Point3d, string, int>(cp, handle, i));
                }
            }
        }

        public void Sort()
        {
            //急いでいるので比較して位置情報が一緒なら入れ替えしないように書く
            connectionPoints.Sort(delegate (Tuple<Point3d, string, int> src, Tuple<Point3d, string, int> dst)
            {
                // Only X is compared. Points with equal X compare as equal, and List.Sort does not
                // keep the insertion order of equal elements.
                if (src.Item1.X != dst.Item1.X)
                {
                    if (src.Item1.X < dst.Item1.X) return -1;
                    else return 1;
                }
                return 0;
            });
        }

        public void Search(
            Point3d fromPt, Point3d toPt, 
            out string fromHandle, out int? fromIndex, out string toHandle, out int? toIndex)
        {
            fromHandle = null;
            toHandle = null;
            fromIndex = null;
            toIndex = null;

            // The X window covers both ends plus the tolerance, so one pass can serve both
            // lookups.
            double xMin = Math.Min(fromPt.X, toPt.X) - tolerance;
            double xMax = Math.Max(fromPt.X, toPt.X) + tolerance;

            foreach (Tuple<Point3d, string, int> item in connectionPoints)
            {
                Point3d pt = item.Item1;
                if (pt.X < xMin) continue;
                // Depends on ascending X from Sort; on unsorted data the scan would end early and
                // miss points.
                if (xMax < pt.X) break;

                double xt = pt.X - tolerance, xu = pt.X + tolerance;
                double yt = pt.Y - tolerance, yu = pt.Y + tolerance;
                // Strict bounds in both axes. With tolerance 0.5, a point at (10,5) accepts
                // (10.3,5.2) but not (10.5,5); a tolerance of 0 matches nothing. Only the first
                // hit for each end is kept.
                if (fromHandle == null && xt < fromPt.X && fromPt.X < xu && yt < fromPt.Y && fromPt.Y < yu)
                {
                    fromHandle = item.Item2;
                    fromIndex = item.Item3;
                }
                if (toHandle == null && xt < toPt.X && toPt.X < xu && yt < toPt.Y && toPt.Y < yu)
                {
                    toHandle = item.Item2;
                    toIndex = item.Item3;
                }

                // Both ends resolved, so the rest of the list is not scanned. Either out value
                // stays null if its end never matched.
                if (fromHandle != null && toHandle != null)
                    break;
            }
        }
    }
}
