// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): plot settings, layouts, the layout manager and the plot settings validator.
using System;
using System.Collections.Specialized;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    public enum PlotPaperUnit
    {
        Inches = 0,
        Millimeters = 1,
        Pixels = 2,
    }

    public enum PlotRotation
    {
        Degrees000 = 0,
        Degrees090 = 1,
        Degrees180 = 2,
        Degrees270 = 3,
    }

    public enum PlotType
    {
        Display = 0,
        Extents = 1,
        Limits = 2,
        View = 3,
        Window = 4,
        Layout = 5,
    }

    public enum StdScaleType
    {
        ScaleToFit = 0,
        StdScale1To1 = 16,
    }

    public enum PlotSettingsShadePlotType
    {
        AsDisplayed = 0,
        Wireframe = 1,
        Hidden = 2,
        Rendered = 3,
    }

    public enum MatchingPolicy
    {
        MatchDisabled = 0,
        MatchEnabled = 1,
        MatchEnabledCustom = 2,
        MatchEnabledTmpCustom = 3,
    }

    /// <summary>Page setup of a layout or a named plot setting.</summary>
    public class PlotSettings : DBObject
    {
        private bool _modelType;
        private string _plotSettingsName = string.Empty;
        private string _plotConfigurationName = "None";
        private string _canonicalMediaName = "ISO_A3_(420.00_x_297.00_MM)";
        private Point2d _plotPaperSize = new Point2d(420, 297);
        private Extents2d _plotPaperMargins = new Extents2d(new Point2d(0, 0), new Point2d(0, 0));
        private PlotRotation _plotRotation = PlotRotation.Degrees000;
        private PlotType _plotType = PlotType.Extents;
        private PlotPaperUnit _plotPaperUnits = PlotPaperUnit.Millimeters;
        private StdScaleType _stdScaleType = StdScaleType.ScaleToFit;
        private bool _useStandardScale = true;
        private bool _plotCentered;
        private Extents2d _plotWindowArea = new Extents2d(new Point2d(0, 0), new Point2d(0, 0));
        private bool _printLineweights = true;
        private PlotSettingsShadePlotType _shadePlot = PlotSettingsShadePlotType.AsDisplayed;
        private string _currentStyleSheet = string.Empty;

        protected PlotSettings() { }

        public PlotSettings(bool modelType)
        {
            _modelType = modelType;
        }

        public bool ModelType => _modelType;

        public string PlotSettingsName
        {
            get { return _plotSettingsName; }
            set { AssertWriteEnabled(); _plotSettingsName = value ?? string.Empty; }
        }

        public string PlotConfigurationName => _plotConfigurationName;

        public string CanonicalMediaName => _canonicalMediaName;

        public Point2d PlotPaperSize => _plotPaperSize;

        public Extents2d PlotPaperMargins => _plotPaperMargins;

        public PlotRotation PlotRotation => _plotRotation;

        public PlotType PlotType => _plotType;

        public PlotPaperUnit PlotPaperUnits => _plotPaperUnits;

        public StdScaleType StdScaleType => _stdScaleType;

        public bool UseStandardScale => _useStandardScale;

        public bool PlotCentered => _plotCentered;

        public Extents2d PlotWindowArea => _plotWindowArea;

        public string CurrentStyleSheet => _currentStyleSheet;

        public bool PrintLineweights
        {
            get { return _printLineweights; }
            set { AssertWriteEnabled(); _printLineweights = value; }
        }

        public PlotSettingsShadePlotType ShadePlot
        {
            get { return _shadePlot; }
            set { AssertWriteEnabled(); _shadePlot = value; }
        }

        /// <summary>Copies the page setup of another plot settings object (a layout's included).</summary>
        public override void CopyFrom(RXObject source)
        {
            var src = source as PlotSettings;
            if (src == null)
                return;
            AssertWriteEnabled();
            _plotConfigurationName = src._plotConfigurationName;
            _canonicalMediaName = src._canonicalMediaName;
            _plotPaperSize = src._plotPaperSize;
            _plotPaperMargins = src._plotPaperMargins;
            _plotRotation = src._plotRotation;
            _plotType = src._plotType;
            _plotPaperUnits = src._plotPaperUnits;
            _stdScaleType = src._stdScaleType;
            _useStandardScale = src._useStandardScale;
            _plotCentered = src._plotCentered;
            _plotWindowArea = src._plotWindowArea;
            _printLineweights = src._printLineweights;
            _shadePlot = src._shadePlot;
            _currentStyleSheet = src._currentStyleSheet;
        }

        internal void SetConfiguration(string device, string media)
        {
            AssertWriteEnabled();
            _plotConfigurationName = device ?? "None";
            if (media != null)
                SetMedia(media);
        }

        internal void SetMedia(string media)
        {
            AssertWriteEnabled();
            // Any medium name is accepted here, and the paper size changes only when the name
            // holds a "(W_x_H_" part that parses, so other names keep the previous size. The
            // host's validator instead throws for a medium that the plot device does not offer.
            _canonicalMediaName = media;
            var size = PlotSettingsValidator.MediaSize(media);
            if (size.HasValue)
                _plotPaperSize = size.Value;
        }

        internal void SetRotation(PlotRotation r) { AssertWriteEnabled(); _plotRotation = r; }

        internal void SetType(PlotType t) { AssertWriteEnabled(); _plotType = t; }

        internal void SetUnits(PlotPaperUnit u) { AssertWriteEnabled(); _plotPaperUnits = u; }

        internal void SetStdScaleType(StdScaleType s) { AssertWriteEnabled(); _stdScaleType = s; }

        internal void SetUseStandardScale(bool b) { AssertWriteEnabled(); _useStandardScale = b; }

        internal void SetCentered(bool b) { AssertWriteEnabled(); _plotCentered = b; }

        internal void SetWindowArea(Extents2d e) { AssertWriteEnabled(); _plotWindowArea = e; }

        internal void SetStyleSheet(string s) { AssertWriteEnabled(); _currentStyleSheet = s ?? string.Empty; }
    }

    /// <summary>A layout: a page setup with its block (model space or a paper space) and its tab.</summary>
    public class Layout : PlotSettings
    {
        private string _layoutName = string.Empty;
        private ObjectId _blockTableRecordId;
        private int _tabOrder;

        public Layout() : base(false) { }

        internal Layout(string name, bool modelType, int tabOrder) : base(modelType)
        {
            _layoutName = name;
            _tabOrder = tabOrder;
        }

        public string LayoutName
        {
            get { return _layoutName; }
            set { AssertWriteEnabled(); _layoutName = value ?? string.Empty; }
        }

        public ObjectId BlockTableRecordId
        {
            get { return _blockTableRecordId; }
            internal set { _blockTableRecordId = value; }
        }

        public int TabOrder
        {
            get { return _tabOrder; }
            set { AssertWriteEnabled(); _tabOrder = value; }
        }

        public bool TabSelected => Database != null && string.Equals(LayoutManager.CurrentLayoutOf(Database), _layoutName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The layouts of the working database.</summary>
    public sealed class LayoutManager : RXObject
    {
        private static readonly LayoutManager s_current = new LayoutManager();

        private LayoutManager() { }

        public static LayoutManager Current => s_current;

        /// <summary>Name of the current layout of the working database: "Model" when TILEMODE is on.</summary>
        public string CurrentLayout
        {
            get { return CurrentLayoutOf(Database.Working); }
            set
            {
                var db = Database.Working;
                if (db == null)
                    return;
                if (string.Equals(value, "Model", StringComparison.OrdinalIgnoreCase))
                {
                    db.TileMode = true;
                }
                else
                {
                    db.TileMode = false;
                    db.CurrentPaperLayout = value;
                }
            }
        }

        public int LayoutCount
        {
            get
            {
                var db = Database.Working;
                var dict = db?.Get<DBDictionary>(db.LayoutDictionaryId);
                return dict == null ? 0 : dict.Count;
            }
        }

        public ObjectId GetLayoutId(string name)
        {
            var db = Database.Working;
            var dict = db?.Get<DBDictionary>(db.LayoutDictionaryId);
            return dict != null && dict.Contains(name) ? dict.GetAt(name) : ObjectId.Null;
        }

        internal static string CurrentLayoutOf(Database db)
        {
            if (db == null)
                return "Model";
            return db.TileMode ? "Model" : db.CurrentPaperLayout;
        }
    }

    /// <summary>Sets plot settings; the stand-in knows a few devices and media and plots nothing.</summary>
    public sealed class PlotSettingsValidator : RXObject
    {
        private static readonly PlotSettingsValidator s_current = new PlotSettingsValidator();

        private static readonly string[] s_devices = { "None", "DWG To PDF.pc3", "PublishToWeb PNG.pc3", "PublishToWeb JPG.pc3" };

        private static readonly string[] s_media =
        {
            "ISO_A4_(297.00_x_210.00_MM)",
            "ISO_A4_(210.00_x_297.00_MM)",
            "ISO_A3_(420.00_x_297.00_MM)",
            "ISO_A3_(297.00_x_420.00_MM)",
            "ISO_A2_(594.00_x_420.00_MM)",
            "ISO_A1_(841.00_x_594.00_MM)",
            "ISO_A0_(1189.00_x_841.00_MM)",
            "Super_VGA_(640.00_x_480.00_Pixels)",
            "XGA_(1024.00_x_768.00_Pixels)",
        };

        private PlotSettingsValidator() { }

        public static PlotSettingsValidator Current => s_current;

        /// <summary>
        /// This stub gives a fixed list of four device names, whereas the host lists the plot
        /// devices configured on the machine.
        /// </summary>
        public StringCollection GetPlotDeviceList()
        {
            var list = new StringCollection();
            list.AddRange(s_devices);
            return list;
        }

        /// <summary>
        /// The plotSet argument is ignored here, so every call gives the same nine media, whereas
        /// the host gives the media of the device set on plotSet.
        /// </summary>
        public StringCollection GetCanonicalMediaNameList(PlotSettings plotSet)
        {
            var list = new StringCollection();
            list.AddRange(s_media);
            return list;
        }

        /// <summary>
        /// This stub always gives the single name "monochrome.ctb", whereas the host lists the plot
        /// style tables it finds.
        /// </summary>
        public StringCollection GetPlotStyleSheetList()
        {
            var list = new StringCollection();
            list.Add("monochrome.ctb");
            return list;
        }

        /// <summary>Display name of a medium: its canonical name with spaces.</summary>
        public string GetLocaleMediaName(PlotSettings plotSet, string canonicalName) => canonicalName?.Replace('_', ' ');

        public string GetLocaleMediaName(PlotSettings plotSet, int index) => index >= 0 && index < s_media.Length ? GetLocaleMediaName(plotSet, s_media[index]) : null;

        /// <summary>
        /// This does nothing in the stub, whereas the host rereads the device and media lists for
        /// plotSet; here those lists are fixed anyway.
        /// </summary>
        public void RefreshLists(PlotSettings plotSet) { }

        public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string mediaName) => plotSet.SetConfiguration(plotDeviceName, mediaName);

        public void SetCanonicalMediaName(PlotSettings plotSet, string mediaName) => plotSet.SetMedia(mediaName);

        public void SetPlotCentered(PlotSettings plotSet, bool isCentered) => plotSet.SetCentered(isCentered);

        public void SetPlotPaperUnits(PlotSettings plotSet, PlotPaperUnit units) => plotSet.SetUnits(units);

        public void SetPlotRotation(PlotSettings plotSet, PlotRotation rotation) => plotSet.SetRotation(rotation);

        public void SetPlotType(PlotSettings plotSet, PlotType plotType) => plotSet.SetType(plotType);

        public void SetPlotWindowArea(PlotSettings plotSet, Extents2d window) => plotSet.SetWindowArea(window);

        public void SetStdScaleType(PlotSettings plotSet, StdScaleType scaleType) => plotSet.SetStdScaleType(scaleType);

        public void SetUseStandardScale(PlotSettings plotSet, bool useStandard) => plotSet.SetUseStandardScale(useStandard);

        public void SetCurrentStyleSheet(PlotSettings plotSet, string styleSheetName) => plotSet.SetStyleSheet(styleSheetName);

        /// <summary>Paper size read from a canonical medium name "..._(W_x_H_UNIT)".</summary>
        internal static Point2d? MediaSize(string media)
        {
            if (media == null)
                return null;
            var m = System.Text.RegularExpressions.Regex.Match(media, @"\(([0-9.]+)_x_([0-9.]+)_");
            if (!m.Success)
                return null;
            double w, h;
            if (double.TryParse(m.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out w)
                && double.TryParse(m.Groups[2].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out h))
                return new Point2d(w, h);
            return null;
        }
    }
}
