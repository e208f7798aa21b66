/*
 * Static helpers for wire number symbols in a drawing. They build wire number text from a style: a
 * prefix, a counter in octal, decimal, hex or letters, and a suffix, optionally placed in a format
 * whose page and project attribute tokens are expanded. They also parse explicit text back into a
 * style and place the symbol relative to a segment. The rest find, relink and delete wire number
 * symbols, their clone symbols and the wire elements linked to them. Methods that change symbols
 * or elements persist each one with AppSave on the caller's transaction and database, and never
 * commit it. Token expansion runs GetReplaceInfo, then SetConvertText, then the list overload of
 * GetReplacedText, which needs the tokens already set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Number;
using EVNETO.Common.Symbol;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Command.Helper
{
    public class WireNoUtils
    {
        /// <summary>
        /// Private so the class cannot be instantiated; all its methods are static.
        /// </summary>
        private WireNoUtils()
        {

        }

        #region 線番文字列の生成・解析

        /// <summary>
        /// 線番スタイルを元に文字列を生成
        /// </summary>
        /// <param name="style">線番スタイル</param>
        /// <returns>線番文字列</returns>
        public static string CreateWireNoText(StyleLineNumber style, PageNode page = null)
        {
            // Builds the bare wire number first. It is the value put in place of the [線番] token
            // when a format applies, and the result as it stands otherwise.
            string text = CreateWireNoText(style.Prefix, style.StartNumber, style.Suffix, style.Countup, style.Digits);
            string replacedText = string.Empty;
            // Formatting needs both a page and a non-empty Format. Attribute tokens are expanded
            // first, then [ロケーション名] and [ページ番号] become the page location and page number;
            // String.Replace with a null location removes that token.
            if (page != null && !string.IsNullOrEmpty(style.Format))
            {
                replacedText = GetReplacedText(page, style.Format);
                replacedText = replacedText.Replace("[ロケーション名]", page.Location);
                replacedText = replacedText.Replace("[ページ番号]", page.PageNumber.ToString());
            }
            // replacedText stays empty with no page or format, and GetReplacedText also returns
            // empty after an exception, so both cases fall back to the bare number. A format
            // without [線番] yields text without the number. Example: format "[ページ番号]-[線番]", page
            // number 3 and bare text "W0012" give "3-W0012".
            if (!string.IsNullOrEmpty(replacedText))
            {
                text = replacedText.Replace("[線番]", text);
            }
            return text;
        }

        /// <summary>
        /// スタイルの要素から線番を作成
        /// </summary>
        /// <param name="prefix">接頭語</param>
        /// <param name="number">通番（連番のみ）</param>
        /// <param name="suffix">接尾語（自動と連番以外）</param>
        /// <param name="basetype">自動時の基数</param>
        /// <param name="digit">自動時の桁数（連番と自動）</param>
        /// <returns>線番</returns>
        public static string CreateWireNoText(string prefix, int number, string suffix, int basetype, int digit)
        {
            // A negative number means no counter, so the text is only prefix plus suffix with
            // nulls read as empty. A style whose StartNumber is -1, as CreateStyleByExplicitWireNo
            // produces for non-countable or overlong text, lands here through the style overload.
            if (number < 0)
            {
                return string.Format("{0}{1}", prefix ?? string.Empty, suffix ?? string.Empty);
            }

            string numText = "";
            // basetype picks the radix: 0 octal, 1 decimal, 2 uppercase hex, 3 letters. Any other
            // value leaves numText empty, so only prefix and suffix remain. digit zero-pads cases
            // 0 to 2 and is ignored for letters. Example with number 10 and digit 4: "0012",
            // "0010", "000A", "K".
            switch (basetype)
            {
                case 0:
                    // 8進数
                    string t = Convert.ToString(number, 8);
                    // Convert.ToString gives no padding, so the octal text is right-aligned in a
                    // field digit wide and the padding spaces become zeros: "12" with digit 4
                    // becomes "  12", then "0012". Text longer than digit is not cut.
                    string f = string.Format("{{0,{0}}}", digit);
                    string c = string.Format(f, t);
                    numText = c.Replace(' ', '0');
                    break;
                case 1:
                    numText = string.Format(string.Format("{{0:D{0}}}", digit), number);
                    break;
                case 2:
                    numText = string.Format(string.Format("{{0:X{0}}}", digit), number);
                    break;
                case 3:
                    numText = ConvertAlphabet(number);
                    break;
            }

            return prefix + numText + suffix;
        }

        /// <summary>
        /// 線番シンボルの線番テキスト解析
        /// </summary>
        public static StyleLineNumber CreateStyleByExplicitWireNo(string wireNoText, StyleLineNumber refStyle = null)
        {
            // Works on a copy of refStyle, so the caller's style is not changed. Fields not set
            // below, such as Countup and Position, keep refStyle's values or the defaults.
            StyleLineNumber style = refStyle != null ? new StyleLineNumber(refStyle) : new StyleLineNumber();

            // 空はすぐ戻る
            if (string.IsNullOrWhiteSpace(wireNoText))
            {
                // Blank or whitespace text returns the copy untouched.
                return style;
            }

            DecoratedNumberCounter dc = DecoratedNumberCounter.Parse(wireNoText);

            // 長さ制限
            if (dc.GetCurrentValue() > (Int64)Int32.MaxValue)
            {
                // A counter above Int32.MaxValue cannot fit StartNumber, so the whole raw text
                // goes into Prefix with StartNumber -1. CreateWireNoText then rebuilds exactly
                // that text as prefix plus empty suffix.
                SystemManager.Instance.LOGGER.WarnFormat("桁数のオーバーフロー、全てテキストとする : {0}", wireNoText);
                style.Prefix = dc.RawText;
                style.StartNumber = -1; //ignore
                style.Suffix = string.Empty;
                style.Digits = 1;
                return style;
            }

            // Without a header the raw text becomes the prefix, and non-countable text gets
            // StartNumber -1, so regeneration adds no number. Digits is the length of the parsed
            // number part, or 1 when there is none, so text rebuilt with basetype 1 gets the same
            // width.
            style.Prefix = dc.Header ?? dc.RawText;
            style.StartNumber = dc.IsCountable ? (int)dc.GetCurrentValue() : -1;
            style.Suffix = dc.Footer ?? string.Empty;
            style.Digits = dc.Number != null ? dc.Number.Length : 1;
            
            return style;
        }

        #endregion

        #region 線番シンボルの配置計算

        /// <summary>
        /// 線番シンボルを配置するポイント位置を計算
        /// </summary>
        /// <param name="style">スタイル</param>
        /// <param name="segment">配線要素</param>
        /// <param name="pickPoint">クリック位置</param>
        /// <returns></returns>
        public static Point3d CalcWireNoPosition(StyleLineNumber style, Segment segment, Point3d pickPoint)
        {
            // 指示位置（基点に反映するオフセットの前）
            Point3d ptCalcBase = segment.GetClosestPointTo(pickPoint, false);
            // bHorizontal decides whether the offset goes along Y for horizontal segments or along
            // X for all others. What counts as horizontal is decided by
            // MathUtility.IsHorizontalAngle.
            bool bHorizontal = MathUtility.IsHorizontalAngle(segment.GetAngle());
            // Position picks the base point. 1 is the segment midpoint. 2 is the endpoint nearer
            // the pick point; a tie picks the to point because the test is strict. 0 or any other
            // value keeps the closest point on the segment, computed above without extending it.
            switch (style.Position)
            {
                case 1:  // 真ん中
                    ptCalcBase = segment.GetMidPoint();
                    break;
                case 2:  // 端点
                    Point3d from = segment.GetFromPoint();
                    Point3d to = segment.GetToPoint();
                    ptCalcBase = (pickPoint - from).Length < (pickPoint - to).Length ? from : to;
                    break;
                case 0:  // 左詰め
                default:
                    ;// do nothing
                    break;
            }
            double sign = 1.0;
            // sign is -1 only for a non-horizontal segment with Rotate 0 and AngleV 270; it
            // mirrors the X offset chosen below.
            if (style.Rotate == 0 && !bHorizontal)
            {
                // シンボル角度をセグメント角度に合わせないとき
                sign = style.AngleV == 270 ? -1 : 1;
            }
            Vector3d offset = new Vector3d(0, 0, 0);
            // Deployment 0 puts the point Offset above a horizontal segment, or to the left of
            // other segments (to the right when sign is -1). Deployment 2 is the mirror, and 1 or
            // any other value adds no offset. Example: a horizontal segment with base (5,0),
            // Offset 2 and Deployment 0 gives (5,2); a vertical one with sign -1 gives base plus
            // (2,0,0).
            switch (style.Deployment)
            {
                case 0:  // 上／左に配置
                    offset = bHorizontal
                        ? new Vector3d(0, style.Offset, 0)
                        : new Vector3d(-1 * sign * style.Offset, 0, 0);
                    break;
                case 1:  // 中央（オフセットなし）
                    break;
                case 2:  // 下／右に配置
                    offset = bHorizontal
                        ? new Vector3d(0, -1 * style.Offset, 0)
                        : new Vector3d(1 * sign * style.Offset, 0, 0);
                    break;
            }

            return ptCalcBase + offset;
        }

        #endregion

        #region 線番シンボル関係

        /// <summary>
        /// 全ての線番コピーシンボルを取得
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <returns>線番コピーシンボル（リスト）</returns>
        public static IEnumerable<WireNoCloneSymbol> GetAllWireNoCloneSymbols(Transaction tran, Database db)
        {
            // Walks model space and keeps only block references that carry XData under the
            // WireNoCloneSymbol type name and load through AppLoad. With no matches the result is
            // an empty list, never null.
            var clones = new List<WireNoCloneSymbol>();
            foreach(var ent in DwgInfoUtils.IterateModelSpace(tran, db, true))
            {
                if (ent is BlockReference)
                {
                    var rb = ent.GetXDataForApplication(typeof(WireNoCloneSymbol).Name);
                    if (rb == null)
                    {
                        continue;
                    }
                    var wnsym = new WireNoCloneSymbol(ent.ObjectId);
                    if (wnsym.AppLoad(tran, db))
                    {
                        clones.Add(wnsym);
                    }
                }
            }
            return clones;
        }

        /// <summary>
        /// 全ての線番コピーシンボルを取得
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <returns>線番コピーシンボル（リスト）</returns>
        public static IEnumerable<WireNoCloneSymbol> GetAllWireNoCloneSymbols(Transaction tran, Database db, Editor editor)
        {
            // Selects through the editor instead of walking model space. The filter is one AND
            // group: the layer entries from GetLockLayersFilterString plus XData registered under
            // the clone type name. Unlike the overload above, the entity type is not filtered.
            var layerFilter = DwgInfoUtils.GetLockLayersFilterString(db);
            var filter = new List<TypedValue>();
            filter.Add(new TypedValue((int)DxfCode.Operator, "<AND"));
            filter.AddRange(layerFilter);
            filter.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WireNoCloneSymbol).Name));
            filter.Add(new TypedValue((int)DxfCode.Operator, "AND>"));
            var res = editor.SelectAll(new SelectionFilter(filter.ToArray()));
            // Any selection status other than OK returns an empty sequence rather than null.
            if (res.Status != PromptStatus.OK)
            {
                return Enumerable.Empty<WireNoCloneSymbol>();
            }
            
            var clones = new List<WireNoCloneSymbol>();
            foreach (var oid in res.Value.GetObjectIds())
            {
                // Objects whose AppLoad fails are dropped without logging.
                var wnsym = new WireNoCloneSymbol(oid);
                if (wnsym.AppLoad(tran, db))
                {
                    clones.Add(wnsym);
                }
            }
            return clones;
        }

        /// <summary>
        /// 全ての線番シンボルを取得
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <returns>線番シンボル（リスト）</returns>
        public static IEnumerable<WireNoSymbol> GetAllWireNoSymbols(Transaction tran, Database db, Editor editor)
        {
            // Same selection as the clone overload, keyed on the WireNoSymbol type name. A status
            // other than OK gives an empty result, and symbols that fail AppLoad are left out.
            var layerFilter = DwgInfoUtils.GetLockLayersFilterString(db);
            var filter = new List<TypedValue>();
            filter.Add(new TypedValue((int)DxfCode.Operator, "<AND"));
            filter.AddRange(layerFilter);
            filter.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WireNoSymbol).Name));
            filter.Add(new TypedValue((int)DxfCode.Operator, "AND>"));
            var res = editor.SelectAll(new SelectionFilter(filter.ToArray()));
            if (res.Status != PromptStatus.OK)
            {
                return Enumerable.Empty<WireNoSymbol>();
            }

            var symbols = new List<WireNoSymbol>();
            foreach (var oid in res.Value.GetObjectIds())
            {
                var wnsym = new WireNoSymbol(oid);
                if (wnsym.AppLoad(tran, db))
                {
                    symbols.Add(wnsym);
                }
            }
            return symbols;
        }

        /// <summary>
        /// 指定の線番シンボルのコピーの線番コピーシンボルを抽出
        /// <param name="clones">全ての線番コピーシンボル</param>
        /// <param name="srcWireNoHandle">線番シンボルのハンドル</param>
        /// <param name="excepts">除外シンボル</param>
        /// <returns>抽出した線番コピーシンボル</returns>
        /// </summary>
        public static IEnumerable<WireNoCloneSymbol> SelectCloneSymbols(string srcWireNoHandle, IEnumerable<WireNoCloneSymbol> clones, IEnumerable<WireNoCloneSymbol> excepts = null)
        {
            // Returns null, not an empty sequence, for a blank handle or no clones, so callers
            // must check for null before enumerating.
            if (string.IsNullOrWhiteSpace(srcWireNoHandle))
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番シンボルハンドルが空（処理中断）: handle={0}", srcWireNoHandle);
                return null;
            }
            if (clones == null || clones.Any() == false)
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボルが空（処理中断）");
                return null;
            }

            // Clones whose Handle equals any handle in excepts are removed; excepts is scanned
            // again for every clone.
            var cls = excepts == null || excepts.Any() == false
                ? clones
                : clones.Where(clone => excepts.All(sym => sym.Handle != clone.Handle));

            // The filter is deferred: SourceWireNoHandle and IsDeleted are read when the result is
            // enumerated, and each enumeration reruns the query. Example: clones X and Y both
            // point to handle "1A" and Y is in excepts, so only X is returned, unless X is marked
            // deleted.
            return cls.Where(clone => clone.SourceWireNoHandle == srcWireNoHandle && !clone.IsDeleted);
        }

        /// <summary>
        /// 指定の線番シンボルのコピーの線番コピーシンボルを抽出
        /// <param name="srcWireNoHandle">線番シンボルのハンドル</param>
        /// <param name="excepts">除外シンボル</param>
        /// <returns>抽出した線番コピーシンボル</returns>
        /// </summary>
        public static IEnumerable<WireNoCloneSymbol> SelectCloneSymbols(Transaction tran, Database db, Editor editor, string srcWireNoHandle, IEnumerable<WireNoCloneSymbol> excepts = null)
        {
            if (string.IsNullOrWhiteSpace(srcWireNoHandle))
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番シンボルハンドルが空（処理中断）: handle={0}", srcWireNoHandle);
                return null;
            }

            // Fetches clones through the editor selection. That call never returns null, so the
            // check below only catches an empty selection.
            var clones = GetAllWireNoCloneSymbols(tran, db, editor);
            if (clones == null || clones.Any() == false)
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボルが空（処理中断）");
                return null;
            }

            // Same except and source filtering as the list overload, also deferred.
            var cls = excepts == null || excepts.Any() == false
                ? clones
                : clones.Where(clone => excepts.All(sym => sym.Handle != clone.Handle));

            return cls.Where(clone => clone.SourceWireNoHandle == srcWireNoHandle && !clone.IsDeleted);
        }

        /// <summary>
        /// 線番付け替え時の線番コピーシンボル更新
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="newWireNo">新しい線番シンボル</param>
        /// <param name="targetClones">作り変え対象の線番コピーシンボル</param>
        /// <returns>変更した線番シンボル数</returns>
        public static int ReplaceWireNoForClones(Transaction tran, Database db,
            WireNoSymbol newWireNo, IEnumerable<WireNoCloneSymbol> targetClones)
        {
            // Returns -1 for a null or deleted target and 0 for no clones, so callers can tell
            // these cases from a real count.
            if (newWireNo == null || newWireNo.IsDeleted)
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番シンボルがnullあるいは削除済み（処理中断）: {0}", newWireNo);
                return -1;
            }

            if (targetClones == null || targetClones.Any() == false)
            {
                SystemManager.Instance.LOGGER.InfoFormat("対象の線番コピーシンボルが０件（処理中断）");
                return 0;
            }

            int count = 0;
            // Each clone is repointed to the new symbol's handle, takes its attributes and is
            // saved. The count includes every clone processed, because the AppSave result is not
            // checked.
            foreach (var clone in targetClones)
            {
                clone.SourceWireNoHandle = newWireNo.Handle;

                // 申し送り付けなおし
                clone.CopyAttributesFrom(newWireNo);
                
                clone.AppSave(tran, db);

                count += 1;
            }

            return count;
        }

        /// <summary>
        /// 線番付け替え時の配線要素更新
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="pageNodeId">ページID</param>
        /// <param name="editor">エディタ</param>
        /// <param name="fromWireNo">付け替え前の線番シンボル</param>
        /// <param name="toWireNo">付け替え後の線番シンボル</param>
        /// <param name="primarySegmentHandle">線番の主セグメントとするセグメントのハンドル</param>
        /// <returns>付け替えた配線要素数</returns>
        public static int ReplaceWireNoForWireElements(Transaction tran, Database db, long pageNodeId, Editor editor,
            WireNoSymbol fromWireNo, WireNoSymbol toWireNo, string primarySegmentHandle = null)
        {
            // Only fromWireNo is required. A null toWireNo reassigns fromWireNo to its own
            // elements, which still lets the primary segment move.
            if (fromWireNo == null)
            {
                SystemManager.Instance.LOGGER.WarnFormat("付け替え前後の線番シンボルが空 : from={0}, to={1}", fromWireNo, toWireNo);
                return -1;
            }

            var fac = new PageObjectFactory(tran, db, pageNodeId);
            var allWireElements = fac.GetAllWireElements(db);
            Segment oldPrimary = null;
            bool primarySet = false;
            // fromWireNo is dereferenced here. A null from returns -1 above, so it is always set
            // at this point.
            string fromHandle = fromWireNo.Handle;
            int count = 0;
            // Only elements currently linked to fromHandle are touched. With a
            // primarySegmentHandle, the matching segment is made primary and any other primary
            // segment among them is cleared; the last one cleared is remembered.
            foreach (var wireElem in allWireElements)
            {
                if (wireElem.GetWireNoSymbolHandle() != fromHandle)
                {
                    continue;
                }

                wireElem.SetWireNoSymbol(tran, db, toWireNo ?? fromWireNo);
                if (!string.IsNullOrWhiteSpace(primarySegmentHandle) && wireElem is Segment seg)
                {
                    if (seg.Handle == primarySegmentHandle)
                    {
                        seg.IsWireNoPrimary = true;
                        primarySet = true;
                        SystemManager.Instance.LOGGER.InfoFormat("セグメント WireNoPrimary => true : handle={0}", seg.Handle);
                    }
                    else if (seg.IsWireNoPrimary)
                    {
                        seg.IsWireNoPrimary = false;
                        oldPrimary = seg;
                        SystemManager.Instance.LOGGER.InfoFormat("セグメント WireNoPrimary => false : handle={0}", seg.Handle);
                    }
                }
                // Each touched element is saved through its Symbol view and counted.
                var sym = wireElem as Symbol;
                sym.AppSave(tran, db);
                count += 1;
            }

            // 主セグメントが見つからなければ元に戻す
            if (!primarySet && oldPrimary != null)
            {
                oldPrimary.IsWireNoPrimary = true;
                oldPrimary.AppSave(tran, db);
            }

            return count;
        }

        /// <summary>
        /// 渡りシンボルの線番を更新
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="newWatariSymbol">新しく作成した渡りシンボル</param>
        /// <returns>エラー文</returns>
        public static string UpdateWatariSymbolWireNo(Transaction tran, Database db, long pageNodeId, Editor editor, WatariSymbol newWatariSymbol)
        {
            // Returns null both when there is nothing to do and on success; a non-null string is
            // an error message for the user.
            if (newWatariSymbol == null)
            {
                return null;
            }
            SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル間の線番情報更新 : pageNodeId={0}, watariHandle={1}, signalCode={2}",
                pageNodeId, newWatariSymbol.Handle, newWatariSymbol.SignalCode);

            var fac = new PageObjectFactory(tran, db, pageNodeId);
            var allWatariSyms = fac.GetAllSymbols<WatariSymbol>(db);
            if (allWatariSyms == null || allWatariSyms.Any() == false)
            {
                return null;
            }

            // Only watari symbols sharing the new symbol's SignalCode are linked. If none exist on
            // the page, the new symbol is left as it is.
            var watariSyms = allWatariSyms.Where(w => w.SignalCode == newWatariSymbol.SignalCode);
            if(watariSyms.Any() == false)
            {
                return null;
            }
            
            List<WatariSymbol> list = watariSyms.ToList();
            list.Add(newWatariSymbol);
            // The source wire number comes from a departure-side symbol that has one, preferring a
            // confirmed (Kakutei) number. The arrival side is tried only if no departure symbol
            // has one. OrderByDescending is stable, so among equals the earlier entry wins, and
            // the new symbol is last.
            WatariSymbol ws = list.Where(w => w.IsDeparture && w.GetWireNoSymbol(tran, db) != null)
                .OrderByDescending(w => w.GetWireNoSymbol(tran, db).Kakutei ? 1 : 0).FirstOrDefault();
            if (ws == null)
            {
                ws = list.Where(w => !w.IsDeparture && w.GetWireNoSymbol(tran, db) != null)
                    .OrderByDescending(w => w.GetWireNoSymbol(tran, db).Kakutei ? 1 : 0).FirstOrDefault();
            }
            if (ws == null)
            {
                return null;
            }

            var wts = ws.GetWireNoSymbol(tran, db);
            var others = new List<WatariSymbol>();
            // Every conflict is checked before anything is written. Symbols already sharing the
            // source handle are skipped, and any other symbol with a confirmed number aborts with
            // a message. Only then are the rest relinked, so an error leaves every symbol
            // unchanged.
            foreach(var sym in list)
            {
                if (sym.GetWireNoSymbolHandle() == wts.Handle)
                {
                    continue;
                }
                
                var wno = sym.GetWireNoSymbol(tran, db);
                if (wno != null && wno.Kakutei)
                {
                    // The first message covers a departure source meeting a confirmed arrival
                    // number; every other confirmed conflict gets the general message that
                    // confirmed numbers cannot overwrite each other.
                    if (ws.IsDeparture && !sym.IsDeparture)
                    {
                        return "着側の線番が確定線番です。\n発側の線番で着側の線番を更新できません。";
                    }
                    return "確定線番同士での線番の更新はできません。";
                }
                others.Add(sym);
            }
            // Symbols with no wire number or an unconfirmed one are pointed at the source wire
            // number and saved.
            foreach(var sym in others)
            {
                sym.SetWireNoSymbol(tran, db, wts);
                sym.AppSave(tran, db);
            }
            
            SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル線番更新 : count={0}, wireNoHandle={1}", others.Count, wts.Handle);

            return null;
        }

        /// <summary>
        /// 線番シンボルを削除（論理削除）
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="symbols">線番シンボル</param>
        /// <returns></returns>
        public static int DeleteWireNoBaseSymbols(Transaction tran, Database db, IEnumerable<WireNoBaseSymbol> symbols)
        {
            // Returns 0 for null or empty input. Each symbol gets Delete and then AppSave, and
            // only successful saves are counted; a failed save is logged and the loop goes on.
            if (symbols == null || symbols.Any() == false)
            {
                SystemManager.Instance.LOGGER.Info("線番シンボル削除不要（対象件数０件）");
                return 0;
            }

            int count = 0;
            foreach (var symbol in symbols)
            {
                symbol.Delete();
                if (symbol.AppSave(tran, db))
                {
                    count += 1;
                }
                else
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("線番シンボル削除失敗、処理スキップ : handle={0}", symbol.Handle);
                }
            }

            SystemManager.Instance.LOGGER.InfoFormat("線番シンボル削除 : count={0}", count);

            return count;
        }

        /// <summary>
        /// 線番シンボルを削除（論理削除）
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="handles">線番シンボル ハンドル</param>
        /// <returns></returns>
        public static int DeleteWireNoBaseSymbols(Transaction tran, Database db, IEnumerable<string> handles)
        {
            if (handles == null || handles.Any() == false)
            {
                SystemManager.Instance.LOGGER.Info("線番シンボル削除不要（対象件数０件）");
                return 0;
            }

            int count = 0;
            foreach (var handle in handles)
            {
                // Handles are resolved through WireNoBaseSymbol.GetSymbol, so wire number and
                // clone handles can be mixed. Handles that resolve to nothing are logged and
                // skipped.
                var symbol = WireNoBaseSymbol.GetSymbol(tran, db, handle);
                if (symbol == null)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("線番（コピー）シンボル取得失敗、処理スキップ : handle={0}", handle);
                    continue;
                }
                symbol.Delete();
                if (symbol.AppSave(tran, db))
                {
                    count += 1;
                }
                else
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("線番シンボル削除失敗、処理スキップ : handle={0}", symbol.Handle);
                }
            }

            SystemManager.Instance.LOGGER.InfoFormat("線番シンボル削除 : count={0}", count);

            return count;
        }

        /// <summary>
        /// ページ内の線番シンボルおよび線番コピーシンボルを削除し、配線要素の線番をリセット
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="pageNodeId">ページID</param>
        /// <param name="skipKakutei">確定済み線番の処理スキップ</param>
        /// <returns>削除した線番シンボル数</returns>
        public static int DeleteAndResetAllWireNo(Transaction tran, Database db, long pageNodeId, bool skipKakutei)
        {
            SystemManager.Instance.LOGGER.InfoFormat("線番削除(pageNodeId={0}, skipKakutei={1}) -- START -- ", pageNodeId, skipKakutei);

            List<WireElement> allWireElements = new List<WireElement>();
            List<WireNoSymbol> allWireNoSymbols = new List<WireNoSymbol>();
            List<WireNoCloneSymbol> allWireNoCloneSymbols = new List<WireNoCloneSymbol>();
            PageObjectFactory fac = new PageObjectFactory(tran, db, pageNodeId);
            // One pass over the whole model space sorts entities into wire number symbols, clones
            // and wire elements; pageNodeId only feeds the factory. The symbol test runs first, so
            // a wire number or clone symbol is not also tried as a wire element.
            foreach (var ent in DwgInfoUtils.IterateModelSpace(tran, db, true))
            {
                ObjectId oid = ent.ObjectId;
                var symb = WireNoBaseSymbol.GetSymbol(tran, db, oid);
                if (symb != null)
                {
                    if (symb is WireNoSymbol wsym)
                    {
                        allWireNoSymbols.Add(wsym);
                        continue;
                    }
                    if (symb is WireNoCloneSymbol wcsym)
                    {
                        allWireNoCloneSymbols.Add(wcsym);
                        continue;
                    }
                }
                var welem = fac.GetWireElement(oid);
                if (welem != null)
                {
                    allWireElements.Add(welem);
                }
            }

            // thrHandles collects the confirmed wire numbers kept when skipKakutei is true. The
            // first loop must fill it before the element and clone loops read it, which fixes the
            // order of the three loops.
            HashSet<string> thrHandles = new HashSet<string>();
            // 線番シンボル
            int countWireNoSymbolRemove = 0;
            int countWireElementReset = 0;
            int countWireNoCloneSymbolRemove = 0;

            // 処理対象外の線番シンボル
            foreach (WireNoSymbol wireNo in allWireNoSymbols)
            {
                if (skipKakutei && wireNo.Kakutei)
                {
                    thrHandles.Add(wireNo.Handle);
                    SystemManager.Instance.LOGGER.DebugFormat("確定線番、処理スキップ : handle={0}", wireNo.Handle);
                    continue;
                }

                wireNo.Delete();
                if (wireNo.AppSave(tran, db))
                {
                    countWireNoSymbolRemove += 1;
                }
            }

            // 配線要素
            foreach (WireElement wireElem in allWireElements)
            {
                // Elements without a wire number are left alone, and those linked to a kept
                // confirmed number are skipped. The rest lose their link, and segments also lose
                // the primary flag; each counts when its save succeeds.
                if (!string.IsNullOrWhiteSpace(wireElem.GetWireNoSymbolHandle()))
                {
                    if (thrHandles.Contains(wireElem.GetWireNoSymbolHandle()))
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("確定線番を持つ配線要素、処理スキップ : handle={0} ({1})", wireElem.Handle, wireElem.GetWireNoSymbolHandle());
                        continue;
                    }
                    wireElem.SetWireNoSymbol(tran, db, null);
                    if (wireElem is Segment seg)
                    {
                        seg.IsWireNoPrimary = false;
                    }
                    var sym = wireElem as Symbol;
                    if (sym.AppSave(tran, db))
                    {
                        countWireElementReset += 1;
                    }
                }
            }

            // 線番シンボルのコピー
            foreach (var clone in allWireNoCloneSymbols)
            {
                // Clones whose source is a kept confirmed number survive; every other clone is
                // deleted.
                if (thrHandles.Contains(clone.SourceWireNoHandle))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("確定線番に対応する線番コピーシンボル、処理スキップ : handle={0} ({1})", clone.Handle, clone.SourceWireNoHandle);
                    continue;
                }
                clone.Delete();
                if (clone.AppSave(tran, db))
                {
                    countWireNoCloneSymbolRemove += 1;
                }
            }

            SystemManager.Instance.LOGGER.InfoFormat("線番削除(pageNodeId={0}, , skipKakutei={1}, 配線要素リセット={2}, 線番削除={3}, 線番コピー削除={4}) -- END -- ",
                pageNodeId, skipKakutei, countWireElementReset, countWireNoSymbolRemove, countWireNoCloneSymbolRemove);

            // Only removed wire number symbols are returned; element resets and clone removals
            // appear only in the log. With skipKakutei false every wire number symbol is deleted.
            return countWireNoSymbolRemove;
        }

        /// <summary>
        /// 指定の線番シンボルとそれに依存する線番コピーシンボルを削除
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">DB</param>
        /// <param name="editor">エディタ</param>
        /// <param name="wireNos">線番シンボル</param>
        /// <returns></returns>
        public static int DeleteWireNosWithClones(Transaction tran, Database db, Editor editor, IEnumerable<WireNoSymbol> wireNos)
        {
            // wireNos is enumerated here and again in the final delete, so a deferred query passed
            // in runs each time; a null argument throws here.
            var removeWireNoHandles = new HashSet<string>(wireNos.Select(sym => sym.Handle));
            
            var clones = GetAllWireNoCloneSymbols(tran, db, editor);
            // Clones whose source is one of the given symbols are deleted first, then the symbols
            // themselves. The returned count is the symbols removed; the clone count is only
            // logged.
            var removeClones = clones.Where(clone => removeWireNoHandles.Contains(clone.SourceWireNoHandle));

            int removed = DeleteWireNoBaseSymbols(tran, db, removeClones);
            SystemManager.Instance.LOGGER.DebugFormat("線番コピーシンボル削除 : count={0}", removed);

            removed = DeleteWireNoBaseSymbols(tran, db, wireNos);
            SystemManager.Instance.LOGGER.DebugFormat("線番シンボル削除 : count={0}", removed);

            return removed;
        }

        #endregion

        #region 文字と数値の相互変換
        /// <summary>
        /// 数値から使える文字へ変換
        /// </summary>
        /// <param name="index"></param>
        /// <param name="isUpper">大文字かどうか</param>
        /// <returns></returns>
        public static string ConvertAlphabet(long index, bool isUpper = true)
        {
            string retVal = string.Empty;
            // Zero-based bijective base 26: each step prepends the remainder as a letter and
            // continues with q / 26 - 1, so 0 is A, 25 is Z, 26 is AA, 27 is AB and 701 is ZZ. A
            // negative index gives an empty string, and Convert.ToInt32 throws OverflowException
            // outside the int range.
            int startIndex = isUpper ? 65 : 97;
            for (int q = Convert.ToInt32(index); q > -1; q = q / 26 - 1)
            {
                retVal = Convert.ToChar(q % 26 + startIndex) + retVal;
            }
            return retVal;
        }

        /// <summary>
        /// 1文字毎、数値に変換
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int ConvertAlphabet(string text)
        {
            // Inverse of ConvertAlphabet(long). Starting at -1, each letter adds its 1-based value
            // times 26 to the power of its place from the right, so "AA" is -1 + 26 + 1 = 26. Case
            // is chosen per character, and an empty string gives -1.
            int retVal = -1;
            int idx = 0;
            foreach (char c in text)
            {
                int startIndex = char.IsUpper(c) ? 65 : 97;
                retVal += (int)((c - startIndex + 1) * Math.Pow(26, text.Length - 1 - idx));
                idx++;
            }
            return retVal;
        }

        /// <summary>
        /// 1文字毎、文字に変換
        /// </summary>
        /// <param name="alphabet"></param>
        /// <returns></returns>
        public static string ConvertNumber(string alphabet)
        {
            // Computes the same value as ConvertAlphabet(string) after uppercasing, walking from
            // the rightmost letter, and returns it as text. "AB" gives -1 + 2 + 26 = 27, printed
            // "27"; an empty string gives "-1".
            string retVal = string.Empty;
            alphabet = alphabet.ToUpper();
            double number = -1;

            for (int idx = 0; idx < alphabet.Length; idx++)
            {
                int rev_idx = alphabet.Length - idx - 1;
                int head = Convert.ToChar(alphabet[rev_idx]) - 64;
                number += head * Math.Pow(26, idx);
            }

            return number.ToString();
        }

        /// <summary>
        /// 文字列が使用可能か
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsAlphabet(string str)
        {
            // True when no character falls outside A to Z in either case. An empty string
            // therefore also passes, and null makes Regex.IsMatch throw ArgumentNullException.
            return !System.Text.RegularExpressions.Regex.IsMatch(str, "[^a-zA-Z]");
        }
        #endregion

        /// <summary>
        /// 変換テキストを作成
        /// </summary>
        /// <param name="page"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string GetReplacedText(PageNode page, string format)
        {
            // Format comes back unchanged when there is no page, no format or no page attribute
            // info. Project attributes are optional: a missing project node yields null infos,
            // which the later steps pass through untouched.
            if (page == null || string.IsNullOrEmpty(format))
            {
                return format;
            }
            var pageInfo = page.Info;
            if (pageInfo == null)
            {
                return format;
            }
            string replacedText = string.Empty;
            NodeId pId = page.Id.GetParentProjectId();
            object o = pId?.GetObject();
            ProjectNode projNode = o as ProjectNode;
            AttributeInfo projInfo = projNode != null ? projNode.Info : null;
            try
            {
                // Page tokens become "[$prompt]" and project tokens "[@prompt]". Page values are
                // substituted first, then project values into that result. Example: page prompt
                // NAME with value P1 turns "[$NAME]-[線番]" into "P1-[線番]".
                var pageInfos = GetReplaceInfo(pageInfo, "PAGE");
                var projInfos = GetReplaceInfo(projInfo, "PROJECT");
                SetConvertText(pageInfos, format);
                SetConvertText(projInfos, format);

                replacedText = GetReplacedText(pageInfos, format);
                if (!string.IsNullOrEmpty(replacedText))
                {
                    replacedText = GetReplacedText(projInfos, replacedText);
                }
            }
            catch(Exception ex)
            {
                // Any exception is reported through Message.Error and an empty string is returned,
                // which CreateWireNoText treats as no format.
                Message.Error(ex);
            }
            return replacedText;
        }

        /// <summary>
        /// 属性テーブルから属性情報を取得
        /// </summary>
        /// <param name="info"></param>
        /// <param name="kindCode"></param>
        /// <returns></returns>
        public static List<ReplaceInfo> GetReplaceInfo(AttributeInfo info, string kindCode)
        {
            // Returns null when info, kindCode or InfoList is missing, or when the master database
            // has no matching row; callers pass that null on through SetConvertText and
            // GetReplacedText.
            if (info == null || string.IsNullOrEmpty(kindCode))
            {
                return null;
            }
            List<string> infoList = info.InfoList;
            if (infoList == null)
            {
                return null;
            }
            List<ReplaceInfo> replaceInfos = new List<ReplaceInfo>();
            DataTable dt = null;
            using (DBConnection conn = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // Reads the attribute definition row for this category, base ID and info name. The
                // text values pass through EscapeSql so a quote in them stays inside the SQL
                // string literal. The table is filled before the connection is disposed.
                string cmd = string.Format("SELECT {0} FROM M_Attribute WHERE Category = '{1}' AND BaseID = {2} AND InfoName = '{3}';", SQLCreater.InfoFields(AppConstants.Attribute.FieldCount), EscapeSql(kindCode), info.BaseID, EscapeSql(info.InfoName));
                dt = conn.Execute(cmd);
            }
            if (dt.Rows.Count <= 0)
            {
                return null;
            }
            bool bProj = kindCode == "PROJECT" ? true : false;
            // Only the first row is used, and column i holds the prompt for InfoList[i]. Empty
            // prompts, repeated prompts and columns beyond InfoList are skipped, so each prompt
            // maps to one value. Example: columns NAME, "", NAME with InfoList P1, P2, P3 give a
            // single entry, NAME = P1.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                string prompt = dt.Rows[0][i].ToString();
                if (!string.IsNullOrEmpty(prompt))
                {
                    ReplaceInfo repInfo = new ReplaceInfo();
                    if (replaceInfos.Any(ri => ri.Prompt == prompt) == false)
                    {
                        if (i < infoList.Count)
                        {
                            repInfo.Prompt = prompt;
                            repInfo.Value = info.InfoList[i];
                            repInfo.IsProj = bProj;
                            replaceInfos.Add(repInfo);
                        }
                    }
                }
            }
            return replaceInfos;
        }

        /// <summary>
        /// SQL文字列リテラル用にエスケープ
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'K becomes O''K; null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 変換項目作成
        /// </summary>
        /// <param name="repInfos"></param>
        /// <param name="format"></param>
        public static void SetConvertText(List<ReplaceInfo> repInfos, string format)
        {
            // Fills ReplacedText on each entry in place; format is only checked for emptiness.
            // This must run before GetReplacedText(List, string), whose String.Replace throws
            // ArgumentNullException on a null ReplacedText.
            if (repInfos == null || repInfos.Any() == false || string.IsNullOrEmpty(format))
            {
                return;
            }
            for (int cnt = 0; cnt < repInfos.Count; cnt++)
            {
                ReplaceInfo repInfo = repInfos[cnt];
                string item = repInfo.Prompt;
                ConvertItem(ref item, repInfo.IsProj);
                repInfo.ReplacedText = item;
            }
        }

        /// <summary>
        /// 変換項目文字列変換
        /// </summary>
        /// <param name="item"></param>
        /// <param name="bProj"></param>
        public static void ConvertItem(ref string item, bool bProj)
        {
            // Empty prompts stay empty; GetReplaceInfo never adds one, which matters because
            // String.Replace rejects an empty search text.
            if (string.IsNullOrEmpty(item))
            {
                return;
            }
            // Project prompts get "@" and page prompts "$", so NAME becomes "[@NAME]" or
            // "[$NAME]".
            string front = "@";
            if (!bProj)
            {
                front = "$";
            }
            item = "[" + front + item + "]";
        }

        /// <param name="infos"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string GetReplacedText(List<ReplaceInfo> infos, string format)
        {
            // Replaces tokens in list order, so a value that contains a later token is itself
            // replaced again, and a null Value removes its token. Null or empty infos return
            // format unchanged.
            if (infos == null || infos.Any() == false || string.IsNullOrEmpty(format))
            {
                return format;
            }
            for (int cnt = 0; cnt < infos.Count; cnt++)
            {
                ReplaceInfo repInfo = infos[cnt];
                format = format.Replace(repInfo.ReplacedText, repInfo.Value);
            }
            return format;
        }

        // ReplaceInfo
        public class ReplaceInfo
        {
            public string Prompt;
            public string Value;
            public string ReplacedText;
            public bool IsProj;
        }
    }
}
