/*
 * Represents a wiring symbol that carries a signal code and an equipment description, read from
 * block attributes, and a departure flag kept in XData. Both constructors clear the wire-number
 * fields and default the flag to true. LoadCircuitSymbol then fills in the code and description,
 * and SetXData and GetXData read and write the flag. The symbol is never a device and exposes at
 * most one wire link, built from its first connection point, with that same point as both ends.
 */
using System.Collections.Generic;
using EVNETO.Common;
using EVNETO.Common.Symbol;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Internal.DatabaseServices;

namespace EVNETO.PageObject
{
    /// <summary>
    /// ジャンプ渡りシンボル
    /// </summary>
    public class WatariSymbol : CircuitWireSymbol
    {

        //ジャンプ
        public bool IsDeparture { get; internal set; }

        /// <summary>
        /// 信号コード
        /// </summary>
        public string SignalCode { get; private set; }

        /// <summary>
        /// 機器記号
        /// </summary>
        public string Description { get; private set; }

        public WatariSymbol(string handle, long pageNodeId):
            base(handle, pageNodeId)
        {
            this.InitWatariSymbol();
        }

        public WatariSymbol(ObjectId objId, long pageNodeId)
            : base(objId, pageNodeId)
        {
            this.InitWatariSymbol();
        }

        /// <summary>
        /// 接続座標を取得
        /// </summary>
        /// <returns></returns>
        public Point3d GetConnectionPoint()
        {
            // Takes the first distinct absolute connection point computed from Position.
            var enumerator = this._points.GetAllConnectPoint(this.Position).GetEnumerator();
            var result = enumerator.MoveNext();

            return enumerator.Current;
        }

        /// <summary>
        /// 渡りシンボルを初期化
        /// </summary>
        private void InitWatariSymbol()
        {
            // Clears the wire number and its symbol handle and sets the group type to Normal.
            // IsDeparture defaults to true until SetXData reads the stored value.
            this._wireNo = null;
            this._wireNoSymbolHandle = null;
            this.symbolGroupType = SymbolGroupType.Normal;
            IsDeparture = true;
        }

        /// <summary>
        /// 機器シンボルか
        /// </summary>
        /// <returns>true:機器シンボル;false:それ以外</returns>
        public override bool IsDevice()
        {
            return false;
        }

        //シンボル接続情報作成
        protected override void LoadCircuitSymbol(
            Transaction tran, Database db)
        {
            // The base load runs first. Afterwards only attributes tagged SIGNALCODE or
            // DESCRIPTION are read; if a tag appears more than once the last one wins, and a
            // missing tag leaves its property unchanged.
            base.LoadCircuitSymbol(tran, db);

            //表示データから信号コードと機器記号を取得
            var attrs = this.GetAttributeList(tran, db);
            foreach (AttributeReference attr in attrs)
            {
                if (attr.Tag != "SIGNALCODE" &&
                    attr.Tag != "DESCRIPTION")
                {
                    continue;
                }

                switch (attr.Tag)
                {
                    case "SIGNALCODE":
                        this.SignalCode = attr.TextString;
                        break;

                    case "DESCRIPTION":
                        this.Description = attr.TextString;
                        break;
                }
            }
        }

        /// <summary>
        /// XDataの設定
        /// </summary>
        /// <param name="xData"></param>
        protected override void SetXData(
            PageSymbolXDataIO xData)
        {
            base.SetXData(xData);

            // The departure flag is read after the base fields, and GetXData writes it back, so
            // the flag survives a save and reload.
            this.IsDeparture = xData.IsDeparture();
        }

        /// <summary>
        /// XDateを取得する
        /// </summary>
        /// <returns>XData</returns>
        public override PageSymbolXDataIO GetXData()
        {
            var xDataIO = base.GetXData();

            xDataIO.SetDeparture(this.IsDeparture);

            return xDataIO;
        }

        /// <summary>
        /// 信号コード取得
        /// </summary>
        /// <returns>信号コード</returns>
        public override string GetSignalCode()
        {
            return this.SignalCode;
        }

        #region 電線要素(Link)コレクション

        /// <summary>
        /// 電線要素数取得
        /// </summary>
        /// <returns> 電線要素数 </returns>
        public override int GetLinkCount()
        {
            // Reports one link when any index holds connection points, and none otherwise.
            if (this._points.GetCount() <= 0)
            {
                return 0;
            }

            return 1;
        }

        /// <summary> 電線要素取得 </summary>
        /// <param name="index"> 電線要素Index(0～) </param>
        /// <returns> 電線要素 </returns>
        public override WireElementLink GetLink(int index)
        {
            if (this.GetLinkCount() <= index)
            {
                return null;
            }

            // Uses the first distinct connection point computed from GetPosition() and returns
            // null if there is none.
            var enumerator = this._points.GetAllConnectPoint(this.GetPosition()).GetEnumerator();
            if (!enumerator.MoveNext())
            {
                return null;
            }

            var p = enumerator.Current;

            // The link starts and ends at that same point, with index 0.
            return new WireElementLinkImpl(p, p, 0);
        }

        /// <summary> 電線要素取得 </summary>
        /// <returns> 電線要素 </returns>
        public override IEnumerable<WireElementLink> GetLinks()
        {
            // Lazy, and GetLinkCount is evaluated again on each step.
            for (int idx = 0; idx < this.GetLinkCount(); idx++)
            {
                yield return GetLink(idx);
            }
        }

        #endregion

    }

}
