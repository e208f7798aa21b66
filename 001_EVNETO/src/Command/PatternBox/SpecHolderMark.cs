using System.Collections.Generic;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Command.PatternBox
{
    /// <summary>
    /// 절단기용 패턴함 위치 표시 클래스
    /// </summary>
    public class SpecHolderMark
    {
        /// <summary>
        /// 도면 개체
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// COMBOBOX에서 선택하였는지 여부
        /// </summary>
        public bool Clicked { get; set; }

        /// <summary>
        /// 패턴함 위치 
        /// </summary>
        public Dictionary<ObjectId, KeyValuePair<long, Point3d>> Positions { get; set; }

        /// <summary>
        /// 마우스 위치 체크를 위한 범위 
        /// </summary>
        public Extents3d HitRange { get; set; }

        /// <summary>
        /// Starts with no document, unclicked, with an empty position table and an empty hit range.
        /// </summary>
        public SpecHolderMark()
        {
            Document = null;
            Clicked = false;
            Positions = new Dictionary<ObjectId, KeyValuePair<long, Point3d>>();
            HitRange = new Extents3d();
        }
        /// <summary>
        /// The position table and hit range always start empty, so no box labels exist until
        /// positions are added.
        /// </summary>
        public SpecHolderMark(Document document, bool clicked = false)
        {
            Document = document;
            Clicked = clicked;
            Positions = new Dictionary<ObjectId, KeyValuePair<long, Point3d>>();
            HitRange = new Extents3d();
        }
    }
}
