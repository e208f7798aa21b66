/*
 * Turns two pin-list strings, one for the coil group and one for the MS group, into a flat list of
 * PinListItem rows. PinListParser splits each string on ';', lets PinListItem.Parse check and read
 * each item, then numbers the items into groups. Each group starts with the indicator type, 'P'
 * for coil or 'M' for MS, and every item gets its index within its group. A 'C' item is stored as
 * two rows, one with TerminalType2 'A' and one with 'B'. The text properties of PinListItem format
 * these rows for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Interaction;
using EVNETO.PageObject;

namespace EVNETO.Common.PinList
{
    /// <summary>
    /// 操作端子台にセットするリファレンステキストを番号文字列に変換する
    /// </summary>
    public class PinListParser
    {
        /// <summary>
        /// Collects rows from every Parse call and is not cleared between calls; rows added before
        /// a failing item stay in the list.
        /// </summary>
        public List<PinListItem> Items { get; set; }

        public PinListParser()
        {
            this.Items = new List<PinListItem>();
        }

        public bool Parse(string pinList1, string pinList2, out string errMsg)
        {
            errMsg = "";

            // An empty coil string skips straight to the MS string; errMsg then holds the first
            // error met.
            if (pinList1.Length > 0)
            {
                // Coil items are parsed before MS items, so all coil rows come first in Items.
                if (!InnerParse(pinList1, PinListItem.GroupType.Coil, out errMsg))
                {
                    return false;
                }
            }

            if (pinList2.Length > 0)
            {
                if (!InnerParse(pinList2, PinListItem.GroupType.MS, out errMsg))
                {
                    return false;
                }
            }

            return true;
        }

        private bool InnerParse(string pinList, PinListItem.GroupType groupType, out string errMsg)
        {
            errMsg = "";

            // groupNo starts at 0 and is raised by the first item, so the first group is numbered
            // 1; numbering restarts for each string.
            int groupNo = 0;
            int index = 0;

            char indicatiorType = (groupType == PinListItem.GroupType.Coil ? 'P' : 'M');

            // Example: "P,1,2;A,3,4;C,5,6,7;P,8,9;" gives group 1 with P at index 0, A at index 1
            // and C split into two rows both at index 2, then group 2 with P at index 0. The empty
            // piece after the last ';' is dropped.
            var pinItems = pinList.Split(';');

            for (var i = 0; i < pinItems.Count(); ++i)
            {
                var pinItem = pinItems[i];

                //末尾が';'の場合に空文字が入ってくるので無視する
                if (i == pinItems.Count() - 1 && pinItem.Length == 0)
                {
                    break;
                }

                PinListItem item = new PinListItem();
                if (!item.Parse(pinItem, groupType, out errMsg))
                {
                    return false;
                }

                //次のグループへ
                if (i == 0)
                {
                    // The first item must be the indicator, so that every row belongs to a group.
                    if (item.TerminalType != indicatiorType)
                    {
                        errMsg = string.Format("先頭の端子種別が{0}以外です。({1})", indicatiorType.ToString(), pinList);
                        return false;
                    }
                }

                // Each indicator starts a new group and resets the index, so the indicator itself
                // has index 0.
                if (item.TerminalType == indicatiorType)
                {
                    groupNo++;
                    index = 0;
                }

                item.GroupNo = groupNo;
                item.Index = index;
                index++;

                Items.Add(item);

                // The first row is marked as side 'A' after it has been added. The copy made from
                // it is marked 'B' and shares its GroupNo and Index.
                if (item.TerminalType == 'C')
                {
                    item.TerminalType2 = 'A';
                    var item2 = new PinListItem(item);
                    item2.TerminalType2 = 'B';
                    Items.Add(item2);
                }
            }
            return true;
        }
    }

    public class PinListItem
    {
        /// <summary>
        /// Set only by Parse or by the copy constructor.
        /// </summary>
        public GroupType GroupTypeValue { get; private set; }

        /// <summary>
        /// Holds 'P', 'M', 'A', 'B' or 'C' after a successful Parse of a non-empty item, and 0, the
        /// default char, for an empty one.
        /// </summary>
        public char TerminalType { get; set; }

        /// <summary>
        /// Used only on 'C' rows, to tell the two rows apart.
        /// </summary>
        public char TerminalType2 { get; set; }

        public List<string> Terminals { get; set; }

        public int GroupNo { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// コンタクトタイプ
        /// </summary>
        public ContactType ContactType
        {
            // In the coil group, A gives SA_NO and B gives SB_NC; in the MS group, A gives XA_XNO
            // and B gives XB_XNC. A 'C' row takes its type from TerminalType2, and indicator rows
            // give NULL.
            get
            {
                if (GroupTypeValue == GroupType.Coil)
                {
                    if (this.TerminalType == 'A' || this.TerminalType2 == 'A')
                    {
                        return ContactType.SA_NO;
                    }
                    else if (this.TerminalType == 'B' || this.TerminalType2 == 'B')
                    {
                        return ContactType.SB_NC;
                    }
                }
                else
                {
                    if (this.TerminalType == 'A' || this.TerminalType2 == 'A')
                    {
                        return ContactType.XA_XNO;
                    }
                    else if (this.TerminalType == 'B' || this.TerminalType2 == 'B')
                    {
                        return ContactType.XB_XNC;
                    }
                }
                return ContactType.NULL;
            }
        }

        public string GroupTypeText
        {
            // Built from the enum name and the group number, such as "Coil1" or "MS2".
            get { return GroupTypeValue.ToString() + GroupNo; }
        }

        public string IndexText
        {
            get
            {
                // The indicator row, at index 0, shows no index.
                if (Index == 0)
                {
                    return "";
                }
                else
                {
                    return Index.ToString();
                }
            }
        }

        public string TerminalTypeText
        {
            get
            {
                if (TerminalType == 'P')
                {
                    return "コイル";
                }
                else if (TerminalType == 'M')
                {
                    return "MS";
                }
                else if (TerminalType == 0)
                {
                    return "";
                }
                else
                {
                    // For example, an 'A' row in the coil group reads "A接点", and a 'C' row in the
                    // MS group on side B reads "C補助接点(B)".
                    var text = TerminalType.ToString();
                    text += (GroupTypeValue == GroupType.Coil) ? "接点" : "補助接点";
                    if (TerminalType == 'C')
                    {
                        text = text + "(" + TerminalType2.ToString() + ")";
                    }
                    return text;
                }
            }
        }

        public string TerminalsText
        {
            // Joins the terminals in the order they were given.
            get { return string.Join(",", Terminals); }
        }

        public string ContactText
        {
            get { return EVNETO.PageObject.ContactTypeExt.ToTextNONC(this.ContactType); }
        }

        public string RealTerminalsText
        {
            get
            {
                // A 'C' item has three terminals, and the first is paired with the second for side
                // A or with the third for side B. For "C,5,6,7", side A gives "6,5" and side B
                // gives "7,5".
                if (TerminalType == 'C')
                {
                    if (this.TerminalType2 == 'A')
                    {
                        return Terminals[1] + "," + Terminals[0];
                    }
                    else
                    {
                        return Terminals[2] + "," + Terminals[0];
                    }
                }
                else
                {
                    return this.TerminalsText;
                }
            }
        }

        public PinListItem()
        {
            // Every item starts with its own empty terminal list.
            this.Terminals = new List<string>();
        }

        public PinListItem(PinListItem other)
            : this()
        {
            this.GroupTypeValue = other.GroupTypeValue;
            this.TerminalType = other.TerminalType;
            this.TerminalType2 = other.TerminalType2;
            // The copy gets a new list holding the same terminal strings, so adding to one list
            // does not change the other.
            this.Terminals.AddRange(other.Terminals);
            this.GroupNo = other.GroupNo;
            this.Index = other.Index;
        }

        public bool Parse(string pinItem, GroupType groupType, out string errMsg)
        {
            errMsg = "";

            // The group type is recorded before any check, even for an empty or invalid item.
            this.GroupTypeValue = groupType;

            if (pinItem == "")
            {
                // An empty item is accepted with no type and no terminals.
                return true;
            }

            // The first piece is the one-letter type and the rest are terminal numbers, as in
            // "A,3,4".
            var pins = pinItem.Split(',');
            for (var i = 0; i < pins.Count(); ++i)
            {
                if (i == 0)
                {
                    if (pins[i].Length == 0)
                    {
                        errMsg = "端子種別が設定されていません。(" + pinItem + ")";
                        return false;
                    }

                    if (pins[i].Length > 1)
                    {
                        errMsg = "2文字以上の端子種別が設定されています。(" + pinItem + ")";
                        return false;
                    }

                    switch (pins[i][0])
                    {
                        // 'P' is allowed only in a coil list and 'M' only in an MS list; neither
                        // has its terminal count checked.
                        case 'P':
                            //MSのグループにコイルが設定されているのはおかしい
                            if (groupType == GroupType.Coil)
                            {
                                break;
                            }

                            errMsg = "MSの端子種別に'P'が設定されています。(" + pinItem + ")";
                            return false;
                        case 'M':
                            if (groupType == GroupType.MS)
                            {
                                break;
                            }
                            errMsg = "コイルの端子種別に'M'が設定されています。(" + pinItem + ")";
                            return false;
                        case 'A':
                        case 'B':
                            // The count includes the type letter, so A and B need exactly two
                            // terminals and C exactly three.
                            if (pins.Count() != 3)
                            {
                                errMsg = "端子番号の数が2以外です。(" + pinItem + ")";
                                return false;
                            }
                            break;
                        case 'C':
                            if (pins.Count() != 4)
                            {
                                errMsg = "端子番号の数が3以外です。(" + pinItem + ")";
                                return false;
                            }
                            break;
                        default:
                            errMsg = "未知の端子種別が設定されています。(" + pinItem + ")";
                            return false;
                    }
                    // The type is stored only after it passes the checks, so when a check fails
                    // TerminalType stays unset.
                    this.TerminalType = pins[i][0];
                }
                else
                {
                    // Terminal texts are kept as given, including empty ones such as the middle
                    // part of "A,,4".
                    this.Terminals.Add(pins[i]);
                }
            }
            return true;
        }

        public enum GroupType
        {
            Coil,
            MS
        }
    }
}
