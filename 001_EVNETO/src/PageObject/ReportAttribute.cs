/*
 * Extends the attribute field with a column width that defaults to 10.
 */
namespace EVNETO.PageObject {
  using EVNETO.Common.Attribute;

  public class ReportAttribute :AttributeField {
    public double ColumnWidth = 10;
  }

 }
