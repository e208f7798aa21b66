/*
 * Bundles the page symbol records that share one tag and location number and gives them a label.
 * The list passed in is kept by reference, so Count and GetRecords reflect any later change the
 * caller makes to it.
 */
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Symbol;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using System.Collections.Generic;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 機器配置シンボルの組 (ex. 3P MC & 3A TH)
    /// </summary>
    public class PageSymbolDeviceGroup
    {
        readonly IList<PageSymbolRecord> _symbolRecords;

        public string Tag { get; private set; }
        public string LocationNo { get; private set; }

        public int Count { get { return _symbolRecords.Count; } }

        public PageSymbolDeviceGroup(IList<PageSymbolRecord> records, string tag, string location)
        {
            this.Tag = tag;
            this.LocationNo = location;
            this._symbolRecords = records;
        }

        public string GetGroupLabel()
        {
            // Tag "MC1" and location "P1" give "(Tag,Loc)=(MC1,P1)"; a null part prints as empty.
            return string.Format("(Tag,Loc)=({0},{1})", this.Tag, this.LocationNo);
        }

        public IEnumerable<PageSymbolRecord> GetRecords()
        {
            return _symbolRecords;
        }
    }
}
