/*
 * Drags a block reference with the cursor and keeps its attribute references placed relative to
 * it. The constructor captures, keyed by ObjectId, each attribute's position, its alignment point
 * and whether it is justified other than base-left. Each jig update first moves the block through
 * the base class, then rewrites every captured attribute from those stored points using the
 * block's current transform. SelectPoint runs the drag and returns the final block position.
 * Insert applies the same attribute rewrite once at a given position, without dragging. All reads
 * and writes go through the transaction passed in, which must stay open for the jig's whole life.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.GraphicsInterface;
using System.Collections.Generic;

namespace EVNETO.Common.Interaction
{
    internal class BlockAttribJig : BlockJig
    {
        /// <summary>
        /// Attribute geometry captured once before dragging; Alignment is reapplied only when
        /// IsAligned is true.
        /// </summary>
        private struct TextInfo
        {
            public Point3d Position;
            public Point3d Alignment;
            public bool IsAligned;
        }

        /// <summary>
        /// Filled in the constructor and never refreshed, so each Update works from the points as
        /// they were when the jig started.
        /// </summary>
        private Dictionary<ObjectId, TextInfo> attInfos;
        private Transaction transaction;

        public bool VisibleControl { get; set; }

        public BlockAttribJig(Transaction tran, BlockReference br)
            : base(br)
        {
            transaction = tran;
            attInfos = GetAttributeInfos(tran, _blockReference);
            VisibleControl = true;
        }

        protected override bool Update()
        {
            base.Update();

            // Runs after base.Update has set the new block position, so BlockTransform already
            // reflects the sampled point.
            UpdateAttributes(transaction, _blockReference, attInfos, VisibleControl);

            return true;
        }

        public static Point3d? SelectPoint(Transaction tran, Editor editor, BlockReference blockRef)
        {
            // The block is upgraded here so the base jig can set its Position; attributes are
            // opened for write separately in UpdateAttributes.
            if (blockRef != null && !blockRef.IsWriteEnabled)
                blockRef.UpgradeOpen();

            BlockJig jig = new BlockAttribJig(tran, blockRef);

            Point3d? result = null;
            PromptResult pr = editor.Drag(jig);
            switch (pr.Status)
            {
                case PromptStatus.OK:
                    // Any status other than OK, such as a cancel, leaves result null.
                    result = blockRef.Position;
                    break;
            }

            return result;
        }

        public static bool Insert(Transaction tran, BlockReference blockRef, Point3d position)
        {
            blockRef.Position = position;
            Dictionary<ObjectId, TextInfo> infos = GetAttributeInfos(tran, blockRef);
            UpdateAttributes(tran, blockRef, infos, true);

            return true;
        }

        private static Dictionary<ObjectId, TextInfo> GetAttributeInfos(Transaction tran, BlockReference blockRef)
        {
            Dictionary<ObjectId, TextInfo> en_info = new Dictionary<ObjectId, TextInfo>();

            foreach (ObjectId oaRef in blockRef.AttributeCollection)
            {
                AttributeReference aRef = tran.GetObject(oaRef, OpenMode.ForRead) as AttributeReference;

                TextInfo info = new TextInfo();
                info.Position = aRef.Position;
                info.Alignment = aRef.AlignmentPoint;
                // Any justification other than BaseLeft counts as aligned, since those attributes
                // are placed by their alignment point.
                info.IsAligned = aRef.Justify != AttachmentPoint.BaseLeft;
                en_info.Add(aRef.Id, info);
            }

            return en_info;
        }

        private static void UpdateAttributes(Transaction tran, BlockReference blockRef, Dictionary<ObjectId, TextInfo> attInfos, bool visibleControl)
        {
            foreach (ObjectId oaRef in blockRef.AttributeCollection)
            {
                AttributeReference aRef = tran.GetObject(oaRef, OpenMode.ForWrite) as AttributeReference;
                // Attributes not present when the infos were captured are skipped.
                if (aRef != null && attInfos.ContainsKey(aRef.Id))
                {
                    TextInfo info = attInfos[aRef.Id];
                    aRef.Position = info.Position.TransformBy(blockRef.BlockTransform);
                    if (info.IsAligned)
                    {
                        aRef.AlignmentPoint = info.Alignment.TransformBy(blockRef.BlockTransform);
                        // Recomputes the attribute's geometry from the new alignment point, using
                        // the block's database.
                        aRef.AdjustAlignment(blockRef.Database);
                    }
                    //MTextの場合は更新させる
                    if (aRef.IsMTextAttribute)
                        aRef.UpdateMTextAttribute();

                    // When false, the transformed position is replaced by the block position
                    // offset by the captured point taken as a vector.
                    if (!visibleControl)
                        aRef.Position = blockRef.Position + info.Position.GetAsVector();
                }
            }
        }
    }
}
