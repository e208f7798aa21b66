/*
 * Packs a catalog selection (a group, an assembly name, main item ids, and option ids each with a
 * required flag) into one pipe-separated string and parses it back. ToString always writes the
 * "[V2]" layout, while FromString reads that layout and an older one with one main item and no
 * assembly name. FromAssembly fills the same fields straight from a CatalogAssembly.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Catalog;

namespace EVNETO.Common.Attribute
{
    public class CatalogItemAttribute
    {
        const string Version2 = "[V2]";
        const string Separator = "|";

        public List<long> MainItems { get; private set; } = new List<long>();
        public Dictionary<long, bool> OptionItems { get; private set; } = new Dictionary<long, bool>();
        public string AssemName { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;

        public long ParentId
        {
            get
            {
                if (MainItems.Any())
                    return MainItems.First();
                return -1;
            }
        }

        public string OptionTableName
        {
            get
            {
                if (string.IsNullOrEmpty(Group))
                    return null;
                return Group + "_Options";
            }
        }

        /// <summary>
        /// True only when options exist; main items alone do not count.
        /// </summary>
        public bool HasItem => OptionItems.Count > 0;

        /// <summary>
        /// For Group "G", AssemName "A", main items 5 and 7 and option 3 required, the result is
        /// "[V2]|G|A|5,7|3,1". The options field is left out when empty, and a blank Group gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Group))
            {
                return string.Empty;
            }

            List<string? >strs = new List<string>();
            strs.Add(Version2);
            strs.Add(Group);
            strs.Add(AssemName);
            strs.Add(string.Join(",", MainItems.Select(id => id.ToString())));
            if( OptionItems.Any())
            {
                strs.Add(string.Join(",", OptionItems.Select( kv => kv.Key.ToString() + "," +  ((kv.Value)?1:0).ToString() ) ));
            }
              
            return string.Join(separator: Separator, strs);

        }

        /// <summary>
        /// Null or empty input gives null; text starting with [V2] goes to FromStringV2, and
        /// anything else is read as Group|mainId|optionId|flag|...
        /// </summary>
        public static CatalogItemAttribute? FromString(string str)
        {
            if (string.IsNullOrEmpty(str)) return null;

            if( str.StartsWith(Version2))
            {
                return FromStringV2(str);
            }

            string[] strs = str.Split(Separator.ToCharArray());
            if (strs.Count() < 2) return null;

            CatalogItemAttribute item = new CatalogItemAttribute();

            if (string.IsNullOrWhiteSpace(strs[0])) return null;

            item.Group = strs[0];

            long itemId = -1;
            if (!long.TryParse(strs[1], out itemId)) return null;

            item.MainItems.Add(itemId);

            if (strs.Count() < 3) return item;

            // Reads pairs from index 2 while a partner remains, so "G|9|4|1|6" gives main item 9
            // and option 4 required, and the unpaired 6 is dropped. A non-numeric option id skips
            // its pair, a non-numeric flag counts as not required, and a repeated option id makes
            // Dictionary.Add throw.
            for (int i = 2; i < strs.Count()-1; i += 2)
            {
                int optionId = 0;
                if (int.TryParse(strs[i], out optionId))
                {
                    int isRequiredInt = 0;
                    bool isRequired = false;
                    if (int.TryParse(strs[i + 1], out isRequiredInt))
                    {
                        isRequired = isRequiredInt == 1;
                    }
                    item.OptionItems.Add( optionId, isRequired);
                }
            }

            return item;
        }

        private static CatalogItemAttribute? FromStringV2(string strVal)
        {
            // Skips the prefix and the separator after it, so "[V2]|G|A|5,7" leaves "G|A|5,7".
            var t = strVal.Substring(Version2.Length + Separator.Length);
            string[] strs = t.Split(Separator.ToCharArray());

            if (strs.Count() < 2) return null;

            if (string.IsNullOrWhiteSpace(strs[0])) return null;

            CatalogItemAttribute item = new CatalogItemAttribute();
            item.Group = strs[0];
            item.AssemName = strs[1];
            // Main ids that do not parse as long are skipped.
            var ids = strs[2].Split(",".ToCharArray());
            foreach (string s in ids)
            {
                long itemId = 0;
                if (long.TryParse(s, out itemId))
                {
                    item.MainItems.Add(itemId);
                }
            }

            if (strs.Length > 3)
            {
                var options = strs[3].Split(",".ToCharArray());
                // Entries alternate id and flag; an odd trailing entry is ignored, a later
                // duplicate id overwrites an earlier one, and a non-numeric entry makes
                // Convert.ToInt32 throw instead of being skipped.
                for (int i = 0; i < options.Length - 1; i += 2)
                {
                    int optionId = Convert.ToInt32(options[i]);
                    bool isRequired = Convert.ToInt32(options[i+1]) == 1;
                    item.OptionItems[optionId] = isRequired;
                }
            }

            return item;
        }

        /// <summary>
        /// Main items are the SeqNumbers of the display items that are not options; each record
        /// flagged as an option item is cast to OptionRecord to read its Required flag.
        /// </summary>
        internal static CatalogItemAttribute? FromAssembly(CatalogAssembly assem)
        {
            if(assem == null ) return null;
                
            CatalogItemAttribute item = new CatalogItemAttribute();
            item.Group = assem.Group;
            item.AssemName = assem.Name;
            item.MainItems.AddRange( assem.DisplayItems.Where( x => !x.IsOption).Select(y => y.SeqNumber));

            foreach( var r in assem.Records.Where( x => x.IsOptionItem ))
            {
                var opRecord = r as OptionRecord;
                item.OptionItems[r.SeqNumber] = opRecord!.Required;
            }

            return item;
        }
    }
}
