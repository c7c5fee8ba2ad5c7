/*
 * Tests the Caffeine.Model collection through Node.Children, including the parent link that
 * GetParent reads. Unlike a committed item, an added item that is removed disappears completely
 * and loses its parent. Commit, undo and Reset move items between segments and keep the link in
 * step. ArgumentErrors checks which arguments are rejected and their messages.
 */
using System;
using Caffeine.Model;
using Xunit;

namespace Caffeine.Tests.Model
{
    public class ViewModelCollectionTests
    {
        [Fact]
        public void SegmentsFollowAddRemoveCommitUndoAndReset()
        {
            var parent = new Node();
            var first = new Node();
            var second = new Node();

            // Add sets the parent at once, before any commit.
            parent.Children.Add(first);
            Assert.Contains(first, parent.Children.AddedViewModels);
            Assert.Same(parent, first.GetParent());
            Assert.True(parent.IsDirty);

            // first was only added, so removing it leaves both segments empty, unlinks it and
            // leaves the parent clean.
            parent.Children.Remove(first);
            Assert.Empty(parent.Children.AddedViewModels);
            Assert.Empty(parent.Children.RemovedViewModels);
            Assert.Null(first.GetParent());
            Assert.False(parent.IsDirty);

            parent.Children.Add(first);
            parent.Children.Add(second);
            // Commit(first) moves just first; Commit() with no argument moves second as well,
            // keeping their order.
            parent.Children.Commit(first);
            Assert.Equal(new[] { first }, parent.Children.CommittedViewModels);
            Assert.Equal(new[] { second }, parent.Children.AddedViewModels);
            parent.Children.Commit();
            Assert.Equal(new[] { first, second }, parent.Children.CommittedViewModels);
            Assert.False(parent.IsDirty);

            parent.Children.Remove(second);
            Assert.Equal(new[] { second }, parent.Children.RemovedViewModels);
            Assert.True(parent.IsDirty);
            // Undo links the node to its parent again, not only back into the list.
            parent.Children.UndoRemovedViewModel(second);
            Assert.Contains(second, parent.Children);
            Assert.Contains(second, parent.Children.CommittedViewModels);
            Assert.Same(parent, second.GetParent());
            Assert.False(parent.IsDirty);

            var added = new Node();
            parent.Children.Remove(second);
            parent.Children.Add(added);
            // Reset restores second and detaches added, so first and second remain, a count of 2.
            parent.Children.Reset();
            Assert.Equal(2, parent.Children.Count);
            Assert.Empty(parent.Children.AddedViewModels);
            Assert.Empty(parent.Children.RemovedViewModels);
            Assert.Null(added.GetParent());
            Assert.False(parent.IsDirty);

            parent.Children.Remove(second);
            // Committing a removed node takes it out of both the removed and committed segments.
            parent.Children.Commit(second);
            Assert.Empty(parent.Children.RemovedViewModels);
            Assert.DoesNotContain(second, parent.Children.CommittedViewModels);
            Assert.False(parent.IsDirty);
        }

        [Fact]
        public void ArgumentErrors()
        {
            var parent = new Node();
            var committed = new Node();
            parent.Children.Add(committed);
            parent.Children.Commit();
            var owned = new Node();
            // owned is already the Child of another node, so the collection must refuse it.
            new Node().Child.Value = owned;

            Assert.Throws<ArgumentNullException>(() => parent.Children.Add(null));
            Assert.Equal("View model already exists in a collection", Assert.Throws<ArgumentException>(() => parent.Children.Add(committed)).Message);
            Assert.Equal("View model is already a child of another view model", Assert.Throws<ArgumentException>(() => parent.Children.Add(owned)).Message);
            Assert.Throws<ArgumentNullException>(() => parent.Children.Commit(null));
            Assert.StartsWith("This view model has already been committed", Assert.Throws<ArgumentException>(() => parent.Children.Commit(committed)).Message);
            Assert.StartsWith("This view model does not belong to this collection", Assert.Throws<ArgumentException>(() => parent.Children.Commit(new Node())).Message);
            Assert.Throws<ArgumentNullException>(() => parent.Children.UndoRemovedViewModel(null));
            Assert.Throws<ArgumentException>(() => parent.Children.UndoRemovedViewModel(committed));
            // The indexer setter rejects null.
            Assert.Throws<ArgumentNullException>(() => parent.Children[0] = null);
        }
    }
}
