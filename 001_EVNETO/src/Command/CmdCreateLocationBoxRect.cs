/*
 * Lets the user drag a rectangle by two opposite corners and turns it into the four corner points
 * of a new location box. The callback given to InnerOnCommand fills aryPoints and returns true,
 * and then the base class runs CreateLocation on those points. If the rectangle crosses an
 * existing box, a message is shown and the corner is asked for again. The start point is kept.
 * Cancelling or pressing Enter at either prompt returns false, and nothing is created.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Colors;

namespace EVNETO.Command
{
    public class CmdCreateLocationBoxRect : EVNETO.Command.CmdLocationBase
    {
        [CommandMethod("IJE", "CreateLocationBoxRect", CommandFlags.Modal)]
        public override void OnCommand()
        {
            InnerOnCommand(() =>
            {
                bool ret = true;
                // This stays set between loop passes, so after a rejected rectangle only the
                // corner is asked for again.
                Point3d? startPt = null;
                while (true)
                {
                    // 始点入力
                    if (!startPt.HasValue)
                    {
                        PromptPointOptions startOpt = new PromptPointOptions("\n始点:")
                        {
                            AllowNone = true,
                        };
                        PromptPointResult startRes = ed.GetPoint(startOpt);
                        // AllowNone makes Enter return a non-OK status, so it ends the command
                        // just as Escape does.
                        if (startRes.Status != PromptStatus.OK)
                        {
                            ret = false;
                            break;
                        }
                        startPt = startRes.Value;
                    }

                    // 終点入力
                    PromptCornerOptions cornerOpt = new PromptCornerOptions("\nコーナー:", startPt.Value)
                    {
                        AllowNone = true,
                    };
                    PromptPointResult cornerRes = ed.GetCorner(cornerOpt);
                    if (cornerRes.Status != PromptStatus.OK)
                    {
                        ret = false;
                        break;
                    }

                    // 境界点取得
                    Extents3d boundingBox = new Extents3d(startPt.Value, startPt.Value);
                    // Extents3d sorts the two picks. Start (10,5) with corner (2,8) gives Min
                    // (2,5) and Max (10,8).
                    boundingBox.AddPoint(cornerRes.Value);
                    // The list is cleared on every pass, so a rejected rectangle leaves no points
                    // behind.
                    aryPoints.Clear();
                    aryPoints.Add(boundingBox.MinPoint);
                    // The corners go in order around the box: (2,5), (10,5), (10,8), (2,8). The
                    // two built corners get Z = 0.
                    aryPoints.Add(new Point3d(boundingBox.MaxPoint.X, boundingBox.MinPoint.Y, 0.0));
                    aryPoints.Add(boundingBox.MaxPoint);
                    aryPoints.Add(new Point3d(boundingBox.MinPoint.X, boundingBox.MaxPoint.Y, 0.0));

                    if (IntersectWithLocationBox(aryPoints))
                    {
                        ed.WriteMessage("\n他のロケーションBOXと交差しないように作成してください。");
                        // Loops back with startPt still set.
                        continue;
                    }
                    else { break; }
                }
                // False skips CreateLocation in the base class.
                return ret;
            });
        }
    }
}
