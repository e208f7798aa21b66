/*
 * Identifies an object on a page by a non-negative page node id and a handle string; the derived
 * OptionItemId adds a standard name and an item id. Identifiers round-trip through a
 * pipe-separated text form: ToString writes two fields for the base type and four for an option
 * item, and FromString picks the type from the field count. Lists of identifiers are stored as a
 * JSON array of those strings.
 */
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Common.Page
{
    public class IJEObjId
    {
        /// <summary>
        /// シンボルオブジェクト・オプションアイテムを特定するための識別子
        /// 要素を区切る区切り文字
        /// </summary>
        internal const string Separator = "|";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <param name="handle"></param>
        public IJEObjId(long pageNodeId, string handle)
        {
            this.PageNodeId = pageNodeId;
            this.Handle = handle;
        }

        public IJEObjId(long pageNodeId, ObjectId id)
        {
            this.PageNodeId = pageNodeId;
            // Stores the handle's string form, so this constructor and the string one produce
            // equal ids for the same object.
            this.Handle = id.Handle.ToString();
        }

        public IJEObjId()
        {
            // These defaults fail IsValid, since the page id is negative and the handle is empty.
            this.PageNodeId = -1;
            this.Handle = string.Empty;
        }

        /// <summary>
        /// 本図ツリーのページをユニークに特定するID（ノードのIDではなく、本図ツリーのIDプロパティを使用）
        /// </summary>
        public long PageNodeId { get; internal set; }

        /// <summary>
        /// ハンドル
        /// </summary>
        public string Handle { get; internal set; }


        public bool CopyFrom(IJEObjId src)
        {
            if (src == null) return false;
            else
            {
                this.PageNodeId = src.PageNodeId;
                this.Handle = src.Handle;
                return true;
            }
        }

        public bool IsValid
        {
            get
            {
                if (this.PageNodeId < 0 || string.IsNullOrEmpty(this.Handle)) return false;
                return true;
            }
        }

        /// <summary>
        /// Compares only page id and handle through the protected overload. An OptionItemId and a
        /// plain IJEObjId for the same object therefore match here, even though Equals(object) and
        /// == treat them as different because their runtime types differ.
        /// </summary>
        public bool IsSameHandle(IJEObjId other)
        {
            return !ReferenceEquals(other, null) && Equals(other);
        }

        protected bool Equals(IJEObjId other)
        {
            return this.PageNodeId == other.PageNodeId
                   && string.Equals(this.Handle, other.Handle);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((IJEObjId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines both fields so that equal ids hash alike; unchecked lets the
                // multiplication overflow silently instead of throwing.
                return (PageNodeId.GetHashCode() * 397) ^ (Handle != null ? Handle.GetHashCode() : 0);
            }
        }

        public static bool operator ==(IJEObjId left, IJEObjId right)
        {
            // Static object.Equals handles null on either side before calling the overridden
            // Equals(object), so two nulls compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(IJEObjId left, IJEObjId right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            List<string> strs = new List<string>();
            strs.Add(this.PageNodeId.ToString());
            strs.Add(this.Handle);
            // Produces the form pageId|handle; for example, page 12 and handle 1A3 give "12|1A3".
            return string.Join(IJEObjId.Separator, strs);
        }

        public static IJEObjId FromString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            string[] strs = str.Split(Separator.ToCharArray());
            // Four or five fields mean an option item and two mean a plain id; any other field
            // count returns null.
            if (strs.Length == 5 || strs.Length == 4)
            {
                return OptionItemId.ParseString(str);
            }
            else if (strs.Length == 2)
            {
                long id;
                if (!long.TryParse(strs[0], out id) || id < 0)
                {
                    return null;
                }
                return new IJEObjId(id, strs[1]);
            }
            else
            {
                return null;
            }

        }

        public static string ConvertToString(IEnumerable<IJEObjId> ids)
        {
            return JsonConvert.SerializeObject(ids.Select(x => x.ToString()), Formatting.None);
        }

        public static IEnumerable<IJEObjId> ConvertToHandles(string handles)
        {
            var strs = JsonConvert.DeserializeObject<IEnumerable<string>>(handles);
            // The sequence is lazy, and an entry that fails to parse becomes null in it rather
            // than being dropped.
            return strs.Select(x => IJEObjId.FromString(x));
        }
    }

    public class OptionItemId : IJEObjId
    {
        #region プロパティ

        public string Standard { get; set; }

        public long ItemId { get; set; }
        #endregion

        protected OptionItemId()
            : base()
        {

        }

        public OptionItemId(long pageNodeId, string handle, string standard, long itemId)
            : base(pageNodeId, handle)
        {
            this.Standard = standard;
            this.ItemId = itemId;
        }

        public OptionItemId(IJEObjId id, string standard, long itemId)
            : this(id.PageNodeId, id.Handle, standard, itemId)
        {

        }

        public override string ToString()
        {
            List<string> strs = new List<string>();

            strs.Add(this.Standard);
            strs.Add(this.ItemId.ToString());

            // Appends the standard and the item id, giving four fields such as "12|1A3|std|7",
            // which ParseString reads back through its four-field branch.
            return base.ToString() + IJEObjId.Separator + string.Join(IJEObjId.Separator, strs);
        }

        public static OptionItemId ParseString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            string[] strs = str.Split(Separator.ToCharArray());
            if (strs.Length != 5 && strs.Length != 4)
            {
                return null;
            }
            long pageNodeId;
            if (!long.TryParse(strs[0], out pageNodeId) || pageNodeId < 0)
            {
                return null;
            }
            OptionItemId optionItem = new OptionItemId();
            optionItem.PageNodeId = pageNodeId;
            optionItem.Handle = strs[1];
            optionItem.Standard = strs[2];
            // The fourth field is parsed into pageNodeId only after PageNodeId has been stored,
            // and it must be a non-negative number in both formats.
            if (!long.TryParse(strs[3], out pageNodeId) || pageNodeId < 0)
            {
                return null;
            }
            // With five fields, the fourth is only checked and the item id comes from the fifth;
            // with four fields, the fourth becomes the item id.
            if (strs.Length >= 5)
            {
                // 旧データ対応
                long itemId;
                if (!long.TryParse(strs[4], out itemId) || itemId < 0)
                {
                    return null;
                }
                optionItem.ItemId = itemId;
            }
            else
            {
                optionItem.ItemId = pageNodeId;
            }
            return optionItem;
        }
    }
}
