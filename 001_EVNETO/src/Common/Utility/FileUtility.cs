/*
 * File system helpers: locating the work database by walking up the folder tree, copy and delete
 * wrappers that log through SystemManager's logger and return a flag instead of throwing, and
 * batch deletes that back up every target first. A batch delete copies each target into a folder
 * under workDir named with the current tick count, then deletes the targets. If a delete fails, it
 * copies the backups back and keeps the backup folder when any restore fails. The move helpers
 * pair a Can… check for name clashes at the destination with a loop that moves the items one at a
 * time.
 */
using System;
using System.Linq;
using System.IO;
using EVNETO.Common.IJEApp;

namespace EVNETO.Common.Utility
{
    public static class FileUtility
    {
        /// <summary>
        /// 作業DBパス取得
        /// </summary>
        /// <param name="baseDir"></param>
        /// <returns></returns>
        public static string SearchWorkDbPath(string baseDir)
        {
            // Walks upward from baseDir, checking each folder for a file named after that folder;
            // e.g. C:\a\Proj looks for C:\a\Proj\EVNETO_Proj.sqlite3, then
            // C:\a\EVNETO_a.sqlite3.
            var root = Directory.GetDirectoryRoot(baseDir);
            var path = baseDir;
            // The drive root itself is never searched. Starting at C:\a\Proj, the loop tests Proj
            // and then a; path then becomes C:\, which equals root, and the method returns null. A
            // baseDir that is already the root returns null at once.
            while (!path.Equals(root))
            {

                var dir = Path.GetFileName(path);
                var dbPath = Path.Combine(path, $"EVNETO_{dir}.sqlite3");
                if (File.Exists(dbPath))
                {
                    return dbPath;
                }

                // GetParent moves up one level; its full path is compared against root on the next
                // pass.
                path = Directory.GetParent(path).ToString();
            }

            return null;
        }

        /// <summary>
        /// フォルダ削除
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public static bool DeleteFolderQuietly(string folder, bool recursive)
        {
            // A null or empty folder counts as success without touching the disk.
            if (string.IsNullOrEmpty(folder))
            {
                return true;
            }

            try
            {
                // A missing folder, a non-empty folder with recursive false, or locked contents
                // all throw; the exception is logged as a warning and reported as false.
                Directory.Delete(folder, recursive);
                return true;
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Warn(string.Format("フォルダの削除に失敗:{0}", folder), e);
                return false;
            }
        }

        /// <summary> ファイルコピー </summary>
        /// <param name="src">src ファイル名</param>
        /// <param name="dest">dest ファイル名</param>
        /// <param name="overwrite">上書き許可フラグ</param>
        /// <returns>成功時：true 、失敗時：false</returns>
        public static bool CopyFileQuietly(string src, string dest, bool overwrite)
        {
            try
            {
                // Any failure, such as an existing dest with overwrite false or a missing src, is
                // logged and returned as false.
                System.IO.File.Copy(src, dest, overwrite);
                return true;
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Warn(string.Format("ファイルのコピーに失敗:{0}=>{1}", src, dest), e);
                return false;
            }
        }

        /// <summary>
        /// ファイル削除。バックアップ付き
        /// </summary>
        /// <param name="files"></param>
        /// <param name="workDir"></param>
        /// <returns>成否を返す。削除中にエラーが発生した場合は、ログを残しバックアップから復元してfalseを返す。</returns>
        public static bool DeleteFilesAtomically(string[] files, string workDir)
        {
            // The tick count gives separate calls separate backup folders, normally. Each file is
            // backed up under its array index, so files[2] becomes "2.bk"; that index is how the
            // rollback below pairs each backup with its original.
            var bkPath = $@"{workDir}\_DeleteFiles_Work_{DateTime.Now.Ticks}";

            // 作業フォルダ作成
            try
            {
                Directory.CreateDirectory(bkPath);
                for (int i = 0; i < files.Length; i++)
                {
                    var formPath = files[i];

                    // ファイルのコピー
                    var toPath = System.IO.Path.Combine(bkPath, string.Format("{0}.bk", i));
                    SystemManager.Instance.LOGGER.DebugFormat("ファイルのバックアップ取得:{0}=>{1}", formPath, toPath);
                    // Copy without overwrite. Any failure here, such as a missing source file,
                    // aborts before anything is deleted, and the partial backup folder is removed.
                    System.IO.File.Copy(formPath, toPath);
                }
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Warn("作業フォルダへのコピーが失敗しました。", e);
                DeleteFolderQuietly(bkPath, true);
                return false;
            }

            try
            {
                foreach (var f in files)
                {
                    // Deleting stops at the first file that throws. Earlier files are already gone
                    // and later ones are untouched.
                    System.IO.File.Delete(f);
                }

                DeleteFolderQuietly(bkPath, true);

                return true;
            }
            catch (Exception e)
            {
                var successRolledBack = true;
                SystemManager.Instance.LOGGER.Error("ファイルの削除に失敗しました。", e);

                // Every index is visited, but only files that no longer exist are restored. Files
                // the delete loop never reached keep their current contents.
                for (int i = 0; i < files.Length; i++)
                {
                    var backPath = System.IO.Path.Combine(bkPath, string.Format("{0}.bk", i));
                    var targetPath = files[i];

                    // ファイルが存在しないときは戻す
                    if (!System.IO.File.Exists(targetPath))
                    {
                        // Overwrite is false because the target was just seen to be missing.
                        if (CopyFileQuietly(backPath, targetPath, false))
                        {
                            SystemManager.Instance.LOGGER.DebugFormat("バックアップからのファイル復元:{0}=>{1}", backPath, targetPath);
                        }
                        else
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat("バックアップからのファイル復元に失敗しました:{0}=>{1}", backPath, targetPath);
                            SystemManager.Instance.LOGGER.ErrorFormat("バックアップフォルダ「{0}」から手動でファイルを復元してください。", bkPath);
                            successRolledBack = false;
                        }
                    }

                }

                // ロールバックの成功時は、バックアップフォルダを削除する
                if (successRolledBack)
                {
                    // When any restore failed, the backup folder is kept so the files can be
                    // recovered from it by hand. The method returns false whether or not the
                    // rollback succeeded.
                    DeleteFolderQuietly(bkPath, true);
                }

                return false;
            }
        }

        /// <summary>
        /// フォルダ削除。
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="workDir"></param>
        /// <returns>成否を返す。削除中にエラーが発生した場合は、ログを残しバックアップから復元してfalseを返す。</returns>
        public static bool DeleteFoldersAtomically(string[] folders, string workDir)
        {
            // Same backup, delete and rollback scheme as DeleteFilesAtomically, except that folder
            // i is copied recursively to "<i>_bk".
            var bkPath = $@"{workDir}\_DeleteFolders_Work_{DateTime.Now.Ticks}";

            // 作業フォルダ作成
            try
            {
                Directory.CreateDirectory(bkPath);
                for (int i = 0; i < folders.Length; i++)
                {
                    var formPath = folders[i];

                    // ファイルのコピー
                    var toPath = Path.Combine(bkPath, string.Format("{0}_bk", i));
                    // CopyDirectory reports failure as false rather than throwing, so the failure
                    // is raised here to reach the same cleanup path as other copy errors.
                    if (!CopyDirectory(formPath, toPath))
                    {
                        throw new IOException($"ディレクトリのバックアップ取得に失敗:{formPath}=>{toPath}");
                    }

                    SystemManager.Instance.LOGGER.DebugFormat("ディレクトリのバックアップ取得:{0}=>{1}", formPath, toPath);
                }
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Warn("作業フォルダへのコピーが失敗しました。", e);
                DeleteFolderQuietly(bkPath, true);
                return false;
            }

            try
            {
                foreach (var folder in folders)
                {
                    // A recursive delete can fail partway through a folder and leave it partly
                    // deleted, which is why the rollback below copies every folder back.
                    Directory.Delete(folder, true);
                }

                DeleteFolderQuietly(bkPath, true);

                return true;
            }
            catch (Exception e)
            {
                var successRolledBack = true;
                SystemManager.Instance.LOGGER.Error("ファイルの削除に失敗しました。", e);

                for (int i = 0; i < folders.Length; i++)
                {
                    var backPath = Path.Combine(bkPath, $"{i}_bk");
                    var targetPath = folders[i];

                    // バックアップからフォルダを復元する
                    if (CopyDirectory(backPath, targetPath))
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("バックアップからのファイル復元:{0}=>{1}", backPath, targetPath);
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.ErrorFormat("バックアップからのファイル復元に失敗しました:{0}=>{1}", backPath, targetPath);
                        SystemManager.Instance.LOGGER.ErrorFormat("バックアップフォルダ「{0}」から手動でファイルを復元してください。", bkPath);
                        successRolledBack = false;
                    }

                }

                // ロールバックの成功時は、バックアップフォルダを削除する
                if (successRolledBack)
                {
                    DeleteFolderQuietly(bkPath, true);
                }

                return false;
            }
        }

        /// <summary>
        /// フォルダの移動(アトミック)。
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="destFolderBase">移動先基準フォルダ。対象フォルダの名称をつけて移動する。</param>
        /// <param name="workDir"></param>
        public static void MoveFoldersAtomically(string[] folders, string destFolderBase, string workDir)
        {
            // Folders move in array order, each to destFolderBase joined with its own name. An
            // exception stops the loop with earlier folders already moved, so CanMoveFolders is
            // the check to run beforehand.
            foreach (var folder in folders)
            {
                var dest = GetDestFolderPath(folder, destFolderBase);
                Directory.Move(folder, dest);
            }
        }

        public static bool CanMoveFolders(string[] folders, string destFolderBase)
        {
            // Where is lazy and Any stops at the first clash, so an empty array returns true. For
            // example, C:\x\Data going to D:\base is refused when D:\base\Data exists.
            var duplicatedFolders = folders.Where(item =>
            {
                var destPath = GetDestFolderPath(item, destFolderBase);
                return Directory.Exists(destPath);
            });

            return !duplicatedFolders.Any();
        }

        public static string GetDestFolderPath(string srcFolderPath, string destFolderBase)
        {
            var folderName = Path.GetFileName(srcFolderPath);
            return Path.Combine(destFolderBase, folderName);
        }


        public static void MoveFilesAtomically(string[] files, string destFolder, string workDir, string[] renamedFileNames = null)
        {
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];

                // renamedFileNames, when given, is read by the same index as files, so it must be
                // at least as long; a null entry keeps the original name.
                string renamedFileName = (renamedFileNames != null) ? renamedFileNames[i] : null;

                var destPath = GetDestFilePath(file, destFolder, renamedFileName);
                File.Move(file, destPath);
            }
        }

        /// <summary>
        /// Checks each file's original name under destFolder. For example, a.txt going to D:\out is
        /// refused when D:\out\a.txt already exists.
        /// </summary>
        public static bool CanMoveFiles(string[] files, string destFolder)
        {
            var duplicatedFiles = files.Where(item =>
            {
                var destPath = GetDestFilePath(item, destFolder, null);
                return File.Exists(destPath);
            });
            return !duplicatedFiles.Any();
        }

        public static string GetDestFilePath(string srcFilePath, string destFolderPath, string destFileName)
        {
            // A null destFileName keeps the source file's name.
            var fileName = (destFileName != null) ? destFileName : Path.GetFileName(srcFilePath);
            return Path.Combine(destFolderPath, fileName);
        }

        /// <summary>
        /// ディレクトリのコピー(再帰)
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <returns>処理の成功・失敗</returns>
        public static bool CopyDirectory(string sourceDirName, string destDirName)
        {
            try
            {
                // The source folder's attributes are copied only when the destination is newly
                // created; an existing destination keeps its own attributes.
                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                    File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
                }

                //末尾が"\"で終わってない時は付ける
                if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
                    destDirName += Path.DirectorySeparatorChar;

                // destDirName now ends with a separator, so child names are appended by plain
                // concatenation.
                string[] files = Directory.GetFiles(sourceDirName);
                foreach (string file in files)
                {
                    // Files already in the destination with the same name are overwritten.
                    File.Copy(file, destDirName + Path.GetFileName(file), true);
                }

                string[] dirs = Directory.GetDirectories(sourceDirName);
                foreach (string dir in dirs)
                {
                    // Recursion follows the folder tree. The first failing subfolder makes the
                    // whole call return false, and the content copied so far is left in place.
                    if (!CopyDirectory(dir, destDirName + Path.GetFileName(dir)))
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the failure becomes a false result.
                SystemManager.Instance.LOGGER.ErrorFormat("ディレクトリのコピーに失敗しました:{0}=>{1}\n{2}", sourceDirName, destDirName, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// プロファイルのパス取得
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string ProfilePath(string filename)
        {
            // For example, "user" becomes "user.profile" inside the profile folder.
            return System.IO.Path.Combine(AppConstants.Paths.Profile, filename + ".profile");
        }

        /// <summary>
        /// ファイルパスからバックアップファイル名を取得
        /// 例：a.txt => a_yyyyMMdd_HHmmss.txt
        /// </summary>
        /// <param name="path"></param>
        /// <param name="suffix"></param>
        /// <returns>バックアップファイルパス</returns>
        public static string GetBackupFilePath(string path, string suffix = null)
        {
            var dir = System.IO.Path.GetDirectoryName(path);
            var nameBody = System.IO.Path.GetFileNameWithoutExtension(path);
            var extention = System.IO.Path.GetExtension(path);

            // yyyyMMdd_HHmmss
            var now = DateTime.Now.ToString($"yyyyMMdd_HHmmss");

            // The suffix goes between the timestamp and the extension, so C:\d\a.txt with suffix
            // "_x" gives C:\d\a_<yyyyMMdd_HHmmss>_x.txt; a null suffix adds nothing. Two calls
            // within the same second produce the same path.
            var name = nameBody + "_" + now + suffix + extention;

            return System.IO.Path.Combine(dir, name);
        }

        /// <summary>
        /// バックアップファイル作成。
        /// ファイルにyyyyMMdd_HHmmssのタイムスタンプを加えて作成
        /// </summary>
        /// <param name="path">作成対象のパス</param>
        /// <param name="overwrite">コピー先の上書き判定</param>
        /// <returns>成否</returns>
        public static bool CreateBackupFile(string path, bool overwrite, string suffix = null)
        {
            // A missing source returns false, the same result as a failed copy.
            if (!System.IO.File.Exists(path))
            {
                // コピー対象がないときは何もしない
                return false;
            }

            var newPath = GetBackupFilePath(path, suffix);

            try
            {
                // With overwrite false, a second backup of the same file within one second
                // collides on the name, is logged, and returns false.
                System.IO.File.Copy(path, newPath, overwrite);
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Error($"バックアップファイルの作成に失敗しました:{path}=>{newPath}" + "\n" + e.Message);
                return false;
            }

            return true;
        }
    }
}
