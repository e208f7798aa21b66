/*
 * Traces connected wire records outward from one picked segment. The TraceSegment command prompts
 * until the pick resolves to a Segment on the current page. It then builds a SegmentTracer from
 * that Segment and its ObjectId and calls TraceTo. TraceTo loads every wire record from the
 * project's SQLite database and finds the one matching the start segment by page id and handle.
 * From there it grows lists of wires whose end points coincide, starting a new list at each
 * branch, and IsConnectFrom and IsConnectTo decide which records meet by comparing their end
 * points on the same page.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.PageObject
{
    public class SegmentTracer
    {
        /// <summary>
        /// Both fields are set once by the constructor; TraceTo reads the id's Database to find the
        /// project files, and the segment's PageNodeId and Handle to find its wire record.
        /// </summary>
        ObjectId _startSegmentId = ObjectId.Null;
        Segment _startSegment = null;

        [CommandMethod("TraceSegment")]
        public static void TestCommand()
        {
            //起点となる線を選択
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Valrolio.Quavirel.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            long curPageNodeId = ProjectUtility.GetPageNodeId(doc);
            if (curPageNodeId < 0) return;
            ObjectId selObjID;
            Segment selSeg = null;
            // Loops until a pick resolves to a Segment; only Cancel ends the command early, while
            // any other status or a pick of a non-Segment object prompts again.
            while (true)
            {
                var per = ed.GetEntity("Select Segment:");
                if (per.Status == PromptStatus.Cancel)
                {
                    return;
                }
                if (per.Status == PromptStatus.OK)
                {
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        PageObjectFactory obFactory = new PageObjectFactory(trans, db, curPageNodeId);
                        selSeg = obFactory.GetSymbol<Segment>(per.ObjectId);
                        if (selSeg != null)
                        {
                            selObjID = per.ObjectId;
                            break;
                        }
                    }
                }
            }

            if (selObjID.IsValid)
            {
                SegmentTracer st = new SegmentTracer(selObjID, selSeg);
                st.TraceTo();
            }
        }

        public SegmentTracer(ObjectId idSegment, Segment seg)
        {
            _startSegmentId = idSegment;
            _startSegment = seg;
        }

        public void TraceTo()
        {
            //接続対象を収集（結科記号・線）
            string dwgPath = ProjectUtility.GetDWGOwnerProject(_startSegmentId.Database);
            string path = ProjectUtility.GetProjectDBPath(dwgPath);
            var lstPageId = ProjectUtility.GetPageNodeIds(path);
            //トレース対象の結科記号線をリストアップ
            var lstWires = new List<WireInfoRecord>();
            //SQLite からの配線情報取得
            using (DBConnection dbConn = new DBConnection(path, true))
            {
                // Every "INNER" in the shared query text becomes "LEFT", so in the SQL a row with
                // no match on a joined side is kept with nulls instead of being dropped.
                var tbl = dbConn.Execute(WireInfoRecord.QueryWireInfo.Replace("INNER", "LEFT"));
                lstWires.AddRange(tbl.AsEnumerable()
                    .Select(r => new WireInfoRecord(r)));
            }
            //開始セグメント取得
            WireInfoRecord startWire = lstWires.FirstOrDefault(w =>
               w.PageNodeId == _startSegment.PageNodeId && w.Handle == _startSegment.Handle);
            if (startWire == null) return;
            // Taking the start record out of the pool keeps it from being found again as a
            // neighbour of its own successors.
            lstWires.Remove(startWire);

            //分岐検索
            List<WireInfoRecord> curNodes = new List<WireInfoRecord>();
            WireInfoRecord curWire = startWire;
            curNodes.Add(startWire);
            // Each inner list is one path that begins at the start wire; new paths are appended
            // here and taken later, in order, through traceIndex.
            List<List<WireInfoRecord>> nodesTrace = new List<List<WireInfoRecord>>();
            nodesTrace.Add(curNodes);
            int traceIndex = 0;
            while (lstWires.Any())
            {
                // The index only grows, so each path is extended in exactly one outer pass.
                curNodes = nodesTrace[traceIndex++];
                bool isContinue = true;
                while (isContinue)
                {
                    curWire = curNodes.Last();
                    // A wire drawn toward the previous wire is followed from its start side.
                    bool isReversed = curNodes.Count > 1 && IsConnectTo(curWire, curNodes[curNodes.Count - 2]);
                    // Finds wires touching the current path's last wire at its open side.
                    List<WireInfoRecord> toWires = lstWires.Where(w => isReversed ? IsConnectFrom(curWire, w) : IsConnectTo(curWire, w)).ToList();
                    if (!toWires.Any())
                    {
                        isContinue = false;
                        continue;
                    }
                    // Matched wires leave the pool at once, so a wire joins at most one path even
                    // where several paths reach it.
                    lstWires.RemoveAll(w => toWires.Contains(w));
                    // This snapshot of the path before the step lets each branch copy the shared
                    // prefix without the first match. Example: a path [A,B] whose open end touches
                    // C and D becomes [A,B,C] and keeps extending, while [A,B,D] is queued for a
                    // later outer pass.
                    var cn = new List<WireInfoRecord>(curNodes);
                    for (int i = 0; i < toWires.Count(); i++)
                    {
                        var x = toWires.ElementAt(i);
                        if (i == 0)
                        {
                            curNodes.Add(x);
                            continue;
                        }
                        List<WireInfoRecord> lstN = new List<WireInfoRecord>(cn);
                        lstN.Add(x);
                        nodesTrace.Add(lstN);
                    }
                }
                // No path is left to extend, so the trace stops.
                if (nodesTrace.Last() == curNodes)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// curのスタート側に接続しているかチェック
        /// </summary>
        /// <param name="cur"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public static bool IsConnectFrom(WireInfoRecord cur, WireInfoRecord w)
        {
            if(cur == null || w == null)
                return false;
            if (cur.PageNodeId != w.PageNodeId)
                return false;
            // Only cur's start point is tested, against either end of w, so w counts as attached
            // whichever way it was drawn; a w without ToPoint is matched on FromPoint alone.
            if (MathUtility.IsEqualPoint3d(cur.FromPoint, w.FromPoint))
                return true;
            if(w.ToPoint.HasValue)
            {
                if (MathUtility.IsEqualPoint3d(cur.FromPoint, w.ToPoint.Value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// curのエンド側に接続しているかチェック
        /// </summary>
        /// <param name="cur"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public static bool IsConnectTo(WireInfoRecord cur, WireInfoRecord w)
        {
            if (cur == null || w == null)
                return false;
            if (cur.PageNodeId != w.PageNodeId)
                return false;
            // A cur with no ToPoint has no end side, so nothing connects to it here.
            if (!cur.ToPoint.HasValue)
                return false;
            // cur's end point is compared with both ends of w, mirroring IsConnectFrom for the
            // other end of cur.
            if (MathUtility.IsEqualPoint3d(cur.ToPoint.Value, w.FromPoint))
                return true;
            if (w.ToPoint.HasValue)
            {
                if (MathUtility.IsEqualPoint3d(cur.ToPoint.Value, w.ToPoint.Value))
                    return true;
            }

            return false;
        }
    }
}
