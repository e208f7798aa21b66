using EVNETO.Common.Utility;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;

namespace EVNETO.Common.Attribute
{
    /// <summary>
    /// 속성생성기
    /// 
    /// 객체에 다수의 속성을 입력해야 할 경우에 사용하고, 
    /// 함수와 같이 동작합니다. 입력하고자 하는 데이터를 던져주면,
    /// 데이터타입별 속성을 생성하고, 배치 이벤트를 호출해 어떤 좌표에 만들 것인지
    /// 정할 수 있습니다. 예를들어 함수에서 주는 값이 Case라면, 어디에 설치할 것인지
    /// 배치시키면 됩니다. 
    /// 
    /// </summary>
    public class AttributeFactory
    {
        /// <summary>
        /// 생성자
        /// </summary>
        public AttributeFactory()
        {
            // Refilled by each CreateAttributes call with the ids of definitions created or
            // updated by that call; erased ones are not included.
            this.ObjectIds = new List<ObjectId>();
        }

        /// <summary>
        /// 도면내의 Attribute 리스트를 조회한다
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public Dictionary<string, AttributeField> GetExistAttributesInDwg(
            Database db, Transaction tr)
        {
            // Keys are upper-cased tags, so tags differing only in case collapse to one entry and
            // the last one seen wins.
            Dictionary<string, AttributeField> result
                = new Dictionary<string, AttributeField>();

            var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead)
                as BlockTable;

            if (bt == null)
            {
                return result;
            }

            var space = tr.GetObject(
                bt[BlockTableRecord.ModelSpace], OpenMode.ForRead)
                as BlockTableRecord;

            if (space == null)
            {
                return result;
            }

            // Only definitions placed directly in model space are read; definitions inside block
            // records are not scanned here.
            foreach (var entId in space)
            {
                if (DwgInfoUtils.IsObjectClass(entId,
                    typeof(AttributeDefinition)) == false)
                {
                    continue;
                }

                AttributeDefinition attrDef = tr.GetObject(
                    entId, OpenMode.ForRead) as AttributeDefinition;

                // attrDef is used without a null check; IsObjectClass is relied on to guarantee
                // the cast succeeds.
                AttributeField field = new AttributeField()
                {
                    IsDisplay = !attrDef.Invisible,
                    Tag = attrDef.Tag.ToUpper(),
                    Prompt = attrDef.Prompt,
                    Layer = attrDef.Layer,
                    TextStyle = attrDef.TextStyleName,
                    Position = attrDef.Position,
                    Justify = attrDef.Justify,
                    TextString = attrDef.TextString,
                    AlignmentPoint = attrDef.AlignmentPoint,
                    Height = attrDef.Height,
                };

                result[field.Tag] = field;
            }

            return result;
        }

        /// <summary>
        /// 객체에 속성정보 입력
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="insertAtts"></param>
        /// <param name="posAction"></param>
        /// <param name="checkExists"></param>
        /// <returns></returns>
        public bool CreateAttributes(Transaction tr, Database db,
            IEnumerable<AttributeField> insertAtts,
            Action<AttributeField> posAction, 
            bool checkExists = true)
        {
            // 도면의 ModelSpace 에 대한 BlockTableRecord 가져오기
            BlockTable blkTable = tr.GetObject(
                db.BlockTableId, OpenMode.ForRead) as BlockTable;

            if (blkTable == null)
            {
                return false;
            }

            // Model space is opened for write because the overload below appends new definitions
            // to it.
            BlockTableRecord blkRec = tr.GetObject(
                blkTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite)
                as BlockTableRecord;
            if (blkRec == null)
            {
                return false;
            }

            // The caller must already hold an open transaction; all reads, writes and erases go
            // through tr and become final only when it commits.
            return this.CreateAttributes(tr,
                db, blkRec, insertAtts, posAction, checkExists);
        }

        /// <summary>
        /// 객체에 속성정보 입력
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="blkRec"></param>
        /// <param name="insertAtts"></param>
        /// <param name="posAction"></param>
        /// <param name="checkExists"></param>
        /// <returns></returns>
        public bool CreateAttributes(Transaction tr, Database db,
            BlockTableRecord blkRec, IEnumerable<AttributeField> insertAtts,
            Action<AttributeField> posAction, bool checkExists = true)
        {
            /////////////////////////////////////////////////////////////////
            // 상태 초기화
            /////////////////////////////////////////////////////////////////
            this.ObjectIds.Clear();

            /////////////////////////////////////////////////////////////////
            // 입력 속성 체크
            /////////////////////////////////////////////////////////////////
            if (blkRec == null)
            {
                // ObjectIds has already been cleared here, so a failed call leaves it empty rather
                // than holding the previous run's ids.
                return false;
            }

            /////////////////////////////////////////////////////////////////
            // 속성정보 로드
            /////////////////////////////////////////////////////////////////
            Dictionary<string, AttributeDefinition> existAtts
                = new Dictionary<string, AttributeDefinition>();

            // With checkExists false, every field is treated as new, so an existing tag gets a
            // second definition instead of an update.
            if (checkExists == true)
            {
                foreach (ObjectId obId in blkRec)
                {
                    // Erased objects are opened too (last argument true) and every definition is
                    // opened for write because Update may change or erase it.
                    AttributeDefinition attrDef = tr.GetObject(
                        obId, OpenMode.ForWrite, false, true)
                        as AttributeDefinition;

                    if (attrDef != null
                        && (!existAtts.ContainsKey(attrDef.Tag)
                            || existAtts[attrDef.Tag].IsErased))
                    {
                        // When definitions share a tag in the same record, the first one that is
                        // not erased is kept. Matching here is case-sensitive,
                        // unlike GetExistAttributesInDwg.
                        existAtts[attrDef.Tag] = attrDef;
                    }
                }
            }

            /////////////////////////////////////////////////////////////////
            // 속성 생성
            /////////////////////////////////////////////////////////////////
            foreach (var field in insertAtts)
            {
                // 텍스트스타일 아이디 취득
                ObjectId stdTextStyleId
                    = DwgInfoUtils.GetTextStyleId(
                    tr, db, field.TextStyle);

                // 텍스트스타일이 없으면 생성한다
                if (stdTextStyleId.IsNull == true)
                {
                    // A missing style is created from the field's style name, so every style used
                    // ends up existing before Insert or Update reads its XScale.
                    stdTextStyleId = DwgInfoUtils.CreateStringStyle(
                        tr, db,
                        field.TextStyle,
                        "txt.shx", "extfont2.shx",
                        0, 0, 0, 1, false);
                }

                // 지정된 레이어가 없다면 생성한다.
                DwgInfoUtils.CreateLayer(tr, db, field.Layer);

                // 대상은 속성 도형 객체(엑셀에서 업데이트 시킨 내용)
                ObjectId attrId = ObjectId.Null;

                // 이름동일
                if (existAtts.ContainsKey(field.Tag))
                {
                    // An existing tag is always handled here: IsInsert true updates it in place,
                    // false erases it.
                    attrId = this.Update(tr,
                        existAtts[field.Tag],
                        stdTextStyleId,
                        field);
                }
                else
                {
                    // A new tag with IsInsert false is skipped, so nothing is created and nothing
                    // is recorded.
                    if (field.IsInsert == true)
                    {
                        // posAction runs before Insert and may set Position or AlignmentPoint on
                        // the field, which SetProperty then copies.
                        posAction(field);

                        // 속성 삽입
                        attrId = this.Insert(
                            tr, db, blkRec, stdTextStyleId, field);
                    }
                }

                if (attrId.IsNull == false)
                {
                    this.ObjectIds.Add(attrId);
                }
            }

            return true;
        }

        /// <summary>
        /// 속성 객체 생성
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="field"></param>
        /// <param name="blockRecord"></param>
        /// <returns></returns>
        public ObjectId CreateAttribute(Transaction tr, Database db,
            AttributeField field, ObjectId blockRecord)
        {
            /////////////////////////////////////////////////////////////////
            // 속성정보 로드
            /////////////////////////////////////////////////////////////////

            BlockTableRecord blkRec = tr.GetObject(
                blockRecord, OpenMode.ForWrite)
                as BlockTableRecord;
            if (blkRec == null)
            {
                return ObjectId.Null;
            }

            /////////////////////////////////////////////////////////////////
            // 레이어 생성, 텍스트스타일 생성
            /////////////////////////////////////////////////////////////////

            // 텍스트스타일 아이디 취득
            ObjectId stdTextStyleId
                = DwgInfoUtils.GetTextStyleId(
                tr, db, field.TextStyle);

            // 텍스트스타일이 없으면 생성한다
            if (stdTextStyleId.IsNull == true)
            {
                // Same style fallback as the batch path, so a single definition gets the same
                // defaults.
                stdTextStyleId = DwgInfoUtils.CreateStringStyle(
                    tr, db,
                    field.TextStyle,
                    "txt.shx", "extfont2.shx",
                    0, 0, 0, 1, false);
            }

            // 지정된 레이어가 없다면 생성한다.
            DwgInfoUtils.CreateLayer(tr, db, field.Layer);

            /////////////////////////////////////////////////////////////////
            // 신규 속성
            /////////////////////////////////////////////////////////////////
            return this.Insert(tr, db, blkRec, stdTextStyleId, field);
        }

        public List<ObjectId> ObjectIds
        {
            get;
            private set;
        }

        #region private function

        /// <summary>
        /// 속성값을 입력한다
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="btr"></param>
        /// <param name="textStyleId"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private ObjectId Insert(Transaction tr, Database db,
            BlockTableRecord btr, ObjectId textStyleId,
            AttributeField field)
        {
            // Disposing a newly created object after it has been added to the transaction leaves
            // it in the database; only the managed wrapper is released.
            using (AttributeDefinition attDef = new AttributeDefinition())
            {
                attDef.SetDatabaseDefaults(db);
                // Defaults are applied before this check, but with IsInsert false the object is
                // never appended and ObjectId.Null is returned.
                if (field.IsInsert == false)
                {
                    return ObjectId.Null;
                }

                attDef.IsMTextAttributeDefinition = true;

                // 주어진 정보에 대해서 속성정의를 설정합니다.
                this.SetProperty(attDef, textStyleId, field, true);

                // 텍스트의 Width 팩터를 설정합니다.
                this.SetTextWidthAndAngle(tr, attDef, textStyleId);

                IJEApp.SystemManager.Instance.LOGGER.DebugFormat(
                    "AttributeDefinition [{0}][{1},{2}]({3}){4}[{5},{6}]",
                    attDef.Tag, 
                    attDef.Position.X, attDef.Position.Y, 
                    attDef.TextString,
                    attDef.Justify,
                    attDef.AlignmentPoint.X, attDef.AlignmentPoint.Y);

                // Model/Paper Space 테이블에 
                // 지정된 Attribute 객체에 대한 내용을 추가합니다.
                var attDefId = btr.AppendEntity(attDef);
                // Must follow AppendEntity; the transaction then owns the object and discards it
                // if the transaction is aborted.
                tr.AddNewlyCreatedDBObject(attDef, true);

                return attDefId;
            }
        }

        /// <summary>
        /// 속성 업데이트를 한다
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="existAtts"></param>
        /// <param name="textStyleId"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private ObjectId Update(Transaction tr,
            AttributeDefinition existAtts, ObjectId textStyleId,
            AttributeField field)
        {
            // 삭제하는거면, 비우기하고 리턴한다
            if (field.IsInsert == false)
            {
                // Erasing requires the definition to be open for write, which the batch loader
                // guarantees.
                existAtts.Erase();
                return ObjectId.Null;
            }

            // 주어진 정보에 대해서 속성정의를 설정합니다.
            this.SetProperty(existAtts, textStyleId, field, false);

            // 텍스트의 Width 팩터를 설정합니다.
            this.SetTextWidthAndAngle(tr, existAtts, textStyleId);

            return existAtts.ObjectId;
        }

        /// <summary>
        /// 속성을 정의한다
        /// </summary>
        /// <param name="existAtts"></param>
        /// <param name="textStyleId"></param>
        /// <param name="field"></param>
        /// <param name="isNew"></param>
        private void SetProperty(AttributeDefinition existAtts,
            ObjectId textStyleId, AttributeField field, bool isNew)
        {
            existAtts.Visible = true;
            existAtts.IsMTextAttributeDefinition = true;
            existAtts.Invisible = !field.IsDisplay;
            // Tag is written exactly as given, even though GetExistAttributesInDwg reports it
            // upper-cased.
            existAtts.Tag = field.Tag;
            existAtts.Prompt = field.Prompt;
            existAtts.TextString = field.TextString;
            existAtts.Layer = field.Layer;
            existAtts.Position = field.Position;

            if (textStyleId.IsNull == false)
            {
                existAtts.TextStyleId = textStyleId;
            }

            // Attribute의 Value 값을 강제적으로 검증할 것인지를 정의한다.
            //   1. 값 입력시 Tag명 앞에 ?가 붙음.
            //   2. List에서 선택해서 넣을 경우 하이라이트 번쩍임 표시
            existAtts.Verifiable = true;

            existAtts.Justify = field.Justify;
            // An AlignmentPoint given by the field always wins; otherwise new definitions use
            // Position and existing ones keep their current point.
            if (field.AlignmentPoint != null)
            {
                existAtts.AlignmentPoint = field.AlignmentPoint.Value;
            }
            else
            {
                if (isNew == true)
                {
                    // Dummy position for adjustAlignment call since
                    // LockPositionInBlock is set initially to False.
                    existAtts.AlignmentPoint = existAtts.Position;
                }
                else
                {
                    existAtts.AlignmentPoint = existAtts.AlignmentPoint;
                }
            }

            // Set after the alignment point so that point is not moved by a position lock.
            existAtts.LockPositionInBlock = false;

            // A null Height keeps the database default for new definitions and the current height
            // for existing ones.
            if (field.Height != null)
            {
                existAtts.Height = field.Height.Value;
            }
        }

        /// <summary>
        /// 텍스트의 Width 팩터를 설정합니다.
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="attrDef"></param>
        /// <param name="textStyleId"></param>
        private void SetTextWidthAndAngle(Transaction tr,
            AttributeDefinition attrDef, ObjectId textStyleId)
        {
            // A null textStyleId does not open a record; textStyle stays null and the method
            // returns without changes.
            TextStyleTableRecord textStyle = tr.GetObject(
                textStyleId, OpenMode.ForRead)
                as TextStyleTableRecord;

            if (textStyle == null)
            {
                return;
            }

            // Width and obliquing come from the style, so any values set earlier on the definition
            // are overwritten.
            attrDef.WidthFactor = textStyle.XScale;
            attrDef.Oblique = textStyle.ObliquingAngle;
        }

        #endregion
    }
}
