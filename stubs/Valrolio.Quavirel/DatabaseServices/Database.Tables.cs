// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the database's tables, dictionaries, header values and default contents.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    public enum DwgVersion
    {
        Unknown = -1,
        MC0To0 = 0,
        AC1015 = 23,
        AC1018 = 25,
        AC1021 = 27,
        AC1024 = 29,
        AC1027 = 31,
        AC1032 = 33,
        Current = AC1032,
        Newest = AC1032,
    }

    public enum FileOpenMode
    {
        OpenForReadAndReadShare = 1,
        OpenForReadAndWriteNoShare = 2,
        OpenForReadAndAllShare = 3,
        OpenTryForReadShare = 4,
    }

    /// <summary>Path to a subentity; the stand-in keeps the object ids only.</summary>
    public struct FullSubentityPath
    {
        private readonly ObjectId[] _ids;

        public FullSubentityPath(ObjectId[] objectIds)
        {
            _ids = objectIds ?? new ObjectId[0];
        }

        public ObjectId[] GetObjectIds() => _ids == null ? new ObjectId[0] : (ObjectId[])_ids.Clone();

        public static FullSubentityPath Null => new FullSubentityPath(new ObjectId[0]);
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => db.Roots.ModelSpace;

        public static ObjectId GetBlockPaperSpaceId(Database db) => db.Roots.PaperSpace;

        public static string BlockModelSpaceName => BlockTableRecord.ModelSpace;

        public static string BlockPaperSpaceName => BlockTableRecord.PaperSpace;

        public static bool IsBlockModelSpaceName(string name) => string.Equals(name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase);

        public static bool IsBlockPaperSpaceName(string name) => name != null && name.StartsWith(BlockTableRecord.PaperSpace, StringComparison.OrdinalIgnoreCase);

        public static string LinetypeByLayerName => "ByLayer";

        public static string LinetypeByBlockName => "ByBlock";

        public static string LinetypeContinuousName => "Continuous";

        public static string LayerZeroName => "0";

        /// <summary>True when the name has none of the characters a symbol name may not have.</summary>
        public static bool ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char c in name)
            {
                if ("<>/\\\":;?*=`,".IndexOf(c) >= 0)
                    return false;
                if (c == '|' && !allowVerticalBar)
                    return false;
            }
            return true;
        }
    }

    /// <summary>Links between objects that the database part reads without depending on entity classes.</summary>
    internal static class DatabaseLinks
    {
        /// <summary>The block a block reference uses (Null for other objects).</summary>
        internal static ObjectId ReferencedBlock(DBObject obj)
        {
            var br = obj as BlockReference;
            return br == null ? ObjectId.Null : br.BlockTableRecord;
        }
    }

    /// <summary>Ids of the tables and the standard objects of a database (kept in the drawing file).</summary>
    internal class DatabaseRoots
    {
        public ObjectId BlockTable;
        public ObjectId LayerTable;
        public ObjectId LinetypeTable;
        public ObjectId TextStyleTable;
        public ObjectId DimStyleTable;
        public ObjectId RegAppTable;
        public ObjectId ViewTable;
        public ObjectId ViewportTable;
        public ObjectId NamedObjectsDictionary;
        public ObjectId ModelSpace;
        public ObjectId PaperSpace;
    }

    public sealed partial class Database
    {
        internal DatabaseRoots Roots = new DatabaseRoots();

        public ObjectId BlockTableId => Roots.BlockTable;

        public ObjectId LayerTableId => Roots.LayerTable;

        public ObjectId LinetypeTableId => Roots.LinetypeTable;

        public ObjectId TextStyleTableId => Roots.TextStyleTable;

        public ObjectId DimStyleTableId => Roots.DimStyleTable;

        public ObjectId RegAppTableId => Roots.RegAppTable;

        public ObjectId ViewTableId => Roots.ViewTable;

        public ObjectId ViewportTableId => Roots.ViewportTable;

        public ObjectId NamedObjectsDictionaryId => Roots.NamedObjectsDictionary;

        private ObjectId NamedEntry(string key)
        {
            var nod = Get<DBDictionary>(Roots.NamedObjectsDictionary);
            return nod != null && nod.Contains(key) ? nod.GetAt(key) : ObjectId.Null;
        }

        public ObjectId GroupDictionaryId => NamedEntry("ACAD_GROUP");

        public ObjectId MLStyleDictionaryId => NamedEntry("ACAD_MLINESTYLE");

        public ObjectId LayoutDictionaryId => NamedEntry("ACAD_LAYOUT");

        public ObjectId PlotSettingsDictionaryId => NamedEntry("ACAD_PLOTSETTINGS");

        public ObjectId PlotStyleNameDictionaryId => NamedEntry("ACAD_PLOTSTYLENAME");

        public ObjectId MaterialDictionaryId => NamedEntry("ACAD_MATERIAL");

        public ObjectId VisualStyleDictionaryId => NamedEntry("ACAD_VISUALSTYLE");

        public ObjectId TableStyleDictionaryId => NamedEntry("ACAD_TABLESTYLE");

        public ObjectId MLeaderStyleDictionaryId => NamedEntry("ACAD_MLEADERSTYLE");

        private ObjectId TableEntry(ObjectId tableId, string name)
        {
            var table = Get<SymbolTable>(tableId);
            return table == null ? ObjectId.Null : table.Find(name, false);
        }

        public ObjectId ByBlockLinetype => TableEntry(Roots.LinetypeTable, "ByBlock");

        public ObjectId ByLayerLinetype => TableEntry(Roots.LinetypeTable, "ByLayer");

        public ObjectId ContinuousLinetype => TableEntry(Roots.LinetypeTable, "Continuous");

        public ObjectId LayerZero => TableEntry(Roots.LayerTable, "0");

        /// <summary>Model space when TILEMODE is on, otherwise the paper space block.</summary>
        public ObjectId CurrentSpaceId => Header.TileMode ? Roots.ModelSpace : CurrentPaperSpaceId;

        private ObjectId CurrentPaperSpaceId
        {
            get
            {
                var layouts = Get<DBDictionary>(LayoutDictionaryId);
                if (layouts != null && Header.CurrentLayout != null && layouts.Contains(Header.CurrentLayout))
                {
                    var layout = Get<Layout>(layouts.GetAt(Header.CurrentLayout));
                    if (layout != null && !layout.BlockTableRecordId.IsNull)
                        return layout.BlockTableRecordId;
                }
                return Roots.PaperSpace;
            }
        }

        /// <summary>Name of the paper layout shown when TILEMODE is off.</summary>
        internal string CurrentPaperLayout
        {
            get
            {
                if (!string.IsNullOrEmpty(Header.CurrentLayout))
                    return Header.CurrentLayout;
                var layouts = Get<DBDictionary>(LayoutDictionaryId);
                if (layouts != null)
                {
                    foreach (var e in layouts.LiveEntries())
                    {
                        var l = Get<Layout>(e.Value);
                        if (l != null && !l.ModelType)
                            return e.Key;
                    }
                }
                return "Layout1";
            }
            set { Header.CurrentLayout = value; }
        }

        // ---- header values ----

        public Point3d Extmin
        {
            get { return Header.Extmin; }
            set { Header.Extmin = value; }
        }

        public Point3d Extmax
        {
            get { return Header.Extmax; }
            set { Header.Extmax = value; }
        }

        public Point3d Insbase
        {
            get { return Header.Insbase; }
            set { Header.Insbase = value; }
        }

        public bool Orthomode
        {
            get { return Header.Orthomode; }
            set { Header.Orthomode = value; }
        }

        public bool TileMode
        {
            get { return Header.TileMode; }
            set { Header.TileMode = value; }
        }

        public double Textsize
        {
            get { return Header.Textsize; }
            set { Header.Textsize = value; }
        }

        public double Dimscale
        {
            get { return Header.Dimscale; }
            set { Header.Dimscale = value; }
        }

        public double Ltscale
        {
            get { return Header.Ltscale; }
            set { Header.Ltscale = value; }
        }

        public ObjectId Textstyle
        {
            get { return Header.Textstyle; }
            set { Header.Textstyle = value; }
        }

        public ObjectId Dimstyle
        {
            get { return Header.Dimstyle; }
            set { Header.Dimstyle = value; }
        }

        public ObjectId Clayer
        {
            get { return Header.Clayer.IsNull ? LayerZero : Header.Clayer; }
            set { Header.Clayer = value; }
        }

        public ObjectId Celtype
        {
            get { return Header.Celtype.IsNull ? ByLayerLinetype : Header.Celtype; }
            set { Header.Celtype = value; }
        }

        public DwgVersion LastSavedAsVersion => Header.LastSavedAsVersion;

        /// <summary>Security settings of a save: the stand-in has none.</summary>
        public object SecurityParameters => null;

        /// <summary>Preview picture: the stand-in keeps none.</summary>
        public System.Drawing.Bitmap ThumbnailBitmap { get; set; }

        /// <summary>Recomputes EXTMIN/EXTMAX from the entities of the current space.</summary>
        public void UpdateExt(bool bBestFit)
        {
            var block = Get<BlockTableRecord>(CurrentSpaceId);
            Extents3d? ext = block?.Bounds;
            if (ext.HasValue)
            {
                Header.Extmin = ext.Value.MinPoint;
                Header.Extmax = ext.Value.MaxPoint;
            }
            else
            {
                Header.Extmin = new Point3d(1e20, 1e20, 1e20);
                Header.Extmax = new Point3d(-1e20, -1e20, -1e20);
            }
        }

        // ---- registered applications ----

        internal void EnsureRegApp(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            var table = Get<RegAppTable>(Roots.RegAppTable);
            if (table == null || table.Has(name))
                return;
            table.Add(new RegAppTableRecord { Name = name });
        }

        // ---- default contents ----

        private T AddRoot<T>(T obj, ObjectId owner) where T : DBObject
        {
            AddObject(obj, owner);
            obj._createdBy = null;
            return obj;
        }

        /// <summary>The contents of a new drawing: tables, standard records, model and paper space with their layouts, dictionaries.</summary>
        private void BuildDefaultDrawing()
        {
            var nod = AddRoot(new DBDictionary(), ObjectId.Null);
            Roots.NamedObjectsDictionary = nod.ObjectId;
            Roots.BlockTable = AddRoot(new BlockTable(), ObjectId.Null).ObjectId;
            Roots.LayerTable = AddRoot(new LayerTable(), ObjectId.Null).ObjectId;
            Roots.LinetypeTable = AddRoot(new LinetypeTable(), ObjectId.Null).ObjectId;
            Roots.TextStyleTable = AddRoot(new TextStyleTable(), ObjectId.Null).ObjectId;
            Roots.DimStyleTable = AddRoot(new DimStyleTable(), ObjectId.Null).ObjectId;
            Roots.RegAppTable = AddRoot(new RegAppTable(), ObjectId.Null).ObjectId;
            Roots.ViewTable = AddRoot(new ViewTable(), ObjectId.Null).ObjectId;
            Roots.ViewportTable = AddRoot(new ViewportTable(), ObjectId.Null).ObjectId;

            var linetypes = Get<LinetypeTable>(Roots.LinetypeTable);
            linetypes.Add(new LinetypeTableRecord { Name = "ByBlock" });
            linetypes.Add(new LinetypeTableRecord { Name = "ByLayer" });
            var continuous = linetypes.Add(new LinetypeTableRecord { Name = "Continuous", AsciiDescription = "Solid line" });

            var layers = Get<LayerTable>(Roots.LayerTable);
            var zero = new LayerTableRecord { Name = "0" };
            zero.LinetypeObjectId = continuous;
            Header.Clayer = layers.Add(zero);

            var styles = Get<TextStyleTable>(Roots.TextStyleTable);
            Header.Textstyle = styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt.shx" });

            var dimStyles = Get<DimStyleTable>(Roots.DimStyleTable);
            var dimStandard = new DimStyleTableRecord { Name = "Standard" };
            dimStandard.Dimtxsty = Header.Textstyle;
            Header.Dimstyle = dimStyles.Add(dimStandard);

            Get<RegAppTable>(Roots.RegAppTable).Add(new RegAppTableRecord { Name = "ACAD" });
            Get<ViewportTable>(Roots.ViewportTable).Add(new ViewportTableRecord { Name = "*Active" });

            foreach (var key in new[] { "ACAD_GROUP", "ACAD_LAYOUT", "ACAD_MLINESTYLE", "ACAD_PLOTSETTINGS", "ACAD_PLOTSTYLENAME",
                                        "ACAD_MATERIAL", "ACAD_VISUALSTYLE", "ACAD_TABLESTYLE", "ACAD_MLEADERSTYLE" })
                nod.SetAt(key, new DBDictionary());
            Get<DBDictionary>(PlotStyleNameDictionaryId).SetAt("Normal", new DBDictionary());
            AddStandardMlineStyle();

            var blocks = Get<BlockTable>(Roots.BlockTable);
            var model = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            Roots.ModelSpace = blocks.Add(model);
            var paper = new BlockTableRecord { Name = BlockTableRecord.PaperSpace };
            Roots.PaperSpace = blocks.Add(paper);

            var layouts = Get<DBDictionary>(LayoutDictionaryId);
            var modelLayout = new Layout("Model", true, 0);
            modelLayout.BlockTableRecordId = Roots.ModelSpace;
            model.LayoutId = layouts.SetAt("Model", modelLayout);
            var paperLayout = new Layout("Layout1", false, 1);
            paperLayout.BlockTableRecordId = Roots.PaperSpace;
            paper.LayoutId = layouts.SetAt("Layout1", paperLayout);
            Header.CurrentLayout = "Layout1";

            foreach (var obj in _objects.Values)
                obj._createdBy = null;
        }

        /// <summary>The "Standard" multiline style, when the MlineStyle class is there.</summary>
        private void AddStandardMlineStyle()
        {
            var type = typeof(Database).Assembly.GetType("Valrolio.Quavirel.DatabaseServices.MlineStyle");
            var dict = Get<DBDictionary>(MLStyleDictionaryId);
            if (type == null || dict == null)
                return;
            try
            {
                var style = DwgJson.NewInstance(type);
                type.GetProperty("Name")?.SetValue(style, "Standard", null);
                dict.SetAt("Standard", style);
            }
            catch (System.Exception)
            {
                // A multiline style that cannot be made empty stays out of the default drawing.
            }
        }
    }
}
