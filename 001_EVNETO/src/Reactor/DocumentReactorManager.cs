namespace EVNETO.Reactor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Valrolio.Quavirel.ApplicationServices;
    using Valrolio.Quavirel.Geometry;

    /// <summary>
    /// This class is used to create/destroy DBClientListener objects and stores them in a vector.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0040:アクセシビリティ修飾子を追加します", Justification = "<保留中>")]
    internal class DocumentReactorManager<T> : IDisposable where T : DocumentReactor, new()
    {
        /// <summary>
        /// 
        /// </summary>
        public IEnumerable<T> Reactors => _reactors;

        /// <summary>
        /// Stores a list of DBClientListener objects.
        /// </summary>
        private List<T> _reactors = new List<T>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentReactorManager{T}"/> class.
        /// </summary>
        protected DocumentReactorManager()
        {
            // Documents already open when the manager is built get reactors now; later ones come
            // through DocumentCreated.
            foreach (Document doc in Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager)
            {
                CreateReactor(doc);
            }

            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += OnDocumentCreated;
            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += OnDocumentToBeDestroyed;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            var reactor = GetReactor(e.Document);
            if (reactor != null)
            {
                // Removed from the list before disposal so GetReactor never returns a disposed
                // reactor.
                _reactors.Remove(reactor);
                reactor.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        private void CreateReactor(Document doc)
        {
            var reactor = new T();
            // Only reactors whose Assign succeeds are stored; a rejected document gets no reactor,
            // and GetReactor returns null for it.
            if (reactor.Assign(doc))
            {
                _reactors.Add(reactor);
            }
            else
            {
                reactor.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            CreateReactor(e.Document);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public T GetReactor(Document doc)
        {
            // Returns null when the document has no reactor, for example when it was rejected by
            // Assign.
            return _reactors.FirstOrDefault(r => r.Document == doc);
        }

        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // The DocumentCreated and DocumentToBeDestroyed handlers are detached, so a document
            // opened after this gets no reactor.
            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentCreated -= OnDocumentCreated;
            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed -= OnDocumentToBeDestroyed;
            _reactors.ForEach(x => x.Dispose());
            _reactors.Clear();
        }
    }
}
