/*
 * Brings a given object on a page into view by opening the page through the project tree, building
 * a view rectangle around the target's extents and making it the current view of the active
 * document. FocusPageSymbol accepts only page symbols or block references, while FocusObject falls
 * back to line segments when no page-symbol view can be built. Both go through Focus, which opens
 * the page, runs the view builder inside one transaction with the UCS reset, and refreshes the
 * screen only on success. BufferSize is added to the view's width and height as a margin, and
 * ProjectDBPath, when set, selects the work database to open first.
 */
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using System.IO;
using System.Linq;

namespace EVNETO.Common.Page
{
    /// <summary>
    /// ページ間を横断する処理
    /// </summary>
    public class CrossPageTools
    {
        /// <summary>
        /// 対象シンボルのフォーカス時のマージン
        /// </summary>
        public const double DefaultBufferSize = 50.0;

        /// <summary>
        /// 対象シンボルのフォーカス時のマージン
        /// </summary>
        public double BufferSize { get; set; }

        /// <summary>
        /// Optional path of a project work database; when it is empty or points to a missing file,
        /// OpenPage keeps using the work database that is already current.
        /// </summary>
        public string ProjectDBPath { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bufferSize">マージン</param>
        public CrossPageTools(double bufferSize)
        {
            this.BufferSize = bufferSize;
        }

        /// <summary>
        /// コンストラクタ（既定のマージンを使用）
        /// </summary>
        public CrossPageTools()
            : this(DefaultBufferSize)
        {

        }

        /// <summary>
        /// ページを開く
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <returns></returns>
        public bool OpenPage(long pageNodeId)
        {
            var pm = SystemManager.Instance.ProjectTreeManager;

            // A path that does not exist is skipped rather than reported, so the node lookup below
            // then runs against the current work database.
            if (!string.IsNullOrEmpty(ProjectDBPath) && File.Exists(ProjectDBPath))
            {
                if (!pm.OpenWorkDb(ProjectDBPath))
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("プロジェクトを開けません : file=" + ProjectDBPath);
                    return false;
                }
            }
            // 図番が取れた場合はページを開く
            var targetNode = WorkDbTool.GetNode(pm.CurrentWorkDB, pageNodeId) as PageNode;
            // The node must be a PageNode; a node of another type is treated the same as a missing
            // one.
            if (targetNode == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ページが開けません（PageNodeが取得できない） : pageId={0}", pageNodeId);
                return false;
            }

            Document pageDoc = targetNode.Open();
            // An open failure returns false here without a log entry, unlike the two failures
            // above.
            if (pageDoc == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定したページシンボルにフォーカス（指定オブジェクトがページシンボルであることを前提）
        /// </summary>
        /// <param name="pageNodeId">対象ページのPageNodeのID</param>
        /// <param name="handle">対象ページでの該当ページシンボルのハンドル</param>
        public bool FocusPageSymbol(long pageNodeId, string handle)
        {
            return Focus(pageNodeId, handle, GetViewFromPageSymbol);
        }

        /// <summary>
        /// 指定したオブジェクトにフォーカス
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool FocusObject(long pageNodeId, string handle)
        {
            // シンボル以外の要素（線分）へのジャンプにも対応する
            return Focus(pageNodeId, handle, (tr,db,pageId,target) => {
                // ページ記号？
                var view = GetViewFromPageSymbol(tr, db, pageId, target);
                // A null view means the handle resolved to neither a page symbol nor a block
                // reference, so it is tried as a segment before giving up.
                if (view == null) 
                {
                    // 要素では？
                    view = GetViewFromSegment(tr, db, pageId, target);
                }
                return view;
            });
        }

        /// <summary>
        /// ページのフォーカスを合わせる
        /// </summary>
        /// <param name="pageNodeId">ページのID</param>
        /// <param name="handle">オブジェクトのハンドル</param>
        /// <param name="funcView"></param>
        /// <returns></returns>
        private bool Focus(long pageNodeId, string handle,
            Func<Transaction, Database, long, string, ViewTableRecord> funcView)
        {
            // ページを開く
            bool openRet = OpenPage(pageNodeId);
            if (openRet == false)
            {
                return false;
            }

            // The view is applied to whatever document is active after OpenPage, not to a document
            // looked up by page id.
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            bool result = false;

            // One transaction covers both building the view and applying it; it is committed
            // whether or not a view was found.
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            using (new UCSReseter(doc.Editor))
            {
                try
                {
                    using (ViewTableRecord view = funcView(tr, db, pageNodeId, handle))
                    {
                        if (view != null)
                        {
                            doc.Editor.SetCurrentView(view);
                            result = true;
                        }
                        else
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat("オブジェクト取得失敗 : pageId={0}, handle={1}", pageNodeId, handle);
                        }
                        tr.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the view builder or SetCurrentView is logged and reported
                    // as false, and the transaction is then disposed without a commit.
                    SystemManager.Instance.LOGGER.ErrorFormat(ex.Message, ex);
                    result = false;
                }
            }

            if (result == true)
            {
                // The screen is refreshed only after a successful view change, outside the
                // transaction.
                doc.Editor.UpdateScreen();
            }
            return result;
        }

        /// <summary>
        /// カレントビューを取得する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        private ViewTableRecord GetViewFromPageSymbol(Transaction tr, Database db, long pageId, string handle)
        {
            PageObjectFactory opf = new PageObjectFactory(tr, db, pageId);
            ObjectId idTarget = DwgInfoUtils.ToObjectId(db, handle);

            // GetPageSymbol returns null when the handle is not a page symbol, which routes
            // control to the block-reference branch below.
            PageSymbol pageSymbol = opf.GetPageSymbol(idTarget);
            Extents3d? bounds = default(Extents3d?);
            if (pageSymbol != null)
            {
                bounds = pageSymbol.GetBounds(tr, db);

                // 機器記号の場合は、盤のUCS変換を行う
                if (bounds.HasValue && pageSymbol is DeviceSymbol)
                {
                    DeviceSymbol dev = pageSymbol as DeviceSymbol;
                    // A device symbol with a parent handle sits on a board, so its extents are
                    // converted through the cabinet manager of the drawing's owner project; when
                    // no board matches that handle, the raw bounds are kept.
                    if (!string.IsNullOrEmpty(dev.ParentHandle))
                    {
                        string projName = ProjectUtility.GetDWGOwnerProject(db);
                        Cabinet.CabinetManager cabinetManager = Cabinet.CabinetManager.GetManagerFromProjectName(projName, false);
                        Cabinet.InnerBoard board = cabinetManager.GetBoard(pageId, dev.ParentHandle);
                        if (board != null)
                        {
                            bounds = cabinetManager.ToModelBound(dev, bounds.Value);
                        }
                    }
                }
            }
            else if (idTarget.IsObjectClass(typeof(BlockReference)))
            {
                Entity ent = tr.GetObject(idTarget, OpenMode.ForRead) as Entity;
                // Block references that are not page symbols fall back to their geometric extents.
                bounds = ent.GeometricExtents;
            }
            else
            {
                // Any other object type yields no view, which lets FocusObject try the segment
                // lookup.
                return null;
            }

            if (!bounds.HasValue)
            {
                return null;
            }

            Point3d minPoint = bounds.Value.MinPoint;
            Point3d maxPoint = bounds.Value.MaxPoint;

            // The centre is the midpoint of the extents, and the margin is added once to each side
            // length: bounds (0,0)-(100,40) with BufferSize 50 give centre (50,20), width 150 and
            // height 90.
            ViewTableRecord view = new ViewTableRecord()
            {
                CenterPoint = new Point2d((minPoint.X + maxPoint.X) / 2.0, (minPoint.Y + maxPoint.Y) / 2.0),
                Width = maxPoint.X - minPoint.X + this.BufferSize,
                Height = maxPoint.Y - minPoint.Y + this.BufferSize,
            };
            SystemManager.Instance.LOGGER.InfoFormat("View (PageSymbol) : center={0}, (w,h)=({1},{2})", view.CenterPoint, view.Width, view.Height);

            return view;
        }

        /// <summary>
        /// カレントビューを取得する（線分）
        /// 線分の中点を中心に、線分全体が見える範囲をビューとします。
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="handle">ハンドル</param>
        /// <returns></returns>
        private ViewTableRecord GetViewFromSegment(Transaction tr, Database db, long pageId, string handle)
        {
            PageObjectFactory opf = new PageObjectFactory(tr, db, pageId);
            // Returns null when the handle is not a Segment, which makes FocusObject report
            // failure.
            var segment = opf.GetSymbol<Segment>(DwgInfoUtils.ToObjectId(db, handle));
            if (segment == null)
            {
                return null;
            }
            Point3d pmid = segment.GetMidPoint();
            Vector3d vector = segment.GetToPoint() - segment.GetFromPoint();
            // The view is square, sized by the larger axis span of the segment plus the margin.
            // For a segment from (10,10) to (70,30) the vector is (60,20), so with the default
            // margin the width and height are 60 + 50 = 110, centred on the midpoint.
            var coverRange = Math.Max(Math.Abs(vector.X), Math.Abs(vector.Y))
                            + this.BufferSize;
            ViewTableRecord view = new ViewTableRecord()
            {
                CenterPoint = new Point2d(pmid.X, pmid.Y),
                Width = coverRange,
                Height = coverRange,
            };
            SystemManager.Instance.LOGGER.InfoFormat("View (Segment) : center={0}, (w,h)=({1},{2})", view.CenterPoint, view.Width, view.Height);
            return view;
        }
    }
}
