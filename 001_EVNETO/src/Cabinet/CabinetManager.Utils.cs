/*
 * Maintains the cabinet and board tables of the project database and is called from Load while
 * Load's connection is open. The two update methods add columns that older tables lack. Their
 * result tells Load whether to read positions from the drawings and write the lists back. The
 * repair method handles board tables that hold TEXT-suffixed duplicate columns. It copies those
 * values across, renames the table to a backup, recreates the table, copies the rows over and
 * drops the backup.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Reactor;
using System;
using System.Collections.Generic;
using System.Linq;
using static EVNETO.Common.IJEApp.ProjectDBDef;

namespace EVNETO.Cabinet
{
    public partial class CabinetManager
    {
        #region Functions

        /// <summary>
        /// Returns false only when every checked column already exists. It returns true when any
        /// column was added, and also when the field list is null or empty, so Load treats that
        /// case as an upgrade too.
        /// </summary>
        private bool UpdateCabinetDBTable(DBConnection conn)
        {
            var col = conn.GetFieldNames(TableNames.DWG_Cabinet.ToString());
            if (col != null && col.Any() == true)
            {
                bool isHaveX = col.Any(name => name == DWG_Cabinet.X.ToString());

                bool isHaveLoaction = col.Any(name => name == DWG_Cabinet.Location.ToString());
                bool isHaveMaker = col.Any(name => name == DWG_Cabinet.Maker.ToString());
                bool isHaveCatNo = col.Any(name => name == DWG_Cabinet.CatalogNo.ToString());
                bool isHaveOption = col.Any(name => name == DWG_Cabinet.Option.ToString());

                if (isHaveX && isHaveLoaction && isHaveMaker && isHaveCatNo && isHaveOption)
                {
                    return false;
                }

                // Only X is checked. The Y column is added together with it, so a table that has X
                // but not Y is left unchanged.
                if (!isHaveX)
                {
                    conn.Execute(CabinetShape.AddXColumn);
                    conn.Execute(CabinetShape.AddYColumn);
                }

                if (!isHaveLoaction)
                {
                    conn.Execute(CabinetShape.AddCabinetLocationColumn);
                    // New Location values are filled from Name so that existing rows keep a usable
                    // location. Maker, CatalogNo and Option get no such backfill.
                    conn.Execute($"UPDATE {TableNames.DWG_Cabinet} SET {DWG_Cabinet.Location} = {DWG_Cabinet.Name}");
                }

                if (!isHaveMaker)
                {
                    conn.Execute(CabinetShape.AddCabinetMakerColumn);
                }

                if (!isHaveCatNo)
                {
                    conn.Execute(CabinetShape.AddCabinetCatalogNoColumn);
                }

                if (!isHaveOption)
                {
                    conn.Execute(CabinetShape.AddCabinetOptionColumn);
                }
            }

            return true;
        }

        /// <summary>
        /// Performs the same upgrade as the cabinet method, but on the board table and keyed on
        /// PosX instead of X. Unlike the others here it is public and static, and a true result
        /// drives the board position refresh in Load.
        /// </summary>
        public static bool UpdateBoardDBTable(DBConnection conn)
        {
            var col = conn.GetFieldNames(TableNames.DWG_Board.ToString());
            if (col != null && col.Any() == true)
            {
                bool isHaveX = col.Any(name => name == DWG_Board.PosX.ToString());

                bool isHaveLocation = col.Any(name => name == DWG_Board.Location.ToString());
                bool isHaveMaker = col.Any(name => name == DWG_Board.Maker.ToString());
                bool isHaveCatNo = col.Any(name => name == DWG_Board.CatalogNo.ToString());
                bool isHaveOption = col.Any(name => name == DWG_Board.Option.ToString());

                if (isHaveX && isHaveLocation && isHaveMaker && isHaveCatNo && isHaveOption)
                {
                    return false;
                }

                if (!isHaveX)
                {
                    conn.Execute(InnerBoard.AddPosXColumn);
                    conn.Execute(InnerBoard.AddPosYColumn);
                }

                if (!isHaveLocation)
                {
                    conn.Execute(InnerBoard.AddBoardLocationColumn);
                    // Location is backfilled from Name, as it is for cabinets.
                    conn.Execute($"UPDATE {TableNames.DWG_Board} SET {DWG_Board.Location} = {DWG_Board.Name}");
                }

                if (!isHaveMaker)
                {
                    conn.Execute(InnerBoard.AddBoardMakerColumn);
                }

                if (!isHaveCatNo)
                {
                    conn.Execute(InnerBoard.AddBoardCatalogNoColumn);
                }

                if (!isHaveOption)
                {
                    conn.Execute(InnerBoard.AddBoardOptionColumn);
                }
            }

            return true;
        }


        /// <summary>
        /// Returns false without touching the table when none of the four TEXT-suffixed columns
        /// exists. A single column such as LocationTEXT is enough to trigger the full rebuild
        /// below.
        /// </summary>
        private bool RepairBoardTable(DBConnection conn)
        {
            var col = conn.GetFieldNames(TableNames.DWG_Board.ToString());
            if (col == null || col.Any() == false)
                return false;

            bool hasLocation = col.Any(name => name == DWG_Board.Location.ToString() + "TEXT");
            bool isHaveMaker = col.Any(name => name == DWG_Board.Maker.ToString() + "TEXT");
            bool isHaveCatNo = col.Any(name => name == DWG_Board.CatalogNo.ToString() + "TEXT");
            bool isHaveOption = col.Any(name => name == DWG_Board.Option.ToString() + "TEXT");

            if (!hasLocation && !isHaveMaker && !isHaveCatNo && !isHaveOption)
            {
                return false;
            }

            if (hasLocation)
            {
                // The value is copied into the plain column only when both columns exist. The
                // rebuild below reads from the TEXT column in either case.
                if (col.Any(name => name == DWG_Board.Location.ToString()))
                {
                    conn.Execute($"UPDATE {TableNames.DWG_Board} SET {DWG_Board.Location} = {DWG_Board.Location}TEXT");
                }
            }

            if (isHaveMaker)
            {
                if (col.Any(name => name == DWG_Board.Maker.ToString()))
                {
                    conn.Execute($"UPDATE {TableNames.DWG_Board} SET {DWG_Board.Maker} = {DWG_Board.Maker}TEXT");
                }
            }

            if (isHaveCatNo)
            {
                if (col.Any(name => name == DWG_Board.CatalogNo.ToString()))
                {
                    conn.Execute($"UPDATE {TableNames.DWG_Board} SET {DWG_Board.CatalogNo} = {DWG_Board.CatalogNo}TEXT");
                }
            }

            if (isHaveOption)
            {
                if (col.Any(name => name == DWG_Board.Option.ToString()))
                {
                    conn.Execute($"UPDATE {TableNames.DWG_Board} SET {DWG_Board.Option} = {DWG_Board.Option}TEXT");
                }
            }

            // テーブルを削除して、新たに作り直す
            string tableBAK = $"{TableNames.DWG_Board}BAK";
            // Renaming first frees the table name, so QueryCreateTable can build a fresh table
            // with the current definition.
            string query = $"ALTER TABLE {TableNames.DWG_Board} RENAME TO {tableBAK}";
            conn.Execute(query);

            List<string> cols = new List<string>();
            List<string> colsTEXT = new List<string>();

            // The rebuild maps each enum column to the column of the same name, except any of these
            // four that has a TEXT-suffixed column, which is read from that source. Every other enum
            // column must exist in the backup table or the INSERT fails.
            foreach (DWG_Board col1 in Enum.GetValues(typeof(DWG_Board)))
            {
                cols.Add(col1.ToString());

                if ((col1.Equals(DWG_Board.Location) && hasLocation) || (col1.Equals(DWG_Board.Maker) && isHaveMaker) ||
                    (col1.Equals(DWG_Board.CatalogNo) && isHaveCatNo) || (col1.Equals(DWG_Board.Option) && isHaveOption))
                    colsTEXT.Add(col1.ToString() + "TEXT");
                else
                    colsTEXT.Add(col1.ToString());
            }

            conn.Execute(InnerBoard.QueryCreateTable);

            // The two lists line up position by position. For example, with only hasLocation set,
            // the target list holds Location where the source list holds LocationTEXT.
            query = $"INSERT INTO {TableNames.DWG_Board} ({string.Join(",", cols)}) SELECT {string.Join(",", colsTEXT)} FROM {tableBAK}";
            conn.Execute(query);
            // The backup is dropped and the file compacted. Every statement here runs on the
            // caller's connection, and this method opens no transaction of its own.
            conn.ExecuteScaler("DROP TABLE [" + tableBAK + "]");
            conn.ExecuteScaler("VACUUM;");

            return true;
        }

        #endregion
    }
}
