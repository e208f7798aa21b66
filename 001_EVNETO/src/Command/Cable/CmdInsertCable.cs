/*
 * Runs an interactive command that places a horizontal or vertical cable on the current page. The
 * user first picks an external or internal relay terminal block, then two points. A representative
 * cable symbol is inserted along that line, and a relay block is inserted at each point where the
 * line crosses an existing perpendicular segment. Each relay receives the cable's terminal block
 * number and a terminal value that advances from one relay to the next. The relay handles, and the
 * segments on one side of the cable, are recorded on the cable symbol and committed in one
 * transaction. Static helpers give the template path and the attribute-edit dialogs for cable and
 * device symbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;
using EVNETO.Common.Utility;
using EVNETO.Common.Symbol;
using EVNETO.Common.Interaction;
using EVNETO.ProjectObject;
using EVNETO.Command.Helper;
using static EVNETO.Command.Helper.SymbolEditTool;
using EVNETO.Common.Attribute;
using EVNETO.Common.Number;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.Reactor;
using EVNETO.Common.IJEApp;
using System.IO;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Command.Cable
{
    /// <summary>
    /// ケーブル挿入
    /// </summary>
    public class CmdInsertCable : PageCommand
    {
        /// <summary>
        /// The command is registered as InsertCable in the IJE group and is blocked in paper space.
        /// Every return inside the try below still passes through the finally, which disposes the
        /// UCS reset and calls Exit.
        /// </summary>
        [Valrolio.Quavirel.Runtime.CommandMethod("IJE", "InsertCable", Valrolio.Quavirel.Runtime.CommandFlags.NoPaperSpace)]
        public override void OnCommand()
        {
            Valrolio.Quavirel.ApplicationServices.Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // If Init fails, the command ends before any dialog or prompt is shown.
            if (!this.Init())
            {
                return;
            }

            //***** 外線又は内線のブロック選択
            string blockPath = null;

            using (FormSelectBlock dlg = new FormSelectBlock())
            {
                bool bExistsExternal = dlg.IsValidPath(this._pageInfo.StyleType.CableExternal);
                bool bExistsInternal = dlg.IsValidPath(this._pageInfo.StyleType.CableInternal);

                // When exactly one of the style's external or internal cable block paths is valid,
                // that block is used without asking. When both are valid, or neither, the dialog
                // shows both paths and its selection is used.
                if (bExistsExternal && !bExistsInternal)
                {
                    // 外線ケーブルのみあり
                    blockPath = this._pageInfo.StyleType.CableExternal;
                }
                else if (!bExistsExternal && bExistsInternal)
                {
                    // 内線ケーブルのみあり
                    blockPath = this._pageInfo.StyleType.CableInternal;
                }
                else
                {
                    dlg.ExternalFile = this._pageInfo.StyleType.CableExternal;
                    dlg.InternalFile = this._pageInfo.StyleType.CableInternal;

                    // Cancelling the dialog leaves the command before the UCS reset is created.
                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }

                    blockPath = dlg.SelectedFile;
                }
            }

            // UCSをリセットする
            UCSReseter ucsReseter = new UCSReseter(doc.Editor);

            //***** コマンド実処理
            try
            {
                // A negative id means the active database has no page node, so nothing is
                // inserted.
                long pageNodeId = ProjectUtility.GetPageNodeId(doc.Database);
                if (pageNodeId < 0) { return; }

                //***** 始点、終点の指示
                Line line = this.GetCableLine(doc, pageNodeId);
                if (line == null) { return; }

                // 上下左右に指示したかどうかを示すフラグ
                bool isHorizontal = false;

                // Only horizontal or vertical lines go on; any other direction ends the command
                // after the message.
                if (MathUtility.IsOblique(line.EndPoint - line.StartPoint))
                {
                    doc.Editor.WriteMessage("\n斜めのケーブルは配置できません。");
                    return;
                }

                Point3d p1 = line.StartPoint;
                Point3d p2 = line.EndPoint;

                // The points are put in a fixed order: start on the left for a horizontal cable,
                // start at the top for a vertical one. Example: a pick from (50,0) to (10,0)
                // becomes start (10,0) and end (50,0); a pick from (0,10) to (0,40) becomes start
                // (0,40) and end (0,10).
                if (MathUtility.IsHorizontal(line.EndPoint - line.StartPoint))
                {
                    if (line.StartPoint.X > line.EndPoint.X)
                    {
                        Misc.Swap<Point3d>(ref p1, ref p2);
                    }

                    isHorizontal = true;
                }
                else
                {
                    if (line.StartPoint.Y < line.EndPoint.Y)
                    {
                        Misc.Swap<Point3d>(ref p1, ref p2);
                    }
                }

                // The ordered points are written back onto the line because the representative
                // insert, the crossing search and the side test on segments all read
                // line.StartPoint afterwards.
                line.StartPoint = new Point3d(p1.X, p1.Y, p1.Z);
                line.EndPoint = new Point3d(p2.X, p2.Y, p2.Z);

                CableSymbol baseCableSymbol = null;

                //************************************
                // 代表ケーブル挿入
                //************************************
                {
                    // The representative cable is inserted from the Cable.dwg template at the
                    // normalized start point, with the start-to-end vector as its direction. If
                    // that insert fails, nothing else is placed.
                    CableSymbolInsertExecutor executor = new CableSymbolInsertExecutor(this._pageInfo, true, line.StartPoint, line.EndPoint - line.StartPoint);
                    SymbolInsertExecutor.SymbolInsertResult result = executor.DoInsert(doc, doc.Editor, GetCableBlockReferencePath(), null);

                    if (result.IsOk)
                    {
                        baseCableSymbol = new CableSymbol(result.InsertedSymbolHandle, pageNodeId);
                    }
                    else
                    {
                        return;
                    }
                }

                //***** 挿入位置の取得
                var posList = this.GetSymbolPotisions(doc, line, pageNodeId);
                // Null comes back only when the crossing search threw an exception. An empty
                // result instead skips the loop, and the cable is saved without relays.
                if (posList == null) { return; }

                //************************************
                // ケーブル情報の取得
                //************************************
                using (var tran = doc.TransactionManager.StartTransaction())
                {
                    // The cable's attributes are read once inside the shared transaction.
                    // TERMINALBLOCKNO and TERMINAL stay empty strings when the symbol lacks them,
                    // and only the first match of each is used.
                    baseCableSymbol.AppLoad(tran, doc.Database);

                    // TerminalBlockNo
                    string terminalBlockNo = "";
                    var tbnAtts = baseCableSymbol.GetAttribute(tran, doc.Database, "TERMINALBLOCKNO");
                    if (tbnAtts.Count() > 0)
                    {
                        terminalBlockNo = tbnAtts.ElementAt(0).TextString;
                    }

                    // Terminal
                    string terminal = "";
                    var tAtts = baseCableSymbol.GetAttribute(tran, doc.Database, "TERMINAL");
                    if (tAtts.Count() > 0)
                    {
                        terminal = tAtts.ElementAt(0).TextString;
                    }

                    // 親の工事番号を取得する
                    var projectNode = this._pageInfo.Id.GetParentProjectId().GetObject() as ProjectNode;

                    // 挿入するブロックの大きさを取得する
                    Extents3d blockExt = GetBlockExt(blockPath);

                    // A default Vector3d is the zero vector, so each relay is inserted exactly at
                    // its crossing point.
                    Vector3d offsetVector = default(Vector3d);

                    //************************************
                    // 配置検索でひっかかった分だけ挿入する
                    //************************************
                    foreach (var pos in posList)
                    {
                        Point3d insertPoint = pos + offsetVector;

                        // 中継端子台
                        CableSymbolInsertExecutor relayExecutor = new CableSymbolInsertExecutor(this._pageInfo, false, insertPoint, null);
                        // Each crossing gets the selected relay block at that point with no
                        // direction vector. The crossing order, left to right then top to bottom,
                        // decides which relay receives which terminal value.
                        SymbolInsertExecutor.SymbolInsertResult relayResult = relayExecutor.DoInsert(doc, doc.Editor, blockPath, null);

                        if (relayResult.IsOk)
                        {
                            // 中継端子台
                            PageSymbol relaySymbol = new PageSymbol(relayResult.InsertedSymbolHandle, pageNodeId);
                            relaySymbol.AppLoad(tran, doc.Database);

                            // TAG属性を更新
                            var tagAtts = relaySymbol.GetAttribute(tran, doc.Database, "TAG");
                            // Only the first TAG attribute is set to the cable's terminal block
                            // number and hidden. A relay block without TAG keeps its own values.
                            if (tagAtts.Count() > 0)
                            {
                                var tAtt = tagAtts.First();
                                tAtt.UpgradeOpen();
                                tAtt.TextString = terminalBlockNo;
                                tagAtts.First().Invisible = true;
                            }

                            //************************************
                            // 端子を更新する
                            //************************************
                            // 端子台の端子を更新する
                            var relayTerminalAtts = relaySymbol.GetAttribute(tran, doc.Database, "TERMINAL01");

                            // TERMINAL01 receives the current terminal value and is hidden. A
                            // non-blank value that parses is then replaced by what GetNext(true)
                            // returns, so the next crossing gets that value. If parsing gives
                            // null, or the block has no TERMINAL01, the same value passes on
                            // unchanged.
                            if (relayTerminalAtts.Count() > 0)
                            {
                                var tAtt = relayTerminalAtts.First();
                                tAtt.UpgradeOpen();
                                tAtt.TextString = terminal;
                                relayTerminalAtts.First().Invisible = true;

                                // 端子情報を更新する
                                if (!string.IsNullOrWhiteSpace(terminal))
                                {
                                    DecoratedNumberCounter counter = DecoratedNumberCounter.Parse(terminal);
                                    if (counter != null)
                                    {
                                        terminal = counter.GetNext(true);
                                    }
                                }
                            }

                            // The relay's attribute changes are saved in the shared transaction
                            // before its handle is recorded on the cable.
                            relaySymbol.AppSave(tran, doc.Database);

                            //************************************
                            // 代表情報を更新する
                            //************************************
                            // 代表情報を更新する
                            baseCableSymbol.TerminalHandles.Add(relaySymbol.Handle);

                            // 配置線分を取得する
                            foreach (var seg in relayResult.ModifiedSegments)
                            {
                                var from = seg.GetFromPoint();
                                var to = seg.GetToPoint();

                                // Modified segments are filtered by side. For a horizontal cable,
                                // only segments with both ends below the cable's Y are recorded;
                                // for a vertical cable, only those with both ends right of its X.
                                // Example: for a cable along y = 100, the segment (30,100)-(30,40)
                                // is skipped because its end at y = 100 is not below, while
                                // (30,95)-(30,40) is recorded.
                                if (isHorizontal)
                                {
                                    if (from.Y < line.StartPoint.Y && to.Y < line.StartPoint.Y)
                                    {
                                        baseCableSymbol.SegmentHandles.Add(seg.Handle);
                                    }
                                }
                                else
                                {
                                    if (from.X > line.StartPoint.X && to.X > line.StartPoint.X)
                                    {
                                        baseCableSymbol.SegmentHandles.Add(seg.Handle);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // When any relay insert fails, the representative cable symbol is
                            // deleted and no further relays are placed. The cable save and the
                            // commit below still run.
                            baseCableSymbol.Delete();
                            break;
                        }
                    }

                    // The collected terminal and segment handles reach the cable only through this
                    // save, which comes before the single commit.
                    baseCableSymbol.AppSave(tran, doc.Database);

                    // 確定
                    tran.Commit();
                }

            }
            catch (System.Exception ex)
            {
                // Any exception is logged as fatal and shown to the user by command name; the
                // finally block still runs.
                SystemManager.Instance.LOGGER.Fatal("ケーブル配置", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "ケーブル配置", ex.Message);
            }
            finally
            {
                // The UCS reset is disposed before Exit, on success, early return and exception
                // alike.
                ucsReseter.Dispose();

                this.Exit();
            }
        }

        /// <summary>
        /// Opens the block file in a separate editor and unions the geometric extents of its
        /// entities, leaving out attribute definitions, single-line text and multi-line text. A
        /// missing or empty path, or a block with no remaining entities, gives default Extents3d.
        /// </summary>
        private Extents3d GetBlockExt(string blockFilePath)
        {
            Extents3d ext = default(Extents3d);

            if (string.IsNullOrEmpty(blockFilePath) || !File.Exists(blockFilePath))
            {
                return ext;
            }

            using (DWGFileEditor editor = new DWGFileEditor(blockFilePath))
            {
                editor.Open(false);

                // The flag turns true once the first entity's extents have seeded ext; each later
                // entity widens them through AddExtents.
                bool isFirst = false;

                var blockId = DwgInfoUtils.GetBlockTableRecordId(editor.Db, null, false);
                using (var tran = editor.StartTransaction())
                {
                    var blockRecord = tran.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;

                    foreach (var objId in blockRecord)
                    {
                        // 図形以外の物を除外
                        if (DwgInfoUtils.IsObjectClass(objId, typeof(AttributeDefinition)) ||
                            DwgInfoUtils.IsObjectClass(objId, typeof(DBText)) ||
                            DwgInfoUtils.IsObjectClass(objId, typeof(MText)))
                        {
                            continue;
                        }

                        var ent = tran.GetObject(objId, OpenMode.ForRead) as Entity;

                        // 初回のみ
                        if (!isFirst)
                        {
                            ext = ent.GeometricExtents;
                            isFirst = true;
                        }
                        else
                        {
                            ext.AddExtents(ent.GeometricExtents);
                        }
                    }
                }

            }

            return ext;
        }


        /// <summary>
        /// ケーブルの始点終点を指示
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pageNodeId"></param>
        /// <returns></returns>
        private Line GetCableLine(Valrolio.Quavirel.ApplicationServices.Document doc, long pageNodeId)
        {
            Line line = null;

            // Ortho mode is forced on for both picks and restored in finally, so the user's
            // setting survives cancel, zero-length and exception paths.
            bool isOldOrthoMode = doc.Database.Orthomode;

            doc.Database.Orthomode = true;
            try
            {
                //***** 始点の指示
                Point3d firstCorner = new Point3d();
                {
                    PromptPointOptions ppo = new PromptPointOptions("\n分割線の始点を指示:");
                    ppo.AllowNone = true;

                    PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                    // Any status other than OK, including the empty Enter that AllowNone permits,
                    // ends picking with null.
                    if (ppr.Status != Valrolio.Quavirel.EditorInput.PromptStatus.OK)
                    {
                        return null;
                    }

                    firstCorner = ppr.Value;
                }

                //***** 終点の指示
                Point3d secondCorner = new Point3d();
                {
                    PromptPointOptions ppo = new PromptPointOptions("\n分割線の終点を指示:");
                    ppo.AllowNone = true;
                    // The base point draws a rubber band from the first point while the end point
                    // is picked.
                    ppo.UseBasePoint = true;
                    ppo.BasePoint = firstCorner;

                    PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                    if (ppr.Status != Valrolio.Quavirel.EditorInput.PromptStatus.OK)
                    {
                        return null;
                    }

                    secondCorner = ppr.Value;
                }

                line = new Line(firstCorner, secondCorner);

                // 長さが0はだめ
                if (line.Length < Tolerance.Global.EqualVector)
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                // On an exception the error is logged and shown, and line is returned as it
                // stands. It is null unless the exception came after the line was built.
                SystemManager.Instance.LOGGER.Fatal("ケーブル定義", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "ケーブル定義", ex.Message);
            }
            finally
            {
                doc.Database.Orthomode = isOldOrthoMode;
            }

            return line;
        }

        /// <summary>
        /// ケーブルとの交点を求める
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="line"></param>
        /// <param name="pageNodeId"></param>
        /// <returns></returns>
        private IOrderedEnumerable<Point3d> GetSymbolPotisions(Valrolio.Quavirel.ApplicationServices.Document doc, Line line, long pageNodeId)
        {
            // Returns the crossing points of the cable with existing segments in placement order,
            // or null if any step throws.
            IOrderedEnumerable<Point3d> ret = null;

            try
            {
                if (line == null) { return null; }

                // 既存線分
                var allSegmentIds = IJEPageObjectManager.Instance.GetReactor(doc).GetSegments(true).ToArray();

                List<Point3d> intPoints = new List<Point3d>();

                using (var tran = doc.TransactionManager.StartTransaction())
                {
                    bool isHorizontal = MathUtility.IsHorizontal(line.EndPoint - line.StartPoint);

                    // 線分と交差する物を求める
                    foreach (var segId in allSegmentIds)
                    {
                        Segment seg = new Segment(segId, pageNodeId);
                        if (!seg.AppLoad(tran, doc.Database))
                        {
                            continue;
                        }

                        bool isSegHorizontal = seg.IsHorizontal();

                        // Only segments perpendicular to the cable are tested: a horizontal cable
                        // against non-horizontal segments, a vertical cable against horizontal
                        // ones. Segments that fail to load, or are not Line entities, are skipped.
                        if ((isHorizontal && !isSegHorizontal) || (!isHorizontal && isSegHorizontal))
                        {
                            Line segLine = tran.GetObject(segId, OpenMode.ForRead) as Line;
                            if (segLine == null)
                            {
                                continue;
                            }

                            Point3dCollection points = new Point3dCollection();

                            // ExtendNone means the segment and the cable must actually cross
                            // within their lengths. Only the first intersection point is kept, so
                            // each segment gives at most one relay position.
                            segLine.IntersectWith(line, Valrolio.Quavirel.DatabaseServices.Intersect.ExtendNone, points, IntPtr.Zero, IntPtr.Zero);

                            if (points.Count > 0)
                            {
                                intPoints.Add(points[0]);
                            }
                        }
                    }
                }

                // 納める
                ret = intPoints.OrderBy(p => p.X).ThenBy(p => p.Y * -1);
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("ケーブル定義", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "ケーブル定義", ex.Message);
            }

            // The order is ascending X, then descending Y. Points on a horizontal cable run left
            // to right; points on a vertical cable share X and run top to bottom, matching the
            // normalized start point. Example: (10,50) and (10,80) come out as (10,80), then
            // (10,50).
            return ret;
        }

        public static string GetCableBlockReferencePath()
        {
            // Resolves to Template\DWG\Cable.dwg under the application directory.
            return Path.Combine(SystemManager.Instance.AppDir, "Template\\DWG", "Cable.dwg");
        }

        /// <summary>
        /// Shows the cable attribute dialog and, on OK, writes the primary flag, the changed fields
        /// and the hidden color field back to the symbol. On cancel, nothing is written.
        /// </summary>
        public static SymbolEditStatus ShowFormEditAttributes(Transaction tran, Database db, CableSymbol symbol)
        {
            IList<AttributeField> attributeItems = symbol.GetAllAttributeFields(tran, db);

            string maker = attributeItems.Where(i => i.Tag == "MAKER").Select(i => { return i.TextString; }).FirstOrDefault();
            string typeName = attributeItems.Where(i => i.Tag == "CATALOGNO").Select(i => { return i.TextString; }).FirstOrDefault();

            // ケーブルの色属性を分解する
            AttributeField coreColor = attributeItems.Where(i => i.Tag == "CABLECOLOR").FirstOrDefault();
            // CABLECOLOR is kept out of the dialog's list and added back after OK with IsDisplay
            // false, so it is always written back hidden.
            attributeItems.Remove(coreColor);

            FormEditCableSymbol dlg = new FormEditCableSymbol(attributeItems, symbol);
            // The primary flag travels through the dialog and is copied back to the record only on
            // OK.
            dlg.IsPrimary = symbol.Record.IsPrimary;

            DialogResult result = dlg.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.Info("属性値編集キャンセル、処理中断");
                return SymbolEditStatus.Canceled;
            }

            symbol.Record.IsPrimary = dlg.IsPrimary;

            var modified = dlg.GetModifiedDataItems();

            coreColor.IsDisplay = false;

            // Because the color field is always added here, the cable variant always has at least
            // one field to write.
            modified.Add(coreColor.Tag, coreColor);

            SystemManager.Instance.LOGGER.InfoFormat("属性値編集 : 件数={0}", modified.Count);
            if (0 < modified.Count)
            {
                symbol.SetAttributeFields(tran, db, modified);
            }

            // The symbol is saved after every OK, whether or not any field changed.
            symbol.AppSave(tran, db);

            return SymbolEditStatus.OK;
        }


        /// <summary>
        /// Device variant of the same dialog flow: the primary check, value editing and catalog
        /// link are turned off, and the primary flag is not touched.
        /// </summary>
        public static SymbolEditStatus ShowFormEditAttributes(Transaction tran, Valrolio.Quavirel.DatabaseServices.Database db, DeviceSymbol symbol)
        {
            IList<AttributeField> attributeItems = symbol.GetAllAttributeFields(tran, db);

            string maker = attributeItems.Where(i => i.Tag == "MAKER").Select(i => { return i.TextString; }).FirstOrDefault();
            string typeName = attributeItems.Where(i => i.Tag == "CATALOGNO").Select(i => { return i.TextString; }).FirstOrDefault();

            // ケーブルの色属性を分解する
            AttributeField coreColor = attributeItems.Where(i => i.Tag == "CABLECOLOR").FirstOrDefault();
            attributeItems.Remove(coreColor);

            FormEditCableSymbol dlg = new FormEditCableSymbol(attributeItems, symbol);
            dlg.ShowPrimaryCheck = false;
            dlg.CanEditValue = false;
            dlg.ShowCatalogLink = false;

            DialogResult result = dlg.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.Info("属性値編集キャンセル、処理中断");
                return SymbolEditStatus.Canceled;
            }

            var modified = dlg.GetModifiedDataItems();

            // Here the color field is added back only when the device symbol actually has one, so
            // the modified count can be zero and the write skipped.
            if (coreColor != null)
            {
                coreColor.IsDisplay = false;

                modified.Add(coreColor.Tag, coreColor);
            }

            SystemManager.Instance.LOGGER.InfoFormat("属性値編集 : 件数={0}", modified.Count);
            if (0 < modified.Count)
            {
                symbol.SetAttributeFields(tran, db, modified, false);
            }

            symbol.AppSave(tran, db);

            return SymbolEditStatus.OK;
        }
    }
}
