/*
 * Static holder of constant INI names: the user file name, a project-list section and a
 * drawing-path key.
 */
using System.Runtime.Hosting;
using Valrolio.Quavirel.ApplicationServices;


namespace EVNETO.Common.Ini
{
    /// <summary>
    /// iniファイル名，セクション，キー定義クラス
    /// </summary>
    public static class IniFileDefine
    {
        public const string FileNameUser = "User.ini";

        public const string SectionProjectList = "ProjectList";
        public const string DwgPath = "DwgPath";
    }
}
