/*
 * Links a shield block reference to the wire lines it covers, and holds the style that controls
 * how shields are drawn. A Shield writes its wire handles as ASCII strings into the reference's
 * xdata under the application name Shield, and LoadWireHandles and LoadFrom read them back in the
 * same order. Style keeps offset, linetype name and linetype scale as xdata on the drawing's
 * linetype table, so one style is shared by the whole drawing. Load and Save depend on a fixed
 * field order, and Input edits a style through a dialog that lists every linetype in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common.Utility;

namespace EVNETO.Command
{
    public class Shield
    {
        /// <summary>
        /// The class name doubles as the xdata application name, so renaming the class changes
        /// which stored shields can be read.
        /// </summary>
        public static string XDName { get { return typeof(Shield).Name; } }

        public IEnumerable<string> WireHandles { get { return _wireHandles; } }

        /// <summary>
        /// Handles are kept as the strings stored in xdata, in constructor order; the Shield
        /// command passes the first picked wire first.
        /// </summary>
        private List<string> _wireHandles = new List<string>();

        /// <summary>
        /// SaveTo does not write PageNodeId; LoadFrom takes it from the caller.
        /// </summary>
        public long PageNodeId { private set; get; }
        public string Handle { private set; get; }

        private Shield() { }

        /// <summary>
        /// Handle is taken from id here and set again from the reference in SaveTo.
        /// </summary>
        public Shield(ObjectId id, long pageNodeId, IEnumerable<string> handles)
        {
            this.PageNodeId = pageNodeId;
            this._wireHandles.AddRange(handles);
            this.Handle = id.Handle.ToString();
        }

        /// <summary>
        /// Replaces the reference's xdata with the application name followed by one string per wire
        /// handle, inside its own transaction. Returns false only when the id has no database.
        /// </summary>
        public bool SaveTo(ObjectId idBlkRef)
        {
            Database db = idBlkRef.Database;
            if(null == db) return false;

            // The application name is registered before the XData assignment, because xdata may
            // only use a registered application name.
            XDataUtility.RegAppName(db, XDName);

            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject blkRef = tr.GetObject(idBlkRef, OpenMode.ForWrite);

                var tvList = new List<TypedValue>();
                tvList.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, XDName));
                foreach(var handle in this.WireHandles)
                {
                    tvList.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, handle));
                }

                ResultBuffer rb = new ResultBuffer(tvList.ToArray());
                blkRef.XData = rb;

                this.Handle = idBlkRef.Handle.ToString();

                tr.Commit();

                return true;
            }
        }

        /// <summary>
        /// Returns every xdata value after the application name entry as a string. Returns null
        /// when the id has no database or the object has no Shield xdata; an empty list means a
        /// shield with no wires.
        /// </summary>
        public static List<string> LoadWireHandles(ObjectId idBlkRef)
        {
            Database db = idBlkRef.Database;
            if(null == db) return null;

            List<string> hdls = new List<string>();

            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject blkRef = tr.GetObject(idBlkRef, OpenMode.ForRead);

                ResultBuffer rb = blkRef.GetXDataForApplication(XDName);

                // Returning inside the using still disposes the read-only transaction.
                if(null == rb) return null;

                var array = rb.AsArray();

                foreach(var tv in array)
                {
                    if((int)DxfCode.ExtendedDataRegAppName == tv.TypeCode) continue;

                    hdls.Add(tv.Value.ToString());
                }
            }

            return hdls;
        }

        /// <summary>
        /// A null from LoadWireHandles is passed on, so callers get null for objects that are not
        /// shields.
        /// </summary>
        public static Shield LoadFrom(long pageNodeId, ObjectId idBlkRef)
        {
            List<string> hdls = LoadWireHandles(idBlkRef);

            if(null == hdls) return null;

            return new Shield(idBlkRef, pageNodeId, hdls);
        }


        // style

        public class Style
        {
            /// <summary>
            /// Unlike Shield.XDName, this name is a fixed string and does not follow the class
            /// name.
            /// </summary>
            public const string XDName = "IJEShieldStyle";

            /// <summary>
            /// These defaults apply when no style is stored or when a stored entry is missing.
            /// </summary>
            public double Offset { set; get; } = 2.5;
            public string LineType { set; get; } = "Continuous";
            public double LineScale { set; get; } = 1.0;

            public Style() { }

            /// <summary>
            /// Reads the style by position: entry 0 is the application name, 1 the offset, 2 the
            /// linetype name and 3 the scale. Later entries are ignored and missing ones keep the
            /// defaults. Returns null when the linetype table has no style xdata.
            /// </summary>
            public static Style Load(Database db)
            {
                var ltrId = db.LinetypeTableId;

                using(var tr = db.TransactionManager.StartTransaction())
                {
                    var dbObj = tr.GetObject(ltrId, OpenMode.ForRead);
                    var resultBuf = dbObj.GetXDataForApplication(XDName);

                    if(null == resultBuf) return null;

                    var style = new Style();

                    var result = resultBuf.AsArray();

                    for(int i = 0; i < result.Length; ++i)
                    {
                        switch(i)
                        {
                            case 0: break;
                            case 1: style.Offset = Convert.ToDouble(result[i].Value); break;
                            case 2: style.LineType = Convert.ToString(result[i].Value); break;
                            case 3: style.LineScale = Convert.ToDouble(result[i].Value); break;
                        }
                    }

                    return style;
                }
            }

            /// <summary>
            /// Writes the four entries in the order Load expects, so adding a field means changing
            /// both methods together.
            /// </summary>
            public static void Save(Database db, Style style)
            {
                var ltrId = db.LinetypeTableId;

                XDataUtility.RegAppName(db, XDName);

                using(var tr = db.TransactionManager.StartTransaction())
                {
                    var dbObj = tr.GetObject(ltrId, OpenMode.ForWrite);

                    var resultBuf = new ResultBuffer(new TypedValue[] {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, XDName),
                        new TypedValue((int)DxfCode.ExtendedDataReal, style.Offset),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, style.LineType),
                        new TypedValue((int)DxfCode.ExtendedDataReal, style.LineScale),
                    });

                    dbObj.XData = resultBuf;

                    tr.Commit();
                }
            }

            /// <summary>
            /// Fills the dialog with the current values and every linetype name in the table. On OK
            /// it copies the edited values into style and returns true; otherwise style is left
            /// unchanged and false is returned. Saving is left to the caller.
            /// </summary>
            public static bool Input(Database db, Style style)
            {
                var ltrId = db.LinetypeTableId;

                var lstLinetypes = new List<string>();

                using(var tr = db.TransactionManager.StartTransaction())
                {
                    var ltr = tr.GetObject(ltrId, OpenMode.ForRead) as LinetypeTable;

                    foreach(var ltId in ltr)
                    {
                        var lt = tr.GetObject(ltId, OpenMode.ForRead) as LinetypeTableRecord;

                        lstLinetypes.Add(lt.Name);
                    }
                }

                using(var frm = new GUI.FormShield())
                {
                    frm.Offset = style.Offset;
                    frm.LineType = style.LineType;
                    frm.LineScale = style.LineScale;

                    lstLinetypes.ForEach(lt => frm.Items.Add(lt));

                    if(System.Windows.Forms.DialogResult.OK == frm.ShowDialog())
                    {
                        style.Offset = frm.Offset;
                        style.LineType = frm.LineType;
                        style.LineScale = frm.LineScale;

                        return true;
                    }
                }

                return false;
            }
        }
    }
}
