/*
 * Wraps one ChangedSymbol comparison result as a row of a grid-style error list, where
 * System.ComponentModel attributes decide which properties are shown, their captions and that they
 * are read-only. Each subclass covers one report kind (parts, connections, terminal blocks, device
 * list and cable list) and adds the columns that kind needs. MoveTo opens the row's drawing page
 * and focuses its symbol. Apply passes the symbol and that kind's report categories to
 * ReportUpdator.UpdateReport, then regenerates the active document. Connection and terminal-block
 * rows store their own status instead of reading it from the symbol.
 */
using EVNETO.Common.Page;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVNETO.DBManager
{
	/// <summary>
	/// ErrorBox1項目
	/// </summary>
	internal class ErrorBoxItem
	{
		/// <summary>
		/// フォルダXMLファイルのパス
		/// </summary>
		[Browsable( false )]
		public string DBPath
		{
			get
			{
				// Every symbol-backed property falls back to null when the row was built without a
				// symbol. The exceptions are the page id, which falls back to 0, and the status,
				// which falls back to None.
				if ( Symbol != null ) return Symbol.DBPath;
				return null;
			}
		}

		/// <summary>
		/// ページノードID
		/// </summary>
		[Browsable( false )]
		public long PageNodeId
		{
			get
			{
				if ( Symbol != null ) return Symbol.PageNodeId;
				return 0;
			}
		}

		/// <summary>
		/// ハンドル
		/// </summary>
		[Browsable( false )]
		public string Handle
		{
			get
			{
				if ( Symbol != null ) return Symbol.Handle;
				return null;
			}
		}

		/// <summary>
		/// ページ名
		/// </summary>
		[Browsable( true )]
		[ReadOnly( true )]
		[DisplayName( "ページ" )]
		public string Page
		{
			get
			{
				if ( Symbol != null ) return Symbol.PageName;
				return null;
			}
		}

		/// <summary>
		/// ロケーション
		/// </summary>
		[Browsable( true )]
		[ReadOnly( true )]
		[DisplayName( "ロケーション" )]
		public string Location
		{
			get
			{
				if ( Symbol != null ) return Symbol.Location;
				return null;
			}
		}

		/// <summary>
		/// 比較結果
		/// </summary>
		[Browsable( false )]
		internal virtual ObjectDiff.eState Status
		{
			// The base status mirrors the comparison state of the symbol.
			get
			{
				if ( Symbol != null ) return Symbol.Status;
				return ObjectDiff.eState.None;
			}
			// Assignments are discarded here; only ErrorBoxItemConnection and ErrorBoxItemTerminal
			// override Status so that assigned values are kept.
			set
			{
			}
		}

		/// <summary>
		/// 表示文字列
		/// </summary>
		[Browsable( true )]
		[ReadOnly( true )]
		[DisplayName( "内容" )]
		public string StatusString
		{
			get
			{
				// Modified, Added and Deleted map to their display text. For None or any other
				// state the result is null, not empty, because TryGetValue overwrites res with the
				// default when the key is missing.
				var res = string.Empty;
				DictStatusString.TryGetValue( Status, out res );
				return res;
			}
		}

		/// <summary>
		/// 文字列表示的連想配列
		/// </summary>
		[Browsable( false )]
		private static readonly Dictionary<ObjectDiff.eState, string> DictStatusString =
				new Dictionary<ObjectDiff.eState, string>()
				{
					{ObjectDiff.eState.Modified, "変更"},
					{ObjectDiff.eState.Added, "追加"},
					{ObjectDiff.eState.Deleted, "削除"},
				};

		/// <summary>
		/// 変更対象オブジェクトの情報
		/// </summary>
		[Browsable( false )]
		public ChangedSymbol Symbol { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sym">比較結果クラス</param>
		protected ErrorBoxItem( ChangedSymbol sym )
		{
			// The constructor is protected, so rows are created only through the subclasses, each
			// of which passes its symbol here; Symbol cannot be replaced from outside the class
			// afterwards.
			Symbol = sym;
		}

		/// <summary>
		/// 図面を開きアクティブにする。
		/// </summary>
		public void MoveTo()
		{
			// Without a symbol the lookup uses a null path and page id 0.
			var dbPath = DBPath;
			var pageNodeId = PageNodeId;

			var pn = EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.GetPage( dbPath, pageNodeId );
			// If the project tree finds no such page, nothing is opened or focused.
			if ( pn == null ) return;
			pn.Open();

			// The page is opened first, and then the symbol with this row's handle is focused on
			// that page.
			var tool = new CrossPageTools();
			tool.FocusPageSymbol( pageNodeId, this.Handle );
		}

		/// <summary>
		/// 変更を適用する
		/// </summary>
		/// <returns></returns>
		public virtual bool Apply()
		{
			// The base row applies nothing and reports false; every subclass here overrides it to
			// update its reports and return true.
			return false;
		}

		/// <summary>
		/// 描画更新
		/// </summary>
		protected void RegenActiveDocument()
		{
			// Regeneration is skipped when no document is active, and Apply still returns true.
			var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			if ( doc != null )
			{
				doc.Editor.Regen();
			}
		}
	}

	/// <summary>
	/// ErrorBox1項目（部品の差分）
	/// </summary>
	internal class ErrorBoxItemParts : ErrorBoxItem
	{
		/// <summary>
		/// 器具番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "器具番号" )]
		public string Tag
		{
			get
			{
				if ( Symbol != null ) return Symbol.Tag;
				return null;
			}
		}

		/// <summary>
		/// 型番
		/// </summary>
		[Browsable( true )]
		[DisplayName( "型番" )]
		public string CatalogNo
		{
			get
			{
				if ( Symbol != null ) return Symbol.CatalogNo;
				return null;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sym">比較結果</param>
		public ErrorBoxItemParts( ChangedSymbol sym ) : base( sym )
		{

		}

		/// <summary>
		/// 変更を適用する
		/// </summary>
		/// <returns></returns>
		public override bool Apply()
		{
			// A parts difference refreshes two report categories, Buhin and BuhinShukei, in one
			// call.
			var cats = new List<EVNETO.ProjectObject.SheetAttribute.Category>()
			{ EVNETO.ProjectObject.SheetAttribute.Category.Buhin,
			  EVNETO.ProjectObject.SheetAttribute.Category.BuhinShukei };
			ReportUpdator.UpdateReport( Symbol, cats );

			// Apply returns true whenever UpdateReport returns without throwing; no result from it
			// is checked.
			RegenActiveDocument();

			return true;
		}
	}

	/// <summary>
	/// ErrorBox1項目（配線・端子の差分）
	/// </summary>
	internal class ErrorBoxItemConnection : ErrorBoxItem
	{
		//状態が「none」だと論理的に正しくない場合が多い
		//  配線・端子の差分は、そのままうまく通る場合と何らしかの処理が必要な場合がある
		//  実際に通るかどうかは変更を適用するしかない
		//  そのため、画面上では常に変更を適用するようにしておく。
		private ObjectDiff.eState _status;
		/// <summary>
		/// Unlike the base class, this status is held in the row itself and keeps the enum's
		/// default value until something assigns it.
		/// </summary>
		internal override ObjectDiff.eState Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <summary>
		/// 配線記号と端子番号
		/// </summary>
		private TerminalFromTo _fromTo;

		/// <summary>
		/// 配線記号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "From" )]
		public string From
		{
			get
			{
				// A missing pair or a missing From end shows as an empty cell rather than null.
				if ( _fromTo != null && _fromTo.From != null )
				{
					return _fromTo.From.WireNumber;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// 端子番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "端子" )]
		public string FromTerminal
		{
			get
			{
				// Index -1 marks an end without a terminal: Index 3 shows as "3", while -1 shows
				// as an empty cell.
				if ( _fromTo != null && _fromTo.From != null && _fromTo.From.Index != -1 )
				{
					return _fromTo.From.Index.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// 配線記号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "To" )]
		public string To
		{
			get
			{
				if ( _fromTo != null && _fromTo.To != null )
				{
					return _fromTo.To.WireNumber;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// 端子番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "端子" )]
		public string ToTerminal
		{
			get
			{
				if ( _fromTo != null && _fromTo.To != null && _fromTo.To.Index != -1 )
				{
					return _fromTo.To.Index.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sym">比較情報</param>
		/// <param name="fromTo">配線記号、端子情報</param>
		public ErrorBoxItemConnection( ChangedSymbol sym, TerminalFromTo fromTo ) : base( sym )
		{
			// The pair is kept by reference, so later Set calls on it show up in the From, To and
			// terminal columns.
			_fromTo = fromTo;
		}

		/// <summary>
		/// 変更を適用する
		/// </summary>
		/// <returns></returns>
		public override bool Apply()
		{
			// Connection differences refresh only the NetList category.
			var cats = new List<EVNETO.ProjectObject.SheetAttribute.Category>()
			{ EVNETO.ProjectObject.SheetAttribute.Category.NetList };
			ReportUpdator.UpdateReport( Symbol, cats );

			RegenActiveDocument();

			return true;
		}
	}

	/// <summary>
	/// ErrorBox1項目（端子台の差分）
	/// </summary>
	internal class ErrorBoxItemTerminal : ErrorBoxItem
	{
		//状態が「none」だと論理的に正しくない場合が多い
		//  端子台の差分は、そのままうまく通る場合と何らしかの処理が必要な場合がある
		//  実際に通るかどうかは変更を適用するしかない
		//  そのため、画面上では常に変更を適用するようにしておく。
		private ObjectDiff.eState _status;
		/// <summary>
		/// Same stored status as the connection row, so the shown status depends on what was
		/// assigned, not on the symbol.
		/// </summary>
		internal override ObjectDiff.eState Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <summary>
		/// 配線記号と端子番号
		/// </summary>
		private TerminalFromTo _fromTo;

		/// <summary>
		/// 器具番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "器具番号" )]
		public string Tag
		{
			get
			{
				if ( Symbol != null ) return Symbol.Tag;
				return null;
			}
		}

		/// <summary>
		/// From配線記号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "From" )]
		public string From
		{
			get
			{
				if ( _fromTo != null && _fromTo.From != null )
				{
					return _fromTo.From.WireNumber;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// From端子番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "端子" )]
		public string FromTerminal
		{
			get
			{
				// As in the connection row, terminal index -1 is shown as an empty cell.
				if ( _fromTo != null && _fromTo.From != null && _fromTo.From.Index != -1 )
				{
					return _fromTo.From.Index.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// To配線記号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "To" )]
		public string To
		{
			get
			{
				if ( _fromTo != null && _fromTo.To != null )
				{
					return _fromTo.To.WireNumber;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// To端子番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "端子" )]
		public string ToTerminal
		{
			get
			{
				if ( _fromTo != null && _fromTo.To != null && _fromTo.To.Index != -1 )
				{
					return _fromTo.To.Index.ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sym">比較情報</param>
		/// <param name="fromTo">配線記号、端子情報</param>
		public ErrorBoxItemTerminal( ChangedSymbol sym, TerminalFromTo fromTo ) : base( sym )
		{
			_fromTo = fromTo;
		}

		/// <summary>
		/// 変更を適用する
		/// </summary>
		/// <returns></returns>
		public override bool Apply()
		{
			// Terminal-block differences refresh only the Tanshidai category.
			var cats = new List<EVNETO.ProjectObject.SheetAttribute.Category>()
			{ EVNETO.ProjectObject.SheetAttribute.Category.Tanshidai };
			ReportUpdator.UpdateReport( Symbol, cats );

			RegenActiveDocument();

			return true;
		}
	}

	/// <summary>
	/// ErrorBox1項目（機器一覧表の差分）
	/// </summary>
	internal class ErrorBoxItemDevice : ErrorBoxItem
	{
		/// <summary>
		/// 器具番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "器具番号" )]
		public string Tag
		{
			get
			{
				if ( Symbol != null ) return Symbol.Tag;
				return null;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sym">比較情報</param>
		public ErrorBoxItemDevice( ChangedSymbol sym ) : base( sym )
		{
		}

		/// <summary>
		/// 変更を適用する
		/// </summary>
		/// <returns></returns>
		public override bool Apply()
		{
			// Device list differences refresh only DeviceList, and like the other subclasses the
			// result is always true.
			var cats = new List<EVNETO.ProjectObject.SheetAttribute.Category>()
			{ EVNETO.ProjectObject.SheetAttribute.Category.DeviceList };
			ReportUpdator.UpdateReport( Symbol, cats );

			RegenActiveDocument();

			return true;
		}
	}

	/// <summary>
	/// ErrorBox1項目（ケーブル一覧表の差分）
	/// </summary>
	internal class ErrorBoxItemCable : ErrorBoxItem
	{
		/// <summary>
		/// 器具番号
		/// </summary>
		[Browsable( true )]
		[DisplayName( "器具番号" )]
		public string Tag
		{
			get
			{
				if ( Symbol != null ) return Symbol.Tag;
				return null;
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="sym">比較情報</param>
		public ErrorBoxItemCable( ChangedSymbol sym ) : base( sym )
		{
		}

		/// <summary>
		/// 変更を適用する
		/// </summary>
		/// <returns></returns>
		public override bool Apply()
		{
			// Cable list differences refresh only CableList.
			var cats = new List<EVNETO.ProjectObject.SheetAttribute.Category>()
			{ EVNETO.ProjectObject.SheetAttribute.Category.CableList };
			ReportUpdator.UpdateReport( Symbol, cats );

			RegenActiveDocument();

			return true;
		}
	}
}
