/*
 * Enumerations that name the project-hierarchy database tables and each table's columns.
 * TableNames lists 13 tables, and each has a same-named column enum. Catalog, CatalogOption and
 * CatalogShape have column enums but no TableNames entry. Members without explicit values are
 * numbered 0, 1, 2… in declaration order, so inserting or reordering members changes the integer
 * behind every later name.
 */
namespace EVNETO.Common.IJEApp
{
	/// <summary>
	/// プロジェクト階層保存DB定義クラス
　　/// </summary>
	internal class ProjectDBDef
	{
		#region テーブル名
		/// <summary>
		/// Each member matches the name of one of the column enums below.
		/// </summary>
		public enum TableNames
		{
			CONF_StylePage,
			CONF_StyleType,
			CONF_StyleSymbol,
			CONF_ProjectTree,
			DWG_PageSymbol,
			DWG_WireElement,
			DWG_SenbanSymbol,
			DWG_Report,
			DWG_Board,
			DWG_Cabinet,
			DWG_Separator,
			DWG_Cable,
			DWG_ReportSet,
		}
		#endregion

		#region カラム名
		/// <summary>
		/// 図様ページ定義
		/// </summary>
		public enum CONF_StylePage
		{
			NodeId,
			KindId,
			SavePath,
			Scale1,
			Scale2,
			PageNo,
			LocationNo,
			ZuwakuPath
		}

		/// <summary>
		/// 図様タイプ
		/// </summary>
		public enum CONF_StyleType
		{
			NodeId,
			NumberOrder,
			LocTE,
			LocTI,
			LocCE,
			LocCI,
			LocSpan
		}

		/// <summary>
		/// 図様シンボル
		/// </summary>
		public enum CONF_StyleSymbol
		{
			NodeId,
			Topped,
		}

		/// <summary>
		/// プロジェクト階層
		/// </summary>
		public enum CONF_ProjectTree
		{
			NodeId,
			NodeName,
			Kind,
			OrderNo,
			ParentNodeId,
			Description,
			/// <summary>
			/// Columns are numbered from 0, so JogaiFlg is 6.
			/// </summary>
			JogaiFlg,
		}

		/// <summary>
		/// 図様シンボル情報
		/// </summary>
		public enum DWG_PageSymbol
		{
			Handle,
			PageNodeId,
			Tag,
			LocationNo,
			Maker,
			CatalogNo,
			SymbolGroupType,
			IsParent,
			IsTerminal,
			Contact,
			X,
			Y,
			Attributes,
		}

		/// <summary>
		/// 帳票プレースホルダー
		/// </summary>
		public enum DWG_Report
		{
			PageNodeId,
			Handle,
			Category,
			FilePath,
			Locations,
			Tags,
			Items,
			Pages,
			IncOption
		}

		/// <summary>
		/// 機器表指標
		/// </summary>
		public enum Catalog
		{
			SEQNUMBER,
			Category,
			MAKER,
			CATALOGNO,
			FAMILY,
			CONTACT,
			MODEL,
			COUNTA,
			COUNTB,
			PINLIST,
			MODEL2,
			COUNTA2,
			COUNTB2,
			PINLIST2,
			HEIGHT,
			HOLEX,
			HOLEY,
			HOLER,
			HOLEW,
			SPEC,
			/// <summary>
			/// The explicit 20 equals the implicit value SPEC would pass on, because SEQNUMBER
			/// through SPEC take 0 to 19. It pins SPEC1–SPEC5 at 20–24, userDef1–userDef10 at 25–34
			/// and WIRENUMBER through DEPTH at 35–38. Adding a member above this line would push
			/// SPEC to 20, giving SPEC and SPEC1 the same value.
			/// </summary>
			SPEC1 = 20,
			SPEC2,
			SPEC3,
			SPEC4,
			SPEC5,
			userDef1,
			userDef2,
			userDef3,
			userDef4,
			userDef5,
			userDef6,
			userDef7,
			userDef8,
			userDef9,
			userDef10,
			WIRENUMBER,
			CABLECOLOR,
			SIGNALNAME,
			DEPTH,
		}
		/// <summary>
		/// 機器表指標オプション
		/// </summary>
		public enum CatalogOption
		{
			SEQNUMBER,
			/// <summary>
			/// Required sits at 1 and this enum has no FAMILY through PINLIST2 or SPEC1–SPEC5, so
			/// shared names carry different integers here than in Catalog. For example, MAKER is 3
			/// here and 2 in Catalog, so values must not be converted between the two enums by
			/// number.
			/// </summary>
			Required,
			Category,
			MAKER,
			CATALOGNO,
			HEIGHT,
			HOLEX,
			HOLEY,
			HOLER,
			HOLEW,
			SPEC,
			userDef1,
			userDef2,
			userDef3,
			userDef4,
			userDef5,
			userDef6,
			userDef7,
			userDef8,
			userDef9,
			userDef10,
			WIRENUMBER,
			CABLECOLOR,
			SIGNALNAME,
			DEPTH
		}

		/// <summary>
		/// 形状情報
		/// </summary>
		public enum CatalogShape
		{
			SeqNumber,
			W,
			H,
			D,
			E,
			Front,
			Right,
			Left,
			Top
		}

		/// <summary>
		/// ワーク[盤]
		/// </summary>
		public enum DWG_Board
		{
			ParentPageNodeId,
			ParentHandle,
			PageNodeId,
			Handle,
			Name,
			Face,
			X,
			Y,
			Z,
			W,
			H,
			T,
			PosX,
			PosY,
			Location,
			Maker,
			CatalogNo,
			Option,
		}

		/// <summary>
		/// ワーク[箱]
		/// </summary>
		public enum DWG_Cabinet
		{
			PageNodeId,
			Handle,
			Name,
			W,
			H,
			D,
			T,
			DoorW,
			DoorH,
			DoorD,
			Faces,
			Pitch,
			X,
			Y,
			Location,
			Maker,
			CatalogNo,
			Option,
		}

		/// <summary>
		/// ワーク[ケーブル]
		/// </summary>
		public enum DWG_Cable
		{
			PageNodeId,
			Handle,
			SymbolGroupType,
			Attribute,
			Terminal,
			Segment
		}

		/// <summary>
		/// 線番シンボル情報
		/// </summary>
		public enum DWG_SenbanSymbol
		{
			Handle,
			PageNodeId,
			WireNo,
			Prefix,
			Number,
			Suffix,
			Base,
			Digit,
			WireName,
			Color,
			Kind,
			Width,
			Desc,
			Kakutei,
			WireNumberType,
			Format
		}

		/// <summary>
		/// 往復切替ライン情報
		/// </summary>
		public enum DWG_Separator
		{
			Handle,
			PageNodeId,
			BasePointX,
			BasePointY,
			SecondPointX,
			SecondPointY,
		}

		/// <summary>
		/// 回路要素情報
		/// </summary>
		public enum DWG_WireElement
		{
			Handle,
			PageNodeId,
			LinkIndex,
			SignalCode,
			WireNo,
			WireNoHandle,
			WireNoPageNodeId,
			FromX,
			FromY,
			FromHandle,
			FromTerminalNo,
			ToX,
			ToY,
			ToHandle,
			ToTerminalNo
		}

		/// <summary>
		/// 帳票判定連携定義情報
		/// </summary>
		public enum DWG_ReportSet
		{
			Number,
			PageNodeId,
			Handle,
			/// <summary>
			/// The only lower-case column name in this table. The declared spelling is the name it
			/// has.
			/// </summary>
			pIndex
		}
		#endregion
	}
}
