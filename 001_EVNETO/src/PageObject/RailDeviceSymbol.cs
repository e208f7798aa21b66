/*
 * A rail device symbol with no members of its own. Both constructors pass the handle or object id
 * and the page node id to ResizableDeviceSymbol.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.ApplicationServices;

namespace EVNETO.PageObject
{
    public class RailDeviceSymbol : ResizableDeviceSymbol
    {
        public RailDeviceSymbol(string handle, long pageNodeId) : base(handle, pageNodeId)
        {
        }

        public RailDeviceSymbol(ObjectId objId, long pageNodeId) : base(objId, pageNodeId)
        {
        }
    }
}
