/*
 * Models a connection as a From end and a To end. Each end is a SymbolTerminal carrying a terminal
 * index (-1 for none), a wire number and a comparison state. Lists of these pairs are stored as
 * text. The pair lives in a Tuple that every Set call replaces whole instead of editing. Each pair
 * is written as six "|"-separated fields inside brackets, with empty fields for a missing end, and
 * parsing rebuilds only ends that have both an index and a state. The pair's overall state is the
 * From state unless that is None.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.DBManager
{
	/// <summary>
	/// シンボル・配線・端子情報
	/// </summary>
	internal class TerminalFromTo
	{
		/// <summary>
		/// FromTo情報
		/// </summary>
		private System.Tuple<SymbolTerminal, SymbolTerminal> Item;

		//変更検出
		//  ＤＢに定義するので、文字列変換も記載しておく

		/// <summary>
		/// 文字列形式での先頭を識別する記号
		/// </summary>
		private const string BracketS = "[";

		/// <summary>
		/// 文字列形式での終了を識別する記号
		/// </summary>
		private const string BracketE = "]";

		/// <summary>
		/// 区切り記号（文字列変換用）
		/// </summary>
		private const string Separator = "|";

		/// <summary>
		/// FromのSymbolTerminal
		/// </summary>
		public SymbolTerminal From { get { return Item.Item1; } }

		/// <summary>
		/// ToのSymbolTerminal
		/// </summary>
		public SymbolTerminal To { get { return Item.Item2; } }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TerminalFromTo( SymbolTerminal from, SymbolTerminal to )
		{
			Item = new System.Tuple<SymbolTerminal, SymbolTerminal>( from, to );
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TerminalFromTo( TerminalFromTo src )
		{
			// New SymbolTerminal objects are built for each present end, so changes to the copy's
			// ends do not reach the source; a null end stays null.
			Item = new System.Tuple<SymbolTerminal, SymbolTerminal>(
				src.From != null ? new SymbolTerminal( src.From ) : null,
				src.To != null ? new SymbolTerminal( src.To ) : null );

		}

		/// <summary>
		/// 設定
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public void Set( SymbolTerminal from, SymbolTerminal to )
		{
			Item = new System.Tuple<SymbolTerminal, SymbolTerminal>( from, to );
		}

		/// <summary>
		/// Fromだけ設定（上書き）
		/// </summary>
		/// <param name="from"></param>
		public void SetFrom( SymbolTerminal from )
		{
			// The tuple is replaced, keeping the current To end, or null when no tuple exists yet.
			Item = new System.Tuple<SymbolTerminal, SymbolTerminal>( from, Item != null ? Item.Item2 : null );
		}

		/// <summary>
		/// Toだけ設定（上書き）
		/// </summary>
		/// <param name="to"></param>
		public void SetTo( SymbolTerminal to )
		{
			Item = new System.Tuple<SymbolTerminal, SymbolTerminal>( Item != null ? Item.Item1 : null, to );
		}

		/// <summary>
		/// DB格納形式の文字列を返す（保存用、独自フォーマット）
		/// </summary>
		/// <returns></returns>
		public static string ToDBString( IEnumerable<TerminalFromTo> items )
		{
			var res = string.Empty;
			if ( items != null && items.Any() )
			{
				res = string.Join( "", items.Select( x =>
				{
					// A null end becomes three empty fields. From index 2, wire "W1", state value
					// 1 and no To end give "[2|W1|1|||]".
					var fromIdx = x.From != null ? x.From.Index.ToString() : string.Empty;
					var fromWire = x.From != null ? x.From.WireNumber : string.Empty;
					var fromStatus = x.From != null ? ((int)x.From.Status).ToString() : string.Empty;
					var toIdx = x.To != null ? x.To.Index.ToString() : string.Empty;
					var toWire = x.To != null ? x.To.WireNumber : string.Empty;
					var toStatus = x.To != null ? ((int)x.To.Status).ToString() : string.Empty;

					return $"{BracketS}{string.Join( Separator, fromIdx, fromWire, fromStatus, toIdx, toWire, toStatus )}{BracketE}";
				} ) );
			}

			return res;
		}

		/// <summary>
		/// DB格納形式の文字列を配列に変換（復元用、独自フォーマット）
		/// </summary>
		/// <param name="dbStr">読み込み文字列</param>
		/// <returns></returns>
		public static IEnumerable<TerminalFromTo> ParseDBString( string dbStr )
		{
			var items = new List<TerminalFromTo>();

			if ( !string.IsNullOrEmpty( dbStr ) )
			{
				//構文解析
				var mc = System.Text.RegularExpressions.Regex.Matches( dbStr, @"\[.+?\]" );
				foreach ( System.Text.RegularExpressions.Match m in mc )
				{
					string tmp = m.Value;
					if ( !string.IsNullOrEmpty( tmp ) )
					{
						//".Trim( new char[] { '[', ']' } )"にすると、別文字列として結合されてしまう
						tmp = tmp.TrimStart( BracketS.ToCharArray() );
						tmp = tmp.TrimEnd( BracketE.ToCharArray() );

						string[] strs = tmp.Split( Separator.ToCharArray() );

						// Exactly six fields, three per end, are required. A group with any other
						// count, such as one whose wire number contains "|", is skipped.
						if ( strs.Length == ( 2 * 3 ) )
						{
							var fromIdx = strs[ 0 ];
							var fromWire = strs[ 1 ];
							var fromStatus = strs[ 2 ];
							var toIdx = strs[ 3 ];
							var toWire = strs[ 4 ];
							var toStatus = strs[ 5 ];

							SymbolTerminal from = null;
							// An end is rebuilt only when its index text and state text are both
							// present; the wire text may be empty.
							if ( !string.IsNullOrEmpty( fromIdx ) &&
								!string.IsNullOrEmpty( fromStatus ) )
							{
								// Convert.ToInt32 throws on non-numeric text, which stops parsing
								// of the whole string.
								var ifrom = System.Convert.ToInt32( fromIdx );
								var statusFrom = fromWire;
								var ifromstt = System.Convert.ToInt32( fromStatus );
								from = new SymbolTerminal( ifrom, statusFrom );
								from.Status = (ObjectDiff.eState)ifromstt;
							}

							SymbolTerminal to = null;
							if ( !string.IsNullOrEmpty( toIdx ) &&
								 !string.IsNullOrEmpty( toStatus ) )
							{
								var ito = System.Convert.ToInt32( toIdx );
								var statusTo = toWire;
								var itostt = System.Convert.ToInt32( toStatus );
								to = new SymbolTerminal( ito, statusTo );
								to.Status = (ObjectDiff.eState)itostt;
							}

							//1つでもOKならOKリストに追加
							if ( from != null || to != null )
							{
								items.Add( new TerminalFromTo( from, to ) );
							}
						}
					}
				}
			}

			return items;
		}

		/// <summary>
		/// From-Toの状態取得
		/// </summary>
		public ObjectDiff.eState Status
		{
			get
			{
				var fromStatus = ObjectDiff.eState.None;
				var toStatus = ObjectDiff.eState.None;
				if ( From != null )
				{
					fromStatus = From.Status;
				}
				if ( To != null )
				{
					toStatus = To.Status;
				}

				// From Modified with To Added gives Modified. From None or null with To Added
				// gives Added. Both ends null gives None.
				if ( fromStatus != ObjectDiff.eState.None )
				{
					return fromStatus;
				}

				//Toだけ戻し忘れの場合を考慮
				return toStatus;
			}
		}
	}

	/// <summary>
	/// シンボルと端子情報
	/// </summary>
	internal class SymbolTerminal
	{
		#region プロパティ
		/// <summary>
		/// 状態情報
		/// </summary>
		public ObjectDiff.eState Status { get; set; }

		/// <summary>
		/// 端子インデックス
		/// </summary>
		public int Index { get; set; } = -1;

		/// <summary>
		/// 配線記号
		/// </summary>
		public string WireNumber { get; set; } = string.Empty;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SymbolTerminal() { }

		/// <summary>
		/// Copying chains to the index-and-wire constructor, then copies the state as well.
		/// </summary>
		public SymbolTerminal( SymbolTerminal src ) : this( src.Index, src.WireNumber )
		{
			Status = src.Status;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="wireNo"></param>
		public SymbolTerminal( int idx, string wireNo )
		{
			this.Index = idx;
			this.WireNumber = wireNo;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="wireNo"></param>
		public SymbolTerminal( int? idx, string wireNo )
		{
			// A null index maps to -1, the value used for an end with no terminal.
			this.Index = idx.HasValue ? idx.Value : -1;
			this.WireNumber = wireNo;
		}
	}
}
