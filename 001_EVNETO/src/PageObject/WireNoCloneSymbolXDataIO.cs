/*
 * Reads and writes the XData of a wire-number clone symbol through a SymbolXDataIO registered
 * under the WireNoCloneSymbol type name. Three keys are kept: the source wire-number handle, the
 * target segment handle and whether the clone is horizontal. The getters read whatever ReadBuffer
 * loaded, and WriteBuffer writes the values set through the setters.
 */
namespace EVNETO.PageObject
{
    using EVNETO.Common.IJEApp;
    using EVNETO.Common.Symbol;
    using Valrolio.Quavirel.DatabaseServices;

    public class WireNoCloneSymbolXDataIO
    {
        public const string KeySourceWireNoHandle = "SourceWireNoHandle";
        public const string KeyTargetSegmentHandle = "TargetSegmentHandle";
        public const string KeyIsHorizontal = "IsHorizontal";

        private readonly SymbolXDataIO _xDataIo;

        public string FormatVersion { get; private set; }

        /// <summary>
        /// FormatVersion is only stored and logged here; it is not passed to the underlying reader
        /// or writer.
        /// </summary>
        public WireNoCloneSymbolXDataIO(string version = "2015093001")
        {
            this.FormatVersion = version;
            this._xDataIo = new SymbolXDataIO();
            this._xDataIo.AppName = typeof(WireNoCloneSymbol).Name;

            SystemManager.Instance.LOGGER.InfoFormat("FormatVersion={0}", FormatVersion);
        }

        public bool ReadBuffer(ResultBuffer buffer)
        {
            return this._xDataIo.ReadBuffer(buffer);
        }

        public bool WriteBuffer(ResultBuffer buffer, bool withAppName = true)
        {
            return this._xDataIo.WriteBuffer(buffer, withAppName);
        }

        public string GetAppName()
        {
            return this._xDataIo.AppName;
        }

        /// <summary>
        /// A missing source handle is returned as an empty string.
        /// </summary>
        public string GetSourceWireNoHandle()
        {
            return this._xDataIo.GetAsString(KeySourceWireNoHandle, string.Empty);
        }

        public string GetTargetSegmentHandle()
        {
            return this._xDataIo.GetAsString(KeyTargetSegmentHandle, string.Empty);
        }

        /// <summary>
        /// When the key is absent, the clone counts as horizontal.
        /// </summary>
        public bool IsHorizontal()
        {
            return this._xDataIo.GetAsBool(KeyIsHorizontal, true);
        }

        public void SetSourceWireNoHandle(string value)
        {
            this._xDataIo.SetAsString(KeySourceWireNoHandle, value);
        }

        public void SetTargetSegmentHandle(string value)
        {
            this._xDataIo.SetAsString(KeyTargetSegmentHandle, value);
        }

        public void SetHorizontal(bool value)
        {
            this._xDataIo.SetAsBool(KeyIsHorizontal, value);
        }
    }
}
