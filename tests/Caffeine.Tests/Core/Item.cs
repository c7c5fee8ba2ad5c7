/*
 * Registers one property of each kind that ViewModelBase offers, plus a plain HasName member, and
 * logs every vote change in Votes. OnVoteCountChanged adds the key and count to the log. When the
 * key is 1003 and the count is positive, it calls Validate before passing the change to the base
 * class. Any vote changes made inside that Validate are logged after the change that triggered
 * them.
 */
using System.Collections.Generic;
using Caffeine.Core;

namespace Caffeine.Tests.Core
{
    /// <summary>
    /// A view model of the tests' own; like ContactViewModel, it re-validates while a vote on IsInvalid is handled.
    /// </summary>
    public class Item : ViewModelBase
    {
        public Item()
        {
            Name = RegisterStringProperty("Name");
            Flag = RegisterValueTypeProperty<bool>("Flag");
            // With these behaviors, changing Computed makes the property dirty but not the item,
            // and Reset keeps its value, as the tests check.
            Computed = RegisterProperty<bool>("Computed", ViewModelPropertyBehavior.CopyFromCommitted | ViewModelPropertyBehavior.SuspendEvents);
            Child = RegisterChildViewModelProperty<Item>("Child");
            Items = RegisterViewModelCollectionProperty<Item>("Items");
        }

        public ViewModelProperty<string> Name { get; }
        public ViewModelProperty<bool> Flag { get; }
        public ViewModelProperty<bool> Computed { get; }
        public ViewModelProperty<Item> Child { get; }
        public ViewModelCollection<Item> Items { get; }

        /// <summary>
        /// HasName is backed by no registered property, so RaiseHasNameChanged shows that events
        /// work for a computed member.
        /// </summary>
        public bool HasName { get { return !string.IsNullOrEmpty(Name.Value); } }

        public List<KeyValuePair<int, uint>> Votes { get; } = new List<KeyValuePair<int, uint>>();

        public void RaiseNameChanged()
        {
            RaisePropertyChanged<Item>(item => item.Name);
        }

        public void RaiseHasNameChanged()
        {
            RaisePropertyChanged<Item>(item => item.HasName);
        }

        protected override void OnVoteCountChanged(int voteKey, uint currentVoteCount)
        {
            Votes.Add(new KeyValuePair<int, uint>(voteKey, currentVoteCount));
            // Only key 1003 with a positive count starts the nested Validate; a count of 0 just
            // passes through.
            if (voteKey == 1003 && currentVoteCount > 0)
            {
                // Validate runs before the base call, so its nested entries are logged after the
                // outer one; in the vote test, the last entry is (1003, 2) and not 1.
                Validate();
            }

            base.OnVoteCountChanged(voteKey, currentVoteCount);
        }
    }
}
