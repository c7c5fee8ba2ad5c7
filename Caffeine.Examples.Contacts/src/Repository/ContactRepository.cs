/*
 * Maps contact and address view models to elements of an XML document loaded from one file, and
 * writes edits back to that file. GetContacts reads each Contact element into a view model with
 * committed first and last names and records the pair in _elements. HydrateContact, SaveContact,
 * RemoveContact and SaveAddress then find or create elements through that same dictionary. The
 * dictionary is filled only as GetContacts is enumerated, so a stored contact must be reached
 * there before it can be hydrated or removed.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Caffeine.Examples.Contacts.ViewModel;

namespace Caffeine.Examples.Contacts.Repository {
  /// <summary>
  /// Keeps the contacts in an XML data file. Each contact and address that it hands out or saves is tied
  /// to its element, and every change is written to the file.
  /// </summary>
  public class ContactRepository : IContactRepository {
    public ContactRepository(string path) {
      _path = path;
      _document = XDocument.Load(path);
    }

    /// <summary>
    /// The body is an iterator, so the dictionary gains each entry only when the caller advances to
    /// that contact.
    /// </summary>
    public IEnumerable<ContactViewModel> GetContacts(ContactManagerViewModel contactManager) {
      foreach (var element in _document.Root.Elements("Contact")) {
        var contact = new ContactViewModel(contactManager.Container, contactManager.Contacts);
        contact.FirstName.AssignValueAsCommitted((string)element.Attribute("FirstName"));
        contact.LastName.AssignValueAsCommitted((string)element.Attribute("LastName"));
        _elements[contact] = element;
        yield return contact;
      }
    }

    public void HydrateContact(ContactViewModel viewModel) {
      // The indexer throws KeyNotFoundException for a contact that neither GetContacts nor
      // SaveContact has mapped.
      foreach (var element in _elements[viewModel].Elements("Address")) {
        var address = new AddressViewModel(viewModel.Container);
        viewModel.Addresses.AddCommitted(address);
        _elements[address] = element;
      }
    }

    public void SaveContact(ContactViewModel viewModel) {
      XElement element;
      // A contact saved for the first time gets a new element at the end of the root, and later
      // saves reuse it, so the file keeps load order with new contacts last.
      if (!_elements.TryGetValue(viewModel, out element)) {
        element = new XElement("Contact");
        _document.Root.Add(element);
        _elements[viewModel] = element;
      }

      element.SetAttributeValue("FirstName", viewModel.FirstName.Value);
      element.SetAttributeValue("LastName", viewModel.LastName.Value);
      _document.Save(_path);
    }

    public void RemoveContact(ContactViewModel viewModel) {
      _elements[viewModel].Remove();
      _elements.Remove(viewModel);
      _document.Save(_path);
    }

    public void SaveAddress(ContactViewModel contact, AddressViewModel viewModel) {
      // Only an unmapped address creates an element, and that element carries no attributes; an
      // address that is already mapped writes nothing and does not save.
      if (!_elements.ContainsKey(viewModel)) {
        var element = new XElement("Address");
        _elements[contact].Add(element);
        _elements[viewModel] = element;
        _document.Save(_path);
      }
    }

    private readonly string _path;
    private readonly XDocument _document;
    /// <summary>
    /// Holds both contact and address view models as keys, so one lookup serves both kinds.
    /// </summary>
    private readonly Dictionary<object, XElement> _elements = new Dictionary<object, XElement>();
  }
}
