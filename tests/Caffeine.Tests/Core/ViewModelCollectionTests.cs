/*
 * Tests the Caffeine.Core collection through Item.Items. An item moves between the committed,
 * added and removed segments through AddCommitted, Add, Commit, Remove, UndoRemovedViewModel,
 * Reset and Clear. The parent's IsDirty follows whether a change is still pending. ArgumentErrors
 * lists the arguments the collection rejects and the messages where they are checked.
 */
using System;
using Caffeine.Core;
using Xunit;

namespace Caffeine.Tests.Core
{
    public class ViewModelCollectionTests
    {
        [Fact]
        public void SegmentsFollowAddCommittedCommitUndoAndReset()
        {
            var parent = new Item();
            var loaded = new Item();
            var added = new Item();

            // AddCommitted skips the added segment, so the parent stays clean.
            parent.Items.AddCommitted(loaded);
            Assert.Equal(new[] { loaded }, parent.Items.CommittedViewModels);
            Assert.Equal(new[] { loaded }, parent.Items);
            Assert.False(parent.IsDirty);

            parent.Items.Add(added);
            Assert.Equal(new[] { added }, parent.Items.AddedViewModels);
            Assert.True(parent.IsDirty);
            parent.Items.Commit(added);
            // Committing one item appends it to the committed segment, giving [loaded, added].
            Assert.Equal(new[] { loaded, added }, parent.Items.CommittedViewModels);
            Assert.False(parent.IsDirty);

            parent.Items.Remove(loaded);
            Assert.Equal(new[] { loaded }, parent.Items.RemovedViewModels);
            Assert.True(parent.IsDirty);
            // Undo puts the item back in the visible list and in the committed segment.
            parent.Items.UndoRemovedViewModel(loaded);
            Assert.Contains(loaded, parent.Items);
            Assert.Contains(loaded, parent.Items.CommittedViewModels);
            Assert.False(parent.IsDirty);

            var another = new Item();
            parent.Items.Remove(loaded);
            parent.Items.Add(another);
            parent.Items.Reset();
            // Reset brings loaded back and drops another, leaving loaded and added, a count of 2.
            Assert.Equal(2, parent.Items.Count);
            Assert.Contains(loaded, parent.Items.CommittedViewModels);
            Assert.Empty(parent.Items.AddedViewModels);
            Assert.Empty(parent.Items.RemovedViewModels);
            Assert.False(parent.IsDirty);
            // another left the collection on Reset, so it can be added again.
            parent.Items.Add(another);

            parent.Items.Remove(added);
            // Committing a removed item drops it from the removed segment for good.
            parent.Items.Commit(added);
            Assert.Empty(parent.Items.RemovedViewModels);

            // Clear sends the committed loaded to the removed segment and drops the added another
            // outright.
            parent.Items.Clear();
            Assert.Equal(new[] { loaded }, parent.Items.RemovedViewModels);
            Assert.Empty(parent.Items.AddedViewModels);
            // With no argument, Commit finalizes all pending removals, so the parent is clean.
            parent.Items.Commit();
            Assert.Empty(parent.Items.RemovedViewModels);
            Assert.False(parent.IsDirty);
        }

        [Fact]
        public void ArgumentErrors()
        {
            var parent = new Item();
            var committed = new Item();
            parent.Items.AddCommitted(committed);

            Assert.Throws<ArgumentNullException>(() => parent.Items.AddCommitted(null));
            Assert.Throws<ArgumentNullException>(() => parent.Items.Add(null));
            // committed is already a child of parent, so another collection refuses it.
            Assert.StartsWith("View model is already a child of another view model", Assert.Throws<ArgumentException>(() => new Item().Items.AddCommitted(committed)).Message);
            // Adding an item that the collection already holds also throws.
            Assert.Throws<ArgumentException>(() => parent.Items.Add(committed));
            Assert.Throws<ArgumentNullException>(() => parent.Items.Commit(null));
            Assert.StartsWith("This view model has already been committed", Assert.Throws<ArgumentException>(() => parent.Items.Commit(committed)).Message);
            Assert.StartsWith("This view model does not belong to this collection", Assert.Throws<ArgumentException>(() => parent.Items.Commit(new Item())).Message);
            Assert.Throws<ArgumentNullException>(() => parent.Items.UndoRemovedViewModel(null));
            // Undo of an item that was never removed throws.
            Assert.Throws<ArgumentException>(() => parent.Items.UndoRemovedViewModel(committed));
            // The indexer setter rejects null as well.
            Assert.Throws<ArgumentNullException>(() => parent.Items[0] = null);
        }
    }
}
