/*
 * Builds title-block attribute lists and places them in a drawing as stacked attributes.
 * TitleBlockInfo is an AttributeField with a creation flag and two descriptive strings, and
 * TitleBlockSetting holds a list of them. TitleBlockFactory.Create hands that list to
 * AttributeFactory together with a callback that positions each attribute below the previous one.
 * It then loads and saves a TitleBlockSymbol for every object id the factory produced. The
 * remaining methods gather candidate entries from four sources: the drawing's attribute
 * definitions, the M_Attribute table in the master database, per-info Tag/Prompt rows, or the
 * fixed project and page tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.Runtime;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.ProjectObject
{
    public class TitleBlockInfo : AttributeField
    {
        public TitleBlockInfo() { }

        public TitleBlockInfo(AttributeField attr) : base(attr) { }

        public TitleBlockInfo(AttributeDefinition attdef) : base(attdef)
        {
            IsCreate = true;
        }

        public TitleBlockInfo(AttributeReference attref) : base(attref)
        {
            IsCreate = true;
        }

        /// <summary>
        /// Set to true only by the AttributeDefinition and AttributeReference constructors, so it
        /// marks entries read from drawing objects; the default and copy constructors leave it
        /// false.
        /// </summary>
        public bool IsCreate;

        public string Type = String.Empty;

        public string Info = String.Empty;
    }

    public class TitleBlockSetting
    {
        public TitleBlockSetting() { }

        /// <summary>
        /// Returns a new list typed as the base class, but its elements are the same TitleBlockInfo
        /// objects as in InfoList, so positions assigned during Create are visible through InfoList
        /// afterwards.
        /// </summary>
        public List<AttributeField> GetAttributeField()
        {
            List<AttributeField> list = new List<AttributeField>();
            foreach (TitleBlockInfo tbInfo in InfoList)
            {
                list.Add(tbInfo);
            }
            return list;
        }

        public List<TitleBlockInfo> InfoList = new List<TitleBlockInfo>();
    }

    public class TitleBlockFactory
    {
        public TitleBlockFactory() { }

        /// <summary>
        /// Returns false when AttributeFactory.CreateAttributes fails, and in that case no
        /// TitleBlockSymbol is touched. The startPos parameter is captured and advanced by the
        /// callback, so attributes are laid out downward in list order.
        /// </summary>
        public bool Create(Transaction tr, Database db, TitleBlockSetting setting, Point3d startPos)
        {
            AttributeFactory factory = new AttributeFactory();
            // Each call places the attribute one text height below the current startPos, then
            // lowers startPos by that height plus a 0.5 gap. For example, with Y=100 and height
            // 2.5, the first attribute goes to Y=97.5 and startPos becomes 97, so the next one
            // lands at 94.5. Z is reset to 0 after the first call.
            Action<AttributeField> del = att =>
            {
                double textHeight = DwgInfoUtils.GetTextHeight(tr, db, att.TextStyle);

                att.Position = new Point3d(startPos.X, startPos.Y - textHeight, startPos.Z);
                startPos = new Point3d(startPos.X, startPos.Y - textHeight - 0.5, 0);
            };
            if (!factory.CreateAttributes(tr, db, setting.GetAttributeField(), del, true))
                return false;

            if (0 < factory.ObjectIds.Count)
            {
                foreach (var id in factory.ObjectIds)
                {
                    // For each created id, AppLoad runs before AppSave, so the symbol's data is
                    // read in the same transaction before it is written back.
                    TitleBlockSymbol node = new TitleBlockSymbol(id);
                    node.AppLoad(tr, db);
                    node.AppSave(tr, db);
                }
            }
            return true;
        }

        /// <summary>
        /// Collects every ATTDEF entity in the drawing through an editor selection and returns an
        /// empty list when the selection status is not OK. Only the first definition with a given
        /// tag is kept; later definitions with the same tag are logged and skipped.
        /// </summary>
        public List<TitleBlockInfo> GetAttrDefAll(Transaction tr, Database db, Editor ed)
        {
            List<TitleBlockInfo> ret = new List<TitleBlockInfo>();
            var filterlist = new[]
            {
                new TypedValue((int) DxfCode.Start, "ATTDEF")
            };
            SelectionFilter filter = new SelectionFilter(filterlist);
            PromptSelectionResult pRes = ed.SelectAll(filter);
            if (pRes.Status == PromptStatus.OK)
            {
                ObjectId[] ids = pRes.Value.GetObjectIds();
                foreach (ObjectId id in ids)
                {
                    using (var Att = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition)
                    {
                        // The as-cast yields null for any object that is not an
                        // AttributeDefinition, and such objects are skipped.
                        if (Att == null)
                            continue;

                        TitleBlockInfo attTitle = new TitleBlockInfo(Att);
                        if (ret.Exists(val => val.Tag == attTitle.Tag))
                        {
                            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("属性名に重複がありました。[{0}]", attTitle.Tag);
                            continue;
                        }

                        ret.Add(attTitle);
                    }
                }
                
            }
            return ret;
        }

        /// <summary>
        /// Reads the Tag and Prompt rows of M_Attribute ordered by InfoName and consumes them two
        /// at a time. This assumes each InfoName has exactly one Tag row and one Prompt row,
        /// sitting next to each other. The Category of the first row in a pair decides which row
        /// supplies Tag and which supplies Prompt. For example, the pair [X/Prompt, X/Tag] takes
        /// Tag from row i+1.
        /// </summary>
        public IList<TitleBlockInfo> GetBaseSetNames()
        {
            IList<TitleBlockInfo> returnList = new List<TitleBlockInfo>();

            using (DBConnection master = new DBConnection(IJEApp.SystemManager.Instance.MasterDBPath, true))
            {
                string strSql = string.Format("SELECT Category, InfoName, {0} FROM {1} WHERE Category = 'Tag' OR Category = 'Prompt' ORDER BY InfoName;",
                                                                SQLCreater.InfoFields(IJEApp.AppConstants.Attribute.FieldCount),
                                                                "M_Attribute");
                DataTable table = master.Execute(strSql);
                for (int i = 0; i < table.Rows.Count; i+=2)
                {
                    // Walks Info_1 to Info_50 of the first row in the pair and stops at the first
                    // empty cell, so each pair yields one entry per filled column before the first
                    // gap.
                    for (int infoId = 1; infoId<=50; infoId++)
                    {
                        if (string.IsNullOrEmpty(table.Rows[i]["Info_" + infoId].ToString()))
                        {
                            break;
                        }
                        TitleBlockInfo data = new TitleBlockInfo();
                        data.Type = "属性";
                        data.Info = table.Rows[i]["InfoName"].ToString();
                        if ("Tag".Equals(table.Rows[i]["Category"].ToString()))
                        {
                            data.Tag = table.Rows[i]["Info_" + infoId].ToString();
                            data.Prompt = table.Rows[i + 1]["Info_" + infoId].ToString();
                        }
                        else
                        {
                            data.Tag = table.Rows[i + 1]["Info_" + infoId].ToString();
                            data.Prompt = table.Rows[i]["Info_" + infoId].ToString();
                        }
                        returnList.Add(data);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// Lazy: nothing is queried until the result is enumerated, and every entry gets the
        /// project Type string.
        /// </summary>
        public IEnumerable<TitleBlockInfo> GetProjectAttr(long nodeID)
        {
            foreach (var data in GetTagPrompt(nodeID))
            {
                yield return new TitleBlockInfo() { Type = "プロジェクト", Tag = data.Key, Prompt = data.Value };
            }
        }

        /// <summary>
        /// Fixed tag/prompt pairs used as the default project attributes; element 0 is the tag and
        /// element 1 is the prompt.
        /// </summary>
        public readonly List<object[]> AryProjectInfo = new List<object[]>
        {
            new object[] {"IJPROJ_NAME", "プロジェクト名称"},
            new object[] {"IJPROJ_STANDARD", "グループ"},
            new object[] {"IJPROJ_DESC", "プロジェクト説明"}
        };

        public IEnumerable<TitleBlockInfo> GetProjectAttrDefault()
        {
            foreach (object[] id in AryProjectInfo)
            {
                yield return new TitleBlockInfo() { Type = "プロジェクト", Tag = id[0].ToString(), Prompt = id[1].ToString() };
            }
        }


        /// <summary>
        /// Same as GetProjectAttr, but keyed by info.InfoID and marked with the page Type string.
        /// </summary>
        public IEnumerable<TitleBlockInfo> GetPageAttr(AttributeInfo info)
        {
            foreach (var data in GetTagPrompt(info.InfoID))
            {
                yield return new TitleBlockInfo() { Type = "ページ", Tag = data.Key, Prompt = data.Value };
            }
        }

        public readonly List<object[]> AryPageInfo = new List<object[]>
        {
            new object[] {"IJPAGE_NAME", "ページ名"},
            new object[] {"IJPAGE_SCALE1", "尺度分子"},
            new object[] {"IJPAGE_SCALE2", "尺度分母"},
            new object[] {"IJPAGE_NO", "ページ番号"},
            new object[] {"IJPAGE_DESC", "ページ説明"},
            new object[] {"IJPAGE_LOCATION", "ロケーション"}
        };

        public IEnumerable<TitleBlockInfo> GetPageAttrDefault()
        {
            foreach (object[] id in AryPageInfo)
            {
                yield return new TitleBlockInfo() { Type = "ページ", Tag = id[0].ToString(), Prompt = id[1].ToString() };
            }
        }

        public readonly List<object[]> AryFolderInfo = new List<object[]>
        {
            new object[] {"IJFLD_DESC", "フォルダ説明"}
        };

        /// <summary>
        /// Queries one Tag row and one Prompt row for infoID and pairs their Info_n cells by column
        /// number, using the first row of each table only. Iteration stops at the first column
        /// where either cell is empty. Yields nothing if either query returns no rows. Because this
        /// is an iterator, the connection opens when enumeration begins and is disposed when it
        /// ends.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetTagPrompt(long infoID)
        {
            using (var master = new DBConnection(IJEApp.SystemManager.Instance.MasterDBPath, true))
            {
                DataTable tagTable = master.Execute(SQLCreater.AttributeName(infoID, "Tag"));
                DataTable promptTable = master.Execute(SQLCreater.AttributeName(infoID, "Prompt"));
                if (0 < tagTable.Rows.Count && 0 < promptTable.Rows.Count)
                {
                    for (int i = 1; i <= tagTable.Columns.Count; i++)
                    {
                        string colName = "Info_" + i;
                        if (string.IsNullOrEmpty(tagTable.Rows[0][colName].ToString()) || string.IsNullOrEmpty(promptTable.Rows[0][colName].ToString()))
                        {
                            break;
                        }

                        yield return new KeyValuePair<string, string>(tagTable.Rows[0][colName].ToString(), promptTable.Rows[0][colName].ToString());
                    }
                }
            }
        }


    }
}
