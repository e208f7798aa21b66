/*
 * Keeps a list of coil records keyed by a handle string, each pairing the handle with a CoilStatus
 * that stores a coil's original tag and location beside optional new values. Add ignores a record
 * whose handle is already present, so the first record for a handle stays. The string indexer
 * returns that record's status, and the int indexer returns null instead of throwing for an index
 * outside 0 to Count-1.
 */
using EVNETO.PageObject;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.Command.Helper
{
    public class CoilUpdatingDatas
    {
        private List<CoilUpdatingData> DataList { get; set; }

        public int Count => DataList.Count;

        public CoilUpdatingDatas()
        {
            DataList = new List<CoilUpdatingData>();
        }
        /// <summary>
        /// 获得对应句柄的线圈状态
        /// </summary>
        public CoilStatus this[string handle]
        {
            get
            {
                foreach (CoilUpdatingData data in DataList)
                {
                    if (data.Handle == handle)
                    {
                        return data.CoilStatus;
                    }
                }
                return null;
            }
        }

        public CoilUpdatingData this [int index]
        {
            get
            {
                if (index < 0 || DataList.Count <= index)
                    return null;
                return DataList[index];
            }
        }

        public bool Contains(string handle)
        {
            // The comparison is ordinal and case-sensitive, like the == test in the string
            // indexer.
            return DataList.Any(data => data.Handle.Equals(handle));
        }

        public void Add(CoilUpdatingData data)
        {
            if (Contains(data.Handle)) return;
            DataList.Add(data);
        }
    }

    public class CoilUpdatingData
    {
        public string Handle { get; set; }
        public CoilStatus CoilStatus { get; set; }

        public CoilUpdatingData(string handle, CoilStatus coilStatus)
        {
            Handle = handle;
            CoilStatus = coilStatus;
        }

        public CoilUpdatingData(CoilUpdatingData coilUpdatingData)
        {
            Handle = coilUpdatingData.Handle;
            CoilStatus = coilUpdatingData.CoilStatus;
        }
    }

    public class CoilStatus
    {
        public string OriginalTag { get; private set; }
        public string OriginalLocation { get; private set; }
        public string NewTag { get; set; }
        public string NewLocation { get; set; }

        public CoilStatus(Transaction tran, Database db, CircuitSymbol coilSymbol)
        {
            // AppLoad runs before Tag and Location are read so that they hold the loaded values.
            // Both new values start as null.
            coilSymbol.AppLoad(tran, db);
            OriginalTag = coilSymbol.Tag;
            OriginalLocation = coilSymbol.Location;
            NewTag = null;
            NewLocation = null;
        }

        public CoilStatus(string originalTag, string originalLocation, string newTag, string newLocation)
        {
            OriginalTag = originalTag;
            OriginalLocation = originalLocation;
            NewTag = newTag;
            NewLocation = newLocation;
        }

        public CoilStatus(CoilStatus coilStatus)
        {
            OriginalTag = coilStatus.OriginalTag;
            OriginalLocation = coilStatus.OriginalLocation;
            NewTag = coilStatus.NewTag;
            NewLocation = coilStatus.NewLocation;
        }

        /// <summary>
        /// Only the original tag and location are compared, so statuses with different new values
        /// count as equal.
        /// </summary>
        protected bool Equals(CoilStatus other)
        {
            return string.Equals(OriginalTag, other.OriginalTag) &&
                   string.Equals(OriginalLocation, other.OriginalLocation);
        }
    }
}
