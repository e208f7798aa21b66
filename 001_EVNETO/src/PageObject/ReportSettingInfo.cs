namespace EVNETO.PageObject
{
	using EVNETO.ProjectObject;
	using System.Collections.Generic;

	public class OutputInfo
	{
		/// <summary>
		/// ページ構成要素
		/// </summary>
		public SheetAttribute.Category TypeCategory;
		/// <summary>
		/// 出力対象帳票の種類
		/// </summary>
		public SheetAttribute.Output TypeOutput;
		/// <summary>
		/// 出力位置リスト
		/// </summary>
		public List<string> Locations = new List<string>();
		/// <summary>
		/// 出力対象帳票種類リスト 【帳票分割】 タグ文字列
		/// </summary>
		public List<string> Tags = new List<string>();
		/// <summary>
		/// 帳票設定情報
		/// </summary>
		public TableDivideSettingInfo TableDivideSetting;
		/// <summary>
		/// 表枠以外を含めるオプション
		/// </summary>
		public bool IncludeOptions = false;
		/// <summary>
		/// 帳票フォーム図面ファイルパス
		/// </summary>
		public string FormPath = "";
		/// <summary>
		/// 取込対象の図面ファイルパス
		/// </summary>
		public string OutputPath = "";
	}

	/// <summary>
	/// Integer settings start at -1 and StartAlphabet at empty, used here as "not set"; each goes
	/// with the flag before it.
	/// </summary>
	public class TableDivideSettingInfo
	{
		public bool LimTableInPage = false;
		/// <summary>
		/// Read together with LimTableInPage.
		/// </summary>
		public int NumLimTableInPage = -1;
		public bool DivideTable = false;
		public bool RowNumFix = false;
		/// <summary>
		/// Read together with RowNumFix.
		/// </summary>
		public int FixedRowCount = -1;
		public bool DivideToSame = false;
		public bool PageNameSeq = false;
		public bool NumberSeq = false;
		/// <summary>
		/// StartNum and NumDigit go with NumberSeq.
		/// </summary>
		public int StartNum = -1;
		public int NumDigit = -1;
		public string StartAlphabet = "";
	}
}
