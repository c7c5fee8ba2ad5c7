/*
 * Holds the list of contacts, loads it from the repository, and keeps exactly one contact
 * selected. A contact's details are hydrated from the repository the first time it is selected,
 * unless it was newly added. Selection changes raise notifications for the computed
 * SelectedContact and ContactIsSelected properties.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Caffeine.Core;
using Caffeine.Examples.Contacts.Repository;
using Caffeine.Wpf;
using Unity;

namespace Caffeine.Examples.Contacts.ViewModel {
  public class ContactManagerViewModel : ViewModelBase {
    #region Constructor
    public ContactManagerViewModel(IUnityContainer container) {
      _container = container;
      _repository = Container.Resolve<ContactRepository>();

      _addContact = new ActionCommand(
        e => Contacts.Add(new ContactViewModel(Container, Contacts))
      );

      _contacts = RegisterViewModelCollectionProperty<ContactViewModel>("Contacts");
    }
    #endregion

    public IUnityContainer Container { get { return _container; } }
    public ActionCommand AddContact { get { return _addContact; } }

    public ViewModelCollection<ContactViewModel> Contacts { get { return _contacts; } }

    /// <summary>
    /// SingleOrDefault throws if two contacts are selected at once, which is why SelectContact
    /// clears the others before marking its argument.
    /// </summary>
    public ContactViewModel SelectedContact { get { return Contacts.SingleOrDefault(
      contact => contact.IsSelected.Value); } }

    public bool ContactIsSelected { get { return SelectedContact != null; } }

    public void Load() {
      // Contacts go in through AddCommitted, so they count as already committed rather than as
      // pending additions; nothing clears Contacts first, so a second Load appends the list again.
      foreach (var contact in _repository.GetContacts(this)) {
        Contacts.AddCommitted(contact);
      }
    }

    public void SelectContact(ContactViewModel selectedContact) {
      foreach (var contact in Contacts) {
        // NOTE: unselect contacts *before* hydrating the selected contact
        if (contact != selectedContact) contact.IsSelected.Value = false;
      }

      selectedContact.IsSelected.Value = true;
      if (!selectedContact.IsHydrated.Value) {
        // make sure the contact is *not* newly added
        if (!Contacts.AddedViewModels.Contains(selectedContact)) {
          _repository.HydrateContact(selectedContact);
        }

        // mark contact as loaded
        selectedContact.IsHydrated.Value = true;
      }

      // Both properties are computed from IsSelected values and have no setters, so bindings only
      // see the change through these explicit notifications.
      RaisePropertyChanged<ContactManagerViewModel>(contactManager => contactManager.SelectedContact);
      RaisePropertyChanged<ContactManagerViewModel>(contactManager => contactManager.ContactIsSelected);
    }

    public ContactRepository Repository { get { return _repository; } }

    private readonly IUnityContainer _container;
    private readonly ContactRepository _repository;

    private readonly ActionCommand _addContact;
    private readonly ViewModelCollection<ContactViewModel> _contacts;
  }
}
