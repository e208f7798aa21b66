// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): not the host, a plain replacement that lets the plug-in run.
namespace Valrolio.Quavirel
{
}
