/*
 * Keeps an observable collection tied to another, inner collection. The constructor rejects null
 * and stores the inner collection. When that collection raises change notifications, it subscribes
 * a private handler, which forwards each change to the abstract OnInnerCollectionChanged, and
 * records LiveMode.CollectionContents. LiveMode is read through the virtual OnGetLiveMode, so a
 * subclass can report a different mode; without notifications, the field keeps its default value.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;

namespace Obrotro.GroupPolicy.Utilities.Workers
{
    public abstract class CollectionTrackingBaseCollection<T> : ObservableCollection<T>
    {
        LiveMode _liveMode;

        protected CollectionTrackingBaseCollection(Collection<T> innerCollection)
        {
            if (innerCollection == null)
                throw new ArgumentNullException("innerCollection");

            InnerCollection = innerCollection;

            if (innerCollection is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged) innerCollection).CollectionChanged += _innerCollectionChanged;
                _liveMode = LiveMode.CollectionContents;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers",
            Justification = "Not a true event handler...")]
        protected abstract void OnInnerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);

        protected Collection<T> InnerCollection { get; private set; }

        /// <summary>
        /// Forwards the sender and arguments unchanged to the subclass override.
        /// </summary>
        private void _innerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnInnerCollectionChanged(sender, e);
        }

        public LiveMode LiveMode
        {
            get { return OnGetLiveMode(); }
        }

        protected virtual LiveMode OnGetLiveMode()
        {
            return _liveMode;
        }
    }
}
