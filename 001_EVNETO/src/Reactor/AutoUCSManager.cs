using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using EVNETO.Common.Utility;

namespace EVNETO.Reactor
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:命名スタイル", Justification = "<保留中>")]
    /// <summary>
    /// 
    /// </summary>
    internal class AutoUCSManager : DocumentReactorManager<AutoUCSReactor>
    {
        /// <summary>
        /// Gets the singleton instance of the AutoUCSReactor.
        /// </summary>
        public static AutoUCSManager Instance { get; private set; }

        /// <summary>
        /// Creates an instance of the AutoUCSManager class.
        /// </summary>
        public static void CreateInstance()
        {
            // Calling this again keeps the existing instance, so reactors are created only once
            // per session.
            if (Instance == null)
            {
                Instance = new AutoUCSManager();
            }
        }

        /// <summary>
        /// Terminates this instance.
        /// </summary>
        public static void Terminate()
        {
            if (Instance != null)
            {
                // Detaches every per-document reactor before the singleton is dropped.
                Instance.Dispose();
                Instance = null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private AutoUCSManager()
        {
        }
    }
}
