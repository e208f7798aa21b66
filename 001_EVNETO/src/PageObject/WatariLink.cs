using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// ジャンプ渡りリンク
    /// </summary>
    public class WatariLink : WireElementLink
    {
        /// <summary>
        /// Links two jump symbols; the From and To points are each symbol's first connection point.
        /// </summary>
        private readonly WatariSymbol _symbol1;
        private readonly WatariSymbol _symbol2;

        public WatariLink(WatariSymbol symbol1, WatariSymbol symbol2)
        {
            this._symbol1 = symbol1;
            this._symbol2 = symbol2;
        }

        /// <summary> Link欄分割指示 </summary>
        /// <returns> true;Link欄で分割 </returns>
        public bool IsDivided()
        {
            // Always true, so a jump link always splits the Link column, unlike
            // WireElementLinkImpl.
            return true;
        }

        /// <summary> Link index </summary>
        /// <returns> Link idx</returns>
        public int GetLinkIndex()
        {
            return 0;
        }

        /// <summary> From座標 </summary>
        /// <returns> From座標 </returns>
        public Point3d GetFromPoint()
        {
            return this._symbol1.GetConnectionPoint();
        }

        /// <summary> Fromシンボル </summary>
        /// <param name="db">  </param>
        /// <returns> null:Fromシンボルなし </returns>
        public CircuitSymbol GetFromCircuitSymbol(Database db)
        {
            // No circuit symbol is reported at either end of a jump link.
            return null;
        }

        /// <summary> To座標 </summary>
        /// <returns> To座標 </returns>
        public Point3d GetToPoint()
        {
            return this._symbol2.GetConnectionPoint();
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
