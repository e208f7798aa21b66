/*
 * Groups string format-version identifiers by the kind of stored object they describe, one nested
 * struct per kind. The outer and nested structs hold no instance data and serve only as named
 * scopes, so callers write paths such as IJEVersion.PageFormat.V2015060501. Every member is const,
 * so its value is copied into each calling assembly at compile time; editing a value here reaches
 * other assemblies only after they are rebuilt. The same identifier string appears in several
 * structs, so a value by itself does not say which format it belongs to.
 */
using System.Windows.Forms;

using EVNETO.Common.IJEApp;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;

namespace EVNETO.Common.IJEApp
{
    //FileVersion管理
    public struct IJEVersion
    {
        public struct LocationSymbolFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
            public const string V2015093001 = "2015093001";
        }
        public struct TemporarySymbolFormat
        {
            public const string V0 = "";
            public const string V2015122001 = "2015122001";
        }
        public struct TitleBlockSymbolFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        public struct NodeSymbolFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        //リレー接点登録図記号Format
        public struct ContactTableSymbolFormat
        {
            public const string V0 = "";
            public const string V2015071701 = "2015071701";
        }
        public struct ZuwakuEntitySymbolFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        //直線図記号Format
        public struct SegmentFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        //分割線図記号Format
        public struct SeparatorFormat
        {
            public const string V0 = "";
            public const string V2016020401 = "2016020401";
        }
        public struct PageSymbolFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
            public const string V2015071701 = "2015071701";
            /// <summary>
            /// LatestVersion is an alias for V2015071701, not a separate value, so marking a newer
            /// version as latest means pointing this alias at the new constant.
            /// </summary>
            public const string LatestVersion = V2015071701;
        }
        public struct ZuwakuFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
            public const string V2015060624 = "2015060624";
        }
        public struct PageFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        //作業用DBFormat
        public struct WorkDBFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
            public const string V2015061901 = "2015061901";
            public const string V2015071701 = "2015071701";
        }

        //配線No図記号Format
        public struct WireNoSymbolFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        //配線No複写図記号Format
        public struct WireNoCloneSymbolFormat
        {
            /// <summary>
            /// Unlike the other groups, this one defines no V0 member.
            /// </summary>
            public const string V2015093001 = "2015093001";
            /// <summary>
            /// Same alias pattern: LatestVersion equals V2015093001, the only version constant in
            /// this group.
            /// </summary>
            public const string LatestVersion = V2015093001;
        }
        //報告書複写テーブルFormat
        public struct ReportCloneFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        //SETEN表制作テーブルFormat
        public struct SettenFormFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        public struct ReportFormFormat
        {
            public const string V0 = "";
            public const string V2015060501 = "2015060501";
        }
        public struct CheckResultLeaderSymbolFormat
        {
            public const string V0 = "";
            public const string V2015122001 = "2015122001";
        }
    }

}
