/*
 * Tests that FlexCollection raises CollectionChanged with the right action and payload: Add for
 * inserts, Remove only for items that were actually present, Reset for Clear, and Move for
 * reversals. Out-of-range indices and a null range are ignored without raising any event. Each
 * test first fills the collection, then attaches the Watch recorder, so only the later changes are
 * checked in order.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Xunit;

namespace TallaTor.Tests
{
    public class FlexCollectionTests
    {
        /// <summary>
        /// Records every event in the order raised and checks that each one names this collection
        /// as its sender. Items passed to the constructor are not recorded, because the handler is
        /// attached after construction.
        /// </summary>
        static List<NotifyCollectionChangedEventArgs> Watch<T>(FlexCollection<T> collection)
        {
            List<NotifyCollectionChangedEventArgs> events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (sender, e) => { Assert.Same(collection, sender); events.Add(e); };
            return events;
        }

        [Fact]
        public void AddingRaisesAddWithTheItemsAndTheirIndex()
        {
            FlexCollection<string> items = new FlexCollection<string>();
            List<NotifyCollectionChangedEventArgs> events = Watch(items);

            items.Add("a");
            // Insert at index 0 puts "b" ahead of "a", so the list is now b, a.
            items.Insert(0, "b");
            items.Insert(5, "lost");           // out of range: ignored, no event
            items.AddRange(new[] { "c", "d" });
            items.AddRange(null);              // ignored, no event

            Assert.Equal(new[] { "b", "a", "c", "d" }, items.ToArray());
            // Three events: one for Add("a"), one for Insert(0, "b"), and a single one for
            // AddRange.
            Assert.Equal(3, events.Count);
            Assert.All(events, e => Assert.Equal(NotifyCollectionChangedAction.Add, e.Action));
            Assert.Equal(new object[] { "a" }, events[0].NewItems);
            Assert.Equal(new object[] { "b" }, events[1].NewItems);
            Assert.Equal(0, events[1].NewStartingIndex);
            // AddRange raises one event that carries both items, not one event per item.
            Assert.Equal(new object[] { "c", "d" }, events[2].NewItems);
        }

        [Fact]
        public void RemovingRaisesRemoveOnlyForItemsThatWereThereAndClearResets()
        {
            FlexCollection<int> items = new FlexCollection<int>(new[] { 1, 2, 3, 4, 5, 6 });
            List<NotifyCollectionChangedEventArgs> events = Watch(items);

            Assert.False(items.Remove(42));    // absent: no event
            Assert.True(items.Remove(2));
            items.RemoveAt(9);                 // out of range: ignored, no event
            items.RemoveAt(0);
            // After removing 2 and then index 0 (the value 1), the list is 3, 4, 5, 6. This call
            // removes 5 and 6 in one event and returns 2; the next call matches nothing, so it
            // raises no event.
            Assert.Equal(2, items.RemoveAll(n => n > 4));
            Assert.Equal(0, items.RemoveAll(n => n > 40));
            Assert.Equal(new[] { 3, 4 }, items.ToArray());
            items.Clear();

            // The four events are Remove(2), RemoveAt(0) of 1, RemoveAll of 5 and 6, and the Reset
            // from Clear.
            Assert.Equal(4, events.Count);
            Assert.Equal(new object[] { 2 }, events[0].OldItems);
            Assert.Equal(new object[] { 1 }, events[1].OldItems);
            Assert.Equal(0, events[1].OldStartingIndex);
            Assert.Equal(new object[] { 5, 6 }, events[2].OldItems);
            Assert.Equal(NotifyCollectionChangedAction.Remove, events[2].Action);
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[3].Action);
            Assert.Equal(0, items.Count());
        }

        [Fact]
        public void ReversingRaisesMoveWithTheItemsInTheirNewOrder()
        {
            FlexCollection<int> items = new FlexCollection<int>(new[] { 1, 2, 3, 4 });
            List<NotifyCollectionChangedEventArgs> events = Watch(items);

            items.Reverse();
            items.Reverse(1, 2);

            // Trace: Reverse turns 1, 2, 3, 4 into 4, 3, 2, 1; Reverse(1, 2) then swaps indices 1
            // and 2, giving 4, 2, 3, 1.
            Assert.Equal(new[] { 4, 2, 3, 1 }, items.ToArray());
            Assert.Equal(2, events.Count);
            Assert.All(events, e => Assert.Equal(NotifyCollectionChangedAction.Move, e.Action));
            Assert.Equal(new object[] { 4, 3, 2, 1 }, events[0].NewItems);
            Assert.Equal(new object[] { 2, 3 }, events[1].NewItems);
            // NewItems holds the reversed range in its new order, and NewStartingIndex is where
            // that range begins.
            Assert.Equal(1, events[1].NewStartingIndex);
        }
    }
}
