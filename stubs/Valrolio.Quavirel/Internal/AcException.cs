// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Internal.AcException, imported with `using static` but with no member used.
namespace Valrolio.Quavirel.Internal
{
    /// <summary>
    /// Imported by the plug-in with <c>using static</c>; none of its members is used.
    /// </summary>
    public static class AcException
    {
    }
}
