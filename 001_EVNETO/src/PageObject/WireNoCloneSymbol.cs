/*
 * Creates and persists a copy of a wire-number symbol placed on another wire segment, and can turn
 * such a copy back into a full wire-number symbol. Its extended data holds the source symbol's
 * handle, the target segment's handle and the horizontal flag; the style and wire-spec values live
 * in the block's attributes through the base class. CreateCloneSymbol builds the block, fills the
 * fields, saves and reloads the symbol, then rotates it. AppLoad accepts only blocks whose stored
 * version matches the one AppSave writes.
 */
namespace EVNETO.PageObject
{
    using EVNETO.Common.IJEApp;
    using EVNETO.ProjectObject;
    using Valrolio.Quavirel.DatabaseServices;
    using Valrolio.Quavirel.Geometry;

    /// <summary>
    /// 線番コピーシンボルクラスです。
    /// </summary>
    public class WireNoCloneSymbol : WireNoBaseSymbol
    {
        /// <summary>
        /// 元線番シンボルのハンドル
        /// </summary>
        public string SourceWireNoHandle { get; internal set; }

        /// <summary>
        /// Handle of the segment the copy was placed on; stored in and read from the extended data.
        /// </summary>
        public string TargetSegmentHandle { get; internal set; }

        /// <summary>
        /// クローン線番シンボル作成
        /// </summary>
        public static WireNoCloneSymbol CreateCloneSymbol(Transaction tran, Database db, Matrix3d cs, WireNoSymbol srcSymbol, Segment targetSegment, StyleLineNumber style = null )
        {
            SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル作成 : source={0}", srcSymbol.Handle);
            // The given style overrides the source's; either way a new copy is used, so the
            // source's style is not changed.
            var st = new StyleLineNumber(style ?? srcSymbol.GetStyle());
            var aryInvisible = ToInvisibleDictionary( srcSymbol.GetInvisibleList());
            // The target segment's orientation, not the source symbol's, decides the template and
            // the horizontal flag.
            bool isHorizontal = targetSegment.IsHorizontal();

            ObjectId id = CreateSymbolObjectId(tran, db, cs, isHorizontal, st , srcSymbol.GetWireDef(), aryInvisible);
            WireNoCloneSymbol symbol = new WireNoCloneSymbol(id);
            symbol.Layer = WireNoBaseSymbol.TextStyleWireNo;
            symbol.styleLineNumber = st;
            symbol.IsHorizontal = isHorizontal;
            symbol._wireDef = srcSymbol.GetWireDef();
            symbol.invisibleAttr = aryInvisible;
            symbol.SourceWireNoHandle = srcSymbol.Handle;
            symbol.TargetSegmentHandle = targetSegment.Handle;
            symbol.WireNumberType = srcSymbol.WireNumberType;
            symbol.Format = st.Format;
            // Save writes the attributes, scales the block and stores the extended data. The load
            // that follows reads the insertion point into _position, which the rotation below
            // needs.
            symbol.AppSave(tran, db);
            symbol.AppLoad(tran, db);

            var br = symbol.GetBlockReference(tran, db);
            // Rotates the new block by the style's Radian about its insertion point; nothing is
            // rotated if the block reference cannot be obtained.
            br?.TransformBy(Matrix3d.Rotation(
                st.Radian, new Vector3d(0.0, 0.0, 1.0), symbol.GetPosition()));

            SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル作成終了 : handle={0}", symbol.Handle);
            return symbol;
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public WireNoCloneSymbol() : base()
        {
        }

        /// <summary>
        /// オブジェクト指定コンストラクタ
        /// </summary>
        /// <param name="objId">オブジェクトID</param>
        public WireNoCloneSymbol(ObjectId objId) : base(objId)
        {
        }
    
        /// <summary>
        /// IJCADハンドル指定コンストラクタ
        /// </summary>
        /// <param name="handle">IJCADハンドル</param>
        public WireNoCloneSymbol(string handle) : base(handle)
        {
        }

        /// <summary>
        /// クローン元線番シンボル取得
        /// </summary>
        /// <returns></returns>
        public WireNoSymbol GetSourceWireNoSymbol(Transaction tran, Database db)
        {
            // Null when no source handle is stored or when the source can no longer be loaded as a
            // wire-number symbol.
            if (string.IsNullOrWhiteSpace(this.SourceWireNoHandle))
            {
                return null;
            }

            WireNoSymbol symbol = new WireNoSymbol(SourceWireNoHandle);
            bool ret = symbol.AppLoad(tran, db);
            if (!ret)
            {
                return null;
            }
            return symbol;
        }

        /// <summary>
        /// Builds a new wire-number symbol at this copy's position and orientation. It takes the
        /// source's style but keeps this copy's Position, Deployment, Offset, AngleV and Kakutei on
        /// the style. The wire definition and colour come from the source, and visibility comes
        /// from this copy. Returns null when no source is given.
        /// </summary>
        public WireNoSymbol CreateWireNoSymbolFromClone(Transaction tran, Database db, Matrix3d cs, WireNoSymbol srcSymbol)
        {
            if( null == srcSymbol)
            {
                return null;
            }
            var newStyle = new StyleLineNumber(srcSymbol.GetStyle());
            newStyle.Position = this.styleLineNumber.Position;
            newStyle.Deployment = this.styleLineNumber.Deployment;
            newStyle.Offset = this.styleLineNumber.Offset;
            newStyle.AngleV = this.styleLineNumber.AngleV;
            newStyle.Kakutei = this.styleLineNumber.Kakutei;

            return WireNoSymbol.CreateSymbol(
                tran,
                db,
                cs,
                this._position, this.IsHorizontal,
                newStyle, srcSymbol.GetWireDef(), srcSymbol.WireColorName, srcSymbol.WireColor, this.GetInvisibleList(), srcSymbol.Kakutei
            );
        }
        /// <summary>
        /// [AppLoad]線番コピーシンボル情報取得
        /// </summary>
        /// <param name="tran">Tran</param>
        /// <param name="db">db</param>
        /// <returns>
        ///   true  => 成功
        ///   false => 失敗
        /// </returns>
        public override bool AppLoad(Transaction tran, Database db)
        {
            // Fails when the object is invalid, is not a block reference of this symbol, or
            // carries a different version.
            if (!IsValid(db))
            {
                return false;
            }

            DBObject obj = GetDBObject(tran, db, OpenMode.ForRead);
            if (!IsThisSymbol(obj, typeof(BlockReference)))
            {
                return false;
            }

            bool ret = false;
            var version = GetVersion(obj);
            if (version == "2015093001")
            {
                ret = this.InternalAppLoad(obj);
            }
            else
            {
                SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
            }

            return ret;
        }

        private bool InternalAppLoad(DBObject obj)
        {
            // Extended data must load first; attributes are read only when it succeeds.
            if (false == LoadExtendedData(obj))
            {
                return false;
            }

            var attributes = GetAttributeList(obj);
            foreach (AttributeReference attRef in attributes)
            {
                GetAttribute(attRef);
            }

            // Set once per instance: the unscaled SENBAN height, for example a text height of 5 at
            // X scale 2 gives 2.5. AppSave uses it to scale the block.
            if (_defaultTextHeight < 0)
            {
                var br = obj as BlockReference;
                var orgScaleX = br.ScaleFactors.X;
                _defaultTextHeight = styleLineNumber.TextHeight / orgScaleX;
            }

            return true;
        }

        /// <summary>
        /// [LoadExtendedData]線番コピーシンボル拡張データ情報取得
        /// </summary>
        /// <param name="obj">DBオブジェクト</param>
        /// <returns>
        ///   true  => 成功
        ///   false => 失敗
        /// </returns>
        private bool LoadExtendedData(DBObject obj)
        {
            if (!IsThisSymbol(obj, typeof(BlockReference)))
            {
                return false;
            }

            BlockReference br = obj as BlockReference;
            if (br == null || br.XData == null)
            {
                return false;
            }

            // The insertion point is cached before the extended data is parsed, so it is set even
            // when parsing then fails.
            _position = br.Position;

            WireNoCloneSymbolXDataIO xdata = new WireNoCloneSymbolXDataIO(CurrentVersion);
            if (!xdata.ReadBuffer(br.XData))
            {
                return false;
            }

            SourceWireNoHandle = xdata.GetSourceWireNoHandle();
            TargetSegmentHandle = xdata.GetTargetSegmentHandle();
            IsHorizontal = xdata.IsHorizontal();

            return true;
        }

        #region AppSave

        /// <summary>
        /// [AppSave] 外部アプリケーション登録
        /// </summary>
        /// <param name="tran"></param> トランザクション
        /// <param name="db"></param> DB
        /// <returns>
        ///   true  => 成功
        ///   false => 失敗
        /// </returns>
        public override bool AppSave(Transaction tran, Database db)
        {          
            // Must match the version AppLoad accepts, or the saved symbol cannot be loaded again.
            CurrentVersion = "2015093001";

            var attributes = GetAttributeList(tran, db);
            foreach (AttributeReference attRef in attributes)
            {
                // When no default height is known yet, the first SENBAN attribute's height before
                // this save becomes the baseline.
                if( _defaultTextHeight < 0 && string.Compare(attRef.Tag, "SENBAN", true) == 0)
                {
                    _defaultTextHeight = attRef.Height;
                }

                attRef.UpgradeOpen();
                SetAttribute(tran, db, attRef);
                attRef.DowngradeOpen();
            }

            // Scales uniformly about the insertion point so the net X scale becomes TextHeight /
            // default height. For example, with a default of 2.5 and TextHeight 5, a block at
            // scale 1 is scaled by 2, and a block already at scale 2 by 1.
            if (0 < _defaultTextHeight && 0 < styleLineNumber.TextHeight)
            {
                var br = tran.GetObject(this.GetObjectID(db), OpenMode.ForWrite, false, true) as BlockReference;
                var scaleTo = styleLineNumber.TextHeight / _defaultTextHeight;
                var orgScaleX = br.ScaleFactors.X;
                br.TransformBy(Matrix3d.Scaling(scaleTo/orgScaleX, br.Position));
            }

            // Extended data is written last, after the attributes and scaling.
            return SaveExtendedData(tran, db);
        }

        /// <summary>
        /// [SaveExtendedData]線番コピーシンボル拡張データ情報保存
        /// </summary>
        /// <param name="tran"></param> トランザクション
        /// <param name="db"></param> DB
        /// <returns>
        ///   true  => 成功
        ///   false => 失敗
        /// </returns>
        private bool SaveExtendedData(Transaction tran, Database db)
        {
            ResultBuffer xdata = this.CreateXData();

            return this.InternalAppSave(tran, db, this.CreateXData());
        }

        /// <summary>
        /// [CreateXData]拡張データ作成
        /// </summary>
        /// <returns>
        ///   ResultBuffer
        /// </returns>
        protected override ResultBuffer CreateXData()
        {
            // Writes the source handle, target segment handle and horizontal flag that
            // LoadExtendedData reads back.
            WireNoCloneSymbolXDataIO xdata = new WireNoCloneSymbolXDataIO("2015093001");
            xdata.SetSourceWireNoHandle(this.SourceWireNoHandle);
            xdata.SetTargetSegmentHandle(this.TargetSegmentHandle);
            xdata.SetHorizontal(this.IsHorizontal);

            ResultBuffer buff = new ResultBuffer();
            xdata.WriteBuffer(buff, true);

            return buff;
        }

        #endregion //AppSave
    }
}
