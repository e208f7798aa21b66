/*
 * Four directions; default(Direction) is Top because it has value 0.
 */
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    public enum Direction
    {
        Top,
        Bottom,  
        Right, 
        Left    
    }
}
