/*
 * Compares a snapshot DataTable with a later one and sorts their rows, each wrapped as an
 * ObjectDiff, into added, erased and modified sets. The before table is fixed at construction.
 * GetDiff supplies the after table and fills the three result properties, which HasDiff and
 * AllDiff then read. SymbolTableDiff narrows which candidate rows count as modified by overriding
 * IsModified.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.DBManager
{
	class DBTableDiff
	{
		//before
		DataTable _before = null;
		public System.Data.DataTable OldTable
		{
			get { return _before; }
		}
		public IEnumerable<ObjectDiff> AddedObjects { get; protected set; }//追加
		public IEnumerable<ObjectDiff> ErasedObjects { get; protected set; }//削除
		public IEnumerable<ObjectDiff> ModifiedObjects { get; protected set; }//変更
		/// <summary>
		/// Null result lists count as empty, so this is false before GetDiff has filled them.
		/// </summary>
		public bool HasDiff
		{
			get
			{
				if ((this.AddedObjects != null && this.AddedObjects.Count() > 0) || (this.ErasedObjects != null && this.ErasedObjects.Count() > 0) || (this.ModifiedObjects != null && this.ModifiedObjects.Count() > 0))
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Builds a new list on each call, in the order added, erased, modified. All three lists
		/// must already be set by GetDiff.
		/// </summary>
		public IEnumerable<ObjectDiff> AllDiff
		{
			get
			{
				List<ObjectDiff> _allDiff = new List<ObjectDiff>();
				_allDiff.AddRange(this.AddedObjects);
				_allDiff.AddRange(this.ErasedObjects);
				_allDiff.AddRange(this.ModifiedObjects);

				return _allDiff;
			}
		}

		public DBTableDiff(DataTable before)
		{
			_before = before;
		}

		/// <summary>
		/// Returns false and leaves the results untouched when either table is null; otherwise it
		/// runs the comparison and returns true.
		/// </summary>
		public bool GetDiff(DataTable after)
		{
			if (_before == null || after == null)
				return false;

			CompareTable(_before, after);
			return true;
		}

		/// <summary>
		/// ２つのDBテーブルの差分を比較する
		/// </summary>
		/// <param name="before"></param>
		/// <param name="after"></param>
		private void CompareTable(DataTable before, DataTable after)
		{
			EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info("DBの差分検出開始");
			if (before == null || after == null)
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error((before == null ? "BeforeTable is null." : "") + (after == null ? "AfterTable is null." : ""));
				return;
			}

			//変更前のDBデータ List<ObjectDiff>
			var beforeObjects = before.AsEnumerable().Select(x => new ObjectDiff(x)).ToList();
			//変更後のDBデータ List<ObjectDiff>
			var afterObjects = after.AsEnumerable().Select(x => new ObjectDiff(x)).ToList();
			//削除分のDB行 List<ObjectDiff>
			var removeList = beforeObjects.Where(x => !afterObjects.Contains(x)).ToList();
			//追加分のDB行 List<ObjectDiff>
			var addList = afterObjects.Where(x => !beforeObjects.Contains(x)).ToList();
			//変更分データのDB行 List<ObjectDiff>
			var modified = new List<ObjectDiff>();
			// Rows are matched through ObjectDiff equality via Contains. An after row that is not
			// an addition and is not IsEqualItems with any before row becomes a modification
			// candidate.
			foreach (var afterObj in afterObjects)
			{
				if (!addList.Contains(afterObj))//追加ではないのに
				{
					//全く同じものがなくて
					var equalItem = beforeObjects.Any(b => b.IsEqualItems(afterObj));
					if (!equalItem)
					{
						if (beforeObjects.Contains(afterObj))
						{
							var idx = beforeObjects.IndexOf(afterObj);
							if (idx >= 0)
							{
								var beforeObj = beforeObjects[idx];
								// The matching before row is attached as original data, so
								// IsModified sees the old values beside the current ones.
								afterObj.SetOriginalData(beforeObj);
							}
						}
						//変更判定
						if (IsModified(afterObj))
						{
							modified.Add(afterObj);
						}
					}
				}
			}

			addList.ForEach(x => x.State = ObjectDiff.eState.Added);
			removeList.ForEach(x => x.State = ObjectDiff.eState.Deleted);
			modified.ForEach(x => x.State = ObjectDiff.eState.Modified);

			//差分を取る
			this.AddedObjects = addList;
			this.ErasedObjects = removeList;
			this.ModifiedObjects = modified;
			EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info("DBの差分検出終了");
		}

		/// <summary>
		/// The base version counts every candidate found by CompareTable as modified; subclasses
		/// can reject differences that should be ignored.
		/// </summary>
		protected virtual bool IsModified(ObjectDiff afterObj)
		{
			return true;
		}
	}

	/// <summary>
	/// 図面シンボルの差分用
	/// </summary>
	class SymbolTableDiff : DBTableDiff
	{
		public SymbolTableDiff(DataTable before) : base(before)
		{

		}
		/// <summary>
		/// A row whose only changed value is the Attributes field is re-checked with the
		/// XDATA.TABLEHANDLE key removed from both JSON dictionaries; for example, before
		/// {"A":"1","XDATA.TABLEHANDLE":"x"} and current {"A":"1"} both become {"A":"1"}. Any other
		/// pattern of changes counts as modified.
		/// </summary>
		protected override bool IsModified(ObjectDiff afterObj)
		{
			if (afterObj == null)
				return false;

			var _changedValueList = afterObj.Values.Where(v => v.HasChange);
			//変更対象値が１つの時、変更対象値が属性フィールドか確認
			if (_changedValueList.Count() == 1)
			{
				if (_changedValueList.First().Name == EVNETO.Common.IJEApp.ProjectDBDef.DWG_PageSymbol.Attributes.ToString())
				{
					var _attributeValue = _changedValueList.First();
					var _beforeAttribute = _attributeValue.Before.ToString();
					var _currentAttribute = _attributeValue.Current.ToString();
					try
					{
						var _beforeDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(_beforeAttribute);
						var _currentDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(_currentAttribute);

						//属性テーブルハンドルを削除 テーブルハンドル不足の正常な差分を見つけてしまったことがある
						_beforeDict.Remove("XDATA.TABLEHANDLE");
						_currentDict.Remove("XDATA.TABLEHANDLE");

						// The stripped JSON is written back into the value, so later readers of
						// Before and Current see the attributes without that key.
						_attributeValue.Before = Newtonsoft.Json.JsonConvert.SerializeObject(_beforeDict);
						_attributeValue.Current = Newtonsoft.Json.JsonConvert.SerializeObject(_currentDict);
						return _attributeValue.HasChange;
					}
					catch(Exception e)
					{
						// After logging, control falls through to return true, so attributes that
						// cannot be parsed count as a modification.
						EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error(e);
					}
				}
			}

			return true;
		}
	}
}
