/*
 * Plain data holder for a named entry with its own id, a base id and a list of strings.
 */
#nullable disable
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;
using Service = Valrolio.Quavirel.ApplicationServices;
using DatabaseServices = Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.Common.Attribute
{
    public class AttributeInfo
    {
        public long InfoID { get; set; }
        public long BaseID { get; set; } 
        public string InfoName { get; set; }
        public List<string> InfoList { get; set; }

        public AttributeInfo()
        {
            // Both ids start at -1 and the list starts empty, never null, so callers can add to it
            // at once.
            InfoID = -1;
            BaseID = -1;
            InfoName = string.Empty;
            InfoList = new List<string>();
        }
    }
}
