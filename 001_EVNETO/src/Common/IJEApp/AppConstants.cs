/*
 * Holds the add-in's fixed shared values, grouped into nested classes by topic: the edition and
 * year version, per-user data folders, file-dialog filters, command names, layer names, template
 * drawing paths and small geometric sizes. Only AppEdition and AppVersion are mutable statics;
 * every other field is const or static readonly.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EVNETO.Common.IJEApp
{
	public class AppConstants
	{
		#region プロパティ
		/// <summary>
		/// Read by the start-up edition check: with LT the install prefix only has to contain
		/// "ELECTRICAL", while with PRO it must also contain "PRO" once the word "PROGRAM" has been
		/// removed.
		/// </summary>
		internal static eEdition AppEdition = eEdition.LT;
		/// <summary>
		/// 年版の実数
		/// 電気IJEのバージョンを管理してます。
		/// </summary>
		internal const int IJVer= 2024;
		/// <summary>
		/// 表示文字列として
		/// </summary>
		internal static string AppVersion = string.Format( "{0}", IJVer );

		/// <summary>
		/// AppData, Profile and Property are built once from the roaming application-data folder.
		/// Symbol reads SystemManager.Instance.AppDir during the same static initialization, so
		/// that value must be available before any Paths member is first used.
		/// </summary>
		public class Paths
		{
			//%AppData%\QUAVIREL Electrical
			public static readonly string AppData = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "QUAVIREL Electrical" );
			//%AppData%\QUAVIREL Electrical\Profile
			public static readonly string Profile = Path.Combine( AppData, "Profile" );
			//%AppData%\QUAVIREL Electrical\Properties
			public static readonly string Property = Path.Combine( AppData, "Properties" );
			//[アプリインストール先フォルダ]\Symbol
			public static readonly string Symbol = Path.Combine( SystemManager.Instance.AppDir, "Symbol" );
			//ファイル出力時にフィルタする拡張子群
			public static readonly Dictionary<string, string> Filter = new Dictionary<string, string>
				{
					{ "SQLITE", "Database|*.sqlite3" },
					{ "WORKDB", "ワークDB|*.sqlite3" },
					{ "DWG", "図面|*.dwg" },
					{ "PROFILE", "Profileファイル|*.Profile" }
				};
			//フォルダ除外対象
			public const string RemovedNode = "__removed__";
			/// <summary>
			/// Alongside RemovedNode, these mark folder entries that are excluded from processing.
			/// </summary>
			public const string RemovedNodeExt = ".removed";
			/// <summary>
			/// Lower-case extension; the PROFILE dialog filter above uses the pattern "*.Profile".
			/// </summary>
			public const string ProfileExt = ".profile";
		}

		/// <summary>
		/// Command names kept in one place so that code queuing a command and code defining it
		/// share the same spelling.
		/// </summary>
		public class Command
		{
			//プロジェクト階層と更新されている図面を連動して更新するコマンド
			public const string UpdateConnectedPages = "UpdateConnectedPages";
			//プロジェクト階層と更新されている図面を連動して更新するコマンド[メッセージボックスを非表示対応]
			public const string UpdateConnectedPagesQuietly = "UpdateConnectedPagesQuietly";
			//プロジェクト階層と更新されているシステム配線図面を連動して更新するコマンド[メッセージボックスを非表示対応]
			public const string UpdateCoilContacts = "UpdateCoilContacts";
		}

		/// <summary>
		/// Inside this class, Symbol names the nested class; inside Attribute below, the same name
		/// refers to a string constant.
		/// </summary>
		public class Symbol
		{
			//端子情報による接続線シンボルの算出用バッファ
			public const double ConnectionPointsBoundsBuffer = 5.0;
			//横接続線の名称
			public const string HorizontalSuffix = "_H";
			//縦接続線の名称
			public const string VerticalSuffix = "_V";
			//取り付け穴
			public const string MountingHoleLayer = "Hole";
			public const double MountingHoleZ = 20.0;
		}

		public class Segment
		{
			//ケーブル両端にそれぞれ0.01移動します。
			public const double SnapLength = 0.01;
		}

		public class PointMonitor
		{
			//PointMonitorで表示するポイント
			public const double CrossLength = 10.0;
		}

		/// <summary>
		/// 属性情報
		/// </summary>
		public class Attribute
		{
			//属性フィールド
			public const int FieldCount = 50;
			/// <summary>
			/// Category labels stored as literal text. Inside Attribute, an unqualified Symbol
			/// means the string constant on the next lines, not the AppConstants.Symbol class, so
			/// code in this scope must qualify the class name.
			/// </summary>
			public const string Common = "共通";
			public const string Info = "属性";
			public const string Symbol = "シンボル";
			public const string Tanshi = "端子";
			public const string Senban = "線番";
			public const string Project = "プロジェクト";
			public const string Page = "ページ";
			public const string Folder = "フォルダ";
			public const string Shape = "外形";
			public const string Device = "機器";
			public const string Cable = "ケーブル";
		}
		/// <summary>
		/// 接点名
		/// </summary>
		public class Contact
		{
			//接点名
			public const string Name_SA_NO = "A接点";
			public const string Name_SB_NC = "B接点";
			public const string Name_XA_XNO = "補助A接点";
			public const string Name_XB_XNC = "補助B接点";
		}
		/// <summary>
		/// 図面枠情報
		/// </summary>
		public class Zuwaku
		{
			/// <summary>
			/// Layer name used for drawing-frame entities.
			/// </summary>
			public const string Layer = "Zuwaku";
		}
		/// <summary>
		/// 線番情報
		/// </summary>
		public class WireNo
		{
			//レイヤ
			public const string Layer = "WIRENO";
			//線番作成図面
			public const string SymbolDwgPath_Angle0 = @"DWG\LineNumber_0.dwg";
			/// <summary>
			/// Relative paths, one template drawing for each suffix 0, 90 and 270.
			/// </summary>
			public const string SymbolDwgPath_Angle90 = @"DWG\LineNumber_90.dwg";
			public const string SymbolDwgPath_Angle270 = @"DWG\LineNumber_270.dwg";
		}
		/// <summary>
		/// チェック結果
		/// </summary>
		public class CheckResult
		{
			//レイヤ
			public const string Layer = "CheckResults";
			//ポインタ
			public const string SymbolDwgPath = @"DWG\CheckResultLeader.dwg";
		}
		/// <summary>
		/// 一時作成
		/// </summary>
		public class Temporary
		{
			//レイヤ
			public const string Layer = "Temporary";
			//ポインタ
			public const string SymbolDwgPath_ConnectionPoint = @"DWG\ConnectionPoint.dwg";
			public const string SymbolDwgPath_LineSelectionPoint = @"DWG\LineSelectionPoint.dwg";
		}
		/// <summary>
		/// 往復ライン
		/// </summary>
		public class Separate
		{
			// レイヤ
			public const string Layer = "Separate";
		}
		#endregion

		/// <summary>
		/// Only two values exist. Initialization maps PRO to the text "PRO" and every other value
		/// to an empty string, and any string contains an empty string, so an LT build accepts any
		/// prefix that contains "ELECTRICAL".
		/// </summary>
		internal enum eEdition
		{
			PRO,
			LT
		}
	}
}
