/*
 * Reads the optional catalog items selected for a symbol, inner board or cabinet, and exposes
 * their fields to report code by tag. Each GetOptionRecords overload reduces its owner to a
 * CatalogItemAttribute. The shared overload queries that attribute's option table in the catalog
 * database for the selected sequence numbers, keeps required or selected rows, and, given an
 * assembly name, sets Count from the catalog. The owner overloads then stamp location, handle and
 * page node on every record. GetOptionRecord loads a single option by id, GetValue maps a report
 * tag to a field, and Copy duplicates a record.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using EVNETO.Catalog;
using EVNETO.Cabinet;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using System.Linq;

namespace EVNETO.Report
{
	/// <summary>
	/// The constructor is private, so instances come only from the static factories, which set the
	/// fields; other code can only read them.
	/// </summary>
	internal class OptionRecord
	{
		/// <summary>
		/// Owner fields stay unset until a factory copies them from the symbol, board or cabinet;
		/// the cabinet overload leaves OwnerParentHandle null.
		/// </summary>
		public string OwnerLocation { get; private set; }
		public long OwnerPageNodeId { get; private set; }
		public string OwnerHandle { get; private set; }
		public string OwnerParentHandle { get; private set; }

		/// <summary>
		/// True when the row's REQUIRED column holds any non-null value.
		/// </summary>
		public bool IsNeed { get; private set; }
		public string Group { get; private set; }
		public long ItemId { get; private set; }
		public string Maker { get; private set; }
		public string CatalogNo { get; private set; }
		public string Category { get; private set; }
		public string Spec { get; private set; }
		/// <summary>
		/// Keys 1 to 10 are preset, so UserDef1 to UserDef10 and GetValue never miss a key;
		/// ValuesFromDataRow overwrites the values, possibly with null.
		/// </summary>
		private Dictionary<int, string> _userDef = new Dictionary<int, string> { { 1, string.Empty }, { 2, string.Empty }, { 3, string.Empty }, { 4, string.Empty }, { 5, string.Empty }, { 6, string.Empty }, { 7, string.Empty }, { 8, string.Empty }, { 9, string.Empty }, { 10, string.Empty } };
        public string UserDef1 { get { return _userDef[1]; } }
        public string UserDef2 { get { return _userDef[2]; } }
        public string UserDef3 { get { return _userDef[3]; } }
        public string UserDef4 { get { return _userDef[4]; } }
        public string UserDef5 { get { return _userDef[5]; } }
        public string UserDef6 { get { return _userDef[6]; } }
        public string UserDef7 { get { return _userDef[7]; } }
        public string UserDef8 { get { return _userDef[8]; } }
        public string UserDef9 { get { return _userDef[9]; } }
        public string UserDef10 { get { return _userDef[10]; } }
        /// <summary>
        /// Keys 1 to 5 back the numbered SPEC tags in GetValue.
        /// </summary>
        private Dictionary<int, string> _specSub = new Dictionary<int, string> {{ 1, string.Empty }, { 2, string.Empty }, { 3, string.Empty }, { 4, string.Empty }, { 5, string.Empty } };

		//個数
		public int Count { get; private set; } = 1;

        private OptionRecord()
		{
		}

		/// <summary>
		/// Maps a report tag, compared without regard to case, to a field value; unknown tags give
		/// an empty string. The do/while(false) block lets each match leave with break. SizeW,
		/// SizeH and SizeD give "-", SizeT and TAG give an empty string, and catalog fields may
		/// return null if the row had none.
		/// </summary>
		public string GetValue( string tag )
		{
			string result = string.Empty;

			do
			{
				if (string.Compare( tag, "DeviceType", true ) == 0)
				{
					//定数管理の[型名/種別]
					result = this.Category;
					break;
				}
                if (string.Compare( tag, "SizeW", true ) == 0) 
				{
					result = "-";
					break;
				}
				if (string.Compare( tag, "SizeH", true ) == 0)
				{
					result = "-";
					break;
				}
				if (string.Compare( tag, "SizeD", true ) == 0)
				{
					result = "-";
					break;
				}
				if (string.Compare( tag, "SizeT", true ) == 0)
				{
					break;
				}
				if (string.Compare( tag, "TAG", true ) == 0)
				{
					//定数管理
					result = string.Empty;
					break;
				}
				if (string.Compare( tag, "LOCATION", true ) == 0)
				{
					//受注管理[使用場所]
					result = this.OwnerLocation;
					break;
				}
				if (string.Compare( tag, "MAKER", true ) == 0)
				{
					//受注管理[製造元/製造所]
					result = this.Maker;
					break;
				}
				if (string.Compare( tag, "CATALOGNO", true ) == 0)
				{
					//受注管理[型番]
					result = this.CatalogNo;
					break;
				}
				if (string.Compare( tag, "SPEC", true ) == 0)
				{
					//受注管理[追加仕様]
					result = this.Spec;
					break;
				}
				// Any other tag starting with SPEC takes the rest as a number: Spec03 becomes 3
				// and returns the third sub-spec, while Spec6 or SpecX returns an empty string.
				// The exact tag SPEC is handled above.
				if (tag.ToUpper( ).StartsWith( "SPEC".ToUpper( ) ))
				{
					string sTag = tag.ToUpper( ).Replace( "SPEC".ToUpper( ), "" );
					int tagValue = 0;
					if (int.TryParse( sTag, out tagValue ))
					{
						if (_specSub.ContainsKey( tagValue ))
						{
							//受注管理[追加仕様詳細01～05]
							result = _specSub[tagValue];
						}
					}
					break;
				}
				// The same scheme applies to userDef tags: userDef10 gives key 10, and userDef11
				// gives an empty string.
				if (tag.ToUpper( ).StartsWith( "userDef".ToUpper( ) ))
				{
					string sTag = tag.ToUpper( ).Replace( "userDef".ToUpper( ), "" );
					int tagValue = 0;
					if (int.TryParse( sTag, out tagValue ))
					{
						if (_userDef.ContainsKey( tagValue ))
						{
							//受注管理[ユーザー定義1～10]
							result = _userDef[tagValue];
						}
					}
					break;
				}
			} while (false);

			return result;
		}

		/// <summary>
		/// Fills the catalog fields from one option-table row; GetLong and GetString supply -1 or
		/// null when a value is missing. The numbered columns userDef1 to userDef10 and SPEC1 to
		/// SPEC5 are read by walking an array copy of each dictionary's keys.
		/// </summary>
		private void ValuesFromDataRow( DataRow row )
		{
			this.ItemId = row.GetLong( "SEQNUMBER", -1 );
			this.Maker = row.GetString( "MAKER", null );
			this.CatalogNo = row.GetString( "CATALOGNO", null );
			this.Category = row.GetString( "Category", null );
			this.Spec = row.GetString( "SPEC", null );
			foreach (int i in _userDef.Keys.ToArray( ))
			{
				this._userDef[i] = row.GetString( "userDef" + i, null );
			}
			foreach (int i in _specSub.Keys.ToArray( ))
			{
				this._specSub[i] = row.GetString( "SPEC" + i, null );
			}
			// IsNeed is only ever set to true here, so a record whose row has a null REQUIRED
			// keeps false.
			var v = row["REQUIRED"];
			if (v!=DBNull.Value )
			{
				this.IsNeed = true;
			}
		}


		/// <summary>
		/// A page symbol supplies its own option attribute, and its owner fields are then copied to
		/// every returned record.
		/// </summary>
		public static List<OptionRecord> GetOptionRecords(PageSymbolRecord sym)
		{
            CatalogItemAttribute attr = sym.GetOptions();
            var optionList = GetOptionRecords(attr);
            optionList.ForEach(r =>
            {
                r.OwnerLocation = sym.LocationNo;
                r.OwnerHandle = sym.Handle;
                r.OwnerPageNodeId = sym.PageNodeId;
                r.OwnerParentHandle = sym.ParentHandle;
            });
            return optionList;
		}

		public static List<OptionRecord> GetOptionRecords( InnerBoard board )
		{
            // The board stores its options as a string that CatalogItemAttribute parses.
            CatalogItemAttribute attr = Common.Attribute.CatalogItemAttribute.FromString(board.Option);
            var optionList = GetOptionRecords(attr);
            optionList.ForEach(r =>
            {
                r.OwnerLocation = board.Location;
                r.OwnerHandle = board.Handle;
                r.OwnerPageNodeId = board.PageNodeId;
                r.OwnerParentHandle = board.ParentHandle;
            });
            return optionList;
        }

        public static List<OptionRecord> GetOptionRecords(CabinetShape cabi)
        {
            CatalogItemAttribute attr = Common.Attribute.CatalogItemAttribute.FromString(cabi.Option);
            var optionList = GetOptionRecords(attr);
            optionList.ForEach(r =>
            {
                r.OwnerLocation = cabi.Location;
                r.OwnerHandle = cabi.Handle;
                r.OwnerPageNodeId = cabi.PageNodeId;
            });
            return optionList;
        }

        /// <summary>
        /// Returns an empty list when there is no attribute, it has no items, or no rows match.
        /// </summary>
        public static List<OptionRecord> GetOptionRecords(EVNETO.Common.Attribute.CatalogItemAttribute optionAttr)
        {
            var optionRes = new List<OptionRecord>();

            if (optionAttr == null || !optionAttr.HasItem)
            {
                return optionRes;
            }

            using (var conn = new DBConnectionAdapter(EVNETO.Common.IJEApp.SystemManager.Instance.CatalogDBPath))
            {
                // Only items marked true are queried: for items {12: true, 15: false, 20: true},
                // the query reads WHERE SEQNUMBER IN (12,20) against the attribute's option table.
                string sSeqNumber = string.Join(",", optionAttr.OptionItems.Where(o => o.Value == true).Select(o => o.Key.ToString()));
                string sql = $"SELECT * FROM {optionAttr.OptionTableName} WHERE SEQNUMBER IN ({sSeqNumber})";
                DataTable dt = conn.Execute(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return optionRes;
                }

                foreach (DataRow row in dt.AsEnumerable())
                {
                    OptionRecord record = new OptionRecord();
                    record.Group = optionAttr.Group;
                    record.ValuesFromDataRow(row);
                    // A row is kept if it is required or if its SEQNUMBER is an item marked true
                    // in the attribute.
                    if (record.IsNeed)
                    {
                        optionRes.Add(record);
                    }
                    else if (optionAttr.OptionItems.ContainsKey(record.ItemId) 
                        && optionAttr.OptionItems[record.ItemId])
                    {
                        optionRes.Add(record);
                    }
                }
            }

            // With an assembly name, each record's Count is replaced on a second connection by the
            // catalog count for its group, assembly and item id; without one, every Count stays 1.
            if (!string.IsNullOrEmpty(optionAttr.AssemName))
            {
                using (var conn = new DBConnection(EVNETO.Common.IJEApp.SystemManager.Instance.CatalogDBPath, true))
                {
                    foreach (var option in optionRes.ToList())
                    {
                        int cnt = option.GetCountAt(optionAttr.AssemName, conn);
                        option.Count = cnt;
                    }
                }
            }
            return optionRes;
        }

        /// <summary>
        /// Loads one option by item id from the table named by the standard plus _Options. Returns
        /// null when no row matches, and otherwise uses the first row. Group becomes the standard,
        /// owner fields are copied only when a symbol is given, and Count stays 1.
        /// </summary>
        public static OptionRecord GetOptionRecord(OptionItemId itemId, PageSymbolRecord sym = null)
        {
            using (var conn = new DBConnectionAdapter(EVNETO.Common.IJEApp.SystemManager.Instance.CatalogDBPath))
            {
                string sql = $"SELECT * FROM {itemId.Standard}_Options "
                                    + string.Format("WHERE {0} = {1}", "SEQNUMBER", itemId.ItemId);
                DataTable dt = conn.Execute(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                DataRow row = dt.AsEnumerable().First();

                OptionRecord record = new OptionRecord();
                record.Group = itemId.Standard;
                if (sym != null)
                {
                    record.OwnerLocation = sym.LocationNo;
                    record.OwnerHandle = sym.Handle;
                    record.OwnerPageNodeId = sym.PageNodeId;
                    record.OwnerParentHandle = sym.ParentHandle;
                }
                record.ValuesFromDataRow(row);

                return record;
            }
        }

        /// <summary>
        /// Passes this record's group and item id to CatalogManager.GetCount on the caller's open
        /// connection.
        /// </summary>
        int GetCountAt(string assembly, DBConnection conn)
        {
            return CatalogManager.GetCount(this.Group, assembly, true, this.ItemId, conn);
		}

		/// <summary>
		/// Copies field by field into the new record's own dictionaries, so later changes to either
		/// record do not reach the other. Count is not copied, so the copy has 1.
		/// </summary>
		public OptionRecord Copy()
		{
			var s = this;

			OptionRecord rc = new OptionRecord();
			rc.Group = s.Group;
			rc.OwnerLocation = s.OwnerLocation;
			rc.OwnerHandle = s.OwnerHandle;
			rc.OwnerPageNodeId = s.OwnerPageNodeId;
			rc.OwnerParentHandle = s.OwnerParentHandle;
			rc.ItemId = s.ItemId;
			rc.Maker = s.Maker;
			rc.CatalogNo = s.CatalogNo;
			rc.Category = s.Category;
			rc.Spec = s.Spec;
			rc.IsNeed = s.IsNeed;
			foreach (var kvp in s._userDef)
			{
				rc._userDef[kvp.Key] = kvp.Value;
			}
			foreach (var kvp in s._specSub)
			{
				rc._specSub[kvp.Key] = kvp.Value;
			}

			return rc;
		}


    }
}
