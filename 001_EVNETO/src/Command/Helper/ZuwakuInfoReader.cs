/*
 * Builds a PageNode holding the Zuwaku attributes of the drawing at a given DWG path.
 * GetZuwakuAttribute first fills a fresh node through CopyDefaultNode from the parent project's
 * object. GetFileStatus then picks the source: a matching node among the open ones, the DWG file
 * read from disk, or neither. An open match is copied by GetOpenNodeZuwakuAttribute. For a closed
 * file, GetCloseDwgZuwakuAttribute reads the first Zuwaku's TitleBlockInfo entries and
 * GetZuwakuData maps them onto node fields by tag. If the file cannot be read, the defaulted node
 * is returned as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;
using EVNETO.PageObject;

using EVNETO.Common.Page;

namespace EVNETO.Command.Helper
{
    public class ZuwakuInfoReader
    {
        public static PageNode GetZuwakuAttribute(String filePath, BaseNode currentNode, IEnumerable<PageNode> nodes)
        {
            PageNode node = new PageNode();

            // A null currentNode yields a blank PageNode, with no project defaults copied and no
            // file touched.
            if (currentNode == null)
            {
                return node;
            }

            // The defaults are copied before any lookup, so the CloseDWG and CannotOpenDWG paths
            // keep them for every field the drawing does not supply.
            NodeCreator.CopyDefaultNode(currentNode.Id.GetParentProjectId().GetObject(), node, true);

            PageNode target = null;

            switch (GetFileStatus(filePath, nodes, currentNode, ref target))
            {
                case FileStatus.Node:
                    // 開いてるものから取得
                    GetOpenNodeZuwakuAttribute(target, ref node);
                    break;
                case FileStatus.CloseDWG:
                    // 閉じてるものから取得
                    GetCloseDwgZuwakuAttribute(filePath, ref node);
                    break;
                case FileStatus.CannotOpenDWG:
                    // 開けないので見つからない
                default:
                    break;
            }

            return node;
        }

        enum FileStatus
        {
            Undefined,
            Node,
            CloseDWG,
            CannotOpenDWG
        }

        /// <summary>
        /// Returns Node with target set to the first open PageNode whose DWG path equals filePath
        /// by exact string comparison. Otherwise it returns CloseDWG if a trial read of the file
        /// succeeds, or CannotOpenDWG if that read throws. Undefined is only the starting value.
        /// </summary>
        private static FileStatus GetFileStatus(String filePath, IEnumerable<PageNode> nodes, BaseNode currentNode, ref PageNode target)
        {
            FileStatus status = FileStatus.Undefined;

            bool isWrote = false;

            // 開いてるものにあるかCheck
            foreach (PageNode n in nodes)
            {
                if (n.GetDwgFullPath() == filePath)
                {
                    status = FileStatus.Node;
                    target = n;
                    isWrote = true;
                    break;
                }
            }

            if (!isWrote)
            {
                // 開けるかCheck
                try
                {
                    using (Database orgDb = new Database(false, true))
                    {
                        orgDb.ReadDwgFile(filePath, FileShare.Read, true, "");
                        status = FileStatus.CloseDWG;
                    }
                }
                catch
                {
                    // Any exception, whether from the read or from disposal, overrides a CloseDWG
                    // already set.
                    status = FileStatus.CannotOpenDWG;
                }
            }

            // This runs on every outcome, after the open-node scan and any trial read: it opens
            // the work database at the path ProjectTreeManager gives for the current node's
            // project.
            NodeId projId = currentNode.Id.GetParentProjectId();
            EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.OpenWorkDb(EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.GetWorkDBPath(projId));

            return status;
        }

        private static void GetOpenNodeZuwakuAttribute(PageNode srcNode, ref PageNode node)
        {
            if (srcNode == null)
            {
                return;
            }

            node = new PageNode(srcNode);

            // ページ番号は1とする
            node.PageNumber = 1;

            // ページ名を設定する
            node.Description = srcNode.Description;
        }

        /// <summary>
        /// Reads the DWG into its own CadDatabase, then inside a transaction takes the first Zuwaku
        /// from GetAllZuwaku, none if that returns null or empty. That Zuwaku's path goes to
        /// ZuwakuPath and all its attributes are collected into ary.
        /// </summary>
        private static void GetCloseDwgZuwakuAttribute(String filePath, ref PageNode node)
        {
            using (CadDatabase orgDb = new CadDatabase(false))
            {
                orgDb.ReadDwgFile(filePath, FileShare.Read, true, "");

                ZuwakuFactory zwkFact = new ZuwakuFactory();
                List<EVNETO.ProjectObject.TitleBlockInfo> ary = new List<EVNETO.ProjectObject.TitleBlockInfo>();
                using (Transaction tr = orgDb.StartTransaction())
                {
                    try
                    {
                        ZuwakuSymbol zwk = zwkFact.GetAllZuwaku(tr, orgDb.Database)?.FirstOrDefault();
                        if (zwk != null)
                        {
                            node.ZuwakuPath = zwk.Info.Path;

                            ary.AddRange(zwkFact.GetZuwakuAttrAll(tr, orgDb));
                        }
                    }
                    finally
                    {
                        // The transaction is aborted in every case, including when GetAllZuwaku or
                        // GetZuwakuAttrAll throws, so reading commits nothing to orgDb.
                        tr.Abort();
                    }
                }
                // Mapping happens after the transaction ends but while orgDb is still open; an
                // empty list leaves ZuwakuPath as the only change.
                if (ary.Count > 0)
                {
                    GetZuwakuData(zwkFact, ary, ref node);
                }
            }
        }

        /// <summary>図枠属性情報を取得する</summary>
        /// <param name="zwkFact">図枠ファクトリ</param>
        /// <param name="ary">図面から取得した図枠属性</param>
        /// <param name="node">ノード</param>
        private static void GetZuwakuData(ZuwakuFactory zwkFact, List<EVNETO.ProjectObject.TitleBlockInfo> ary, ref PageNode node)
        {
            EVNETO.ProjectObject.TitleBlockFactory tbFact = new EVNETO.ProjectObject.TitleBlockFactory();
            try
            {
                // パターン情報の値を図面情報に反映する
                int ret = 0;
                foreach (EVNETO.ProjectObject.TitleBlockInfo att in tbFact.GetPageAttrDefault())
                {
                    // ctrlNum is the index of the AryPageInfo entry whose second element, as text,
                    // equals this default's Prompt, or -1 if none does. The switch is keyed on
                    // that index, so reordering AryPageInfo changes which field each attribute
                    // feeds.
                    int ctrlNum = tbFact.AryPageInfo.FindIndex(val => val[1].ToString() == att.Prompt);

                    // Drawing attributes are matched by Tag and the first match wins; a tag absent
                    // from the drawing just skips this default.
                    EVNETO.ProjectObject.TitleBlockInfo fAtt = ary.Find(r => r.Tag == att.Tag);

                    if (fAtt != null)
                    {
                        switch (ctrlNum)
                        {
                            //==========================================
                            case 0: // ページ属性定義
                                //==========================================
                                    break;
                            //==========================================
                            case 3: // シート番号
                                //==========================================
                                    break;
                            //==========================================
                            case 1: // 縮尺
                                //==========================================
                                {
                                    double value;
                                    // TryParse uses the current culture; text that does not parse,
                                    // such as "1:50", leaves ScaleNumerator unchanged.
                                    if (double.TryParse(fAtt.TextString, out value))
                                    {
                                        node.ScaleNumerator = value;
                                    }
                                }
                                break;
                            //==========================================
                            case 2: // 分母
                                //==========================================
                                {
                                    double value;
                                    if (double.TryParse(fAtt.TextString, out value))
                                    {
                                        node.ScaleDenominator = value;
                                    }
                                }
                                break;
                            //==========================================
                            case 4: // ページ名
                                //==========================================
                                node.Description = fAtt.TextString;
                                break;
                            //==========================================
                            case 5: // ロケーション
                                //==========================================
                                node.Location = fAtt.TextString;
                                break;
                            // Any other index, including -1 when no Prompt matched, returns from
                            // the whole method, skipping the remaining defaults and the loop
                            // below.
                            default:
                                return;
                        }
                    }
                }

                // パターン情報の値を図面情報に反映する
                ret = 0;
                // Each attribute from GetPageAttr fills node.Info.InfoList by position, so the
                // k-th attribute writes InfoList[k]. The first one with no tagged match in the
                // drawing ends the method: if the third is missing, only InfoList[0] and [1] are
                // updated.
                foreach (EVNETO.ProjectObject.TitleBlockInfo att in tbFact.GetPageAttr(node.Info))
                {
                    EVNETO.ProjectObject.TitleBlockInfo fAtt = ary.Find(r => r.Tag == att.Tag);
                    if (fAtt == null) return;

                    node.Info.InfoList[ret] = fAtt.TextString;
                    ret++;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and fields already set on node stay set.
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }
    }
}
