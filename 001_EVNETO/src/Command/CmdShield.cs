/*
 * Draws a shield around one or more parallel wire segments. The user picks a segment line,
 * optionally adds more parallel ones, then picks an end point, and the command inserts an
 * anonymous block holding two offset lines on either side of the wires. Shield.Style supplies the
 * offset, linetype and linetype scale; it is loaded from the drawing, or entered through a dialog
 * and saved first. While the end point is chosen, a point monitor previews both lines, and every
 * point is snapped onto the centre line between the outermost wires. The finished block reference
 * is tagged through Shield.SaveTo with the handles of the chosen wires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;

namespace EVNETO.Command
{
    class CmdShield : PageCommand
    {
        [CommandMethod("IJE", "Shield", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // Nothing is prompted or written when Init reports failure.
            if(!Init()) return;

            // init
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The page node id is kept until the end, where it is passed into the Shield built for
            // the new block reference.
            long pgId = CurrentPageTransaction.PageNodeId;

            Point3d startPt;

            // load
            Shield.Style shieldStyle = Shield.Style.Load(db);

            // input
            if(null == shieldStyle)
            {
                // With no style stored in this drawing, editing starts from the Style defaults;
                // cancelling the dialog ends the command without saving anything.
                shieldStyle = new Shield.Style();

                if(!Shield.Style.Input(db, shieldStyle)) return;

                Shield.Style.Save(db, shieldStyle);
            }
            else
            {
                // A stored style is not re-edited here; its values are only echoed, and the user
                // can type S at the next prompt to change them.
                List<string> messages = new List<string>();
                messages.Add(string.Empty);
                messages.Add("<現在の設定>");
                messages.Add(string.Format(" [オフセット]:{0}", shieldStyle.Offset));
                messages.Add(" [線種]:" + shieldStyle.LineType);
                messages.Add(string.Format(" [線種尺度]:{0}", shieldStyle.LineScale));
                ed.WriteMessage(string.Join("\n", messages.ToArray()));
            }

            // The Setting keyword reopens the style dialog, after which the loop below asks for
            // the wire again.
            PromptEntityOptions peo = new PromptEntityOptions("\n配線(開始点)を選択または設定(S):");
            peo.Keywords.Add("Setting");

            ObjectId idLine = ObjectId.Null;
            ObjectId idLinetype = ObjectId.Null;

            // Repeats until a Line carrying Segment xdata is picked; any other entity is silently
            // re-prompted, and cancel or any other non-OK status quits the command.
            while(true)
            {
                PromptEntityResult per = ed.GetEntity(peo);

                if(PromptStatus.Keyword == per.Status)
                {
                    // The style is saved only when the dialog returns OK; because shieldStyle is
                    // edited in place, the new values apply to this run straight away.
                    if(Shield.Style.Input(db, shieldStyle)) Shield.Style.Save(db, shieldStyle);
                    continue;
                }
                else if(PromptStatus.OK != per.Status)
                {
                    return;
                }

                idLine = per.ObjectId;
                // The picked point becomes the shield start, later moved onto the wire centre line
                // by FitToCenter.
                startPt = per.PickedPoint;

                using(Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Line line = tr.GetObject(per.ObjectId, OpenMode.ForRead) as Line;

                    // continue leaves the using block, so the read-only transaction is disposed
                    // before the next prompt.
                    if(null == line) continue;

                    if(null == line.GetXDataForApplication(typeof(AppConstants.Segment).Name)) continue;

                    // The highlight marks the chosen wire while the phase question is asked and is
                    // cleared before the end point prompt.
                    line.Highlight();

                    LinetypeTable ltt = tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;

                    // If the stored linetype name is not in the table, idLinetype stays
                    // ObjectId.Null, and that is the value assigned to the new lines' LinetypeId.
                    if(ltt.Has(shieldStyle.LineType))
                    {
                        idLinetype = ltt[shieldStyle.LineType];
                    }
                }

                break;
            }

            // The first entry is the picked wire, so the list is never empty when the orientation
            // is worked out.
            List<ObjectId> lstIdLine = new List<ObjectId>();
            lstIdLine.Add(idLine);

            PromptKeywordOptions pko = new PromptKeywordOptions("複相配線を選択しますか？");
            pko.Keywords.Add("Yes");
            pko.Keywords.Add("No");
            // Only an exact StringResult of Yes opens the extra selection; any other result keeps
            // just the picked wire.
            pko.Keywords.Default = "No";
            pko.AllowNone = true;
            pko.AllowArbitraryInput = false;

            var result = ed.GetKeywords(pko);

            if(result.StringResult == "Yes")
            {
                // The filter limits the selection to Line entities carrying Segment xdata, the
                // same test applied to the first pick.
                var filterList = new List<TypedValue>() {
                    new TypedValue((int)DxfCode.Start, typeof(Line).Name),
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(AppConstants.Segment).Name),
                };

                SelectionFilter filter = new SelectionFilter(filterList.ToArray());
                var selResult = ed.GetSelection(filter);
                bool warningParallel = false;

                if(PromptStatus.OK == selResult.Status)
                {
                    using(new UCSReseter(ed))
                    using(Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        Line _line = tr.GetObject(idLine, OpenMode.ForRead) as Line;
                        var vecLine = _line.EndPoint - _line.StartPoint;

                        foreach(var id in selResult.Value.GetObjectIds())
                        {
                            // The first wire may appear in the selection set again; skipping it
                            // keeps it from being listed twice.
                            if(id == idLine) continue;

                            Line line = tr.GetObject(id, OpenMode.ForRead) as Line;

                            // IsParallelTo accepts both equal and opposite directions, so wires
                            // drawn either way round are kept.
                            if(vecLine.IsParallelTo(line.EndPoint - line.StartPoint))
                            {
                                lstIdLine.Add(id);
                            }
                            else
                            {
                                // Non-parallel wires are left out of lstIdLine; a single message
                                // after the loop reports that some were ignored.
                                warningParallel = true;
                            }
                        }
                    }

                    if(warningParallel)
                    {
                        ed.WriteMessage("\n平行ではない配線は無視されます。");
                    }
                }
            }

            using(new UCSReseter(ed))
            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                List<Line> lstLine = lstIdLine
                    .Select(id => tr.GetObject(id, OpenMode.ForRead))
                    .OfType<Line>()
                    .ToList();

                lstLine.ForEach(l => { l.Unhighlight(); });

                Vector3d lineVec = Vector3d.XAxis;
                double smallerCoord = 0, largerCoord = 0;
                bool isVert = false;

                // Every wire must agree on orientation: all vertical makes X the cross coordinate,
                // and all horizontal makes Y the cross coordinate. Mixed or diagonal wires fall
                // through with both bounds at 0, so centerCoord is 0 and FitToCenter moves points
                // onto Y = 0.
                if(lstLine.All(l => IsVertical(l)))
                {
                    lineVec = Vector3d.YAxis;
                    isVert = true;
                    // smallerCoord holds the maximum and largerCoord the minimum cross coordinate;
                    // the offset formulas below depend on this assignment.
                    smallerCoord = lstLine.Max(l => l.StartPoint.X);
                    largerCoord = lstLine.Min(l => l.StartPoint.X);
                }
                else if(lstLine.All(l => IsHorizontal(l)))
                {
                    lineVec = Vector3d.XAxis;
                    isVert = false;
                    smallerCoord = lstLine.Max(l => l.StartPoint.Y);
                    largerCoord = lstLine.Min(l => l.StartPoint.Y);
                }

                // Example: horizontal wires at Y = 10 and Y = 4 give smallerCoord 10, largerCoord
                // 4 and centerCoord 7.
                double centerCoord = (smallerCoord + largerCoord) / 2;

                // Snaps a point onto the centre line by replacing only its cross coordinate,
                // keeping its position along the wires.
                Func<Point3d, Point3d> FitToCenter = (p) => {
                    var ret = new Point3d(p.X, p.Y, p.Z);

                    if(isVert)
                    {
                        ret = new Point3d(centerCoord, ret.Y, ret.Z);
                    }
                    else
                    {
                        ret = new Point3d(ret.X, centerCoord, ret.Z);
                    }

                    return ret;
                };

                startPt = FitToCenter(startPt);

                // The two unit normals point to opposite sides of the wire direction.
                Vector3d offsetVec1 = lineVec.GetNormal().RotateBy(Math.PI / 2, Vector3d.ZAxis);
                Vector3d offsetVec2 = lineVec.GetNormal().RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                // Each length is Offset plus half the spread, so each shield line clears the
                // outermost wire by Offset. With the example above and Offset 2.5, both lengths
                // are 5.5, which puts the lines at Y = 12.5 and Y = 1.5.
                offsetVec1 = offsetVec1 * (shieldStyle.Offset + smallerCoord - centerCoord);
                offsetVec2 = offsetVec2 * (shieldStyle.Offset + centerCoord - largerCoord);

                // Builds one shield line from startPt along lVec, shifted by oVec, with the
                // style's linetype and scale.
                Func<Vector3d, Vector3d, Line> CreateOffsetLine = (lVec, oVec) => {
                    return new Line(startPt + oVec, startPt + lVec + oVec) {
                        LinetypeId = idLinetype,
                        LinetypeScale = shieldStyle.LineScale,
                    };
                };

                // Preview for the end point prompt: the cursor is snapped to the centre line, and
                // two temporary lines are drawn and then disposed, since they are never added to
                // the database.
                PointMonitorEventHandler pointMonitor = (sender, e) => {
                    Point3d pos = e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint;
                    pos = FitToCenter(pos);

                    e.Context.DrawContext.SubEntityTraits.Color = 7;

                    using(Line l1 = CreateOffsetLine(pos - startPt, offsetVec1),
                        l2 = CreateOffsetLine(pos - startPt, offsetVec2))
                    {
                        e.Context.DrawContext.Geometry.Draw(l1);
                        e.Context.DrawContext.Geometry.Draw(l2);
                    }
                };

                // 終点を選択
                Point3d endPt;

                // The handler has to be detached on every exit, including cancel, which is why
                // removal sits in the finally block.
                ed.PointMonitor += pointMonitor;

                try
                {
                    while(true)
                    {
                        PromptPointResult ppr = ed.GetPoint("終了点を選択");

                        // Cancelling returns without a commit, so the disposed transaction creates
                        // nothing.
                        if(PromptStatus.OK != ppr.Status) return;

                        endPt = FitToCenter(ppr.Value);

                        // After snapping, a point level with the start would give a zero-length
                        // shield, so it is refused and the prompt repeats.
                        if(MathUtility.IsEqualPoint3d(endPt, startPt))
                        {
                            ed.WriteMessage("長さを0にすることはできません。");
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    ed.PointMonitor -= pointMonitor;
                }

                // create lines
                BlockTable blkTbl = tr.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;

                // The name *U requests an anonymous block, so each shield gets its own block
                // definition.
                BlockTableRecord blkRec = new BlockTableRecord() { Name = "*U" };
                ObjectId idBlk = blkTbl.Add(blkRec);
                tr.AddNewlyCreatedDBObject(blkRec, true);

                var l_1 = CreateOffsetLine(endPt - startPt, offsetVec1);
                var l_2 = CreateOffsetLine(endPt - startPt, offsetVec2);

                // The lines are built in world coordinates and shifted by minus startPt, so the
                // definition sits at its origin and the reference inserted at startPt puts them
                // back in place.
                var mat = Matrix3d.Displacement(Point3d.Origin - startPt);
                Action<Line> AddLineToBlk = (l) =>{
                    l.TransformBy(mat);
                    blkRec.AppendEntity(l);
                    tr.AddNewlyCreatedDBObject(l, true);
                };

                AddLineToBlk.Invoke(l_1);
                AddLineToBlk.Invoke(l_2);

                // create blkInstance
                BlockReference blkRef = new BlockReference(startPt, idBlk);
                BlockTableRecord tblRec = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                ObjectId idRef = tblRec.AppendEntity(blkRef);
                tr.AddNewlyCreatedDBObject(blkRef, true);

                // associate
                Shield shield = new Shield(idRef, pgId, lstIdLine.Select(id => id.Handle.ToString()));
                // SaveTo writes the wire handles as xdata on the new reference; the outer commit
                // then writes the block, lines and reference together.
                shield.SaveTo(idRef);
                tr.Commit();
            }
        }

        /// <summary>
        /// A line counts as vertical when its end X coordinates pass MathUtility.IsEqualReal with
        /// 0.0001; a null line is neither vertical nor horizontal.
        /// </summary>
        private bool IsVertical(Line line)
        {
            if(null == line) return false;

            return MathUtility.IsEqualReal(line.StartPoint.X, line.EndPoint.X, 0.0001);
        }

        private bool IsHorizontal(Line line)
        {
            if(null == line) return false;

            return MathUtility.IsEqualReal(line.StartPoint.Y, line.EndPoint.Y, 0.0001);
        }
    }
}
