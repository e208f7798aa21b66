/*
 * Base for form row builders. Subclasses create entities in Create and pass their ids to
 * SetFormSymbol, which follows the constructor flag: it either tags each id with ReportCloneSymbol
 * data and records it in AryCloneId, or records it untagged in AryTitleId.
 */
namespace EVNETO.PageObject
{
	using EVNETO.Common.Attribute;
	using Valrolio.Quavirel.DatabaseServices;
	using System.Collections.Generic;

	// 行追加
	public abstract class ReportFormRow
	{
		protected bool _isFormSymbol;

		protected ReportFormRow(bool isSymbol)
		{
			_isFormSymbol = isSymbol;
		}
		public abstract void Create(Transaction tr, Database db);

		public List<ObjectId> AryCloneId = new List<ObjectId>();
		public List<ObjectId> AryTitleId = new List<ObjectId>();

		protected void SetFormSymbol(Transaction tr, Database db, ObjectId id)
		{
			List<ObjectId> ids = new List<ObjectId>();
			ids.Add(id);
			SetFormSymbol(tr, db, ids);
		}
		protected void SetFormSymbol(Transaction tr, Database db, List<ObjectId> ids)
		{
			if (_isFormSymbol) {
				foreach (var id in ids) {
					ReportCloneSymbol cloneSymbol = new ReportCloneSymbol(id);
					cloneSymbol.AppSave(tr, db);
				}

				AryCloneId.AddRange(ids);
			} else {
				AryTitleId.AddRange(ids);
			}
		}
	}
}
