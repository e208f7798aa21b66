/*
 * Represents the root node of a project and derives its file paths. The work DB, the temporary DB
 * and the base DWG all sit in the project folder and are named after the DB path. Load takes the
 * DB path and folder from the connection that was read. Save first detaches the node from any
 * parent so it is stored as a root, then writes the DB-wide settings to CONF_Common. Update also
 * rewrites those settings, so a project's style-type values live both in its style row and in the
 * common table.
 */
using System;
using System.Globalization;
using System.IO;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// プロジェクト（ツリーのルート）。プロジェクトフォルダにワークDB（EVNETO_名称.sqlite3）、
    /// 一時DB（EVNETO_名称_temp.sqlite3）、ベースDWG（EVNETO_名称.dwg）を持つ。
    /// </summary>
    public class ProjectNode : BaseNode
    {
        /// <summary>ワークDBのファイル名の接頭語</summary>
        public const string DBFilePrefix = "EVNETO_";

        /// <summary>ワークDBの拡張子</summary>
        public const string DBFileExtension = ".sqlite3";

        /// <summary>一時DBのファイル名の接尾語</summary>
        public const string TemporaryDBSuffix = "_temp";

        /// <summary>
        /// Set by Load and Save; once set it takes precedence over the path built from Folder and
        /// Name.
        /// </summary>
        private string _dbPath = null;

        /// <summary>
        /// プロジェクトフォルダ（図面保存先＋プロジェクト名）
        /// </summary>
        public string Folder { get; set; }

        //----------------------------------------
        // コンストラクタ
        public ProjectNode()
        {
            // Only the type is preset; NodeId and name are assigned when the node is saved or
            // loaded.
            Id = new NodeId() { Type = NodeId.NodeObjectType.Project };
        }

        /// <summary>
        /// ワークDBのパス。読み込んだDB、または新規作成時はフォルダと名称から決まる。
        /// </summary>
        public string DBPath
        {
            get
            {
                // A loaded or saved project keeps its real DB path, so renaming it does not change
                // which file DBPath names.
                if (!string.IsNullOrEmpty(_dbPath))
                {
                    return _dbPath;
                }
                if (string.IsNullOrEmpty(Folder))
                {
                    return null;
                }
                // Example: Folder "work/A" and Name "A" give "work/A/EVNETO_A.sqlite3". With no
                // folder set, the path is null.
                return Path.Combine(Folder, DBFilePrefix + Name + DBFileExtension);
            }
        }

        /// <summary>
        /// ページの元になるベースDWGのパス。プロジェクトに無い場合はテンプレートのDWG。
        /// </summary>
        public string GetBaseDwgPath()
        {
            // Example: "work/A/EVNETO_A.sqlite3" gives the same path with the DWG extension from
            // PageNode.DwgExtend.
            string dbPath = DBPath;
            if (!string.IsNullOrEmpty(dbPath))
            {
                string path = Path.ChangeExtension(dbPath, PageNode.DwgExtend);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            // Used when there is no DB path or no base DWG file beside the DB.
            return PageNode.GetTemplateDwgPath();
        }

        /// <summary>
        /// プロジェクトフォルダからの相対パスをフルパスにする
        /// </summary>
        public string GetFileFullPath(string relPath)
        {
            // A null or empty relative path returns the project folder itself.
            if (string.IsNullOrEmpty(relPath))
            {
                return Folder;
            }
            return Path.Combine(Folder, relPath);
        }

        /// <summary>
        /// このプロジェクトの一時DBのパス
        /// </summary>
        public string GetTemporaryDBPath()
        {
            return GetTemporaryDBPath(DBPath);
        }

        /// <summary>
        /// ワークDBのパスから一時DBのパスを求める（同じフォルダの「名称_temp.拡張子」）
        /// </summary>
        public static string GetTemporaryDBPath(string dbPath)
        {
            if (string.IsNullOrEmpty(dbPath))
            {
                return null;
            }
            string dir = Path.GetDirectoryName(dbPath);
            string name = Path.GetFileNameWithoutExtension(dbPath);
            string ext = Path.GetExtension(dbPath);
            // Example: "work/A/EVNETO_A.sqlite3" gives "work/A/EVNETO_A_temp.sqlite3"; null or
            // empty input gives null.
            return Path.Combine(dir, name + TemporaryDBSuffix + ext);
        }

        /// <summary>
        /// プロジェクト配下のいずれかのページが開いているか
        /// </summary>
        public override bool isOpened()
        {
            return base.isOpened();
        }

        /// <summary>
        /// DBから読み込む。フォルダはDBのあるフォルダとする。
        /// </summary>
        public override void Load(DBConnection db)
        {
            base.Load(db);
            // The folder is taken from where the DB actually lies, not from stored settings.
            _dbPath = db.Path;
            Folder = Path.GetDirectoryName(db.Path);
        }

        /// <summary>
        /// DBへ新規登録する（共通設定も保存する）
        /// </summary>
        public override void Save(DBConnection db)
        {
            // Clearing the parent makes InsertProjectTreeDb store ParentNodeId 0.
            Id.Parent = null;
            base.Save(db);
            SaveCommon(db);
            // Recorded after the save so that DBPath keeps pointing at this file.
            _dbPath = db.Path;
        }

        /// <summary>
        /// DBの登録内容を更新する
        /// </summary>
        public override void Update(DBConnection db, bool bUpdateChildren)
        {
            base.Update(db, bUpdateChildren);
            // The common settings are rewritten after the base update, inside the caller's
            // transaction.
            SaveCommon(db);
        }

        /// <summary>
        /// No files are touched here; ProjectTreeManager removes the project's files itself.
        /// </summary>
        public override bool InternalDelete()
        {
            return true;
        }

        public override bool InternalRemove()
        {
            return true;
        }

        /// <summary>
        /// プロジェクト共通の設定（CONF_Common）を保存する
        /// </summary>
        private void SaveCommon(DBConnection db)
        {
            // Each key is replaced through SaveCommonValue. A null StyleType is written with
            // default values.
            StyleType s = StyleType ?? new StyleType();
            SaveCommonValue(db, "Standard", Standard ?? "");
            SaveCommonValue(db, "ZuwakuGrid", s.ZuwakuGrid);
            SaveCommonValue(db, "XrefStyle", s.XrefStyle);
            SaveCommonValue(db, "WireCross", s.WireCross);
            SaveCommonValue(db, "WireTMark", s.WireTMark);
            SaveCommonValue(db, "OverlapString", s.OverlapString);
            SaveCommonValue(db, "ConnectPointShape", s.ConnectPointShape);
            // Doubles are formatted with the invariant culture so they read back the same in any
            // locale.
            SaveCommonValue(db, "ConnectPointSize", s.ConnectPointSize.ToString(CultureInfo.InvariantCulture));
            SaveCommonValue(db, "JumpSymbolRadius", s.JumpSymbolRadius.ToString(CultureInfo.InvariantCulture));
            SaveCommonValue(db, StyleType.ContactTablePageTypeKey, s.ContactTablePageType);
            SaveCommonValue(db, StyleType.CableTerminalExternalKey, s.CableExternal ?? "");
            SaveCommonValue(db, StyleType.CableTerminalInternalKey, s.CableInternal ?? "");
            SaveCommonValue(db, StyleType.TwistSymbolWidthKey, s.TwistSymbolWidth.ToString(CultureInfo.InvariantCulture));
            // The flag is stored as 1 or 0.
            SaveCommonValue(db, "IgnoreCableTerminal", s.IgnoreCableTerminal ? 1 : 0);
        }
    }
}
