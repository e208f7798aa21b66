/*
 * Draws each added attribute as plain middle-centered text rather than as an attribute, and adds
 * the optional rectangle; because the row is not a form symbol, the ids go to AryTitleId.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Common.Utility;
	using Valrolio.Quavirel.DatabaseServices;

	// 行追加削除
	public class ReportFormText :ReportFormAttrLine
	{
		public ReportFormText() : base(false)
		{
		}

		public override void Create(Transaction tr, Database db)
		{
			foreach (var att in aryAttr) {
				ObjectId id = DwgInfoUtils.CreateText(tr, db, att.Position, att.TextString, AttachmentPoint.MiddleCenter);
				SetFormSymbol(tr, db, id);
			}

			CreateRect(tr, db);
		}
	}
}
