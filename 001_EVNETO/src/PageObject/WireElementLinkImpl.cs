using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// リンク要素実装
    /// </summary>
    public class WireElementLinkImpl : WireElementLink
    {
        readonly int _index;
        readonly Point3d _point1;
        readonly Point3d _point2;

        /// <summary>
        /// リンク要素実装
        /// </summary>
        /// <param name="pt1">LinkFrom座標</param>
        /// <param name="pt2">LinkTo座標</param>
        public WireElementLinkImpl(Point3d pt1, Point3d pt2, int idx)
        {
            _point1 = pt1;
            _point2 = pt2;
            _index = idx;
        }

        /// <summary> Link欄分割指示 </summary>
        /// <returns> true;Link欄で分割 </returns>
        public bool IsDivided()
        {
            // Never splits the Link column.
            return false;
        }

        /// <summary> Link index </summary>
        /// <returns> Link idx</returns>
        public int GetLinkIndex()
        {
            return this._index;
        }

        /// <summary> From座標 </summary>
        /// <returns> From座標 </returns>
        public Point3d GetFromPoint()
        {
            return _point1;
        }

        /// <summary> Fromシンボル </summary>
        /// <param name="db">  </param>
        /// <returns> null:Fromシンボルなし </returns>
        public CircuitSymbol GetFromCircuitSymbol(Database db)
        {
            return null;
        }

        /// <summary> To座標 </summary>
        /// <returns> To座標 </returns>
        public Point3d GetToPoint()
        {
            return _point2;
        }

        /// <summary> Toシンボル </summary>
        /// <param name="db">  </param>
        /// <returns> null:Toシンボルなし </returns>
        public CircuitSymbol GetToCircuitSymbol(Database db)
        {
            return null;
        }
    }

}
