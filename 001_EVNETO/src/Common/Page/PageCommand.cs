/*
 * Base class for commands that act on the current page. After the base initialization, Init
 * resolves the current page, binds a page transaction manager to it and refuses to run while any
 * layer in unlockLayers is locked.
 */
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using System.Collections.Generic;

namespace EVNETO.Common.Page
{
    /// <summary>
    /// カレントページを対象とするコマンドの基底クラス。
    /// </summary>
    public abstract class PageCommand : BaseCommand
    {
        /// <summary>
        /// Layers that must be unlocked before any page command runs; the list is public and
        /// mutable, so additions affect every derived command.
        /// </summary>
        public static readonly List<string> unlockLayers = new List<string>()
        {
            "WIRENO"
        };
        protected EVNETO.ProjectObject.PageNode _pageInfo;

        public PageTransactionManager CurrentPageTransaction { get; private set; }

        protected override bool Init()
        {
            if (base.Init() == false)
            {
                return false;
            }
            _pageInfo = SystemManager.Instance.ProjectTreeManager.CurrentPage();
            if (_pageInfo == null)
            {
                SystemManager.Instance.LOGGER.FatalFormat("Fatal Command:{0} :ページ情報が取得できない", GetType());
                return false;
            }
            CurrentPageTransaction = PageTransactionManager.GetForCurrentPage(_pageInfo, false);
            // The first locked layer found shows an error to the user and stops the check;
            // CurrentPageTransaction stays set even when Init returns false.
            bool success = CurrentPageTransaction.Read((tran, db, pageId) =>
            {
                foreach (var layer in unlockLayers)
                {
                    if (DwgInfoUtils.IsLayerLock(tran, db, layer)) // 画層がロックされている場合は処理をおこなわない
                    {
                        Message.ErrorFormat("{0}画層のロックを解除してから実行してください。", layer);
                        SystemManager.Instance.LOGGER.FatalFormat("Fatal Command:{0} :{1}画層のロックを解除していない", this.GetType(), layer);
                        return false;
                    }
                }
                return true;
            });
            if (!success)
            {
                return false;
            }
            return true;
        }
    }
}
