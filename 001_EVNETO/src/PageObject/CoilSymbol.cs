/*
 * Circuit symbol type whose two constructors, by handle or by object id, pass the page node id to
 * CircuitSymbol and then run an empty initialisation step.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Utility;

namespace EVNETO.PageObject
{
    public class CoilSymbol : CircuitSymbol
    {
        public CoilSymbol(string handle, long pageNodeId) : base(handle, pageNodeId)
        {
            InitCoilSymbol();
        }

        public CoilSymbol(ObjectId objId, long pageNodeId) : base(objId, pageNodeId)
        {
            InitCoilSymbol();
        }

        private void InitCoilSymbol()
        { }
    }
}
