/*
 * Points to one report row by pairing a symbol reference with a zero-based row index. It also
 * turns lists of such pointers into one stored string and back. Each entry is written as
 * "[id|row]", and entries are joined with no separator. Parsing finds each bracketed group and
 * treats the text after the last "|" as the row index, so the id text may itself contain "|".
 */
using EVNETO.Common.Page;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVNETO.DBManager
{
	/// <summary>
	/// レポートの行参照クラス
	/// </summary>
	public class ReportRowHandle
	{
		#region members

		/// <summary>
		/// 文字列形式での先頭を識別する記号
		/// </summary>
		private const string BracketS = "[";

		/// <summary>
		/// 文字列形式での終了を識別する記号
		/// </summary>
		private const string BracketE = "]";

		/// <summary>
		/// 行番号
		/// </summary>
		/// <remarks>行毎に異なる色を付ける仕様があるのでゼロ始まりとすることいに注意（Excelとは異なる）</remarks>
		public int RowIndex { get; set; }

		/// <summary>
		/// シンボル参照
		/// </summary>
		public IJEObjId Id { get; private set; }

		/// <summary>
		/// 図面ハンドル
		/// </summary>
		public string Handle
		{
			get
			{
				if ( Id != null ) return Id.Handle;
				return string.Empty;
			}
		}

		/// <summary>
		/// 図面ID
		/// </summary>
		public long PageNodeId
		{
			get
			{
				if ( Id != null ) return Id.PageNodeId;
				// Without an Id the page id is -1 and the handle is empty.
				return -1;
			}
		}
		#endregion

		#region constractor

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="ijeid">シンボル参照</param>
		/// <param name="index">行番号</param>
		public ReportRowHandle( IJEObjId ijeid, int index )
		{
			Id = ijeid;
			RowIndex = index;
		}
		#endregion

		#region public/privates

		/// <summary>
		/// DB格納形式の文字列を返す（保存用、独自フォーマット）
		/// </summary>
		/// <returns></returns>
		private string ToDBString()
		{
			return $"{ Id.ToString() }|{ RowIndex.ToString() }";
		}

		/// <summary>
		/// ReportRowHandleの配列をDB格納形式の文字列に変換（保存用、独自フォーマット）
		/// </summary>
		/// <param name="handles"></param>
		/// <returns></returns>
		public static string ToDBString( IEnumerable<ReportRowHandle> handles )
		{
			var str = string.Empty;
			if ( handles != null )
			{
				// A null list gives an empty string. Handles whose ids print as "a" and "b", at
				// rows 0 and 4, give "[a|0][b|4]".
				str = string.Join( "", handles.Select( x => $"{BracketS}{x.ToDBString()}{BracketE}" ) );
			}
			return str;
		}

		/// <summary>
		/// DB格納形式の文字列を配列に変換（復元用、独自フォーマット）
		/// </summary>
		/// <param name="dbStr">読み込み文字列</param>
		/// <returns></returns>
		public static IEnumerable<ReportRowHandle> ParseDBString( string dbStr )
		{
			//下記の順で文字列を切り出す
			//  ・正規表現を使い、"["で始まり、"]"で終わる文字列を"Value"として切り出す。戻り値はMatchCollection
			//  ・MatchCollection内のMatchから、"FromSymbolString(Value)"で値を読み込む。
			//  ・取得結果をリスト化する

			var lst = new List<ReportRowHandle>();

			if ( !string.IsNullOrEmpty( dbStr ) )
			{
				//構文解析
				var mc = Regex.Matches( dbStr, @"\[.+?\]" );
				foreach ( Match m in mc )
				{
					string tmp = m.Value;
					if ( !string.IsNullOrEmpty( tmp ) )
					{
						//".Trim( new char[] { '[', ']' } )"にすると、別文字列として結合されてしまう
						tmp = tmp.TrimStart( BracketS.ToCharArray() );
						tmp = tmp.TrimEnd( BracketE.ToCharArray() );

						var rowHandle = FromString( tmp );

						lst.Add( rowHandle );
					}
				}
			}

			return lst;
		}

		/// <summary>
		/// 文字列から変換（復元用、独自フォーマット）
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static ReportRowHandle FromString( string str )
		{
			if ( string.IsNullOrWhiteSpace( str ) ) return null;
			var splits = str.Split( "|".ToCharArray() );
			if ( splits.Length < 2 ) return null;
			var lstsplits = new List<string>( splits );
			// Only the final piece is removed and parsed as the row. The rest are rejoined with
			// "|" for IJEObjId.FromString, so "x|y|7" gives id text "x|y" and row 7.
			lstsplits.RemoveAt( lstsplits.Count - 1 );
			var ijeid = IJEObjId.FromString( string.Join( "|", lstsplits ) );
			if ( ijeid == null ) return null;
			var index = -1;
			// Blank input, fewer than two pieces, an id that does not parse, or a non-integer row
			// all give null.
			if ( !int.TryParse( splits.Last(), out index ) ) return null;
			return new ReportRowHandle( ijeid, index );
		}

		/// <summary>
		/// 文字列変換（デバック用）
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return $"{Id.ToString() }|{RowIndex.ToString()}";
		}
		#endregion
	}
}
