/*
 * Exercises the view-model layer through a Node test model: dirty tracking per property with
 * commit and reset, validation rules built by ValidationHelper, and how those rules surface
 * through IDataErrorInfo and Validate. It also covers how dirty and invalid state rolls up through
 * parent-child links, and filtering of properties by state. Each test builds fresh nodes, so no
 * state is shared between tests.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Caffeine.Model;
using Caffeine.Model.Validation;
using Xunit;

namespace Caffeine.Tests.Model
{
    public class ViewModelTests
    {
        [Fact]
        public void PropertiesCommitResetAndVoteTheViewModelDirty()
        {
            var node = new Node();
            node.Name.Value = "a";
            node.Age.Value = 3;
            Assert.True(node.Name.IsDirty);
            Assert.True(node.IsDirty);

            // Reset returns Age to its committed default of 0, but Name is still dirty, so the
            // node as a whole stays dirty.
            node.Age.Reset();
            Assert.Equal(0, node.Age.Value);
            Assert.False(node.Age.IsDirty);
            Assert.True(node.IsDirty);

            // Committing the last dirty property clears the node's vote, so with no property left
            // dirty the node is clean.
            node.Name.Commit();
            Assert.Equal("a", node.Name.CommittedValue);
            Assert.False(node.IsDirty);

            // Going to "b" and back to "a" compares against the committed value, so the property
            // ends clean rather than counting edits.
            node.Name.Value = "b";
            node.Name.Value = "a";
            Assert.False(node.Name.IsDirty);
            Assert.False(node.IsDirty);

            // With a case-insensitive compare, "A" counts as equal to "a", so the assignment is
            // dropped and Value keeps "a".
            node.Name.CompareMethod = (current, value) => string.Equals(current, value, StringComparison.OrdinalIgnoreCase);
            node.Name.Value = "A";
            Assert.Equal("a", node.Name.Value);
            Assert.False(node.IsDirty);
        }

        [Fact]
        public void StringRuleTrimsAndReportsItsMessages()
        {
            var node = new Node();
            node.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(false, true, 2, 4, "At least {0}", string.Empty);
            IDataErrorInfo info = node.Name;

            // Trimming turns "  a  " into "a", whose length 1 is under the minimum of 2. The
            // custom format therefore yields "At least 2" on the property, its indexer, the node
            // and the map from Validate.
            node.Name.Value = "  a  ";
            Assert.True(node.Name.IsInvalid);
            Assert.True(node.IsInvalid);
            Assert.Equal(new[] { "At least 2" }, node.Name.ValidationErrors);
            Assert.Equal("At least 2", info["Value"]);
            Assert.Equal(new[] { "At least 2" }, node.Validate()[node.Name]);

            // Five characters exceeds the maximum of 4, and Error carries the built-in wording for
            // that rule.
            node.Name.Value = "abcde";
            Assert.Equal("Cannot have more than 4 characters", info.Error);

            // " ab " trims to "ab", length 2, inside the inclusive range, so the errors go back to
            // null and Validate returns an empty map.
            node.Name.Value = " ab ";
            Assert.False(node.IsInvalid);
            Assert.Null(node.Name.ValidationErrors);
            Assert.Empty(node.Validate());
        }

        [Fact]
        public void ValueTypeRulesHaveInclusiveBoundsAndNullableRulesHonourNullIsValid()
        {
            var node = new Node();
            // Bounds are inclusive: 10 and 1 pass, while 11 and 0 each give one message naming the
            // bound that was broken.
            node.Age.ValidationMethod = ValidationHelper.GetValueTypeValidationMethod(false, 1, 10);
            node.Age.Value = 10;
            Assert.False(node.Age.IsInvalid);
            node.Age.Value = 11;
            Assert.Equal(new[] { "Must be less than or equal to 10" }, node.Age.ValidationErrors);
            node.Age.Value = 0;
            Assert.Equal(new[] { "Must be greater than or equal to 1" }, node.Age.ValidationErrors);
            node.Age.Value = 1;
            Assert.False(node.Age.IsInvalid);

            node.Score.ValidationMethod = ValidationHelper.GetNullableValueTypeValidationMethod(false, false, 1, 5);
            node.Score.Value = 6;
            Assert.Equal(new[] { "Must be less than or equal to 5" }, node.Score.ValidationErrors);
            // With the second argument false, null fails before any range check.
            node.Score.Value = null;
            Assert.Equal(new[] { "Cannot be null" }, node.Score.ValidationErrors);

            // The explicit Validate call re-checks the null already held, this time under the new
            // rule, which accepts it.
            node.Score.ValidationMethod = ValidationHelper.GetNullableValueTypeValidationMethod(false, true, 1, 5);
            node.Score.Validate();
            Assert.False(node.Score.IsInvalid);
        }

        [Fact]
        public void IgnoreCommittedSkipsPropertiesThatAreNotDirty()
        {
            var node = new Node();
            // With the first argument true, Validate skips Name because it was never changed, so
            // the empty default is not checked.
            node.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(true, false, 2, 5);
            Assert.Empty(node.Validate());

            // Switching that flag off checks the unchanged empty Name against the minimum of 2.
            node.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(false, false, 2, 5);
            Assert.Equal(new[] { "Must be at least 2 characters" }, node.Validate()[node.Name]);
            Assert.True(node.IsInvalid);
        }

        [Fact]
        public void ChildStateIsCarriedUpTwoLevelsAndWithdrawnOnReplace()
        {
            var root = new Node();
            var middle = new Node();
            var leaf = new Node();
            root.Child.Value = middle;
            middle.Child.Value = leaf;
            // Committing both parents sets a clean baseline, so later flags come only from the
            // leaf edit.
            root.Commit();
            middle.Commit();
            Assert.False(root.IsDirtyWithin);

            leaf.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(false, false, 2, 5);
            // A one-character name at the leaf is both dirty and invalid, and both states reach
            // middle and root.
            leaf.Name.Value = "x";
            Assert.True(middle.IsDirtyWithin);
            Assert.True(root.IsDirtyWithin);
            Assert.True(middle.IsInvalidWithin);
            Assert.True(root.IsInvalidWithin);

            // Replacing the child detaches the leaf, so its dirty and invalid state leave middle
            // and root. Root stays dirty within because the Child property on middle changed after
            // its commit.
            middle.Child.Value = new Node();
            Assert.False(middle.IsDirtyWithin);
            Assert.False(middle.IsInvalidWithin);
            Assert.False(root.IsInvalidWithin);
            Assert.True(root.IsDirtyWithin);

            // middle is still attached to root, so attaching it to a second parent throws.
            var error = Assert.Throws<InvalidOperationException>(() => new Node().Child.Value = middle);
            Assert.Equal("View model already has a parent", error.Message);
        }

        [Fact]
        public void GetPropertiesFiltersByState()
        {
            var node = new Node();
            node.Name.Value = "n";

            // Only Name changed, so Dirty yields it alone; the other four properties count as
            // Committed, and the union covers all five.
            Assert.Equal(new ICommittableProperty[] { node.Name }, node.GetProperties(ViewModelPropertyState.Dirty));
            Assert.Equal(4, node.GetProperties(ViewModelPropertyState.Committed).Count());
            Assert.DoesNotContain(node.Name, node.GetProperties(ViewModelPropertyState.Committed));
            Assert.Equal(5, node.GetProperties(ViewModelPropertyState.Dirty | ViewModelPropertyState.Committed).Count());
        }
    }
}
