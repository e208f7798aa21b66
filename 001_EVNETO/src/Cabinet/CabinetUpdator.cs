/*
 * Declares an internal class in the Cabinet namespace that has no members yet.
 */
namespace EVNETO.Cabinet
{
    internal class CabinetUpdator
    {
    }
}
