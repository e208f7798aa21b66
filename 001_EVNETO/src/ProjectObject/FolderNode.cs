/*
 * Folder node in the project tree whose directory on disk is derived from its chain of parent
 * nodes. Folder and RelationPath walk up from this node, collecting ancestor folder names.
 * UpdateName renames the record and the directory, restores the old name if the directory move
 * fails, and then rewrites the stored save path of each page below it. Update saves this node and,
 * if asked, recurses into its children.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using System.Collections.Generic;
using static EVNETO.ProjectObject.NodeId;

namespace EVNETO.ProjectObject
{


    public class FolderNode : BaseNode
    {

        public FolderNode()
        {
            // The type is set at construction so the node counts as a folder before it is stored.
            this.Id = new NodeId() { Type = NodeObjectType.Folder };
        }
        /// <summary>
        /// Folders need no extra work on delete or remove, so both hooks report success.
        /// </summary>
        public override bool InternalDelete()
        {
            return true;
        }


        public override bool InternalRemove()
        {
            return true;
        }

        /// <summary>
        /// フォルダ名全体　１～６階層
        /// </summary>
        public string Folder
        {
            get
            {

                // The stack puts the root first. For example, a project whose Folder is "C:\P"
                // containing A, which contains B, gives "C:\P\A\B" for B. Nodes other than
                // projects and folders add nothing, and the result is null when no project is
                // found in the chain.
                Stack<string> ary = new Stack<string>();
                NodeId id = this.Id;
                bool bRoot = false;
                for (; id != null; id = id.Parent)
                {
                    switch (id.Type)
                    {
                        case NodeObjectType.Project:
                            {
                                ProjectNode node = id.GetObject() as ProjectNode;
                                ary.Push(node.Folder); // 末尾
                                bRoot = true;
                            }
                            break;

                        case NodeObjectType.Folder:
                            {
                                FolderNode node = id.GetObject() as FolderNode;
                                ary.Push(node.Name);
                            }
                            break;
                    }
                }

                if (bRoot)
                    return string.Join(@"\", ary);
                SystemManager.Instance.LOGGER.ErrorFormat("Projectが空です。Folder:{0}",Name);
                return null;
            }
        }
        public string RelationPath
        {
            get
            {
                // Same walk as Folder, but the project adds nothing, so for B under A the result
                // is "A\B" relative to the project folder.
                Stack<string> ary = new Stack<string>();
                NodeId id = this.Id;
                bool bRoot = false;
                for (; id != null; id = id.Parent)
                {
                    switch (id.Type)
                    {
                        case NodeObjectType.Project:
                            {
                                // プロジェクトフォルダの１つ下を図面の起点とする。
                                bRoot = true;
                            }
                            break;

                        case NodeObjectType.Folder:
                            {
                                FolderNode node = id.GetObject() as FolderNode;
                                ary.Push(node.Name);
                            }
                            break;
                    }
                }

                if (bRoot)
                    return string.Join(@"\", ary);
                SystemManager.Instance.LOGGER.ErrorFormat("Projectが空です。Folder:{0}", Name);
                return null;
            }
        }

        /// <summary>
        /// 指定された名称に変更します
        /// </summary>
        /// <param name="db"></param>
        /// <param name="newName"></param>
        public override void UpdateName(DBConnection db, string newName)
        {
            // Refuses the rename while any drawing below this folder is open, before anything is
            // changed.
            SystemManager.Instance.LOGGER.InfoFormat("名称の更新 [{0}] → [{1}]", Name, newName);
            // 開いている図面がツリーのこの下にあれば、しない　再帰的に探す

            if (isOpened())
            {
                SystemManager.Instance.LOGGER.Error("フォルダ配下に開いている図面があるため、更新できない");
                throw new System.InvalidOperationException(string.Format("{0}フォルダ配下の図面を閉じてください。", Name));
            }

            // The old name and full path are kept so the directory can be moved from the old path
            // and the name restored on failure.
            string nname = Name;
            string nfolder = Folder;
            base.UpdateName(db, newName);
            string newfolder = Folder;

            // フォルダ名も変更する必要あり
            try
            {
                SystemManager.Instance.LOGGER.DebugFormat("フォルダ名の更新 [{0}] → [{1}]", nfolder, newfolder);
                System.IO.Directory.Move(nfolder, newfolder);
            }
            catch (System.Exception ex)
            {
                // The database name is restored and the error rethrown as
                // InvalidOperationException, so the record and directory stay consistent.
                base.UpdateName(db, nname);
                SystemManager.Instance.LOGGER.Error("フォルダが更新できない");
                throw new System.InvalidOperationException(string.Format("{0}フォルダが更新できません。\n例外：{1}", Name,ex.Message));
            }

            // 子フォルダもDB上パスを更新する
            foreach (NodeId ndId in this.GetAllChildren())
            {
                PageNode node = ndId.GetObject() as PageNode;
                if (node != null)
                {
                    // Every page below this folder gets its save path rewritten from its new
                    // DwgPath; single quotes are doubled for the SQL literal.
                    var sql = string.Format("UPDATE CONF_StylePage SET SavePath='{0}' WHERE NodeId={1} ", (node.DwgPath ?? "").Replace("'", "''"), ndId.Id);
                    SystemManager.Instance.LOGGER.DebugFormat("SQL={0}",sql);
                    db.Execute(sql);
                }
            }
        }



        /// <summary>
        /// データを更新します
        /// </summary>
        public override void Update(DBConnection db,bool bUpdateChildren)
        {  
            base.Update(db, bUpdateChildren);

            // Children are updated recursively, and missing child objects are skipped.
            if (bUpdateChildren)
            {
                foreach (NodeId ndId in this.Children)
                {
                    BaseNode ndObj = ndId.GetObject();

                    if (ndObj != null)
                    {
                        ndObj.Update(db, bUpdateChildren);
                    }
                }
            }
        }


    }



}
