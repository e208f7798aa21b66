using System;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;

namespace EVNETO.Reactor
{
    /// <summary>
    /// Abstract base class for DWG data members with THM listeners.
    /// </summary>
    internal abstract class DocumentReactor : IDisposable
    {
        /// <summary>
        /// Gets the attached or listening DocumentInfo.
        /// </summary>
        public Document Document { get; private set; }


        /// <summary>
        /// Gets or sets a flag that indicates whether this listener is enabled.
        /// </summary>
        public bool Enable { get; set; } = true;

        /// <summary>
        /// Constructor
        /// </summary>
        protected DocumentReactor()
        {

        }

        /// <summary>
        /// Assigns the DocumentInfo to attach this listener.
        /// </summary>
        /// <param name="doc">DocumentInfo.</param>
        /// <returns>Whether the assignment succeeded.</returns>
        public virtual bool Assign(Document doc)
        {
            // A document without a database cannot be attached; this returns before any handler is
            // added.
            if ((doc == null) || (doc.Database == null))
            {
                return false;
            }

            // Removes handlers from any earlier document, so a reactor can be assigned again
            // without double subscription.
            Release();

            Document = doc;

            Document.Database.ObjectOpenedForModify += ObjectOpenedForModify;
            Document.Database.ObjectModified += ObjectModified;
            Document.Database.ObjectAppended += ObjectAppended;
            // ObjectReappended is added here but is not removed in Release.
            Document.Database.ObjectReappended += ObjectReappended;
            Document.Database.ObjectErased += ObjectErased;
            
            Document.Database.BeginSave += BeginSave;
            Document.Database.SaveComplete += SaveComplete;

            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ObjectReappended(object sender, ObjectEventArgs e)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BeginSave(object sender, DatabaseIOEventArgs e)
        {
            // Each forwarding handler does nothing while Enable is false, so a reactor can be
            // paused without unsubscribing.
            if (!Enable)
            {
                return;
            }
            OnBeginSave(sender, e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SaveComplete(object sender, DatabaseIOEventArgs e)
        {
            if (!Enable)
            {
                return;
            }
            OnSaveComplete(sender, e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObjectErased(object sender, ObjectErasedEventArgs e)
        {
            if (!Enable)
            {
                return;
            }
            OnObjectErased(sender, e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObjectAppended(object sender, ObjectEventArgs e)
        {
            if (!Enable)
            {
                return;
            }
            OnObjectAppended(sender, e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObjectModified(object sender, ObjectEventArgs e)
        {
            if (!Enable)
            {
                return;
            }
            OnObjectModified(sender, e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ObjectOpenedForModify(object sender, ObjectEventArgs e)
        {
            if (!Enable)
            {
                return;
            }
            OnObjectOpenedForModify(sender, e);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnBeginSave(object sender, DatabaseIOEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSaveComplete(object sender, DatabaseIOEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectErased(object sender, ObjectErasedEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectAppended(object sender, ObjectEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectModified(object sender, ObjectEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectOpenedForModify(object sender, ObjectEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDocumentCreated(object sender, DocumentCollectionEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected string GetCmdNames()
        {
            if (Document == null) return null;
            // Several commands can be active at once, for example when one is run inside another,
            // so callers test this with Contains instead of equality.
            return Document.CommandInProgress.ToUpper();
        }
        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            Release();
            Document = null;
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void Release()
        {
            // A reactor that was never assigned, or was already disposed, has nothing to detach.
            if (Document == null)
            {
                return;
            }
            if (Document.Database == null)
            {
                return;
            }
            Document.Database.ObjectOpenedForModify -= ObjectOpenedForModify;
            Document.Database.ObjectModified -= ObjectModified;
            Document.Database.ObjectAppended -= ObjectAppended;
            Document.Database.ObjectErased -= ObjectErased;
            Document.Database.BeginSave -= BeginSave;
            Document.Database.SaveComplete -= SaveComplete;
        }
    }
}
