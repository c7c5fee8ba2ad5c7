/*
 * Each test works on its own temporary copy of contacts.xml. It builds a ContactManagerViewModel
 * through a Unity container that holds a ContactRepository on that file, and loads it. xUnit makes
 * a new instance for every test, so the constructor runs again each time and Dispose deletes that
 * test's file. The last test builds a second manager on the same path to read back what the first
 * one wrote.
 */
using System;
using System.IO;
using System.Linq;
using Caffeine.Examples.Contacts.Repository;
using Caffeine.Examples.Contacts.ViewModel;
using Unity;
using Xunit;

namespace Caffeine.Tests.Contacts
{
    /// <summary>
    /// Joins the view models as the program's start does, on a copy of the shipped data file.
    /// </summary>
    public class ContactsTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which the copy in the constructor then
        /// overwrites.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();
        private readonly ContactManagerViewModel _manager;
        private readonly ContactViewModel _ada;
        private readonly ContactViewModel _alan;

        public ContactsTests()
        {
            // The tests save through the repository, so they work on a copy and the shipped file
            // stays untouched.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "contacts.xml"), _path, true);
            _manager = Start(_path);
            // The indexes follow the order of the Contact elements in the file, as the first test
            // checks.
            _ada = _manager.Contacts[0];
            _alan = _manager.Contacts[1];
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        private static ContactManagerViewModel Start(string path)
        {
            var container = new UnityContainer();
            // The manager resolved on the next line gets its data from this one repository on this
            // path.
            container.RegisterInstance(new ContactRepository(path));
            var manager = container.Resolve<ContactManagerViewModel>();
            // The contacts are read only when Load runs.
            manager.Load();
            return manager;
        }

        private ContactViewModel AddContact()
        {
            _manager.AddContact.Execute(null);
            // The AddContact command puts the new contact last in the added segment.
            return _manager.Contacts.AddedViewModels.Last();
        }

        [Fact]
        public void LoadBringsTheStoredContactsInCommitted()
        {
            Assert.Equal(new[] { "Ada Lovelace", "Alan Turing", "Grace Hopper" }, _manager.Contacts.Select(c => c.FirstName.Value + " " + c.LastName.Value));
            // Contacts that are loaded are committed, so the committed segment equals the whole
            // list.
            Assert.Equal(_manager.Contacts, _manager.Contacts.CommittedViewModels);
            Assert.True(_ada.RemoveContact.CanExecute(null));
            Assert.False(_ada.CancelAddContact.CanExecute(null));
            Assert.False(_ada.IsDirty);
            Assert.False(_manager.IsDirty);
        }

        [Fact]
        public void SelectHydratesOnceAndKeepsOneContactSelected()
        {
            _manager.SelectContact(_ada);
            // A second select must not hydrate again; the address count stays 2 instead of growing
            // to 4.
            _manager.SelectContact(_ada);
            Assert.Same(_ada, _manager.SelectedContact);
            Assert.True(_ada.IsHydrated.Value);
            Assert.Equal(2, _ada.Addresses.CommittedViewModels.Count);
            Assert.Equal(2, _ada.Addresses.Count);
            Assert.False(_ada.IsDirty);

            _manager.SelectContact(_alan);
            // Selecting another contact clears the flag on the one selected before, so only one
            // contact is selected at a time.
            Assert.False(_ada.IsSelected.Value);
            Assert.Same(_alan, _manager.SelectedContact);
            Assert.True(_manager.ContactIsSelected);

            var added = AddContact();
            // An added contact has no stored element, yet the test expects it to become hydrated
            // with no addresses.
            _manager.SelectContact(added);
            Assert.True(added.IsHydrated.Value);
            Assert.Empty(added.Addresses);
            Assert.Same(added, _manager.SelectedContact);
        }

        [Fact]
        public void AddAndCancelAddRemoveAndUndoRemove()
        {
            var added = AddContact();
            Assert.True(added.CancelAddContact.CanExecute(null));
            Assert.False(added.RemoveContact.CanExecute(null));
            Assert.True(_manager.IsDirty);
            // Cancelling an added contact drops it entirely, without passing through the removed
            // segment, and the manager becomes clean again.
            added.CancelAddContact.Execute(null);
            Assert.DoesNotContain(added, _manager.Contacts);
            Assert.Empty(_manager.Contacts.AddedViewModels);
            Assert.False(_manager.IsDirty);

            var refreshed = 0;
            // This counts the events: one is expected after Remove and one after Undo, for a total
            // of 2.
            _ada.UndoRemoveContact.CanExecuteChanged += (sender, e) => refreshed++;
            _ada.RemoveContact.Execute(null);
            Assert.DoesNotContain(_ada, _manager.Contacts);
            Assert.Contains(_ada, _manager.Contacts.RemovedViewModels);
            Assert.True(_ada.UndoRemoveContact.CanExecute(null));
            Assert.False(_ada.RemoveContact.CanExecute(null));
            _ada.UndoRemoveContact.Execute(null);
            Assert.Contains(_ada, _manager.Contacts.CommittedViewModels);
            Assert.True(_ada.RemoveContact.CanExecute(null));
            Assert.Equal(2, refreshed);
        }

        [Fact]
        public void EditNamesValidateCommitAndReset()
        {
            _manager.SelectContact(_ada);
            // "J" is one character, below the minimum of 2.
            _ada.FirstName.Value = "J";
            Assert.Equal("First name must be at least 2 characters or more", _ada.FirstName.ValidationErrors.Single().ErrorDescription);
            Assert.True(_ada.IsInvalid);
            Assert.False(_ada.CommitForm.CanExecute(null));
            // 21 characters is one more than the limit of 20.
            _ada.FirstName.Value = new string('J', 21);
            Assert.Equal("First name cannot be more than 20 characters long", _ada.FirstName.ValidationErrors.Single().ErrorDescription);
            _ada.FirstName.Value = "Jo";
            // A valid property reports null errors, while the view model reports an empty list.
            Assert.Null(_ada.FirstName.ValidationErrors);
            Assert.Empty(_ada.ValidationErrors);
            Assert.False(_ada.IsInvalid);
            Assert.True(_ada.CommitForm.CanExecute(null));

            // An empty last name breaks a rule of the whole view model, not of the property, so
            // the error shows up in _ada.ValidationErrors.
            _ada.LastName.Value = string.Empty;
            Assert.Contains("Both full name and last name must be specified", _ada.ValidationErrors.Select(error => error.ErrorDescription));
            Assert.True(_ada.IsInvalid);
            Assert.False(_ada.CommitForm.CanExecute(null));

            Assert.True(_ada.ResetForm.CanExecute(null));
            // Reset restores the committed names, but the hydration flag and the two loaded
            // addresses stay.
            _ada.ResetForm.Execute(null);
            Assert.Equal("Ada", _ada.FirstName.Value);
            Assert.Equal("Lovelace", _ada.LastName.Value);
            Assert.True(_ada.IsHydrated.Value);
            Assert.Equal(2, _ada.Addresses.Count);
            Assert.False(_ada.IsInvalid);
            Assert.Empty(_ada.ValidationErrors);
            Assert.False(_ada.IsDirty);
            Assert.False(_ada.ResetForm.CanExecute(null));

            var commitRefreshed = 0;
            _ada.CommitForm.CanExecuteChanged += (sender, e) => commitRefreshed++;
            // A single edit is expected to raise CanExecuteChanged once.
            _ada.FirstName.Value = "Augusta";
            Assert.Equal(1, commitRefreshed);
            Assert.True(_ada.CommitForm.CanExecute(null));
            // Committing makes the edited value the committed one, so the form is clean again.
            _ada.CommitForm.Execute(null);
            Assert.Equal("Augusta", _ada.FirstName.CommittedValue);
            Assert.False(_ada.IsDirty);
        }

        [Fact]
        public void AddRemoveCommitAndUndoAddresses()
        {
            _manager.SelectContact(_ada);
            var first = _ada.Addresses[0];
            var second = _ada.Addresses[1];

            // The new address lands in the added segment and makes the contact dirty.
            _ada.AddAddress.Execute(null);
            Assert.Single(_ada.Addresses.AddedViewModels);
            Assert.True(_ada.IsDirty);

            // Removing a committed address moves it to the removed segment, and
            // CommitRemoveFromContact then drops it for good.
            _ada.RemoveAddress.Execute(first);
            Assert.Equal(new[] { first }, _ada.Addresses.RemovedViewModels);
            _ada.CommitRemoveFromContact.Execute(first);
            Assert.Empty(_ada.Addresses.RemovedViewModels);
            Assert.DoesNotContain(first, _ada.Addresses);

            _ada.RemoveAddress.Execute(second);
            // Undo puts the address back among the committed ones.
            _ada.UndoRemoveFromContact.Execute(second);
            Assert.Contains(second, _ada.Addresses.CommittedViewModels);
            Assert.Empty(_ada.Addresses.RemovedViewModels);
        }

        [Fact]
        public void RepositoryChangesAreReadBackFromTheFile()
        {
            // This calls the repository directly and skips the commands, so only the file changes;
            // the view models keep their unsaved state.
            var repository = _manager.Repository;
            _ada.FirstName.Value = "Augusta";
            repository.SaveContact(_ada);
            var added = AddContact();
            added.FirstName.Value = "Edsger";
            added.LastName.Value = "Dijkstra";
            repository.SaveContact(added);
            repository.RemoveContact(_alan);
            // The address is unmapped, so it gets a new element under Ada's element.
            repository.SaveAddress(_ada, new AddressViewModel(_ada.Container));

            // A fresh repository reads the saved file: Alan is gone and the new contact comes
            // last, because SaveContact appends to the root.
            var reloaded = Start(_path);
            Assert.Equal(new[] { "Augusta Lovelace", "Grace Hopper", "Edsger Dijkstra" }, reloaded.Contacts.Select(c => c.FirstName.Value + " " + c.LastName.Value));
            reloaded.SelectContact(reloaded.Contacts[0]);
            // Ada's two stored addresses plus the one saved above give 3.
            Assert.Equal(3, reloaded.Contacts[0].Addresses.Count);
        }
    }
}
