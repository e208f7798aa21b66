/*
 * Keeps one SpecHolderMark per open document and fills its Positions from drawing groups tagged
 * with PatternBox XData. Each entry maps a group id to a pattern box id and to the position of the
 * group's base-point DBPoint. AddSpecHolderMark must run for a document first; until then the
 * other per-document methods do nothing or return false or 0. During point monitoring,
 * DrawSpecHolderName draws a "▼name" label at each position and records the label's extents in
 * _hitRanges. HitSpecHolderMarkPosition then tests the cursor against those extents and keeps the
 * matching entry in HitPatternBox, so a box cannot be hit until its label has been drawn at least
 * once.
 */
using EVNETO.Common;
using EVNETO.Common.Utility;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using FillType = Valrolio.Quavirel.GraphicsInterface.FillType;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command.PatternBox
{
    /// <summary>
    /// 절단기용 위치 표시 매니저
    /// </summary>
    public class SpecHolderMarkManager
    {
        #region Constants
        /// <summary>
        /// APP_PATTERNBOX marks a pattern box group, and APP_BASEPOINT marks the DBPoint inside
        /// that group whose position becomes the label anchor and the recorded base point.
        /// </summary>
        public static readonly string APP_PATTERNBOX = "PatternBox";
        public static readonly string APP_PATTERNBOX_MEMBER = "PatternBoxMember";
        public static readonly string APP_PATTERNBOX_FRAME = "PatternBoxFrame";
        public static readonly string APP_KEYSYMBOL = "KeySymbol";
        public static readonly string APP_BASEPOINT = "BasePoint";

        public static readonly string TEXTSTYLE = "Standard";
        /// <summary>
        /// Layer of the hidden base point; layer 0, as CmdPatternBox places it.
        /// </summary>
        public static readonly string LAYER = "0";
        #endregion

        #region Fields
        protected ObjectId _textStyleId = ObjectId.Null;

        /// <summary>
        /// Hit range of each drawn label, keyed by its pattern box group.
        /// </summary>
        private readonly Dictionary<ObjectId, Extents3d> _hitRanges = new Dictionary<ObjectId, Extents3d>();
        #endregion

        /// <summary>
        /// 절단기용 위치 표시 클래스 리스트
        /// </summary>
        public List<SpecHolderMark> SpecHolderMarks { get; set; }

        /// <summary>
        /// Holds the entry found by the last HitSpecHolderMarkPosition call, or the default pair
        /// after a miss, so callers must check the key before using it.
        /// </summary>
        public KeyValuePair<ObjectId, KeyValuePair<long, Point3d>> HitPatternBox { get; set; }

        /// <summary>
        /// 생성자
        /// </summary>
        public SpecHolderMarkManager()
        {
            SpecHolderMarks = new List<SpecHolderMark>();
            // Starts as the default pair, so a read before any hit test sees an empty key rather
            // than a stale box.
            HitPatternBox = new KeyValuePair<ObjectId, KeyValuePair<long, Point3d>>();
        }

        /// <summary>
        /// 절단기용 위치 표시 클래스 얻기
        /// </summary>
        /// <param name="acDoc"></param>
        /// <returns></returns>
        public SpecHolderMark GetSpecHolderMark(Document acDoc)
        {
            // Linear search that returns the first mark whose Document equals acDoc.
            // AddSpecHolderMark never adds a second mark for the same document, so there is at
            // most one match.
            foreach (var patternBoxMark in SpecHolderMarks)
            {
                if (patternBoxMark.Document.Equals(acDoc))
                {
                    return patternBoxMark;
                }
            }
            return null;
        }

        /// <summary>
        /// 절단기용 위치 표시 클래스 추가
        /// </summary>
        /// <param name="acDoc"></param>
        public void AddSpecHolderMark(Document acDoc)
        {
            // Adding only when no mark exists keeps lookups unambiguous, and a repeated call keeps
            // the existing Positions and Clicked state.
            if (GetSpecHolderMark(acDoc) == null)
                SpecHolderMarks.Add(new SpecHolderMark(acDoc, false));
        }

        /// <summary>
        /// 절단기용 위치 표시 클래스 제거
        /// </summary>
        /// <param name="acDoc"></param>
        public void RemoveSpecHolderMark(Document acDoc)
        {
            foreach (var patternBoxMark in SpecHolderMarks)
            {
                if (patternBoxMark.Document.Equals(acDoc))
                {
                    // Removing inside the foreach works only because the return follows at once;
                    // continuing the enumeration after Remove would throw
                    // InvalidOperationException.
                    SpecHolderMarks.Remove(patternBoxMark);
                    return;
                }
            }
        }

        /// <summary>
        /// 절단기용 위치 표시 체크
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="clicked"></param>
        public void SetSpecHolderMarkClicked(Document acDoc, bool clicked)
        {
            var patternBoxMark = GetSpecHolderMark(acDoc);
            if (patternBoxMark != null)
            {
                patternBoxMark.Clicked = clicked;
            }
        }

        /// <summary>
        /// 체크 가져오기
        /// </summary>
        /// <param name="acDoc"></param>
        /// <returns></returns>
        public bool GetSpecHolderMarkClicked(Document acDoc)
        {
            var patternBoxMark = GetSpecHolderMark(acDoc);
            // A document with no mark reads as not clicked.
            return patternBoxMark != null && patternBoxMark.Clicked;
        }

        /// <summary>
        /// 절단기용 위치 개수 반환
        /// </summary>
        /// <param name="acDoc"></param>
        /// <returns></returns>
        public int GetSpecHolderMarkPositionCount(Document acDoc)
        {
            var patternBoxMark = GetSpecHolderMark(acDoc);
            if (patternBoxMark != null)
            {
                return patternBoxMark.Positions.Count;
            }
            // An unknown document also yields 0, which callers cannot tell apart from a document
            // that has no positions.
            return 0;
        }

        /// <summary>
        /// 절단기 표시 범위 내에 있는지 확인
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public bool HitSpecHolderMarkPosition(Document acDoc, Point3d point)
        {
            var patternBoxMark = GetSpecHolderMark(acDoc);
            if (patternBoxMark != null)
            {
                foreach (var pair in patternBoxMark.Positions)
                {
                    // Each box is tested against the range of its own drawn label. With no
                    // positions the loop never runs and the result is false.
                    Extents3d range;
                    // Bounds are inclusive and Z is ignored. For example, with label extents
                    // (10,10)-(40,14), the point (25,12) hits and (25,15) misses. If labels
                    // overlap, the first matching entry in dictionary order wins. Groups with no
                    // drawn label have no range and are skipped.
                    if (_hitRanges.TryGetValue(pair.Key, out range) &&
                        point.X >= range.MinPoint.X &&
                        point.X <= range.MaxPoint.X &&
                        point.Y >= range.MinPoint.Y &&
                        point.Y <= range.MaxPoint.Y)
                    {
                        HitPatternBox = pair;
                        return true;
                    }
                }
            }

            // Any miss, including an unknown document, clears HitPatternBox so an earlier hit is
            // not reused.
            HitPatternBox = new KeyValuePair<ObjectId, KeyValuePair<long, Point3d>>();
            return false;
        }

        /// <summary>
        /// 절단기용 위치 표시데이터 추가
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="groupMemberId"></param>
        public void AddSpecHolderMarkPosition(Document acDoc, ObjectId groupMemberId)
        {
            var patternBoxMark = GetSpecHolderMark(acDoc);
            if (patternBoxMark != null)
            {
                // These sentinel values are stored only when the lookup returns true, so -1 never
                // reaches Positions.
                ObjectId groupId = ObjectId.Null;
                long patternBoxId = -1;
                Point3d basePoint = new Point3d();
                if (GetSpecHolderGroupData(acDoc, groupMemberId, ref groupId, ref patternBoxId, ref basePoint))
                {
                    // The first record for a group wins, so a later call with another member of
                    // the same group does not overwrite it.
                    if (!patternBoxMark.Positions.ContainsKey(groupId))
                        patternBoxMark.Positions.Add(groupId, new KeyValuePair<long, Point3d>(patternBoxId, basePoint));
                }
            }
        }

        /// <summary>
        /// 절단기용 위치 표시 데이터 초기화
        /// </summary>
        /// <param name="acDoc"></param>
        public void ClearSpecHolderMarkPosition(Document acDoc)
        {
            var patternBoxMark = GetSpecHolderMark(acDoc);
            if (patternBoxMark != null)
            {
                patternBoxMark.Positions.Clear();
            }
        }

        /// <summary>
        /// 도면요소의 패턴함 정보 반환
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="groupMemberId"></param>
        /// <param name="groupId"></param>
        /// <param name="basePoint"></param>
        /// <returns></returns>
        public bool GetSpecHolderGroupData(Document acDoc, ObjectId groupMemberId, ref ObjectId groupId, ref long patternBoxId, ref Point3d basePoint)
        {
            // Stays false unless a base-point DBPoint is found in a tagged group that contains the
            // member.
            bool result = false;

            using (Transaction trans = acDoc.TransactionManager.StartTransaction())
            {
                DBDictionary groupDictionary = trans.GetObject(acDoc.Database.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                // Scans every group in the drawing. The outer loop keeps going after a match, so
                // if the member lies in several tagged groups, the last one enumerated supplies
                // the output values.
                foreach (DBDictionaryEntry dictionaryEntry in groupDictionary)
                {
                    Group group = (Group)trans.GetObject(dictionaryEntry.Value, OpenMode.ForRead);
                    if (XDataUtility.HasXData(group, EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX))
                    {
                        var idMemberIds = group.GetAllEntityIds().ToList();
                        if (idMemberIds.Contains(groupMemberId))
                        {
                            var resultBuffer = XDataUtility.GetXData(group, EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX);
                            var patternBoxName = "";

                            // The type of the second XData value decides how the name is read. A
                            // string carries the name itself; the group is then upgraded for write
                            // and its XData is rewritten in the form CreateGroupXData builds from
                            // that name.
                            if (resultBuffer.AsArray()[1].TypeCode == (short)DxfCode.ExtendedDataAsciiString)
                            {
                                //02.24 초기버전 귀속시키기
                                group.UpgradeOpen();
                                patternBoxName = XDataUtility.GetXDataValue(resultBuffer.AsArray()[1], "");
                                var newResBuf = CmdPatternBox.CreateGroupXData(patternBoxName);
                                XDataUtility.SetXData(group, newResBuf);
                            }
                            else
                            {
                                // Otherwise the value is read as a numeric id, with 0 as the
                                // fallback, and resolved through SpecHolderManager. A group whose
                                // id resolves to nothing is skipped.
                                var name = IJEApp.ExtendApplication.SpecHolderManager[(long)XDataUtility.GetXDataValue(resultBuffer.AsArray()[1], 0)];
                                if (name == null)
                                {
                                    continue;
                                }

                                patternBoxName = name.PatternBoxName;
                            }

                            foreach (var idGroupMember in idMemberIds)
                            {
                                // Only members of a group already known to contain groupMemberId
                                // are opened, which is where the base point is searched.
                                var dbObject = trans.GetObject(idGroupMember, OpenMode.ForRead, false, true);
                                if (dbObject is DBPoint && XDataUtility.HasXData(dbObject, SpecHolderMarkManager.APP_BASEPOINT))
                                {
                                    DBPoint dbPoint = dbObject as DBPoint;
                                    groupId = group.ObjectId;
                                    // The id is always looked up again from the name, so groups in
                                    // string form and in numeric form both give an id from
                                    // SpecHolderManager.
                                    patternBoxId = IJEApp.ExtendApplication.SpecHolderManager.GetPatternBoxId(patternBoxName);
                                    basePoint = dbPoint.Position;
                                    result = true;
                                    // The first tagged DBPoint ends the member scan for this
                                    // group.
                                    break;
                                }
                            }
                        }
                    }
                }
                // Committing keeps the XData rewrite from the string branch; the reads alone would
                // not need it.
                trans.Commit();
            }

            return result;
        }


        /// <summary>
        /// 절단기 그룹 ID 목록 반환
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public List<ObjectId> GetPatternBoxGroupIds(Database db)
        {
            List<ObjectId> groupIds = new List<ObjectId>();
            // A null database gives an empty list instead of a failure.
            if (db == null)
            {
                return groupIds;
            }

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                DBDictionary groupDictionary = trans.GetObject(db.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry dictionaryEntry in groupDictionary)
                {
                    Group group = (Group)trans.GetObject(dictionaryEntry.Value, OpenMode.ForRead);
                    if (XDataUtility.HasXData(group, EVNETO.Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX))
                    {
                        groupIds.Add(group.ObjectId);
                    }
                }
            }
            return groupIds;
        }

        /// <summary>
        /// 그룹 구성요소 ID 목록 반환
        /// </summary>
        /// <param name="idGroup"></param>
        /// <returns></returns>
        public List<ObjectId> GetGroupMemberIds(ObjectId idGroup)
        {
            List<ObjectId> groupMemberIds = new List<ObjectId>();

            // An invalid id, or one with no database, returns an empty list before any transaction
            // starts.
            if (!idGroup.IsValid || idGroup.Database == null)
            {
                return groupMemberIds;
            }

            using (Transaction trans = idGroup.Database.TransactionManager.StartTransaction())
            {
                // The "as" cast means an id of an object that is not a group also gives an empty
                // list.
                Group group = trans.GetObject(idGroup, OpenMode.ForRead) as Group;

                if (group != null)
                {
                    groupMemberIds.AddRange(group.GetAllEntityIds());
                }
            }
            return groupMemberIds;
        }

        /// <summary>
        /// 도면에 절단기 이름 보이기
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="e"></param>
        public void DrawSpecHolderName(Document acDoc, PointMonitorEventArgs e)
        {
            // Without a mark for this document, nothing is drawn and no hit ranges change.
            var patternBoxMark = GetSpecHolderMark(acDoc);
            if (patternBoxMark == null)
                return;

            foreach (var pair in patternBoxMark.Positions)
            {
                // Boxes whose id the manager cannot resolve are neither drawn nor given a hit
                // range, so they can never be hit.
                var patternBox = IJEApp.ExtendApplication.SpecHolderManager[pair.Value.Key];
                if (patternBox != null)
                {
                    var point = pair.Value.Value;
                    var text = "▼" + patternBox.PatternBoxName;

                    Point2d px = e.Context.DrawContext.Viewport.GetNumPixelsInUnitSquare(point);
                    e.Context.DrawContext.SubEntityTraits.Color = 2;
                    e.Context.DrawContext.SubEntityTraits.FillType = FillType.FillAlways;
                    // Dividing by pixels per drawing unit keeps the text about 15 pixels tall at
                    // any zoom. For example, at 3 pixels per unit the height is 5 units, which
                    // still shows as 15 pixels.
                    double height = 15 / px.X;
                    e.Context.DrawContext.Geometry.Text(point, Vector3d.ZAxis, Vector3d.XAxis, height, 1, 0, text);

                    // The DBText is never added to the database; it exists only to measure the
                    // label's extents and is disposed right after. Its height of 1.2 times the
                    // drawn height pads the hit box.
                    using (DBText dbText = new DBText())
                    {
                        dbText.Position = point;
                        dbText.Height = height * 1.2;
                        dbText.TextString = text;

                        // HitRange on the mark keeps only the last label drawn, while _hitRanges
                        // keeps one range per group and is what hit testing reads. Entries stay in
                        // _hitRanges after positions are cleared, but only groups in the current
                        // Positions are ever tested.
                        patternBoxMark.HitRange = dbText.GeometricExtents;
                        _hitRanges[pair.Key] = dbText.GeometricExtents;
                    }
                }
            }
        }
    }
}
