using System;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// None is value 0, so default(LocationInOut) is None.
    /// The integer values are stored and read back through ToValue and ToEnum, so the existing
    /// numbers must not change.
    /// </summary>
    public enum LocationInOut
    {
        None = 0,
        ///<summary>外部 IN,SPOT用</summary>
        Left = 1,
        ///<summary>外部 OUT,SPOT用</summary>
        Right = 2,
        ///<summary>分岐 FORK TYPE</summary>
        Upper = 3,
        ///<summary>分岐 FORK TYPE</summary>
        Lower = 4,
        ///<summary>内部 IN</summary>
        Low = 5,
        ///<summary>内部 OUT</summary>
        High = 6,
        ///<summary>分岐 T TYPE</summary>
        T = 7,
        In = Left,
        Out = Right,
    }

    internal static class LocationInOutExt
    {
        public static int ToValue(this LocationInOut loc)
        {
            return (int)loc;
        }

        /// <summary>
        /// Integers that are not defined in the enum come back as None instead of an undefined enum
        /// value.
        /// </summary>
        public static LocationInOut ToEnum(int value)
        {
            if (Enum.IsDefined(typeof(LocationInOut), value) == false)
            {
                return LocationInOut.None;
            }
            return (LocationInOut)value;
        }
    }
}
