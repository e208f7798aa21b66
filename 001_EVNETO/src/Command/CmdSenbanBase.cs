/*
 * Supplies the shared selection, numbering and dialog steps for commands that place or edit
 * WireNoSymbol objects on the current page. Initialize must run first, because every prompt and
 * page transaction below reads the doc, db and ed fields it fills. GetSelectedSegment and
 * SelectSegmentOrSenban leave the chosen Segment and pick point in fields for later placement
 * code. When the pick came from a pre-selection, isSelectImplied is set and the pick point becomes
 * the segment midpoint. FromSenbanShow raises the start number above the highest number found in
 * the work database and the current drawing before showing FormSenban. InsertWireNo then turns the
 * accepted form info into a saved symbol on a target segment, which GetTargetSegment can choose.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using ExecMode = EVNETO.GUI.FormSenban.ExecMode;
using SenbanFormInfo = EVNETO.GUI.FormSenban.SenbanFormInfo;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// 線番関連処理基底クラス
    /// </summary>
    public abstract class CmdSenbanBase : PageCommand
    {
        /// <summary>
        /// Documentオブジェクト
        /// </summary>
        protected Document doc;

        /// <summary>
        /// Databaseオブジェクト
        /// </summary>
        protected Database db;

        /// <summary>
        /// Editorオブジェクト
        /// </summary>
        protected Editor ed;

        /// <summary>
        /// 選択した配線セグメント
        /// </summary>
        protected Segment selectedSegment = null;

        /// <summary>
        /// ピッキング位置
        /// </summary>
        protected Point3d pickPoint;

        /// <summary>
        /// プレ選択かどうか
        /// </summary>
        protected bool isSelectImplied = false;

        /// <summary>
        /// Overridable exit hook; the base version only forwards to Exit.
        /// </summary>
        protected virtual void OnExit()
        {
            Exit();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns></returns>
        protected bool Initialize()
        {
            // Binds to the active MDI document; doc, db and ed stay null until this runs, so it
            // has to be called before any selection method here.
            doc = Application.DocumentManager.MdiActiveDocument;
            db = doc.Database;
            ed = doc.Editor;
            // The result is always true and carries no failure signal.
            return true;
        }

        /// <summary>
        /// カレントDBから最大線番を求める
        /// </summary>
        /// <returns></returns>
        protected int GetCurrentMaxLineNumber()
        {
            // ワークDBから最大線番を取得（確定時の仮配置線番は存在しない想定）
            int maxLineNumber1 = 0;
            // Each source is read in its own try block, so a failure in one is logged and counted
            // as 0 without losing the other source's value.
            try
            {
                // The long from the work database is narrowed to int by an explicit cast.
                maxLineNumber1 = (int)GetMaxLineNumberFromWorkDB();
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Error("ワークDBからのDWG_SenbanSymbol.Number取得失敗", e);
                maxLineNumber1 = 0;
            }

            // カレント図面から最大線番を取得（確定時は仮配置線番が存在する想定）
            int maxLineNumber2 = 0;
            try
            {
                maxLineNumber2 = SegmentTrimTool.GetMaxLineNumberForDwg();
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Error("カレント図面からの最大線番取得失敗", e);
                maxLineNumber2 = 0;
            }

            // Example: work DB maximum 12 and drawing maximum 15 give 15; if both reads fail the
            // result is 0, so numbering restarts from 1.
            return System.Math.Max(maxLineNumber1, maxLineNumber2);
        }

        private long GetMaxLineNumberFromWorkDB()
        {
            EVNETO.Common.SQLite.DBConnection workDBCon = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;

            // MAX over an empty table returns a single NULL, which arrives as DBNull and is mapped
            // to 0 below.
            object result = workDBCon.ExecuteScaler("SELECT MAX(Number) FROM DWG_SenbanSymbol");
            // The unboxing cast needs the boxed value to be a long; any exception it throws is
            // caught and logged by GetCurrentMaxLineNumber.
            return result != null && !(result is DBNull) ? (long)result : 0;
        }

        /// <summary>
        /// 線番シンボルの書式・線定義・色・非表示・確定・種別をフォーム情報にする
        /// </summary>
        protected static SenbanFormInfo FormInfoOf(WireNoBaseSymbol wireNo, StyleLineNumber style)
        {
            // Pairs the given style with the symbol's wire settings; members not set here, such as
            // IsCountup, IsNoMove and Position, keep their default values.
            return new SenbanFormInfo
            {
                Style = style,
                WireDef = wireNo.GetWireDef(),
                Color = wireNo.WireColor,
                ColorName = wireNo.WireColorName,
                AryInvisible = wireNo.GetInvisibleList(),
                IsKakutei = wireNo.Kakutei,
                WireNumberType = wireNo.WireNumberType
            };
        }

        /// <summary>
        /// フォームを表示する
        /// </summary>
        /// <param name="info"></param>
        /// <param name="pageInfo"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        protected SenbanFormInfo FromSenbanShow(SenbanFormInfo info, PageNode pageInfo, ExecMode mode)
        {
            // 通常路線符号でユーザー指定した文字高さを保持する
            double defaultTextHeight = info.Style.TextHeight;

            // 新規追加線番の場合は開始の線番は常に+1にする
            if (mode == ExecMode.Create)
            {
                // Example: a highest existing number of 41 gives 42; a StartNumber of 30 is raised
                // to 42, while 50 is left unchanged. Only Create mode adjusts the start number.
                int currentMaxLineNumber = GetCurrentMaxLineNumber() + 1;
                if (info.Style.StartNumber < currentMaxLineNumber)
                {
                    info.Style.StartNumber = currentMaxLineNumber;
                }
            }

            // The dialog works on the same info object that was passed in, including the
            // StartNumber written above.
            var f = new FormSenban(info, pageInfo, mode);
            System.Windows.Forms.DialogResult ret = f.ShowDialog();
            // Any result other than OK returns null, which lets callers tell a cancelled dialog
            // from accepted settings.
            if (ret != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }
            // 文字高さが０の場合は元に戻す
            if (MathUtility.IsEqualReal(0.0, f.Info.Style.TextHeight))
            {
                // The height restored here is the style height captured before the dialog opened;
                // a non-zero height entered in the form is kept.
                f.Info.Style.TextHeight = defaultTextHeight;
            }
            return f.Info;
        }

        /// <summary>
        /// Shows the wire definition dialog for an existing symbol and, on OK, builds new form info
        /// from the dialog's values; any other result returns null.
        /// </summary>
        protected SenbanFormInfo FormWireDefinitionShow(WireNoSymbol wireNo)
        {
            var f = new FormWireDefinition(wireNo);
            System.Windows.Forms.DialogResult ret = f.ShowDialog();
            if (ret != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }
            // Style is left null. Only the wire definition, colour, invisibility list and
            // overwrite flag come from the dialog, with IsCountup off and IsNoMove on.
            var newInfo = new SenbanFormInfo();
            newInfo.Style = null;
            newInfo.WireDef = f.WireDef;
            newInfo.IsCountup = false;
            newInfo.IsNoMove = true;
            newInfo.Color = f.Color;
            newInfo.ColorName = f.ColorName;
            newInfo.AryInvisible = f.AryInvisible;
            newInfo.IsOverWrite = f.IsOverWrite;
            return newInfo;
        }

        /// <summary>
        /// プレ選択あるいは選択によりセグメント配線を取得する
        /// </summary>
        /// <returns></returns>
        protected PromptStatus GetSelectedSegment()
        {
            // Reset first so that a segment from an earlier call is not returned when this
            // selection resolves nothing.
            selectedSegment = null;
            ObjectId objId = ObjectId.Null;
            // プレ選択
            PromptSelectionResult psr = ed.SelectImplied();
            if (psr.Status == PromptStatus.OK)
            {
                // A pre-selection of more than one object leaves objId null, so the method returns
                // None without prompting.
                if (psr.Value.Count == 1)
                {
                    objId = psr.Value.GetObjectIds().First();
                    isSelectImplied = true;
                    IJEApp.SystemManager.Instance.LOGGER.DebugFormat("プレ選択オブジェクト[{0}]", objId.Handle.ToString());
                }
            }
            else
            {
                // With no usable pre-selection the user is prompted, and picking is restricted to
                // Line entities.
                PromptEntityOptions peo = new PromptEntityOptions("\n配線を選択:");
                peo.AddAllowedClass(typeof(Line), true);
                peo.SetRejectMessage("\n配線を選択して下さい。");
                PromptEntityResult ser = ed.GetEntity(peo);
                if (Common.Utility.Misc.IsCancel(ser))
                {
                    return PromptStatus.Cancel;
                }
                objId = ser.ObjectId;
                // An interactive pick keeps the picked point; a pre-selection has no picked point,
                // so the segment midpoint is used further down.
                pickPoint = ser.PickedPoint;
            }
            if (objId.IsNull)
            {
                return PromptStatus.None;
            }
            // The id is resolved as a wire element inside a read transaction on the current page;
            // a Line that is not a Segment leaves selectedSegment null and ends with None.
            PageTransactionManager.GetForCurrentPage(doc, _pageInfo ).ReadThrowOnError((tran, db0, pageId) =>
            {
                var obj = new PageObjectFactory(tran, db0, pageId);
                selectedSegment = obj.GetWireElement(objId) as Segment;
                return true;
            });
            if (selectedSegment == null)
                return PromptStatus.None;
            if (isSelectImplied)
            {
                pickPoint = selectedSegment.GetMidPoint();
            }
            return PromptStatus.OK;
        }

        /// <summary>
        /// プレ選択あるいは選択によりセグメント配線もしくは線番オブジェクトを取得する
        /// </summary>
        /// <returns></returns>
        protected PromptStatus SelectSegmentOrSenban(ref WireNoBaseSymbol refWireNoSymbol, bool allowNone, string promptMessage = null, bool allowWireNoCloneSymbol = false)
        {
            selectedSegment = null;
            // Shared resolver: a Segment is stored in selectedSegment and the resolver yields
            // null; otherwise the entity's symbol is returned. A WireNoCloneSymbol is replaced by
            // its source WireNoSymbol unless allowWireNoCloneSymbol is true, and any other symbol
            // kind yields null.
            Func<ObjectId, Transaction, Database, long, WireNoBaseSymbol> symbolSelector = (objId, tran, db0, pageId) =>
            {
                var obj = new PageObjectFactory(tran, db0, pageId);
                var seg = obj.GetWireElement(objId) as Segment;
                if (seg != null)
                {
                    selectedSegment = seg;
                    return null;
                }
                var snb = WireNoBaseSymbol.GetSymbol(tran, db0, objId);
                if (snb == null)
                    return null;
                if (snb is WireNoSymbol)
                {
                    return snb as WireNoSymbol;
                }
                else if (snb is WireNoCloneSymbol)
                {
                    var clnSnb = snb as WireNoCloneSymbol;
                    if (allowWireNoCloneSymbol)
                        return clnSnb;
                    return clnSnb.GetSourceWireNoSymbol(tran, db0);
                }
                return null;
            };
            // プレ選択
            PromptSelectionResult psr = ed.SelectImplied();
            if (psr.Status == PromptStatus.OK)
            {
                ObjectId objId = ObjectId.Null;
                // As in GetSelectedSegment, a pre-selection of more than one object returns None
                // without prompting.
                if (psr.Value.Count == 1)
                {
                    objId = psr.Value.GetObjectIds().First();
                    isSelectImplied = true;
                    IJEApp.SystemManager.Instance.LOGGER.DebugFormat("プレ選択オブジェクト[{0}]", objId.Handle.ToString());
                }
                if (objId.IsNull)
                {
                    return PromptStatus.None;
                }
                WireNoBaseSymbol senban = null;
                PageTransactionManager.GetForCurrentPage(doc, _pageInfo ).ReadThrowOnError((tran, db0, pageId) =>
                {
                    senban = symbolSelector(objId, tran, db0, pageId);
                    return true;
                });
                // In the pre-selection path refWireNoSymbol is always overwritten, with null when
                // the object turned out to be a segment.
                refWireNoSymbol = senban;
            }
            else
            {
                PromptEntityOptions peo = new PromptEntityOptions("\n配線あるいは線番を選択:");
                peo.AddAllowedClass(typeof(Line), true);
                peo.AddAllowedClass(typeof(BlockReference), true);
                peo.SetRejectMessage("\n配線あるいは線番を選択して下さい。");
                // With allowNone, an empty reply returns None and is not treated as a cancel.
                peo.AllowNone = allowNone;
                if (promptMessage != null)
                    peo.Message = promptMessage;
                // The prompt repeats, so a pick that is neither a Segment nor a resolvable symbol
                // is ignored and the user is asked again.
                while (true)
                {
                    PromptEntityResult ser = ed.GetEntity(peo);
                    // 全て解除の場合
                    if (allowNone && ser.Status == PromptStatus.None)
                        return PromptStatus.None;
                    if (Common.Utility.Misc.IsCancel(ser))
                    {
                        return PromptStatus.Cancel;
                    }
                    ObjectId objId = ser.ObjectId;
                    pickPoint = ser.PickedPoint;
                    if (objId.IsNull)
                    {
                        return PromptStatus.None;
                    }
                    WireNoBaseSymbol senban = null;
                    PageTransactionManager.GetForCurrentPage(doc, _pageInfo ).ReadThrowOnError((tran, db0, pageId) =>
                    {
                        senban = symbolSelector(objId, tran, db0, pageId);
                        return true;
                    });
                    // A segment hit ends the loop without touching refWireNoSymbol, so any value
                    // the caller passed in stays as it was; a symbol hit stores the resolved
                    // symbol.
                    if (selectedSegment == null)
                    {
                        if (senban == null)
                            continue;
                        refWireNoSymbol = senban;
                    }
                    break;
                }
            }
            // Neither result set means nothing usable was found, for example a pre-selected Line
            // that is not a Segment.
            if (selectedSegment == null && refWireNoSymbol == null)
                return PromptStatus.None;
            // The midpoint replaces the pick point only for a pre-selected segment, since a symbol
            // hit has no segment to measure.
            if (isSelectImplied && selectedSegment != null)
            {
                pickPoint = selectedSegment.GetMidPoint();
            }
            return PromptStatus.OK;
        }

        /// <summary>
        /// プレ選択あるいは選択によりセグメント配線もしくは線番オブジェクトを取得する
        /// </summary>
        /// <returns></returns>
        protected PromptStatus SelectMultiSegmentOrSenban(ref List<WireNoSymbol> refWireNoSymbols, string promptMessage = null)
        {
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = promptMessage ?? "\n配線あるいは線番を選択:";
            // The filter ORs three extended data application names, so only entities whose xdata
            // is registered under the Segment, WireNoSymbol or WireNoCloneSymbol type names can be
            // selected.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] {
                new TypedValue((int)DxfCode.Operator, "<OR"),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name ),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WireNoSymbol).Name ),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WireNoCloneSymbol).Name ),
                new TypedValue((int)DxfCode.Operator, "OR>"),
            });
            HashSet<WireNoSymbol> wireNoSymbols;
            while (true)
            {
                // Cancel returns Cancel; every other non-OK status returns None.
                PromptSelectionResult res = ed.GetSelection(pso, filter);
                if (res.Status == PromptStatus.Cancel)
                {
                    return PromptStatus.Cancel;
                }
                if (res.Status != PromptStatus.OK)
                {
                    return PromptStatus.None;
                }
                var ids = res.Value.GetObjectIds();
                if (ids.Count() == 0)
                {
                    return PromptStatus.None;
                }
                // 配線編集オブジェクトの一覧で配線か線番かを判断
                wireNoSymbols = new HashSet<WireNoSymbol>();
                PageTransactionManager.GetForCurrentPage(doc, _pageInfo ).ReadThrowOnError((tran, db0, pageId) =>
                {
                    var obj = new PageObjectFactory(tran, db0, pageId);
                    foreach (var objId in ids)
                    {
                        var seg = obj.GetWireElement(objId) as Segment;
                        if (seg != null)
                        {
                            // A selected segment contributes the WireNoSymbol attached to it, and
                            // a segment without one adds nothing.
                            var snb = seg.GetWireNoSymbol(tran, db0);
                            if (snb != null)
                            {
                                // Repeats are dropped only as far as WireNoSymbol equality treats
                                // two objects as the same.
                                wireNoSymbols.Add(snb);
                            }
                            continue;
                        }
                        var snb2 = WireNoBaseSymbol.GetSymbol(tran, db0, objId);
                        if (snb2 == null)
                            continue;
                        if (snb2 is WireNoSymbol)
                        {
                            var snb3 = snb2 as WireNoSymbol;
                            wireNoSymbols.Add(snb3);
                            continue;
                        }
                        else if (snb2 is WireNoCloneSymbol)
                        {
                            var snbc = snb2 as WireNoCloneSymbol;
                            // 該当図面に表示された線番名称のコピー線番を取得する
                            var snb4 = snbc.GetSourceWireNoSymbol(tran, db0);
                            // A clone contributes its source symbol, so picking a clone or its
                            // source gives the same target.
                            wireNoSymbols.Add(snb4);
                            continue;
                        }
                    }
                    return true;
                });
                // A selection that yields no symbols shows a message and prompts again instead of
                // returning.
                if (wireNoSymbols.Count() != 0)
                {
                    break;
                }
                System.Windows.Forms.MessageBox.Show("線番が配置されている配線を選択してください。");
            }
            refWireNoSymbols = wireNoSymbols.ToList();
            return PromptStatus.OK;
        }

        /// <summary>
        /// 線番を配置する
        /// </summary>
        /// <returns>配置した線番シンボル</returns>
        protected static WireNoSymbol InsertWireNo(Transaction tr, Database db0
            , SenbanFormInfo formInfo, Matrix3d cs, Point3d pickPt, EVNETO.PageObject.Segment target)
        {
            IJEApp.SystemManager.Instance.LOGGER.Info("線番配置実行");
            // 配置位置の計算
            var insPt = MoveExecutor.GetWireNoMovePosition(formInfo.Style, target, pickPt);
            // With IsNoMove, a supplied Position overrides the point computed from the style,
            // segment and pick point; a null Position falls back to the computed point.
            if (formInfo.IsNoMove)
            {
                insPt = formInfo.Position ?? insPt;
            }
            // The horizontal or vertical layout passed to CreateSymbol comes from the target
            // segment's angle.
            bool isHorizontal = MathUtility.IsHorizontalAngle(target.GetAngle());

            SenbanFormInfo newSenbanInfo = formInfo;
            EVNETO.PageObject.WireNoSymbol senban = EVNETO.PageObject.WireNoSymbol.CreateSymbol(tr, db0
                , cs, insPt, isHorizontal, newSenbanInfo.Style, newSenbanInfo.WireDef
                , formInfo.ColorName, formInfo.Color, formInfo.AryInvisible, formInfo.IsKakutei);

            // Rotation, number type and format are set on the created symbol before AppSave runs.
            senban.SetRotation(tr, db0, formInfo.Style.Radian);
            senban.WireNumberType = formInfo.WireNumberType;
            senban.Format = formInfo.Style.Format;

            // 線番情報の作成
            senban.AppSave(tr, db0);
            IJEApp.SystemManager.Instance.LOGGER.Info("End");

            return senban;
        }

        public static Segment GetTargetSegment(Transaction tran, Database db0, IEnumerable<WireElement> wire)
        {
            Segment target = null;
            // Elements whose symbol is not a Segment are skipped.
            foreach (WireElement elm in wire)
            {
                var sym = elm.GetSymbol(tran, db0);
                if (sym is Segment)
                {
                    var seg = sym as Segment;
                    // The first segment is kept as the fallback without checking IsWireNoPrimary.
                    // A later segment with IsWireNoPrimary is returned at once. Example: for
                    // segments A, B and C, only B primary gives B; only A primary gives A; no
                    // segments at all give null.
                    if (target == null)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.DebugFormat("裏図面線番配置セグメントFirst取得 : handle={0}", sym.Handle);
                        target = seg;
                    }
                    // 選択系統Primaryの場合は抜ける
                    else if (seg.IsWireNoPrimary)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.DebugFormat("裏図面線番配置Primaryセグメント取得 : handle={0}", sym.Handle);
                        return seg;
                    }
                }
            }
            return target;
        }
    }
}
