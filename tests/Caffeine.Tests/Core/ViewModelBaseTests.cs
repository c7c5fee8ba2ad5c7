/*
 * Tests ViewModelBase through Item. They check which property behaviors count towards dirty and
 * survive Reset, and how invalid votes add up and fall. They also check what Validate returns, how
 * a child's state shows in its parent, when AssignValueAsCommitted is allowed, and which names the
 * expression-based events raise. MustBeTrue builds a validation delegate for a bool property that
 * adds one error when the value is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caffeine.Core;
using Xunit;

namespace Caffeine.Tests.Core
{
    public class ViewModelBaseTests
    {
        private static Func<bool, ViewModelProperty<bool>, List<ValidationError>, bool> MustBeTrue(string message)
        {
            // Returns the value as the result, so false means invalid, and it adds exactly one
            // error carrying the message.
            return (value, property, errors) =>
            {
                if (!value)
                {
                    errors.Add(new ValidationError { ErrorDescription = message });
                }

                return value;
            };
        }

        [Fact]
        public void BehavioursDecideDirtyVotesAndReset()
        {
            var item = new Item();
            item.Flag.Value = true;
            item.Computed.Value = true;
            // Computed is dirty, yet the item is not, because of how that property was registered.
            Assert.True(item.Computed.IsDirty);
            Assert.False(item.IsDirty);

            item.Reset();
            Assert.True(item.Flag.Value);
            Assert.True(item.Computed.Value);

            item.Name.Value = "edited";
            Assert.True(item.IsDirty);
            item.Reset();
            // Name has no committed value, so Reset returns it to null and the item is clean
            // again.
            Assert.Null(item.Name.Value);
            Assert.False(item.IsDirty);
        }

        [Fact]
        public void VotesAreCountedAndFlagsFollowTheCurrentCount()
        {
            var item = new Item();
            var nameIsLongEnough = false;
            // The closure lets the test change Name's validity without changing its value.
            item.Name.ValidationMethod = (value, property, errors) => nameIsLongEnough;
            item.Computed.ValidationMethod = MustBeTrue("computed");

            // Name turns invalid, and the handler's Validate finds Computed invalid as well
            item.Name.Value = "a";
            // Name votes first and brings the count to 1; the nested Validate then finds Computed
            // false and brings it to 2.
            Assert.Equal(new KeyValuePair<int, uint>(1003, 2), item.Votes.Last());
            Assert.True(item.IsInvalid);

            // Computed's withdrawn vote leaves a count of 1, then the handler's Validate withdraws Name's vote
            nameIsLongEnough = true;
            item.Computed.Value = true;
            // The last two entries are the count of 1 left after Computed's vote is withdrawn,
            // then 0 after Name's.
            Assert.Equal(new[] { new KeyValuePair<int, uint>(1003, 1), new KeyValuePair<int, uint>(1003, 0) }, item.Votes.Skip(item.Votes.Count - 2));
            Assert.False(item.IsInvalid);
        }

        [Fact]
        public void ValidateReturnsTheInvalidPropertiesWithTheirErrors()
        {
            var item = new Item();
            // The formats take the bounds, so the messages read "At least 2" and "At most 4".
            item.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(true, true, 2, 4, "At least {0}", "At most {0}");
            item.Computed.ValidationMethod = MustBeTrue("Computed must be true");

            var invalid = item.Validate();
            // An unset name fails the minimum of 2, and the error's ToString gives its
            // description.
            Assert.Equal("At least 2", invalid[item.Name].Single().ToString());
            Assert.Equal("Computed must be true", invalid[item.Computed].Single().ErrorDescription);
            // The IDataErrorInfo indexer for "Value" returns the same message.
            Assert.Equal("At least 2", ((IDataErrorInfo)item.Name)["Value"]);
            Assert.True(item.IsInvalid);

            item.Name.Value = " abcde ";
            Assert.Equal("At most 4", ((IDataErrorInfo)item.Name).Error);
            // The raw length 4 and the trimmed length 2 both fall within 2 to 4, so this value
            // passes either way.
            item.Name.Value = " ab ";
            item.Computed.Value = true;
            Assert.Empty(item.Validate());
            Assert.False(item.IsInvalid);
        }

        [Fact]
        public void ChildrenAreLinkedAndCarryTheirStateUp()
        {
            var root = new Item();
            var child = new Item();
            root.Child.Value = child;
            // Commit so that the child's later edit counts as a change within the root.
            root.Commit();

            child.Name.ValidationMethod = ValidationHelper.GetStringValidationMethod(true, false, 2, 4, string.Empty, string.Empty);
            // "x" is shorter than 2 characters, so the child becomes both dirty and invalid, and
            // the root shows it through the Within flags.
            child.Name.Value = "x";
            Assert.True(root.IsDirtyWithin);
            Assert.True(root.IsInvalidWithin);

            root.Child.Value = new Item();
            // Once a clean child replaces the edited one, the test expects both flags to clear.
            Assert.False(root.IsDirtyWithin);
            Assert.False(root.IsInvalidWithin);

            // The new child already has root as its parent, so assigning it to another Item
            // throws.
            var error = Assert.Throws<InvalidOperationException>(() => new Item().Child.Value = root.Child.Value);
            Assert.Equal("View model already has a parent", error.Message);
        }

        [Fact]
        public void AssignValueAsCommittedOnlyWhileClean()
        {
            var item = new Item();
            // Assigning as committed sets both the value and the committed value and leaves the
            // item clean; once the property is dirty, the call throws.
            item.Name.AssignValueAsCommitted("a");
            Assert.Equal("a", item.Name.CommittedValue);
            Assert.False(item.IsDirty);

            item.Name.Value = "b";
            Assert.Throws<InvalidOperationException>(() => item.Name.AssignValueAsCommitted("c"));
        }

        [Fact]
        public void RaisePropertyChangedNamesReferenceAndBoolMembers()
        {
            var item = new Item();
            var names = new List<string>();
            item.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

            // The raised names come from the members in the expressions, whether a property object
            // or a plain bool.
            item.RaiseNameChanged();
            item.RaiseHasNameChanged();
            Assert.Equal(new[] { "Name", "HasName" }, names);
        }
    }
}
