/*
 * A duct device symbol with no members of its own. Both constructors forward to
 * ResizableDeviceSymbol, which does all sizing and hole drawing.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;

namespace EVNETO.PageObject
{
    public class DuctDeviceSymbol : ResizableDeviceSymbol
    {
        public DuctDeviceSymbol(string handle, long pageNodeId) : base(handle, pageNodeId)
        {
        }

        public DuctDeviceSymbol(ObjectId objId, long pageNodeId) : base(objId, pageNodeId)
        {
        }


    }
}
