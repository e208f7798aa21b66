using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// None is value 0, so default(LocationInOut) is None.
    /// </summary>
    public enum LocationInOut
    {
        None,
        In,
        Out,
    }
}
