/*
 * Resizes a device symbol interactively. A first page transaction reads the symbol's base-polyline
 * extents and block transform. A point prompt then lets ExpandBothPointMonitor produce the new
 * rectangle, configured per resize type. A second transaction applies the rectangle, redraws
 * mounting holes, saves and regenerates. The result is true only when the hole count returned by
 * DrawHoles is zero or more, and every earlier failure or a cancelled prompt returns false without
 * changing the symbol.
 */
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Command.Helper
{
    public class SymbolResizeExecutor
    {
        /// <summary>
        /// None falls through to the switch default, so Resize returns false for it.
        /// </summary>
        public enum eResizeType
        {
            None = -1,
            Both,
            Horizontal,
            Vertical,
        };

        private readonly Document doc;
        private readonly PageNode currentPage;

        public SymbolResizeExecutor(Document doc, PageNode currentPage)
        {
            this.doc = doc;
            this.currentPage = currentPage;
        }

        public bool Resize(ResizableDeviceSymbol symbol, eResizeType resizeType)
        {
            var ed = doc.Editor;
            Point3d? p1 = null;
            Point3d? p2 = null;

            var tranMgr = PageTransactionManager.GetForCurrentPage(doc, currentPage, false);
            var blockTransform = new Matrix3d();
            // If the block reference is missing or the extents cannot be read, p1 and p2 stay null
            // and the check below ends the method.
            tranMgr.ExecuteThrowOnError((tran, db, pageNodeId) =>
            {
                var blockRef = symbol.GetBlockReference(tran, db);
                if (blockRef != null)
                {
                    Extents3d basePolylineExtents = new Extents3d();
                    if (symbol.GetBasePolylineExtents(tran, db, ref basePolylineExtents))
                    {
                        // Corners are flattened to Z = 0. Only X and Y of the extents are kept.
                        p1 = new Point3d(basePolylineExtents.MinPoint.X, basePolylineExtents.MinPoint.Y, 0);
                        p2 = new Point3d(basePolylineExtents.MaxPoint.X, basePolylineExtents.MaxPoint.Y, 0);
                    }
                    else
                    {
                        return false;
                    }
                    blockTransform = blockRef.BlockTransform;
                }
                return true;
            });

            if (p1.HasValue == false || p2.HasValue == false)
            {
                return false;
            }

            Point3d? resultPoint = null;
            Point3dCollection resultRectangle = null;
            switch (resizeType)
            {
                case eResizeType.Both:
                    // The three cases differ only in the last two monitor arguments and, for
                    // Vertical, in the corners passed. Horizontal leaves the last argument null,
                    // and Vertical leaves the fifth null.
                    using (var mon = new ExpandBothPointMonitor(ed, p1.Value, p2.Value, blockTransform, 1, -1))
                    {
                        var per = ed.GetPoint(mon.GetEndPointOptions("\n終点:"));
                        // A cancelled prompt leaves resultPoint null, which makes the check after
                        // the switch return false.
                        if (false == per.IsCancel())
                        {
                            resultPoint = mon.ResultPoint;
                            resultRectangle = mon.ResultRectangle;
                        }
                    }
                    break;
                case eResizeType.Horizontal:
                    using (var mon = new ExpandBothPointMonitor(ed, p1.Value, p2.Value, blockTransform, 1, null))
                    {
                        var per = ed.GetPoint(mon.GetEndPointOptions("\n終点:"));
                        if (false == per.IsCancel())
                        {
                            resultPoint = mon.ResultPoint;
                            resultRectangle = mon.ResultRectangle;
                        }
                    }
                    break;
                case eResizeType.Vertical:
                    // Passes the opposite diagonal of the extents: (minX, maxY) and (maxX, minY).
                    using (var mon = new ExpandBothPointMonitor(ed, new Point3d(p1.Value.X, p2.Value.Y, 0), new Point3d(p2.Value.X, p1.Value.Y, 0), blockTransform, null, -1))
                    {
                        var per = ed.GetPoint(mon.GetEndPointOptions("\n終点:"));
                        if (false == per.IsCancel())
                        {
                            resultPoint = mon.ResultPoint;
                            resultRectangle = mon.ResultRectangle;
                        }
                    }
                    break;
                default:
                    return false;
            }
            if (resultPoint.HasValue == false || resultRectangle == null)
            {
                return false;
            }

            // -1 stays as the result unless the lambda runs and DrawHoles returns a non-negative
            // count, so the return value and the log level both depend on it.
            var count = -1;
            tranMgr.ExecuteThrowOnError((tran, db, pageNodeId) =>
            {
                // attributesにスケールを設定
                symbol.PageScale = currentPage.ScaleNumerator / currentPage.ScaleDenominator;

                symbol.ResizeRectangle(tran, db, resultRectangle);
                count = symbol.DrawHoles(tran, db, ed.CurrentUserCoordinateSystem);
                symbol.AppSave(tran, db);
                // Regen runs inside the transaction, after AppSave, so the redrawn symbol is shown
                // at once.
                doc.Editor.Regen();
                return true;
            });
            // A non-negative count is logged as info with the hole count. Otherwise a warning is
            // logged with the symbol handle.
            if (0 <= count)
            {
                SystemManager.Instance.LOGGER.InfoFormat("取付穴描画 : handle={0}, count={1}", symbol.Handle, count);
            }
            else
            {
                SystemManager.Instance.LOGGER.WarnFormat("リサイズ及び取付穴描画不可（設定値の不正等） : handle={0}", symbol.Handle);
            }
            return 0 <= count;
        }
    }
}
