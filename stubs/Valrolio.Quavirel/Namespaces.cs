// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): namespaces that the plug-in imports but takes no type from; each holds an empty internal placeholder so that `using` finds it.
namespace Valrolio.Geometry
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.Symbol
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.Data
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.Customization
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.Configuration
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.ExtendedApplicationServices
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.DatabaseServices.TableGrid
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.DatabaseServices.Filters
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.Internal.DatabaseServices
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.DXF.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Valrolio.Quavirel.Publishing
{
    internal static class NamespacePlaceholder
    {
    }
}
