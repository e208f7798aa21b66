/*
 * Process-wide singleton that prepares the application at startup and releases shared resources at
 * exit. Initialize creates the project tree manager and extracts a bundled profile archive when
 * the profile directory is missing. It then configures log4net from the property folder, reads the
 * database paths from the profile and reports every missing file in one message. A startup failure
 * falls back to a null logger and a message box rather than propagating. Dispose writes to LOGGER,
 * so Initialize or UnRegistInitialize must have set it first.
 */
using EVNETO.Common.Ini;
using EVNETO.Common.Interaction;
using EVNETO.Common.Log;
using EVNETO.Common.SQLite;
using EVNETO.ProjectObject;
using ICSharpCode.SharpZipLib.Zip;
using Valrolio.Quavirel.ApplicationServices.Core;
using log4net;
using log4net.Config;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Common.IJEApp
{
    public sealed class SystemManager : IDisposable
    {
        #region 静的フィールド

        /// <summary>
        /// Created eagerly when the type is first touched; with the constructor private, Instance
        /// is the only way to reach the object.
        /// </summary>
        private static SystemManager _instance = new SystemManager();

        #endregion

        #region プロパティ

        public DBConnection MasterDB { get; set; }
        public string MasterDBPath { get; set; }
        public string CatalogDBPath { get; set; }
        public string ManagerDBPath { get; set; }
        public string SpecDBPath { get; set; }
        public bool IsRegenerateTables { get; set; }
        public ILog LOGGER { get; set; }

        public static SystemManager Instance
        {
            get { return _instance; }
        }

        public ProjectTreeManager ProjectTreeManager { get; private set; }

        public bool OpenConfigSystem { get; private set; }

        #endregion

        #region 定数

        /// <summary>
        /// Filled by the constructor with the folder of the executing assembly; Initialize looks
        /// there for the bundled profile archive.
        /// </summary>
        public string AppDir = "";

        #endregion

        #region フィールド

        private bool _isDisposed;

        private SystemManager()
        {
            String location = Assembly.GetExecutingAssembly().Location;
            AppDir = Path.GetDirectoryName(location); ;
        }

        #endregion

        #region 終了処理

        /// <summary>
        /// The finalizer passes false so no managed members are touched, since they may already
        /// have been finalized.
        /// </summary>
        ~SystemManager()
        {
            this.Dispose(false);
        }

        #endregion

        #region 公開メソッド

        public ExtendContextMenu ContextMenu = new ExtendContextMenu();

        public bool Authorize;

        #endregion

        #region 初期化関係

        #region パブリックメソッド

        public void Dispose()
        {
            LOGGER.Info("システム 終了");
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Initialize()
        {
            ProjectTreeManager = new ProjectTreeManager();
            try
            {
                // The profile is read before the existence check; after extraction it is read
                // again so prf reflects the newly extracted files.
                ProfileIO prf = new ProfileIO(null);
                Authorize = true;
                if (!Directory.Exists(AppConstants.Paths.Profile))
                {
                    FastZip zip = new FastZip();
                    zip.RestoreAttributesOnExtract = true;
                    zip.RestoreDateTimeOnExtract = true;
                    zip.CreateEmptyDirectories = true;

                    string filepath = Path.Combine(AppDir, "IJEConfig.dll");
                    if (File.Exists(filepath))
                    {
                        // FastZip opens the .dll file as a zip archive and unpacks it into the
                        // AppData folder, restoring attributes, timestamps and empty directories.
                        zip.ExtractZip(filepath, AppConstants.Paths.AppData, "");
                        prf = new ProfileIO(null);
                    }
                    else
                    {
                        string message = "インストール先に以下のファイルがありません。" +
                                          "\n" + filepath +
                                          "\nQUAVIREL Electrical を再インストールしてください。";
                        throw new Exception(message);
                    }
                }

                #region LOG4NETの初期化

                // ConfigureAndWatch reloads the logging settings whenever log4net.config changes;
                // it follows the extraction because the config file comes from the profile
                // folders.
                XmlConfigurator.ConfigureAndWatch(
                    new FileInfo(Path.Combine(AppConstants.Paths.Property, "log4net.config")));
                LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

                #endregion

                LOGGER.Info("■■■■■■■■■");
                LOGGER.Info("システム 起動");
                LOGGER.Info("■■■■■■■■■");

                #region パス設定の確認

                // Names of the missing databases are joined with "と", so a single message lists
                // them all; with the master and spec databases missing it reads
                // マスターデータベースとスペックホルダーデータベースがありません。
                bool error = false;
                string message2 = string.Empty;
                MasterDBPath = prf.pathItem.MasterDB;
                if (!File.Exists(MasterDBPath))
                {
                    error = true;
                    message2 += "マスターデータベース";
                }

                CatalogDBPath = prf.pathItem.CatalogDB;
                if (!File.Exists(CatalogDBPath))
                {
                    error = true;
                    if (!message2.Equals(string.Empty))
                    {
                        message2 += "と";
                    }

                    message2 += "カタログデータベース";
                }

                SpecDBPath = prf.pathItem.SpecDB;
                if (!File.Exists(SpecDBPath))
                {
                    error = true;
                    if (!message2.Equals(string.Empty))
                    {
                        message2 += "と";
                    }

                    message2 += "スペックホルダーデータベース";
                }

                if (error)
                {
                    message2 += "がありません。";
                    Message.ErrorFormat(
                        message2 +
                        "\nシステム設定で指定してください。");
                }

                // The manager database path is fixed under AppData rather than taken from the
                // profile, and its absence does not set error.
                ManagerDBPath = Path.Combine(AppConstants.Paths.AppData, "IJE_Manager.sqlite3");
                if (!File.Exists(ManagerDBPath))
                {
                    Message.ErrorFormat("管理データベースがありません。\nQUAVIREL Electrical を再インストールしてください。\n{0}",
                        ManagerDBPath);
                }

                // True when any of the three profile-configured databases is missing, so a caller
                // can open the system settings.
                OpenConfigSystem = error;

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including the missing archive, replaces LOGGER with a null logger
                // so later logging calls such as Dispose still have a target.
                LOGGER = NullLogger.GetInstance();
                MessageBox.Show("初期化に失敗しました。\n" + ex.Message);
            }
        }

        /// <summary>
        /// Alternative to Initialize: it skips the profile and database checks, clears Authorize
        /// and disables logging.
        /// </summary>
        public void UnRegistInitialize()
        {
            LOGGER = NullLogger.GetInstance();
            Authorize = false;
        }

        /// <summary>
        /// Reads the host application's DBMOD system variable; any non-zero value counts as a
        /// modified document.
        /// </summary>
        public bool IsDocumentModified()
        {
            int cmddia = Convert.ToInt32(Application.GetSystemVariable("DBMOD"));
            return cmddia != 0;
        }

        #endregion

        #region 内部メソッド

        /// <summary>
        /// The _isDisposed flag makes repeat calls no-ops, and managed members are released only
        /// when called from Dispose, not from the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {

                    if (ProjectTreeManager != null)
                    {
                        ProjectTreeManager.Dispose();
                    }

                    if (MasterDB != null)
                    {
                        MasterDB.Dispose();
                    }
                }

                this._isDisposed = true;
            }
        }

        public static string GetReleaseVersion()
        {
            //Get AssemblyName  
            var AssemblyName = Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName Name = AssemblyName.GetName();
            //Get FileVersionInfo  
            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(AssemblyName.Location);
            //Get FileVersion  
            string fileVersion = fileInfo.FileVersion;
            //分割
            string[] versions = fileVersion.Split('.');
            string retStr = "";
            foreach(var version in versions)
            {
                retStr += version.PadLeft(2 , '0');
            }
            //返却
            return retStr;            
        }
        #endregion
        #endregion
    }
}
