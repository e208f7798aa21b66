/*
 * Wraps a page symbol record so its data can be shown and edited as flat, labelled properties in a
 * grid that reads the Browsable and DisplayName attributes. A few properties pass straight through
 * to base members or build display text from them (Primary, Category). Most properties read and
 * write entries in the dictionary returned by GetAllAttributeRows, through GetAttributeValue and
 * SetAttributeValue. Change tracking works in two steps: AcceptChanges stores a copy of the
 * current state in _originalSymbol, and HasChange later compares readable, writable public
 * properties against that copy by reflection. Until AcceptChanges has been called once, HasChange
 * reports no change.
 */
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace EVNETO.GUI.DataEx
{
    /// <summary>
    /// Derives from PageSymbolRecord, so it can be passed wherever that type is expected. It
    /// re-exposes selected base members with `new` or `override` so they carry grid attributes.
    /// </summary>
    class BrowsablePageSymbolRecord : EVNETO.PageObject.PageSymbolRecord
    {
        /// <summary>
        /// Baseline snapshot made by AcceptChanges. It stays null until the first call, and while
        /// it is null HasChange returns false. It is the only state HasChange compares against.
        /// </summary>
        BrowsablePageSymbolRecord _originalSymbol;

        /// <summary>
        /// Copy constructor. The base part is built from sym, and sym may itself be a wrapper,
        /// which is how AcceptChanges builds its snapshot from this object.
        /// </summary>
        public BrowsablePageSymbolRecord(EVNETO.PageObject.PageSymbolRecord sym) : base(sym)
        {
            // Address is declared only on this class, so it is carried over here when sym is a
            // wrapper; otherwise it starts null. Without this step the snapshot would hold a null
            // Address, and HasChange would report a change for any record whose Address is set.
            if (sym is BrowsablePageSymbolRecord)
            {
                Address = (sym as BrowsablePageSymbolRecord).Address;
            }
        }

        /// <summary>
        /// Sets the current values as the baseline for HasChange. Each call replaces the previous
        /// baseline. The copy goes through the constructor above, so Address is included.
        /// </summary>
        public void AcceptChanges()
        {
            this._originalSymbol = new BrowsablePageSymbolRecord(this);
        }

        /// <summary>
        /// Hides the base Tag with `new` only to attach grid attributes; reads and writes go
        /// straight to base.Tag. Code that holds the object as a PageSymbolRecord binds to the base
        /// member instead, because `new` members are chosen by the static type.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"器具番号")]
        public new String Tag
        {
            get { return base.Tag; }
            set { base.Tag = value; }
        }
        /// <summary>
        /// Hides the base Location and maps to LocationNo instead, so editing the grid's location
        /// cell changes LocationNo.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"ロケーション")]
        public new String Location
        {
            get { return this.LocationNo; }
            set { this.LocationNo = value; }
        }
        [Browsable(true)]
        [DisplayName(@"メーカー")]
        public new String Maker
        {
            get { return base.Maker; }
            set { base.Maker = value; }
        }
        [Browsable(true)]
        [DisplayName(@"型番")]
        public new String CatalogNo
        {
            get { return base.CatalogNo; }
            set { base.CatalogNo = value; }
        }
        /// <summary>
        /// Only the getter is overridden, to attach Browsable(true). The value returned is still
        /// the base one.
        /// </summary>
        [Browsable(true)]
        public override string Handle
        {
            get
            {
                return base.Handle;
            }
        }
        /// <summary>
        /// Same pattern as Handle: the getter is overridden only so the node id is listed in the
        /// grid.
        /// </summary>
        [Browsable(true)]
        public override long PageNodeId
        {
            get
            {
                return base.PageNodeId;
            }
        }
        /// <summary>
        /// A plain auto-property that is not backed by the attribute rows. It keeps its value only
        /// in this object and in copies made by the constructor.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"アドレス")]
        public String Address { get; set; }
        [Browsable(true)]
        [DisplayName(@"プライマリー/親")]
        public String Primary
        {
            get
            {
                if (this.SymbolGroupType == SymbolGroupType.Primary)
                {
                    return "P";
                }
                else if (this.IsParent)
                {
                    return "親";
                }
                return null;
            }
        }
        /// <summary>
        /// Turns the base category code into a display label, matching codes case-insensitively.
        /// For example, base "setten" with Contact SB_NC gives "B接点", and "tanshi" gives "端子". A
        /// null base category stays null, and unknown codes pass through unchanged.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"種別")]
        public override String Category
        {
            get
            {
                String cat = base.Category;
                if (cat != null)
                {
                    if (String.Compare(cat, "SETTEN", ignoreCase: true) == 0)
                    {
                        // Only these four contact types are mapped. A SETTEN record with any other
                        // contact value returns the base string as it was, in its original casing.
                        if (this.Contact == ContactType.SA_NO)
                        {
                            cat = "A接点";
                        }
                        else if (this.Contact == ContactType.SB_NC)
                        {
                            cat = "B接点";
                        }
                        else if (this.Contact == ContactType.XA_XNO)
                        {
                            cat = "A補助接点";
                        }
                        else if (this.Contact == ContactType.XB_XNC)
                        {
                            cat = "B補助接点";
                        }
                    } else if (String.Compare(cat, "TANSHI", ignoreCase: true) == 0)
                    {
                        cat = "端子";
                    } else if (String.Compare(cat, "DEVICE", ignoreCase: true) == 0)
                    {
                        cat = "機器";
                    }
                    else if (String.Compare(cat, "CIRCUIT", ignoreCase: true) == 0)
                    {
                        // CIRCUIT is blanked rather than translated, so circuit records show an
                        // empty category cell instead of the code.
                        cat = String.Empty;
                    }
                }

                return cat;
            }
        }

        /// <summary>
        /// Looks a name up in the attribute rows, first as given and then in upper case. For
        /// example, "Family" can still find a row stored as "FAMILY" when the first lookup misses.
        /// A found key with a null value gives an empty string, while a missing key or a missing
        /// dictionary gives null, so callers can tell an absent attribute from a blank one.
        /// </summary>
        protected String GetAttributeValue(String name)
        {
            IDictionary<String, String> rows = this.GetAllAttributeRows();
            if (rows == null)
            {
                return null;
            }
            // This starting value is overwritten by each TryGetValue call through the out
            // parameter, so it never reaches the caller.
            String val = String.Empty;
            if (rows.TryGetValue(name, out val))
            {
                return (val == null? String.Empty: val);
            }
            // Fallback lookup. If the dictionary compares keys case-sensitively, an entry stored
            // as "COMMENT1" is reached only here. A mixed-case key such as "comment1" is reached
            // by neither lookup in that case.
            if (rows.TryGetValue(name.ToUpper(), out val))
            {
                return (val == null ? String.Empty : val);
            }
            return null;
        }

        /// <summary>
        /// Updates an existing row only, trying the same two key forms as GetAttributeValue. It
        /// never adds a key, so setting an attribute the symbol lacks is silently dropped and the
        /// getter keeps returning null. Null is stored as an empty string, so after writing null a
        /// later read returns "" rather than null.
        /// </summary>
        protected void SetAttributeValue(String name, String val)
        {
            IDictionary<String, String> rows = this.GetAllAttributeRows();
            if (rows == null)
            {
                return;
            }
            // The exact name wins when both forms exist, in the same order as the getter, so a get
            // and a set for one name touch the same entry.
            if (rows.ContainsKey(name))
            {
                rows[name] = (val == null ? String.Empty : val);
            } else if (rows.ContainsKey(name.ToUpper()))
            {
                rows[name.ToUpper()] = (val == null? String.Empty: val);
            }
        }

        /// <summary>
        /// From here on most properties are thin wrappers over the attribute rows, keyed by a
        /// string literal that matches the property name. A misspelt key compiles fine and simply
        /// reads null and ignores writes.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"文字記号")]
        public String Family {
            get { return GetAttributeValue("Family"); }
            set
            {
                SetAttributeValue("Family", value);
            } }
        [Browsable(true)]
        [DisplayName(@"コメント1")]
        public String Comment1 {
            get { return GetAttributeValue("Comment1"); }
            set
            {
                SetAttributeValue("Comment1", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"コメント2")]
        public String Comment2 {
            get { return GetAttributeValue("Comment2"); }
            set
            {
                SetAttributeValue("Comment2", value);
            }
        }
        /// <summary>
        /// The getter and setter take different paths. Reading goes through base.GroupNo, while
        /// writing goes to the "GroupNo" attribute row via SetAttributeValue, which does nothing if
        /// no such row exists.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"グループNo")]
        public new String GroupNo
        {
            get { return base.GroupNo; }
            set
            {
                SetAttributeValue("GroupNo", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"インデックス")]
        public String Index
        {
            // Index is a row named "Index" like the others. It has no connection to any list
            // position of the symbol.
            get { return GetAttributeValue("Index"); }
            set
            {
                SetAttributeValue("Index", value);
            }
        }
        /// <summary>
        /// Model, CountA, CountB and PinList form one set; Model2 through PinList2 below repeat it
        /// as separate rows with a 2 suffix. Counts and pin lists are kept as raw strings, with no
        /// parsing or range checks here.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"接点モデル")]
        public String Model
        {
            get { return GetAttributeValue("Model"); }
            set
            {
                SetAttributeValue("Model", value);
            }
        }
        /// <summary>
        /// Kept as text, so a non-numeric value is stored as entered, and HasChange compares it as
        /// text.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"A接点上限")]
        public String CountA
        {
            get { return GetAttributeValue("CountA"); }
            set
            {
                SetAttributeValue("CountA", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"B接点上限")]
        public String CountB
        {
            get { return GetAttributeValue("CountB"); }
            set
            {
                SetAttributeValue("CountB", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"端子リスト")]
        public String PinList
        {
            get { return GetAttributeValue("PinList"); }
            set
            {
                SetAttributeValue("PinList", value);
            }
        }
        /// <summary>
        /// Second contact-model set. It is read and written independently of Model, so changing one
        /// never touches the other.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"接点モデル2")]
        public String Model2
        {
            get { return GetAttributeValue("Model2"); }
            set
            {
                SetAttributeValue("Model2", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"A接点上限2")]
        public String CountA2
        {
            get { return GetAttributeValue("CountA2"); }
            set
            {
                SetAttributeValue("CountA2", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"B接点上限2")]
        public String CountB2
        {
            get { return GetAttributeValue("CountB2"); }
            set
            {
                SetAttributeValue("CountB2", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"端子リスト2")]
        public String PinList2
        {
            get { return GetAttributeValue("PinList2"); }
            set
            {
                SetAttributeValue("PinList2", value);
            }
        }
        /// <summary>
        /// Spec and Spec1 to Spec5 are independent string rows, and nothing here links their
        /// values.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"定格")]
        public String Spec
        {
            get { return GetAttributeValue("Spec"); }
            set
            {
                SetAttributeValue("Spec", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"定格補助1")]
        public String Spec1
        {
            get { return GetAttributeValue("Spec1"); }
            set
            {
                SetAttributeValue("Spec1", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"定格補助2")]
        public String Spec2
        {
            get { return GetAttributeValue("Spec2"); }
            set
            {
                SetAttributeValue("Spec2", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"定格補助3")]
        public String Spec3
        {
            get { return GetAttributeValue("Spec3"); }
            set
            {
                SetAttributeValue("Spec3", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"定格補助4")]
        public String Spec4
        {
            get { return GetAttributeValue("Spec4"); }
            set
            {
                SetAttributeValue("Spec4", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"定格補助5")]
        public String Spec5
        {
            get { return GetAttributeValue("Spec5"); }
            set
            {
                SetAttributeValue("Spec5", value);
            }
        }
        /// <summary>
        /// UserDef01 to UserDef15 map one-to-one to rows of the same name, and the number in each
        /// grid label matches the number in its key.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"ユーザ定義01")]
        public String UserDef01
        {
            get { return GetAttributeValue("UserDef01"); }
            set
            {
                SetAttributeValue("UserDef01", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義02")]
        public String UserDef02
        {
            get { return GetAttributeValue("UserDef02"); }
            set
            {
                SetAttributeValue("UserDef02", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義03")]
        public String UserDef03
        {
            get { return GetAttributeValue("UserDef03"); }
            set
            {
                SetAttributeValue("UserDef03", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義04")]
        public String UserDef04
        {
            get { return GetAttributeValue("UserDef04"); }
            set
            {
                SetAttributeValue("UserDef04", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義05")]
        public String UserDef05
        {
            get { return GetAttributeValue("UserDef05"); }
            set
            {
                SetAttributeValue("UserDef05", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義06")]
        public String UserDef06
        {
            get { return GetAttributeValue("UserDef06"); }
            set
            {
                SetAttributeValue("UserDef06", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義07")]
        public String UserDef07
        {
            get { return GetAttributeValue("UserDef07"); }
            set
            {
                SetAttributeValue("UserDef07", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義08")]
        public String UserDef08
        {
            get { return GetAttributeValue("UserDef08"); }
            set
            {
                SetAttributeValue("UserDef08", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義09")]
        public String UserDef09
        {
            get { return GetAttributeValue("UserDef09"); }
            set
            {
                SetAttributeValue("UserDef09", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義10")]
        public String UserDef10
        {
            get { return GetAttributeValue("UserDef10"); }
            set
            {
                SetAttributeValue("UserDef10", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義11")]
        public String UserDef11
        {
            get { return GetAttributeValue("UserDef11"); }
            set
            {
                SetAttributeValue("UserDef11", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義12")]
        public String UserDef12
        {
            get { return GetAttributeValue("UserDef12"); }
            set
            {
                SetAttributeValue("UserDef12", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義13")]
        public String UserDef13
        {
            get { return GetAttributeValue("UserDef13"); }
            set
            {
                SetAttributeValue("UserDef13", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義14")]
        public String UserDef14
        {
            get { return GetAttributeValue("UserDef14"); }
            set
            {
                SetAttributeValue("UserDef14", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"ユーザ定義15")]
        public String UserDef15
        {
            get { return GetAttributeValue("UserDef15"); }
            set
            {
                SetAttributeValue("UserDef15", value);
            }
        }

        /// <summary>
        /// Terminals 01 to 20 each have three rows: a number, an address and a description, keyed
        /// as TerminalNN, TerminalNNAddr and TerminalNNDesc. Keys use two digits while labels use
        /// plain numbers, so label 番号1 belongs to key Terminal01.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"番号1")]
        public String Terminal01
        {
            get { return GetAttributeValue("Terminal01"); }
            set
            {
                SetAttributeValue("Terminal01", value);
            }
        }
        /// <summary>
        /// A per-terminal attribute row, separate from the symbol's own Address auto-property
        /// above.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"アドレス1")]
        public String Terminal01Addr
        {
            get { return GetAttributeValue("Terminal01Addr"); }
            set
            {
                SetAttributeValue("Terminal01Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明1")]
        public String Terminal01Desc
        {
            get { return GetAttributeValue("Terminal01Desc"); }
            set
            {
                SetAttributeValue("Terminal01Desc", value);
            }
        }


        /// <summary>
        /// Same triple for terminal 2. Each block differs only in the number inside its key and
        /// label strings, so copying a block means changing all three of them.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"番号2")]
        public String Terminal02
        {
            get { return GetAttributeValue("Terminal02"); }
            set
            {
                SetAttributeValue("Terminal02", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス2")]
        public String Terminal02Addr
        {
            get { return GetAttributeValue("Terminal02Addr"); }
            set
            {
                SetAttributeValue("Terminal02Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明2")]
        public String Terminal02Desc
        {
            get { return GetAttributeValue("Terminal02Desc"); }
            set
            {
                SetAttributeValue("Terminal02Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号3")]
        public String Terminal03
        {
            get { return GetAttributeValue("Terminal03"); }
            set
            {
                SetAttributeValue("Terminal03", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス3")]
        public String Terminal03Addr
        {
            get { return GetAttributeValue("Terminal03Addr"); }
            set
            {
                SetAttributeValue("Terminal03Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明3")]
        public String Terminal03Desc
        {
            get { return GetAttributeValue("Terminal03Desc"); }
            set
            {
                SetAttributeValue("Terminal03Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号4")]
        public String Terminal04
        {
            get { return GetAttributeValue("Terminal04"); }
            set
            {
                SetAttributeValue("Terminal04", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス4")]
        public String Terminal04Addr
        {
            get { return GetAttributeValue("Terminal04Addr"); }
            set
            {
                SetAttributeValue("Terminal04Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明4")]
        public String Terminal04Desc
        {
            get { return GetAttributeValue("Terminal04Desc"); }
            set
            {
                SetAttributeValue("Terminal04Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号5")]
        public String Terminal05
        {
            get { return GetAttributeValue("Terminal05"); }
            set
            {
                SetAttributeValue("Terminal05", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス5")]
        public String Terminal05Addr
        {
            get { return GetAttributeValue("Terminal05Addr"); }
            set
            {
                SetAttributeValue("Terminal05Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明5")]
        public String Terminal05Desc
        {
            get { return GetAttributeValue("Terminal05Desc"); }
            set
            {
                SetAttributeValue("Terminal05Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号6")]
        public String Terminal06
        {
            get { return GetAttributeValue("Terminal06"); }
            set
            {
                SetAttributeValue("Terminal06", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス6")]
        public String Terminal06Addr
        {
            get { return GetAttributeValue("Terminal06Addr"); }
            set
            {
                SetAttributeValue("Terminal06Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明6")]
        public String Terminal06Desc
        {
            get { return GetAttributeValue("Terminal06Desc"); }
            set
            {
                SetAttributeValue("Terminal06Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号7")]
        public String Terminal07
        {
            get { return GetAttributeValue("Terminal07"); }
            set
            {
                SetAttributeValue("Terminal07", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス7")]
        public String Terminal07Addr
        {
            get { return GetAttributeValue("Terminal07Addr"); }
            set
            {
                SetAttributeValue("Terminal07Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明7")]
        public String Terminal07Desc
        {
            get { return GetAttributeValue("Terminal07Desc"); }
            set
            {
                SetAttributeValue("Terminal07Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号8")]
        public String Terminal08
        {
            get { return GetAttributeValue("Terminal08"); }
            set
            {
                SetAttributeValue("Terminal08", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス8")]
        public String Terminal08Addr
        {
            get { return GetAttributeValue("Terminal08Addr"); }
            set
            {
                SetAttributeValue("Terminal08Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明8")]
        public String Terminal08Desc
        {
            get { return GetAttributeValue("Terminal08Desc"); }
            set
            {
                SetAttributeValue("Terminal08Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号9")]
        public String Terminal09
        {
            get { return GetAttributeValue("Terminal09"); }
            set
            {
                SetAttributeValue("Terminal09", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス9")]
        public String Terminal09Addr
        {
            get { return GetAttributeValue("Terminal09Addr"); }
            set
            {
                SetAttributeValue("Terminal09Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明9")]
        public String Terminal09Desc
        {
            get { return GetAttributeValue("Terminal09Desc"); }
            set
            {
                SetAttributeValue("Terminal09Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号10")]
        public String Terminal10
        {
            get { return GetAttributeValue("Terminal10"); }
            set
            {
                SetAttributeValue("Terminal10", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス10")]
        public String Terminal10Addr
        {
            get { return GetAttributeValue("Terminal10Addr"); }
            set
            {
                SetAttributeValue("Terminal10Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明10")]
        public String Terminal10Desc
        {
            get { return GetAttributeValue("Terminal10Desc"); }
            set
            {
                SetAttributeValue("Terminal10Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号11")]
        public String Terminal11
        {
            get { return GetAttributeValue("Terminal11"); }
            set
            {
                SetAttributeValue("Terminal11", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス11")]
        public String Terminal11Addr
        {
            get { return GetAttributeValue("Terminal11Addr"); }
            set
            {
                SetAttributeValue("Terminal11Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明11")]
        public String Terminal11Desc
        {
            get { return GetAttributeValue("Terminal11Desc"); }
            set
            {
                SetAttributeValue("Terminal11Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号12")]
        public String Terminal12
        {
            get { return GetAttributeValue("Terminal12"); }
            set
            {
                SetAttributeValue("Terminal12", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス12")]
        public String Terminal12Addr
        {
            get { return GetAttributeValue("Terminal12Addr"); }
            set
            {
                SetAttributeValue("Terminal12Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明12")]
        public String Terminal12Desc
        {
            get { return GetAttributeValue("Terminal12Desc"); }
            set
            {
                SetAttributeValue("Terminal12Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号13")]
        public String Terminal13
        {
            get { return GetAttributeValue("Terminal13"); }
            set
            {
                SetAttributeValue("Terminal13", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス13")]
        public String Terminal13Addr
        {
            get { return GetAttributeValue("Terminal13Addr"); }
            set
            {
                SetAttributeValue("Terminal13Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明13")]
        public String Terminal13Desc
        {
            get { return GetAttributeValue("Terminal13Desc"); }
            set
            {
                SetAttributeValue("Terminal13Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号14")]
        public String Terminal14
        {
            get { return GetAttributeValue("Terminal14"); }
            set
            {
                SetAttributeValue("Terminal14", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス14")]
        public String Terminal14Addr
        {
            get { return GetAttributeValue("Terminal14Addr"); }
            set
            {
                SetAttributeValue("Terminal14Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明14")]
        public String Terminal14Desc
        {
            get { return GetAttributeValue("Terminal14Desc"); }
            set
            {
                SetAttributeValue("Terminal14Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号15")]
        public String Terminal15
        {
            get { return GetAttributeValue("Terminal15"); }
            set
            {
                SetAttributeValue("Terminal15", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス15")]
        public String Terminal15Addr
        {
            get { return GetAttributeValue("Terminal15Addr"); }
            set
            {
                SetAttributeValue("Terminal15Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明15")]
        public String Terminal15Desc
        {
            get { return GetAttributeValue("Terminal15Desc"); }
            set
            {
                SetAttributeValue("Terminal15Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号16")]
        public String Terminal16
        {
            get { return GetAttributeValue("Terminal16"); }
            set
            {
                SetAttributeValue("Terminal16", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス16")]
        public String Terminal16Addr
        {
            get { return GetAttributeValue("Terminal16Addr"); }
            set
            {
                SetAttributeValue("Terminal16Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明16")]
        public String Terminal16Desc
        {
            get { return GetAttributeValue("Terminal16Desc"); }
            set
            {
                SetAttributeValue("Terminal16Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号17")]
        public String Terminal17
        {
            get { return GetAttributeValue("Terminal17"); }
            set
            {
                SetAttributeValue("Terminal17", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス17")]
        public String Terminal17Addr
        {
            get { return GetAttributeValue("Terminal17Addr"); }
            set
            {
                SetAttributeValue("Terminal17Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明17")]
        public String Terminal17Desc
        {
            get { return GetAttributeValue("Terminal17Desc"); }
            set
            {
                SetAttributeValue("Terminal17Desc", value);
            }
        }


        [Browsable(true)]
        [DisplayName(@"番号18")]
        public String Terminal18
        {
            get { return GetAttributeValue("Terminal18"); }
            set
            {
                SetAttributeValue("Terminal18", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス18")]
        public String Terminal18Addr
        {
            get { return GetAttributeValue("Terminal18Addr"); }
            set
            {
                SetAttributeValue("Terminal18Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明18")]
        public String Terminal18Desc
        {
            get { return GetAttributeValue("Terminal18Desc"); }
            set
            {
                SetAttributeValue("Terminal18Desc", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"番号19")]
        public String Terminal19
        {
            get { return GetAttributeValue("Terminal19"); }
            set
            {
                SetAttributeValue("Terminal19", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス19")]
        public String Terminal19Addr
        {
            get { return GetAttributeValue("Terminal19Addr"); }
            set
            {
                SetAttributeValue("Terminal19Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明19")]
        public String Terminal19Desc
        {
            get { return GetAttributeValue("Terminal19Desc"); }
            set
            {
                SetAttributeValue("Terminal19Desc", value);
            }
        }


        /// <summary>
        /// Terminal20 is the last slot. Terminal rows beyond it have no property here, so they are
        /// neither shown nor checked by HasChange.
        /// </summary>
        [Browsable(true)]
        [DisplayName(@"番号20")]
        public String Terminal20
        {
            get { return GetAttributeValue("Terminal20"); }
            set
            {
                SetAttributeValue("Terminal20", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"アドレス20")]
        public String Terminal20Addr
        {
            get { return GetAttributeValue("Terminal20Addr"); }
            set
            {
                SetAttributeValue("Terminal20Addr", value);
            }
        }
        [Browsable(true)]
        [DisplayName(@"説明20")]
        public String Terminal20Desc
        {
            get { return GetAttributeValue("Terminal20Desc"); }
            set
            {
                SetAttributeValue("Terminal20Desc", value);
            }
        }

        /// <summary>
        /// True when any readable, writable public instance property now differs from the snapshot
        /// made by AcceptChanges. It reads each property through its getter on both objects and
        /// returns at the first difference. Values are compared by their ToString text, and null
        /// matches only null. So an attribute going from null (row absent) to "" counts as a
        /// change, while rewriting a row with the same text does not.
        /// </summary>
        public bool HasChange
        {
            get
            {
                // No baseline yet, so nothing can have changed.
                if (this._originalSymbol == null)
                {
                    return false;
                }
                // GetType() gives the runtime type, and only public instance properties are
                // considered.
                PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo p in properties)
                {
                    // Getter-only properties such as Primary are skipped, so derived display
                    // values never count as changes on their own.
                    if (p.CanRead && p.CanWrite)
                    {
                        // inherit: false reads only attributes declared on the property itself.
                        // Only an explicit Browsable(false) excludes a property; properties with
                        // no Browsable attribute at all are still compared.
                        object[] attributes = p.GetCustomAttributes(inherit: false);
                        if (attributes.Any(attr => (attr is System.ComponentModel.BrowsableAttribute) && !(attr as System.ComponentModel.BrowsableAttribute).Browsable))
                        {
                            continue;
                        }
                        Object val1 = p.GetValue(this, null);
                        Object val2 = p.GetValue(this._originalSymbol, null);
                        // When both values are null they are equal, and the property is passed
                        // over.
                        if (val1 != null || val2 != null)
                        {
                            if (val1 != null && val2 != null)
                            {
                                // Both values are present, so their text is compared; for example
                                // "10" and "10" are equal even if the row was written again in
                                // between.
                                if (val1.ToString() != val2.ToString())
                                {
                                    return true;
                                }
                            } else if (val1 != val2)
                            {
                                // Exactly one side is null here, so this reference comparison is
                                // always true and the change is reported.
                                return true;
                            }
                        }
                    }
                }
                // Reached only when every compared property matched its baseline value.
                return false;
            }
        }
    }
}
