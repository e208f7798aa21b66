/*
 * Holds one report's output conditions: a category, an output path, lists of locations, tags,
 * symbol rows and page ids, an options flag, and Number and Index. They are keyed by the report
 * entity's page id and handle. The same data goes both ways through two stores: drawing extended
 * data under the ReportCondition application name (ToResultBuffer, and FromObject or FromObjectId
 * through ParseResultBuffer) and a nine-column database row (AsItemArray and FromDataRow). Editing
 * methods prune the lists, and IsMatchCondition decides whether a changed symbol falls under these
 * conditions.
 */
using EVNETO.Common.Page;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.DBManager
{
	public class ReportXData
	{
		#region メンバ

		/// <summary>
		/// Number and Index keep -1 when the source holds no value for them, as with FromDataRow or
		/// extended data without the trailing integers.
		/// </summary>
		private const int defaultNumber = -1;

		private const int defaultIndex = -1;
		public const string XDataName = "ReportCondition";
		public ProjectObject.SheetAttribute.Category Category { get; private set; }
		public IEnumerable<long> PageIds { get { return _pageIds; } }
		public IEnumerable<string> Locations { get { return _locations; } }
		public IEnumerable<string> Tags { get { return _tags; } }
		public IEnumerable<ReportRowHandle> Symbols { get { return _symbols; } }
		public string OutputPath { get; private set; } = string.Empty;
		public IJEObjId ReportHandle { get; private set; }
		public bool IncOptions { get; set; }
		public int Number { get; set; } = defaultNumber;
		public int Index { get; set; } = defaultIndex;
		/// <summary>
		/// ReportHandle stays null when GetPageHandlePair cannot resolve a page node, and that
		/// marks the object invalid.
		/// </summary>
		public bool IsValid { get { return ReportHandle != null; } }

		/// <summary>
		/// List of <see cref="long"/>
		/// </summary>
		private List<long> _pageIds = new List<long>();

		/// <summary>
		/// List of <see cref="string"/>
		/// </summary>
		private List<string> _locations = new List<string>();

		/// <summary>
		/// List of <see cref="string"/>
		/// </summary>
		private List<string> _tags = new List<string>();

		/// <summary>
		/// List of <see cref="ReportRowHandle"/>
		/// </summary>
		private List<ReportRowHandle> _symbols = new List<ReportRowHandle>();

		#endregion


		#region コンストラクタ

		/// <summary>
		/// Used by FromDataRow and ParseResultBuffer, which fill the fields directly.
		/// </summary>
		private ReportXData()
		{ }

		/// <summary>
		/// The report handle is resolved from idReport's database through the project tree, so it
		/// may be null; a null OutputPath is stored as empty.
		/// </summary>
		public ReportXData(Valrolio.Quavirel.DatabaseServices.ObjectId idReport, PageObject.OutputInfo info, IEnumerable<ReportRowHandle> items, IEnumerable<long> pageIds, int number, int index)
		{
			ReportHandle = GetPageHandlePair(idReport);
			Category = info.TypeCategory;
			OutputPath = info.OutputPath ?? string.Empty;
			_locations.AddRange(info.Locations);
			_tags.AddRange(info.Tags);
			_pageIds.AddRange(pageIds);
			_symbols.AddRange(items);
			IncOptions = info.IncludeOptions;
			Number = number;
			Index = index;
		}

		#endregion //コンストラクタ


		#region メソッド

		/// <summary>
		/// Indexes out of range are ignored instead of throwing.
		/// </summary>
		public void RemoveSymbolAt(int index)
		{
			if ((index < 0) || (index >= _symbols.Count))
				return;
			_symbols.RemoveAt(index);
		}

		/// <summary>
		/// 一覧から指定したコンポーネントを削除する
		/// </summary>
		/// <param name="sym"></param>
		public void RemoveSymbol(IJEObjId sym)
		{
			//コンポーネント配列から削除
			_symbols.RemoveAll(x => ((x.Handle == sym.Handle) && (x.PageNodeId == sym.PageNodeId)));
		}

		public void ClearSymbols()
		{
			_symbols.Clear();
		}

		/// <summary>
		/// 一覧から指定したコンポーネントと行Indexを削除する
		/// </summary>
		/// <param name="sym"></param>
		/// <param name="rowIndex"></param>
		public void RemoveSymbol(IJEObjId sym, int rowIndex)
		{
			//コンポーネント配列から削除
			_symbols.RemoveAll(x => ((x.Handle == sym.Handle) && (x.PageNodeId == sym.PageNodeId) && (x.RowIndex == rowIndex)));
		}

		/// <summary>
		/// Duplicates are not checked, so the same symbol and row can be added twice.
		/// </summary>
		public void AddSymbol(IJEObjId sym, int rowIdx)
		{
			_symbols.Add(new ReportRowHandle(sym, rowIdx));
		}

		/// <summary>
		/// Matches on handle and page id only and ignores the row index, like the one-argument
		/// RemoveSymbol, which removes every row of that symbol.
		/// </summary>
		public bool HasSymbol(IJEObjId sym)
		{
			return _symbols.Any(x => ((x.Handle == sym.Handle) && (x.PageNodeId == sym.PageNodeId)));
		}

		/// <summary>
		/// List.Remove drops only the first occurrence, whereas RemovePageIds removes every
		/// occurrence of each given id.
		/// </summary>
		public void RemovePageId(long pageId)
		{
			_pageIds.Remove(pageId);
		}

		public void RemovePageIds(IEnumerable<long> pageIds)
		{
			_pageIds.RemoveAll(x => pageIds.Contains(x));
		}

		/// <summary>
		/// The comparison is exact and case-sensitive, unlike the case-insensitive matching in
		/// IsMatchCondition.
		/// </summary>
		public void RemoveLocation(string location)
		{
			_locations.Remove(location);
		}

		/// <summary>
		/// The symbol's page must be among PageIds. After that, the Tanshidai category needs both
		/// tag and location to match, DeviceList matches on location or on the symbol being listed,
		/// and every other category matches on location alone, all ignoring case.
		/// </summary>
		internal bool IsMatchCondition(ChangedSymbol sym)
		{
			if (!PageIds.Contains(sym.PageNodeId))
				return false;

			if (Category == ProjectObject.SheetAttribute.Category.Tanshidai)
			{
				if (Tags.Any(x => string.Compare(x, sym.Tag, true) == 0) && Locations.Any(x => string.Compare(x, sym.Location, true) == 0))
				{
					return true;
				}
			}
			else if (Category == ProjectObject.SheetAttribute.Category.DeviceList)
			{
				// A null location is compared as empty, so a stored location of "" can match it.
				string itemLocation = sym.Location;
				if (itemLocation is null)
					itemLocation = string.Empty;

				return Locations.Any(x => string.Compare(x, itemLocation, true) == 0) || HasSymbol(sym);
			}
			else if (Locations.Any(x => string.Compare(x, sym.Location, true) == 0))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null for an invalid id or one without a database; otherwise the project tree
		/// maps the drawing database to its page node.
		/// </summary>
		private static ProjectObject.PageNode GetPageNode(Valrolio.Quavirel.DatabaseServices.ObjectId id)
		{
			EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info("GetPageNode");
			if (!id.IsValid || (id.Database == null))
				return null;

			//ページチェック
			return EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.GetPageNode(id.Database);
		}

		/// <summary>
		/// Pairs the page node's id with the entity handle as a string, or logs and returns null if
		/// no page node is found.
		/// </summary>
		private static IJEObjId GetPageHandlePair(Valrolio.Quavirel.DatabaseServices.ObjectId id)
		{
			EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Info("GetPageHandlePair");

			var _pageNode = GetPageNode(id);
			if (_pageNode is null)
			{
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error("Failed to get PageNode.");
				return null;//無視：読み飛ばし
			}

			//ページノードのID
			//ハンドル
			return new IJEObjId(_pageNode.Id.Id, id.Handle.ToString());
		}

		/// <summary>
		/// Writes, in this order: the application name, the category as Int32, the output path,
		/// then four "{ … }" control-string groups holding locations, tags, symbol strings and page
		/// ids as text, then IncOptions as 1 or 0, Number and Index as Int32. ParseResultBuffer
		/// depends on this exact order.
		/// </summary>
		public Valrolio.Quavirel.DatabaseServices.ResultBuffer ToResultBuffer(Valrolio.Quavirel.DatabaseServices.Database db)
		{
			//拡張データタイプ登録
			EVNETO.Common.Utility.XDataUtility.RegAppName(db, XDataName);

			//拡張データ連結
			var _rb = new Valrolio.Quavirel.DatabaseServices.ResultBuffer();

			try
			{
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataRegAppName, XDataName);
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataInteger32, (int)Category);
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString, OutputPath);
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "{");

				foreach (var x in Locations)
				{
					EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString, x);
				}

				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "}");
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "{");

				foreach (var x in Tags)
				{
					EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString, x);
				}

				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "}");
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "{");

				foreach (var x in Symbols)
				{
					EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString, x.ToString());
				}

				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "}");
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "{");

				foreach (var x in PageIds)
				{
					EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString, x.ToString());
				}

				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataControlString, "}");

				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataInteger32, IncOptions ? 1 : 0);
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataInteger32, Number);
				EVNETO.Common.Utility.XDataUtility.Add(_rb, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataInteger32, Index);
			}
			catch (Exception ex)
			{
				// A failure part way through is logged, and the partly filled buffer is still
				// returned.
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Error("アイドル時の差分検出処理エラー", ex);
			}

			return _rb;
		}

		/// <summary>
		/// Opens the entity read-only inside a short transaction and parses it before the
		/// transaction is disposed; an invalid id or one without a database returns null.
		/// </summary>
		public static ReportXData FromObjectId(Valrolio.Quavirel.DatabaseServices.ObjectId id)
		{
			if (!id.IsValid || (id.Database == null))
				return null;

			var _db = id.Database;
			using (var _tr = id.Database.TransactionManager.StartTransaction())
			{
				var _ent = _tr.GetObject(id, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead, false, true) as Valrolio.Quavirel.DatabaseServices.Entity;
				return FromObject(_ent);
			}
		}

		/// <summary>
		/// The report handle is not stored in the extended data but rebuilt from the entity's own
		/// ObjectId, so it may be null if the page lookup fails.
		/// </summary>
		public static ReportXData FromObject(Valrolio.Quavirel.DatabaseServices.Entity ent)
		{
			if (ent == null)
				return null;
			
			var _rb = ent.GetXDataForApplication(XDataName);
			var _data = ParseResultBuffer(_rb);
			if (_data != null)
			{
				_data.ReportHandle = GetPageHandlePair(ent.ObjectId);
			}

			return _data;
		}

		/// <summary>
		/// Reads the nine columns in the order AsItemArray writes them. Number and Index are not in
		/// the row and stay -1. Any failure in reading or JSON parsing yields null.
		/// </summary>
		public static ReportXData FromDataRow(DataRow r)
		{
			if (r == null)
				return null;

			ReportXData _data = null;
			try
			{
				//0:ページID
				//1:ハンドル
				//2:出力対象
				//3:出力先
				//4:位置記号リスト JSON
				//5:タグNoリスト JSON
				//6:部品リスト
				//7:図面IDリスト JSON
				//8:オプション

				long _id = r.Field<long>(0);
				var _handle = r.Field<string>(1);
				long _category = r.Field<long>(2);
				var _path = r.Field<string>(3);
				var _location = r.Field<string>(4);
				var _tag = r.Field<string>(5);
				var _symbol = r.Field<string>(6);
				var _page = r.Field<string>(7);
				// Column 8 is optional: if it is missing, DBNull or not a boxed long, the inner
				// catch leaves the option at 0.
				long _opt = 0;
				try
				{
					var _obj = r[8];
					if (_obj != null && _obj != System.DBNull.Value)
						_opt = (long)_obj;
				}
				catch { }

				_data = new ReportXData();
				_data.ReportHandle = new EVNETO.Common.Page.IJEObjId(_id, _handle);
				_data.Category = (ProjectObject.SheetAttribute.Category)Enum.ToObject(typeof(ProjectObject.SheetAttribute.Category), _category);
				_data.OutputPath = _path;

				// A null JSON column leaves the matching list empty.
				if (_location != null)
				{
					var _locationList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(_location);
					_data._locations.AddRange(_locationList);
				}

				if (_tag != null)
				{
					var _tagList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(_tag);
					_data._tags.AddRange(_tagList);
				}

				if (_symbol != null)
				{
					var _symbolList = ReportRowHandle.ParseDBString(_symbol);
					_data._symbols.AddRange(_symbolList);
				}

				if (_page != null)
				{
					var _pageList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<long>>(_page);
					_data._pageIds.AddRange(_pageList);
				}

				_data.IncOptions = (_opt == 1);
			}
			catch
			{
				_data = null;
			}

			//オブジェクト生成
			return _data;
		}

		/// <summary>
		/// Column order must match what FromDataRow reads. It needs a non-null ReportHandle, so
		/// check IsValid first. Number and Index are not included.
		/// </summary>
		public object[] AsItemArray()
		{
			return new object[]
			{
				ReportHandle.PageNodeId,//凡例のページID
				ReportHandle.Handle,//凡例図DWGのハンドル
				(int)Category,//ダイジェスト区分
				OutputPath,//出力先
				Newtonsoft.Json.JsonConvert.SerializeObject(Locations),//位置記号リスト JSON
				Newtonsoft.Json.JsonConvert.SerializeObject(Tags),//タグNoリスト JSON
				ReportRowHandle.ToDBString(Symbols),//部品リスト JSON
				Newtonsoft.Json.JsonConvert.SerializeObject(PageIds),//図面IDリスト JSON
				(IncOptions ? 1 : 0)//選択内容 オプション 1:出力する
			};
		}

		/// <summary>
		/// DXF用拡張属性から取得する
		/// </summary>
		/// <param name="rb"></param>
		/// <returns></returns>
		private static ReportXData ParseResultBuffer(Valrolio.Quavirel.DatabaseServices.ResultBuffer rb)
		{
			// Null or empty buffers return null, and so does any exception, such as from a buffer
			// with fewer than three entries.
			if (rb == null)
				return null;

			var _rbAry = rb.AsArray();
			if (_rbAry.Length == 0)
				return null;

			var _data = new ReportXData();
			try
			{
				//凡例区分
				_data.Category = (ProjectObject.SheetAttribute.Category)Enum.ToObject(typeof(ProjectObject.SheetAttribute.Category), EVNETO.Common.Utility.XDataUtility.GetXDataValue(_rbAry[1], 0));
				//出力先
				_data.OutputPath = EVNETO.Common.Utility.XDataUtility.GetXDataValue(_rbAry[2], string.Empty);

				List<string> _list = null;
				var _symbolList = new List<string>();
				var _pageList = new List<string>();

				// From index 3, each opening control string (DXF group 1002 "{") moves the target
				// to the next list in write order: locations, tags, symbols, pages. Each ASCII
				// string (group 1000) is appended to the current target. Strings before the first
				// "{" are ignored, and later groups stay on the page list.
				for (int i = 3; i < _rbAry.Length; i++)
				{
					if ((_rbAry[i].TypeCode == 1002) && (_rbAry[i].Value.ToString() == "{"))
					{
						//制御文字が入るので次のリストに移行する
						if (_list == null)
							_list = _data._locations;
						else if (_list == _data._locations)
							_list = _data._tags;
						else if (_list == _data._tags)
							_list = _symbolList;
						else if (_list == _symbolList)
							_list = _pageList;
					}

					if ((_list != null) && (_rbAry[i].TypeCode == 1000))
					{
						_list.Add(EVNETO.Common.Utility.XDataUtility.GetXDataValue(_rbAry[i], string.Empty));
					}
				}

				var _customIndex = -1;
				// The last control string is the page group's closing brace, and up to three
				// values after it are IncOptions, Number and Index. For example, with all groups
				// empty, entries 3 to 10 are braces, the last is at 10, and entries 11, 12 and 13
				// supply the values; a buffer ending at 11 keeps Number and Index at -1.
				for (int i = _rbAry.Length - 1; i >= 0; i--)
				{
					if (_rbAry[i].TypeCode == 1002)//制御文字
					{
						_customIndex = i;
						break;
					}
				}

				for (int i = _customIndex + 1; i < _rbAry.Length; i++)
				{
					switch (i - _customIndex)
					{
						case 1:
							_data.IncOptions = EVNETO.Common.Utility.XDataUtility.GetXDataValue(_rbAry[i], 0) == 1;
							break;
						case 2:
							_data.Number = EVNETO.Common.Utility.XDataUtility.GetXDataValue(_rbAry[i], defaultNumber);
							break;
						case 3:
							_data.Index = EVNETO.Common.Utility.XDataUtility.GetXDataValue(_rbAry[i], defaultIndex);
							break;
					}
				}

				// Symbol and page strings are converted last. Entries for which FromString returns
				// null, and those that are not valid longs, are dropped.
				foreach (var s in _symbolList)
				{
					var _items = ReportRowHandle.FromString(s);
					if (_items != null)
						_data._symbols.Add(_items);
				}

				foreach (var s in _pageList)
				{
					if (long.TryParse(s, out long _value))
						_data._pageIds.Add(_value);
				}
			}
			catch
			{
				_data = null;
			}

			//オブジェクト生成
			return _data;
		}
		#endregion const function
	}
}
