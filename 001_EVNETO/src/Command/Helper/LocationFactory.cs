/*
 * Creates location boxes and keeps the location names of symbols in line with the boxes that hold
 * them. Create draws a closed polyline on the Layer layer, wraps it as a LocationSymbol with saved
 * app data, and sends it to the bottom of the draw order. The polyline's line type comes from the
 * user INI file, with HIDDEN as the default. GetAllLocationSymbol treats any model-space entity
 * that loads as a LocationSymbol as a box. getDicSymbolLocation maps each symbol to the narrowest
 * box holding its centre and to the next narrowest. The change methods use that map after a box is
 * dragged or deleted, when a single symbol is placed, and when the page location changes. A symbol
 * outside every box falls back to the page location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// ロケーション作成クラス
    /// </summary>
    public class LocationFactory
    {
        /// <summary>
        /// Section and key in the user INI file that hold the box line type.
        /// </summary>
        private const string SEC_LOCBOX = "LocationBox";
        private const string KEY_LINETYPE = "LineType";

        /// <summary>
        /// ロケーション
        /// </summary>
        public string Layer = "LOCBOX";

        public LocationFactory()
        {
        }

        /// <summary>
        /// 線種名を取得する
        /// </summary>
        private string GetLineTypeName()
        {
            //Locationは見えなくていいので、今は常に非表示にしている。
            string default_linetype = "HIDDEN";

            // Missing entries are written back with the default, so the first call saves HIDDEN
            // into the user INI file.
            EVNETO.Common.Ini.IniFile ini = new EVNETO.Common.Ini.IniFile(EVNETO.Common.Ini.IniFile.FileKind.User);
            if (!ini.GetSectionList().Contains(SEC_LOCBOX))
            {
                //INIファイルにセクションとKEYがないとき、
                //INIファイルのセクションとKEYを作成し、デフォルト値を書き込む
                ini.SetValue(SEC_LOCBOX, KEY_LINETYPE, default_linetype);
            }
            else
            {
                //INIファイルにセクションとKEYがあるとき、
                //ロケーションの線種を取得
                if (!ini.GetKeyList(SEC_LOCBOX).Contains(KEY_LINETYPE))
                {
                    ini.SetValue(SEC_LOCBOX, KEY_LINETYPE, default_linetype);
                }
            }

            string linetype_Name = ini.GetValue(SEC_LOCBOX, KEY_LINETYPE, default_linetype);
            // 値が設定されてなかったら、defaultの値を返す
            if (String.IsNullOrWhiteSpace(linetype_Name))
            {
                linetype_Name = default_linetype;
            }
            return linetype_Name;
        }

        /// <summary>
        /// ロケーションの生成
        /// </summary>
        /// <param name="locationName">ロケーション名</param>
        /// <returns></returns>
        /// <remarks>外枠のボックスを生成する</remarks>
        public EVNETO.PageObject.LocationSymbol Create(
            Valrolio.Quavirel.DatabaseServices.Transaction tran,
            Valrolio.Quavirel.DatabaseServices.Database db,
            List<Valrolio.Quavirel.Geometry.Point3d> aryPoints,
            string locationName,
            string symbolPath,
            string boundarySymbol
        )
        {
            // ひし形ボックス対応
            if (aryPoints.Count <= 2)
            {
                EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.FatalFormat("ロケーションを構成する頂点が少ない。[{0}]個", aryPoints.Count);
                return null;
            }

            // 外枠を作る際のレイヤ指定
            EVNETO.Common.Utility.DwgInfoUtils.CreateLayer(tran, db, this.Layer);

            EVNETO.PageObject.LocationSymbol location = null;

            var hosokuId = CreatePoly(tran, db,
               aryPoints,
                true);
			location = new EVNETO.PageObject.LocationSymbol(hosokuId);
			location.Layer = Layer;
			location.Location = locationName;
			location.SymbolPath = symbolPath;
            location.BoundarySymbolType = boundarySymbol;
			// Extendedオブジェクトを作成する処理
			location.AppSave(tran, db);
			location.AppLoad(tran, db);

			// ロケーションをボトム化
			BlockTableRecord blkRec = tran.GetObject(db.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
			if (blkRec != null)
			{
				ObjectIdCollection ids = new ObjectIdCollection();
				ids.Add(hosokuId);
                var drwOrdTable = (DrawOrderTable)tran.GetObject(blkRec.DrawOrderTableId, OpenMode.ForWrite);
				drwOrdTable.MoveToBottom(ids);
			}
            return location;
        }

        /// <summary>
        /// ポリラインの生成
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="aryPoints"></param>
        /// <param name="isClose"></param>
        /// <returns></returns>
        private ObjectId CreatePoly(
            Valrolio.Quavirel.DatabaseServices.Transaction tr,
            Valrolio.Quavirel.DatabaseServices.Database db,
            List<Valrolio.Quavirel.Geometry.Point3d> aryPoints,
            bool isClose)
        {
            ObjectId ret_id = ObjectId.Null;
            using (Valrolio.Quavirel.DatabaseServices.Polyline poly = new Valrolio.Quavirel.DatabaseServices.Polyline())
            {
                int vertexNo = 0;
                foreach (Valrolio.Quavirel.Geometry.Point3d p in aryPoints)
                {
                    poly.AddVertexAt(vertexNo, new Point2d(p.X, p.Y), 0, 0, 0);
                }

                poly.Closed = isClose;
                
                // 線種の適用
                var objId = EVNETO.Common.Utility.LineTypeUtility.GetLineType(db, GetLineTypeName());
                // When the line type lookup returns an invalid id, the polyline keeps its default
                // line type.
                if (objId.IsValid)
                {
                    poly.LinetypeId = objId;
                }

                // The id of the entity added to the database is the result. It stays ObjectId.Null
                // only if the add returns that.
                ret_id = EVNETO.Common.Utility.DwgInfoUtils.AddDatabaseEntity(tr, db, poly);
            }

            return ret_id;
        }

        /// <summary>
        /// 全ロケーション取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IList<PageObject.LocationSymbol> GetAllLocationSymbol(
            Valrolio.Quavirel.DatabaseServices.Transaction tran,
            Valrolio.Quavirel.DatabaseServices.Database db)
        {
            var retVal = new List<EVNETO.PageObject.LocationSymbol>();

            // すべてのエンティティを取ってくる
            var filter = new List<Valrolio.Quavirel.DatabaseServices.TypedValue>();
            // Every model-space entity is tried, and only those whose AppLoad succeeds count as
            // location boxes.
            foreach (Entity obj in EVNETO.Common.Utility.DwgInfoUtils.IterateModelSpace(tran, db, true))
            {
                var ls = new EVNETO.PageObject.LocationSymbol(obj.ObjectId);
                // LocationSymbol オブジェクトが復元できたら、それをロケーションボックスと判定して、
                // 返すリストに含める。取れなかったら含めない
                if (ls.AppLoad(tran, db))
                {
                    retVal.Add(ls);
                }
            }
            EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("LocationSymbol 個数={0}個", retVal.Count);
            return retVal;
        }

        #region Changeロケーション

        #region ----- ChangeLocationFromSymbol ---

        // ロケーションシンボルをドラッグ移動したときに関連するシンボルのロケーションを変更する処理

        /// <summary>
        /// ロケーションボックスをドラッグする前に、ドラッグ対象のロケーションにおさまっているシンボル群の
        /// 現在のロケーションを待避する。
        /// BeforChangeLocationFromSymbolMoveは、シンボル群のロケーションを、待避しておく。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="symbols">対象となるシンボルの配列</param>
        /// <returns>ドラッグ移動前のシンボル配置の復元ができるように、Key : Symbol, Value : (最小のロケーション, その前に見つかったロケーション)の辞書</returns>
        public Dictionary<
            EVNETO.Common.Symbol.Symbol,
            Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>> BeforChangeLocationFromSymbolMove(
                Valrolio.Quavirel.DatabaseServices.Transaction tr,
                Valrolio.Quavirel.DatabaseServices.Database db,
                long pageId,
                EVNETO.PageObject.PageSymbol[] symbols)
        {
            // The returned map is the snapshot that AfterChangeLocationFromSymbol compares against
            // after the drag.
            return getDicSymbolLocation(tr, db, pageId, symbols);
        }

        /// <summary>
        /// ロケーションボックスをドラッグした後に、ドラッグしたロケーションにおさまっているシンボル群のロケーションを変更する。
        /// AfterChangeLocationFromSymbolは、シンボル群のロケーションを、変更する。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="symbols">対象となるシンボルの配列</param>
        /// <param name="pageLocation">対象ロケーションをまたぐシンボルがない場合に対象となるロケーション</param>
        /// <param name="dicBeforeSymbolLocation">ドラッグ操作前のシンボル配置を復元できるディクショナリ</param>
        public void AfterChangeLocationFromSymbol(
            Valrolio.Quavirel.DatabaseServices.Transaction tr,
            Valrolio.Quavirel.DatabaseServices.Database db,
            long pageId,
            EVNETO.PageObject.PageSymbol[] symbols,
            string pageLocation,
            Dictionary<EVNETO.Common.Symbol.Symbol, Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>> dicBeforeSymbolLocation
            )
        {
            // 対象シンボル群に対する現在のロケーション情報の取得
            var dicNowSymbolLocation = getDicSymbolLocation(tr, db, pageId, null);
            // ユーザー確認して変更をおこなうとよいシンボルのロケーション情報をリストで作る
            var changeLocationSymbols = new List<KeyValuePair<EVNETO.PageObject.PageSymbol, string>>();
            string confirmMessage = "シンボルのロケーションを変更しますか？";
            foreach (var sym in symbols)
            {
                // A symbol that is missing from the map, or that has no box, is taken to be at
                // pageLocation.
                string beforLocation = pageLocation;
                if (dicBeforeSymbolLocation.Keys.Contains(sym) && dicBeforeSymbolLocation[sym].Item1 != null) { beforLocation = dicBeforeSymbolLocation[sym].Item1.Location; }
                string nowLocation = pageLocation;
                if (dicNowSymbolLocation.Keys.Contains(sym) && dicNowSymbolLocation[sym].Item1 != null) { nowLocation = dicNowSymbolLocation[sym].Item1.Location; }
                // For example, a symbol that was in box "A" and now sits in no box, with page
                // location "P", adds the line "Tag [A] → [P]" and is queued for "P".
                if (nowLocation != beforLocation)
                {
                    confirmMessage += $"\n{sym.Tag} [{beforLocation}] → [{nowLocation}]";
                    changeLocationSymbols.Add(new KeyValuePair<EVNETO.PageObject.PageSymbol, string>(sym, nowLocation));
                }
            }
            // The dialog is only shown when at least one location differs. Answering Yes applies
            // every listed change, and No applies none.
            if (changeLocationSymbols.Count > 0)
            {
                // ユーザーへの確認ダイアログの表示
                var result = System.Windows.Forms.MessageBox.Show(
                    confirmMessage, "確認", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    foreach (var kv in changeLocationSymbols)
                    {
                        kv.Key.SetLocation(tr, db, kv.Value);
                    }
                }
            }
        }

        /// <summary>
        /// 指定したシンボル群のロケーション情報を作成する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="symbols"></param>
        /// <returns></returns>
        public Dictionary<
                EVNETO.Common.Symbol.Symbol,
                Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>> getDicSymbolLocation(
                    Valrolio.Quavirel.DatabaseServices.Transaction tr,
                    Valrolio.Quavirel.DatabaseServices.Database db,
                    long pageId,
                    EVNETO.PageObject.PageSymbol[] symbols = null)
        {
            var dicSymbolLocation = new Dictionary<
                EVNETO.Common.Symbol.Symbol,
                Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>>();

            // 引数として対象シンボルの指定がなかった場合は、すべてのシンボルを対象にする
            if (symbols == null)
            {
                var pageObjectFactory = new EVNETO.PageObject.PageObjectFactory(tr, db, pageId);
                var symbolIds = EVNETO.Common.Utility.DwgInfoUtils.IterateModelSpace(tr, db, true).Where(x =>
                    x is Valrolio.Quavirel.DatabaseServices.BlockReference).Select(x => x.ObjectId);
                symbols = pageObjectFactory.GetPageSymbols(symbolIds).ToArray();

            }
            // 全ロケーション取得
            var locationSymbols = GetAllLocationSymbol(tr, db);

            // ロケーション内シンボル挿入
            foreach (var sym in symbols)
            {
                // Item1 is the narrowest box that holds the symbol's centre. Item2 is the next
                // narrowest box that holds it. For nested boxes 100 > 60 > 30 the result is
                // (30, 60) whatever the order in which the boxes are checked.
                dicSymbolLocation.Add(sym, new Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>(null, null));

                // シンボルの足の座標より中心の座標取得
                Valrolio.Quavirel.Geometry.Point3d cpXyz;
                // When no centre can be computed, the insertion position is tested instead.
                if (!sym.GetCenterPosition(tr, db, out cpXyz))
                {
                    cpXyz = sym.GetPosition();
                }
                // シンボルの中心の座標がどのロケーションにおさまっているか調べて、幅が最小のロケーションを
                // 辞書に書いておく。
                foreach (var loc in locationSymbols)
                {
                    if (loc.IsInner(cpXyz))
                    {
                        // 該当するロケーションが複数あれば、ボックスの幅が一番小さいロケーションをセットする
                        if (dicSymbolLocation[sym].Item1 == null || loc.ExtentsWidth < dicSymbolLocation[sym].Item1.ExtentsWidth)
                        {
                            dicSymbolLocation[sym] = new Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>(loc, dicSymbolLocation[sym].Item1);
                        }
                        else if (dicSymbolLocation[sym].Item2 == null || loc.ExtentsWidth < dicSymbolLocation[sym].Item2.ExtentsWidth)
                        {
                            dicSymbolLocation[sym] = new Tuple<PageObject.LocationSymbol, PageObject.LocationSymbol>(dicSymbolLocation[sym].Item1, loc);
                        }
                    }
                }
            }
            return dicSymbolLocation;
        }

        /// <summary>
        /// 指定したロケーションシンボルに関連するシンボルのロケーションを変更する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="loc"></param>
        public void ChangeSymbolFromLocation(
            Valrolio.Quavirel.DatabaseServices.Transaction tr,
            Valrolio.Quavirel.DatabaseServices.Database db,
            long pageId, EVNETO.PageObject.LocationSymbol loc)
        {
            // 全シンボルの現在のロケーション情報の取得
            var dicSymbolLocation = getDicSymbolLocation(tr, db, pageId, null);
            // 指定したロケーションにおさまっているシンボル群のロケーションを変更する
            foreach (var kv in dicSymbolLocation)
            {
                // Only symbols whose narrowest box is loc get its name. Symbols in a smaller box
                // nested inside loc keep their own box's name.
                if (kv.Key is EVNETO.PageObject.PageSymbol ps && kv.Value.Item1 != null && kv.Value.Item1.Equals(loc))
                {
                    ps.SetLocation(tr, db, loc.Location);
                }
            }
        }

        /// <summary>
        /// 対象ロケーションが消えたことによるシンボルのロケーションを変更する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="loc"></param>
        /// <param name="pageLocation"></param>
        public void ChangeSymbolFromLocationDelete(
            Valrolio.Quavirel.DatabaseServices.Transaction tr,
            Valrolio.Quavirel.DatabaseServices.Database db,
            long pageId, EVNETO.PageObject.LocationSymbol loc, string pageLocation)
        {
            // 全シンボルの現在のロケーション情報の取得
            var dicSymbolLocation = getDicSymbolLocation(tr, db, pageId, null);
            // 指定したロケーションにおさまっているシンボル群のロケーションを変更する
            foreach (var kv in dicSymbolLocation)
            {
                // Part of the candidate test: a symbol is only considered if loc is its narrowest
                // box, so loc must still be found among the page's boxes when this runs.
                if (kv.Key is EVNETO.PageObject.PageSymbol ps && kv.Value.Item1 != null && kv.Value.Item1.Equals(loc))
                {
                    // A symbol whose stored location no longer matches loc's name is left alone.
                    // Otherwise it moves to the next enclosing box's name, or to pageLocation when
                    // there is none.
                    if (ps.Location == loc.Location)
                    {
                        string location_nextLoc;
                        if (kv.Value.Item2 != null) { location_nextLoc = kv.Value.Item2.Location; }
                        else { location_nextLoc = pageLocation; }
                        ps.SetLocation(tr, db, location_nextLoc);
                    }
                }
            }
        }

        /// <summary>
        /// シンボル単位で、シンボルのロケーション情報を再設定する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="symbol"></param>
        /// <param name="pageLocation"></param>
        public void SetLocationToSymbol(
            Valrolio.Quavirel.DatabaseServices.Transaction tr,
            Valrolio.Quavirel.DatabaseServices.Database db,
            long pageId, PageObject.PageSymbol symbol, string pageLocation)
        {
            // 指定シンボルの現在のロケーション情報の取得
            var dicSymbolLocation = getDicSymbolLocation(tr, db, pageId, new EVNETO.PageObject.PageSymbol[] { symbol });
            // シンボルのロケーションを変更する
            string changeLocation;
            // The symbol gets the narrowest box's name when it is inside one, and pageLocation
            // otherwise.
            if (dicSymbolLocation.Keys.Contains(symbol) && dicSymbolLocation[symbol].Item1 != null) { changeLocation = dicSymbolLocation[symbol].Item1.Location; }
            else { changeLocation = pageLocation; }
            symbol.SetLocation(tr, db, changeLocation);
        }

        /// <summary>
        /// ページロケーションを変更する場合にシンボルのロケーションを変更する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="oldPageLocation"></param>
        /// <param name="newPageLocation"></param>
        public void SetPageLocationToSymbols(
            Valrolio.Quavirel.DatabaseServices.Transaction tr,
            Valrolio.Quavirel.DatabaseServices.Database db,
            long pageId, string oldPageLocation, string newPageLocation)
        {
            // 全シンボルの現在のロケーション情報の取得
            var dicSymbolLocation = getDicSymbolLocation(tr, db, pageId, null);
            // シンボルのロケーションを変更する
            foreach (var kv in dicSymbolLocation)
            {
                // Only symbols outside every box follow the page location.
                if (kv.Key is EVNETO.PageObject.PageSymbol ps && kv.Value.Item1 == null)
                {
                    // A non-empty new page location is applied to every such symbol. An empty one
                    // only clears symbols still holding the old value, so with old "P1" and new
                    // "", a symbol at "P1" becomes "" and one at "X" is unchanged.
                    if (newPageLocation.Length > 0)
                    { ps.SetLocation(tr, db, newPageLocation); }
                    else if (ps.Location == oldPageLocation)
                    {
                        ps.SetLocation(tr, db, "");
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
