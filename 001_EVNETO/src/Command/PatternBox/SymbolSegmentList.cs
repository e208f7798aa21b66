/*
 * Holds an integer ID paired with a display string, both set by the constructor and freely
 * settable afterwards, with no further logic.
 */
using System;

namespace EVNETO.Command.PatternBox
{
    public class SymbolSegmentList
    {
        private int _id;
        public int ID { get { return _id; } set { _id = value; } }

        private String _displayName;
        public String DisplayName { get { return _displayName; } set { _displayName = value; } }

        public SymbolSegmentList(int id, String displayName)
        {
            this.ID = id;
            this.DisplayName = displayName;
        }
    }
}
