/*
 * Declares the storage operations the contact view models use: listing a manager's contacts,
 * filling in one contact's details, and saving or removing contacts and addresses.
 */
using System.Collections.Generic;
using Caffeine.Examples.Contacts.ViewModel;

namespace Caffeine.Examples.Contacts.Repository {
  public interface IContactRepository {
    IEnumerable<ContactViewModel> GetContacts(ContactManagerViewModel contactManager);
    void HydrateContact(ContactViewModel viewModel);
    void SaveContact(ContactViewModel viewModel);
    void RemoveContact(ContactViewModel viewModel);
    void SaveAddress(ContactViewModel contact, AddressViewModel viewModel);
  }
}
