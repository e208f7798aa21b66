/*
 * Four page traversal orders, each naming a start corner and an end corner.
 */
namespace EVNETO.PageObject
{
    public enum OrderInPage
    {
        LeftTop_RightBottom,
        LeftBottom_RightTop,
        RightTop_LeftBottom,
        RightBottom_LeftTop
    }
}
