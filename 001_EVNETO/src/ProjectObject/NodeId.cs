/*
 * Identifies a project tree node by numeric id, kind and name, and links it to its parent so that
 * ancestors are found by walking the Parent chain. Plain equality ignores the parent, while
 * EqualsCompletely also compares the chain. The node object is looked up through the shared tree
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.IJEApp;

namespace EVNETO.ProjectObject
{
  public class NodeId
  {
    public enum NodeObjectType
    {
      None = -1,
      Project = 0,
      Folder = 1,
      Page = 2,
    }

    public NodeId Parent = null;

    public long Id = -1;
    public NodeObjectType Type = NodeObjectType.None;
    public string Name = "";

    public NodeId()
    {
    }

    /// <summary>
    /// Copies the values but shares the same Parent instance rather than copying the chain.
    /// </summary>
    public NodeId(NodeId id)
    {
      this.Id = id.Id;
      this.Type = id.Type;
      this.Name = id.Name;
      this.Parent = id.Parent;
    }

    public BaseNode GetObject()
    {
      ProjectTreeManager mr = SystemManager.Instance.ProjectTreeManager;

      return mr.GetObject(this);
    }

    /// <summary>
    /// Parent is not compared, so equal nodes under different parents match; GetHashCode uses only
    /// Id and Type, a subset of these fields, so equal ids hash alike.
    /// </summary>
    public bool Equals(NodeId id)
    {
      if (id == null)
        return false;
      return Id == id.Id && Type == id.Type && Name == id.Name;
    }

    public override bool Equals(object obj)
    {
      if (obj == null || obj.GetType() != GetType())
        return false;
      return Equals((NodeId)obj);
    }

    /// <summary>
    /// Walks both parent chains up to the first Project node; a non-project node whose Parent is
    /// null never matches, even against itself.
    /// </summary>
    public bool EqualsCompletely(object obj)
    {
      if (obj == null || obj.GetType() != GetType())
        return false;

      NodeId other = (NodeId)obj;

      //どちらかがプロジェクトなら、それ以降は見ない
      if(Type == NodeObjectType.Project || other.Type == NodeObjectType.Project)
        return Id == other.Id && Type == other.Type && Name == other.Name;

      return Id == other.Id && Type == other.Type && Name == other.Name &&
        Parent != null && Parent.EqualsCompletely(other.Parent);
    }

    public override int GetHashCode()
    {
      return Id.GetHashCode() ^ Type.GetHashCode();
    }

    // プロジェクトのNodeIdを取得する
    public virtual NodeId GetParentProjectId()
    {
      // Returns this node itself when it is a Project, and null when no ancestor is one.
      NodeId parentId = this;
      while (parentId != null && parentId.Type != NodeObjectType.Project)
      {
        parentId = parentId.Parent;
      }

      if(parentId == null || parentId.Type != NodeObjectType.Project)
        return null;
      return parentId;
    }

    public virtual NodeId GetParentId()
    {
      // Skips only Page nodes, so the result is the nearest folder or project, or this node itself
      // when it is not a page.
      NodeId parentId = this;
      while (parentId != null && parentId.Type == NodeObjectType.Page)
      {
        parentId = parentId.Parent;
      }

      if (parentId == null || parentId.Type == NodeObjectType.Page)
        return null;
      return parentId;
    }

    // フルパスの取得
    public string GetTreeFullPath(string delim="\\")
    {
      NodeId parentId = this;
      List<string> list = new List<string>();
      // Builds the path root first and stops at the first empty name; e.g. project P, folder F,
      // page X gives P\F\X.
      while (parentId != null)
      {
        if (string.IsNullOrEmpty(parentId.Name))
          break;

        list.Insert(0, parentId.Name);
        parentId = parentId.Parent;
      }
      string path = string.Join(delim, list);

      return path;
    }
  }
}
