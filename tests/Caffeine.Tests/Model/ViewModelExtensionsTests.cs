/*
 * Builds the chain root → child → grandChild → leaf, where child is an OtherNode, and commits it
 * with CommitGraph; xUnit rebuilds it for each test. The tests check that commit, validate and
 * reset walk the whole graph. They also check GetParent by exact type and skip count, GetChildren
 * filtered by state, depth, name and delegate, CloneGraph, and extensible data.
 */
using System.Collections.Generic;
using System.Linq;
using Caffeine.Model;
using Caffeine.Model.Validation;
using Xunit;

namespace Caffeine.Tests.Model
{
    public class ViewModelExtensionsTests
    {
        private readonly Node _root = new Node();
        private readonly OtherNode _child = new OtherNode();
        private readonly Node _grandChild = new Node();
        private readonly Node _leaf = new Node();

        public ViewModelExtensionsTests()
        {
            _root.Children.Add(_child);
            _child.Children.Add(_grandChild);
            _grandChild.Children.Add(_leaf);
            // Without this, every node would still sit in an added segment and the graph would be
            // dirty.
            _root.CommitGraph();
        }

        [Fact]
        public void CommitValidateAndResetWalkTheGraph()
        {
            Assert.False(_root.IsDirty || _child.IsDirty || _grandChild.IsDirty);
            Assert.Contains(_leaf, _grandChild.Children.CommittedViewModels);

            _leaf.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(false, false, 2, 5);
            // "z" is shorter than the minimum of 2.
            _leaf.Name.Value = "z";
            _root.Children.Add(new Node());
            // ValidateGraph finds leaf's Name three levels below root.
            Assert.Contains(_leaf.Name, _root.ValidateGraph().Keys);

            _root.ResetGraph();
            // ResetGraph returns leaf's name to the empty string and drops the node added at the
            // root.
            Assert.Equal(string.Empty, _leaf.Name.Value);
            Assert.Equal(new Node[] { _child }, _root.Children);
            Assert.False(_root.IsDirty);
        }

        [Fact]
        public void GetParentMatchesTheTypeAndSkipsInstances()
        {
            // Types match exactly: child is an OtherNode, so with skip 1 the search passes child
            // and returns root, and skip 2 finds nothing.
            Assert.Same(_grandChild, _leaf.GetParent(typeof(Node)));
            Assert.Same(_root, _leaf.GetParent(typeof(Node), 1));
            Assert.Null(_leaf.GetParent(typeof(Node), 2));
            Assert.Same(_child, _leaf.GetParent(typeof(OtherNode)));
        }

        [Fact]
        public void GetChildrenFiltersByStateDepthNameAndDelegate()
        {
            var added = new Node();
            _root.Children.Add(added);

            // Depth 0 gives direct children only, and the added node is left out of Committed;
            // depth 2 reaches leaf, three levels down.
            Assert.Equal(new ViewModel[] { _child }, _root.GetChildren(ViewModelState.Committed, 0).Select(c => c.ViewModel));
            Assert.Equal(new ViewModel[] { added }, _root.GetChildren(ViewModelState.Added, 0).Select(c => c.ViewModel));
            Assert.Equal(new ViewModel[] { _child, _grandChild, _leaf }, _root.GetChildren(ViewModelState.Committed, 2).Select(c => c.ViewModel));

            _grandChild.SetViewModelName("grand");
            Assert.Equal("grand", _grandChild.GetViewModelName());
            // The name filter keeps only grandChild, even though depth 5 would reach every node.
            Assert.Equal(new ViewModel[] { _grandChild }, _root.GetChildren(ViewModelState.Committed, 5, "grand").Select(c => c.ViewModel));

            ProcessViewModelContainerDel skipTopLevel = (ViewModelContainer child, uint depth, IEnumerable<ViewModelContainer> current, ref bool returnChild, ref bool recurse) =>
            {
                // Depth 0 is not returned but recursed into; depth 1 is returned and not recursed,
                // so leaf is never reached.
                returnChild = depth > 0;
                recurse = depth < 1;
            };
            Assert.Equal(new ViewModel[] { _grandChild }, _root.GetChildren(ViewModelState.Committed, 5, null, skipTopLevel).Select(c => c.ViewModel));
        }

        [Fact]
        public void CloneGraphCopiesTheGraphWithWorkingCollections()
        {
            _grandChild.Name.Value = "copied";
            // The edit is uncommitted, and the clone still copies the current value.
            var clone = _root.CloneGraph();

            Assert.NotSame(_root, clone);
            // The clone keeps child's runtime type and links the cloned child to the new root.
            var clonedChild = Assert.IsType<OtherNode>(clone.Children.Single());
            Assert.Same(clone, clonedChild.GetParent());
            Assert.Equal("copied", clonedChild.Children.Single().Name.Value);

            // The cloned collection works on its own: removing a committed child marks it removed,
            // and the original keeps its child.
            clone.Children.Remove(clonedChild);
            Assert.True(clone.IsDirty);
            Assert.Equal(new Node[] { clonedChild }, clone.Children.RemovedViewModels);
            Assert.Single(_root.Children);
        }

        [Fact]
        public void ExtensibleDataIsStoredAndCleared()
        {
            var data = new object[] { 1, "two" };
            // The data is kept by reference, so the same array comes back.
            _root.SetExtensibleData(data);
            Assert.Same(data, _root.GetExtensibleData());

            _root.ClearExtensibleData();
            Assert.Null(_root.GetExtensibleData());
        }
    }
}
