/*
 * Makes sure named line types exist in a drawing database's line type table, using a fixed catalog
 * of seven definitions, each with a name, an ASCII description and dash lengths. GetLineType first
 * looks the name up in the catalog, ignoring case. A catalog entry goes through Create, which
 * returns the table's existing record or adds and commits a new one. Any other name is only looked
 * up in the table, giving ObjectId.Null when it is absent. The Get* shortcuts each send one
 * catalog entry down the same creation path.
 */
using Valrolio.Quavirel.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Common.Utility
{
    internal static class LineTypeUtility
    {
        #region 정의된 선 종류
        public const string HIDDEN = "HIDDEN";
        public const string HIDDEN2 = "HIDDEN2";
        public const string PHANTOM = "PHANTOM";
        public const string DIVIDE = "DIVIDE";
        public const string DASHED = "DASHED";
        public const string DASHDOT = "DASHDOT";
        public const string CENTER = "CENTER";
        /// <summary>
        /// Each array's length becomes the record's dash count in Create, so HIDDEN yields two dash
        /// entries and PHANTOM six, with positive and negative values alternating as listed.
        /// </summary>
        static readonly List<LinTypeDef> DefinedLineTypes = new List<LinTypeDef>
        {
            new LinTypeDef(HIDDEN, "Hidden __ __ __ __ __ __ __ __ __ __ __ __ __ __", new double[] { 6.35, -3.175 }),
            new LinTypeDef(HIDDEN2, "Hidden (0.5x) _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ ", new double[] { 3.175, -1.5875 }),
            new LinTypeDef(PHANTOM, "Phantom ______  __  __  ______  __  __  ______ ", new double[] { 31.75, -6.35, 6.35, -6.35, 6.35, -6.35 }),
            new LinTypeDef(DIVIDE, "Divide ____ . . ____ . . ____ . . ____ . . ____", new double[] { 12.7, -6.35, 0.0, -6.35, 0.0, -6.35 }),
            new LinTypeDef(DASHED, "Dashed __ __ __ __ __ __ __ __ __ __ __ __ __ _", new double[] { 12.7, -6.35 }),
            new LinTypeDef(DASHDOT, "Dash dot __ . __ . __ . __ . __ . __ . __ . __", new double[] { 12.7, -6.35, 0.0, -6.35 }),
            new LinTypeDef(CENTER, "Center ____ _ ____ _ ____ _ ____ _ ____ _ ____", new double[] { 31.75, -6.35, 6.35, -6.35 })
        };

        /// <summary>
        /// Catalog entry that the private Create overload unpacks into the three arguments of the
        /// public one.
        /// </summary>
        class LinTypeDef
        {
            public string Name { get; set; }
            public string AsciiDesc { get; set; }
            public double[] Dashes { get; set; }
            public LinTypeDef(string name, string asciiDesc, double[] dashes) {
                Name = name;
                AsciiDesc = asciiDesc;
                Dashes = dashes;
            }
        }

        #endregion

        /// <summary>
        /// Throws ArgumentException for a null database, an empty name or description, or an empty
        /// dash array, before any transaction starts.
        /// </summary>
        public static ObjectId Create(Database db, string name, string asciiDesc, double[] dashes)
        {
            var id = ObjectId.Null;
            if (db == null || string.IsNullOrEmpty(name) || 
                string.IsNullOrEmpty(asciiDesc) || !dashes.Any())
            {
                throw new ArgumentException();
            }
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var linTypeTable = tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;
                // An existing record wins: its id is returned even if its dashes differ from the
                // ones passed, and the transaction is disposed without Commit, so nothing is
                // written.
                if (linTypeTable.Has(name))
                {            
                    id = (linTypeTable as SymbolTable)[name];
                    return id;
                }
                // This is the new line type record, not a second transaction.
                var tr2 = new LinetypeTableRecord();
                tr2.Name = name;
                tr2.AsciiDescription = asciiDesc;
                // The count is set before the per-index lengths are written, so every index from 0
                // to Length-1 lies within it.
                tr2.NumDashes = dashes.Length;
                for (int i = 0; i < dashes.Length; i++)
                {
                    tr2.SetDashLengthAt(i, dashes[i]);
                }
                // The table is opened read-only for the lookup and upgraded to write only when a
                // record must actually be added.
                linTypeTable.UpgradeOpen();
                id = (linTypeTable as SymbolTable).Add(tr2);
                // The new record is registered with the transaction before Commit, so it is saved
                // along with the table change.
                tr.AddNewlyCreatedDBObject(tr2, true);
                tr.Commit();
            }
            return id;
        }
    
        /// <summary>
        /// A null definition, as GetDefined returns for unknown names, is rejected here with
        /// ArgumentException.
        /// </summary>
        static ObjectId Create(Database db, LinTypeDef ltypeDef)
        {
            if (ltypeDef == null)
                throw new ArgumentException();

            return Create(db, ltypeDef.Name, ltypeDef.AsciiDesc, ltypeDef.Dashes);
        }
        
        /// <summary>
        /// Compare with ignoreCase true, so "center" matches CENTER; returns null when the name is
        /// not in the catalog.
        /// </summary>
        static LinTypeDef GetDefined(string name) =>
            DefinedLineTypes.Where(x => string.Compare(x.Name, name, true) == 0).FirstOrDefault();

        public static ObjectId GetLineType(Database db, string name)
        {
            if (db == null || string.IsNullOrEmpty(name))
                throw new ArgumentException();

            // Catalog names are created on demand, so GetLineType(db, "dashed") adds DASHED to a
            // drawing that lacks it.
            var ltDef = GetDefined(name);
            if (ltDef != null)
                return Create(db, ltDef);

            // Names outside the catalog are never created: this is a read-only lookup whose
            // transaction is never committed.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var linTypeTable = tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;
                if (linTypeTable.Has(name))
                {
                    return (linTypeTable as SymbolTable)[name];
                }
            }

            return ObjectId.Null;
        }

        /// <summary>
        /// Each shortcut passes a catalog constant, so GetDefined never returns null here; a null
        /// db is still rejected by the public Create.
        /// </summary>
        public static ObjectId GetHidden(Database db) => Create(db, GetDefined(HIDDEN));
        public static ObjectId GetHidden2(Database db) => Create(db, GetDefined(HIDDEN2));
        public static ObjectId GetPhantom(Database db) => Create(db, GetDefined(PHANTOM));
        public static ObjectId GetDivide(Database db) => Create(db, GetDefined(DIVIDE));
        public static ObjectId GetDashed(Database db) => Create(db, GetDefined(DASHED));
        public static ObjectId GetDashDot(Database db) => Create(db, GetDefined(DASHDOT));
        public static ObjectId GetCenter(Database db) => Create(db, GetDefined(CENTER));
    }
}
