/*
 * Builds the list of report attributes a user can pick for each report category. The constructor
 * reads symbol prompts and tags from the manager database once. SetAttributes reuses that table
 * for the parts, net list and terminal block categories and adds fixed rows for the other
 * categories. For the table of contents it also adds the attribute names stored for a base ID in
 * the master database. Each returned row holds a group label, an attribute key and a display name,
 * and CategoryToString maps a category back to its display name through OutputLists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;

namespace EVNETO.ProjectObject
{
  public class SheetAttribute
  {
    public enum Category
    {
      Buhin,         // 部品表(器具番号＋ロケーション)
      BuhinShukei,   // 部品集計表(メーカー＋型番)
      NetList,       // ネットリスト
      Tanshidai,     // 端子台
      Mokuji,        // 目次
      DeviceList,    // 機器一覧
      CableList      // ケーブル一覧
    }

    /// <summary>
    /// Every report category, in enum order, by the name shown to the user.
    /// </summary>
    public static Dictionary<string, Category> OutputLists = new Dictionary<string, Category>()
    {
        { "部品表(器具番号＋ロケーション)", Category.Buhin },
        { "部品集計表(メーカー＋型番)", Category.BuhinShukei },
        { "ネットリスト", Category.NetList },
        { "端子台", Category.Tanshidai },
        { "目次", Category.Mokuji },
        { "機器一覧", Category.DeviceList },
        { "ケーブル一覧", Category.CableList },
    };

    /// <summary>
    /// Searches OutputLists by value, so the result is the first key mapped to the category; a
    /// category with no entry gives null.
    /// </summary>
    public static string CategoryToString(Category category)
    {
      foreach (var pair in OutputLists)
      {
        if (pair.Value == category)
        {
          return pair.Key;
        }
      }
      return null;
    }

    public enum Output
    {
      NewPage,               // 新規ページとして出力
      CurrentPage,           // アクティブページに出力
      Excel,                 // Excelファイルで出力
      Csv,                   // CSVファイルで出力
    }

    public enum Direction
    {
      Upper,
      Lower,
    }

    /// <summary>
    /// Symbol prompt and tag rows, sorted by SortOrder and with empty prompts left out, loaded once
    /// per instance and read by the parts, net list and terminal block cases.
    /// </summary>
    private readonly DataTable _symbolTable;
    public SheetAttribute()
    {
      using (var helper = new DBConnection(SystemManager.Instance.ManagerDBPath, true))
      {
        _symbolTable = helper.Execute("SELECT Prompt, Tag FROM M_Symbol WHERE NOT Prompt = '' ORDER BY SortOrder;");
      }
    }

    /// <summary>
    /// cmbValue is expected to be a boxed Category; baseID is only read for the table of contents,
    /// where it is cast to Int64.
    /// </summary>
    public DataTable SetAttributes(object cmbValue, object baseID)
    {
      // Any value that is not a boxed Category, including null, leaves category null, and the
      // method returns the three columns with no rows.
      Category? category = cmbValue as Category?;

      DataTable dt = new DataTable();
      dt.Columns.Add(new DataColumn("種別", typeof(string)));
      dt.Columns.Add(new DataColumn("属性", typeof(string)));
      dt.Columns.Add(new DataColumn("属性名", typeof(string)));

      if(category != null) 
      {
        switch ((Category)category)
        {
          case Category.Buhin:
          case Category.BuhinShukei:
            dt.Rows.Add("共通", "NO", "No");
            dt.Rows.Add("共通", "COUNT", "数");
            // One row per symbol, with the tag as key and the prompt as display name, in the
            // SortOrder of the constructor's query.
            for (int i = 0; i < _symbolTable.Rows.Count; i++)
            {
              dt.Rows.Add("シンボル", _symbolTable.Rows[i]["Tag"].ToString(), _symbolTable.Rows[i]["Prompt"].ToString());  
            }
            break;

          case Category.NetList:
            dt.Rows.Add("共通", "NO", "No");
            for (int i = 0; i < _symbolTable.Rows.Count; i++)
            {
              dt.Rows.Add("シンボル", _symbolTable.Rows[i]["Tag"].ToString(), _symbolTable.Rows[i]["Prompt"].ToString());
            }
            dt.Rows.Add("シンボル", "From_TAG", "器具番号(From)");
            dt.Rows.Add("シンボル", "From_TERMINAL", "端子番号(From)");
            dt.Rows.Add("シンボル", "To_TAG", "器具番号(To)");
            dt.Rows.Add("シンボル", "To_TERMINAL", "端子番号(To)");
            dt.Rows.Add("端子", "TERMINAL", "端子番号");
            dt.Rows.Add("端子", "DESC", "端子説明");
            dt.Rows.Add("端子", "ADDR", "端子アドレス");
            dt.Rows.Add("線番", "SENBAN", "線番");
            dt.Rows.Add("線番", "WIREDEFNAME", "ワイヤー種別名称");
            dt.Rows.Add("線番", "WIREDEFCOLOR", "被覆色");
            dt.Rows.Add("線番", "WIREDEFKIND", "線種");
            dt.Rows.Add("線番", "WIREDEFWIDTH", "線の太さ");
            dt.Rows.Add("線番", "WIREDEFDESC", "説明");
            break;

          case Category.Tanshidai:
            dt.Rows.Add("共通", "NO", "No");
            for (int i = 0; i < _symbolTable.Rows.Count; i++)
            {
              dt.Rows.Add("シンボル", _symbolTable.Rows[i]["Tag"].ToString(), _symbolTable.Rows[i]["Prompt"].ToString());
            }
            dt.Rows.Add("端子", "TERMINAL", "端子番号");
            dt.Rows.Add("端子", "DESC", "端子説明");
            dt.Rows.Add("端子", "ADDR", "端子アドレス");
            // Each wire number field appears twice, once per end: for "From" the key suffix is
            // "_FROM" and the name suffix "(From)", giving the key SENBAN_FROM.
            string[] kbns = { "From", "To" };
            foreach (string str in kbns)
            {
              string name = string.Format("({0})", str);
              string kbn = "_" + str.ToUpper();

              dt.Rows.Add("線番", "SENBAN" + kbn, "線番" + name);
              dt.Rows.Add("線番", "WIREDEFNAME" + kbn, "ワイヤー種別名称" + name);
              dt.Rows.Add("線番", "WIREDEFCOLOR" + kbn, "被覆色" + name);
              dt.Rows.Add("線番", "WIREDEFKIND" + kbn, "線種" + name);
              dt.Rows.Add("線番", "WIREDEFWIDTH" + kbn, "線の太さ" + name);
              dt.Rows.Add("線番", "WIREDEFDESC" + kbn, "説明" + name);
            }
            break;

          case Category.Mokuji:
            dt.Rows.Add("共通", "NO", "No");
            dt.Rows.Add("プロジェクト", "IJPROJ_NAME", "プロジェクト名称");
            dt.Rows.Add("プロジェクト", "IJPROJ_STANDARD", "グループ");
            dt.Rows.Add("プロジェクト", "IJPROJ_DESC", "プロジェクト説明");
            dt.Rows.Add("フォルダ", "IJFLD_NAME", "フォルダ名");
            dt.Rows.Add("フォルダ", "IJFLD_DESC", "フォルダ説明");
            dt.Rows.Add("ページ", "IJPAGE_NAME", "ページ名");
            dt.Rows.Add("ページ", "IJPAGE_SCALE1", "尺度分子");
            dt.Rows.Add("ページ", "IJPAGE_SCALE2", "尺度分母");
            dt.Rows.Add("ページ", "IJPAGE_NO", "ページ番号");
            dt.Rows.Add("ページ", "IJPAGE_DESC", "ページ説明");
            dt.Rows.Add("ページ", "IJPAGE_LOCATION", "ロケーション");

            // Without a base ID only the fixed project, folder and page rows are returned.
            if (baseID == null)
            {
              break;
            }

            DataTable st;
            using (var helper = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
              // Fetches the Tag and Prompt rows of the attribute record; the query has no ORDER
              // BY, so which of the two comes first is checked in the loop.
              string strInfo = string.Format("SELECT Category, {0} FROM M_Attribute WHERE BaseID = {1} AND (Category = 'Tag' OR Category = 'Prompt');", SQLCreater.InfoFields(AppConstants.Attribute.FieldCount), (Int64)baseID);
              st = helper.Execute(strInfo);
            }
            // No stored attributes for this base ID also leaves only the fixed rows.
            if (st.Rows.Count == 0)
            {
              break;
            }
            // Reads at most 50 fields and stops at the first empty field of row 0, so later values
            // are not read; if Info_1 and Info_2 are set and Info_3 is empty, two rows are added.
            for (int i = 1; i <= 50; i++)
            {
              if (st.Rows[0]["Info_" + i] == null || string.IsNullOrEmpty(st.Rows[0]["Info_" + i].ToString()))
              {
                break;
              }

              // Puts the Tag row's value in the key column and the Prompt row's value in the name
              // column, whatever row order the query gave.
              if ("Tag" == st.Rows[0]["Category"].ToString())
              {
                dt.Rows.Add("属性", st.Rows[0]["Info_" + i].ToString(), st.Rows[1]["Info_" + i].ToString());
              }
              else
              {
                dt.Rows.Add("属性", st.Rows[1]["Info_" + i].ToString(), st.Rows[0]["Info_" + i].ToString());
              }
            }
            break;

          case Category.DeviceList:
            dt.Rows.Add("共通", "NO", "No");
            dt.Rows.Add("外形", "DeviceType", "種別");
            dt.Rows.Add("外形", "TAG", "器具番号");
            dt.Rows.Add("外形", "SizeW", "幅");
            dt.Rows.Add("外形", "SizeH", "高さ");
            dt.Rows.Add("外形", "SizeD", "奥行");
            dt.Rows.Add("外形", "SizeT", "厚さ");
            dt.Rows.Add("機器", "LOCATION", "ロケーション");
            dt.Rows.Add("機器", "MAKER", "製造元");
            dt.Rows.Add("機器", "CATALOGNO", "型番");
            break;

          case Category.CableList:
            dt.Rows.Add("共通", "NO", "No");
            dt.Rows.Add("ケーブル", "TAG", "器具番号");
            dt.Rows.Add("ケーブル", "LOCATION", "ロケーション");
            dt.Rows.Add("ケーブル", "MAKER", "製造元");
            dt.Rows.Add("ケーブル", "CATALOGNO", "型番");
            dt.Rows.Add("ケーブル", "WIRENUMBER", "芯数");
            dt.Rows.Add("ケーブル", "TERMINALBLOCKNO", "端子台番号");
            dt.Rows.Add("ケーブル", "CABLELENGTH", "ケーブル長さ");
            // The "00" format pads the counter, giving the keys userDef01 through userDef05.
            for(int i = 1; i <= 5; i++)
            {
              string s = i.ToString("00");
              dt.Rows.Add("ケーブル", "userDef" + s, "ユーザ定義" + s);
            }
            dt.Rows.Add("線番", "SENBAN", "線番");
            dt.Rows.Add("線番", "WIREDEFCOLOR", "被覆色");
            dt.Rows.Add("シンボル", "From_TAG", "器具番号(From)");
            dt.Rows.Add("シンボル", "From_TERMINAL", "端子番号(From)");
            dt.Rows.Add("シンボル", "To_TAG", "器具番号(To)");
            dt.Rows.Add("シンボル", "To_TERMINAL", "端子番号(To)");
            break;
        }
      }

      return dt;
    }
  }
}
