/*
 * Turns a left click inside a contact list into a selection on the list's ContactManagerViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caffeine.Examples.Contacts.ViewModel;
using Caffeine.Wpf;

namespace Caffeine.Examples.Contacts.View {
  ///<summary>
  /// Traps events for a contact list
  ///</summary>
  ///<seealso cref="Caffeine.Wpf.EventTrap" />
  public sealed class ContactListEventTrap : EventTrap {
    public ContactListEventTrap() {
      MouseLeftButtonDown += OnLeftMouseButtonDown;
    }

    /// <summary>
    /// The trap's own element supplies the manager through its DataContext, while the element
    /// actually clicked supplies the contact; clicks on anything not bound to a ContactViewModel
    /// are ignored.
    /// </summary>
    private void OnLeftMouseButtonDown(object sender, MouseButtonEventArgs e) {
      var contactManager = (sender as FrameworkElement).DataContext as ContactManagerViewModel;
      var selectedContact = (e.OriginalSource as FrameworkElement).DataContext as ContactViewModel;

      if (selectedContact != null && contactManager != null) {
        contactManager.SelectContact(selectedContact);
      }
    }
  }
}
