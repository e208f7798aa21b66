/*
 * Runs an interactive command that assigns wire numbers to several drawing objects in turn on the
 * current page. OnCommand prepares the page context, takes a connected-page tracker, and calls
 * InternalExecute. InternalExecute works out the next free number from the drawing and the work
 * database, shows a dialog for number format and style, then loops over selection passes.
 * InsertMultiSenbanSelector drives the prompts: the first pick chooses wire lines, existing number
 * blocks, or a two-point auxiliary line, and later picks are limited to that kind, with
 * MultiSenbanSelectResult carrying the picks back. Each accepted pass is applied in its own page
 * transaction through one WireNoManager built per command run, and the last auxiliary-line mode is
 * saved to the user ini file when the loop ends.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.Page;
using EVNETO.Common.Ini;
using Valrolio.Quavirel.Geometry;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// Page command registered as the modal InsertMultiSenban command; InternalExecute reads
    /// _pageInfo and is only reached after Init has returned true.
    /// </summary>
    public class CmdInsertMultiSenban : PageCommand
    {
        /// <summary>
        /// <img src="../doc/PageCommand/CmdInsertMultiSenban_Activity.png" />
        /// </summary>
        [CommandMethod("IJE", "InsertMultiSenban", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // Declared outside the try so the finally block can dispose it; it is still null if
            // Init fails or an exception is thrown before construction, which the null check in
            // finally handles.
            UCSReseter resetter = null;
            try
            {
                // When Init fails the command returns at once, but the finally block still runs
                // and calls Exit.
                if (!Init())
                {
                    return;
                }

                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                resetter = new UCSReseter(doc.Editor);
                // Created before InternalExecute so that Evaluate, called afterwards, runs after
                // the edits made in between; a null result from Evaluate skips the connected-page
                // update.
                var watariSymbolTracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

                InternalExecute(doc);

                var connectedPages = watariSymbolTracker.Evaluate();
                if (connectedPages != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, null, connectedPages);
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("複相線番配置", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", new string[] { "複相線番配置", ex.Message });
            }
            finally
            {
                // The resetter is disposed on every way out of the command, including errors, and
                // Exit runs even when Init failed.
                if (resetter != null)
                {
                    resetter.Dispose();
                }
                Exit();
            }
        }

        /// <summary>
        /// 順序（と可視性）を保証した形でコードを実行
        /// アラート等の画面更新で変更されるエディタの前提を押さえるために，
        /// PROMPTが先に表示されること，選択を行うことを実現するために作成
        /// </summary>
        private void InternalExecute(Document doc)
        {
            DBConnection workDb = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            Editor editor = doc.Editor;

            // 現在の最大の線番の値の取得
            SystemManager.Instance.LOGGER.Info("現在の最大の線番の値の取得");
            string errmsg = null;
            // maxNumber is already the next number to offer (the larger of the drawing and
            // database maxima plus one); a non-empty errmsg means one of the two lookups threw,
            // and the command stops after showing it.
            int maxNumber = GetCurrentMaxNumber(workDb, editor, out errmsg);
            if (!string.IsNullOrWhiteSpace(errmsg))
            {
                EVNETO.Common.Interaction.Message.Show(errmsg, "");
                return;
            }

            // GUIでの入力
            SystemManager.Instance.LOGGER.Info("複相線番ダイアログ表示");
            FormMultiSenban form = new FormMultiSenban();
            // The dialog starts from the computed next number and the page's configured count-up
            // step.
            form.SetCurrentNumber(maxNumber, _pageInfo.StyleLineNumber.Countup);
            form.TextHeight = _pageInfo.StyleLineNumber.TextHeight;

            DialogResult status = form.ShowDialog();

            if (status != DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.Info("複相線番ダイアログ ⇒ キャンセル");
                return;
            }

            // StyleLineNumberを作成する
            OrderInPage order = _pageInfo.StyleType.NumberOrder.ToEnum();
            // A new style is built from the page's wire-number style, page number and location,
            // then overridden by the dialog values below.
            StyleLineNumber style = new StyleLineNumber(_pageInfo.StyleLineNumber, _pageInfo.PageNumber, _pageInfo.Location);

            if (form.IsRotate)
            {
                // Rotation is applied only when the dialog requests it, with the angle taken from
                // the dialog in radians.
                style.Rotate = 2;
                style.Radian = form.RotateRadian;
            }
            style.Position = form.Position;
            // A zero or negative text height from the dialog leaves the height taken from the page
            // style in place.
            if (form.TextHeight > 0)
            {
                style.TextHeight = form.TextHeight;
            }

            style.Kakutei = form.IsKakutei;

            // 線番を付加するオブジェクトを作成
            WireNoManager wireNoManager = new WireNoManager(
                new ComplexStyleLineNumberCreator(
                    form.NumberCreator,
                    form.GetCountUp(), 
                    style),
                style,
                order,
                form.UsePageOrder,
                form.IsOverwrite,
                form.SkipKakutei);

            // The manager, and with it one ComplexStyleLineNumberCreator and its number state, is
            // built once and reused for every selection pass below; OverWriteKakutei follows the
            // dialog's IsKakutei flag.
            wireNoManager.OverWriteKakutei = style.Kakutei;


            // オブジェクトの選択＋配線記号に線番付加
            IniFile ini = new IniFile(IniFile.FileKind.User);
            // The last auxiliary-line mode is read from the user ini section named after the
            // dialog; the default 1 makes the first prompt start in auxiliary-line mode.
            bool isLineMode = ini.GetValue<int>(form.Name, "auxiliaryLineMode", 1) != 0;

            var selector = new InsertMultiSenbanSelector(editor);
            // Repeats selection and insertion until a prompt returns a cancel status; each pass's
            // mode becomes the starting mode of the next, so a switch made with S carries over
            // within the command.
            while (true)
            {
                SystemManager.Instance.LOGGER.InfoFormat("複相線番オブジェクト選択：補助線モード={0}", isLineMode);
                var res = selector.Select(isLineMode);
                // Updated before the cancel check so that a cancel still records which mode the
                // user was in; SelectFirstObject sets Mode on cancel for this reason.
                isLineMode = (res.Mode == InsertMode.AuxiliaryLine);

                if (Misc.IsCancel(res.Status))
                {
                    break;
                }
                SystemManager.Instance.LOGGER.DebugFormat("SELECT mode={0}", res.Mode);
                // A cancel during the multi-pick of wires or numbers clears the list but leaves
                // Status OK, so it arrives here with no values and the loop prompts again instead
                // of ending.
                if (res.Mode != InsertMode.AuxiliaryLine &&
                    !res.Values.Any())
                {
                    SystemManager.Instance.LOGGER.InfoFormat("選択件数０件、処理スキップ : mode={0}", res.Mode);
                    continue;
                }

                SystemManager.Instance.LOGGER.InfoFormat("複相線番処理実行: mode={0}", res.Mode);
                // Each pass is applied inside its own page transaction; the lambda returns true in
                // every mode.
                CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageNodeId) =>
                {
                    switch (res.Mode)
                    {
                        case InsertMode.Senban:
                            wireNoManager.UpdateWireNo(tran, db, pageNodeId, editor, res.Values);
                            break;
                        case InsertMode.Wire:
                            wireNoManager.InsertWireNoForSegments(tran, db, pageNodeId, editor, res.Values);
                            break;
                        case InsertMode.AuxiliaryLine:
                            // The auxiliary line is the segment between the two picked points;
                            // Values is not used in this mode.
                            wireNoManager.InsertAlongAuxiliaryLine(tran, db, pageNodeId, editor, new LineSegment3d(res.StartPoint, res.EndPoint));
                            break;
                    }
                    return true;
                });

                SystemManager.Instance.LOGGER.InfoFormat("複相線番処理実行、再選択: mode={0}", res.Mode);
                // Refreshing the screen lets the new numbers appear before the next prompt.
                editor.UpdateScreen();
            }

            // Written only when the loop ends normally; an exception thrown inside the loop skips
            // this write.
            ini.SetValue(form.Name, "auxiliaryLineMode", (isLineMode) ? 1 : 0);
        }

        /// <summary>
        /// Returns one more than the larger of the drawing maximum and the work-database maximum,
        /// or -1 with errmsg set when either lookup throws. Example: drawing max 12 and database
        /// max 15 give 16; an empty page (-1) and an empty table (0) give 1.
        /// </summary>
        private int GetCurrentMaxNumber(DBConnection workDb, Editor editor, out string errmsg)
        {
            int valueFromDwg = -1;
            int valueFromDB = -1;
            try
            {
                valueFromDwg = GetCurrentMaxNumberFromDwg(editor);
            }
            catch (Exception ex)
            {
                errmsg = "現在の図面からの最大の線番の値の取得に失敗";
                SystemManager.Instance.LOGGER.Fatal(errmsg, ex);
                return -1;
            }

            try
            {
                // The database maximum is a 64-bit integer that is cast to int here.
                valueFromDB = (int)GetMaxNumberFromWorkDB(workDb);
            }
            catch (Exception ex)
            {
                errmsg = "ワークDBからの最大の線番の値の取得に失敗";
                SystemManager.Instance.LOGGER.Fatal(errmsg, ex);
                return -1;
            }

            errmsg = null;
            return System.Math.Max(valueFromDwg, valueFromDB) + 1;
        }

        /// <summary>
        /// 作業DBから最大値の取得
        /// </summary>
        private Int64 GetMaxNumberFromWorkDB(DBConnection workDb)
        {
            // MAX over an empty table yields NULL, which arrives as null or DBNull and is mapped
            // to 0.
            var numOrNull = workDb.ExecuteScaler("SELECT MAX(Number) FROM DWG_SenbanSymbol");
            if (numOrNull != null && !(numOrNull is DBNull))
            {
                // The unboxing cast needs the scalar to be a boxed Int64; any other boxed type
                // throws, and GetCurrentMaxNumber reports that as a database lookup failure.
                return (Int64)numOrNull;
            }
            return 0;
        }

        /// <summary>
        /// 現在の図面中から最大値の取得
        /// </summary>
        private int GetCurrentMaxNumberFromDwg(Editor editor)
        {
            // Stays -1 when the page has no wire-number symbols, so the database value decides the
            // result.
            int maxNo = -1;
            CurrentPageTransaction.ReadThrowOnError((tran, db, pageNodeId) =>
            {
                var currentSymbols = WireNoUtils.GetAllWireNoSymbols(tran, db, editor);
                if (currentSymbols.Any())
                {
                    maxNo = currentSymbols.Max((elem) =>
                    {
                        return elem.Number;
                    });
                }
                return true;
            });
            return maxNo;
        }



    }


    /// <summary>
    /// Holds one selection pass: status, mode, picked objects with their pick points, and the
    /// auxiliary line end points; only the fields of the chosen mode are filled.
    /// </summary>
    class MultiSenbanSelectResult
    {
        /// <summary>
        /// A list of pairs, so the same object can appear more than once with different pick
        /// points.
        /// </summary>
        readonly List<KeyValuePair<ObjectId, Point3d>> values = new List<KeyValuePair<ObjectId, Point3d>>();

        public PromptStatus Status;
        public InsertMode Mode;

        public IEnumerable<KeyValuePair<ObjectId, Point3d>> Values
        {
            get
            {
                return values;
            }
        }

        public Point3d StartPoint, EndPoint;

        /// <summary>
        /// Returns each picked id once, however often it was picked.
        /// </summary>
        public ObjectId[] GetObjectIds()
        {
            return values.Select((entry) => { return entry.Key; }).Distinct().ToArray();
        }

        public void AddObjectId(ObjectId objId, Point3d pos)
        {
            values.Add(new KeyValuePair<ObjectId, Point3d>(objId, pos));
        }

        public void ClearObjects()
        {
            values.Clear();
        }
        /// <summary>
        /// Mode is left at its default value here; SelectFirstObject sets it afterwards on its own
        /// cancel path.
        /// </summary>
        public static MultiSenbanSelectResult CreateCancelResult()
        {
            return new MultiSenbanSelectResult()
            {
                Status = PromptStatus.Cancel
            };
        }

        public static MultiSenbanSelectResult CreateOKResult(InsertMode mode)
        {
            return new MultiSenbanSelectResult()
            {
                Status = PromptStatus.OK,
                Mode = mode
            };
        }
    }

    /// <summary>
    /// Drives the editor prompts for one selection pass; Select is given the mode to start in and
    /// returns a new result each time.
    /// </summary>
    class InsertMultiSenbanSelector
    {
        readonly Editor editor;
        public InsertMultiSenbanSelector(Editor editor)
        {
            this.editor = editor;
        }

        /// <summary>
        /// 複数選択を継続する選択処理
        /// 最初の線か記号かを選択したらその種類からしか選択できないようにする
        /// ※引数には前回の選択状態を引き継いでも良い。
        /// </summary>
        /// <param name="isAuxiliaryLineMode">補助線の選択モードからの継続かどうか</param>
        /// <returns>選択状態と選択結果</returns>
        public MultiSenbanSelectResult Select(bool isAuxiliaryLineMode)
        {
            MultiSenbanSelectResult selectedFirstObject = SelectFirstObject(isAuxiliaryLineMode);
            if (Misc.IsCancel(selectedFirstObject.Status))
            {
                return selectedFirstObject;
            }
            // 選択モードに合った複数選択に移行
            MultiSenbanSelectResult returnResult = null;
            // The first pick's mode decides the follow-up: further object picks for wires and
            // numbers, an end-point prompt for the auxiliary line.
            switch (selectedFirstObject.Mode)
            {
                case InsertMode.Wire:
                case InsertMode.Senban:
                    returnResult = SelectObject(selectedFirstObject);
                    break;
                case InsertMode.AuxiliaryLine:
                    returnResult = SelectAuxiliaryLine(selectedFirstObject);
                    break;
            }
            return returnResult;
        }

        /// <summary>
        /// 最初のオブジェクトを選択するフェーズ
        /// このフェーズで線モードか記号モードか補助線かを選ぶ
        /// 
        /// 線を選択：配線記号のみ
        /// 
        /// </summary>
        private MultiSenbanSelectResult SelectFirstObject(bool isLineMode)
        {
            // Typing S switches to the point prompt; only block references and lines can be picked
            // here.
            PromptEntityOptions promptLineOrSenban = new PromptEntityOptions("\n配線または線番を選択[補助線に切替(S)]", "S")
            {
                // キーワードをユーザーに見えるように表示する
                AppendKeywordsToMessage = true
            };

            promptLineOrSenban.AddAllowedClass(typeof(BlockReference), true);
            promptLineOrSenban.AddAllowedClass(typeof(Line), true);


            PromptPointOptions promptAuxilLineStart = new PromptPointOptions("\n補助線の始点を選択[配線・線番選択に切替(S)]", "S")
            {
                // キーワードをユーザーに見えるように表示する
                AppendKeywordsToMessage = true,
                // ObjectIdを返すケースをサポートする
                AllowArbitraryInput = true,
                // CornerオプションにDefaultオプションを付けずNoneオプションをサポートする
                AllowNone = true
            };


            // Starts as a cancel result, so leaving the loop by a cancel keeps that status.
            var selectResult = MultiSenbanSelectResult.CreateCancelResult();
            while (true)
            {
                editor.WriteMessage("\n");
                if (isLineMode)
                {
                    var selectedPoint = editor.GetPoint(promptAuxilLineStart);
                    if (selectedPoint.Status == PromptStatus.Keyword)
                    {
                        isLineMode = false;
                        continue;
                    }

                    if (Misc.IsCancel(selectedPoint))
                    {
                        break;
                    }
                    // Any other status, such as None from an empty Enter, repeats the prompt.
                    if (selectedPoint.Status == PromptStatus.OK)
                    {
                        selectResult = MultiSenbanSelectResult.CreateOKResult(InsertMode.AuxiliaryLine);
                        selectResult.StartPoint = selectedPoint.Value;
                        break;
                    }
                }
                else
                {
                    var selectedEntity = editor.GetEntity(promptLineOrSenban);
                    if (selectedEntity.Status == PromptStatus.Keyword)
                    {
                        isLineMode = true;
                        continue;
                    }
                    if (Misc.IsCancel(selectedEntity))
                    {
                        break;
                    }

                    if (selectedEntity.Status == PromptStatus.OK)
                    {
                        // The picked object's type sets the mode: a line starts wire mode, a block
                        // reference starts number mode, and the pick point is stored with the id.
                        if (DwgInfoUtils.IsObjectClass(selectedEntity.ObjectId, typeof(Line)))
                        {
                            selectResult = MultiSenbanSelectResult.CreateOKResult(InsertMode.Wire);
                            selectResult.AddObjectId(selectedEntity.ObjectId, selectedEntity.PickedPoint);
                            break;
                        }
                        else if (DwgInfoUtils.IsObjectClass(selectedEntity.ObjectId, typeof(BlockReference)))
                        {
                            selectResult = MultiSenbanSelectResult.CreateOKResult(InsertMode.Senban);
                            selectResult.AddObjectId(selectedEntity.ObjectId, selectedEntity.PickedPoint);
                            break;
                        }

                        // Any other object class only logs a warning and prompts again.
                        SystemManager.Instance.LOGGER.WarnFormat("想定外のオブジェクトの種類、選択モード継続.. : class={0}", selectedEntity.ObjectId.ObjectClass.Name);
                    }
                }

            }

            if (selectResult.Status == PromptStatus.Cancel)
            {
                // キャンセル時は補助線モードを保持できるように
                selectResult.Mode = isLineMode ? InsertMode.AuxiliaryLine : InsertMode.Wire;
            }

            return selectResult;
        }


        /// <summary>
        /// Keeps adding picks of the mode's type until Enter (None) ends with OK, showing the
        /// collection through the implied selection; a cancel clears the picks but leaves the
        /// status unchanged.
        /// </summary>
        private MultiSenbanSelectResult SelectObject(MultiSenbanSelectResult result)
        {

            string promptMsg = null;
            Type acceptedObjType = null;

            switch (result.Mode)
            {
                case InsertMode.Wire:
                    promptMsg = "\n配線:";
                    acceptedObjType = typeof(Line);
                    break;
                case InsertMode.Senban:
                    promptMsg = "\n線番:";
                    acceptedObjType = typeof(BlockReference);
                    break;

            }

            var promptSelection = new PromptEntityOptions(promptMsg)
            {
                AllowNone = true
            };
            promptSelection.AddAllowedClass(acceptedObjType, true);

            // 記号選択
            editor.SetImpliedSelection(new ObjectId[0]);
            // Clearing first and then setting the current ids shows the first pick as selected
            // while the user keeps picking.
            editor.SetImpliedSelection(result.GetObjectIds());

            while (true)
            {
                var rr = editor.GetEntity(promptSelection);
                if (rr.Status == PromptStatus.OK)
                {
                    // Picking the same object again adds another entry with the new point, while
                    // the highlight uses distinct ids.
                    result.AddObjectId(rr.ObjectId, rr.PickedPoint);
                    editor.SetImpliedSelection(result.GetObjectIds());
                }
                else if (rr.Status == PromptStatus.None)
                {
                    result.Status = PromptStatus.OK;
                    break;
                }
                else if (rr.Status == PromptStatus.Cancel)
                {
                    result.ClearObjects();
                    break;
                }
            }

            // 選択中の配線記号をもどす
            editor.SetImpliedSelection(new ObjectId[0]);

            // The highlight is cleared before returning, after both Enter and cancel.
            return result;
        }

        /// <summary>
        /// Asks for the end point with a monitor started at the first point; the end point stored
        /// is the monitor's ResultPoint, not the prompt's value. A cancel returns a new cancel
        /// result with Mode left at its default.
        /// </summary>
        private MultiSenbanSelectResult SelectAuxiliaryLine(MultiSenbanSelectResult input)
        {
            MultiSenbanSelectResult result;
            using (var monitor = new AuxiliaryLinePointMonitor(editor, input.StartPoint))
            {
                var endResult = editor.GetPoint(monitor.GetEndPointOptions("\n終点:"));
                if (Misc.IsCancel(endResult))
                {
                    result = MultiSenbanSelectResult.CreateCancelResult();
                }
                else
                {
                    result = input;
                    result.EndPoint = monitor.ResultPoint;
                }
            }
            return result;
        }
    }
}
