// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): plotting (plot info and its validator, plot engine, progress dialog).
// A plot to a file writes that file: a blank white image of the plot's size for raster output (PNG, JPG, BMP...),
// a short plain-text record of the plot otherwise. A plot to a device is reported on the command line.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;

namespace Valrolio.Quavirel.PlottingServices
{
    /// <summary>Whether a plot is running.</summary>
    public enum ProcessPlotState
    {
        NotPlotting = 0,
        ForegroundPlotting = 1,
    }

    /// <summary>The texts of the plot progress dialog.</summary>
    public enum PlotMessageIndex
    {
        CancelJob = 1,
        CancelSheet = 2,
        StatusMsgString = 5,
        LowerPlotProgress = 6,
        LowerSheetProgress = 8,
        UpperSheetProgress = 9,
    }

    /// <summary>What to plot: a layout, optionally with settings that override the layout's own.</summary>
    public class PlotInfo : IDisposable
    {
        public PlotInfo() { }

        /// <summary>The layout to plot.</summary>
        public ObjectId Layout { get; set; }

        /// <summary>Settings used instead of the layout's own, or null.</summary>
        public PlotSettings OverrideSettings { get; set; }

        internal bool IsValidated { get; set; }

        public void Dispose() { }
    }

    /// <summary>A page of a plot document.</summary>
    public class PlotPageInfo : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>Checks a plot info before plotting. The stand-in accepts every plot info.</summary>
    public class PlotInfoValidator : IDisposable
    {
        public PlotInfoValidator() { }

        public MatchingPolicy MediaMatchingPolicy { get; set; }

        public void Validate(PlotInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            info.IsValidated = true;
        }

        public void Dispose() { }
    }

    /// <summary>The plot progress dialog. The stand-in shows no dialog: it keeps the values it is given.</summary>
    public class PlotProgressDialog : IDisposable
    {
        private readonly System.Collections.Generic.Dictionary<PlotMessageIndex, string> _messages = new System.Collections.Generic.Dictionary<PlotMessageIndex, string>();

        public PlotProgressDialog(bool isPreview, int sheetCount, bool showCancelSheetButton)
        {
            IsPreview = isPreview;
            SheetCount = sheetCount;
        }

        internal bool IsPreview { get; }

        internal int SheetCount { get; }

        public bool IsVisible { get; set; }

        public int LowerPlotProgressRange { get; set; }

        public int UpperPlotProgressRange { get; set; }

        public int PlotProgressPos { get; set; }

        public int LowerSheetProgressRange { get; set; }

        public int UpperSheetProgressRange { get; set; }

        public int SheetProgressPos { get; set; }

        /// <summary>Sets one of the dialog's texts.</summary>
        public void set_PlotMsgString(PlotMessageIndex index, string value)
        {
            _messages[index] = value;
        }

        public void OnBeginPlot() { }

        public void OnEndPlot() { }

        public void OnBeginSheet() { }

        public void OnEndSheet() { }

        public void Dispose() { }
    }

    /// <summary>Makes plot engines; knows whether a plot is running.</summary>
    public static class PlotFactory
    {
        internal static int s_running;

        public static ProcessPlotState ProcessPlotState => s_running > 0 ? ProcessPlotState.ForegroundPlotting : ProcessPlotState.NotPlotting;

        /// <summary>An engine that plots in the foreground.</summary>
        public static PlotEngine CreatePublishEngine() => new PlotEngine();
    }

    /// <summary>
    /// Runs one plot: BeginPlot, BeginDocument, EndDocument, EndPlot. The document's output is made at
    /// EndDocument: the file when plotting to a file, a line on the command line when plotting to a device.
    /// </summary>
    public class PlotEngine : IDisposable
    {
        private bool _inPlot;
        private PlotInfo _info;
        private string _documentName;
        private bool _plotToFile;
        private string _fileName;
        private int _copies;
        private bool _inPage;
        private bool _generated;

        internal PlotEngine() { }

        public void BeginPlot(PlotProgressDialog plotProgress, object parameters)
        {
            if (_inPlot)
                throw new InvalidOperationException("The plot has already begun.");
            _inPlot = true;
            PlotFactory.s_running++;
        }

        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            if (!_inPlot)
                throw new InvalidOperationException("BeginPlot must come first.");
            if (plotInfo == null)
                throw new ArgumentNullException(nameof(plotInfo));
            if (plotToFile && string.IsNullOrEmpty(fileName))
                throw new ArgumentException("A plot to a file needs a file name.", nameof(fileName));
            _info = plotInfo;
            _documentName = documentName;
            _copies = copies;
            _plotToFile = plotToFile;
            _fileName = fileName;
            _generated = false;
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters)
        {
            if (_info == null)
                throw new InvalidOperationException("BeginDocument must come first.");
            _inPage = true;
        }

        public void BeginGenerateGraphics(object parameters)
        {
            if (!_inPage)
                throw new InvalidOperationException("BeginPage must come first.");
        }

        /// <summary>The page's graphics are generated: the document ends with output.</summary>
        public void EndGenerateGraphics(object parameters)
        {
            if (!_inPage)
                throw new InvalidOperationException("BeginPage must come first.");
            _generated = true;
        }

        public void EndPage(object parameters)
        {
            _inPage = false;
        }

        public void EndDocument(object parameters)
        {
            if (_info == null)
                throw new InvalidOperationException("BeginDocument must come first.");
            try
            {
                if (_generated)
                    Output();
            }
            finally
            {
                _info = null;
            }
        }

        public void EndPlot(object parameters)
        {
            if (_inPlot)
            {
                _inPlot = false;
                PlotFactory.s_running--;
            }
        }

        public void Dispose()
        {
            EndPlot(null);
        }

        private void Output()
        {
            PlotSettings settings = _info.OverrideSettings ?? OpenLayout(_info.Layout);
            string device = settings?.PlotConfigurationName ?? "None";
            string media = settings?.CanonicalMediaName ?? string.Empty;

            if (!_plotToFile)
            {
                CommandLine.Write(string.Format(CultureInfo.InvariantCulture,
                    "\nPlot: {0} to device {1}, media {2}, {3} cop{4}.",
                    _documentName, device, media, _copies, _copies == 1 ? "y" : "ies"));
                return;
            }

            string dir = Path.GetDirectoryName(Path.GetFullPath(_fileName));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);

            ImageFormat format = RasterFormat(_fileName, device);
            if (format != null)
            {
                Size size = PixelSize(settings);
                using (var bmp = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                        g.Clear(Color.White);
                    bmp.Save(_fileName, format);
                }
            }
            else
            {
                File.WriteAllText(_fileName, string.Format(CultureInfo.InvariantCulture,
                    "Plot of {0}\r\nDevice: {1}\r\nMedia: {2}\r\n", _documentName, device, media));
            }
        }

        private static PlotSettings OpenLayout(ObjectId layoutId)
        {
            if (layoutId.IsNull || !layoutId.IsValid)
                return null;
            return layoutId.GetObject(OpenMode.ForRead) as PlotSettings;
        }

        /// <summary>The image format for raster output (by the file's extension, else by the device name), or null.</summary>
        private static ImageFormat RasterFormat(string fileName, string device)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            switch (ext)
            {
                case ".png": return ImageFormat.Png;
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".bmp": return ImageFormat.Bmp;
                case ".gif": return ImageFormat.Gif;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
            }
            string d = (device ?? string.Empty).ToUpperInvariant();
            if (d.Contains("PNG")) return ImageFormat.Png;
            if (d.Contains("JPG") || d.Contains("JPEG")) return ImageFormat.Jpeg;
            return null;
        }

        /// <summary>
        /// The plot's size in pixels: the size named by a pixel media ("... (640.00 x 480.00 Pixels)"),
        /// else the paper size at 100 pixels per inch; turned when the plot is rotated by 90 or 270 degrees.
        /// </summary>
        private static Size PixelSize(PlotSettings settings)
        {
            int w = 640, h = 480;
            if (settings != null)
            {
                Match m = Regex.Match(settings.CanonicalMediaName ?? string.Empty,
                    @"([0-9.]+)[\s_]*x[\s_]*([0-9.]+)[\s_]*Pixels", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    w = (int)Math.Round(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                    h = (int)Math.Round(double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
                }
                else if (settings.PlotPaperSize.X > 0 && settings.PlotPaperSize.Y > 0)
                {
                    w = (int)Math.Round(settings.PlotPaperSize.X / 25.4 * 100);
                    h = (int)Math.Round(settings.PlotPaperSize.Y / 25.4 * 100);
                }
                if (settings.PlotRotation == PlotRotation.Degrees090 || settings.PlotRotation == PlotRotation.Degrees270)
                {
                    int t = w; w = h; h = t;
                }
            }
            return new Size(Math.Max(1, w), Math.Max(1, h));
        }
    }
}
