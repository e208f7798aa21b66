/*
 * Interface for report editors: expose a DataTable, build one by parsing, and commit with a
 * success flag.
 */
using System.Data;

using Valrolio.Quavirel.DatabaseServices;

using EVNETO.Common;
using EVNETO.Common.Symbol;
using EVNETO.PageObject;


namespace EVNETO.Report
{
    public interface IReportEditor
    {
        DataTable Report { get; }
        DataTable Parse();
        bool Commit();
    }
}
