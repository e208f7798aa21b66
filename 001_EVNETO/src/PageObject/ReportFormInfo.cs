/*
 * Holds a form's report attributes, a lookup of attribute fields by string key, and the sheet
 * category and direction.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Common.Attribute;
	using EVNETO.ProjectObject;
using System.Collections.Generic;

	public class ReportFormInfo
	{
		public List<ReportAttribute> AryAttr = new List<ReportAttribute>();
		public Dictionary<string, AttributeField> AttInfo = new Dictionary<string, AttributeField>();
		public SheetAttribute.Category CategoryType;
		public SheetAttribute.Direction Direction;
	}
}
