/*
 * Checks that CollectionTrackingBaseCollection passes change notifications from an observable
 * inner collection to OnInnerCollectionChanged and reports LiveMode.CollectionContents. A plain
 * Collection leaves LiveMode at its default. The nested Tracker records each notification's action
 * in arrival order, so tests can compare the whole sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Obrotro.GroupPolicy.Utilities.Workers;
using Xunit;

namespace Obrotro.GroupPolicy.Utilities.Tests
{
    public class CollectionTrackingBaseCollectionTests
    {
        private class Tracker : CollectionTrackingBaseCollection<int>
        {
            public readonly List<NotifyCollectionChangedAction> Changes = new List<NotifyCollectionChangedAction>();

            public Tracker(Collection<int> innerCollection) : base(innerCollection)
            {}

            protected override void OnInnerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                Changes.Add(e.Action);
            }
        }

        [Fact]
        public void TracksAnObservableInnerCollection()
        {
            var inner = new ObservableCollection<int>();
            var tracker = new Tracker(inner);

            inner.Add(1);
            inner.Remove(1);

            // Add followed by Remove must give exactly two recorded actions in that order; any
            // extra or missing notification fails the comparison.
            Assert.Equal(new[] {NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove}, tracker.Changes);
            Assert.Equal(LiveMode.CollectionContents, tracker.LiveMode);
        }

        [Fact]
        public void PlainInnerCollectionKeepsTheDefaultMode()
        {
            // default(LiveMode) is None, its first member; a plain Collection<int> raises no
            // change notifications.
            Assert.Equal(default(LiveMode), new Tracker(new Collection<int>()).LiveMode);
        }
    }
}
